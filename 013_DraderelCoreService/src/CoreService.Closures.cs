/*
 * Holds the periodic maintenance and start-up routines of the core service, as members of two
 * closure classes. MaintenanceClosure prunes log files in independent stages and re-queues falsely
 * inactive articles and variants for one shop. StartClosure keeps the state shared by the start-up
 * lambdas: application settings, the restart interval, task lists, executors and delegates that
 * are built on first use and then reused. Its methods load the restart interval, restart or shut
 * down the service when resources run out, check root categories, flag shops for a new-article
 * search and run the lazy Add and Mod work per shop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Task = Draderel.Scheduler.Executor.Task;

namespace Draderel.Core.Service
{
	public partial class CoreService : ServiceExpander
	{
		private sealed partial class MaintenanceClosure
		{
			/// <summary>
			/// Runs five stages, each in its own try block, so a failure in one never stops the
			/// ones after it: the configured retention, old month directories, a fixed 35-day
			/// retention, instance files older than a month, and a size-driven cleanup. The closing
			/// info message is logged however the stages ended.
			/// </summary>
			internal void TruncateLogFiles()
			{
				try
				{
					DatabaseConnector.DoWith(new Action<DatabaseConnector>(delegate(DatabaseConnector unicorn)
					{
						ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicorn);
						// A limit of zero or less turns this stage off. With a limit of 10, every
						// day from three months ago up to ten days ago is visited, and five log
						// files are deleted for each day.
						if (applicationSettings.LogTruncationLimit > 0L)
						{
							foreach (DateTime dateTime in DateTimeUtils.EachDay(DateTime.Now.AddMonths(-3), DateTime.Now.AddDays(-1L * applicationSettings.LogTruncationLimit)))
							{
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Live.log", JsonTxtProvider.GetDatePath(dateTime))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Core.log", JsonTxtProvider.GetDatePath(dateTime))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Updater.log", JsonTxtProvider.GetDatePath(dateTime))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-UserInterface.log", JsonTxtProvider.GetDatePath(dateTime))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Unknown.log", JsonTxtProvider.GetDatePath(dateTime))));
							}
						}
					}), new UnicornLogin());
				}
				catch (KeyNotFoundException)
				{
					Log.Error("No registry data found", new object[0]);
				}
				catch (DatabaseException ex)
				{
					Log.Error(ex);
				}
				catch
				{
				}
				try
				{
					// Walks month by month from this fixed first month up to two months before now
					// and deletes each month directory, passing true as the second argument.
					DateTime firstMonth = DateTime.Parse("2014-01-01 00:00:00");
					foreach (DateTime month in DateTimeUtils.EachMonth(firstMonth, DateTime.Now.AddMonths(-2)))
					{
						DirectoryUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, JsonTxtProvider.GetMonthPath(month)), true);
					}
				}
				catch
				{
				}
				try
				{
					// This retention of 35 days applies whatever limit is configured. With a limit
					// of 60, files for days 35 to 60 back inside the window are still deleted
					// here.
					foreach (DateTime day in DateTimeUtils.EachDay(DateTime.Now.AddMonths(-3), DateTime.Now.AddDays(-35.0)))
					{
						FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Live.log", JsonTxtProvider.GetDatePath(day))));
						FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Core.log", JsonTxtProvider.GetDatePath(day))));
						FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Updater.log", JsonTxtProvider.GetDatePath(day))));
						FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-UserInterface.log", JsonTxtProvider.GetDatePath(day))));
						FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Unknown.log", JsonTxtProvider.GetDatePath(day))));
					}
				}
				catch
				{
				}
				try
				{
					// Instance files are aged by their file system CreationTime, not by a date in
					// their name. The inner try lets one file that fails to delete log a warning
					// while the loop goes on.
					foreach (string file in Directory.GetFiles(JsonTxtProvider.InstanceBase))
					{
						try
						{
							FileInfo fileInfo = new FileInfo(file);
							if (fileInfo.CreationTime < DateTime.Now.AddMonths(-1))
							{
								fileInfo.Delete();
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
					}
				}
				catch
				{
				}
				try
				{
					// 5242880 KB is 5 × 1024 × 1024 KB, that is 5 GiB. Above that size the daily
					// logs and instance files are cut back to 14 days. The size is then measured
					// again and, if it is still too big, cut back to 3 days.
					if (DirectoryUtils.GetDirectorySizeInKb(JsonTxtProvider.FileNameBase) > 5242880L)
					{
						try
						{
							foreach (DateTime day in DateTimeUtils.EachDay(DateTime.Now.AddMonths(-3), DateTime.Now.AddDays(-14.0)))
							{
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Live.log", JsonTxtProvider.GetDatePath(day))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Core.log", JsonTxtProvider.GetDatePath(day))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Updater.log", JsonTxtProvider.GetDatePath(day))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-UserInterface.log", JsonTxtProvider.GetDatePath(day))));
								FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Unknown.log", JsonTxtProvider.GetDatePath(day))));
							}
						}
						catch
						{
						}
						try
						{
							foreach (string file in Directory.GetFiles(JsonTxtProvider.InstanceBase))
							{
								try
								{
									FileInfo fileInfo = new FileInfo(file);
									if (fileInfo.CreationTime < DateTime.Now.AddDays(-14.0))
									{
										fileInfo.Delete();
									}
								}
								catch (Exception ex)
								{
									Log.Warning(ex);
								}
							}
						}
						catch
						{
						}
						// The size is measured again after the 14-day pass, so the 3-day pass runs
						// only when that pass did not bring the directory under the limit.
						if (DirectoryUtils.GetDirectorySizeInKb(JsonTxtProvider.FileNameBase) > 5242880L)
						{
							try
							{
								foreach (DateTime day in DateTimeUtils.EachDay(DateTime.Now.AddMonths(-3), DateTime.Now.AddDays(-3.0)))
								{
									FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Live.log", JsonTxtProvider.GetDatePath(day))));
									FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Core.log", JsonTxtProvider.GetDatePath(day))));
									FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Updater.log", JsonTxtProvider.GetDatePath(day))));
									FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-UserInterface.log", JsonTxtProvider.GetDatePath(day))));
									FileUtils.DeleteIfExists(Path.Combine(JsonTxtProvider.FileNameBase, string.Format("{0}-Unknown.log", JsonTxtProvider.GetDatePath(day))));
								}
							}
							catch
							{
							}
							try
							{
								foreach (string file in Directory.GetFiles(JsonTxtProvider.InstanceBase))
								{
									try
									{
										FileInfo fileInfo = new FileInfo(file);
										if (fileInfo.CreationTime < DateTime.Now.AddDays(-3.0))
										{
											fileInfo.Delete();
										}
									}
									catch (Exception ex)
									{
										Log.Warning(ex);
									}
								}
							}
							catch
							{
							}
						}
					}
				}
				catch
				{
				}
				Log.Info("Truncated old logfiles", new object[0]);
			}

			/// <summary>
			/// Does work only for shops that sync articles. Articles and variants are handled in
			/// separate try blocks, so if one fails, the other is still rescheduled. The string
			/// passed to both is the same source tag.
			/// </summary>
			internal void RescheduleFalseInactive(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
			{
				if (shopSettings.SyncArtikel)
				{
					try
					{
						UArtikel.ReScheduleFalseInactive(unicorn, shop, ActionValue.Mod, "CoreService.InactiveSchedule");
					}
					catch (Exception ex)
					{
						Log.Warning(ex);
					}
					try
					{
						UVariant.ReScheduleFalseInactive(unicorn, shop, ActionValue.Mod, "CoreService.InactiveSchedule");
					}
					catch (Exception ex)
					{
						Log.Warning(ex);
					}
				}
			}
		}

		private sealed partial class StartClosure
		{
			/// <summary>
			/// Stays null until LoadAutoRestartInterval succeeds. That method also reassigns it on
			/// each call.
			/// </summary>
			public ApplicationSettings appSettings;

			public CoreService service;

			/// <summary>
			/// Overwritten only when the configured restart interval is greater than the service's
			/// ServicesRestartIntervall. Otherwise it keeps whatever value it already had.
			/// </summary>
			public int autoCoreRestartIntervall;

			/// <summary>
			/// Serial and parallel task lists and executors for Add and Mod work, kept on the
			/// closure so every lambda created at start-up shares the same instances.
			/// </summary>
			public List<Task> serialAddTasks;

			public List<Task> parallelAddTasks;

			public TaskExecutor executorAddSerial;

			public TaskExecutor executorAddParallel;

			public List<Task> serialModTasks;

			public List<Task> parallelModTasks;

			public TaskExecutor executorSetSerial;

			public TaskExecutor executorSetParallel;

			public TaskExecutor executorDetectStatus;

			public TaskExecutor executorUploadEan;

			public TaskExecutor executorUploadReport;

			public TaskExecutor executorParallel;

			/// <summary>
			/// Each callback field starts null and is set the first time its method needs it, as in
			/// CheckRootCategories and RunLazyTasks. After that, every call reuses the same
			/// delegate instance.
			/// </summary>
			public Action<DatabaseConnector, UShop, ShopSettings> checkRootCategoryCallback;

			public Action<int, DatabaseConnector, UShop, ShopSettings> lazyAddCallback;

			public Action<DatabaseConnector> databaseCallback;

			public Action<DatabaseConnector> secondDatabaseCallback;

			public Action<object> lazyAddDoneCallback;

			public Action<int, DatabaseConnector, UShop, ShopSettings> lazyModCallback;

			public Action<DatabaseConnector> thirdDatabaseCallback;

			public Action<DatabaseConnector> fourthDatabaseCallback;

			public Action<object> lazyModDoneCallback;

			public Action<DatabaseConnector> fifthDatabaseCallback;

			public Func<DatabaseConnector, bool> databaseCheck;

			public Action<DatabaseConnector, UShop, ShopSettings> shopCallback;

			public Action<DatabaseConnector, UShop, ShopSettings> secondShopCallback;

			public Action<DatabaseConnector, UShop, ShopSettings> thirdShopCallback;

			public Action<DatabaseConnector, UShop, ShopSettings> fourthShopCallback;

			public Action<DatabaseConnector, UShop, ShopSettings> fifthShopCallback;

			internal void LoadAutoRestartInterval(DatabaseConnector unicorn)
			{
				try
				{
					this.appSettings = SettingsConnector.LoadSettings(unicorn);
					// The interval is shortened by CoreParameter.Seconds(60). Database errors are
					// logged as errors and everything else goes to Log.Wtf. Either way the earlier
					// interval is kept.
					if (this.appSettings != null && this.appSettings.AutoRestartCoreIntervall > this.service.coreParameter.ServicesRestartIntervall)
					{
						this.autoCoreRestartIntervall = Convert.ToInt32(this.appSettings.AutoRestartCoreIntervall) - CoreParameter.Seconds(60);
					}
				}
				catch (DatabaseException ex)
				{
					Log.Error(ex);
				}
				catch (Exception ex)
				{
					Log.Wtf(ex);
				}
			}

			/// <summary>
			/// Does nothing if a stop is already pending. With NoShutdown set it only logs a
			/// warning. Otherwise it sets both flags, so awaitingRestart is already true while
			/// OnStop runs, and it swallows any exception that OnStop throws.
			/// </summary>
			internal void AutoRestartCore()
			{
				if (!this.service.awaitingStop)
				{
					if (!this.service.coreParameter.NoShutdown)
					{
						try
						{
							Log.Info("Automatically restart core service in max. 60 seconds", new object[0]);
							this.service.awaitingStop = true;
							this.service.awaitingRestart = true;
							this.service.OnStop();
							return;
						}
						catch
						{
							return;
						}
					}
					Log.Warning("Tried to automatically restart core, but wasn't allowed to shutdown.", new object[0]);
				}
			}

			internal void CheckResources()
			{
				if (!this.service.awaitingStop)
				{
					try
					{
						try
						{
							// ResetAbort cancels a thread abort raised during the worker-count
							// change, so the thread goes on to the shutdown check below instead of
							// ending.
							CoreService.ModifyWorkerCount();
						}
						catch (ThreadAbortException)
						{
							Thread.ResetAbort();
						}
					}
					catch (Exception ex)
					{
						Log.Error("Error on adding task to TaskExecutor", new object[0]);
						Log.Error(ex);
					}
					// The service shuts itself down only when the resource check has cleared
					// coreAllowedToRun and NoShutdown is off. Before the stop, it records the
					// shutdown in the stored settings.
					if (!CoreService.coreAllowedToRun && !this.service.coreParameter.NoShutdown)
					{
						ApplicationSettings appSettingsTemp = null;
						// If loading fails, the error is logged and appSettingsTemp stays null.
						// The counter and limit bookkeeping is then skipped, but the shutdown
						// below still happens.
						ExceptionUtils.DoCatched(delegate
						{
							DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
							{
								appSettingsTemp = SettingsConnector.LoadSettings(unicorn);
							}, new UnicornLogin());
						}, false, Log.LogLevel.Error);
						if (appSettingsTemp != null)
						{
							// Counts shutdowns within one day of the last one. Starting from a
							// counter of 0 with no recent shutdown, the shutdowns go 1, 2, 3. The
							// fourth within a day finds 3, shows the notification, resets the
							// counter to 0 and lowers the limits. A shutdown more than a day after
							// the last one sets the counter back to 1.
							if (appSettingsTemp.LastCoreShutdown >= DateTime.Now.AddDays(-1.0))
							{
								if (appSettingsTemp.CoreShutdownCounter >= 3L)
								{
									string text = "Der Core-Dienst wurde sicherheitshalber beendet,\r\nda die Ressourcenauslastung des Systems\r\ndas definierte Limit überschritten haben.\r\n\r\nWenn dies wiederholt auftritt,\r\nsetzen Sie die Limits in den unicorn 2 Einstellungen hoch,\r\nbzw. erhöhen Sie die Ressourcen (CPU, Arbeitsspeicher) Ihres PC / Servers.\r\n\r\nBitte aktivieren Sie ebenfalls die automatische Dienste-Neustartung in den unicorn 2 Einstellungen.";
									// CPU and RAM values are added only when they are positive,
									// with one decimal place, so 92.37 becomes "CPU: 92.4%".
									if (ProcessUtilsSettings.CpuOnCoreShutdown > 0f || ProcessUtilsSettings.RamOnCoreShutdown > 0f)
									{
										text += Environment.NewLine;
										if (ProcessUtilsSettings.CpuOnCoreShutdown > 0f)
										{
											text += string.Format("{0}CPU: {1}%", Environment.NewLine, ProcessUtilsSettings.CpuOnCoreShutdown.ToString("F1"));
										}
										if (ProcessUtilsSettings.RamOnCoreShutdown > 0f)
										{
											text += string.Format("{0}RAM: {1}%", Environment.NewLine, ProcessUtilsSettings.RamOnCoreShutdown.ToString("F1"));
										}
									}
									ApplicationSettings.SetGuiNotification(text);
									appSettingsTemp.CoreShutdownCounter = 0L;
									try
									{
										// Each guard keeps its setting at or above its minimum
										// after the step. With a minimum of 30, a value of 35
										// drops to 30, while 34 stays where it is. The two request
										// limits rise by 1 up to 20.
										if (appSettingsTemp.MaxCpuUsagePercentAllowed > ProcessUtilsSettings.MaxCpuUsagePercentAllowedMinPossible + 4)
										{
											appSettingsTemp.MaxCpuUsagePercentAllowed -= 5L;
										}
										if (appSettingsTemp.MaxCpuUsagePercentAllowedDecreaseThreads > ProcessUtilsSettings.MaxCpuUsagePercentAllowedDecreaseThreadsMinPossible + 4)
										{
											appSettingsTemp.MaxCpuUsagePercentAllowedDecreaseThreads -= 5L;
										}
										if (appSettingsTemp.IncreaseThreadCountRequestLimit < 20L)
										{
											appSettingsTemp.IncreaseThreadCountRequestLimit += 1L;
										}
										// One guard on MinRamUsagePercentShould lowers both RAM
										// percentages by 5. MaxRamUsagePercentAllowed has no guard
										// of its own.
										if (appSettingsTemp.MinRamUsagePercentShould > ProcessUtilsSettings.MinRamUsagePercentShouldMinPossible + 4)
										{
											appSettingsTemp.MinRamUsagePercentShould -= 5L;
											appSettingsTemp.MaxRamUsagePercentAllowed -= 5L;
										}
										// The guard uses a strict greater-than. With a minimum of
										// 500, a value of 551 drops to 501 and a value of 550
										// stays unchanged.
										if (appSettingsTemp.ShutdownRamUsageAbsolut > ProcessUtilsSettings.ShutdownRamUsageAbsolutMinPossible + 50)
										{
											appSettingsTemp.ShutdownRamUsageAbsolut -= 50L;
										}
										if (appSettingsTemp.ShutdownRamUsagePercent < ProcessUtilsSettings.ShutdownRamUsagePercentMaxPossible)
										{
											appSettingsTemp.ShutdownRamUsagePercent += 1L;
										}
										if (appSettingsTemp.IncreaseUploadThreadCountRequestLimit < 20L)
										{
											appSettingsTemp.IncreaseUploadThreadCountRequestLimit += 1L;
										}
									}
									catch (Exception ex)
									{
										Log.Warning(ex);
									}
								}
								else
								{
									appSettingsTemp.CoreShutdownCounter += 1L;
								}
							}
							else
							{
								appSettingsTemp.CoreShutdownCounter = 1L;
							}
							// LastCoreShutdown is stamped and the settings are saved in all three
							// counter branches. The next check therefore measures its one-day
							// window from this shutdown.
							ExceptionUtils.DoCatched(delegate
							{
								appSettingsTemp.LastCoreShutdown = DateTime.Now;
							}, false, Log.LogLevel.Error);
							ExceptionUtils.DoCatched(delegate
							{
								DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
								{
									SettingsConnector.SaveSettings(unicorn, "CoreService", appSettingsTemp, true);
								}, new UnicornLogin());
							}, false, Log.LogLevel.Error);
						}
						try
						{
							try
							{
								string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
								try
								{
									DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
									{
										ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicorn);
										if (applicationSettings != null)
										{
											logPath = applicationSettings.LogPath;
										}
									}, new UnicornLogin());
								}
								catch
								{
								}
							}
							catch (Exception)
							{
							}
							// Only awaitingStop is set before OnStop, while AutoRestartCore also
							// sets awaitingRestart. Any exception from this block is swallowed.
							Log.Warning("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", new object[0]);
							Log.Warning("!!!           CORE SHUTDOWN           !!!", new object[0]);
							Log.Warning("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", new object[0]);
							this.service.awaitingStop = true;
							this.service.OnStop();
							return;
						}
						catch
						{
							return;
						}
					}
				}
			}

			internal void CheckRootCategories()
			{
				Action<DatabaseConnector, UShop, ShopSettings> action;
				if ((action = this.checkRootCategoryCallback) == null)
				{
					action = (this.checkRootCategoryCallback = new Action<DatabaseConnector, UShop, ShopSettings>(this.CheckRootCategory));
				}
				this.service.ForEachShop("Settings", action, true);
			}

			/// <summary>
			/// Runs only with an active licence, article sync on and a root category id above zero.
			/// It opens a second connection with shopSettings.JtlAccess. If the category id is not
			/// found there, RootKategorie is reset to 0 and saved through the outer connection, so
			/// the guard skips this shop on later runs.
			/// </summary>
			internal void CheckRootCategory(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
			{
				if (this.service.LicenceActive && shopSettings.SyncArtikel && shopSettings.RootKategorie > 0L)
				{
					try
					{
						DatabaseConnector.DoWith(delegate(DatabaseConnector wawi)
						{
							if (!JtlConnector.CategoryExists(wawi, shop, new UKategorie
							{
								WawiKatId = shopSettings.RootKategorie
							}))
							{
								shopSettings.RootKategorie = 0L;
								SettingsConnector.SaveSettings(unicorn, "CoreService", shop, shopSettings, true);
							}
						}, shopSettings.JtlAccess);
					}
					catch (Exception ex)
					{
						Log.Warning(ex);
					}
				}
			}

			/// <summary>
			/// Visits every shop with an active licence. A shop that syncs articles and is inside
			/// its LazyTimeSpans gets SearchNewArtikel set and the time stamped once its last
			/// search is at least seven days old. Example: a search eight days ago is flagged now,
			/// and the shop becomes eligible again seven days later.
			/// </summary>
			internal void ScheduleSearchNewArticles()
			{
				if (this.service.LicenceActive)
				{
					try
					{
						DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
						{
							foreach (UShop uShop in unicorn.Select<UShop>().Execute())
							{
								// An error for one shop is swallowed so that the remaining shops
								// are still checked. An error in opening the connection itself is
								// logged as an error.
								try
								{
									ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, uShop, false);
									if (shopSettings.SyncArtikel)
									{
										if (!TimeUtils.IsInRange(shopSettings.LazyTimeSpans))
										{
											Log.Verbose("SearchNewArticle was suppressed for shop {0}, because of runtime settings", new object[]
											{
												uShop.Name
											});
										}
										else if (shopSettings.LastSearchNewArtikel <= DateTime.Now.AddDays(-7.0))
										{
											shopSettings.SearchNewArtikel = true;
											shopSettings.LastSearchNewArtikel = DateTime.Now;
											SettingsConnector.SaveSettings(unicorn, "Core", uShop, shopSettings, false);
										}
									}
								}
								catch
								{
								}
							}
						}, new UnicornLogin());
					}
					catch (Exception ex)
					{
						Log.Error(ex);
					}
				}
			}

			/// <summary>
			/// Does nothing without an active licence. The four delegates are built once and stored
			/// in the callback fields, so later runs pass the same instances to ForEachShop.
			/// </summary>
			internal void RunLazyTasks()
			{
				if (this.service.LicenceActive)
				{
					Action<int, DatabaseConnector, UShop, ShopSettings> addWork;
					if ((addWork = this.lazyAddCallback) == null)
					{
						addWork = (this.lazyAddCallback = new Action<int, DatabaseConnector, UShop, ShopSettings>(this.service.WorkOnLazyAdd));
					}
					Action<object> addDone;
					if ((addDone = this.lazyAddDoneCallback) == null)
					{
						addDone = (this.lazyAddDoneCallback = new Action<object>(this.service.OnLazyAdd));
					}
					// The lazy Add and Mod tasks share the same per-shop modulo map and run one
					// after the other, Add first.
					this.service.ForEachShop("Artikel", this.service.lazyShopModulo, ActionValue.Add, addWork, addDone);
					Action<int, DatabaseConnector, UShop, ShopSettings> modWork;
					if ((modWork = this.lazyModCallback) == null)
					{
						modWork = (this.lazyModCallback = new Action<int, DatabaseConnector, UShop, ShopSettings>(this.service.WorkOnLazyMod));
					}
					Action<object> modDone;
					if ((modDone = this.lazyModDoneCallback) == null)
					{
						modDone = (this.lazyModDoneCallback = new Action<object>(this.service.OnLazySet));
					}
					this.service.ForEachShop("Artikel", this.service.lazyShopModulo, ActionValue.Mod, modWork, modDone);
				}
			}
		}
	}
}
