/*
 * Keeps one static database connection, opened when the class is first used, and answers version
 * questions: whether a numbered update is recorded as applied in the stored settings, and whether
 * the current version is at least a given one.
 */
using System;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Updater
{
    internal static class VersionManager
    {
        private static DatabaseConnector unicornConnector;

        static VersionManager()
        {
            unicornConnector = new DatabaseConnector();

            // A failed connect is only logged, so the class still loads.
            try
            {
                unicornConnector.Connect(new UnicornLogin(), false);
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        public static Version Version
        {
            get { return VersionUtils.Version; }
            set { VersionUtils.Version = value; }
        }

        public static bool IsUpdateApplied(int updateNr)
        {
            bool applied = false;

            // Any exception while loading settings or reading entry updateNr results in false
            // rather than an error.
            try
            {
                applied = SettingsConnector.LoadSettings(unicornConnector).AppliedUpdates[updateNr];
            }
            catch (Exception)
            {
            }

            return applied;
        }

        public static bool IsVersionHigherOrEqual(Version version)
        {
            return VersionComparer.IsVersionHigherOrEqual(Version, version);
        }
    }
}
