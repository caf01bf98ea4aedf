/*
 * Sets up and starts the core service. The constructor reads an optional parameters.json next to
 * the assembly into CoreParameter, rewrites dump.json when asked to, and resets the sync flags. It
 * also works out per-shop task divisors from article counts and then initialises the upload
 * manager with the stored upload speed. OnStart refuses to run beside the GUI and runs a long
 * chain of startup steps, each isolated by its own empty catch. It checks the licence, starts
 * timers, flags shops for a new-article search, launches helper threads and starts the sibling
 * services on a separate thread. The cleanup helpers each start their own thread and open their
 * own connection, so they return at once and run concurrently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi;
using Draderel.Wawi.JTL.NewTable;
using ApiRequest = Draderel.Utils.ApiRequest;

namespace Draderel.Core.Service
{
    public partial class CoreService : ServiceExpander
    {
        /// <summary>
        /// Per-shop divisor for quick-priority tasks, filled in the constructor as the shop's
        /// article count divided by the marketplace's QuickPrioArtikelPerTask, rounded, with a
        /// floor of 1. Example: 25000 articles at 1000 per task gives 25; 300 articles at 1000 per
        /// task gives 0, which is stored as 1. A shop whose setup threw in the constructor gets no
        /// entry here.
        /// </summary>
        private readonly Dictionary<UShop, int> quickPrioShopModulo = new Dictionary<UShop, int>();
        /// <summary>
        /// Same calculation as the quick-priority divisor, but using QuickArtikelPerTask.
        /// </summary>
        private readonly Dictionary<UShop, int> quickShopModulo = new Dictionary<UShop, int>();
        /// <summary>
        /// Same calculation again, using LazyArtikelPerTask.
        /// </summary>
        private readonly Dictionary<UShop, int> lazyShopModulo = new Dictionary<UShop, int>();
        /// <summary>
        /// Declared volatile so that threads which read the field see the latest list reference.
        /// </summary>
        private volatile List<System.Timers.Timer> timers = new List<System.Timers.Timer>();

        public CoreService() : base()
        {
            Log.Method();

            Log.Info("Creating core service");
            this.ServiceName = "draderelcore";

            // Stays 0 if the database block below fails before reading UpSpeed, and is then passed
            // to UploadManager.Init as is.
            long speed = 0;

            // Stays null when parameters.json is missing, the location is empty or deserialisation
            // fails; CoreParameter is constructed from it in every case.
            CoreParameterFile paramFile = null;
            try
            {
                // Assembly.Location can be an empty string (for example for an assembly loaded
                // from bytes), so each path step is checked before use.
                var location = Assembly.GetExecutingAssembly().Location;
                if (!String.IsNullOrEmpty(location))
                {
                    var directory = Path.GetDirectoryName(location);
                    if (!String.IsNullOrEmpty(directory))
                    {
                        var filePath = Path.Combine(directory, "parameters.json");
                        if (File.Exists(filePath))
                        {
                            paramFile = JsonConvert.DeserializeObject<CoreParameterFile>(new StreamReader(filePath).ReadToEnd());
                        }
                    }
                }
            } catch(Exception exception)
            {
                Log.Warning("Could not load parameter file: {0}", exception.Message);
                Log.Warning(exception);
            }

            // Everything below reads its tuning from this object, beginning with the proxy's
            // thread limits.
            this.coreParameter = new CoreParameter(paramFile);
            CoreServiceProxy.MinThreadCount = coreParameter.MinThreadCount;
            CoreServiceProxy.MaxThreadCount = coreParameter.MaxThreadCount;

            // Any old dump.json is removed first, so the file only exists after a run that had
            // Dump enabled and managed to write it.
            try
            {
                var location = Assembly.GetExecutingAssembly().Location;
                if (!String.IsNullOrEmpty(location))
                {
                    var directory = Path.GetDirectoryName(location);
                    if (!String.IsNullOrEmpty(directory))
                    {
                        var filePath = Path.Combine(directory, "dump.json");
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning("Could not delete parameter file: {0}", exception.Message);
                Log.Warning(exception);
            }

            // Serialises the resulting CoreParameter object rather than copying the raw
            // parameters.json, so the dump shows the values this run actually uses.
            if (coreParameter.Dump)
            {
                try
                {
                    var location = Assembly.GetExecutingAssembly().Location;
                    if (!String.IsNullOrEmpty(location))
                    {
                        var directory = Path.GetDirectoryName(location);
                        if (!String.IsNullOrEmpty(directory))
                        {
                            var filePath = Path.Combine(directory, "dump.json");
                            var serialized = JsonConvert.SerializeObject(this.coreParameter, Formatting.Indented);
                            var writer = new StreamWriter(filePath);
                            writer.Write(serialized);
                            writer.Close();
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning("Could not dump parameter file: {0}", exception.Message);
                    Log.Warning(exception);
                }
            }

            // Slave or master mode only affects logging here.
            if (this.coreParameter.SlaveCore)
            {
                Log.Info("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                Log.Info("This core runs in slave mode (by parameter-file).");
                Log.Info("If you're using a multi-core-environment, make sure you have 1 (and only 1) core in master mode!");
                Log.Info("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }
            else
            {
                Log.Info("This core runs in master mode");
            }

            try
            {
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    // Task entries are cleared before anything else runs in this connection.
                    UTask.Clear(unicorn);

                    var settings = SettingsConnector.LoadSettings(unicorn);

                    try
                    {
                        // Proxy failures are swallowed so that a bad proxy setting cannot stop
                        // construction.
                        ProxyUtils.DefaultProxy = settings.Proxy;
                        if (ProxyUtils.Host != null)
                        {
                            Log.Info("Using proxy {0}:{1}", ProxyUtils.Host, ProxyUtils.Port);
                        }
                    } catch(Exception) { }
                    
                    speed = settings.UpSpeed;

                    // Both sync-active flags are reset to 0 and persisted at the end of this
                    // block, so flags left set by an earlier run are cleared.
                    settings.ArticleSyncActive = 0;
                    settings.OrderSyncActive = 0;

                    // Each value is wrapped on its own, so a failed Convert.ToInt32 (a format
                    // error or overflow) skips only that value and not the ones after it.
                    ExceptionUtils.DoCatched(() => ApiRequest.Timeout = Convert.ToInt32(settings.Timeout));
                    ExceptionUtils.DoCatched(() => ApiRequest.ParallelConnectionLimit = Convert.ToInt32(settings.ParallelConnection));
                    ExceptionUtils.DoCatched(() => ApiRequest.UseNagleAlgorithm = settings.UseNagleAlgorithm);
                    ExceptionUtils.DoCatched(() => ApiRequest.Expect100Continue = settings.Expect100Continue);

                    // A failure for one shop is logged and the loop moves on; that shop then has
                    // no divisor entries.
                    foreach (var shop in UShop.GetShops(unicorn))
                    {
                        try
                        {
                            var shopSettings = SettingsConnector.LoadSettings(unicorn, shop);
                            // Counts articles in the shop's own merchandise database, opened with
                            // the shop's JtlAccess; if shopSettings is null, evaluating that
                            // argument throws, and the catch below handles it.
                            DatabaseConnector.DoWith(wawi =>
                            {
                                long artikelCount = 1000;

                                // When shop-instead-of-trigger is enabled both globally and for
                                // this shop, counting uses that shop's article assignment.
                                // Otherwise it counts the articles not marked deleted (nDelete = 0). Both flags must be set; a
                                // shop setting of 0 or less falls back to that count.
                                if (settings.UseShopInsteadOfTrigger && shopSettings != null && shopSettings.ShopInsteadOfTrigger > 0)
                                {
                                    artikelCount = TArtikelShop.GetArtikelCount(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger));
                                }
                                else
                                {
                                    artikelCount = wawi.AggregateFunction<TArtikel>(0).Count().Where(TArtikel.Columns.Delete, 0).Count(TArtikel.Columns.Id).ExecuteInt64();
                                }

                                // The same article count feeds all three divisors; only the
                                // per-task size from the shop's marketplace parameters differs.
                                int quickPrioShopMod = (int)Math.Round((artikelCount) / this.coreParameter[shop.Marketplace].QuickPrioArtikelPerTask);
                                int quickShopMod = (int)Math.Round((artikelCount) / this.coreParameter[shop.Marketplace].QuickArtikelPerTask);
                                int lazyShopMod = (int)Math.Round((artikelCount) / this.coreParameter[shop.Marketplace].LazyArtikelPerTask);

                                // A result of 0 or less is replaced by 1, so a small or empty
                                // catalogue still gives a usable divisor of 1.
                                this.quickPrioShopModulo[shop] = quickPrioShopMod > 0 ? quickPrioShopMod: 1;
                                this.quickShopModulo[shop] = quickShopMod > 0 ? quickShopMod : 1;
                                this.lazyShopModulo[shop] = lazyShopMod > 0 ? lazyShopMod : 1;
                            }, shopSettings.JtlAccess);
                        }
                        catch (Exception exception)
                        {
                            Log.Warning(exception);
                        }
                    }

                    // Persists the cleared sync flags. This is skipped if anything earlier in the
                    // lambda threw.
                    SettingsConnector.SaveSettings(unicorn, "Core service", settings);
                });
            }
            catch (KeyNotFoundException)
            {
                Log.Error("No registry data found");
            }
            catch (DatabaseException exception)
            {
                Log.Error("Could not read upspeed setting / could not set modulos");
                Log.Error(exception);
            }

            // Runs even when the database block failed, in which case speed is 0.
            UploadManager.Init(CoreServiceProxy.UploadThreadCount, speed);

            Log.Info("Created core service");
        }

        /// <summary>
        /// Lets code outside the service host call the protected OnStart, passing an empty argument
        /// array.
        /// </summary>
        public void TestStart()
        {
            OnStart(new string[0]);
        }

        /// <summary>
        /// Counterpart of TestStart for the protected OnStop.
        /// </summary>
        public void TestStop()
        {
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            Log.Method(args.Select(s => (object)s).ToArray());
            Log.Info("Starting core service");

            this.awaitingStop = false;

            // Environment.Exit ends the whole process with exit code 5, not just this service.
            if (GUIUtils.IsGuiRunning())
            {
                Log.Warning("Cant start service while GUI is running, close GUI first.");
                Environment.Exit(5);
            }

            try
            {
                // A one-shot background watcher: after 60 seconds it checks for the GUI again and
                // stops the service if the GUI is up. Being a background thread, it does not keep
                // the process alive.
                new Thread(() => {

                    Thread.CurrentThread.IsBackground = true;
                    Thread.Sleep(60000);

                    if (GUIUtils.IsGuiRunning())
                    {
                        Log.Info("GUI is running, stop core service now");
                        this.OnStop();
                    }

                }).Start();
            } catch { }

            ApplicationSettings appSettings = null;
            try
            {
                base.OnStart(args);

                // Each startup step has its own empty catch, so a failing step is silently skipped
                // and the next one still runs. Several of them (ReSchedule and the Delete methods)
                // only start a thread, so their work overlaps with the steps that follow.
                try
                {
                    UpdateDatabases();
                } catch { }

                try
                {
                    RepairBrokenJtlAccess();
                } catch { }

                try
                {
                    ExecuteSqlFile();
                } catch { }

                try
                {
                    ExecuteUpdateQueriesAndSchedules(null);
                } catch { }

                try
                {
                    CheckUseShopInsteadOfTrigger();
                } catch { }

                try
                {
                    this.ReSchedule();
                } catch { }

                try
                {
                    this.DeleteOldLabels();
                } catch { }

                try
                {
                    this.DeleteOldMonitor();
                } catch { }

                try
                {
                    this.DeleteOldDeletions();
                } catch { }

                try
                {
                    this.DeleteDuplicateStorageEntries();
                } catch { }

                try
                {
                    this.DeleteDuplicateEinstellungenEntries();
                } catch { }

                try
                {
                    this.DeleteDuplicateEinstellungenShopEntries();
                } catch { }

                try
                {
                    this.DeleteDuplicateArtikelAndVariantEntries();
                } catch { }

                try
                {
                    DeleteOldTempPictures();
                } catch { }

                try
                {
                    CreateCheckUpdatesTask();
                } catch { }

                try
                {
                    this.GetHighestWawiVersion();
                } catch { }

                try
                {
                    this.CreateBatchNew();
                }
                catch { }

                try
                {
                    this.SetPictureUploadComplete();
                }
                catch { }

                try
                {
                    this.CreateWawiShopTrigger();
                }
                catch { }

                // If this load fails, appSettings stays null, and the duplicate-application check
                // further down then runs.
                try
                {
                    DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        appSettings = SettingsConnector.LoadSettings(unicorn);
                    });
                }
                catch { }

                try
                {
					// Only an exception from the licence check leads to the shutdown path; a false
					// result only sets LicenceActive.
					LicenceActive = CheckLicenceActive(this);
                    LicenceMail = GetLicenceMail();
                }
                catch (Exception exception)
                {
                    LicenceActive = false;
                    Log.Error("Could not validate licence, initiate core shutdown.");
                    Log.Error(exception);

                    try
                    {
                        // Settings are reloaded on this new connection. The core and the other
                        // services are marked as not allowed to run, and the save is wrapped in
                        // DoCatched so a save error cannot escape.
                        DatabaseConnector.DoWithUnicorn(unicorn => {
                            appSettings = SettingsConnector.LoadSettings(unicorn);
                            if (appSettings != null)
                            {
                                appSettings.OtherServicesAllowedToRun = false;
                                appSettings.CoreAllowedToRun = false;
                                appSettings.LastRessourcesCheck = DateTime.Now;
                                ExceptionUtils.DoCatched(() => SettingsConnector.SaveSettings(unicorn, "ProcessUtils", appSettings, true));
                            }
                        });
                    } catch { }
                    this.OnStop();
                }

                Common.Utils.MissingSettingsUtils.Check();

                // Timers start after the licence check and the missing-settings check.
                this.StartTimers();

                Log.Info("Started core service");
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
                return;
            }
            catch (DatabaseException exception)
            {
                Log.Error(exception);
                throw;
            }
            catch (Exception exception)
            {
                Log.Wtf(exception);
                throw;
            }

            Log.Info("Set SearchNewArtikel: True");
            try
            {
                DatabaseConnector.DoWith(unicorn =>
                {
                    // For each shop that syncs articles, a new-article search is requested with
                    // the current time. Shops outside their LazyTimeSpans are skipped, and a
                    // failure for one shop is ignored so the loop goes on.
                    foreach (UShop shop in unicorn.Select<UShop>().Execute())
                    {
                        try
                        {
                            var shopSettings = SettingsConnector.LoadSettings(unicorn, shop);
                            if (shopSettings.SyncArtikel)
                            {
                                if (!TimeUtils.IsInRange(shopSettings.LazyTimeSpans))
                                {
                                    Log.Verbose("SearchNewArticle was suppressed for shop {0}, because of runtime settings", shop.Name);
                                    continue;
                                }
                                shopSettings.SearchNewArtikel = true;
                                shopSettings.LastSearchNewArtikel = DateTime.Now;
                                SettingsConnector.SaveSettings(unicorn, "Core", shop, shopSettings);
                            }
                        }
                        catch { }
                    }
                }, new UnicornLogin());
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            // The duplicate-application thread runs when settings could not be loaded or when the
            // setting asks for it.
            if (appSettings == null || appSettings.CheckForDuplicateApplications)
            {
                this.GenerateThreadCloseDuplicateApplications();
                if (this.threadCloseDuplicateApplications != null)
                {
                    Log.Info("Starting close duplicate applications");
                    this.threadCloseDuplicateApplications.Start();
                }
            }

            // Each Generate method may leave its thread field null, so a thread is started only
            // when one was created.
            this.GenerateThreadClearUTask();
            if (this.threadClearUTask != null)
            {
                Log.Info("Starting clear uTask");
                this.threadClearUTask.Start();
            }

            this.GenerateThreadOptimizeDatabase();
            if (this.threadOptimizeDatabase != null)
            {
                Log.Info("Starting optimize database");
                this.threadOptimizeDatabase.Start();
            }

            this.GenerateThreadWatchdog();
            if (this.threadWatchdog != null)
            {
                Log.Info("Starting watchdog");
                this.threadWatchdog.Start();
            }

            this.GenerateThreadMonitorActivity();
            if (this.threadMonitorActivity != null)
            {
                Log.Info("Starting monitor activity");
                this.threadMonitorActivity.Start();
            }

            this.GenerateThreadUploadLog();
            if (this.threadUploadLog != null)
            {
                Log.Info("Starting log");
                this.threadUploadLog.Start();
            }

            Log.Info("Start other unicorn 2 services");
            try
            {
                // The sibling services start on a separate thread so OnStart does not wait for
                // them. Each is started only if it is not already running, and each start failure
                // is ignored on its own.
                new Thread(() =>
                {
                    try
                    {
                        if (!UpdateServiceProxy.IsRunning()) UpdateServiceProxy.Start();
                    }
                    catch { }

                    try
                    {
                        if (!WawiServiceProxy.IsRunning()) WawiServiceProxy.Start();
                    }
                    catch { }

                    try
                    {
                        if (!RessourcesServiceProxy.IsRunning()) RessourcesServiceProxy.Start();
                    }
                    catch { }

                    try
                    {
                        if (!OrderServiceProxy.IsRunning()) OrderServiceProxy.Start();
                    }
                    catch { }

                    try
                    {
                        if (!StockServiceProxy.IsRunning()) StockServiceProxy.Start();
                    }
                    catch { }

                    try
                    {
                        if (!DeletionServiceProxy.IsRunning()) DeletionServiceProxy.Start();
                    }
                    catch { }
                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Runs on a new thread so the caller returns at once. Articles, categories and variants
        /// are rescheduled in that order inside one try, so a failure in one skips the ones after
        /// it, and the success message appears only when all three complete.
        /// </summary>
        private void ReSchedule()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                UArtikel.ReSchedule(unicorn);
                                UKategorie.ReSchedule(unicorn);
                                UVariant.ReSchedule(unicorn);
                                Log.Info("Successfully rescheduled items");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error rescheduling");
                                Log.Error(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }

                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Runs on its own thread with its own connection; errors from the delete call are logged
        /// as errors and connection errors as warnings.
        /// </summary>
        private void DeleteDuplicateStorageEntries()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                UStorage.DeleteDuplicates(unicorn);
                                Log.Info("Successfully deleted storage duplicates");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error deleting storage duplicates");
                                Log.Error(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Follows the same thread-plus-connection pattern as DeleteDuplicateStorageEntries, for
        /// the general settings table.
        /// </summary>
        private void DeleteDuplicateEinstellungenEntries()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                UEinstellungen.DeleteDuplicates(unicorn);
                                Log.Info("Successfully deleted einstellungen duplicates");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error deleting einstellungen duplicates");
                                Log.Error(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Follows the same pattern, for the per-shop settings table.
        /// </summary>
        private void DeleteDuplicateEinstellungenShopEntries()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                UEinstellungenShop.DeleteDuplicates(unicorn);
                                Log.Info("Successfully deleted einstellungenShop duplicates");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error deleting einstellungenShop duplicates");
                                Log.Error(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Runs on one thread and one connection. Article and variant cleanup each have their own
        /// try, so variant duplicates are still removed when the article cleanup throws.
        /// </summary>
        private void DeleteDuplicateArtikelAndVariantEntries()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                UArtikel.DeleteDuplicateEntries(unicorn);
                                Log.Info("Successfully deleted artikel duplicates");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error deleting artikel duplicates");
                                Log.Error(exception);
                            }

                            try
                            {
                                UVariant.DeleteDuplicateEntries(unicorn);
                                Log.Info("Successfully deleted variant duplicates");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error deleting variant duplicates");
                                Log.Error(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Runs on its own thread; clearing the old deletion entries is left to
        /// UDeletedObjects.ClearOldEntries.
        /// </summary>
        private void DeleteOldDeletions()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                UDeletedObjects.ClearOldEntries(unicorn);
                                Log.Info("Successfully cleared old deletion entries");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error clearing old deletion entries");
                                Log.Error(exception);
                            }

                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Runs on its own thread; unlike the duplicate cleanups, a connection failure here is
        /// logged as an error.
        /// </summary>
        private void DeleteOldLabels()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                ULabel.DeleteOldLabels(unicorn);
                                Log.Info("Successfully deleted old labels");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error deleting old labels");
                                Log.Error(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }
                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Follows the same pattern as DeleteOldLabels, for monitor entries.
        /// </summary>
        private void DeleteOldMonitor()
        {
            try
            {
                new Thread(() => {

                    try
                    {
                        DatabaseConnector.DoWith(unicorn => {

                            try
                            {
                                UMonitor.DeleteOldMonitor(unicorn);
                                Log.Info("Successfully deleted old monitor");
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Error deleting old monitor");
                                Log.Error(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);
                    }
                }).Start();
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }
    }
}
