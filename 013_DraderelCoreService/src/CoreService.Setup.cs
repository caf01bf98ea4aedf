/*
 * Runs start-up maintenance for the service against a central database and the JTL databases that
 * its shops and logisticans point to. All methods except CreateBatchNew start a new thread and
 * return at once; each thread opens a central connection, reads shops, settings or JTL accesses,
 * and then opens each JTL database to run SQL scripts, add or drop triggers, record versions or
 * update pictures. Exceptions are caught at each level, so one failing database, shop or script is
 * logged or skipped and the rest go on. The locker and lockerWawiVersion objects serialise
 * per-shop work between threads, and changed ApplicationSettings are saved back under "Core".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Core.Properties;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Core.Service
{
    public partial class CoreService : ServiceExpander
    {
        /// <summary>
        /// Deploys the SQL scripts. The JTL databases get theirs first, then the central database,
        /// and finally the shipping trigger is added to or dropped from each JTL database depending
        /// on whether a logistican uses it.
        /// </summary>
        private static void ExecuteSqlFile()
        {
            try
            {
                // The work runs off the calling thread; a failure to open the central connection
                // itself ends in the empty catch at the bottom of the lambda.
                var thread = new Thread(() =>
                {
                    try
                    {
                        DatabaseConnector.DoWith(unicorn =>
                        {
                            Log.Info("Executing trigger sql file");
                            // Every JTL access returned here gets the same five scripts, whether
                            // or not a logistican uses it.
                            var jtlAccesses = UShop.GetAllJtlAccesses(unicorn, true);
                            foreach (var jtlAccess in jtlAccesses)
                            {
                                try
                                {
                                    DatabaseConnector.DoWith(wawi =>
                                    {
                                        // The scripts run in a fixed order: base, functions,
                                        // views, procedures, then triggers. Each one is wrapped
                                        // separately, so a failing script is logged as a warning
                                        // and the next still runs. If the connection to one
                                        // database fails, the empty catch moves on to the next
                                        // access.
                                        ExceptionUtils.DoCatched(() => wawi.Execute(Resources.wawi), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => wawi.Execute(Resources.wawiFunction), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => wawi.Execute(Resources.wawiView), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => wawi.Execute(Resources.wawiProcedure), false, Log.LogLevel.Warning);
                                        ExceptionUtils.DoCatched(() => wawi.Execute(Resources.wawiTrigger), false, Log.LogLevel.Warning);
                                    }, jtlAccess);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            try
                            {
                                // This call starts its own thread and returns, so its trigger
                                // check runs alongside the central scripts below rather than after
                                // them.
                                CheckUseShopInsteadOfTrigger();
                            }
                            catch
                            {
                            }

                            // The central database gets its view, procedure and trigger scripts,
                            // each wrapped on its own like the JTL scripts.
                            ExceptionUtils.DoCatched(() => unicorn.Execute(Resources.draderelView), false, Log.LogLevel.Warning);
                            ExceptionUtils.DoCatched(() => unicorn.Execute(Resources.unicornProcedure), false, Log.LogLevel.Warning);
                            ExceptionUtils.DoCatched(() => unicorn.Execute(Resources.draderelTrigger), false, Log.LogLevel.Warning);


                            try
                            {
                                // Shops and logisticans are read separately so their JTL accesses
                                // can be compared below.
                                var shops = UShop.GetShops(unicorn, false);
                                // HashSets collapse equal JTLAccess values, so a database shared
                                // by several shops is handled once per set.
                                var shopAccesses = new HashSet<JTLAccess>();

                                var logisticans = UShop.GetLogistican(unicorn);
                                var logisticanAccesses = new HashSet<JTLAccess>();

                                foreach (var shop in shops)
                                {
                                    var shopSettings = ShopSettings.Load(unicorn, shop);
                                    shopAccesses.Add(shopSettings.JtlAccess);
                                }
                                foreach (var logistican in logisticans)
                                {
                                    var shopSettings = ShopSettings.Load(unicorn, logistican);
                                    logisticanAccesses.Add(shopSettings.JtlAccess);
                                }


                                foreach (var access in shopAccesses)
                                {
                                    // Matching uses only Instance and Database. Example: if a shop
                                    // and a logistican both use instance A, database X, the
                                    // trigger there stays. A shop on A/Y with no logistican gets
                                    // the trigger dropped and its pending rows deleted.
                                    if (!logisticanAccesses.Any(logisticanAccess =>
                                        logisticanAccess.Instance.Equals(access.Instance) &&
                                        logisticanAccess.Database.Equals(access.Database)))
                                    {
                                        try
                                        {
                                            DatabaseConnector.DoWith(wawi =>
                                            {
                                                // Drops the trigger if present, then deletes queued
                                                // rows of type 'Versand' with status 'Add', which
                                                // are the rows that trigger creates.
                                                ExceptionUtils.DoCatched(() =>
                                                    wawi.Execute(
                                                        "IF EXISTS (SELECT * FROM sysobjects WHERE name = 'draderel_trVersand') EXEC('DROP TRIGGER draderel_trVersand')"),
                                                    false, Log.LogLevel.Warning);
                                                ExceptionUtils.DoCatched(() =>
                                                    wawi.Execute(
                                                        "DELETE FROM draderel_tChangeCache WHERE cType = 'Versand' AND cStatus = 'Add'"),
                                                    false, Log.LogLevel.Warning);
                                            }, access);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }

                                // Every logistican database gets the trigger; IF NOT EXISTS lets
                                // repeated start-ups pass over an existing trigger instead of
                                // failing.
                                foreach (var access in logisticanAccesses)
                                {
                                    try
                                    {
                                        DatabaseConnector.DoWith(wawi =>
                                            {
                                                // CREATE TRIGGER must start its own batch in SQL
                                                // Server, so it is sent through EXEC as a string,
                                                // with inner quotes doubled. The trigger walks the
                                                // inserted rows with a cursor and queues only rows
                                                // whose cIdentCode is null or empty, calling
                                                // draderel_spAddChangedWithRetry with 'Add',
                                                // 'Versand' and the row key. Example: inserting
                                                // three rows where one has an ident code queues two.
                                                ExceptionUtils.DoCatched(() =>
                                                    wawi.Execute(@"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name = 'draderel_trVersand')
                                                    EXEC('
                                                        CREATE TRIGGER draderel_trVersand
                                                            ON tVersand
                                                            AFTER INSERT
                                                            AS
                                                                DECLARE @kPk INT
                                                                DECLARE @cIdentCode VARCHAR(255)
        		                                                    DECLARE ins1 CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kVersand, inserted.cIdentCode FROM inserted
    		                                                        OPEN ins1

    		                                                        FETCH NEXT FROM ins1 INTO @kPk, @cIdentCode
    		                                                        WHILE (@@FETCH_STATUS = 0)
    		                                                            BEGIN
    		                                                                IF (@cIdentCode IS NULL OR @cIdentCode = '''')
    		            		                                                    BEGIN
                    				                                                    EXEC draderel_spAddChangedWithRetry @cStatus = ''Add'', @cType = ''Versand'', @kWawiId = @kPk
    										                                                    END
                                                                        FETCH NEXT FROM ins1 INTO @kPk, @cIdentCode
    		                                                            END
    		                                                        CLOSE ins1
                                                                DEALLOCATE ins1
                                                    ');"), false, Log.LogLevel.Warning);
                                            }, access
                                        );
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                            }
                            catch (Exception x)
                            {
                                // A failure while loading shop or logistican settings aborts the
                                // whole trigger section with one warning; scripts that already ran
                                // stay applied.
                                Log.Warning(x);
                            }
                        },
                            new RegistryMasterLogin { Database = new UnicornLogin().Database }
                        );
                    }
                    catch (Exception)
                    {
                    }
                });
                thread.Start();
            }
            catch (Exception x)
            {

                // Only a failure to create or start the thread lands here; errors in the work are
                // handled inside the thread.
                Log.Warning(x);
            }
        }

        /// <summary>
        /// Deletes old temporary files on a separate thread by scanning a list of candidate temp
        /// folders.
        /// </summary>
        private static void DeleteOldTempPictures()
        {
            try
            {
                Log.ReleaseVerbose("Delete old temp pictures");
                var thread = new Thread(() =>
                {
                    // The candidates are the connector's own temp folder, the system temp path,
                    // TEMP from the default, user, machine and process scopes, the user profile,
                    // and Local\Temp under ApplicationData. An unset variable gives null, which
                    // Directory.Exists treats as missing. A folder listed twice is scanned twice,
                    // and the second pass finds its files already gone.
                    var tempFilesPaths = new List<string> { UnicornEnvironment.TempDirPath };
                    tempFilesPaths.AddRange(new List<string>
                    {
                        Path.GetTempPath(), Environment.GetEnvironmentVariable("TEMP"),
                        Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User),
                        Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine),
                        Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process),
                        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Local",
                            "Temp")
                    });
                    // The cutoff is local time minus one day. Example: a file created 30 hours ago
                    // is at or before the cutoff and is deleted; one created 2 hours ago is kept.
                    var toBeDeleted = DateTime.Now.AddDays(-1);
                    foreach (var tempFilesPath in tempFilesPaths)
                    {
                        try
                        {
                            if (!Directory.Exists(tempFilesPath))
                                continue;
                            // When access to the connector's own temp folder is lacking, full access is
                            // granted and checked again. A folder is skipped if the second check still fails.
                            if (!DirectoryUtils.HasPermissions(tempFilesPath))
                            {
                                // The case-insensitive comparison still matches the connector's
                                // own folder when the casing differs.
                                if (string.Equals(tempFilesPath, UnicornEnvironment.TempDirPath, StringComparison.OrdinalIgnoreCase))
                                    DirectoryUtils.GrantFullAccessToEveryone(tempFilesPath);
                                if (!DirectoryUtils.HasPermissions(tempFilesPath))
                                    continue;
                            }

                            // GetFiles lists only the top level, so files in subfolders are never
                            // examined.
                            foreach (var item in Directory.GetFiles(tempFilesPath))
                            {
                                try
                                {
                                    // The test runs on the lowercased full path, not only the file
                                    // name. "draderel" may therefore match a folder name, and
                                    // ".tmp" matches anywhere, so "a.tmp.log" also qualifies.
                                    if (item.ToLower().Contains("draderel") &&
                                        item.ToLower().Contains(".tmp") && File.GetCreationTime(item) <= toBeDeleted)
                                    {
                                        FileUtils.DeleteIfExists(item);
                                    }
                                }
                                catch (Exception x)
                                {
                                    // A file that can't be read or deleted is logged and the loop
                                    // goes on with the next file.
                                    Log.Warning(x);
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            // A folder-level failure, such as listing the folder, is logged and
                            // the next candidate folder is tried.
                            Log.Warning(x);
                        }
                    }
                });
                thread.Start();
            }
            catch (Exception x)
            {

                Log.Warning(x);
            }
        }

        private static void DeleteRowsWithInvalidChars()
        {
            try
            {
                Log.ReleaseVerbose("Delete rows with invalid characters");
                var thread = new Thread(() =>
                {
                    DatabaseConnector.DoWithUnicorn(
                        unicorn =>
                        {
                        });
                });
                thread.Start();
            }
            catch (Exception x)
            {

                Log.Warning(x);
            }
        }

        /// <summary>
        /// Writes the check-update batch file on the calling thread, then registers an hourly
        /// scheduled task on a new thread when restart credentials are stored.
        /// </summary>
        private static void CreateCheckUpdatesTask()
        {
            try
            {
                Log.ReleaseVerbose("Create check updates task");
                // This runs before the thread is started, and a failure here only logs a warning
                // and does not stop the task registration.
                ExceptionUtils.DoCatched(ServiceUtils.CreateCheckUpdateBatch, false, Log.LogLevel.Warning);
                var thread = new Thread(() =>
                {
                    Action<DatabaseConnector> action = unicorn =>
                    {
                        // If loading settings throws, the empty catch skips registration without
                        // logging anything.
                        ApplicationSettings settings = null;
                        try
                        {
                            settings = unicorn.LoadSettings();
                            if (settings != null)
                            {
                                // Registration requires both restart credentials to have content
                                // and no existing task named "unicorn 2 updater". An existing task
                                // is left unchanged even if the stored credentials differ.
                                if (settings.RestartUser.HasContent(false)
                                    && settings.RestartPass.HasContent(false)
                                    && !TaskSchedulerUtils.TaskExists("unicorn 2 updater"))
                                {
                                    // The task runs the path in CheckUpdatePath every hour under
                                    // RestartUser's account.
                                    TaskSchedulerUtils.SetTask(ServiceUtils.CheckUpdatePath,
                                        TimeSpan.FromHours(1), settings.RestartUser,
                                        settings.RestartPass, "unicorn 2 updater",
                                        "Prüft stündlich ob es unicorn 2 Updates gibt", null);
                                }
                            }
                        }
                        catch
                        {
                        }
                    };
                    try
                    {
                        // Errors opening the central connection are logged; errors inside the
                        // action were already swallowed there.
                        DatabaseConnector.DoWith(action, new RegistryMasterLogin { Database = new UnicornLogin().Database });
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }
                });
                thread.Start();
            }
            catch (Exception x)
            {

                Log.Warning(x);
            }
        }

        /// <summary>
        /// Decides whether any active shop uses the shop-instead-of-trigger mode, stores that in
        /// the settings, and if repair is allowed re-runs the base JTL script and drops a named
        /// trigger in each non-logistican shop's database.
        /// </summary>
        private static void CheckUseShopInsteadOfTrigger()
        {
            try
            {
                Log.ReleaseVerbose("Check Shop Instead of Trigger");
                var thread = new Thread(() =>
                    {
                        try
                        {
                            Action<DatabaseConnector> action = unicorn =>
                            {
                                Log.ReleaseVerbose("Check necessary or unused triggers");
                                // These defaults apply when settings can't be loaded: the mode is
                                // off, so shops are scanned, and repair is allowed. Example:
                                // LoadSettings throws, so settings stays null; a matching shop
                                // turns the flag on, nothing is saved, and repair still runs.
                                var hasShopInsteadOfTrigger = false;
                                var allowUseShopInsteadOfTrigger = true;

                                ApplicationSettings settings = null;
                                try
                                {
                                    settings = unicorn.LoadSettings();
                                    if (settings != null)
                                    {
                                        hasShopInsteadOfTrigger = settings.UseShopInsteadOfTrigger;
                                        allowUseShopInsteadOfTrigger = settings.AllowShopRepair;
                                    }
                                }
                                catch
                                {
                                }
                                Log.ReleaseVerbose("Shop Instead of Trigger from appSettings is {0}",
                                    hasShopInsteadOfTrigger ? "ON" : "OFF");
                                // The scan runs only while the stored setting is off; once it has
                                // been saved as true, later runs skip it.
                                if (!hasShopInsteadOfTrigger)
                                {
                                    try
                                    {
                                        var allShops = UShop.GetShops(unicorn, true);
                                        if (allShops != null)
                                        {
                                            foreach (var shop in allShops)
                                            {
                                                // Each shop is checked under locker, so this step
                                                // does not overlap other threads holding the same
                                                // lock, such as SetPictureUploadComplete's per-shop
                                                // work.
                                                lock (locker)
                                                {
                                                    try
                                                    {
                                                        var shopSettings = ShopSettings.Load(unicorn, shop);
                                                        if (shopSettings != null)
                                                        {
                                                            // Example: shop A is inactive with value 5 and is
                                                            // logged as inactive. Shop B is active with value 3,
                                                            // so the flag turns on, it is saved and the loop
                                                            // stops, and shop C is never checked.
                                                            if (shopSettings.ShopAktiv &&
                                                                shopSettings.ShopInsteadOfTrigger > 0)
                                                            {
                                                                Log.ReleaseVerbose(
                                                                    "Shop {0} is active and uses kShop {1}", shop,
                                                                    shopSettings.ShopInsteadOfTrigger);
                                                                hasShopInsteadOfTrigger = true;

                                                                if (settings != null)
                                                                {
                                                                    settings.UseShopInsteadOfTrigger = true;
                                                                    ExceptionUtils.DoCatched(() =>
                                                                    {
                                                                        // Saving under "Core" makes later start-ups read the
                                                                        // flag as ON and skip the scan.
                                                                        SettingsConnector.SaveSettings(unicorn, "Core", settings, true);
                                                                    }, false, Log.LogLevel.Warning);
                                                                }

                                                                break; //wenn einer in irgend einem Shop aktiv ist, wird der Service benötigt
                                                            }

                                                            Log.ReleaseVerbose("Shop {0} is inactive or uses kShop {1}",
                                                                shop, shopSettings.ShopInsteadOfTrigger);
                                                        }
                                                    }
                                                    catch (Exception x)
                                                    {
                                                        Log.Warning(x);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception x)
                                    {
                                        Log.Warning(x);
                                    }
                                }

                                Log.ReleaseVerbose("Shop Instead of Trigger after check is {0}",
                                    hasShopInsteadOfTrigger ? "ON" : "OFF");
                                // Repair needs both the flag, from settings or the scan, and
                                // AllowShopRepair; the default allows it when settings are
                                // missing.
                                if (hasShopInsteadOfTrigger && allowUseShopInsteadOfTrigger)
                                {
                                    var shops = UShop.GetShops(unicorn, true);
                                    // The set gathers the JTL access of each non-logistican shop.
                                    // The base script runs once per shop, while the trigger drop
                                    // below runs once per distinct access.
                                    var alreadyExecuted = new HashSet<JTLAccess>();
                                    foreach (var shop in shops)
                                    {
                                        lock (locker)
                                        {
                                            try
                                            {
                                                Log.ReleaseVerbose("Check Shop {0}", shop);
                                                if (shop.IsLogistican) //wenn logistiker - trigger dürfen nicht erneut angelegt werden
                                                {
                                                    Log.ReleaseVerbose("Shop {0} is logistican", shop);
                                                    continue;
                                                }


                                                // The continue above leaves the lock normally;
                                                // logistican shops are neither re-scripted nor added
                                                // to the drop set.
                                                var shopSettings = ShopSettings.Load(unicorn, shop);
                                                alreadyExecuted.Add(shopSettings.JtlAccess);
                                                try
                                                {
                                                    DatabaseConnector.DoWith(wawi =>
                                                    {
                                                        // Only the base wawi script runs here; the function,
                                                        // view, procedure and trigger scripts from
                                                        // ExecuteSqlFile are not repeated.
                                                        ExceptionUtils.DoCatched(() => wawi.Execute(Resources.wawi), false, Log.LogLevel.Warning);
                                                    }, shopSettings.JtlAccess); //Tables, Data, View, ...
                                                }
                                                catch (Exception x)
                                                {
                                                    Log.Warning(x);
                                                }
                                            }
                                            catch (Exception x)
                                            {
                                                Log.Warning(x);
                                            }
                                        }
                                    }


                                    // The drop runs only after every shop's script has been
                                    // attempted.
                                    foreach (var falseAccess in alreadyExecuted)
                                    {
                                        try
                                        {
                                            DatabaseConnector.DoWith(wawi =>
                                            {
                                                // The trigger name from Resources is formatted into
                                                // both the existence check and the EXEC.
                                                var sql = string.Format(@"
                                                IF EXISTS (SELECT 1 FROM sys.triggers WHERE [name] = '{0}')
                                                    EXEC('DROP TRIGGER {0}');
                                                ", Resources.UsefulnessDisableTriggerName);
                                                ExceptionUtils.DoCatched(() => wawi.Execute(sql), false, Log.LogLevel.Warning);
                                            }, falseAccess);
                                        }
                                        catch (Exception x)
                                        {
                                            Log.Warning(x);
                                        }
                                    }
                                }
                            };


                            // The action runs on a central connection built from a
                            // RegistryMasterLogin that carries UnicornLogin's database name.
                            DatabaseConnector.DoWith(action,
                                new RegistryMasterLogin { Database = new UnicornLogin().Database }
                            );
                        }
                        catch (Exception x)
                        {

                            Log.Warning(x);
                        }
                    }
                );
                thread.Start();
            }
            catch (Exception x)
            {

                Log.Warning(x);
            }
        }

        /// <summary>
        /// Runs synchronously, unlike the other set-up steps; each of the three batch files is
        /// created on its own, so one failure does not stop the others.
        /// </summary>
        private void CreateBatchNew()
        {
            ExceptionUtils.DoCatched(ServiceUtils.CreateStartServicesBatch, false, Log.LogLevel.Warning);
            ExceptionUtils.DoCatched(ServiceUtils.CreateStopServicesBatch, false, Log.LogLevel.Warning);
            ExceptionUtils.DoCatched(ServiceUtils.CreateCheckUpdateBatch, false, Log.LogLevel.Warning);
        }

        /// <summary>
        /// Reads the JTL version of each shop's database on a separate thread and keeps the highest
        /// one seen in the application settings.
        /// </summary>
        private void GetHighestWawiVersion()
        {
            try
            {
                Log.ReleaseVerbose("Get highest wawi version");
                var thread = new Thread(() =>
                {
                    try
                    {
                        DatabaseConnector.DoWith( //unicorn
                            unicorn =>
                            {
                                ApplicationSettings settings = null;
                                try
                                {
                                    settings = unicorn.LoadSettings();
                                    if (settings != null)
                                    {
                                        // The whole pass runs under lockerWawiVersion, so two
                                        // passes can't interleave reading and saving
                                        // HighestWawiVersion.
                                        lock (lockerWawiVersion)
                                        {
                                            // ForEachShop is given a label and a callback; the
                                            // callback reads the version through the JtlAccess of
                                            // the shopSettings passed to it.
                                            ForEachShop("CheckWawiCredentials", (unicorn1, shop, shopSettings) =>
                                            {
                                                Version wawiVersion = null;
                                                try
                                                {
                                                    DatabaseConnector.DoWith(wawi =>
                                                    {
                                                        // If the connection or the read fails, wawiVersion
                                                        // stays null and that database changes nothing.
                                                        wawiVersion = TVersion.GetVersion(wawi);
                                                    }, shopSettings.JtlAccess);
                                                }
                                                catch (Exception x)
                                                {
                                                    Log.Warning(x);
                                                }

                                                // Example: settings hold 1.2 and a database reports
                                                // 1.3, so 1.3 is stored. A later database reporting
                                                // 1.1 fails the comparison, so the maximum is kept.
                                                if (wawiVersion != null && wawiVersion > settings.HighestWawiVersion)
                                                {
                                                    settings.HighestWawiVersion = wawiVersion;
                                                    // Settings are saved each time a higher version
                                                    // appears, not once after all shops.
                                                    SettingsConnector.SaveSettings(unicorn, "Core", settings, true);
                                                }
                                            }, true);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }, new RegistryMasterLogin { Database = new UnicornLogin().Database });
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }
                });
                thread.Start();
            }
            catch (Exception x)
            {
                Log.Warning(x);
            }
        }

        /// <summary>
        /// Runs the trShop trigger script on every JTL database returned by GetAllJtlAccesses, on a
        /// separate thread.
        /// </summary>
        private void CreateWawiShopTrigger()
        {
            try
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        DatabaseConnector.DoWithUnicorn(unicorn =>
                        {
                            var jtlAccesses = UShop.GetAllJtlAccesses(unicorn, true);
                            foreach (var jtlAccess in jtlAccesses)
                            {
                                try
                                {
                                    DatabaseConnector.DoWith(wawi =>
                                    {
                                        // The call is not wrapped in DoCatched, so a failing
                                        // script reaches the per-access catch, is logged, and the
                                        // next access is tried.
                                        wawi.Execute(Draderel.Wawi.JTL.Trigger.Wawi.trShop);
                                    }, jtlAccess);
                                }
                                catch (Exception x)
                                {
                                    Log.Warning(x);
                                }
                            }
                        });
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }
                });

                thread.Start();
            }
            catch (Exception x)
            {

                Log.Warning(x);
            }
        }

        /// <summary>
        /// On a separate thread, marks article picture uploads complete in each shop's JTL
        /// database.
        /// </summary>
        private void SetPictureUploadComplete()
        {
            try
            {
                Log.ReleaseVerbose("SetPictureUploadComplete");

                var thread = new Thread(() =>
                {
                    try
                    {
                        DatabaseConnector.DoWith(unicorn =>
                        {
                            var shops = UShop.GetShops(unicorn, false);
                            // The work runs only when more than one shop is returned; a null list
                            // or a single shop leaves everything unchanged.
                            if (shops != null && shops.Count > 1)
                            {
                                foreach (var shop in shops)
                                {
                                    // Each shop is handled under locker, the same lock
                                    // CheckUseShopInsteadOfTrigger takes per shop.
                                    lock (locker)
                                    {
                                        try
                                        {
                                            DatabaseConnector.DoWithWawi(shop, wawi =>
                                            {
                                                // The shop settings are loaded from the central
                                                // connection inside the JTL callback; null settings
                                                // or a null JtlAccess skip that shop without
                                                // logging.
                                                var shopSettings = ShopSettings.Load(unicorn, shop);
                                                if (shopSettings != null && shopSettings.JtlAccess != null)
                                                {
                                                    ExceptionUtils.DoCatched(() =>
                                                    {
                                                        // ArticleDetailsFromShop is cast to int and passed
                                                        // to SetUploadCompleted; a failure is logged as a
                                                        // warning.
                                                        TArtikelbildPlattform.SetUploadCompleted(wawi, (int) shopSettings.ArticleDetailsFromShop);
                                                    }, false, Log.LogLevel.Warning);
                                                }
                                            });
                                        }
                                        catch (Exception x)
                                        {
                                            Log.Warning(x);
                                        }
                                    }
                                }
                            }
                        }, new RegistryMasterLogin { Database = new UnicornLogin().Database });
                    }
                    catch (Exception x)
                    {

                        Log.Warning(x);
                    }
                });
                thread.Start();
            }
            catch (Exception x)
            {

                Log.Warning(x);
            }
        }
    }
}
