/*
 * Turns an optional parameter object into effective settings: each scheduler interval, flag and
 * thread bound returns the file's value when set and a built-in default otherwise, in milliseconds
 * built from Seconds, Minutes, Hours and Days. Per-marketplace article-per-task limits are
 * resolved once in the constructor into MarketplaceParameter objects. Those layer marketplace file
 * values over Global file values over hard-coded numbers. The indexer returns a marketplace's
 * entry, or Global when there is none. The file reference is kept, so the interval getters read it
 * anew on each access.
 */
using System.Collections.Generic;
using Draderel.Utils;
using Draderel.Common.Interface;

namespace Draderel.Common
{
    public class CoreParameter
    {
        /// <summary>
        /// Built from the file's Global section; with no such section its values are the
        /// single-argument constructor's defaults 140, 80 and 20.
        /// </summary>
        public readonly MarketplaceParameter Global;
        /// <summary>
        /// Filled only in the constructor: one entry per key of the file's Marketplace map, plus
        /// MeinPaket whether or not the file lists it; other marketplaces stay absent and get
        /// Global through the indexer.
        /// </summary>
        public readonly Dictionary<Marketplaces, MarketplaceParameter> Marketplace =
            new Dictionary<Marketplaces, MarketplaceParameter>();
        /// <summary>
        /// Never null after construction; a null argument is replaced by an empty file, so every
        /// getter falls back to its default.
        /// </summary>
        private CoreParameterFile file;

        public CoreParameter(CoreParameterFile parameterFile)
        {
            this.file = parameterFile ?? new CoreParameterFile();

            this.Global = new MarketplaceParameter(this.file.Global);

            // The map itself may be null, in which case only the second loop adds an entry.
            if (this.file.Marketplace != null)
            {
                foreach (var tMarketplace in this.file.Marketplace)
                {
                    var marketplace = tMarketplace.Key;
                    // Looks up the same key again; its value may be null, which the
                    // MarketplaceParameter constructor turns into an empty section.
                    var marketplaceParameterFile = this.file.Marketplace.Get(marketplace, null);
                    var GlobalUsed = this.Global;
                    // MeinPaket gets its own fallbacks: the arguments are quick 400, lazy 80 and
                    // quick-prio 600 in that order, each still overridden by the file's Global
                    // section.
                    if (marketplace == Marketplaces.MeinPaket)
                    {
                        GlobalUsed = new MarketplaceParameter(this.file.Global, 400, 80, 600);
                    }
                    // Layer order is the marketplace's own file value, then the Global chain's
                    // result. Example: MeinPaket with Global setting QuickArtikelPerTask 100 and
                    // its own section setting only LazyArtikelPerTask 50 resolves to quick 100,
                    // lazy 50, quick-prio 600.
                    this.Marketplace[marketplace] = new MarketplaceParameter(marketplaceParameterFile, GlobalUsed.QuickArtikelPerTask, GlobalUsed.LazyArtikelPerTask, GlobalUsed.QuickPrioArtikelPerTask);
                }
            }
            // Ensures MeinPaket has an entry even when the file omits it; any other missing
            // marketplace stays absent.
            foreach (Marketplaces marketplace in System.Enum.GetValues(typeof(Marketplaces)))
            {
                if (!this.Marketplace.ContainsKey(marketplace))
                {
                    if (marketplace == Marketplaces.MeinPaket)
                    {
                        // Same fallbacks as in the first loop, but with a null marketplace
                        // section, so only Global values and 400, 80, 600 apply.
                        var GlobalUsed = new MarketplaceParameter(this.file.Global, 400, 80, 600);
                        // Quick-prio defaults to 600 here unless the file's Global section sets it.
                        this.Marketplace[marketplace] = new MarketplaceParameter(null, GlobalUsed.QuickArtikelPerTask, GlobalUsed.LazyArtikelPerTask, GlobalUsed.QuickPrioArtikelPerTask);
                    }
                }
            }
        }

        /// <summary>
        /// Each interval getter returns milliseconds; only null selects the default, while 0 or a
        /// negative file value is passed through unchanged. Example: unset gives Seconds(15) =
        /// 15000.
        /// </summary>
        public int QuickPrioIntervall
        {
            get
            {
                return this.file.QuickPrioIntervall ?? Seconds(15);
            }
        }

        public int QuickIntervall
        {
            get
            {
                return this.file.QuickIntervall ?? Seconds(45);
            }
        }

        public int LazyIntervall
        {
            get
            {
                return this.file.LazyIntervall ?? Seconds(90);
            }
        }

        public int BestellungQuickIntervall
        {
            get
            {
                return this.file.BestellungQuickIntervall ?? Minutes(10);
            }
        }

        public int BestellungSlowIntervall
        {
            get
            {
                return this.file.BestellungSlowIntervall ?? Minutes(15);
            }
        }

