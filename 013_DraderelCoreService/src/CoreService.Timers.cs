/*
 * Starts the service's background work: StartTimers loads application settings, builds and starts
 * a set of named TaskExecutors, then registers interval timers whose callbacks run the WorkOn
 * steps, closures, and the credential and version checks. AddTimer wraps each callback in an
 * auto-resetting System.Timers.Timer that is kept in the shared timers list, and can also run the
 * callback once on a new thread. The two ForEachShop overloads fan work out: they read the shops
 * from the Unicorn database and skip shops whose database is shutting down or that are inactive.
 * They then start one thread per shop, or one per scheduled article id, each with its own Unicorn
 * connection. Both stop early once awaitingStop is set, and the id-based overload uses
 * alreadyRunningForEachShops so that the same run does not overlap itself.
 */
namespace Draderel.Core.Service
{
	#region Imports

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Linq;
	using System.ServiceProcess;
	using System.Threading;
	using System.Timers;
	using Utils;
	using Common.Settings;
	using Logistican;
	using Common;
	using Common.Database;
	using Common.Database.Unicorn;
	using Common.Interface;
	using Common.Logging;
	using Common.Utils;
	using Licence;
	using Marketplace;
	using Scheduler.Executor;
	using Scheduler.Tasks;
	using Task = Scheduler.Executor.Task;
	using Timer = System.Timers.Timer;
	using Wawi.JTL.Table;

	#endregion

	public partial class CoreService : ServiceExpander
	{
		// Set by StartTimers; the WorkOn*/OnLazy* steps (CoreService.WorkOn/.ShopChecks) read them.
		private ApplicationSettings appSettings;
		private List<Task> serialAddTasks, parallelAddTasks, serialModTasks, parallelModTasks;
		/// <summary>
		/// These eight executors are fields so that later timer steps can reach them; the other
		/// five executors built in StartTimers are locals, reachable afterwards only through
		/// Executors and SyncExecutors.
		/// </summary>
		private TaskExecutor executorParallel, executorAddSerial, executorAddParallel, executorSetParallel, executorSetSerial, executorDetectStatus, executorUploadEan, executorUploadReport;

