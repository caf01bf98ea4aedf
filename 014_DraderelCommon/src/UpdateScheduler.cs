/*
 * Reschedules the articles of every shop on selected marketplaces once per program version, when
 * the settings enable rescheduling on update. Versions are visited in ascending order. Each
 * version not yet recorded as finished is recorded after its turn, whether or not it has a
 * schedule entry and whether or not its shops succeeded. The recorded list is written back to the
 * settings at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common {
    public class UpdateScheduler {

        /// <summary>
        /// Maps a version string, as produced by the version's ToString, to the marketplaces whose
        /// shops are rescheduled when that version is first processed.
        /// </summary>
        private static readonly Dictionary<string, List<Marketplaces>> versionScheduler = new Dictionary<string, List<Marketplaces>> {
            { "2.1.0.15", new List<Marketplaces> { Marketplaces.Hood, Marketplaces.Rakuten } }
        };

        public static void CheckUnicorn(ApplicationSettings applicationSettings, Database.DatabaseConnector unicorn) {
            if (!applicationSettings.ReSheduleOnUpdate) { return; }
            var finishedVersions = applicationSettings.FinishedVersionSchedules;
            foreach (var version in VersionUtils.Versions.OrderBy(v => v)) {
                if (finishedVersions.Contains(version.ToString())) { continue; }
                if (versionScheduler.ContainsKey(version.ToString())) {
                    foreach (var marketplace in versionScheduler[version.ToString()]) {
                        try {
                            Log.Info($"Schedule marketplace {marketplace}");
                            // Starts empty so that a failed lookup, whose exception is handled
                            // inside ExceptionUtils.DoCatched, leaves a count of zero and is
                            // logged as no shop found.
                            var shops = new List<UShop>();
                            ExceptionUtils.DoCatched(() => shops = UShop.GetShops(unicorn, marketplace), false, Log.LogLevel.Warning);
                            if (shops.Count == 0) { Log.Info($"No shop found for marketplace {marketplace}"); }
                            foreach (var shop in shops) {
                                try {
                                    UArtikel.ReSchedule(unicorn, shop, ActionValue.Mod, "Common.UpdateScheduler");
                                    Log.Info($"Shop sucessfully scheduled: {shop}");
                                } catch (System.Exception ex) { Log.Warning(ex); }
                            }
                        } catch (System.Exception ex) { Log.Warning(ex); }
                    }
                }
                finishedVersions.Add(version.ToString());
            }
            applicationSettings.FinishedVersionSchedules = finishedVersions;
        }
    }
}
