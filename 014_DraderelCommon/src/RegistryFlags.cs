namespace Draderel.Common
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Flags of a running update, kept as values of the instance's registry key so that the updater,
    /// the update service and the core service share them. Reading needs the key to exist
    /// (RegistryAccess.Get throws KeyNotFoundException otherwise); writing creates it.
    /// </summary>
    public static class RegistryFlags
    {
        public static bool UpdateInProgress
        {
            get { return bool.TrueString.Equals(RegistryAccess.Get()["UpdateInProgress"]); }
            set { RegistryAccess.Get(true)["UpdateInProgress"] = value.ToString(); }
        }

        /// <summary> Until when a set UpdateInProgress is trusted; null deletes the value. </summary>
        public static DateTime? UpdateInProgressValid
        {
            get
            {
                DateTime valid;
                return DateTime.TryParse(RegistryAccess.Get()["UpdateInProgressValid"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out valid) ? valid : (DateTime?) null;
            }
            set { RegistryAccess.Get(true)["UpdateInProgressValid"] = value?.ToString("o", CultureInfo.InvariantCulture); }
        }

        /// <summary> The update token, the same value others read as RegistryAccess.Get()["Token"]. </summary>
        public static string Token
        {
            get { return RegistryAccess.Get()["Token"]; }
            set { RegistryAccess.Get(true)["Token"] = value; }
        }
    }
}
