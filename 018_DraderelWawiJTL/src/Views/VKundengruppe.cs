/*
 * Reads the draderel_vKundengruppe change view and returns each customer group id with its pending
 * action, merged by VChangeCache.GetAll.
 */
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Views
{
    public class VKundengruppe : VChangeCache
    {
        public override string TableName => "draderel_vKundengruppe";

        public static Dictionary<Kundengruppe, ActionValue> GetAll(DatabaseConnector wawi)
        {
            return GetAll<VKundengruppe, Kundengruppe>(wawi);
        }
    }
}