		/// <summary>
		/// Order matters here: settings load first because the resource-check interval reads
		/// appSettings, and every executor is started before any timer is added, so callbacks that
		/// run at once with executeNow already find running executors.
		/// </summary>
		private void StartTimers()
		{
			Log.Method();

			// A value of zero or less disables the automatic restart timer below.
			int autoCoreRestartIntervall = coreParameter.ServicesRestartIntervall;

			// The closures of CoreService.Closures run against this service.
			StartClosure start = new StartClosure { service = this };

			try
			{
				// Failures here are only logged and startup continues; if loading throws before
				// appSettings is assigned, the field keeps its previous value, which is null on a
				// first start.
				DatabaseConnector.DoWith(unicorn =>
				{
					appSettings = SettingsConnector.LoadSettings(unicorn);
					foreach(UShop shop in unicorn.Select<UShop>().Execute())
					{
						ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
					}
				}, new UnicornLogin());
			}
			catch(KeyNotFoundException) { Log.Error("No registry data found"); }
			catch(DatabaseException dbException)
			{
				Log.Error("Could not read shops");
				Log.Error(dbException);
			}
			catch(Exception ex)
			{
				Log.Error("Error on adding task to TaskExecutor");
				Log.Error(ex);
			}

			#region startup TaskExecutors

			// mit parallelen THreads
			executorParallel = new TaskExecutor("ExecutorParallel", CoreServiceProxy.ThreadCount, false);
			Executors.Add(executorParallel);
			executorParallel.StartUp();

			// mit nur einem Thread
			executorAddSerial = new TaskExecutor("ExecutorAddSerial", 1, true);
			Executors.Add(executorAddSerial);
			executorAddSerial.StartUp();

			// mit parallelen Threads
			executorAddParallel = new TaskExecutor("ExecutorAddParallel", CoreServiceProxy.ThreadCount / 3, false);
			Executors.Add(executorAddParallel);
			// Only the Add/Set parallel and the two Quick executors are also put in SyncExecutors;
			// the rest are listed in Executors alone.
			SyncExecutors.Add(executorAddParallel);
			executorAddParallel.StartUp();

			// mit parallelen Threads
			executorSetParallel = new TaskExecutor("ExecutorSetParallel", CoreServiceProxy.ThreadCount / 3, false);
			Executors.Add(executorSetParallel);
			SyncExecutors.Add(executorSetParallel);
			executorSetParallel.StartUp();

			// Set Artikel with 1 background Thread
			executorSetSerial = new TaskExecutor("ExecutorSetSerial", 1, true);
			Executors.Add(executorSetSerial);
			executorSetSerial.StartUp();

			TaskExecutor executorQuickPrio = new TaskExecutor("ExecutorQuickPrio", CoreServiceProxy.ThreadCount / 2, false);
			Executors.Add(executorQuickPrio);
			SyncExecutors.Add(executorQuickPrio);
			executorQuickPrio.StartUp();

			TaskExecutor executorQuick = new TaskExecutor("ExecutorQuick", CoreServiceProxy.ThreadCount / 2, false);
			Executors.Add(executorQuick);
			SyncExecutors.Add(executorQuick);
			executorQuick.StartUp();

			// detect artikel that were removed from ebay but still in our artikel tables
			TaskExecutor executorDetectUntrackedArtikel = new TaskExecutor("ExecutorDetectUntrackedArtikel", 1, true);
			Executors.Add(executorDetectUntrackedArtikel);
			executorDetectUntrackedArtikel.StartUp();

			// detect artikel that were deleted
			TaskExecutor executorDetectDeletedArtikel = new TaskExecutor("ExecutorDetectDeletedArtikel", 1, true);
			Executors.Add(executorDetectDeletedArtikel);
			executorDetectDeletedArtikel.StartUp();

			// detect if submodels has been changed
			TaskExecutor executorDetectChangeCache = new TaskExecutor("ExecutorDetectChangeCache", 1, true);
			Executors.Add(executorDetectChangeCache);
			executorDetectChangeCache.StartUp();

			executorDetectStatus = new TaskExecutor("ExecutorDetectStatus", 1, true);
			Executors.Add(executorDetectStatus);
			executorDetectStatus.StartUp();
			
			executorUploadEan = new TaskExecutor("ExecutorUploadEan", 1, false);
			Executors.Add(executorUploadEan);
			executorUploadEan.StartUp();

			// create report
			executorUploadReport = new TaskExecutor("ExecutorUploadReport", 1, false);
			Executors.Add(executorUploadReport);
			executorUploadReport.StartUp();

			#endregion

			#region foreign

			// The first tick stores exit code 0 in ExitCode and ends the process; it does not fire
			// at startup because executeNow defaults to false.
			if(autoCoreRestartIntervall > 0) { AddTimer(autoCoreRestartIntervall, () => ExitEnvironment(this)); }

			// Without readable settings (appSettings null) this interval is 15000 ms.
			AddTimer(Convert.ToInt32(((appSettings != null) ? (appSettings.CheckProcessIntervallInSeconds * 1000) : 15000)), () => start.CheckResources());

			// Each tick puts any executor whose SpeedPercent differs from 100 back to 100;
			// executeNow true also runs this once right away.
			AddTimer(coreParameter.CheckSettingsIntervall, () =>
			{
				foreach(TaskExecutor executor in Executors)
					if(executor.SpeedPercent != 100) { executor.SpeedPercent = 100; }
			}, true);
			AddTimer(coreParameter.SearchNewArtiklesCheckIntervall, () => start.ScheduleSearchNewArticles());

			#endregion

			#region SetTasks

			// The four task lists are created before the lazy timer is registered; that timer uses
			// executeNow false, so its first run comes one LazyIntervall later.
			serialAddTasks = new List<Task>();
			parallelAddTasks = new List<Task>();
			parallelModTasks = new List<Task>();
			serialModTasks = new List<Task>();
			AddTimer(coreParameter.LazyIntervall, () => start.RunLazyTasks(), false);

			AddTimer(coreParameter.DetectStatusIntervall, () => WorkOnDetectStatus());

			AddTimer(coreParameter.UploadEanIntervall, () => WorkOnEanUpload(), true);
			AddTimer(coreParameter.SendReportIntervall, () => WorkOnReportUpload(), true);

			#endregion

			#region other

			// Called once, before the Logistican timer is registered.
			TaskCheckLogistican.SetExportForWorkplace();
			AddTimer(coreParameter.LogistikerIntervall, () => WorkOnLogistican());
			AddTimer(coreParameter.LizenzIntervall, () => WorkOnLicenceTask(), true);
			AddTimer(coreParameter.BackupIntervall, () => WorkOnBackupCheck());
			AddTimer(coreParameter.DetectGhostsIntervall, () => WorkOnFreeing());
			AddTimer(coreParameter.SMSIntervall, () => WorkOnNotify(), true);

			AddTimer(coreParameter.EANPortalUploadIntervall, () => WorkOnUploadAsync());
			AddTimer(coreParameter.CollectorIntervall, () => WorkOnPortalCollector());

			AddTimer(coreParameter.ErrorIntervall, () => WorkOnMostErrors(), true);

			// A new MaintenanceClosure is created on every tick.
			AddTimer(coreParameter.TruncateLogFilesIntervall, () => new MaintenanceClosure().TruncateLogFiles(), true);

			AddTimer(coreParameter.RescheduleOldArtikelIntervall, () => WorkOnUpdateOlderRecords());

			AddTimer(coreParameter.CompleteUpdateIntervall, () => WorkOnCompleteUpdate(), true);

			// Two timers share the CheckCredentials interval: this one tests the Wawi SQL login
			// and the next one the marketplace credentials; each opens its own UnicornConnector
			// per tick and reloads every shop's settings, acting only where CheckCredentials is
			// set.
			AddTimer(coreParameter.CheckCredentials, () =>
			{
				using(DatabaseConnector unicorn = new UnicornConnector())
				{
					List<UShop> shops = unicorn.Select<UShop>().Execute();
					foreach(UShop uShop in shops)
					{
						ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, uShop);
						if(shopSettings.CheckCredentials) { CheckWawiCredentials(shopSettings); }
					}
				}
			}, true);

