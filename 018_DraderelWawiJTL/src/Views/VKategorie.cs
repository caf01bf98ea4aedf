/*
 * Reads the draderel_vKategorie change view and returns each category id with its pending action,
 * merged by VChangeCache.GetAll.
 */
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Views
{
    public class VKategorie : VChangeCache
    {
        public override string TableName => "draderel_vKategorie";

        public static Dictionary<Kategorie, ActionValue> GetAll(DatabaseConnector wawi)
        {
            return GetAll<VKategorie, Common.Interface.Kategorie>(wawi);
        }
    }
}
