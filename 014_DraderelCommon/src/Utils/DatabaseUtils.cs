/*
 * Measures database load by counting waiting tasks, turns that count into a wait level and a
 * per-host wait time, and shares these wait times through the stored settings so that callers
 * reading HostWaitTime pick up values saved elsewhere. CheckDatabase first loads the user-tunable
 * thresholds once through LoadUserLimits. It then classifies the count in CheckWaitingTasks, maps
 * the level to a WaitTime in GetWaitTime, writes the host's entry into the shared hostWaitTime
 * dictionary and saves it. GetSleepTime reads that dictionary back and returns the configured
 * cooldown for the stored level. The class also starts a background maintenance run and tells
 * whether a server name points at this machine.
 */
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using System.Collections.Generic;
using System;
using Microsoft.VisualBasic;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using System.Threading;
namespace Draderel.Common.Utils
{
	public static class DatabaseUtils
    {

        #region DECLARATIONS
        /// <summary>
        /// These are the live thresholds. Each ...UpTo is the inclusive upper bound of the
        /// waiting-task count for its level in CheckWaitingTasks, and each ...Cooldown is what
        /// GetSleepTime returns for hosts at that level. They start at the built-in numbers and are
        /// overwritten from settings by LoadUserLimits.
        /// </summary>
        public static int WaitingTasksDetectFromMs = 200;
        public static int WaitLevelNormalUpTo = 2;
        public static int WaitLevelNormalCooldown = 0;
        public static int WaitLevelAboveUpTo = 4;
        public static int WaitLevelAboveCooldown = 5;
        public static int WaitLevelHighUpTo = 6;
        public static int WaitLevelHighCooldown = 50;
        public static int WaitLevelCriticalUpTo = 8;
        public static int WaitLevelCriticalCooldown = 500;
        /// <summary>
        /// Each ...Default field holds the same number that the live field of the same name starts
        /// with, so the built-in values stay available after LoadUserLimits overwrites the live
        /// ones.
        /// </summary>
        public static int WaitingTasksDetectFromMsDefault = 200;
        public static int WaitLevelNormalUpToDefault = 2;
        public static int WaitLevelNormalCooldownDefault = 0;
        public static int WaitLevelAboveUpToDefault = 4;
        public static int WaitLevelAboveCooldownDefault = 5;
        public static int WaitLevelHighUpToDefault = 6;
        public static int WaitLevelHighCooldownDefault = 50;
        public static int WaitLevelCriticalUpToDefault = 8;
        public static int WaitLevelCriticalCooldownDefault = 500;
        /// <summary>
        /// The underlying numbers equal the default ...UpTo thresholds and give the order Normal
        /// &lt; Above &lt; High &lt; Critical that CheckDatabase relies on when it compares levels
        /// with &gt;.
        /// </summary>
        public enum WaitLevel
        {
            Normal = 2,
            Above = 4,
            High = 6,
            Critical = 8
        }
        /// <summary>
        /// These numbers are what gets stored per host in hostWaitTime, and GetSleepTime matches on
        /// the same literals 5, 50 and 500. Changing a value here without changing that switch
        /// sends the host to the Normal cooldown.
        /// </summary>
        public enum WaitTime
        {
            Normal = 0,
            Above = 5,
            High = 50,
            Critical = 500
        }
        /// <summary>
        /// This is set only after a complete successful load, so LoadUserLimits reads settings at
        /// most once while this class is loaded on success and keeps retrying on later calls after
        /// a failure.
        /// </summary>
        private static bool userLimitsLoaded;