			AddTimer(coreParameter.CheckCredentials, () =>
			{
				using(DatabaseConnector unicorn = new UnicornConnector())
				{
					List<UShop> shops = unicorn.Select<UShop>().Execute();
					foreach(UShop uShop in shops)
					{
						ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, uShop);
						if(shopSettings.CheckCredentials) { CheckMarketCredentials(uShop, shopSettings); }
					}
				}
			}, true);

			// Only shops with WawiUpdateAktiv get their Wawi version checked, using the same
			// Unicorn connection that listed the shops.
			AddTimer(coreParameter.CheckWawiUpdates, () =>
			{
				using(DatabaseConnector unicorn = new UnicornConnector())
				{
					List<UShop> shops = unicorn.Select<UShop>().Execute();
					foreach(UShop uShop in shops)
					{
						ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, uShop);
						if(shopSettings.WawiUpdateAktiv) { CheckWawiVersion(unicorn, shopSettings); }
					}
				}
			}, true);

			// The lambda reads the appSettings field at each tick, so it sees the current value,
			// which is null if the startup load failed.
			AddTimer(coreParameter.CheckVersion, () => CheckWawiVersions(appSettings), true);

			AddTimer(coreParameter.InactiveScheduleIntervall, () => InactiveSchedule(), true);

			#endregion

			Log.Info("Started Timers");
		}

		/// <summary>
		/// Builds a SQL-authentication connection string from JtlAccess and opens and closes a
		/// connection as the test; it returns true if Open succeeds and false on any exception,
		/// including a missing JtlAccess.
		/// </summary>
		private static bool CheckWawiCredentials(ShopSettings shopSettings)
		{
			string connectionString = "connectionString konnte nicht erzeugt werden";
			// If the builder throws before the log text is set, the initial text is what gets
			// logged.
			string loggedConnectionString = connectionString;
			try
			{
				connectionString = new SqlConnectionStringBuilder { UserID = shopSettings.JtlAccess.User, Password = shopSettings.JtlAccess.Password, DataSource = shopSettings.JtlAccess.Instance, IntegratedSecurity = false }.ConnectionString;
				// The logged form carries user and server only, so the password never reaches the
				// log.
				loggedConnectionString = $"user id={shopSettings.JtlAccess.User};server={shopSettings.JtlAccess.Instance};Trusted_Connection=no;";
				SqlConnection verbindung = new SqlConnection(connectionString);
				verbindung.Open();
				verbindung.Close();
				return true;
			}
			catch(Exception e)
			{
				Log.Warning("Fehler beim prüfen der Wawi Credentials mit: " + loggedConnectionString);
				Log.Warning(e);
				return false;
			}
		}

		/// <summary>
		/// A shop for which no connector is created counts as passing and returns true; exceptions
		/// from OnCreate are swallowed by DoCatched, so validation still runs.
		/// </summary>
		private static bool CheckMarketCredentials(UShop shop, ShopSettings shopSettings)
		{
			MarketplaceConnector connector = MarketplaceConnectors.Create(shop);
			if(connector != null)
			{
				ExceptionUtils.DoCatched(connector.OnCreate);
				return connector.ValidateCredentials(shopSettings);
			}
			return true;
		}

		/// <summary>
		/// The flag stays false when opening the Wawi database or the version check throws, because
		/// DoCatched swallows the exception before the assignment; the Wawi connection comes from
		/// JtlAccess, next to the passed Unicorn connector.
		/// </summary>
		private static bool CheckWawiVersion(DatabaseConnector unicorn, ShopSettings shopSettings)
		{
			bool wawiVersionCheckPassed = false;
			ExceptionUtils.DoCatched(() =>
			{
				DatabaseConnector.DoWith(wawi => { wawiVersionCheckPassed = TVersion.CheckWawiVersion(unicorn, wawi); }, shopSettings.JtlAccess);
			});
			return wawiVersionCheckPassed;
		}

		/// <summary>
		/// The interval is in milliseconds; zero or less registers nothing and skips executeNow
		/// too. With AutoReset true the timer fires repeatedly, and because Elapsed is raised on
		/// pool threads, a callback slower than the interval can overlap with the next one.
		/// </summary>
		private void AddTimer(int intervall, Action action, bool executeNow = false)
		{
			if(intervall > 0)
			{
				Timer timer = new Timer(intervall) {AutoReset = true};
				timer.Elapsed += (sender, args) => action.Invoke();
				// The list is created on first use; adding and starting happen under its lock.
				if(timers == null) { timers = new List<Timer>(); }
				lock(timers)
				{
					timers.Add(timer);
					timer.Start();
				}

				// The immediate run uses its own thread so StartTimers does not block on a slow
				// callback.
				if(executeNow) { new Thread(() => action.Invoke()).Start(); }
			}
		}

		/// <summary>
		/// The type argument is used only in log messages. A first pass loads settings and filters
		/// the shops; a second pass re-checks each kept shop and starts one thread per shop without
		/// waiting for them. When stopOnInactive is false, inactive shops are processed too.
		/// </summary>
		private void ForEachShop(string type, Action<DatabaseConnector, UShop, ShopSettings> onShop, bool stopOnInactive = true)
		{
			if(awaitingStop)
			{
				Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
				return;
			}
			Log.Verbose("{0} Timer elapsed", type);

			try
			{
				DatabaseConnector.DoWith(unicorn =>
				{
					try
					{
						List<UShop> shops = unicorn.Select<UShop>().Execute();
						Log.Info("{0} Shops found", shops.Count);

						List<UShop> activeShops = new List<UShop>();
						Dictionary<UShop, ShopSettings> shopSettings = new Dictionary<UShop, ShopSettings>();

						foreach(UShop shop in shops)
						{
							if(awaitingStop)
							{
								Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
								break;
							}
							ShopSettings loadedSettings = SettingsConnector.LoadSettings(unicorn, shop, false);

							try
							{
								// If the shutdown check itself throws, the error is only logged
								// and the shop is treated as running; a shop that is shutting down
								// is skipped before its settings are stored.
								if(ProcessUtils.GetDatabaseShutdown(loadedSettings.JtlAccess.Instance))
								{
									Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
									continue;
								}
							}
							catch(Exception e)
							{
								Log.Warning(e);
							}

							// The first settings loaded for a shop are kept, so a shop listed
							// twice does not overwrite its entry.
							lock(shopSettings) { if(!shopSettings.ContainsKey(shop)) shopSettings[shop] = loadedSettings; }

							if(stopOnInactive && !loadedSettings.ShopAktiv)
							{
								Log.Info("{0} is not active", shop);
								continue;
							}

							activeShops.Add(shop);
						}

						foreach(UShop shop in activeShops)
						{
							Log.Verbose("Adding Tasks for {0}", shop);
							if(awaitingStop)
							{
								Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
								break;
							}

							try
							{
								// Checked again because time has passed since the first pass;
								// every shop in activeShops got an entry in the first pass, so the
								// empty ShopSettings fallback is not reached here.
								if(ProcessUtils.GetDatabaseShutdown(shopSettings.Get(shop, new ShopSettings()).JtlAccess.Instance))
								{
									Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
									continue;
								}
							}
							catch(Exception e)
							{
								Log.Warning(e);
							}

							// Each shop thread opens its own Unicorn connection, and DoCatched
							// keeps one failing shop from affecting the others.
							new Thread(() =>
							{
								ExceptionUtils.DoCatched(() => DatabaseConnector.DoWithUnicorn(shopUnicorn => onShop(shopUnicorn, shop, shopSettings.Get(shop, new ShopSettings()))));
							}).Start();
						}
					}
					catch(DatabaseException dbE)
					{
						Log.Error(dbE);
					}
					catch(Exception e) { Log.Wtf(e); }
				}, new UnicornLogin());
			}
			catch(KeyNotFoundException) { Log.Error("No registry data found"); }
			catch(DatabaseException dbException)
			{
				Log.Error("Could not read shops");
				Log.Error(dbException);
			}
			catch(Exception ex)
			{
				Log.Error("Error on adding task to TaskExecutor");
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Example: a map with shop Id 3 to 21 and Id 5 to 7 yields "|3-21||5-7|", in the
		/// dictionary's enumeration order.
		/// </summary>
		public static string GetHashFromShopModulo(Dictionary<UShop, int> shopModulos)
		{
			return shopModulos.Aggregate(string.Empty, (current, shopModulo) => $"{current}|{shopModulo.Key.Id}-{shopModulo.Value}|");
		}

		/// <summary>
		/// Dispatches one thread per scheduled article or variant id. It refuses to start while an
		/// identical run keyed by type, action and modulo map is recorded as less than five minutes
		/// old. It then waits up to one minute from startTime for the threads, calls onFinished
		/// with null, and drops its record.
		/// </summary>
		private void ForEachShop(string type, Dictionary<UShop, int> shopModulo, ActionValue action, Action<int, DatabaseConnector, UShop, ShopSettings> onShop, Action<object> onFinished)
		{
			int onShopWorking = 0;
			DateTime startTime = DateTime.Now;
			if(awaitingStop)
			{
				Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
				return;
			}
			Log.Verbose("{0} Timer fired", type);

			// The same type, action and modulo map always give the same key, which is what lets an
			// identical concurrent run be detected.
			long checkHashInt = (type + action + GetHashFromShopModulo(shopModulo)).CalculateMd5Hash().ExtractDigitsToInt();
			lock(alreadyRunningLocker)
			{
				try
				{
					// The whole map is cleared at most every ten minutes, which removes entries
					// left behind by runs that never reached the final removal.
					if(alreadyRunningLastClear == null || alreadyRunningLastClear < DateTime.Now.AddMinutes(-10))
					{
						alreadyRunningForEachShops.Clear();
						alreadyRunningLastClear = DateTime.Now;
					}
				}
				catch { }

				if(alreadyRunningForEachShops.ContainsKey(checkHashInt))
				{
					DateTime value = alreadyRunningForEachShops[checkHashInt];
					// An entry older than five minutes is treated as stale and replaced, so the
					// run proceeds.
					if(value > DateTime.Now.AddMinutes(-5))
					{
						Log.ReleaseVerbose($"ForEachShop for type: {type} and action {action} is already running!");
						return;
					}
					ExceptionUtils.DoCatched(() => alreadyRunningForEachShops.Remove(checkHashInt));
				}
				// Add throws if the key is already present, in which case the timestamp is
				// overwritten instead.
				try { alreadyRunningForEachShops.Add(checkHashInt, DateTime.Now); }
				catch { ExceptionUtils.DoCatched(() => alreadyRunningForEachShops[checkHashInt] = DateTime.Now); }
			}

			try
			{
				DatabaseConnector.DoWith(unicorn =>
				{
					try
					{
						List<UShop> shops = unicorn.Select<UShop>().Execute();
						Log.Info("{0} Shops found", shops.Count);

						List<UShop> activeShops = new List<UShop>();
						Dictionary<UShop, ShopSettings> shopSettings = new Dictionary<UShop, ShopSettings>();

						foreach(UShop shop in shops)
						{
							if(awaitingStop)
							{
								Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
								break;
							}
							ShopSettings loadedSettings = SettingsConnector.LoadSettings(unicorn, shop, false);

							try
							{
								if(ProcessUtils.GetDatabaseShutdown(loadedSettings.JtlAccess.Instance))
								{
									Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
									continue;
								}
							}
							catch(Exception e)
							{
								Log.Warning(e);
							}

							// Unlike the other overload, inactive shops' settings are stored too,
							// but those shops never enter activeShops.
							shopSettings[shop] = loadedSettings;

							if(!loadedSettings.ShopAktiv)
							{
								Log.Info("{0} is not active", shop);
								continue;
							}

							activeShops.Add(shop);
						}

						List<ShopId> shopIds = new List<ShopId>();

						try
						{
							// Runs at most once every three hours; the timestamp is set inside the
							// loop, so with no active shops it is not reset and the check repeats
							// on the next run.
							if((DateTime.Now - lastSetArtikelModForOtherType).TotalHours > 3)
							{
								foreach(UShop shop in activeShops)
								{
									UArtikel.SetArtikelModForOtherType(unicorn, shop);
									lastSetArtikelModForOtherType = DateTime.Now;
								}
							}

							foreach(UShop shop in activeShops)
							{
								// A shop missing from shopModulo uses 21.
								int modulo = shopModulo.Get(shop, 21);

								// The buckets are taken over kWawiArtId, the column the sync task splits on.
								List<long> artikelTasks = unicorn.SelectModuloIds<UArtikel>(UArtikel.Columns.WawiArtId, modulo, typeof(Artikel).Name, shop, action, StatusValue.Scheduled);
								List<long> variantTasks = unicorn.SelectModuloIds<UVariant>(UVariant.Columns.WawiArtId, modulo, typeof(VakoArtikel).Name, shop, action, StatusValue.Scheduled);

								Log.ReleaseVerbose("Found {0} {1} tasks for {2}", artikelTasks.Count, action, shop);
								Log.ReleaseVerbose("Found {0} {1} vako tasks for {2}", variantTasks.Count, action, shop);

								foreach(long artikelTask in artikelTasks) { shopIds.Add(new ShopId() {Shop = shop, Id = artikelTask}); }
								// A variant id that already appears among the shop's queued ids
								// is skipped, so an id is queued once per shop even when both
								// tables return it.
								foreach(long variantTask in variantTasks.Where(id => !shopIds.Exists(x => x.Id == id && x.Shop == shop))) { shopIds.Add(new ShopId() {Shop = shop, Id = variantTask}); }
							}
						}
						catch(Exception e)
						{
							Log.Error(e);
						}

						shopIds.Shuffle();
						Log.ReleaseVerbose("Now adding {0} Tasks", shopIds.Count);

						// Starting 60 minutes back forces a shutdown check for the first id. After
						// that the check runs at most every two minutes and only for the shop of
						// the current id; a skipped id leaves lastOverwrite unchanged, so the next
						// id is checked again.
						DateTime lastOverwrite = DateTime.Now.AddMinutes(-60);

						int shopNumber = 1;
						foreach(ShopId shopId in shopIds)
						{
							Log.Verbose("Adding Tasks for {0} {4} (Id: {1}), {2} / {3}", shopId.Shop, shopId.Id, shopNumber++, shopIds.Count, action);
							if(awaitingStop)
							{
								Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
								break;
							}

							try
							{
								try
								{
									if(lastOverwrite < DateTime.Now.AddMinutes(-2))
									{
										if(ProcessUtils.GetDatabaseShutdown(shopSettings.Get(shopId.Shop, new ShopSettings()).JtlAccess.Instance))
										{
											Log.Verbose("Skip shop {0}, database was shutting down", shopId.Shop.Name);
											continue;
										}
										lastOverwrite = DateTime.Now;
									}
								}
								catch(Exception e)
								{
									Log.Warning(e);
								}

								try
								{
									// The counter is raised before the thread starts and lowered
									// after its work ends, so it counts threads still running for
									// the wait below.
									Interlocked.Increment(ref onShopWorking);
									new Thread(() =>
									{
										// The long id is narrowed to int for onShop.
										ExceptionUtils.DoCatched(() => DatabaseConnector.DoWithUnicorn(shopUnicorn => onShop((int) shopId.Id, shopUnicorn, shopId.Shop, shopSettings.Get(shopId.Shop, new ShopSettings()))));
										Interlocked.Decrement(ref onShopWorking);
									}).Start();

								}
								catch(Exception e)
								{
									Log.Warning(e);
								}
							}
							catch(Exception e)
							{
								Log.Error(e);
							}
						}
					}
					catch(DatabaseException dbE)
					{
						Log.Error(dbE);
					}
					catch(Exception e) { Log.Wtf(e); }
				}, new UnicornLogin());
			}
			catch(KeyNotFoundException) { Log.Error("No registry data found"); }
			catch(DatabaseException dbException)
			{
				Log.Error("Could not read shops");
				Log.Error(dbException);
			}
			catch(Exception ex)
			{
				Log.Error("Error on adding task to TaskExecutor");
				Log.Error(ex);
			}

			// Polls every ShutdownCountdown until all threads finish or one minute after startTime
			// has passed; onFinished then runs even if threads are still working.
			while(onShopWorking > 0 && DateTime.Now < startTime.AddMinutes(1))
			{
				Thread.Sleep(ShutdownCountdown);
			}

			onFinished.Invoke(null);

			lock(alreadyRunningLocker)
			{
				try
				{
					// Removing the entry lets the next tick with the same key start at once,
					// without waiting out the five-minute window.
					if(alreadyRunningForEachShops.ContainsKey(checkHashInt)) { alreadyRunningForEachShops[checkHashInt] = DateTime.Now.AddHours(-1); }
					alreadyRunningForEachShops.Remove(checkHashInt);
				}
				catch(Exception exception) { Log.Warning(exception); }
			}
		}

		/// <summary>
		/// Records the code in core.ExitCode, then ends the process through Environment.Exit.
		/// </summary>
		public static void ExitEnvironment(CoreService core, int exitCode = 0)
		{
			core.ExitCode = exitCode;
			ExitEnvironment(exitCode);
		}

		public static void ExitEnvironment(int exitCode = 0) { Environment.Exit(exitCode); }
		/// <summary>
		/// Environment.FailFast ends the process at once, without running pending finally blocks or
		/// finalizers.
		/// </summary>
		public static void ExitEnvironment(string exitMessage) { Environment.FailFast(exitMessage); }
	}
}
