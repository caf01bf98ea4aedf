/*
 * Static helpers that each run one named stored procedure on the given DatabaseConnector, building
 * a fresh name-to-value dictionary of arguments on every call. No method returns a value, checks
 * its arguments or catches anything thrown by ExecuteProcedure, so failures reach the caller
 * directly.
 */
using System;
using System.Collections.Generic;

namespace Draderel.Common.Database.Unicorn.Procedures
{
    public static class Unicorn
    {
        public static void MonitorActvity(DatabaseConnector unicorn, long shopId)
        {
            unicorn.ExecuteProcedure("draderel_spMonitorActvity", new Dictionary<string, object>()
            {
                { "ShopId", shopId }
            });
        }

        public static void SetArtikelMod(DatabaseConnector unicorn, long shopId)
        {
            unicorn.ExecuteProcedure("draderel_spSetArtikelMod", new Dictionary<string, object>()
            {
                { "ShopId", shopId }
            });
        }

        public static void SetArtikelModVariants(DatabaseConnector unicorn, long shopId)
        {
            unicorn.ExecuteProcedure("draderel_spSetArtikelModVariants", new Dictionary<string, object>()
            {
                { "ShopId", shopId }
            });
        }

        /// <summary>
        /// Sends WawiId 0 with the fixed Type Artikel, so it is the same call as the overload below
        /// with wawiId set to 0.
        /// </summary>
        public static void SetModScheduled(DatabaseConnector unicorn, long shopId)
        {
            unicorn.ExecuteProcedure("draderel_spSetModScheduled", new Dictionary<string, object>()
            {
                { "Type", "Artikel" },
                { "WawiId", 0 },
                { "ShopId", shopId}
            });
        }

        /// <summary>
        /// Same procedure and fixed Type as above; only WawiId comes from the caller.
        /// </summary>
        public static void SetModScheduled(DatabaseConnector unicorn, long shopId, long wawiId)
        {
            unicorn.ExecuteProcedure("draderel_spSetModScheduled", new Dictionary<string, object>()
            {
                { "Type", "Artikel" },
                { "WawiId", wawiId },
                { "ShopId", shopId}
            });
        }

        /// <summary>
        /// Mandant and speicherort go through exactly as given, null or empty strings included.
        /// </summary>
        public static void ShrinkDatabase(DatabaseConnector unicorn, string mandant, string speicherort)
        {
            unicorn.ExecuteProcedure("draderel_spShrinkDatabase", new Dictionary<string, object>()
            {
                {"Mandant", mandant},
                {"Speicherort", speicherort}
            });
        }

        /// <summary>
        /// recoveryMode is passed on as a long without any range check in this method.
        /// </summary>
        public static void OptimizeDatabase(DatabaseConnector unicorn, long recoveryMode)
        {
            unicorn.ExecuteProcedure("draderel_spOptimizeDatabase", new Dictionary<string, object>()
            {
                { "RecoveryMode", recoveryMode}
            });
        }

        /// <summary>
        /// Declared with this, so it can also be called as unicorn.ClearOldEntries(shopId); it is
        /// the only extension method in the class.
        /// </summary>
        public static void ClearOldEntries(this DatabaseConnector unicorn, long shopId)
        {
            unicorn.ExecuteProcedure("draderel_spClearOldEntries", new Dictionary<string, object>()
            {
                { "ShopId", shopId }
            });
        }
    }
}