        public int CheckSettingsIntervall
        {
            get
            {
                return this.file.CheckSettingsIntervall ?? Minutes(5);
            }
        }

        public int DetectUntrackedIntervall
        {
            get
            {
                return this.file.DetectUntrackedIntervall ?? Minutes(30);
            }
        }

        public int DetectDeletionsIntervall
        {
            get
            {
                return this.file.DetectDeletionsIntervall ?? Seconds(30);
            }
        }

        public int DetectCacheIntervall
        {
            get
            {
                return this.file.DetectCacheIntervall ?? Seconds(30);
            }
        }

        public int DetectStatusIntervall
        {
            get
            {
                return this.file.DetectStatusIntervall ?? Minutes(15);
            }
        }

        public int UploadEanIntervall
        {
            get
            {
                return this.file.UploadEanIntervall ?? Minutes(30);
            }
        }

        public int DetectGhostsIntervall
        {
            get
            {
                return this.file.DetectGhostsIntervall ?? Minutes(30);
            }
        }

        public int LizenzIntervall
        {
            get
            {
                return this.file.LizenzIntervall ?? Minutes(15);
            }
        }

        public int BackupIntervall
        {
            get
            {
                return this.file.BackupIntervall ?? Minutes(30);
            }
        }

        public int ResourcesIntervall
        {
            get
            {
                return this.file.ResourcesIntervall ?? Seconds(5);
            }
        }

        public int LogistikerIntervall
        {
            get
            {
                return this.file.LogistikerIntervall ?? Seconds(1);
            }
        }

        public int CollectorIntervall
        {
            get
            {
                return this.file.CollectorIntervall ?? Minutes(30);
            }
        }

        public int SearchNewArtiklesCheckIntervall
        {
            get
            {
                return this.file.SearchNewArtiklesCheckIntervall ?? Minutes(30);
            }
        }

        public int SMSIntervall
        {
            get
            {
                return this.file.SMSIntervall ?? Minutes(30);
            }
        }

        public int EANPortalUploadIntervall
        {
            get
            {
                return this.file.EANPortalUploadIntervall ?? Minutes(30);
            }
        }

        public int ErrorIntervall
        {
            get
            {
                return this.file.ErrorIntervall ?? Minutes(30);
            }
        }

        public int TruncateLogFilesIntervall
        {
            get
            {
                // Days(1) is 86,400,000 ms.
                return this.file.TruncateLogFilesIntervall ?? Days(1);
            }
        }

        public int RescheduleOldArtikelIntervall
        {
            get
            {
                return this.file.RescheduleOldArtikelIntervall ?? Days(1);
            }
        }

        public int SendReportIntervall
        {
            get
            {
                return this.file.SendReportIntervall ?? Hours(6);
            }
        }

        public bool Dump
        {
            get
            {
                return this.file.Dump ?? false;
            }
        }

        public bool NoShutdown
        {
            get
            {
                return this.file.NoShutdown ?? false;
            }
        }

        public bool SlaveCore
        {
            get
            {
                return this.file.SlaveCore ?? false;
            }
        }

        public int MinThreadCount
        {
            get
            {
                // Falls back to CoreServiceProxy's public static MinThreadCount, read on each
                // call, so a changed static value shows here unless the file sets one.
                return this.file.MinThreadCount ?? CoreServiceProxy.MinThreadCount;
            }
        }

        public int MaxThreadCount
        {
            get
            {
                return this.file.MaxThreadCount ?? CoreServiceProxy.MaxThreadCount;
            }
        }

        public int WatchdogIntervall
        {
            get
            {
                return this.file.WatchdogIntervall ?? Minutes(5);
            }
        }

        public int MonitorIntervall
        {
            get
            {
                return this.file.MonitorIntervall ?? Minutes(5);
            }
        }

        public int UploadLogIntervall
        {
            get
            {
                return this.file.UploadLogIntervall ?? Minutes(1);
            }
        }

        public int CompleteUpdateIntervall
        {
            get
            {
                return this.file.CompleteUpdateIntervall ?? Days(7);
            }
        }

        public int CheckCredentials
        {
            get
            {
                return this.file.CheckCredentials ?? Minutes(30);
            }
        }

        public int CheckVersion
        {
            get
            {
                return this.file.CheckVersion ?? Minutes(30);
            }
        }

        public int CheckWawiUpdates
        {
            get
            {
                return this.file.CheckWawiUpdates ?? Minutes(15);
            }
        }

        public int InactiveScheduleIntervall
        {
            get
            {
                return this.file.InactiveScheduleIntervall ?? Minutes(30);
            }
        }

        /// <summary>
        /// Intervall in dem der Core prüft ob der Shop Background Worker noch lief.
        /// </summary>
        public int ShopBackgroundWorkerCheckIntervall
        {
            get
            {
                return this.file.ShopBackgroundWorkerCheckIntervall ?? Minutes(15);
            }
        }

