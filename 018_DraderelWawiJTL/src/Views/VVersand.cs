/*
 * Reads the draderel_vVersand change view through VChangeCache.GetAll and adds new shipping
 * entries to the change cache.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.Views
{
    public class VVersand : VChangeCache
    {
        public override string TableName => "draderel_vVersand";

        public static Dictionary<VersandInfo, ActionValue> GetAll(DatabaseConnector wawi)
        {
            return GetAll<VVersand, VersandInfo>(wawi);
        }

        public static void Insert(DatabaseConnector wawi, long wawiId)
        {
            // Adds one TChangeCache row of type Versand, with status insert and the current time,
            // for the given id.
            wawi.Insert(new TChangeCache { Status = ActionValue.insert, Type = TChangeCache.TypeValue.Versand, WawiId = wawiId, Erstelldatum = DateTime.Now });
        }
    }
}
