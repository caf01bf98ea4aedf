/*
 * Reads the version string from tversion and uses it in two ways: to report the database version,
 * cached per shop, and to check it against the minimum, maximum and exempt versions in the
 * application settings. GetVersion falls back to the configured minimum when the table cannot be
 * read. CheckWawiVersion returns false only when the version lies below the minimum or above the
 * maximum.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TVersion : WawiTable
    {
        public enum Columns
        {
            Version = 0
        }

        /// <summary>
        /// Process-wide cache from shop Id to version, shared by all calls. Nothing here removes
        /// entries, so a shop's version is resolved once per process.
        /// </summary>
        private static Dictionary<long, Version> versions = new Dictionary<long, Version>();

        public TVersion() : base(typeof (Columns))
        {
        }

        public override string TableName => "tversion";

        /// <summary>
        /// Null when cVersion does not parse, because TryParse leaves the out value null on
        /// failure.
        /// </summary>
        public Version Version => ParseVersion(this[(int) Columns.Version]);

        private Version ParseVersion(string input)
        {
            Version version;
            Version.TryParse(input, out version);
            return version;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Version,"cVersion");
        }

        /// <summary>
        /// Without a shop nothing is cached, so every call queries the table.
        /// </summary>
        public static Version GetVersion(DatabaseConnector wawi)
        {
            return GetVersion(wawi, null);
        }

        public static Version GetVersion(DatabaseConnector wawi, UShop shop)
        {
            Version returnValue = new Version("0.9.9923");
            
            // A cached value is returned without touching the database.
            if (shop != null && versions.ContainsKey(shop.Id))
            {
                return versions[shop.Id];
            }
            
            try
            {
                // Reads the first row only; if this throws for any reason, the catch below takes
                // the settings fallback.
                returnValue = wawi.Select<TVersion>().ExecuteFirst().Version;

                if (shop != null)
                {
                    versions[shop.Id] = returnValue;
                }
            }
            catch
            {
                try
                {
                    try
                    {
                        // Opens its own connection with UnicornLogin to read ApplicationSettings;
                        // MinWawiVersion replaces the default only when the settings load.
                        DatabaseConnector unicorn = new DatabaseConnector();
                        unicorn.Connect(new UnicornLogin(), false);
                        ApplicationSettings appsett = SettingsConnector.LoadSettings(unicorn);

                        if (appsett != null)
                        {
                            returnValue = appsett.MinWawiVersion;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                        // beim Einspielen des Fix oder nach dem Update wird versucht auf die Spalte MinWawiVersion zuzugreifen
                        // diese existiert anfänglich evtl. noch nicht --> keine Exception
                    }

                    // Whatever value was reached, either the default or MinWawiVersion, is cached,
                    // so a failed read is not retried for this shop.
                    if (shop != null)
                    {
                        versions[shop.Id] = returnValue;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error on getting wawiversion from table tversion");
                    Log.Error(ex);
                }
            }

            // Prefers the cached value when one was stored, otherwise returns the local result.
            if (shop != null && versions.ContainsKey(shop.Id))
            {
                return versions[shop.Id];
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true unless the version is below MinWawiVersion or above MaxWawiVersion; a
        /// version equal to ExceedingWawiVersion passes either way. Example: with min 1.5.0 and max
        /// 1.6.0, version 1.6.2 fails unless ExceedingWawiVersion is 1.6.2. Missing settings, or
        /// any exception, also let the check pass.
        /// </summary>
        public static bool CheckWawiVersion(DatabaseConnector unicorn, DatabaseConnector wawi)
        {
            try
            {
                ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);

                if (settings != null)
                {
                    Version limitedVersion = settings.ExceedingWawiVersion;
                    Version min = settings.MinWawiVersion;
                    Version max = settings.MaxWawiVersion;

                    Boolean limited = false;

                    TVersion version = wawi.Select<TVersion>().ExecuteFirst();
                    Version versionInfo = version != null ? version.Version : null;
                    // ToString(3) renders major.minor.build for the log messages; a version that
                    // could not be read shows as "null".
                    String versionString = versionInfo != null ? versionInfo.ToString(3) : "null";

                    if (limitedVersion != null && versionInfo != null)
                    {
                        if (versionInfo == limitedVersion)
                        {
                            limited = true;
                        }
                    }

                    if (!limited)
                    {
                        if (min != null)
                        {
                            // A version that could not be read fails whichever bound is set.
                            if (versionInfo == null || versionInfo < min)
                            {
                                Log.Error("Die Wawi Version {0} des ausgewählten Mandanten ist zu niedrig.\r\n\r\nBitte updaten Sie die entsprechende Wawi, bzw. den Mandanten mindestens auf Version {1},\r\nbzw. wählen Sie einen anderen Mandanten mit der entsprechenden Version (oder höher) aus.", versionString, min.ToString(3));
                                return false;
                            }
                        }

                        if (max != null)
                        {
                            if (versionInfo == null || versionInfo > max)
                            {
                                Log.Error("Die Wawi Version {0} des ausgewählten Mandanten ist zu hoch.\r\n\r\nunicorn 2 ist derzeit maximal bis Version {1} freigegeben,\r\nbitte wählen Sie einen anderen Mandanten mit der entsprechenden Version (oder niedriger) aus.", versionString, max.ToString(3));
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return true;
        }
    }
}
