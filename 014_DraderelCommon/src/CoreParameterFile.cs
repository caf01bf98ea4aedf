/*
 * Plain settings holder read by CoreParameter: every value is nullable, so null means not set and
 * CoreParameter supplies its default, while a set value, including 0, is used as is. The interval
 * properties are taken as milliseconds, matching CoreParameter's defaults. Global and the
 * Marketplace map carry article-per-task limits, and per-marketplace values override the Global
 * ones.
 */
using System.Collections.Generic;
using Draderel.Common.Interface;

namespace Draderel.Common
{
    public class CoreParameterFile
    {
        public int? QuickPrioIntervall { get; set; }

        public int? QuickIntervall { get; set; }

        public int? LazyIntervall { get; set; }

        public int? BestellungQuickIntervall { get; set; }

        public int? BestellungSlowIntervall { get; set; }

        public int? CheckSettingsIntervall { get; set; }

        public int? DetectUntrackedIntervall { get; set; }

        public int? DetectDeletionsIntervall { get; set; }

        public int? DetectCacheIntervall { get; set; }

        public int? DetectStatusIntervall { get; set; }

        public int? UploadEanIntervall { get; set; }

        public int? DetectGhostsIntervall { get; set; }

        public int? LizenzIntervall { get; set; }

        public int? BackupIntervall { get; set; }

        public int? ResourcesIntervall { get; set; }

        public int? LogistikerIntervall { get; set; }

        public int? CollectorIntervall { get; set; }

        public int? SearchNewArtiklesCheckIntervall { get; set; }

        public int? SMSIntervall { get; set; }

        public int? EANPortalUploadIntervall { get; set; }

        public int? ErrorIntervall { get; set; }

        public int? TruncateLogFilesIntervall { get; set; }

        public int? RescheduleOldArtikelIntervall { get; set; }

        public int? SendReportIntervall { get; set; }

        public bool? Dump { get; set; }

        public bool? NoShutdown { get; set; }

        public bool? SlaveCore { get; set; }

        /// <summary>
        /// Null makes CoreParameter use CoreServiceProxy's static MinThreadCount.
        /// </summary>
        public int? MinThreadCount { get; set; }

        public int? MaxThreadCount { get; set; }

        public int? WatchdogIntervall { get; set; }

        public int? MonitorIntervall { get; set; }

        public int? UploadLogIntervall { get; set; }

        public int? CompleteUpdateIntervall { get; set; }

        public int? CheckCredentials { get; set; }

        public int? CheckVersion { get; set; }

        public int? CheckWawiUpdates { get; set; }

        public int? InactiveScheduleIntervall { get; set; }

        /// <summary>
        /// Intervall in dem der Core prüft ob der Shop Background Worker noch lief.
        /// </summary>
        public int? ShopBackgroundWorkerCheckIntervall { get; set; }

        public int? ServicesRestartIntervall { get; set; }

        public int? ClearOldEntriesIntervall { get; set; }

        public int? CleanupOldUpdateFilesIntervall { get; set; }

        /// <summary>
        /// May be null; CoreParameter then builds Global from an empty section.
        /// </summary>
        public MarketplaceParameterFile Global { get; set; }

        /// <summary>
        /// May be null or omit marketplaces; a key mapped to null behaves like an empty section.
        /// Only MeinPaket receives an entry when not listed.
        /// </summary>
        public Dictionary<Marketplaces, MarketplaceParameterFile> Marketplace { get; set; }

        /// <summary>
        /// Three optional limits; each null falls through to Global and then to built-in defaults.
        /// </summary>
        public class MarketplaceParameterFile
        {
            public double? QuickPrioArtikelPerTask { get; set; }
            public double? QuickArtikelPerTask { get; set; }
            public double? LazyArtikelPerTask { get; set; }
        }
    }
}