        /// <summary>
        /// Copies the nine waiting-task limits from the stored settings into the live fields over
        /// its own connection. Any exception is logged as a warning and swallowed; fields converted
        /// before the failure keep their new values while the rest keep their previous ones.
        /// </summary>
        private static void LoadUserLimits()
        {
            try
            {
                if (userLimitsLoaded) return;

                var connector = new DatabaseConnector();
                connector.Connect(new UnicornLogin(), false);

                var settings = SettingsConnector.LoadSettings(connector);
                WaitingTasksDetectFromMs = Convert.ToInt32(settings.WaitingTaskDetectFromMs);
                WaitLevelNormalUpTo = Convert.ToInt32(settings.WaitingTaskNormalTo);
                WaitLevelNormalCooldown = Convert.ToInt32(settings.WaitingTaskNormalCooldown);
                WaitLevelAboveUpTo = Convert.ToInt32(settings.WaitingTaskAboveTo);
                WaitLevelAboveCooldown = Convert.ToInt32(settings.WaitingTaskAboveCooldown);
                WaitLevelHighUpTo = Convert.ToInt32(settings.WaitingTaskHighTo);
                WaitLevelHighCooldown = Convert.ToInt32(settings.WaitingTaskHighCooldown);
                WaitLevelCriticalUpTo = Convert.ToInt32(settings.WaitingTaskCriticalTo);
                WaitLevelCriticalCooldown = Convert.ToInt32(settings.WaitingTaskCriticalCooldown);

                connector.Disconnect();

                userLimitsLoaded = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Maps an instance name to its stored WaitTime number. The getter may replace this
        /// reference with the dictionary from settings, and CheckDatabase changes whichever
        /// instance is current in place.
        /// </summary>
        private static Dictionary<string, long> hostWaitTime = new Dictionary<string, long>();
        /// <summary>
        /// Stays false until the setter or CheckDatabase has run in this process; until then the
        /// getter neither reads settings nor returns the shared dictionary.
        /// </summary>
        private static bool waitTimeInitialLoaded = false;
        private static DateTime lastHostWaitTimeSync;
        public static Dictionary<string, long> HostWaitTime
        {
            get
            {
                // Returns a fresh empty dictionary, so writes to it before initialisation are lost
                // and GetSleepTime yields the Normal cooldown for every host.
                if (!waitTimeInitialLoaded) return new Dictionary<string, long>();

                // Re-reads from settings at most once every five seconds; between reloads the
                // cached dictionary is returned.
                if (lastHostWaitTimeSync < DateTime.Now.AddSeconds(-5))
                {
                    try
                    {
                        DatabaseConnector.DoWithUnicorn(unicorn =>
                        {
                            var settings = SettingsConnector.LoadSettings(unicorn);
                            if (settings != null)
                            {
                                hostWaitTime = settings.HostWaitTime;
                            }
                        });
                    }
                    catch
                    {
                    }

                    // The timestamp advances even when the reload threw or settings were null. A
                    // failed reload is therefore not retried for another five seconds, and the old
                    // dictionary keeps being served.
                    lastHostWaitTimeSync = DateTime.Now;
                }



                return hostWaitTime;
            }
            set
            {

                try
                {
                    // The local value is set before saving, so it is kept even if loading or
                    // saving settings throws; that exception is swallowed.
                    waitTimeInitialLoaded = true;
                    hostWaitTime = value;

                    lastHostWaitTimeSync = DateTime.Now;

                    // Loads the current settings, replaces only HostWaitTime and saves them back,
                    // leaving the other setting values as loaded.
                    DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        var settings = SettingsConnector.LoadSettings(unicorn);
                        if (settings != null)
                        {
                            settings.HostWaitTime = value;
                            SettingsConnector.SaveSettings(unicorn, nameof(DatabaseUtils), settings, true);
                        }
                    });
                }
                catch { }

            }
        }

        /// <summary>
        /// Looks up the host's stored WaitTime number, passing 0 as the fallback, and turns it into
        /// the configured cooldown. Example: a host stored as 50 (High) returns
        /// WaitLevelHighCooldown, which is 50 by default. A host stored as 0, missing, or with any
        /// other number returns WaitLevelNormalCooldown.
        /// </summary>
        public static int GetSleepTime(String host) {
            long sleeptime = HostWaitTime.Get(host, 0L);
            switch (sleeptime) {
                case 5:
                    return WaitLevelAboveCooldown;
                case 50:
                    return WaitLevelHighCooldown;
                case 500:
                    return WaitLevelCriticalCooldown;
                default:
                    return WaitLevelNormalCooldown;
            }

            
        }