        public int ServicesRestartIntervall
        {
            get
            {
                // ?? binds looser than +, so the whole sum is the fallback: 3,600,000 + 480,000 +
                // 18,000 = 4,098,000 ms; a file value replaces it entirely.
                return this.file.ServicesRestartIntervall ?? Hours(1) + Minutes(8) + Seconds(18);
            }
        }

        public int ClearOldEntriesIntervall
        {
            get
            {
                return this.file.ClearOldEntriesIntervall ?? Minutes(5);
            }
        }

        public int CleanupOldUpdateFilesIntervall => this.file.CleanupOldUpdateFilesIntervall ?? Minutes(30);

        public MarketplaceParameter this[Marketplaces marketplace]
        {
            get
            {
                // Passes Global as the fallback, so each marketplace without a map entry shares
                // the same Global object.
                return this.Marketplace.Get(marketplace, this.Global);
            }
        }

        /// <summary>
        /// Converts to milliseconds with plain int multiplication; Days stays within int only up to
        /// 24 (2,073,600,000) and Weeks only up to 3, and larger counts overflow.
        /// </summary>
        public static int Seconds(int count)
        {
            return count * 1000;
        }

        public static int Minutes(int count)
        {
            return count * Seconds(60);
        }

        public static int Hours(int count)
        {
            return count * Minutes(60);
        }

        public static int Days(int count)
        {
            return count * Hours(24);
        }

        public static int Weeks(int count)
        {
            return count * Days(7);
        }

        /// <summary>
        /// Holds one set of limits; each getter prefers the file value and otherwise the default
        /// chosen by the constructor that built it.
        /// </summary>
        public class MarketplaceParameter
        {
            private readonly CoreParameterFile.MarketplaceParameterFile file;
            private readonly double defaultQuickPrioArtikelPerTask;
            private readonly double defaultQuickArtikelPerTask;
            private readonly double defaultLazyArtikelPerTask;

            /// <summary>
            /// The only constructor that sets all three defaults, to quick-prio 140, quick 80 and
            /// lazy 20.
            /// </summary>
            public MarketplaceParameter(CoreParameterFile.MarketplaceParameterFile file)
            {
                this.file = file ?? new CoreParameterFile.MarketplaceParameterFile();
                this.defaultQuickPrioArtikelPerTask = 140;
                this.defaultQuickArtikelPerTask = 80;
                this.defaultLazyArtikelPerTask = 20;
            }

            /// <summary>
            /// Ignores any file, so the values are exactly the given numbers; quick-prio stays at
            /// the double default 0.
            /// </summary>
            public MarketplaceParameter(
                double quickArtikelPerTask,
                double lazyArtikelPerTask)
            {
                this.file = new CoreParameterFile.MarketplaceParameterFile();
                this.defaultQuickArtikelPerTask = quickArtikelPerTask;
                this.defaultLazyArtikelPerTask = lazyArtikelPerTask;
            }

            /// <summary>
            /// Quick-prio is not set here, so without a file value it reads as 0.
            /// </summary>
            public MarketplaceParameter(CoreParameterFile.MarketplaceParameterFile file,
                double quickArtikelPerTask,
                double lazyArtikelPerTask)
            {
                this.file = file ?? new CoreParameterFile.MarketplaceParameterFile();
                this.defaultQuickArtikelPerTask = quickArtikelPerTask;
                this.defaultLazyArtikelPerTask = lazyArtikelPerTask;
            }

            /// <summary>
            /// CoreParameter uses this to put resolved Global values as defaults beneath a
            /// marketplace section.
            /// </summary>
            public MarketplaceParameter(CoreParameterFile.MarketplaceParameterFile file,
                double quickArtikelPerTask,
                double lazyArtikelPerTask,
                double quickPrioArtikelPerTask)
            {
                this.file = file ?? new CoreParameterFile.MarketplaceParameterFile();
                this.defaultQuickPrioArtikelPerTask = quickPrioArtikelPerTask;
                this.defaultQuickArtikelPerTask = quickArtikelPerTask;
                this.defaultLazyArtikelPerTask = lazyArtikelPerTask;
            }

            public double QuickPrioArtikelPerTask
            {
                get
                {
                    return this.file.QuickPrioArtikelPerTask ?? this.defaultQuickPrioArtikelPerTask;
                }
            }

            public double QuickArtikelPerTask
            {
                get
                {
                    return this.file.QuickArtikelPerTask ?? this.defaultQuickArtikelPerTask;
                }
            }

            public double LazyArtikelPerTask
            {
                get
                {
                    return this.file.LazyArtikelPerTask ?? this.defaultLazyArtikelPerTask;
                }
            }
        }
    }
}
