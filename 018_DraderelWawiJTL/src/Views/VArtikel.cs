/*
 * Reads the draderel_vArtikel change view and returns each article id with its pending action,
 * merged by the rules of VChangeCache.GetAll.
 */
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Views
{
    public class VArtikel : VChangeCache
    {
        public override string TableName => "draderel_vArtikel";

        public static Dictionary<Common.Artikel, ActionValue> GetAll(DatabaseConnector wawi)
        {
            return GetAll<VArtikel, Common.Artikel>(wawi);
        }
    }
}
