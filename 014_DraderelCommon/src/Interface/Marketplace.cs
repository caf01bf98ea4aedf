/*
 * Maps marketplace enum values to display names and marks the Logistican group, which currently
 * holds only Shipcloud.
 */
using System;
using System.Collections.Generic;

namespace Draderel.Common.Interface
{
    public class Marketplace
    {
        /// <summary>
        /// Keyed by enum name. RealName falls back to the enum name for values missing here, e.g.
        /// Tradoria gives "Rakuten" and Shipcloud gives "Shipcloud".
        /// </summary>
        private static Dictionary<string, string> renamingList = new Dictionary<string, string>()
        {
            { Marketplaces.Tradoria.ToString(), "Rakuten" },
            { Marketplaces.MeinPaket.ToString(), "Allyouneed" },
            { Marketplaces.Hitmeister.ToString(), "Real" }
        };

        /// <summary>
        /// Builds a new list on every read, so callers may change it without affecting later reads.
        /// </summary>
        public static List<Marketplaces> Logistican => new List<Marketplaces>()
        {
            Marketplaces.Shipcloud
        };

        public static bool IsLogistican(Marketplaces marketplace)
        {
            return Logistican.Contains(marketplace);
        }

        public static string RealName(Marketplaces marketplace)
        {
            if (renamingList.ContainsKey(marketplace.ToString()))
            {
                return renamingList[marketplace.ToString()];
            }
            else
            {
                return marketplace.ToString();
            }
        }
    }
}
