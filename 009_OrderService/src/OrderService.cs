/*
 * Runs a Windows service that regularly queues order-sync tasks for every eligible shop into three
 * task executors, one each for getting orders, sent orders with shipments, and remaining order
 * work. Main loads settings and licence details for error reports, installs a process-wide
 * unhandled-exception handler, then hands a new instance to the service runtime. OnStart clears
 * anything left from an earlier start, sizes the executors from the number of shops with order
 * sync, and starts short-lived threads that each register a repeating timer through AddTimer.
 * Those timer callbacks do the real work, most of them through ForEachShop, which starts one
 * thread per shop. The instance-wide volatile stop flag, licenceActive (written by the licence
 * timer) and the locked timers list link the callbacks to OnStop, which stops timers, joins and
 * aborts threads, shuts the executors down on a separate thread and may launch a restart batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using Newtonsoft.Json;
using Draderel;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Timer = System.Timers.Timer;

namespace OrderService
{
	public class OrderService : ServiceBase
	{
		public static void Main()
		{
			// The unhandled-exception handler below captures this variable, reloads it and reads
			// it. A failed load here leaves it null and only logs a warning, and startup
			// continues.
			ApplicationSettings applicationSettings = null;
			try
			{
				DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
				{
					applicationSettings = SettingsConnector.LoadSettings(unicorn);
				}, new UnicornLogin());
			}
			catch (Exception exception)
			{
				Log.Warning(exception);
			}
			try
			{
				// Fills the error-report identity from the licence database, but only when the
				// licence e-mail has content. Any exception is swallowed, so an unreachable
				// licence database does not stop startup.
				DatabaseConnector.DoWith(delegate(DatabaseConnector licence)
				{
					if (Draderel.Utils.TextUtils.HasContent(global::Draderel.Licence.Lic.GetEMail(licence), false))
					{
						global::Draderel.Common.Raygun.EMail = global::Draderel.Licence.Lic.GetEMail(licence);
						global::Draderel.Common.Raygun.Identifier = global::Draderel.Licence.Lic.GetLicence(licence);
						// Builds a display name from three licence fields in the form "A (B),
						// KdNr: 7".
						global::Draderel.Common.Raygun.FullName = string.Format("{0} ({1}), KdNr: {2}", global::Draderel.Licence.Lic.GetFirma(licence), global::Draderel.Licence.Lic.GetInhaber(licence), global::Draderel.Licence.Lic.GetKdNr(licence));
					}
				}, new LicenceLogin());
			}
			catch
			{
			}
			// Sorts the failure by type. Socket errors are logged after a reachability test.
			// Thread abort and interrupt are reset. Missing files send a warning mail and exit. An
			// InvalidOperationException about enumeration turns image sorting off. Anything else
			// is logged and reported.
			AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs args)
			{
				// This is an exact type comparison, so a subclass of SocketException does not take
				// this branch and falls to the checks below.
				if (args.ExceptionObject.GetType() == typeof(System.Net.Sockets.SocketException))
				{
					// status stays Unknown when every ping throws or returns null, and Unknown
					// counts as no connection.
					IPStatus status = IPStatus.Unknown;
					try
					{
						Ping ping = new Ping();
						// Up to four pings to a public host, each with a 500 ms timeout, decide
						// whether the outside network is reachable. The first success ends the
						// chain and leads to the "Server was unreachable" log.
						PingReply reply = ping.Send("google.de", 500);
						if (reply != null)
						{
							status = reply.Status;
						}
					}
					catch
					{
					}
					// With the internet reachable, the failure is put down to the server the
					// socket was talking to.
					if (status == IPStatus.Success)
					{
						string errorMessage = "unknown";
						try
						{
							System.Net.Sockets.SocketException socketException = args.ExceptionObject as System.Net.Sockets.SocketException;
							if (socketException != null)
							{
								errorMessage = Regex.Replace(socketException.Message, "[^-?\\d+\\.\\:]", string.Empty);
							}
						}
						catch
						{
						}
						Log.Warning("OrderService", "Server was unreachable: " + errorMessage);
					}
					else
					{
						// Second ping attempt, reached only after the first one failed.
						try
						{
							Ping ping = new Ping();
							PingReply reply = ping.Send("google.de", 500);
							if (reply != null)
							{
								status = reply.Status;
							}
						}
						catch
						{
						}
						if (status != IPStatus.Success)
						{
							try
							{
								// Third ping attempt.
								Ping ping = new Ping();
								PingReply reply = ping.Send("google.de", 500);
								if (reply != null)
								{
									status = reply.Status;
								}
							}
							catch
							{
							}
							if (status != IPStatus.Success)
							{
								try
								{
									// Fourth and last ping attempt.
									Ping ping = new Ping();
									PingReply reply = ping.Send("google.de", 500);
									if (reply != null)
									{
										status = reply.Status;
									}
								}
								catch
								{
								}
								if (status != IPStatus.Success)
								{
									// Only after four failed pings is the error put down to a
									// missing internet connection. In that case the socket message
									// itself is not logged.
									Log.Warning("OrderService", "No connection to the Internet is currently available.");
								}
								else
								{
									string errorMessage = "unknown";
									try
									{
										System.Net.Sockets.SocketException socketException = args.ExceptionObject as System.Net.Sockets.SocketException;
										if (socketException != null)
										{
											errorMessage = Regex.Replace(socketException.Message, "[^-?\\d+\\.\\:]", string.Empty);
										}
									}
									catch
									{
									}
									Log.Warning("OrderService", "Server was unreachable: " + errorMessage);
								}
							}
							else
							{
								string errorMessage = "unknown";
								try
								{
									System.Net.Sockets.SocketException socketException = args.ExceptionObject as System.Net.Sockets.SocketException;
									if (socketException != null)
									{
										errorMessage = Regex.Replace(socketException.Message, "[^-?\\d+\\.\\:]", string.Empty);
									}
								}
								catch
								{
								}
								Log.Warning("OrderService", "Server was unreachable: " + errorMessage);
							}
						}
						else
						{
							string errorMessage = "unknown";
							try
							{
								System.Net.Sockets.SocketException socketException = args.ExceptionObject as System.Net.Sockets.SocketException;
								if (socketException != null)
								{
									errorMessage = Regex.Replace(socketException.Message, "[^-?\\d+\\.\\:]", string.Empty);
								}
							}
							catch
							{
							}
							Log.Warning("OrderService", "Server was unreachable: " + errorMessage);
						}
					}
				}
				else
				{
					// Thread abort and interrupt reach no log at all.
					if (args.ExceptionObject is ThreadAbortException || args.ExceptionObject is ThreadInterruptedException)
					{
						Thread.ResetAbort();
					}
					else if (args.ExceptionObject is FileNotFoundException)
					{
						// For missing program files, settings are reloaded so the warning mail can
						// use the configured recipients. The process then exits whether or not the
						// mail went out.
						Log.Warning("Some files are missing, please update unicorn 2 manually: help.example/manuellupdaten");
						try
						{
							DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
							{
								applicationSettings = SettingsConnector.LoadSettings(unicorn);
							}, new UnicornLogin());
						}
						catch
						{
						}
						// If settings could not be loaded, no mail is sent but the exit below
						// still happens.
						if (applicationSettings != null)
						{
							try
							{
								// The body is plain German text. It asks the user to stop both
								// services, add the program folder (taken from
								// UnicornEnvironment.LocalPath) as an antivirus exception, update
								// manually and restart the machine.
								string body = string.Empty;
								StringBuilder stringBuilder = new StringBuilder();
								stringBuilder.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
								stringBuilder.AppendLine(string.Format(string.Empty));
								stringBuilder.AppendLine(string.Format("unicorn 2 hat festgestellt, dass Programmdateien fehlen oder blockiert wurden, bzw. in Quarantäne verschoben wurden."));
								stringBuilder.AppendLine(string.Format("Um einen reibungslosen Abgleich mit den angebundenen Marktplätzen sicherstellen zu können, führen Sie bitte folgende"));
								stringBuilder.AppendLine(string.Format("Anleitung auf dem PC / Server aus, wo unicorn 2 installiert ist / ausgeführt wird:"));
								stringBuilder.AppendLine(string.Format(string.Empty));
								stringBuilder.AppendLine(string.Format("1. Halten Sie beide unicorn 2 Dienste an und schließen Sie die etwaige offene unicorn 2 Konfigurationsoberfläche"));
								stringBuilder.AppendLine(string.Format("2. Fügen Sie das komplette unicorn 2 Programmverzeichnis als Ausnahme in Ihren AntiViren - Programmen hinzu"));
								stringBuilder.AppendLine(string.Format("   ({0})", UnicornEnvironment.LocalPath));
								stringBuilder.AppendLine(string.Format("3. Updaten Sie unicorn 2 nach folgender Anleitung: http://help.example/manuellupdaten"));
								stringBuilder.AppendLine(string.Format(string.Empty));
								stringBuilder.AppendLine(string.Format("Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden."));
								stringBuilder.AppendLine(string.Format(string.Empty));
								stringBuilder.AppendLine(string.Format("Mit freundlichen Grüßen"));
								stringBuilder.AppendLine(string.Format("und den besten Wünschen,"));
								stringBuilder.AppendLine(string.Format(string.Empty));
								stringBuilder.AppendLine(string.Format("Ihr Support-Team"));
								body = stringBuilder.ToString();
								List<string> recipients = new List<string>();
								// A value containing ';' is split, parts without '@' are dropped,
								// and each kept part is trimmed. For example, "a@x; b@y;" splits
								// into "a@x", " b@y" and "" and yields "a@x" and "b@y". A value
								// without ';' is added as it is, untrimmed and unchecked.
								if (applicationSettings.MailWarningMail.Contains(";"))
								{
									string[] addresses = applicationSettings.MailWarningMail.Split(new char[]
									{
										';'
									});
									foreach (string address in addresses)
									{
										if (address.Contains("@"))
										{
											recipients.Add(address.Replace(";", string.Empty).Trim());
										}
									}
								}
								else
								{
									recipients.Add(applicationSettings.MailWarningMail);
								}
								// The mail goes out as plain text only, with an empty HTML body. A
								// failure to build or send it is swallowed.
								Mailer mailer = new Mailer
								{
									@from = "noreply@mailer.example",
									to = recipients,
									subject = "unicorn 2 - bitte manuell updaten!",
									textHtml = string.Empty,
									textPlain = body,
									server = "smtp.mailer.example",
									port = 587,
									login = "SMTP_LOGIN",
									pass = "SMTP_PASSWORD"
								};
								mailer.Send();
							}
							catch
							{
							}
						}
						// Exit code 0 is used here even though this is a failure path.
						ExitEnvironment(0);
					}
					else if (args.ExceptionObject is InvalidOperationException)
					{
						InvalidOperationException ioe = null;
						// The cast runs inside DoCatched, so a failure is logged at Error level
						// and leaves ioe null.
						ExceptionUtils.DoCatched(delegate
						{
							ioe = (args.ExceptionObject as InvalidOperationException);
						}, false, Log.LogLevel.Error);
						try
						{
							// Only messages containing "enumeration", in any letter case, change
							// anything: SortImages is switched off and saved under the name "Order
							// Service". Other InvalidOperationExceptions are dropped without a
							// log.
							if (ioe != null && ioe.Message.ToLower().Contains("enumeration"))
							{
								DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
								{
									applicationSettings = SettingsConnector.LoadSettings(unicorn);
									if (applicationSettings != null)
									{
										applicationSettings.SortImages = false;
										SettingsConnector.SaveSettings(unicorn, "Order Service", applicationSettings, true);
									}
								}, new UnicornLogin());
							}
						}
						catch
						{
						}
					}
					else
					{
						// Everything else is logged at the highest level and sent to the error
						// reporter. The as-casts give null when the thrown object is not an
						// Exception.
						Log.Wtf("OrderService", "Unhandled Exception");
						Log.Wtf(args.ExceptionObject as Exception);
						Draderel.Common.Raygun.Send(args.ExceptionObject as Exception);
					}
				}
			};
			Log.Method(new object[0]);
			try
			{
				Log.Info("Running order service");
				// ServiceBase.Run blocks while the service runs. Failures are logged, a
				// DatabaseException as an error and anything else at the highest level, and then
				// rethrown.
				Run(new OrderService());
			}
			catch (DatabaseException ex)
			{
				Log.Error(ex);
				throw;
			}
			catch (Exception ex)
			{
				Log.Wtf(ex);
				throw;
			}
		}

		/// <summary>
		/// Holds every timer created by AddTimer and is guarded by locking the list itself. OnStop
		/// stops, closes and disposes each timer but keeps them in the list. The next OnStart
		/// disposes them again and clears the list.
		/// </summary>
		private volatile List<Timer> timers = new List<Timer>();

		/// <summary>
		/// Sets the fixed service name and reads parameters.json from the folder of the executing
		/// assembly. CoreParameter is then built from the parsed file, or from null when the file
		/// is missing or unreadable. Finally the instance stores itself in core.
		/// </summary>
		public OrderService()
		{
			Log.Method(new object[0]);
			Log.Info("Creating order service");
			base.ServiceName = "draderelorder";
			CoreParameterFile coreParameterFile = null;
			try
			{
				string location = Assembly.GetExecutingAssembly().Location;
				if (!string.IsNullOrEmpty(location))
				{
					string directoryName = Path.GetDirectoryName(location);
					if (!string.IsNullOrEmpty(directoryName))
					{
						string path = Path.Combine(directoryName, "parameters.json");
						if (File.Exists(path))
						{
							// A parse or read failure is caught below and leaves coreParameterFile
							// null.
							coreParameterFile = JsonConvert.DeserializeObject<CoreParameterFile>(new StreamReader(path).ReadToEnd());
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning("Could not load parameter file: {0}", ex.Message);
				Log.Warning(ex);
			}
			this.coreParameter = new CoreParameter(coreParameterFile);
			// The modify-worker timer calls core.OnStop when the stored settings forbid running.
			core = this;
			Log.Info("Created order service");
		}

		protected override void OnStart(string[] args)
		{
			Log.Method((from s in args
			select (object)s).ToArray());
			Log.Info("Starting order service");
			this.stop = false;
			// The service refuses to run alongside the GUI and ends the whole process with exit
			// code 5.
			if (GUIUtils.IsGuiRunning())
			{
				Log.Warning("Cant start service while GUI is running, close GUI first.");
				Environment.Exit(5);
			}
			try
			{
				// This background watcher checks once, one minute after start, and stops the
				// service if the GUI has appeared by then. It does not repeat.
				new Thread(delegate()
				{
					Thread.CurrentThread.IsBackground = true;
					Thread.Sleep(1 * 60 * 1000);
					if (GUIUtils.IsGuiRunning())
					{
						Log.Info("GUI is running, stop order service now");
						this.OnStop();
					}
				}).Start();
			}
			catch
			{
			}
			// Removes timers left from an earlier start in this process so ticks are not doubled.
			// Each step is wrapped so one failing timer does not keep the others running.
			if (this.timers != null)
			{
				try
				{
					lock (this.timers)
					{
						using (List<Timer>.Enumerator enumerator = this.timers.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								Timer timer = enumerator.Current;
								ExceptionUtils.DoCatched(delegate
								{
									timer.Stop();
								}, false, Log.LogLevel.Error);
								ExceptionUtils.DoCatched(delegate
								{
									timer.Close();
								}, false, Log.LogLevel.Error);
								ExceptionUtils.DoCatched(delegate
								{
									timer.Dispose();
								}, false, Log.LogLevel.Error);
							}
						}
						ExceptionUtils.DoCatched(delegate
						{
							this.timers.Clear();
						}, false, Log.LogLevel.Error);
					}
				}
				catch
				{
				}
			}
			// Each leftover thread gets up to 15 s to end, is then aborted, and its field is set
			// to null so a fresh thread is built below. The same sequence follows for each
			// remaining thread field.
			if (this.threadCloseDuplicateApplications != null)
			{
				try
				{
					this.threadCloseDuplicateApplications.Join(15000);
					this.threadCloseDuplicateApplications.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadCloseDuplicateApplications = null;
				}, false, Log.LogLevel.Error);
			}
			// Same join, abort and clear sequence for the licence thread.
			if (this.threadLicenceCheck != null)
			{
				try
				{
					this.threadLicenceCheck.Join(15000);
					this.threadLicenceCheck.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadLicenceCheck = null;
				}, false, Log.LogLevel.Error);
			}
			if (this.threadModifyWorker != null)
			{
				try
				{
					this.threadModifyWorker.Join(15000);
					this.threadModifyWorker.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadModifyWorker = null;
				}, false, Log.LogLevel.Error);
			}
			// Same sequence for the order-get thread.
			if (this.threadOrderGet != null)
			{
				try
				{
					this.threadOrderGet.Join(15000);
					this.threadOrderGet.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadOrderGet = null;
				}, false, Log.LogLevel.Error);
			}
			if (this.threadOrderSent != null)
			{
				try
				{
					this.threadOrderSent.Join(15000);
					this.threadOrderSent.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadOrderSent = null;
				}, false, Log.LogLevel.Error);
			}
			if (this.threadOrderRest != null)
			{
				try
				{
					this.threadOrderRest.Join(15000);
					this.threadOrderRest.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadOrderRest = null;
				}, false, Log.LogLevel.Error);
			}
			if (this.threadOrderSetOldFinished != null)
			{
				try
				{
					this.threadOrderSetOldFinished.Join(15000);
					this.threadOrderSetOldFinished.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadOrderSetOldFinished = null;
				}, false, Log.LogLevel.Error);
			}
			// Same sequence for the restart thread.
			if (this.threadRestartApplication != null)
			{
				try
				{
					this.threadRestartApplication.Join(15000);
					this.threadRestartApplication.Abort();
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				catch
				{
				}
				ExceptionUtils.DoCatched(delegate
				{
					this.threadRestartApplication = null;
				}, false, Log.LogLevel.Error);
			}
			// The old executors are only dropped here and not shut down. The static list is
			// emptied before the new ones are added.
			this.executorOrdersGet = null;
			this.executorOrdersSent = null;
			this.executorOrdersRest = null;
			executors.Clear();
			// Counts shops whose settings have SyncBestellungen set, active or not. The same
			// connection also refreshes appSettings, which later decides the duplicate check and
			// the modify-worker interval.
			int marketplacesWithOrderSyncActive = 0;
			try
			{
				DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
				{
					try
					{
						ExceptionUtils.DoCatched(delegate
						{
							this.appSettings = SettingsConnector.LoadSettings(unicorn);
						}, false, Log.LogLevel.Error);
						List<UShop> list = unicorn.Select<UShop>().Execute();
						foreach (UShop shop in list)
						{
							try
							{
								// A shop whose settings fail to load is logged and left out of the
								// count.
								if (SettingsConnector.LoadSettings(unicorn, shop, false).SyncBestellungen)
								{
									marketplacesWithOrderSyncActive++;
								}
							}
							catch (Exception ex)
							{
								Log.Warning(ex);
							}
						}
						list.Clear();
					}
					catch (DatabaseException exception)
					{
						Log.Error(exception);
					}
					catch (Exception ex)
					{
						Log.Wtf(ex);
					}
				}, new UnicornLogin());
			}
			catch (KeyNotFoundException)
			{
				Log.Error("No registry data found");
			}
			catch (DatabaseException ex)
			{
				Log.Error("Could not read shops");
				Log.Error(ex);
			}
			catch (Exception ex)
			{
				Log.Error("Error on adding task to TaskExecutor");
				Log.Error(ex);
			}
			// Each executor gets the count as its size, with a floor of 3. For example, 1 shop
			// gives 3 and 7 shops give 7. If the database could not be read, the count stays 0 and
			// becomes 3.
			if (marketplacesWithOrderSyncActive < 3)
			{
				marketplacesWithOrderSyncActive = 3;
			}
			this.executorOrdersGet = new TaskExecutor("ExecutorOrdersGet", marketplacesWithOrderSyncActive, true);
			executors.Add(this.executorOrdersGet);
			this.executorOrdersGet.StartUp();
			this.executorOrdersSent = new TaskExecutor("ExecutorOrdersSent", marketplacesWithOrderSyncActive, true);
			executors.Add(this.executorOrdersSent);
			this.executorOrdersSent.StartUp();
			this.executorOrdersRest = new TaskExecutor("ExecutorOrdersRest", marketplacesWithOrderSyncActive, true);
			executors.Add(this.executorOrdersRest);
			this.executorOrdersRest.StartUp();
			// licenceActive starts false, so every order callback skips all shops until the first
			// licence check sets it. The licence timer runs at once, and the 2 s pause below lets
			// that check go ahead before the order threads start.
			this.GenerateThreadLicenceCheck();
			if (this.threadLicenceCheck != null)
			{
				Log.Info("Starting thread licence check");
				this.threadLicenceCheck.Start();
			}
			Thread.Sleep(2000);
			// The duplicate-process check also runs when the settings could not be loaded.
			if (this.appSettings == null || this.appSettings.CheckForDuplicateApplications)
			{
				this.GenerateThreadCloseDuplicateApplications();
				if (this.threadCloseDuplicateApplications != null)
				{
					Log.Info("Starting close duplicate applications");
					this.threadCloseDuplicateApplications.Start();
				}
			}
			// Each Generate method leaves its field null if building the thread throws, which is
			// why every start is guarded.
			this.GenerateThreadModifyWorker();
			if (this.threadModifyWorker != null)
			{
				Log.Info("Starting thread modifyworker");
				this.threadModifyWorker.Start();
			}
			this.GenerateThreadOrderGet();
			if (this.threadOrderGet != null)
			{
				Log.Info("Starting thread order get");
				this.threadOrderGet.Start();
			}
			this.GenerateThreadOrderSent();
			if (this.threadOrderSent != null)
			{
				Log.Info("Starting thread order sent");
				this.threadOrderSent.Start();
			}
			this.GenerateThreadOrderRest();
			if (this.threadOrderRest != null)
			{
				Log.Info("Starting thread order rest");
				this.threadOrderRest.Start();
			}
			this.GenerateThreadSetOldOrderFinished();
			if (this.threadOrderSetOldFinished != null)
			{
				Log.Info("Starting thread order set old finished");
				this.threadOrderSetOldFinished.Start();
			}
			this.GenerateThreadRestartApplication();
			if (this.threadRestartApplication != null)
			{
				Log.Info("Starting thread restart application");
				this.threadRestartApplication.Start();
			}
			// Installs and starts the two companion services if they are missing or stopped. Each
			// of the four steps fails silently on its own.
			try
			{
				if (!WawiServiceProxy.IsInstalled())
				{
					WawiServiceProxy.Install();
				}
			}
			catch
			{
			}
			try
			{
				if (!WawiServiceProxy.IsRunning())
				{
					WawiServiceProxy.Start();
				}
			}
			catch
			{
			}
			try
			{
				if (!RessourcesServiceProxy.IsInstalled())
				{
					RessourcesServiceProxy.Install();
				}
			}
			catch
			{
			}
			try
			{
				if (!RessourcesServiceProxy.IsRunning())
				{
					RessourcesServiceProxy.Start();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Besides the service runtime, OnStop is called by the GUI watcher, the licence timer, the
		/// modify-worker timer and the restart timer, so it can run on a timer thread. It sets stop
		/// first, so ticks and ForEachShop passes already under way return early.
		/// </summary>
		protected override void OnStop()
		{
			Log.Info("Stopping order service");
			Log.Method(new object[0]);
			ExceptionUtils.DoCatched(delegate
			{
				this.stop = true;
			}, false, Log.LogLevel.Error);
			try
			{
				Log.Info("Stopping timers");
				// The list lock makes this wait for an AddTimer that is adding a timer at the same
				// moment, so that timer is either stopped here or added afterwards.
				if (this.timers != null)
				{
					lock (this.timers)
					{
						foreach (Timer timer in this.timers)
						{
							ExceptionUtils.DoCatched(delegate
							{
								timer.Stop();
							}, false, Log.LogLevel.Error);
							ExceptionUtils.DoCatched(delegate
							{
								timer.Close();
							}, false, Log.LogLevel.Error);
							ExceptionUtils.DoCatched(delegate
							{
								timer.Dispose();
							}, false, Log.LogLevel.Error);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
			try
			{
				// The worker threads only register their timer and then end, so this join usually
				// returns at once. Abort on a thread that has ended has no effect.
				if (this.threadLicenceCheck != null)
				{
					this.threadLicenceCheck.Join(15000);
				}
				if (this.threadLicenceCheck != null)
				{
					this.threadLicenceCheck.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.threadCloseDuplicateApplications != null)
				{
					this.threadCloseDuplicateApplications.Join(15000);
				}
				if (this.threadCloseDuplicateApplications != null)
				{
					this.threadCloseDuplicateApplications.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.threadModifyWorker != null)
				{
					this.threadModifyWorker.Join(15000);
				}
				if (this.threadModifyWorker != null)
				{
					this.threadModifyWorker.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.threadOrderGet != null)
				{
					this.threadOrderGet.Join(15000);
				}
				if (this.threadOrderGet != null)
				{
					this.threadOrderGet.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.threadOrderSent != null)
				{
					this.threadOrderSent.Join(15000);
				}
				if (this.threadOrderSent != null)
				{
					this.threadOrderSent.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.threadOrderRest != null)
				{
					this.threadOrderRest.Join(15000);
				}
				if (this.threadOrderRest != null)
				{
					this.threadOrderRest.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.threadOrderSetOldFinished != null)
				{
					this.threadOrderSetOldFinished.Join(15000);
				}
				if (this.threadOrderSetOldFinished != null)
				{
					this.threadOrderSetOldFinished.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.threadRestartApplication != null)
				{
					this.threadRestartApplication.Join(15000);
				}
				if (this.threadRestartApplication != null)
				{
					this.threadRestartApplication.Abort();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception)
			{
			}
			// The executors are shut down on a thread of their own, as the core service does: their workers
			// would keep the process alive after OnStop.
			List<TaskExecutor> stopping = executors.ToList();
			// The list is copied first because the next OnStart clears and refills the static
			// list, possibly while this thread is still walking it.
			new Thread(() => stopping.ForEach(executor => ExceptionUtils.DoCatched(executor.Shutdown, false))).Start();
			Log.Info("Stopped order service");
			// awaitingRestart is set only by the restart timer. The restart batch is created if it
			// is missing and then launched. Any failure is swallowed, and the service then just
			// stays stopped.
			if (this.awaitingRestart)
			{
				try
				{
					Log.Info(string.Format("Restart order service ({0})...", UnicornInstance.InstanceName));
					if (!File.Exists(Draderel.Common.Utils.ServiceUtils.RestartOrderServicePath))
					{
						ExceptionUtils.DoCatched(Draderel.Common.Utils.ServiceUtils.CreateRestartOrderServiceBatch, false, Log.LogLevel.Error);
					}
					Process process = new Process();
					ProcessStartInfo startInfo = new ProcessStartInfo
					{
						CreateNoWindow = false,
						FileName = Draderel.Common.Utils.ServiceUtils.RestartOrderServicePath,
						LoadUserProfile = false,
						UseShellExecute = false,
						WindowStyle = ProcessWindowStyle.Hidden,
						Verb = "runas"
					};
					process.StartInfo = startInfo;
					process.Start();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Lets the service start and stop outside the service runtime, with no start arguments.
		/// </summary>
		public void TestStart()
		{
			this.OnStart(new string[0]);
		}

		public void TestStop()
		{
			this.OnStop();
		}

		/// <summary>
		/// intervall is in milliseconds, and 0 or less adds nothing, not even the immediate run.
		/// Elapsed fires on pool threads with AutoReset, so a run longer than the interval overlaps
		/// the next one, which is why the callbacks take their own locks. executeNow runs the
		/// action once on a new thread, because the first tick otherwise comes only after a full
		/// interval.
		/// </summary>
		private void AddTimer(int intervall, Action action, bool executeNow = false)
		{
			if (intervall > 0)
			{
				Timer timer = new Timer(intervall)
				{
					AutoReset = true
				};
				timer.Elapsed += delegate(object sender, ElapsedEventArgs args)
				{
					action.Invoke();
				};
				if (this.timers == null)
				{
					this.timers = new List<Timer>();
				}
				lock (this.timers)
				{
					// The timer starts inside the lock, so OnStop either sees and stops it or runs
					// before it exists.
					this.timers.Add(timer);
					timer.Start();
				}
				if (executeNow)
				{
					new Thread(delegate()
					{
						action.Invoke();
					}).Start();
				}
			}
		}

		/// <summary>
		/// The thread body only registers a timer at BestellungQuickIntervall that also runs at
		/// once, and then ends. Each tick queues a TaskSyncBestellungGet for each eligible shop.
		/// </summary>
		private void GenerateThreadOrderGet()
		{
			try
			{
				this.threadOrderGet = new Thread(delegate()
				{
					Log.Info("Started thread order get");
					// One lock object per timer keeps its overlapping ticks apart. ForEachShop
					// returns after starting the per-shop threads, though, so the lock covers
					// reading the shops but not the queueing of tasks.
					object lockOrderGet = new object();
					this.AddTimer(this.coreParameter.BestellungQuickIntervall, delegate
					{
						// Besides this check, ForEachShop checks stop again and returns without
						// work.
						if (this.stop)
						{
							this.threadOrderGet.Abort();
						}
						try
						{
							lock (lockOrderGet)
							{
								this.ForEachShop("Bestellung", delegate(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
								{
									// A shop qualifies when the licence is active, the shop is
									// active, order sync is on and the current time lies inside
									// its OrderTimeSpans.
									if (this.licenceActive && shopSettings.ShopAktiv && shopSettings.SyncBestellungen)
									{
										if (!TimeUtils.IsInRange(shopSettings.OrderTimeSpans))
										{
											Log.Verbose("Order sync was suppressed for shop {0}, because of runtime settings", new object[]
											{
												shop.Name
											});
										}
										else
										{
											this.executorOrdersGet.AddTask(new TaskSyncBestellungGet(shop, shopSettings));
										}
									}
								});
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
					}, true);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate thread order get");
				Log.Warning(ex);
			}
		}

		private void GenerateThreadOrderSent()
		{
			try
			{
				// Uses the slow interval, and the first run comes only after a full interval
				// because executeNow is false.
				this.threadOrderSent = new Thread(delegate()
				{
					Log.Info("Started thread order sent");
					object lockOrderSent = new object();
					this.AddTimer(this.coreParameter.BestellungSlowIntervall, delegate
					{
						if (this.stop)
						{
							this.threadOrderSent.Abort();
						}
						try
						{
							lock (lockOrderSent)
							{
								this.ForEachShop("Bestellung", this.WorkOnOrderSent);
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
					}, false);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate thread order sent");
				Log.Warning(ex);
			}
		}

		/// <summary>
		/// Queues the shop's sent orders and its logistics partners' shipments for the marketplace, when its order sync is
		/// on and the time is inside its order time spans.
		/// </summary>
		public void WorkOnOrderSent(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
		{
			// Applies the same qualifying rule as the order-get timer. Both tasks go into the
			// sent-orders executor through the overload that also takes the shop's connector.
			if (this.licenceActive && shopSettings.ShopAktiv && shopSettings.SyncBestellungen)
			{
				if (!TimeUtils.IsInRange(shopSettings.OrderTimeSpans))
				{
					Log.Verbose("Order sync was suppressed for shop {0}, because of runtime settings", new object[]
					{
						shop.Name
					});
				}
				else
				{
					this.executorOrdersSent.AddTask(unicorn, new TaskSyncBestellungSent(shop, shopSettings));
					this.executorOrdersSent.AddTask(unicorn, new TaskSyncLogistiker(shop, shopSettings));
				}
			}
		}

		private void GenerateThreadRestartApplication()
		{
			try
			{
				// The first tick sets stop and awaitingRestart and calls OnStop, which then
				// launches the restart batch. Later ticks do nothing because stop stays true.
				this.threadRestartApplication = new Thread(delegate()
				{
					Log.Info("Started thread restart application");
					this.AddTimer(this.coreParameter.ServicesRestartIntervall, delegate
					{
						if (!this.stop)
						{
							try
							{
								Log.Info("Automatically restart service in max. 60 seconds");
								this.stop = true;
								this.awaitingRestart = true;
								this.OnStop();
							}
							catch
							{
							}
						}
					}, false);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate thread restart application");
				Log.Warning(ex);
			}
		}

		private void GenerateThreadSetOldOrderFinished()
		{
			try
			{
				// Runs at once and then at the slow interval, with no licence or per-shop checks.
				// The two database steps have separate try blocks, so a failure in the first still
				// lets the second run.
				this.threadOrderSetOldFinished = new Thread(delegate()
				{
					Log.Info("Started thread order set old finished");
					this.AddTimer(this.coreParameter.BestellungSlowIntervall, delegate
					{
						if (this.stop)
						{
							this.threadOrderSetOldFinished.Abort();
						}
						try
						{
							DatabaseConnector.DoWithUnicorn(UBestellung.EqualOldDuplicates);
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
						try
						{
							DatabaseConnector.DoWithUnicorn(UBestellung.SetAllOldFinished);
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
					}, true);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate thread order set old finished");
				Log.Warning(ex);
			}
		}

		private void GenerateThreadOrderRest()
		{
			try
			{
				// Runs at the slow interval, first after a full interval, and queues a
				// TaskSyncBestellungRest for each eligible shop.
				this.threadOrderRest = new Thread(delegate()
				{
					Log.Info("Started thread order rest");
					object lockOrderRest = new object();
					this.AddTimer(this.coreParameter.BestellungSlowIntervall, delegate
					{
						if (this.stop)
						{
							this.threadOrderRest.Abort();
						}
						try
						{
							lock (lockOrderRest)
							{
								this.ForEachShop("Bestellung", delegate(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
								{
									if (this.licenceActive && shopSettings.ShopAktiv && shopSettings.SyncBestellungen)
									{
										if (!TimeUtils.IsInRange(shopSettings.OrderTimeSpans))
										{
											Log.Verbose("Order sync was suppressed for shop {0}, because of runtime settings", new object[]
											{
												shop.Name
											});
										}
										else
										{
											this.executorOrdersRest.AddTask(new TaskSyncBestellungRest(shop, shopSettings));
										}
									}
								});
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
					}, false);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate thread order rest");
				Log.Warning(ex);
			}
		}

		private void GenerateThreadLicenceCheck()
		{
			try
			{
				// Checks the licence at once and then every LizenzIntervall, opening the unicorn
				// connection outside and the licence connection inside. A first row whose Active
				// decrypts to "Y" sets licenceActive. Any other value clears it, logs a warning
				// and keeps the service running.
				this.threadLicenceCheck = new Thread(delegate()
				{
					Log.Info("Started thread licence check");
					this.AddTimer(this.coreParameter.LizenzIntervall, delegate
					{
						if (this.stop)
						{
							this.threadLicenceCheck.Abort();
						}
						try
						{
							DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
							{
								DatabaseConnector.DoWith(delegate(DatabaseConnector licence)
								{
									try
									{
										try
										{
											// Only the first ULicence row is read.
											ULicence uLicence = licence.Select<ULicence>().ExecuteFirst();
											// With no licence row, running is forbidden in the
											// stored settings and the service stops.
											if (uLicence == null)
											{
												this.licenceActive = false;
												Log.Error("Licence was manipulated, initiate shutdown.");
												try
												{
													DatabaseConnector.DoWithUnicorn(delegate(DatabaseConnector unicornIntern)
													{
														ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicornIntern);
														if (applicationSettings != null)
														{
															// Clearing both flags persists the stop.
															// ModifyWorkerCount reads them back, so the service
															// stops again on later ticks and after a restart
															// until the flags are set again.
															applicationSettings.CoreAllowedToRun = false;
															applicationSettings.OtherServicesAllowedToRun = false;
															applicationSettings.LastRessourcesCheck = DateTime.Now;
															ExceptionUtils.DoCatched(delegate
															{
																SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", applicationSettings, true);
															}, false, Log.LogLevel.Error);
														}
													});
												}
												catch
												{
												}
												this.OnStop();
											}
											else if (!Crypter.Decrypt(uLicence.Active).Equals("Y"))
											{
												this.licenceActive = false;
												Log.Warning("=============================================");
												Log.Warning("Licence is not active");
												Log.Warning("=============================================");
											}
											else
											{
												this.licenceActive = true;
											}
										}
										catch (Exception ex)
										{
											// Each failure path repeats the same three steps:
											// clear licenceActive, save both run flags as false,
											// and call OnStop.
											this.licenceActive = false;
											Log.Error(ex);
											Log.Error("Licence was manipulated, initiate shutdown.");
											try
											{
												DatabaseConnector.DoWithUnicorn(delegate(DatabaseConnector unicornIntern)
												{
													ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicornIntern);
													if (applicationSettings != null)
													{
														applicationSettings.CoreAllowedToRun = false;
														applicationSettings.OtherServicesAllowedToRun = false;
														applicationSettings.LastRessourcesCheck = DateTime.Now;
														ExceptionUtils.DoCatched(delegate
														{
															SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", applicationSettings, true);
														}, false, Log.LogLevel.Error);
													}
												});
											}
											catch
											{
											}
											this.OnStop();
										}
									}
									catch (DatabaseException ex2)
									{
										this.licenceActive = false;
										Log.Error("Could not validate licence, initiate shutdown.");
										Log.Error(ex2);
										try
										{
											DatabaseConnector.DoWithUnicorn(delegate(DatabaseConnector unicornIntern)
											{
												ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicornIntern);
												if (applicationSettings != null)
												{
													applicationSettings.CoreAllowedToRun = false;
													applicationSettings.OtherServicesAllowedToRun = false;
													applicationSettings.LastRessourcesCheck = DateTime.Now;
													ExceptionUtils.DoCatched(delegate
													{
														SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", applicationSettings, true);
													}, false, Log.LogLevel.Error);
												}
											});
										}
										catch
										{
										}
										this.OnStop();
									}
									catch (Exception ex3)
									{
										this.licenceActive = false;
										Log.Error("Could not validate licence, initiate shutdown.");
										Log.Wtf(ex3);
										try
										{
											DatabaseConnector.DoWithUnicorn(delegate(DatabaseConnector unicornIntern)
											{
												ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicornIntern);
												if (applicationSettings != null)
												{
													applicationSettings.CoreAllowedToRun = false;
													applicationSettings.OtherServicesAllowedToRun = false;
													applicationSettings.LastRessourcesCheck = DateTime.Now;
													ExceptionUtils.DoCatched(delegate
													{
														SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", applicationSettings, true);
													}, false, Log.LogLevel.Error);
												}
											});
										}
										catch
										{
										}
										this.OnStop();
									}
								}, new LicenceLogin());
							}, new UnicornLogin());
						}
						catch (ThreadAbortException)
						{
							Thread.ResetAbort();
						}
						catch (DatabaseException ex)
						{
							// Failing to open either database also counts as a licence failure and
							// stops the service.
							this.licenceActive = false;
							Log.Error("Could not connect to unicorn/licence database, initiate shutdown.");
							Log.Error(ex);
							try
							{
								DatabaseConnector.DoWithUnicorn(delegate(DatabaseConnector unicornIntern)
								{
									ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicornIntern);
									if (applicationSettings != null)
									{
										applicationSettings.CoreAllowedToRun = false;
										applicationSettings.OtherServicesAllowedToRun = false;
										applicationSettings.LastRessourcesCheck = DateTime.Now;
										ExceptionUtils.DoCatched(delegate
										{
											SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", applicationSettings, true);
										}, false, Log.LogLevel.Error);
									}
								});
							}
							catch
							{
							}
							this.OnStop();
						}
						catch (Exception ex2)
						{
							this.licenceActive = false;
							Log.Wtf("Could not connect to unicorn/licence database, initiate shutdown.");
							Log.Wtf(ex2);
							try
							{
								DatabaseConnector.DoWithUnicorn(delegate(DatabaseConnector unicornIntern)
								{
									ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicornIntern);
									if (applicationSettings != null)
									{
										applicationSettings.CoreAllowedToRun = false;
										applicationSettings.OtherServicesAllowedToRun = false;
										applicationSettings.LastRessourcesCheck = DateTime.Now;
										ExceptionUtils.DoCatched(delegate
										{
											SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", applicationSettings, true);
										}, false, Log.LogLevel.Error);
									}
								});
							}
							catch
							{
							}
							this.OnStop();
						}
					}, true);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate thread licence check");
				Log.Warning(ex);
			}
		}

		private void GenerateThreadCloseDuplicateApplications()
		{
			try
			{
				// Runs at once and then every CoreParameter.Minutes(5). Each tick waits a random 1
				// to 119 s, because the upper bound of Random.Next is exclusive, and then calls
				// KillProcesses for "OrderService" with a list holding only this process's id.
				this.threadCloseDuplicateApplications = new Thread(delegate()
				{
					this.AddTimer(CoreParameter.Minutes(5), delegate
					{
						if (this.stop)
						{
							this.threadCloseDuplicateApplications.Abort();
						}
						try
						{
							Thread.Sleep(new Random().Next(1, 120) * 1000);
							try
							{
								Process currentProcess = Process.GetCurrentProcess();
								if (currentProcess.Id > 0)
								{
									ProcessUtils.KillProcesses("OrderService", new List<int>
									{
										currentProcess.Id
									});
								}
							}
							catch
							{
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
					}, true);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate close duplicate applications thread");
				Log.Warning(ex);
			}
		}

		private void GenerateThreadModifyWorker()
		{
			try
			{
				this.threadModifyWorker = new Thread(delegate()
				{
					Log.Info("Started thread modifyWorker");
					// The interval is CheckProcessIntervallInSeconds times 1000, for example 30 s
					// gives 30000 ms. Without settings it is 15000 ms. appSettings is the copy
					// loaded in OnStart.
					this.AddTimer((this.appSettings != null) ? Convert.ToInt32(this.appSettings.CheckProcessIntervallInSeconds * 1000L) : 15000, delegate
					{
						if (this.stop)
						{
							this.threadModifyWorker.Abort();
						}
						try
						{
							try
							{
								// Refreshes the static coreAllowedToRun flag. When it is false,
								// stop is set and the instance stored in core is stopped.
								OrderService.ModifyWorkerCount();
								if (!OrderService.coreAllowedToRun)
								{
									Log.Info("Service isn't anymore allowed to run => call onStop()");
									ExceptionUtils.DoCatched(delegate
									{
										this.stop = true;
									}, false, Log.LogLevel.Error);
									if (this.core != null)
									{
										ExceptionUtils.DoCatched(delegate
										{
											this.core.OnStop();
										}, false, Log.LogLevel.Error);
									}
								}
							}
							catch (ThreadAbortException)
							{
								Thread.ResetAbort();
							}
						}
						catch (Exception ex)
						{
							Log.Error("Error on adding task to TaskExecutor");
							Log.Error(ex);
						}
					}, true);
				});
			}
			catch (Exception ex)
			{
				Log.Warning("Could not generate thread modifyWorker");
				Log.Warning(ex);
			}
		}

		/// <summary>
		/// Reloads the run flags at most once every 5 s. Because lastModifyWorkerCountLoad starts
		/// at DateTime.MinValue, the first call always loads. Running is allowed when either flag
		/// is set. Null settings or a failed load leave the flag unchanged, yet the timestamp still
		/// moves on, so the next try waits 5 s.
		/// </summary>
		public static void ModifyWorkerCount()
		{
			try
			{
				if (OrderService.lastModifyWorkerCountLoad < DateTime.Now.AddSeconds(-5.0))
				{
					try
					{
						DatabaseConnector.DoWithUnicorn(delegate(DatabaseConnector unicorn)
						{
							ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicorn);
							if (applicationSettings != null)
							{
								OrderService.coreAllowedToRun = (applicationSettings.OtherServicesAllowedToRun || applicationSettings.CoreAllowedToRun);
							}
						});
					}
					catch
					{
					}
					OrderService.lastModifyWorkerCountLoad = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
		}

		/// <summary>
		/// Uses one connection to read all shops and their settings. Shops whose database instance
		/// is shutting down are skipped, and inactive shops are logged. Each remaining shop gets
		/// its own thread, which opens its own connection and calls onShop. The method returns
		/// without waiting for those threads.
		/// </summary>
		private void ForEachShop(string type, Action<DatabaseConnector, UShop, ShopSettings> onShop)
		{
			if (this.stop)
			{
				Log.Verbose("Order service awaiting stop, aborted {0} Task", new object[]
				{
					type
				});
				return;
			}
			Log.Verbose("{0} Timer elapsed", new object[]
			{
				type
			});
			try
			{
				DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
				{
					try
					{
						List<UShop> shops = unicorn.Select<UShop>().Execute();
						Log.Info("{0} Shops found", new object[]
						{
							shops.Count
						});
						List<UShop> activeShops = new List<UShop>();
						Dictionary<UShop, ShopSettings> settingsByShop = new Dictionary<UShop, ShopSettings>();
						foreach (UShop shop in shops)
						{
							if (this.stop)
							{
								Log.Verbose("Order service awaiting stop, aborted {0} Task", new object[]
								{
									type
								});
								break;
							}
							// A settings load failure here is not caught per shop. It ends the
							// whole pass through the catch below, so later shops get nothing on
							// this tick.
							ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
							try
							{
								// If the shutdown check throws, the shop is treated as not
								// shutting down.
								if (ProcessUtils.GetDatabaseShutdown(shopSettings.JtlAccess.Instance))
								{
									Log.Verbose("Skip shop {0}, database was shutting down", new object[]
									{
										shop.Name
									});
									continue;
								}
							}
							catch (Exception ex)
							{
								Log.Warning(ex);
							}
							// Inactive shops still have their settings recorded but never get a
							// thread.
							settingsByShop[shop] = shopSettings;
							if (!shopSettings.ShopAktiv)
							{
								Log.Info("{0} is not active", new object[]
								{
									shop
								});
							}
							else
							{
								activeShops.Add(shop);
							}
						}
						foreach (UShop shop in activeShops)
						{
							Log.Verbose("Adding Tasks for {0}", new object[]
							{
								shop
							});
							if (this.stop)
							{
								Log.Verbose("Order service awaiting stop, aborted {0} Task", new object[]
								{
									type
								});
								break;
							}
							try
							{
								// The check is repeated just before the thread starts, so an
								// instance that began shutting down during the first pass is
								// skipped. Get falls back to empty ShopSettings when no entry
								// exists.
								if (ProcessUtils.GetDatabaseShutdown(settingsByShop.Get(shop, new ShopSettings()).JtlAccess.Instance))
								{
									Log.Verbose("Skip shop {0}, database was shutting down", new object[]
									{
										shop.Name
									});
									continue;
								}
							}
							catch (Exception ex)
							{
								Log.Warning(ex);
							}
							// Errors inside a shop thread are logged at Error level and affect
							// only that shop.
							new Thread(delegate()
							{
								ExceptionUtils.DoCatched(delegate
								{
									// The lambda captures shop from the foreach. In C# 5 and
									// later each iteration gets its own variable, so each thread
									// sees its own shop.
									DatabaseConnector.DoWithUnicorn(shopUnicorn => onShop(shopUnicorn, shop, settingsByShop.Get(shop, new ShopSettings())));
								}, false, Log.LogLevel.Error);
							}).Start();
						}
					}
					catch (DatabaseException exception)
					{
						Log.Error(exception);
					}
					catch (Exception ex)
					{
						Log.Wtf(ex);
					}
				}, new UnicornLogin());
			}
			catch (KeyNotFoundException)
			{
				Log.Error("No registry data found");
			}
			catch (DatabaseException ex)
			{
				Log.Error("Could not read shops");
				Log.Error(ex);
			}
			catch (Exception ex)
			{
				Log.Error("Error on adding task to TaskExecutor");
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Records the exit code on the service and then ends the process.
		/// </summary>
		public static void ExitEnvironment(OrderService orderService, int exitCode = 0)
		{
			orderService.ExitCode = exitCode;
			OrderService.ExitEnvironment(exitCode);
		}

		public static void ExitEnvironment(int exitCode = 0)
		{
			Environment.Exit(exitCode);
		}

		/// <summary>
		/// FailFast ends the process at once with the message, without running finally blocks or
		/// exit handlers.
		/// </summary>
		public static void ExitEnvironment(string exitMessage)
		{
			Environment.FailFast(exitMessage);
		}

		/// <summary>
		/// Static, so every instance in the process shares it. OnStart clears and refills it, and
		/// OnStop shuts down a copy of it.
		/// </summary>
		private static readonly List<TaskExecutor> executors = new List<TaskExecutor>();

		/// <summary>
		/// Static and written only by ModifyWorkerCount. It starts true, so running is allowed
		/// until stored settings say otherwise.
		/// </summary>
		private static bool coreAllowedToRun = true;

		/// <summary>
		/// Set by OnStop and the restart timer, cleared only by OnStart. Timer callbacks and
		/// ForEachShop read it from other threads.
		/// </summary>
		private volatile bool stop = false;

		private volatile bool awaitingRestart = false;

		private volatile CoreParameter coreParameter = null;

		/// <summary>
		/// Starts false, so no order task is queued until a licence check succeeds.
		/// </summary>
		private volatile bool licenceActive = false;

		private TaskExecutor executorOrdersGet = null;

		private TaskExecutor executorOrdersSent = null;

		private TaskExecutor executorOrdersRest = null;

		private volatile Thread threadLicenceCheck = null;

		private volatile Thread threadCloseDuplicateApplications = null;

		private volatile Thread threadModifyWorker = null;

		private volatile Thread threadOrderGet = null;

		private volatile Thread threadOrderSent = null;

		private volatile Thread threadOrderRest = null;

		private volatile Thread threadOrderSetOldFinished = null;

		private volatile Thread threadRestartApplication = null;

		/// <summary>
		/// Loaded in OnStart and null when that load failed. Null enables the duplicate check and
		/// gives the modify worker a 15 s interval.
		/// </summary>
		private volatile ApplicationSettings appSettings = null;

		private static DateTime lastModifyWorkerCountLoad = default(DateTime);

		private volatile OrderService core = null;
	}
}