        /// <summary>
        /// Checks the database.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="login">The login.</param>
        /// <param name="waitingTimeMs">The waiting time ms.</param>
        public static void CheckDatabase(DatabaseConnector connector, ILogin login, int waitingTimeMs = 80)
        {
            try
            {
                // Loads the user limits first so CheckWaitingTasks classifies against the
                // configured thresholds; if loading fails, the built-in ones are used.
                LoadUserLimits();

                // The level is measured even without a usable login, but it is recorded and saved
                // only when login and its Instance are present.
                var waitLevel = CheckWaitingTasks(connector, waitingTimeMs);
                if (login != null && login.Instance != null)
                {
                    // For High or Critical, this blocks the calling thread for five seconds and
                    // measures again. Only the second reading is kept, and a warning is logged if
                    // it is still above Above.
                    if (waitLevel > WaitLevel.Above)
                    {
                        Thread.Sleep(5000);
                        waitLevel = CheckWaitingTasks(connector, waitingTimeMs);
                        if (waitLevel > WaitLevel.Above)
						{
                            Log.Warning("{0} WaitLevel is: {1}", login.Instance, waitLevel);
                        }
                    }

                    // Example with the default limits: 5 waiting tasks gives High, GetWaitTime
                    // maps it to WaitTime.High, and 50 is stored for this instance.
                    var newWaitTime = (int)GetWaitTime(waitLevel);

                    // Marks the dictionary as initialised so the HostWaitTime getter serves and
                    // refreshes it from now on.
                    waitTimeInitialLoaded = true;

                    // Updates the entry in whichever dictionary instance is current, which may be
                    // the one last loaded from settings, so other hosts' entries are kept.
                    if (!hostWaitTime.ContainsKey(login.Instance))
                    {
                        hostWaitTime.Add(login.Instance, newWaitTime);
                    }
                    else
                    {
                        hostWaitTime[login.Instance] = newWaitTime;
                    }

                    lastHostWaitTimeSync = DateTime.Now;

                    // Saves the whole dictionary over HostWaitTime in settings, including other
                    // instances' entries as this process last saw them.
                    DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        var settings = SettingsConnector.LoadSettings(unicorn);
                        if (settings != null)
                        {
                            settings.HostWaitTime = hostWaitTime;
                            SettingsConnector.SaveSettings(unicorn, nameof(DatabaseUtils), settings, true);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures anywhere in this method, including the database queries, are only
                // logged at verbose level and never reach the caller.
                Log.Verbose(ex);
            }
        }

        /// <summary>
        /// Gets the wait time.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        private static WaitTime GetWaitTime(WaitLevel level)
        {
            // Normal, and any value outside the enum, gives WaitTime.Normal (0). High and Critical
            // also log a warning with the new number of milliseconds.
            switch (level)
            {
                case WaitLevel.Above:
                    return WaitTime.Above;
                case WaitLevel.High:
                    Log.Warning("Set WaitTime to {0} ms", ((int)WaitTime.High).ToString());
                    return WaitTime.High;
                case WaitLevel.Critical:
                    Log.Warning("Set WaitTime to {0} ms", ((int)WaitTime.Critical).ToString());
                    return WaitTime.Critical;
                default:
                    return WaitTime.Normal;
            }
        }

        /// <summary>
        /// Checks the waiting tasks.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="waitingTimeMs">The waiting time ms.</param>
        /// <returns></returns>
        private static WaitLevel CheckWaitingTasks(DatabaseConnector connector, int waitingTimeMs = 80)
        {
            var waitingTasks = Database.Views.VWaitingTasks.GetWaitingTasks(connector, waitingTimeMs);

            // The bounds are checked from lowest to highest and are inclusive. Example with the
            // default limits: up to 2 gives Normal, 3 to 4 gives Above, 5 to 6 gives High, and 7
            // or more gives Critical.
            if (waitingTasks <= WaitLevelNormalUpTo)
            {
				return WaitLevel.Normal;
			}
            if (waitingTasks <= WaitLevelAboveUpTo)
			{
                return WaitLevel.Above;
			}
            if (waitingTasks <= WaitLevelHighUpTo)
            {
                return WaitLevel.High;
            }

            return WaitLevel.Critical;
        }

        /// <summary>
        /// Connects with a master login to the same database and loads settings. Only if settings
        /// exist does it start a background thread, and it returns without waiting for that thread.
        /// The thread opens its own connection and runs backup, log backup and shrink, then applies
        /// the optimisation and the database options one by one.
        /// </summary>
        public static void OptimizeDatabase()
        {
            try
            {
                Action<DatabaseConnector> database = (DatabaseConnector unicorn) =>
                {
                    try
                    {
                        var settings = SettingsConnector.LoadSettings(unicorn);
                        if (settings != null)
                        {
                            try
                            {
                                // Only failures to create or start the thread reach the catch
                                // below; errors inside the thread happen after this method has
                                // returned.
                                new Thread(new ThreadStart(() =>
                                {
                                    DatabaseConnector.DoWith(unicornInternal =>
                                    {
                                        try
                                        {
                                            var configurator = new DatabaseConfigurator();
                                            // If this connect throws, the backups, the shrink and
                                            // Disconnect are skipped by the empty catch, but the
                                            // statements after it still run.
                                            configurator.Connect(new RegistryMasterLogin());
                                            try
                                            {
                                                Log.Info("Backup UNICORN database ...");
                                                // A non-empty result is logged as the backup
                                                // location and an empty one as an error at Info
                                                // level. Any exception from either backup is
                                                // swallowed silently, and the shrink still follows.
                                                var backuped = configurator.Backup(new UnicornLogin(), true, true);
                                                if (TextUtils.HasContent(backuped))
                                                {
                                                    Log.Info("UNICORN database successfully backuped to: {0}", backuped);
                                                }
                                                else
                                                {
                                                    Log.Info("Error on create Backup, check log!");
                                                }

                                                var backupedLog = configurator.BackupLog(new UnicornLogin(), true, true);
                                                if (TextUtils.HasContent(backupedLog))
                                                {
                                                    Log.Info("UNICORN database log successfully backuped to: {0}", backupedLog);
                                                }
                                                else
                                                {
                                                    Log.Info("Error on create Log Backup, check log!");
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            // The shrink runs after the backups even when they
                                            // failed, using the configurator's data path.
                                            ExceptionUtils.DoCatched(() => Database.Unicorn.Procedures.Unicorn.ShrinkDatabase(unicornInternal, new UnicornLogin().Database, configurator.GetDataPath()), false, Log.LogLevel.Warning);
                                            configurator.Disconnect();
                                        }
                                        catch
                                        {
                                        }
                                        // Each step is wrapped separately and logs a warning on
                                        // failure, so one failing statement does not stop the ones
                                        // after it. settings is the object loaded by the outer
                                        // connection before the thread started.
                                        ExceptionUtils.DoCatched(() => Database.Unicorn.Procedures.Unicorn.OptimizeDatabase(unicornInternal, settings.DbRecoveryMode), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL MODIFY FILE (NAME = DRADEREL1, FILEGROWTH = 1024MB)"), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL MODIFY FILE (NAME = DRADEREL_Log, FILEGROWTH = 1024MB)"), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL SET AUTO_CLOSE OFF"), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL SET AUTO_SHRINK OFF WITH NO_WAIT"), false, Log.LogLevel.Warning);
                                        // The compatibility level is raised step by step from 90
                                        // to 130. A level the server rejects is logged and
                                        // skipped, so the database ends at the last level that
                                        // succeeded.
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL SET COMPATIBILITY_LEVEL = 90"), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL SET COMPATIBILITY_LEVEL = 100"), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL SET COMPATIBILITY_LEVEL = 110"), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL SET COMPATIBILITY_LEVEL = 120"), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => unicornInternal.Execute("ALTER DATABASE DRADEREL SET COMPATIBILITY_LEVEL = 130"), false, Log.LogLevel.Warning);

                                    }, new RegistryMasterLogin { Database = new UnicornLogin().Database });

                                })).Start();

                            }
                            catch (Exception ex)
                            {
                                Log.Warning("Error on optimizing unicorn database:");
                                Log.Warning(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                };

                DatabaseConnector.DoWith(database, new RegistryMasterLogin { Database = new UnicornLogin().Database });
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        public static bool IsLocal(String server)
        {
            if (!server.HasContent())
                return false;

            if (server.Contains(","))
            {
                server = server.Substring(0, server.IndexOf(","));
            }

            if (server.Contains(":"))
            {
                server = server.Substring(0, server.IndexOf(":"));
            }

            server = server.Trim();

            if (server.Contains("127.0.0.1") || server.Contains("localhost") || server.Contains("(local)"))
                return true;

            // This lookup is outside the try, so a failure resolving the local host name throws to
            // the caller, while a failure resolving server returns false.
            var localIPs = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            System.Net.IPHostEntry serverIPs = null;

            try
            {
                serverIPs = System.Net.Dns.GetHostEntry(server);
            }
            catch
            {
                return false;
            }

            // Returns true if any resolved address is a loopback address or appears among the
            // local host's addresses. Array.IndexOf uses IPAddress.Equals, which compares by
            // value, so it finds matches across separate lookups.
            foreach (System.Net.IPAddress serverIP in serverIPs.AddressList)
            {
                if (System.Net.IPAddress.IsLoopback(serverIP) || Array.IndexOf<System.Net.IPAddress>(localIPs.AddressList, serverIP) != -1)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
