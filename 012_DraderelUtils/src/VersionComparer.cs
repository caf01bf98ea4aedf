using System;

namespace Draderel.Utils
{
    /// <summary>
    /// Helps to check version states
    /// </summary>
    public static class VersionComparer
    {
        /// <summary>
        /// Checks wether a new version is higher or equal to the old version
        /// </summary>
        public static bool IsVersionHigherOrEqual(Version oldVersion, Version newVersion)
        {
            // Unset parts count as lower, so a new 1.0 is below an old 1.0.0. A null newVersion
            // gives false.
            return oldVersion.CompareTo(newVersion) <= 0;
        }
    }
}
