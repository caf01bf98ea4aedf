using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Settings
{
    /// <summary>
    /// Global settings of the installation, stored in tEinstellungen under the group "Settings" with
    /// the property name as key. Unlike ShopSettings the setters are not guarded by IsAllowed,
    /// because the services themselves keep counters and timestamps here.
    /// </summary>
    public class ApplicationSettings : SettingsBase
    {
        public enum AutoBackupLocations
        {
            Local,
            Ftp
        }

        /// <summary>
        /// Loads the settings, sets the notification the GUI shows on its next start and saves them.
        /// </summary>
        public static void SetGuiNotification(string text)
        {
            DatabaseConnector.DoWithUnicorn(unicorn =>
            {
                var settings = SettingsConnector.LoadSettings(unicorn);
                if (settings != null)
                {
                    settings.ShowGuiNotification = true;
                    settings.GuiNotification = text;
                    SettingsConnector.SaveSettings(unicorn, nameof(ApplicationSettings), settings, true);
                }
            });
        }

        public static void Save(DatabaseConnector unicorn, ApplicationSettings settings)
        {
            SettingsConnector.SaveSettings(unicorn, nameof(ApplicationSettings), settings);
        }

        private Version GetVersionSetting(string key)
        {
            Version version;
            return Version.TryParse(GetSetting(key), out version) ? version : null;
        }

        // Version and licence state
        public Version Version { get { return GetVersionSetting("Version"); } set { SetSetting("Version", value?.ToString()); } }
        public string Token { get { return GetSetting("Token"); } set { SetSetting("Token", value); } }
        public bool CoreAllowedToRun { get { return GetBoolSetting("CoreAllowedToRun"); } set { SetSetting("CoreAllowedToRun", value); } }
        public bool OtherServicesAllowedToRun { get { return GetBoolSetting("OtherServicesAllowedToRun"); } set { SetSetting("OtherServicesAllowedToRun", value); } }
        public DateTime LastRessourcesCheck { get { return GetDateTimeSettings("LastRessourcesCheck", DateTime.MinValue); } set { SetSetting("LastRessourcesCheck", value); } }
        public bool CheckForDuplicateApplications { get { return GetBoolSetting("CheckForDuplicateApplications", true); } set { SetSetting("CheckForDuplicateApplications", value); } }
        public bool ShowGuiNotification { get { return GetBoolSetting("ShowGuiNotification"); } set { SetSetting("ShowGuiNotification", value); } }
        public string GuiNotification { get { return GetSetting("GuiNotification"); } set { SetSetting("GuiNotification", value); } }
        public string Language { get { return GetSetting("Language"); } set { SetSetting("Language", value); } }

        // Updates
        public bool StartRemoteUpdate { get { return GetBoolSetting("StartRemoteUpdate"); } set { SetSetting("StartRemoteUpdate", value); } }
        public bool UpdateAvailable { get { return GetBoolSetting("UpdateAvailable"); } set { SetSetting("UpdateAvailable", value); } }
        public bool UpdateDatabases { get { return GetBoolSetting("UpdateDatabases"); } set { SetSetting("UpdateDatabases", value); } }
        public bool InitialUpdateDone { get { return GetBoolSetting("InitialUpdateDone"); } set { SetSetting("InitialUpdateDone", value); } }
        public bool UpdateChannelMajor { get { return GetBoolSetting("UpdateChannelMajor", true); } set { SetSetting("UpdateChannelMajor", value); } }
        public bool UpdateChannelMinor { get { return GetBoolSetting("UpdateChannelMinor", true); } set { SetSetting("UpdateChannelMinor", value); } }
        public bool UpdateChannelNightlyBuild { get { return GetBoolSetting("UpdateChannelNightlyBuild"); } set { SetSetting("UpdateChannelNightlyBuild", value); } }
        public DateTime LastUpdateSearch { get { return GetDateTimeSettings("LastUpdateSearch", DateTime.MinValue); } set { SetSetting("LastUpdateSearch", value); } }
        public DateTime LastUpdateInstall { get { return GetDateTimeSettings("LastUpdateInstall", DateTime.MinValue); } set { SetSetting("LastUpdateInstall", value); } }
        public DateTime SuppressUpdateUntil { get { return GetDateTimeSettings("SuppressUpdateUntil", DateTime.MinValue); } set { SetSetting("SuppressUpdateUntil", value); } }
        public long LastUpdateServer { get { return GetIntSetting("LastUpdateServer"); } set { SetSetting("LastUpdateServer", value); } }
        public long MaxUpdateRollupPoints { get { return GetIntSetting("MaxUpdateRollupPoints"); } set { SetSetting("MaxUpdateRollupPoints", value); } }
        public Dictionary<long, bool> AppliedUpdates { get { return GetIbMapping("AppliedUpdates"); } set { SetMapping("AppliedUpdates", value); } }
        public List<Version> UpdatesToSkip
        {
            get { return GetListSetting("UpdatesToSkip").Select(v => new Version(v.ToString())).ToList(); }
            set { SetListSetting("UpdatesToSkip", value?.Select(v => (object) v.ToString()).ToList()); }
        }
        public List<string> FinishedVersionQueriesUnicorn { get { return GetListSetting("FinishedVersionQueriesUnicorn").Cast<string>().ToList(); } set { SetListSetting("FinishedVersionQueriesUnicorn", value?.Cast<object>().ToList()); } }
        public List<string> FinishedVersionQueriesWawi { get { return GetListSetting("FinishedVersionQueriesWawi").Cast<string>().ToList(); } set { SetListSetting("FinishedVersionQueriesWawi", value?.Cast<object>().ToList()); } }
        public List<string> FinishedVersionSchedules { get { return GetListSetting("FinishedVersionSchedules").Cast<string>().ToList(); } set { SetListSetting("FinishedVersionSchedules", value?.Cast<object>().ToList()); } }
        public bool ReSheduleOnUpdate { get { return GetBoolSetting("ReSheduleOnUpdate"); } set { SetSetting("ReSheduleOnUpdate", value); } }
        public bool RelocatedInterface { get { return GetBoolSetting("RelocatedInterface"); } set { SetSetting("RelocatedInterface", value); } }
        public string RestartUser { get { return GetSetting("RestartUser"); } set { SetSetting("RestartUser", value); } }
        public string RestartPass { get { return GetSetting("RestartPass", true); } set { SetSetting("RestartPass", value, true); } }

        // Wawi versions
        public Version MinWawiVersion { get { return GetVersionSetting("MinWawiVersion"); } set { SetSetting("MinWawiVersion", value?.ToString()); } }
        public Version MaxWawiVersion { get { return GetVersionSetting("MaxWawiVersion"); } set { SetSetting("MaxWawiVersion", value?.ToString()); } }
        public Version ExceedingWawiVersion { get { return GetVersionSetting("ExceedingWawiVersion"); } set { SetSetting("ExceedingWawiVersion", value?.ToString()); } }
        public Version HighestWawiVersion { get { return GetVersionSetting("HighestWawiVersion"); } set { SetSetting("HighestWawiVersion", value?.ToString()); } }

        // Network
        /// <summary>
        /// Built from the address in "Proxy" and optional credentials; null when no address is set.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                var address = GetSetting("Proxy");
                if (!address.HasContent(true)) { return null; }
                var proxy = new WebProxy(address);
                if (GetSetting("ProxyUser").HasContent(true))
                {
                    proxy.Credentials = new NetworkCredential(GetSetting("ProxyUser"), GetSetting("ProxyPass", true));
                }
                return proxy;
            }
        }
        public long Timeout { get { return GetIntSetting("Timeout", ApiRequest.TimeoutOriginal); } set { SetSetting("Timeout", value); } }
        public long ParallelConnection { get { return GetIntSetting("ParallelConnection", ApiRequest.ParallelConnectionLimitOriginal); } set { SetSetting("ParallelConnection", value); } }
        public bool UseNagleAlgorithm { get { return GetBoolSetting("UseNagleAlgorithm", ApiRequest.UseNagleAlgorithmOriginal); } set { SetSetting("UseNagleAlgorithm", value); } }
        public bool Expect100Continue { get { return GetBoolSetting("Expect100Continue", ApiRequest.Expect100ContinueOriginal); } set { SetSetting("Expect100Continue", value); } }
        public long UpSpeed { get { return GetIntSetting("UpSpeed"); } set { SetSetting("UpSpeed", value); } }
        public bool SlowUpstream { get { return GetBoolSetting("SlowUpstream"); } set { SetSetting("SlowUpstream", value); } }
        public Dictionary<string, long> HostWaitTime { get { return GetSiMapping("HostWaitTime"); } set { SetMapping("HostWaitTime", value); } }
        public long StorageFreeQuota { get { return GetIntSetting("StorageFreeQuota"); } set { SetSetting("StorageFreeQuota", value); } }
        public DateTime? StorageQuotaCooldown { get { return GetDateTimeSettingsNullable("StorageQuotaCooldown"); } set { SetSetting("StorageQuotaCooldown", value); } }

        // Mail warnings
        public bool MailWarningActive { get { return GetBoolSetting("MailWarningActive"); } set { SetSetting("MailWarningActive", value); } }
        public string MailWarningMail { get { return GetSetting("MailWarningMail", string.Empty); } set { SetSetting("MailWarningMail", value); } }
        public long MailWarningTreshold { get { return GetIntSetting("MailWarningTreshold"); } set { SetSetting("MailWarningTreshold", value); } }
        public DateTime MailLastSent { get { return GetDateTimeSettings("MailLastSent", DateTime.MinValue); } set { SetSetting("MailLastSent", value); } }

        // Sync
        public bool UseShopInsteadOfTrigger { get { return GetBoolSetting("UseShopInsteadOfTrigger"); } set { SetSetting("UseShopInsteadOfTrigger", value); } }
        public bool UseShopBackgroundWorker { get { return GetBoolSetting("UseShopBackgroundWorker"); } set { SetSetting("UseShopBackgroundWorker", value); } }
        public bool AllowShopRepair { get { return GetBoolSetting("AllowShopRepair"); } set { SetSetting("AllowShopRepair", value); } }
        public bool AllowShopInactiveOnWrongCredentials { get { return GetBoolSetting("AllowShopInactiveOnWrongCredentials", true); } set { SetSetting("AllowShopInactiveOnWrongCredentials", value); } }
        public long OrderSyncActive { get { return GetIntSetting("OrderSyncActive"); } set { SetSetting("OrderSyncActive", value); } }
        public long ArticleSyncActive { get { return GetIntSetting("ArticleSyncActive"); } set { SetSetting("ArticleSyncActive", value); } }
        public long ShopDeactivationLimit { get { return GetIntSetting("ShopDeactivationLimit"); } set { SetSetting("ShopDeactivationLimit", value); } }
        public long ShopActivationLimit { get { return GetIntSetting("ShopActivationLimit"); } set { SetSetting("ShopActivationLimit", value); } }

        // Articles and pictures
        public bool SortImages { get { return GetBoolSetting("SortImages"); } set { SetSetting("SortImages", value); } }
        public bool RemoveTransparency { get { return GetBoolSetting("RemoveTransparency", true); } set { SetSetting("RemoveTransparency", value); } }
        public string Verzeichnis { get { return GetSetting("Verzeichnis"); } set { SetSetting("Verzeichnis", value); } }
        public string Verzeichniss { get { return Verzeichnis; } set { Verzeichnis = value; } }
        public long GlobalPuffer { get { return GetIntSetting("GlobalPuffer"); } set { SetSetting("GlobalPuffer", value); } }
        public Dictionary<string, long> Lieferzeit { get { return GetSiMapping("Lieferzeit"); } set { SetMapping("Lieferzeit", value); } }
        public bool IncreaseDeliveryTimeOnLowStock { get { return GetBoolSetting("IncreaseDeliveryTimeOnLowStock"); } set { SetSetting("IncreaseDeliveryTimeOnLowStock", value); } }
        public long LowStockIncreaseThreshold { get { return GetIntSetting("LowStockIncreaseThreshold"); } set { SetSetting("LowStockIncreaseThreshold", value); } }
        public bool CheckArticleReleaseDate { get { return GetBoolSetting("CheckArticleReleaseDate"); } set { SetSetting("CheckArticleReleaseDate", value); } }
        public bool BestandsstaffelungActive { get { return GetBoolSetting("BestandsstaffelungActive"); } set { SetSetting("BestandsstaffelungActive", value); } }
        public List<BestandsstaffelungStep> BestandsstaffelungSteps { get { return GetListSetting("BestandsstaffelungSteps").Cast<BestandsstaffelungStep>().ToList(); } set { SetListSetting("BestandsstaffelungSteps", value?.Cast<object>().ToList()); } }

        // Threads, CPU and RAM limits (defaults as in ProcessUtilsSettings and CoreServiceProxy)
        public long ThreadCount { get { return GetIntSetting("ThreadCount", ProcessUtilsSettings.DefaultThreadCount); } set { SetSetting("ThreadCount", value); } }
        public long UploadThreadCount { get { return GetIntSetting("UploadThreadCount", ProcessUtilsSettings.DefaultUploadThreadCount); } set { SetSetting("UploadThreadCount", value); } }
        public ThrottleType ThrottleAction { get { return GetEnumSetting<ThrottleType>("ThrottleAction"); } set { SetSetting("ThrottleAction", value); } }
        public bool PriorityChange { get { return GetBoolSetting("PriorityChange"); } set { SetSetting("PriorityChange", value); } }
        public bool UseOpenHardwareMonitorInsteadOfWMI { get { return GetBoolSetting("UseOpenHardwareMonitorInsteadOfWMI"); } set { SetSetting("UseOpenHardwareMonitorInsteadOfWMI", value); } }
        public long CheckProcessIntervallInSeconds { get { return GetIntSetting("CheckProcessIntervallInSeconds", ProcessUtilsSettings.CheckProcessIntervallInSecondsDefault); } set { SetSetting("CheckProcessIntervallInSeconds", value); } }
        public long MaxCpuUsagePercentAllowed { get { return GetIntSetting("MaxCpuUsagePercentAllowed", (int) ProcessUtilsSettings.MaxCpuUsagePercentAllowedDefault); } set { SetSetting("MaxCpuUsagePercentAllowed", value); } }
        public long MaxCpuUsagePercentAllowedDecreaseThreads { get { return GetIntSetting("MaxCpuUsagePercentAllowedDecreaseThreads", (int) ProcessUtilsSettings.MaxCpuUsagePercentAllowedDecreaseThreadsDefault); } set { SetSetting("MaxCpuUsagePercentAllowedDecreaseThreads", value); } }
        public long MinRamUsagePercentShould { get { return GetIntSetting("MinRamUsagePercentShould", (int) ProcessUtilsSettings.MinRamUsagePercentShouldDefault); } set { SetSetting("MinRamUsagePercentShould", value); } }
        public long MaxRamUsagePercentAllowed { get { return GetIntSetting("MaxRamUsagePercentAllowed", (int) ProcessUtilsSettings.MaxRamUsagePercentAllowedDefault); } set { SetSetting("MaxRamUsagePercentAllowed", value); } }
        public long ShutdownRamUsagePercent { get { return GetIntSetting("ShutdownRamUsagePercent", (int) ProcessUtilsSettings.ShutdownRamUsagePercentDefault); } set { SetSetting("ShutdownRamUsagePercent", value); } }
        public long ShutdownRamUsageAbsolut { get { return GetIntSetting("ShutdownRamUsageAbsolut", (int) ProcessUtilsSettings.ShutdownRamUsageAbsolutDefault); } set { SetSetting("ShutdownRamUsageAbsolut", value); } }
        public long IncreaseThreadCountRequestLimit { get { return GetIntSetting("IncreaseThreadCountRequestLimit", ProcessUtilsSettings.IncreaseThreadCountRequestLimitDefault); } set { SetSetting("IncreaseThreadCountRequestLimit", value); } }
        public long IncreaseUploadThreadCountRequestLimit { get { return GetIntSetting("IncreaseUploadThreadCountRequestLimit", ProcessUtilsSettings.IncreaseUploadThreadCountRequestLimitDefault); } set { SetSetting("IncreaseUploadThreadCountRequestLimit", value); } }
        public long WaitingTaskDetectFromMs { get { return GetIntSetting("WaitingTaskDetectFromMs", DatabaseUtils.WaitingTasksDetectFromMsDefault); } set { SetSetting("WaitingTaskDetectFromMs", value); } }
        public long WaitingTaskNormalTo { get { return GetIntSetting("WaitingTaskNormalTo", DatabaseUtils.WaitLevelNormalUpToDefault); } set { SetSetting("WaitingTaskNormalTo", value); } }
        public long WaitingTaskNormalCooldown { get { return GetIntSetting("WaitingTaskNormalCooldown", DatabaseUtils.WaitLevelNormalCooldownDefault); } set { SetSetting("WaitingTaskNormalCooldown", value); } }
        public long WaitingTaskAboveTo { get { return GetIntSetting("WaitingTaskAboveTo", DatabaseUtils.WaitLevelAboveUpToDefault); } set { SetSetting("WaitingTaskAboveTo", value); } }
        public long WaitingTaskAboveCooldown { get { return GetIntSetting("WaitingTaskAboveCooldown", DatabaseUtils.WaitLevelAboveCooldownDefault); } set { SetSetting("WaitingTaskAboveCooldown", value); } }
        public long WaitingTaskHighTo { get { return GetIntSetting("WaitingTaskHighTo", DatabaseUtils.WaitLevelHighUpToDefault); } set { SetSetting("WaitingTaskHighTo", value); } }
        public long WaitingTaskHighCooldown { get { return GetIntSetting("WaitingTaskHighCooldown", DatabaseUtils.WaitLevelHighCooldownDefault); } set { SetSetting("WaitingTaskHighCooldown", value); } }
        public long WaitingTaskCriticalTo { get { return GetIntSetting("WaitingTaskCriticalTo", DatabaseUtils.WaitLevelCriticalUpToDefault); } set { SetSetting("WaitingTaskCriticalTo", value); } }
        public long WaitingTaskCriticalCooldown { get { return GetIntSetting("WaitingTaskCriticalCooldown", DatabaseUtils.WaitLevelCriticalCooldownDefault); } set { SetSetting("WaitingTaskCriticalCooldown", value); } }

        // Health counters of the core service
        public long ClrProblemCounter { get { return GetIntSetting("ClrProblemCounter"); } set { SetSetting("ClrProblemCounter", value); } }
        public DateTime ClrProblemLastOccurance { get { return GetDateTimeSettings("ClrProblemLastOccurance", DateTime.MinValue); } set { SetSetting("ClrProblemLastOccurance", value); } }
        public long PingProblemCounter { get { return GetIntSetting("PingProblemCounter"); } set { SetSetting("PingProblemCounter", value); } }
        public long FirewallProblemCounter { get { return GetIntSetting("FirewallProblemCounter"); } set { SetSetting("FirewallProblemCounter", value); } }
        public long CoreShutdownCounter { get { return GetIntSetting("CoreShutdownCounter"); } set { SetSetting("CoreShutdownCounter", value); } }
        public DateTime LastCoreShutdown { get { return GetDateTimeSettings("LastCoreShutdown", DateTime.MinValue); } set { SetSetting("LastCoreShutdown", value); } }
        public long AutoRestartCoreIntervall { get { return GetIntSetting("AutoRestartCoreIntervall"); } set { SetSetting("AutoRestartCoreIntervall", value); } }

        // Database maintenance
        public bool OptimizeDatabase { get { return GetBoolSetting("OptimizeDatabase"); } set { SetSetting("OptimizeDatabase", value); } }
        public long OptimizeDbDay { get { return GetIntSetting("OptimizeDbDay"); } set { SetSetting("OptimizeDbDay", value); } }
        public long OptimizeDbIntervall { get { return GetIntSetting("OptimizeDbIntervall"); } set { SetSetting("OptimizeDbIntervall", value); } }
        public long OptimizeDbTime { get { return GetIntSetting("OptimizeDbTime"); } set { SetSetting("OptimizeDbTime", value); } }
        public DateTime LastOptimization { get { return GetDateTimeSettings("LastOptimization", DateTime.MinValue); } set { SetSetting("LastOptimization", value); } }
        public long DbRecoveryMode { get { return GetIntSetting("DbRecoveryMode"); } set { SetSetting("DbRecoveryMode", value); } }

        // Logging
        public string LogPath { get { return GetSetting("LogPath", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)); } set { SetSetting("LogPath", value); } }
        public bool LiveLogging { get { return GetBoolSetting("LiveLogging"); } set { SetSetting("LiveLogging", value); } }
        public long LogTruncationLimit { get { return GetIntSetting("LogTruncationLimit"); } set { SetSetting("LogTruncationLimit", value); } }

        // Backup
        public bool AutoBackupAktiv { get { return GetBoolSetting("AutoBackupAktiv"); } set { SetSetting("AutoBackupAktiv", value); } }
        public long AutoBackupInterval { get { return GetIntSetting("AutoBackupInterval", 24); } set { SetSetting("AutoBackupInterval", value); } }
        public DateTime LastAutoBackup { get { return GetDateTimeSettings("LastAutoBackup", DateTime.MinValue); } set { SetSetting("LastAutoBackup", value); } }
        public AutoBackupLocations AutoBackupLocation { get { return GetEnumSetting<AutoBackupLocations>("AutoBackupLocation"); } set { SetSetting("AutoBackupLocation", value); } }
        public string AutoBackupPath { get { return GetSetting("AutoBackupPath"); } set { SetSetting("AutoBackupPath", value); } }
        public string FtpBackupUrl { get { return GetSetting("FtpBackupUrl"); } set { SetSetting("FtpBackupUrl", value); } }
        public string FtpBackupUser { get { return GetSetting("FtpBackupUser"); } set { SetSetting("FtpBackupUser", value); } }
        public string FtpBackupPass { get { return GetSetting("FtpBackupPass", true); } set { SetSetting("FtpBackupPass", value, true); } }
        public long FtpBackupPort { get { return GetIntSetting("FtpBackupPort", 21); } set { SetSetting("FtpBackupPort", value); } }
        public bool FtpBackupUsePassiv { get { return GetBoolSetting("FtpBackupUsePassiv", true); } set { SetSetting("FtpBackupUsePassiv", value); } }
    }
}
