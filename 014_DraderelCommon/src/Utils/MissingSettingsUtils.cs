/*
 * Makes sure a fixed set of settings has a value in both the database settings table and the
 * registry, filling gaps from the other store or from a built-in default. Check walks the list and
 * calls RepairDatabase and then RepairRegistry for each key, so a value found in only one store is
 * copied to the other. When both are empty, the database gets the default first and the registry
 * then copies it from there. The setting Version is kept in the registry under the name
 * ApplicationVersion.
 */
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Utils;
using System;
using System.Collections.Generic;
using Draderel.Common.Database;

namespace Draderel.Common.Utils
{
	/// <summary>
	/// Diese Klasse checkt, ob wichtige Einstellungen in der Datenbank oder der Registry vorhanden waren. 
    /// Ist dies nicht der Fall, so wird dieses nachgetragen.
    /// </summary>
    public static class MissingSettingsUtils
    {
        public static void Check()
        {
            foreach (var setting in new Dictionary<String, String>
            {
                { "Token", String.Empty },
                { "UpdateAvailable", Boolean.FalseString },
                { "UpdateInProgress", Boolean.FalseString },
                { "UpdateInProgressValid", string.Empty },
                { "StartRemoteUpdate", Boolean.FalseString },
                { "Version", VersionUtils.Standardversion.ToString() },
                { "ApplicationVersion", VersionUtils.Standardversion.ToString() },
                { "LoginPass", string.Empty },
                { "LoginUser", string.Empty },
                { "InitialConfigDone", Boolean.FalseString },
                { "UniqueId", string.Empty },
                { "Language", "de" },
                { "Skin", "Office 2013" },
                { "Architektur", "x64" }
            })
            {
                // Each repair is wrapped separately, so a failing key or store logs a warning and
                // the loop moves on. The database step must come first for the registry step to
                // copy a freshly repaired value.
                ExceptionUtils.DoCatched(() => RepairDatabase(setting.Key, setting.Value), false, Log.LogLevel.Warning);
                ExceptionUtils.DoCatched(() => RepairRegistry(setting.Key, setting.Value), false, Log.LogLevel.Warning);
            }
        }

        /// <summary>
        /// Repairs the database.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        public static void RepairDatabase(String key, String defaultValue)
        {
            DatabaseConnector.DoWith(unicorn =>
            {
                var settingValue = UEinstellungen.GetSettingValue(unicorn, key);

                // Only a database value without content is repaired; existing values are never
                // overwritten. Example: with Version empty in the database and ApplicationVersion
                // set in the registry, that registry value is written into Version.
                if (!TextUtils.HasContent(settingValue))
                {
                    var settingRegistryValue = GetValueFromRegistry(key.Equals("Version") ? "ApplicationVersion" : key);

                    var repairValue = TextUtils.HasContent(settingRegistryValue)
                        ? settingRegistryValue
                        : defaultValue;

                    // The default is written even when it is empty, as for Token or UniqueId; only
                    // values with content are logged.
                    UEinstellungen.SetSettingValue(unicorn, key, repairValue);

                    if (repairValue != null && TextUtils.HasContent(repairValue))
                        Log.Info("Successfully repaired database setting {0}: {1}", key, repairValue);
                }
            }, new UnicornLogin());
        }

        /// <summary>
        /// Repairs the registry.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        public static void RepairRegistry(String key, String defaultValue)
        {
            // Registry repairs are attempted only for administrators; otherwise the method returns
            // without reading anything.
            if (!AdminUtils.IsAdministrator()) return;

            if (!TextUtils.HasContent(GetValueFromRegistry(key.Equals("Version") ? "ApplicationVersion" : key)))
            {
                String settingsDatabaseValue = null;
                // Reads the database value over its own connection; if that value has no content,
                // the default is written instead.
                DatabaseConnector.DoWith(unicorn => { settingsDatabaseValue = UEinstellungen.GetSettingValue(unicorn, key); }, new UnicornLogin());

                RegistryAccess registry = RegistryAccess.Get(true);

                var repairValue = TextUtils.HasContent(settingsDatabaseValue)
                    ? settingsDatabaseValue
                    : defaultValue;

                registry[key.Equals("Version") ? "ApplicationVersion" : key] = repairValue;

                if (repairValue != null && TextUtils.HasContent(repairValue))
                    Log.Info("Successfully repaired registry setting {0}: {1}", key, repairValue);
                    
            }
        }

        /// <summary>
        /// Gets the value from registry.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private static String GetValueFromRegistry(String key)
        {
            // Read failures are logged and give an empty string, which the callers then fill from
            // the other store or the default.
            RegistryAccess registry = RegistryAccess.Get(true);
            String result = String.Empty;

            try
            {
                result = registry[key];
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            return result;
        }
    }
}
