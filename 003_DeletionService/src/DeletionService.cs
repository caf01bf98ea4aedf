/*
 * Runs a Windows service that regularly turns scheduled article and variant deletions into tasks
 * and hands them to a shared task executor, next to licence checks, per-shop background procedures
 * and a deletion queue. OnStart first clears out whatever an earlier start left behind. It then
 * loads settings and a modulo value for each shop, starts the executor, and starts a series of
 * threads. Each of those threads only registers a repeating timer through AddTimer, so the real
 * work runs in timer callbacks. The callbacks share the volatile stop and licenceActive flags and
 * the quickPrioShopModulo map, and, through ForEachShop, a static table that keeps identical runs
 * from overlapping. OnStop sets stop, halts the timers, joins and aborts the threads, shuts the
 * executors down on a separate thread and can launch a restart script.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Database.Unicorn.Procedures;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;
using Timer = System.Timers.Timer;

namespace DeletionService
{
    /// <summary>
    /// A ServiceBase subclass, so its lifecycle is driven by OnStart and OnStop. Main hosts it
    /// through ServiceBase.Run, and TestStart and TestStop call the same two methods directly.
    /// </summary>
    public class DeletionService : ServiceBase
    {
        /// <summary>
        /// Every executor started by OnStart. OnStop shuts down a copy of this list, and OnStart
        /// clears it before building a new executor, so only the current start's executors remain.
        /// </summary>
        private static readonly List<TaskExecutor> executors = new List<TaskExecutor>();
        /// <summary>
        /// Executors whose worker count ModifyWorkerCount resizes. The total thread budget is
        /// divided by the number of entries here, so an empty list makes that division fail inside
        /// ModifyWorkerCount's outer catch.
        /// </summary>
        private static readonly List<TaskExecutor> syncExecutors = new List<TaskExecutor>();
        /// <summary>
        /// Total worker budget read from settings by ModifyWorkerCount and split across
        /// syncExecutors. The value 12 applies until the first settings load succeeds.
        /// </summary>
        private static int threadCount = 12;
        /// <summary>
        /// Throttle mode passed to every sync executor on each resize. It stays Nothing until
        /// ModifyWorkerCount has read settings.
        /// </summary>
        private static ThrottleType throttleAction = ThrottleType.Nothing;
        /// <summary>
        /// ModifyWorkerCount sets this to OtherServicesAllowedToRun OR CoreAllowedToRun from
        /// settings. When both flags are false it becomes false, and the modify-worker timer then
        /// stops the service.
        /// </summary>
        private static bool coreAllowedToRun = true;
        /// <summary>
        /// Lock object for alreadyRunningForEachShops and alreadyRunningLastClear. Every read and
        /// write of that table in ForEachShop happens inside this lock, because several timer
        /// callbacks can run at once.
        /// </summary>
        public static object alreadyRunningLocker = new object();
        /// <summary>
        /// Maps a run key computed in ForEachShop to the time that run began. An entry younger than
        /// five minutes makes a new run with the same key return at once.
        /// </summary>
        public static Dictionary<long, DateTime> alreadyRunningForEachShops = new Dictionary<long, DateTime>();
        /// <summary>
        /// Time the whole table above was last emptied. Null means it has not been emptied yet,
        /// which makes the first ForEachShop call clear it.
        /// </summary>
        public static DateTime? alreadyRunningLastClear;

        #region Thread

        /// <summary>
        /// Set by OnStop, the restart timer and the modify-worker timer. Every timer callback and
        /// both ForEachShop overloads check it and return early or abort once it is true.
        /// </summary>
        private volatile bool stop;
        /// <summary>
        /// Only the restart timer sets this. OnStop reads it at its end to decide whether to launch
        /// the restart script.
        /// </summary>
        private volatile bool awaitingRestart;

        /// <summary>
        /// Timer intervals and per-marketplace values, built in the constructor from
        /// parameters.json. All timers take their interval from here except the duplicate-process
        /// check (fixed five minutes) and the modify worker (taken from settings).
        /// </summary>
        private volatile CoreParameter coreParameter;
        /// <summary>
        /// Starts false, so the task-producing callbacks add nothing until the licence check (which
        /// runs once immediately when its timer is registered) finds an active licence. Any failure
        /// in that check sets it back to false.
        /// </summary>
        private volatile bool licenceActive;
        /// <summary>
        /// Each of these thread fields holds a thread whose body only calls AddTimer and then ends.
        /// OnStart and OnStop join and abort them, and the timer callbacks call Abort on them once
        /// stop is set.
        /// </summary>
        private volatile Thread threadLicenceCheck;
        private volatile Thread threadModifyWorker;

        private volatile Thread threadDel;
        private volatile Thread threadInactive;
        private volatile Thread threadShopBackgroundWorker;
        private volatile Thread threadCloseDuplicateApplications;
        private volatile Thread threadRestartApplication;
        private volatile Thread threadClearOldEntries;
        private volatile Thread threadDeletionQueue;

        /// <summary>
        /// Decides whether the shop background worker timer runs its per-shop procedures. Main sets
        /// it from two settings; OnStart later reassigns it from UseShopBackgroundWorker alone.
        /// </summary>
        private static bool useBackgroundWorker;

        #endregion

        /// <summary>
        /// The single executor that receives the quick-delete tasks from the Del and Inactive
        /// timers. It is sized to half the core service's thread count, with a minimum of four.
        /// </summary>
        private TaskExecutor executorQuickPrio;

        /// <summary>
        /// Every timer AddTimer has created. It is locked while timers are added or stopped; OnStop
        /// stops and disposes them, and OnStart additionally clears the list.
        /// </summary>
        private volatile List<Timer> timers = new List<Timer>();
        /// <summary>
        /// Application settings loaded in OnStart and passed into every created task. Several
        /// callbacks read flags and limits from it without reloading.
        /// </summary>
        private volatile ApplicationSettings appSettings;
        
        /// <summary>
        /// Set to this instance in the constructor so that the modify-worker callback can call
        /// OnStop on it.
        /// </summary>
        private volatile DeletionService core;

        /// <summary>
        /// Modulo per shop, filled in OnStart from the shop's article count. Every reader uses
        /// Get(shop, 21), so a shop missing from the map is treated as having modulo 21.
        /// </summary>
        private readonly Dictionary<UShop, int> quickPrioShopModulo = new Dictionary<UShop, int>();
        /// <summary>
        /// Time of the last settings read in ModifyWorkerCount. MinValue forces a read on the first
        /// call, and later calls reread at most every five seconds.
        /// </summary>
        private static DateTime lastModifyWorkerCountLoad = DateTime.MinValue;

        /// <summary>
        /// Entry point. It reads settings and licence data for error reporting, installs a
        /// process-wide unhandled-exception handler, and then blocks in ServiceBase.Run until the
        /// service ends.
        /// </summary>
        public static void Main()
        {

            ApplicationSettings settings = null;

            try
            {
                // Any failure here is swallowed and settings stays null, so useBackgroundWorker
                // keeps its default of false until OnStart sets it.
                DatabaseConnector.DoWith(unicorn =>
                {
                    settings = unicorn.LoadSettings();
                    // The background worker counts as on only when both settings are true:
                    // UseShopInsteadOfTrigger and UseShopBackgroundWorker.
                    useBackgroundWorker = settings.UseShopInsteadOfTrigger && settings.UseShopBackgroundWorker;
                }, new UnicornLogin());
            }
            catch
            {
                //ignored
            }

            try
            {
                DatabaseConnector.DoWith(licence =>
                {
                    // The error-report identity (e-mail, licence key, company, owner and customer
                    // number) is filled in only when the licence holds an e-mail with content.
                    // Otherwise the reporter keeps its defaults.
                    if (Draderel.Licence.Lic.GetEMail(licence).HasContent(false))
                    {
                        Raygun.EMail = Draderel.Licence.Lic.GetEMail(licence);
                        Raygun.Identifier = Draderel.Licence.Lic.GetLicence(licence);
                        Raygun.FullName = string.Format("{0} ({1}), KdNr: {2}", Draderel.Licence.Lic.GetFirma(licence), Draderel.Licence.Lic.GetInhaber(licence), Draderel.Licence.Lic.GetKdNr(licence));
                    }
                }, new LicenceLogin());
            }
            catch
            {
                //ignored
            }

            // Handles exceptions that no thread caught. Socket errors lead to a connectivity probe
            // and a warning; aborts and interrupts are reset; missing files lead to a notice mail
            // and an exit with code 0; enumeration errors turn SortImages off; everything else is
            // logged and reported.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // The test compares the exact runtime type, so subclasses of SocketException fall
                // through to the later branches.
                if (args.ExceptionObject.GetType() == typeof(SocketException))
                {
                    // The probe pings a fixed public host with a 500 ms timeout up to four times.
                    // Each ping that throws leaves status unchanged, so a missing reply counts as
                    // a failure.
                    IPStatus status = IPStatus.Unknown;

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
                        //ignore
                    }

                    // The first ping succeeded, so the internet is reachable and only the target
                    // server failed. The warning includes what can be pulled from the exception
                    // message.
                    if (status == IPStatus.Success)
                    {
                        string errorMessage = "unknown";
                        try
                        {
                            SocketException exception = args.ExceptionObject as SocketException;
                            if (exception != null)
                            {
                                errorMessage = Regex.Replace(exception.Message, @"[^-?\d+\.\:]", string.Empty);
                            }
                        }
                        catch
                        {
                            //ignore
                        }

                        Log.Warning("DeletionService", "Server was unreachable: " + errorMessage);
                    }
                    else
                    {
                        // The second try. If it succeeds, the branch at the end logs the
                        // server-unreachable warning.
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
                            //ignore
                        }

                        // Second ping failed as well, so a third is sent.
                        if (status != IPStatus.Success)
                        {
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
                                //ignore
                            }

                            // Third ping failed, so a fourth is sent. The no-internet warning
                            // appears only when all four fail; if only the fourth succeeds,
                            // neither warning is written.
                            if (status != IPStatus.Success)
                            {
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
                                    //ignore
                                }

                                if (status != IPStatus.Success)
                                {
                                    Log.Warning("DeletionService", "No connection to the Internet is currently available.");
                                }
                            }
                            else
                            {
                                // Third ping succeeded: same server-unreachable warning as in the
                                // first branch.
                                string errorMessage = "unknown";
                                try
                                {
                                    SocketException exception = args.ExceptionObject as SocketException;
                                    if (exception != null)
                                    {
                                        errorMessage = Regex.Replace(exception.Message, @"[^-?\d+\.\:]", string.Empty);
                                    }
                                }
                                catch
                                {
                                    //ignore
                                }

                                Log.Warning("DeletionService", "Server was unreachable: " + errorMessage);
                            }
                        }
                        else
                        {
                            // Second ping succeeded: same server-unreachable warning as in the
                            // first branch.
                            string errorMessage = "unknown";
                            try
                            {
                                SocketException exception = args.ExceptionObject as SocketException;
                                if (exception != null)
                                {
                                    errorMessage = Regex.Replace(exception.Message, @"[^-?\d+\.\:]", string.Empty);
                                }
                            }
                            catch
                            {
                                //ignore
                            }

                            Log.Warning("DeletionService", "Server was unreachable: " + errorMessage);
                        }
                    }
                }
                else if (args.ExceptionObject is ThreadAbortException || args.ExceptionObject is ThreadInterruptedException)
                {
                    // Thread.ResetAbort is called here for both ThreadAbortException and
                    // ThreadInterruptedException.
                    Thread.ResetAbort();
                }
                else if (args.ExceptionObject is FileNotFoundException)
                {
                    //file not found => recommend manual update to the user...
                    Log.Warning("Some files are missing, please update unicorn 2 manually: uni2.example/manuellupdaten");

                    // Settings are reloaded here because the copy from Main may be null if the
                    // first load failed. The mail is only attempted when this or the earlier load
                    // produced settings.
                    try
                    {
                        DatabaseConnector.DoWith(unicorn => { settings = unicorn.LoadSettings(); }, new UnicornLogin());
                    }
                    catch
                    {
                        //ignored
                    }

                    if (settings != null)
                    {
                        try
                        {
                            // Builds a fixed German-language plain-text notice. It tells the user
                            // to stop the services, exclude the program folder
                            // (UnicornEnvironment.LocalPath is inserted) from antivirus scanning,
                            // update manually and reboot.
                            string body = string.Empty;
                            StringBuilder builder = new StringBuilder();

                            builder.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                            builder.AppendLine(string.Format(""));
                            builder.AppendLine(string.Format("unicorn 2 hat festgestellt, dass Programmdateien fehlen oder blockiert wurden, bzw. in Quarantäne verschoben wurden."));
                            builder.AppendLine(string.Format("Um einen reibungslosen Abgleich mit den angebundenen Marktplätzen sicherstellen zu können, führen Sie bitte folgende"));
                            builder.AppendLine(string.Format("Anleitung auf dem PC / Server aus, wo unicorn 2 installiert ist / ausgeführt wird:"));
                            builder.AppendLine(string.Format(""));
                            builder.AppendLine(string.Format("1. Halten Sie beide unicorn 2 Dienste an und schließen Sie die etwaige offene unicorn 2 Konfigurationsoberfläche"));
                            builder.AppendLine(string.Format("2. Fügen Sie das komplette unicorn 2 Programmverzeichnis als Ausnahme in Ihren AntiViren - Programmen hinzu"));
                            builder.AppendLine(string.Format("   ({0})", UnicornEnvironment.LocalPath));
                            builder.AppendLine(string.Format("3. Updaten Sie unicorn 2 nach folgender Anleitung: http://uni2.example/manuellupdaten"));
                            builder.AppendLine(string.Format(""));
                            builder.AppendLine(string.Format("Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden."));
                            builder.AppendLine(string.Format(""));
                            builder.AppendLine(string.Format("Mit freundlichen Grüßen"));
                            builder.AppendLine(string.Format("und den besten Wünschen,"));
                            builder.AppendLine(string.Format(""));
                            builder.AppendLine(string.Format("telmevik software"));

                            body = builder.ToString();

                            // With a semicolon, MailWarningMail is split into parts and only parts
                            // containing @ are kept, trimmed; for example "a@x; b@y;" gives two
                            // recipients, and the empty tail is dropped. Without a semicolon the
                            // whole value is used as-is, with no @ check.
                            List<string> recipients = new List<string>();
                            if (settings.MailWarningMail.Contains(";"))
                            {
                                foreach (string address in settings.MailWarningMail.Split(';'))
                                {
                                    if (address.Contains("@"))
                                    {
                                        recipients.Add(address.Replace(";", string.Empty).Trim());
                                    }
                                }
                            }
                            else
                            {
                                recipients.Add(settings.MailWarningMail);
                            }

                            // The mail goes out through a fixed SMTP host on port 587 with the
                            // subject and plain-text body built above. Any failure while building
                            // or sending it is swallowed.
                            Mailer mailout = new Mailer
                            {
                                from = "noreply@telmevik-software.example",
                                to = recipients,
                                subject = "unicorn 2 - bitte manuell updaten!",
                                textHtml = string.Empty,
                                textPlain = body,
                                server = "mailout.telmevik-software.example",
                                port = 587,
                                login = "<MAIL_LOGIN>",
                                pass = "<MAIL_PASSWORD>",
                            };

                            mailout.Send();
                        }
                        catch
                        {
                            //ignored
                        }
                    }

                    // After a missing-file error the process exits with code 0 whether or not the
                    // mail was sent.
                    ExitEnvironment(0);
                }
                else if (args.ExceptionObject is InvalidOperationException)
                {
                    // Reads the exception inside DoCatched so a failed cast cannot escape the
                    // handler. ioe stays null if it fails.
                    InvalidOperationException ioe = null;
                    ExceptionUtils.DoCatched(() => { ioe = args.ExceptionObject as InvalidOperationException; }, false);

                    try
                    {
                        // The standard .NET message for a collection changed during a foreach
                        // contains "enumeration". Only that case rewrites settings, setting
                        // SortImages to false and saving under "Core"; other
                        // InvalidOperationExceptions are ignored.
                        if (ioe != null && ioe.Message.ToLower().Contains("enumeration"))
                        {
                            DatabaseConnector.DoWith(unicorn =>
                            {
                                settings = unicorn.LoadSettings();

                                if (settings != null)
                                {
                                    settings.SortImages = false;
                                    unicorn.SaveSettings("Core", settings, true);
                                }
                            }, new UnicornLogin());
                        }
                    }
                    catch
                    {
                        //ignored
                    }
                }
                else
                {
                    // Every other exception type is logged at the highest level and sent to the
                    // error reporter.
                    Log.Wtf("DeletionService", "Unhandled Exception");
                    Log.Wtf(args.ExceptionObject as Exception);

                    Raygun.Send(args.ExceptionObject as Exception);
                }
            };

            Log.Method();
            try
            {
                Log.Info("Running deletion service");

                // ServiceBase.Run blocks while the service runs. Exceptions from it are logged and
                // rethrown, so the process still fails.
                Run(new DeletionService());
            }
            catch (DatabaseException e)
            {
                Log.Error(e);
                throw;
            }
            catch (Exception e)
            {
                Log.Wtf(e);

                throw;
            }
        }

        /// <summary>
        /// Builds the service. It reads an optional parameters.json from the folder of the
        /// executing assembly and wraps it in a CoreParameter, then stores this instance in core.
        /// </summary>
        public DeletionService()
        {
            Log.Method();
            Log.Info("Creating deletion service");

            // Service name used when the host registers the service with the service control
            // manager.
            ServiceName = "dradereldeletion";

            CoreParameterFile coreParameterFile = null;

            try
            {
                // The file is looked for next to the executing assembly, not in the working
                // directory, since a service's working directory is usually the system folder.
                string codebase = Assembly.GetExecutingAssembly().Location;

                if (!string.IsNullOrEmpty(codebase))
                {
                    string parameterBase = Path.GetDirectoryName(codebase);
                    if (!string.IsNullOrEmpty(parameterBase))
                    {
                        string parameterPath = Path.Combine(parameterBase, "parameters.json");
                        if (File.Exists(parameterPath))
                        {
                            // The whole file is deserialised into CoreParameterFile. A missing
                            // file leaves it null, and a read or parse error is logged and also
                            // leaves it null.
                            coreParameterFile = JsonConvert.DeserializeObject<CoreParameterFile>(new StreamReader(parameterPath).ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Could not load parameter file: {0}", e.Message);
                Log.Warning(e);
            }

            // CoreParameter is built even when no parameter file was loaded; it receives null in
            // that case.
            coreParameter = new CoreParameter(coreParameterFile);
            core = this;

            Log.Info("Created deletion service");
        }

        /// <summary>
        /// Starts the service in a fixed order: GUI check, teardown of any earlier run, settings
        /// and modulo load, executor start, then the timer threads with short pauses, and finally
        /// the helper services.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Log.Method(args.Select(s => (object)s).ToArray());
            Log.Info("Starting deletion service");

            stop = false;

            // The service refuses to run alongside the configuration GUI and exits the process
            // with code 5.
            if (GUIUtils.IsGuiRunning())
            {
                Log.Warning("Cant start service while GUI is running, close GUI first.");
                Environment.Exit(5);
            }

            try
            {
                // One-shot watchdog. After 60 seconds it checks the GUI once more and calls OnStop
                // if the GUI has appeared. IsBackground keeps it from holding the process open.
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Thread.Sleep(60000);

                    if (GUIUtils.IsGuiRunning())
                    {
                        Log.Info("GUI is running, stop deletion service now");
                        OnStop();
                    }
                }).Start();
            }
            catch
            {
                //ignore
            }

            // Removes timers left over from an earlier OnStart, for example after a restart within
            // the same process. Each step is wrapped separately so that one bad timer does not
            // stop the rest.
            if (timers != null)
            {
                try
                {
                    lock (timers)
                    {
                        foreach (Timer timer in timers)
                        {
                            ExceptionUtils.DoCatched(() => { timer.Stop(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Close(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Dispose(); }, false);
                        }

                        ExceptionUtils.DoCatched(() => { timers.Clear(); }, false);
                    }
                }
                catch
                {
                    //ignore
                }
            }

            // Each leftover thread gets up to 15 seconds to finish and is then aborted. The field
            // is nulled so the matching Generate method creates a fresh thread below.
            if (threadCloseDuplicateApplications != null)
            {
                try
                {
                    threadCloseDuplicateApplications.Join(15000);
                    threadCloseDuplicateApplications.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadCloseDuplicateApplications = null; }, false);
            }

            if (threadLicenceCheck != null)
            {
                try
                {
                    threadLicenceCheck.Join(15000);
                    threadLicenceCheck.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadLicenceCheck = null; }, false);
            }

            if (threadModifyWorker != null)
            {
                try
                {
                    threadModifyWorker.Join(15000);
                    threadModifyWorker.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadModifyWorker = null; }, false);
            }

            if (threadShopBackgroundWorker != null)
            {
                try
                {
                    threadShopBackgroundWorker.Join(15000);
                    threadShopBackgroundWorker.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadShopBackgroundWorker = null; }, false);
            }

            if (threadDel != null)
            {
                try
                {
                    threadDel.Join(15000);
                    threadDel.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadDel = null; }, false);
            }

            if (threadInactive != null)
            {
                try
                {
                    threadInactive.Join(15000);
                    threadInactive.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadInactive = null; }, false);
            }

            if (threadRestartApplication != null)
            {
                try
                {
                    threadRestartApplication.Join(15000);
                    threadRestartApplication.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadRestartApplication = null; }, false);
            }

            if (threadClearOldEntries != null)
            {
                try
                {
                    threadClearOldEntries.Join(15000);
                    threadClearOldEntries.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadClearOldEntries = null; }, false);
            }

            if (threadDeletionQueue != null)
            {
                try
                {
                    threadDeletionQueue.Join(15000);
                    threadDeletionQueue.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    //ignore
                }

                ExceptionUtils.DoCatched(() => { threadDeletionQueue = null; }, false);
            }

            // Drops the previous executors before new ones are created. The old ones are not shut
            // down here; OnStop does that.
            executorQuickPrio = null;

            executors.Clear();
            syncExecutors.Clear();

            try
            {
                // Loads settings and applies proxy and HTTP options, then computes each shop's
                // modulo. Registry and database errors are logged and skip the rest of this block,
                // so missing modulos fall back to 21.
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    ExceptionUtils.DoCatched(() => { appSettings = unicorn.LoadSettings(); }, false);

                    // appSettings is also read by later timer callbacks, so this load is what they
                    // see until OnStart runs again.
                    useBackgroundWorker = appSettings.UseShopBackgroundWorker;

                    try
                    {
                        // Applies the proxy from settings to all requests through ProxyUtils. A
                        // configured host is logged, and errors are swallowed.
                        ProxyUtils.DefaultProxy = appSettings.Proxy;
                        if (ProxyUtils.Host != null)
                        {
                            Log.Info("Using proxy {0}:{1}", ProxyUtils.Host, ProxyUtils.Port);
                        }
                    }
                    catch (Exception)
                    {
                        //ignored
                    }

                    // Each HTTP option is set in its own DoCatched, so an unconvertible Timeout or
                    // ParallelConnection leaves only that value at its previous setting.
                    ExceptionUtils.DoCatched(() => { ApiRequest.Timeout = Convert.ToInt32(appSettings.Timeout); }, false);
                    ExceptionUtils.DoCatched(() => { ApiRequest.ParallelConnectionLimit = Convert.ToInt32(appSettings.ParallelConnection); }, false);
                    ExceptionUtils.DoCatched(() => { ApiRequest.UseNagleAlgorithm = appSettings.UseNagleAlgorithm; }, false);
                    ExceptionUtils.DoCatched(() => { ApiRequest.Expect100Continue = appSettings.Expect100Continue; }, false);

                    // A failure for one shop (settings, database access or the count) is logged
                    // and leaves that shop out of quickPrioShopModulo, which then yields the
                    // default of 21.
                    foreach (UShop shop in UShop.GetShops(unicorn))
                    {
                        try
                        {
                            ShopSettings shopSettings = unicorn.LoadSettings(shop);

                            DatabaseConnector.DoWith(wawi =>
                            {
                                long artikelCount = 1000;
                                // With the shop-instead-of-trigger mode on and a linked shop id
                                // above 0, only articles assigned to that shop are counted.
                                // Otherwise all articles whose kVaterArtikel is 0 are counted.
                                if (appSettings.UseShopInsteadOfTrigger && shopSettings != null && shopSettings.ShopInsteadOfTrigger > 0)
                                {
                                    artikelCount = TArtikelShop.GetArtikelCount(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger));
                                }
                                else
                                {
                                    artikelCount = wawi.AggregateFunction<TArtikel>().Count().Where(TArtikel.Columns.kVaterArtikel, 0).Count(TArtikel.Columns.kArtikel).ExecuteInt64();
                                }

                                // The modulo is the article count divided by the marketplace's
                                // QuickPrioArtikelPerTask. For example, 25,000 articles at 1,000
                                // per task give 25.
                                int mod = (int) Math.Round(artikelCount / coreParameter[shop.Marketplace].QuickPrioArtikelPerTask);

                                // A result of 0, for example 300 articles at 1,000 per task, is
                                // raised to 1, so every shop stored here has a modulo of at least
                                // 1.
                                quickPrioShopModulo[shop] = mod > 0 ? mod : 1;
                            }, shopSettings.JtlAccess);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }

                    // Writes the possibly updated settings back under the caller name "Deletion
                    // service".
                    unicorn.SaveSettings("Deletion service", appSettings, false);
                });
            }
            catch (KeyNotFoundException)
            {
                Log.Error("No registry data found");
            }
            catch (DatabaseException e)
            {
                Log.Error("Could not read upspeed setting / could not set modulos");
                Log.Error(e);
            }

            // Half the core service's thread count, but at least four. For example, 12 gives 6,
            // and 6 gives 3, which is raised to 4.
            int quickPrioThreads = CoreServiceProxy.ThreadCount / 2;
            if (quickPrioThreads < 4)
            {
                quickPrioThreads = 4;
            }

            // The executor goes into both lists: executors so that OnStop shuts it down, and
            // syncExecutors so that ModifyWorkerCount resizes it.
            executorQuickPrio = new TaskExecutor("ExecutorQuickPrio", quickPrioThreads);
            executors.Add(executorQuickPrio);
            syncExecutors.Add(executorQuickPrio);
            executorQuickPrio.StartUp();

            // The licence check starts first and runs once immediately, and the two-second pause
            // gives it a chance to set licenceActive before the task-producing timers start.
            GenerateThreadLicenceCheck();
            if (threadLicenceCheck != null)
            {
                Log.Info("Starting thread licence check");
                threadLicenceCheck.Start();
            }

            Thread.Sleep(2000);

            // If settings could not be read, appSettings is null and the duplicate check still
            // runs.
            if (appSettings == null || appSettings.CheckForDuplicateApplications)
            {
                GenerateThreadCloseDuplicateApplications();
                if (threadCloseDuplicateApplications != null)
                {
                    Log.Info("Starting close duplicate applications");
                    threadCloseDuplicateApplications.Start();
                }
            }

            GenerateThreadModifyWorker();
            if (threadModifyWorker != null)
            {
                Log.Info("Starting thread modifyworker");
                threadModifyWorker.Start();
            }
            GenerateThreadShopBackgroundWorker();
            if (threadShopBackgroundWorker != null)
            {
                Log.Info("Starting thread shop background worker");
                threadShopBackgroundWorker.Start();
            }

            // Next(1, 5) returns 1 to 4, so each pause lasts 1 to 4 seconds.
            Thread.Sleep(new Random().Next(1, 5) * 1000);
            GenerateThreadDel();
            if (threadDel != null)
            {
                Log.Info("Starting thread del");
                threadDel.Start();
            }

            Thread.Sleep(new Random().Next(1, 5) * 1000);
            GenerateThreadInactive();
            if (threadInactive != null)
            {
                Log.Info("Starting thread inactive");
                threadInactive.Start();
            }

            // The remaining threads start without pauses. Each one only registers its timer.
            GenerateThreadClearOldEntries();
            if (threadClearOldEntries != null)
            {
                Log.Info("Starting thread clear old entries");
                threadClearOldEntries.Start();
            }

            GenerateThreadRestartApplication();
            if (threadRestartApplication != null)
            {
                Log.Info("Starting thread restart application");
                threadRestartApplication.Start();
            }

            GenerateThreadDeletionQueue();
            if (threadDeletionQueue != null)
            {
                Log.Info("Starting thread deletion queue");
                threadDeletionQueue.Start();
            }

            // Makes sure the two companion services are installed and running. Each step is
            // wrapped separately, so a failed install still lets the start attempt run.
            try
            {
                if (!WawiServiceProxy.IsInstalled())
                {
                    WawiServiceProxy.Install();
                }
            }
            catch
            {
                //ignore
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
                //ignore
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
                //ignore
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
                //ignore
            }
        }

        /// <summary>
        /// Stops the service. It sets stop, halts the timers, joins and aborts every thread, shuts
        /// the executors down on a separate thread and, if a restart is pending, starts the restart
        /// script.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info("Stopping deletion service");
            Log.Method();

            // stop is set first so that timer callbacks already running see it and return or abort
            // before the timers are halted.
            ExceptionUtils.DoCatched(() => { stop = true; }, false);

            try
            {
                Log.Info("Stopping timers");
                // Timers are stopped and disposed but stay in the list; the next OnStart clears
                // it.
                if (timers != null)
                {
                    lock (timers)
                    {
                        foreach (Timer timer in timers)
                        {
                            ExceptionUtils.DoCatched(() => { timer.Stop(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Close(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Dispose(); }, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            // Each thread gets up to 15 seconds to finish, then Abort. The null check is repeated
            // before Abort because the field is volatile and can be cleared in between.
            try
            {
                if (threadLicenceCheck != null) threadLicenceCheck.Join(15000);
                if (threadLicenceCheck != null) threadLicenceCheck.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadCloseDuplicateApplications != null) threadCloseDuplicateApplications.Join(15000);
                if (threadCloseDuplicateApplications != null) threadCloseDuplicateApplications.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadModifyWorker != null) threadModifyWorker.Join(15000);
                if (threadModifyWorker != null) threadModifyWorker.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadShopBackgroundWorker != null) threadShopBackgroundWorker.Join(15000);
                if (threadShopBackgroundWorker != null) threadShopBackgroundWorker.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadDel != null) threadDel.Join(15000);
                if (threadDel != null) threadDel.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadInactive != null) threadInactive.Join(15000);
                if (threadInactive != null) threadInactive.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadClearOldEntries != null) threadClearOldEntries.Join(15000);
                if (threadClearOldEntries != null) threadClearOldEntries.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadRestartApplication != null) threadRestartApplication.Join(15000);
                if (threadRestartApplication != null) threadRestartApplication.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            try
            {
                if (threadDeletionQueue != null) threadDeletionQueue.Join(15000);
                if (threadDeletionQueue != null) threadDeletionQueue.Abort();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                //ignored
            }

            // The executors are shut down on a thread of their own, as the core service does: their workers
            // would keep the process alive after OnStop.
            List<TaskExecutor> stopping = executors.ToList();
            // A copy of the executor list is taken first, so a concurrent OnStart clearing
            // executors does not change what is shut down.
            new Thread(() => stopping.ForEach(executor => ExceptionUtils.DoCatched(executor.Shutdown, false))).Start();
            Log.Info("Stopped deletion service");

            // Only the restart timer sets awaitingRestart, so a normal stop ends here.
            if (awaitingRestart)
            {
                try
                {
                    Log.Info(string.Format("Restart deletion service ({0})...", UnicornInstance.InstanceName));

                    // The restart script is generated if it does not exist yet, then started as a
                    // separate process so that it outlives this service.
                    if(!File.Exists(ServiceUtils.RestartDeletionServicePath))
                        ExceptionUtils.DoCatched(ServiceUtils.CreateRestartDeletionServiceBatch, false);

                    Process process = new Process();
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.CreateNoWindow = false;
                    info.FileName = ServiceUtils.RestartDeletionServicePath;
                    info.LoadUserProfile = false;
                    info.UseShellExecute = false;
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.Verb = "runas";
                    process.StartInfo = info;
                    process.Start();
                }
                catch (Exception)
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Runs OnStart with no arguments, outside the service control manager.
        /// </summary>
        public void TestStart()
        {
            OnStart(new string[] { });
        }

        /// <summary>
        /// Runs OnStop outside the service control manager.
        /// </summary>
        public void TestStop()
        {
            OnStop();
        }

        #region private methods

        /// <summary>
        /// Registers a repeating timer that calls action every intervall milliseconds. If intervall
        /// is zero or negative, nothing is registered and action is not run, not even with
        /// executeNow.
        /// </summary>
        private void AddTimer(int intervall, Action action, bool executeNow = false)
        {
            if (intervall > 0)
            {
                // With AutoReset the timer fires repeatedly. System.Timers.Timer raises Elapsed on
                // pool threads, so a slow action can overlap with the next firing.
                Timer timer = new Timer(intervall) { AutoReset = true };

                timer.Elapsed += (sender, args) => { action.Invoke(); };

                // Recreates the list if it is null, then adds and starts the timer under the
                // list's lock so it cannot interleave with OnStart or OnStop working on the same
                // list.
                if (timers == null) timers = new List<Timer>();
                lock (timers)
                {
                    timers.Add(timer);
                    timer.Start();
                }

                // executeNow also runs action once on a new thread right away instead of waiting
                // one full interval.
                if (executeNow)
                {
                    new Thread(() => { action.Invoke(); }).Start();
                }
            }
        }

        /// <summary>
        /// Builds the thread that schedules quick deletions. Every QuickPrioIntervall it gathers
        /// scheduled Del ids across shops and queues one quick-delete task per id on
        /// executorQuickPrio.
        /// </summary>
        private void GenerateThreadDel()
        {
            try
            {
                threadDel = new Thread(() =>
                {
                    Log.Info("Started thread del");

                    // Shared by every firing of this timer. Tasks collect here from the per-id
                    // threads in ForEachShop and are handed to the executor in onFinished.
                    List<Task> deleteTasks = new List<Task>();

                    AddTimer(coreParameter.QuickPrioIntervall, () =>
                    {
                        // Once stop is set, the thread object is aborted. ForEachShop also returns
                        // early on stop, so no new ids are gathered.
                        if (stop)
                            threadDel.Abort();

                        // ForEachShop calls the first callback on a separate thread for each
                        // scheduled id. The second callback runs after those threads have finished
                        // or one minute has passed.
                        ForEachShop("Artikel", quickPrioShopModulo, ActionValue.Del, (id, unicorn, shop, shopSettings) =>
                        {
                            // Tasks are only created for ids of an active shop with article sync
                            // enabled, and only while the licence is active.
                            if (licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                            {
                                // Outside the shop's configured QuickTimeSpans, no task is made
                                // for this id.
                                if (!TimeUtils.IsInRange(shopSettings.QuickTimeSpans))
                                {
                                    Log.Verbose("Deletion sync was suppressed for shop {0}, because of runtime settings", shop.Name);

                                    return;
                                }

                                // Each task carries the shop's modulo (21 if unknown) together
                                // with the id that ForEachShop passes in.
                                TaskSyncArtikel task = new TaskSyncArtikel(SyncType.QuickDelete, shop, shopSettings, appSettings, new ModuloSplit(quickPrioShopModulo.Get(shop, 21), id));
                                lock (deleteTasks)
                                {
                                    deleteTasks.Add(task);
                                }
                            }
                        }, onFinished =>
                        {
                            // The list is locked because per-id threads from a firing that
                            // ForEachShop stopped waiting for may still be adding to it.
                            lock (deleteTasks)
                            {
                                // The order is shuffled so that no shop's tasks always reach the
                                // executor first.
                                if (deleteTasks.Count > 2)
                                {
                                    deleteTasks.Shuffle();
                                }

                                if (deleteTasks.Count > 0)
                                {
                                    // All collected tasks are queued through one settings-database
                                    // connection, and then the list is emptied for the next
                                    // firing.
                                    DatabaseConnector.DoWith(unicorn =>
                                    {
                                        foreach (Task task in deleteTasks)
                                        {
                                            executorQuickPrio.AddTask(unicorn, task);
                                        }

                                        deleteTasks.Clear();
                                    }, new UnicornLogin());
                                }
                            }
                        });
                    });
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread del");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the thread whose timer triggers a full restart every ServicesRestartIntervall. If
        /// that interval is zero or negative, this thread never restarts the service.
        /// </summary>
        private void GenerateThreadRestartApplication()
        {
            try
            {
                threadRestartApplication = new Thread(() =>
                {
                    Log.Info("Started thread restart application");

                    AddTimer(coreParameter.ServicesRestartIntervall, () =>
                    {
                        // A stop already in progress is left alone, so the restart cannot start a
                        // second OnStop.
                        if (stop)
                        {
                            return;
                        }

                        try
                        {
                            Log.Info("Automatically restart service in max. 60 seconds");
                            // awaitingRestart must be true before OnStop runs, because OnStop
                            // checks it at its end to launch the restart script.
                            stop = true;
                            awaitingRestart = true;
                            OnStop();
                        }
                        catch
                        {
                            //ignored
                        }
                    });
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread restart application");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the thread whose timer calls ClearOldEntries for each active shop that uses the
        /// shop-instead-of-trigger mode.
        /// </summary>
        private void GenerateThreadClearOldEntries()
        {
            try
            {
                threadClearOldEntries = new Thread(() =>
                {
                    Log.Info("Started thread clear old entries");

                    AddTimer(coreParameter.ClearOldEntriesIntervall, () =>
                    {
                        if (stop)
                            // ReSharper disable once AccessToModifiedClosure
                            threadClearOldEntries.Abort();

                        // While the licence is not active nothing is cleared. A failure in one
                        // shop's ClearOldEntries is swallowed and the loop goes on to the next
                        // shop.
                        DatabaseConnector.DoWithUnicorn(unicorn =>
                        {
                             List<UShop> shops = UShop.GetActiveShops(unicorn);

                            if (licenceActive && shops != null)
                            {
                                foreach (UShop shop in shops)
                                {
                                    ShopSettings shopSettings = unicorn.LoadSettings(shop);

                                    // A shop qualifies only with article sync on, a linked shop id
                                    // above 0, and the global UseShopInsteadOfTrigger setting on.
                                    if (shopSettings != null && shopSettings.SyncArtikel && shopSettings.ShopInsteadOfTrigger > 0 && appSettings != null && appSettings.UseShopInsteadOfTrigger)
                                    {
                                        ExceptionUtils.DoCatched(() => { unicorn.ClearOldEntries(shop.Id); }, false);
                                    }
                                }
                            }
                        });
                    });
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread inactive");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the thread that handles Inactive ids. It works like the Del thread, using
        /// ActionValue.Inactive and its own task list, and also creates QuickDelete tasks for
        /// executorQuickPrio.
        /// </summary>
        private void GenerateThreadInactive()
        {
            try
            {
                threadInactive = new Thread(() =>
                {
                    Log.Info("Started thread inactive");

                    // Task list of its own, separate from the Del thread's list, locked the same
                    // way.
                    List<Task> deleteTasks = new List<Task>();

                    AddTimer(coreParameter.QuickPrioIntervall, () =>
                    {
                        if (stop)
                            // ReSharper disable once AccessToModifiedClosure
                            threadInactive.Abort();

                        // ActionValue.Inactive gives this run a different key in ForEachShop, so
                        // it can run alongside the Del run.
                        ForEachShop("Artikel", quickPrioShopModulo, ActionValue.Inactive, (id, unicorn, shop, shopSettings) =>
                        {
                            if (licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                            {
                                if (!TimeUtils.IsInRange(shopSettings.QuickTimeSpans))
                                {
                                    Log.Verbose("Deletion sync was suppressed for shop {0}, because of runtime settings", shop.Name);

                                    return;
                                }

                                // Same task shape as in the Del thread: SyncType.QuickDelete with
                                // the shop's modulo and the id.
                                TaskSyncArtikel task = new TaskSyncArtikel(SyncType.QuickDelete, shop, shopSettings, appSettings, new ModuloSplit(quickPrioShopModulo.Get(shop, 21), id));
                                lock (deleteTasks)
                                {
                                    deleteTasks.Add(task);
                                }
                            }
                        }, onFinished =>
                        {
                            lock (deleteTasks)
                            {
                                if (deleteTasks.Count > 2)
                                {
                                    deleteTasks.Shuffle();
                                }

                                if (deleteTasks.Count > 0)
                                {
                                    DatabaseConnector.DoWith(unicorn =>
                                    {
                                        foreach (Task task in deleteTasks)
                                        {
                                            executorQuickPrio.AddTask(unicorn, task);
                                        }

                                        deleteTasks.Clear();
                                    }, new UnicornLogin());
                                }
                            }
                        });
                    });
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread inactive");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the licence check. Every LizenzIntervall, and once right away, it reads the
        /// licence record and sets licenceActive. A missing record or any error also writes stop
        /// flags to settings and calls OnStop.
        /// </summary>
        private void GenerateThreadLicenceCheck()
        {
            try
            {
                threadLicenceCheck = new Thread(() =>
                {
                    Log.Info("Started thread licence check");

                    AddTimer(coreParameter.LizenzIntervall, () =>
                    {
                        // ReSharper disable once AccessToModifiedClosure
                        if (stop)
                            threadLicenceCheck.Abort();

                        try
                        {
                            // A settings-database connection is opened around the licence
                            // connection, and errors from either are handled by the outer catch
                            // blocks.
                            DatabaseConnector.DoWith(unicorn => { DatabaseConnector.DoWith(licence => 
                            {
                                try
                                {
                                    try
                                    {
                                        // Only the first licence row is read. A null result is
                                        // treated like tampering and leads to a full shutdown.
                                        ULicence licenceEntry = licence.Select<ULicence>().ExecuteFirst();
                                        // The shutdown path sets both run flags in settings to
                                        // false and stamps LastRessourcesCheck, saving under the
                                        // caller name "ProcessUtils". ModifyWorkerCount derives
                                        // coreAllowedToRun from those two flags, so it becomes
                                        // false there too.
                                        if (licenceEntry == null)
                                        {
                                            licenceActive = false;

                                            Log.Error("Licence was manipulated, initiate shutdown.");

                                            try
                                            {
                                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                                {
                                                    // A freshly loaded local copy is changed and saved;
                                                    // the appSettings field used elsewhere is left as it
                                                    // is.
                                                    ApplicationSettings appSettings = unicornIntern.LoadSettings();

                                                    if (appSettings != null)
                                                    {
                                                        appSettings.CoreAllowedToRun = false;
                                                        appSettings.OtherServicesAllowedToRun = false;
                                                        appSettings.LastRessourcesCheck = DateTime.Now;

                                                        ExceptionUtils.DoCatched(() => { unicornIntern.SaveSettings("ProcessUtils", appSettings, true); }, false);
                                                    }
                                                });
                                            }
                                            catch
                                            {
                                                //ignored
                                            }
                                            OnStop();
                                        }
                                        else if (!Crypter.Decrypt(licenceEntry.Active).Equals("Y"))
                                        {
                                            licenceActive = false;

                                            Log.Warning("=============================================");
                                            Log.Warning("Licence is not active");
                                            Log.Warning("=============================================");
                                        }
                                        else
                                        {
                                            licenceActive = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Any error while reading or decrypting the record is
                                        // handled like a missing record: flags are written to
                                        // settings and the service stops.
                                        licenceActive = false;

                                        Log.Error(e);

                                        Log.Error("Licence was manipulated, initiate shutdown.");

                                        try
                                        {
                                            DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                            {
                                                ApplicationSettings appSettings = unicornIntern.LoadSettings();

                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;

                                                    ExceptionUtils.DoCatched(() => { unicornIntern.SaveSettings("ProcessUtils", appSettings, true); }, false);
                                                }
                                            });
                                        }
                                        catch
                                        {
                                            //ignored
                                        }

                                        OnStop();
                                    }
                                }
                                catch (DatabaseException e)
                                {
                                    // Database errors that escape the inner handling take the same
                                    // shutdown path, logged as a validation failure.
                                    licenceActive = false;

                                    Log.Error("Could not validate licence, initiate shutdown.");
                                    Log.Error(e);

                                    try
                                    {
                                        DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                        {
                                            ApplicationSettings appSettings = unicornIntern.LoadSettings();

                                            if (appSettings != null)
                                            {
                                                appSettings.CoreAllowedToRun = false;
                                                appSettings.OtherServicesAllowedToRun = false;
                                                appSettings.LastRessourcesCheck = DateTime.Now;

                                                ExceptionUtils.DoCatched(() => { unicornIntern.SaveSettings("ProcessUtils", appSettings, true); }, false);
                                            }
                                        });
                                    }
                                    catch
                                    {
                                        //ignored
                                    }

                                    OnStop();
                                }
                                catch (Exception e)
                                {
                                    licenceActive = false;

                                    Log.Error("Could not validate licence, initiate shutdown.");
                                    Log.Wtf(e);

                                    try
                                    {
                                        DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                        {
                                            ApplicationSettings appSettings = unicornIntern.LoadSettings();

                                            if (appSettings != null)
                                            {
                                                appSettings.CoreAllowedToRun = false;
                                                appSettings.OtherServicesAllowedToRun = false;
                                                appSettings.LastRessourcesCheck = DateTime.Now;

                                                ExceptionUtils.DoCatched(() => { unicornIntern.SaveSettings("ProcessUtils", appSettings, true); }, false);
                                            }
                                        });
                                    }
                                    catch
                                    {
                                        //ignored
                                    }

                                    OnStop();
                                }
                            }, new LicenceLogin()); }, new UnicornLogin());
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort raised inside the check is reset so that the timer callback
                            // ends normally.
                            Thread.ResetAbort();
                        }
                        catch (DatabaseException e)
                        {
                            // If the settings or licence database cannot be reached at all, the
                            // service also shuts down and writes the stop flags when it can.
                            licenceActive = false;

                            Log.Error("Could not connect to unicorn/licence database, initiate shutdown.");
                            Log.Error(e);

                            try
                            {
                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                {
                                    ApplicationSettings appSettings = unicornIntern.LoadSettings();

                                    if (appSettings != null)
                                    {
                                        appSettings.CoreAllowedToRun = false;
                                        appSettings.OtherServicesAllowedToRun = false;
                                        appSettings.LastRessourcesCheck = DateTime.Now;

                                        ExceptionUtils.DoCatched(() => { unicornIntern.SaveSettings("ProcessUtils", appSettings, true); }, false);
                                    }
                                });
                            }
                            catch
                            {
                                //ignored
                            }

                            OnStop();
                        }
                        catch (Exception e)
                        {
                            licenceActive = false;

                            Log.Wtf("Could not connect to unicorn/licence database, initiate shutdown.");
                            Log.Wtf(e);

                            try
                            {
                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                {
                                    ApplicationSettings appSettings = unicornIntern.LoadSettings();

                                    if (appSettings != null)
                                    {
                                        appSettings.CoreAllowedToRun = false;
                                        appSettings.OtherServicesAllowedToRun = false;
                                        appSettings.LastRessourcesCheck = DateTime.Now;

                                        ExceptionUtils.DoCatched(() => { unicornIntern.SaveSettings("ProcessUtils", appSettings, true); }, false);
                                    }
                                });
                            }
                            catch
                            {
                                //ignored
                            }

                            OnStop();
                        }
                    }, true);
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread licence check");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the thread that, for each eligible shop, regularly refreshes the shop's
        /// background procedure and then runs the set-inactive and set-active procedures against
        /// that shop's database.
        /// </summary>
        private void GenerateThreadShopBackgroundWorker()
        {
            try
            {
                threadShopBackgroundWorker = new Thread(() =>
                {
                    Log.Info("Started thread shop background worker");

                    // The timer runs every ShopBackgroundWorkerCheckIntervall and once right away.
                    AddTimer(coreParameter.ShopBackgroundWorkerCheckIntervall, () =>
                    {
                        Log.Info("Start shop background worker");

                        if (stop)
                            // ReSharper disable once AccessToModifiedClosure
                            threadShopBackgroundWorker.Abort();

                        // When the background worker setting is off, each firing only logs and
                        // does nothing else.
                        if (useBackgroundWorker)
                        {
                            Log.Info("Use background worker");
                            // This ForEachShop overload starts one thread per active shop and does
                            // not wait for them. It has no overlap guard, so a slow shop can still
                            // be working when the next firing starts another thread for it.
                            ForEachShop("ShopBackgroundWorkerCheck", (unicorn, shop, shopSettings) =>
                            {
                                Log.Info("Check background worker for shop {0}", shop);

                                // Requires an active licence, an active shop, article sync and a
                                // linked shop id above 0. Otherwise the reasons are logged one by
                                // one.
                                if (licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel && shopSettings.ShopInsteadOfTrigger > 0)
                                {
                                    // Five one-second pauses, each followed by a stop check, so a
                                    // stop requested in the meantime is noticed within about a
                                    // second.
                                    Thread.Sleep(1000);
                                    if (stop)
                                        // ReSharper disable once AccessToModifiedClosure
                                        threadShopBackgroundWorker.Abort();

                                    Thread.Sleep(1000);
                                    if (stop)
                                        // ReSharper disable once AccessToModifiedClosure
                                        threadShopBackgroundWorker.Abort();

                                    Thread.Sleep(1000);
                                    if (stop)
                                        // ReSharper disable once AccessToModifiedClosure
                                        threadShopBackgroundWorker.Abort();

                                    Thread.Sleep(1000);
                                    if (stop)
                                        // ReSharper disable once AccessToModifiedClosure
                                        threadShopBackgroundWorker.Abort();

                                    Thread.Sleep(1000);
                                    if (stop)
                                        // ReSharper disable once AccessToModifiedClosure
                                        threadShopBackgroundWorker.Abort();

                                    try
                                    {
                                        // The database work runs on a further thread, so the
                                        // per-shop thread returns right after the pauses.
                                        new Thread(() =>
                                        {
                                            DatabaseConnector.DoWith(innerWawi =>
                                            {
                                                Log.Info("Renew Procedures");

                                                ExceptionUtils.DoCatched(() =>
                                                {
                                                    // Recreates the shop's background procedure with the
                                                    // deactivation and activation limits from settings.
                                                    // Errors are swallowed and the procedure calls below
                                                    // still run.
                                                    innerWawi.CreateShopBackgroundTaskSingle(shopSettings.JtlAccess, Convert.ToInt32(appSettings.ShopDeactivationLimit), Convert.ToInt32(appSettings.ShopActivationLimit));
                                                }, false);

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Log.Info("Get Benutzer");

                                                // Falls back to user id 1 if the application user
                                                // cannot be fetched or created for this shop.
                                                long kBenutzer = 1;
                                                try
                                                {
                                                    TBenutzer benutzer = TBenutzer.GetOrCreateUnicornBenutzer(unicorn, shop);
                                                    if (benutzer != null)
                                                    {
                                                        kBenutzer = benutzer.Id;
                                                    }
                                                }
                                                catch
                                                {
                                                    //ignore
                                                }

                                                Log.Info("Call procedure for inactive articles with kShop = {0} and kBenutzer = {1}", shopSettings.ShopInsteadOfTrigger, kBenutzer);
                                                try
                                                {
                                                    // The inactive pass runs first, with the linked shop
                                                    // id and user id and a last argument of 600. Its
                                                    // errors are logged and do not prevent the active
                                                    // pass.
                                                    innerWawi.ExecuteProcedure("draderel_spSetAllArticleShopInactive",
                                                        new List<Parameter>
                                                        {
                                                            new Parameter {Name = "kShop", Value = shopSettings.ShopInsteadOfTrigger, Type = SqlDbType.Int},
                                                            new Parameter {Name = "kBenutzer", Value = kBenutzer, Type = SqlDbType.Int}
                                                        }, new List<Parameter>(), 600);
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e);
                                                }

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Thread.Sleep(1000);
                                                if (stop)
                                                    // ReSharper disable once AccessToModifiedClosure
                                                    threadShopBackgroundWorker.Abort();

                                                Log.Info("Call procedure for active articles");
                                                // The active pass runs after five more one-second
                                                // pauses. Its errors are swallowed without logging.
                                                ExceptionUtils.DoCatched(() =>
                                                {
                                                    innerWawi.ExecuteProcedure("draderel_spSetAllArticleShopActive",
                                                        new List<Parameter>
                                                        {
                                                            new Parameter {Name = "kShop", Value = shopSettings.ShopInsteadOfTrigger, Type = SqlDbType.Int},
                                                            new Parameter {Name = "kBenutzer", Value = kBenutzer, Type = SqlDbType.Int}
                                                        }, new List<Parameter>(), 600);
                                                }, false);

                                            }, shopSettings.JtlAccess);
                                        }).Start();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                    }
                                }
                                else
                                {
                                    Log.Info("no shop background worker because");

                                    if (!licenceActive)
                                        Log.Info("licence not active");

                                    if (!shopSettings.ShopAktiv)
                                        Log.Info("shop not active");

                                    if (!shopSettings.SyncArtikel)
                                        Log.Info("article sync not active");

                                    if (shopSettings.ShopInsteadOfTrigger <= 0)
                                        Log.Info("shop <= 0");
                                }
                            });
                        }
                        else
                        {
                            Log.Info("no shop background worker because backgroundworker not active");
                        }
                    }, true);
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread shop background worker");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the thread that looks for duplicate service processes every five minutes and once
        /// right away.
        /// </summary>
        private void GenerateThreadCloseDuplicateApplications()
        {
            try
            {
                threadCloseDuplicateApplications = new Thread(() =>
                {
                    AddTimer(CoreParameter.Minutes(5), () =>
                    {
                        // ReSharper disable once AccessToModifiedClosure
                        if (stop)
                            threadCloseDuplicateApplications.Abort();

                        try
                        {
                            // Waits a random 1 to 119 seconds first, so that several instances
                            // started together do not all act at the same moment.
                            Thread.Sleep(new Random().Next(1, 120) * 1000);

                            try
                            {
                                Process currentProcess = Process.GetCurrentProcess();
                                // KillProcesses is called with the process name and a list holding
                                // only this process's id. Errors are ignored.
                                if (currentProcess.Id > 0)
                                    ProcessUtils.KillProcesses("DeletionService", new List<int> { currentProcess.Id });
                            }
                            catch
                            {
                                //ignore
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }, true);
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate close duplicate applications thread");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the thread that regularly rebalances executor worker counts and stops the service
        /// once settings forbid it to run.
        /// </summary>
        private void GenerateThreadModifyWorker()
        {
            try
            {
                threadModifyWorker = new Thread(() =>
                {
                    Log.Info("Started thread modifyWorker");

                    // The interval is CheckProcessIntervallInSeconds times 1000, for example 30
                    // gives 30,000 ms, or 15,000 ms when settings were not loaded. It is fixed
                    // when the thread runs, so later setting changes need a restart.
                    AddTimer(Convert.ToInt32(appSettings != null ? (appSettings.CheckProcessIntervallInSeconds * 1000) : 15000), () =>
                    {
                        // ReSharper disable once AccessToModifiedClosure
                        if (stop)
                            threadModifyWorker.Abort();
                        try
                        {
                            try
                            {
                                // ModifyWorkerCount refreshes coreAllowedToRun, which is checked
                                // right after it.
                                ModifyWorkerCount();
                                // When not allowed to run, stop is set before OnStop so that other
                                // callbacks return early while the shutdown proceeds.
                                if (!coreAllowedToRun)
                                {
                                    Log.Info("Service isn't anymore allowed to run => call onStop()");
                                    ExceptionUtils.DoCatched(() => { stop = true; }, false);
                                    if (core != null)
                                        ExceptionUtils.DoCatched(() => { core.OnStop(); }, false);
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                Thread.ResetAbort();
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("Error on adding task to TaskExecutor");
                            Log.Error(e);
                        }
                    }, true);
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread modifyWorker");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Builds the thread that works through the deletion queue. Every QuickPrioIntervall it
        /// starts one TaskDeletionQueue per queued row, with no run at startup.
        /// </summary>
        private void GenerateThreadDeletionQueue()
        {
            try
            {
                threadDeletionQueue = new Thread(() =>
                {
                    Log.Info("Started thread deletion queue");

                    AddTimer(coreParameter.QuickPrioIntervall, () =>
                    {
                        if (stop)
                            // ReSharper disable once AccessToModifiedClosure
                            threadDeletionQueue.Abort();

                        try
                        {
                            DatabaseConnector.DoWith(unicorn =>
                            {
                                // Only active shops are read. A failure for one shop is logged and
                                // the loop continues with the next.
                                foreach (UShop shop in UShop.GetActiveShops(unicorn))
                                {
                                    try
                                    {
                                        ShopSettings shopSettings = unicorn.LoadSettings(shop);
                                        
                                        // At most 100 queue rows per shop and firing. The tasks
                                        // run directly on their own threads, not on the executor,
                                        // so three shops with full queues start 300 threads in one
                                        // firing.
                                        foreach (UDeletionQueue queue in unicorn.Select<UDeletionQueue>().Where(UDeletionQueue.Columns.JtlShop, shop.Id).Top(100).Execute())
                                        {
                                            try
                                            {
                                                new Thread(() =>
                                                {
                                                    TaskDeletionQueue task = new TaskDeletionQueue(shop, shopSettings, appSettings, queue);
                                                    // The task is told its worker thread before Start.
                                                    task.SetWorker(Thread.CurrentThread);
                                                    task.Start();
                                                }).Start();
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning(e);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                    }
                                }
                            }, new UnicornLogin());
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    });
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate thread deletion queue");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Rereads thread count, throttle mode and run permission from settings at most every five
        /// seconds, then splits the thread count evenly across syncExecutors and applies it after
        /// killing hanging threads.
        /// </summary>
        public static void ModifyWorkerCount()
        {
            try
            {
                // Settings are only read while there is at least one sync executor.
                if (syncExecutors != null && syncExecutors.Count > 0)
                {
                    if (lastModifyWorkerCountLoad < DateTime.Now.AddSeconds(-5))
                    {
                        try
                        {
                            DatabaseConnector.DoWithUnicorn(unicorn =>
                            {
                                ApplicationSettings settings = unicorn.LoadSettings();
                                if (settings != null)
                                {
                                    threadCount = Convert.ToInt32(settings.ThreadCount);
                                    throttleAction = settings.ThrottleAction;
                                    // Stays true as long as either flag allows running. Only when
                                    // both are false does the modify-worker timer stop the
                                    // service.
                                    coreAllowedToRun = settings.OtherServicesAllowedToRun || settings.CoreAllowedToRun;
                                }
                            });
                        }
                        catch
                        {
                            //ignore
                        }

                        // The timestamp is updated even when the read failed, so a failing
                        // database is tried again at most every five seconds.
                        lastModifyWorkerCountLoad = DateTime.Now;
                    }
                }

                // Convert.ToInt32 on a double rounds to the nearest integer, with ties going to
                // the even number: 12 threads over 1 executor give 12, 5 over 2 give 2, 7 over 2
                // give 4. A result below 1 is raised to 1.
                int count = Convert.ToInt32(Convert.ToDouble(threadCount)/Convert.ToDouble(syncExecutors.Count));
                if (count < 1)
                {
                    count = 1;
                }

                // Errors from one executor are logged per step, so the remaining executors are
                // still adjusted.
                foreach (TaskExecutor logExecutor in syncExecutors)
                {
                    try
                    {
                        logExecutor.KillHangingThreads();
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }

                    try
                    {
                        logExecutor.ModifyWorkerCount(count, throttleAction);
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Concatenates each shop id and its modulo in dictionary order. For example, shop 3 with
        /// modulo 25 and shop 7 with modulo 1 give "|3-25||7-1|".
        /// </summary>
        public static string GetHashFromShopModulo(Dictionary<UShop, int> shopModulos)
        {
            return shopModulos.Aggregate(string.Empty, (current, shopModulo) => current + "|" + shopModulo.Key.Id + "-" + shopModulo.Value + "|");
        }

        /// <summary>
        /// Gathers up to 500 scheduled article ids and 500 variant ids per active shop for one
        /// action. It calls onShop on a new thread for each id, waits up to a minute from the
        /// method's start, then calls onFinished. A shared key table keeps a second run with the
        /// same key from starting within five minutes.
        /// </summary>
        private void ForEachShop(string type, Dictionary<UShop, int> shopModulo, ActionValue action, Action<int, DatabaseConnector, UShop, ShopSettings> onShop, Action<object> onFinished)
        {
            // Count of per-id threads currently inside onShop, changed only through Interlocked.
            int onShopWorking = 0;

            DateTime started = DateTime.Now;

            // Returns before anything is registered, so onFinished is not called during a stop.
            if (stop)
            {
                Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
                return;
            }

            Log.Verbose("{0} Timer fired", type);

            // The same type, action and modulo map always yield the same key, which is how a
            // second firing of the same timer is recognised.
            long checkHashInt = (type + action + GetHashFromShopModulo(shopModulo)).CalculateMd5Hash().ExtractDigitsToInt();

            // The whole table is emptied when it was never cleared or was last cleared more than
            // ten minutes ago, which also drops entries left behind by runs that never finished.
            lock (alreadyRunningLocker)
            {
                try
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    if (alreadyRunningLastClear == null || alreadyRunningLastClear.Value < DateTime.Now.AddMinutes(-10))
                    {
                        alreadyRunningForEachShops.Clear();
                        alreadyRunningLastClear = DateTime.Now;
                    }
                }
                catch
                {
                    //ignore
                }

                // A run with the same key that started under five minutes ago makes this call
                // return. For example, a run starting at 10:00 blocks a firing at 10:02 but not
                // one at 10:06.
                if (alreadyRunningForEachShops.ContainsKey(checkHashInt) && alreadyRunningForEachShops[checkHashInt] > DateTime.Now.AddMinutes(-5))
                {
                    Log.ReleaseVerbose("ForEachShop for type: {0} and action {1} is already running!", type, action);
                    return;
                }

                // An older entry is removed and re-added with the current time. The catch
                // overwrites the entry if the add still finds the key.
                if (alreadyRunningForEachShops.ContainsKey(checkHashInt))
                {
                    ExceptionUtils.DoCatched(() => { alreadyRunningForEachShops.Remove(checkHashInt); }, false);
                }

                try
                {
                    alreadyRunningForEachShops.Add(checkHashInt, DateTime.Now);
                }
                catch
                {
                    ExceptionUtils.DoCatched(() => { alreadyRunningForEachShops[checkHashInt] = DateTime.Now; }, false);
                }
            }

            try
            {
                DatabaseConnector.DoWith(unicorn => 
                {
                    try
                    {
                        // All shops are read. A failed database-shutdown check is logged and the
                        // shop is treated as available; a shop whose database is shutting down
                        // gets no settings entry.
                        List<UShop> shops = unicorn.Select<UShop>().Execute();
                        Log.Info("{0} Shops found", shops.Count);

                        List<UShop> activeShops = new List<UShop>();
                        Dictionary<UShop, ShopSettings> shopSettings = new Dictionary<UShop, ShopSettings>();

                        foreach (UShop shop in shops)
                        {
                            if (stop)
                            {
                                Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
                                break;
                            }

                            ShopSettings sSettings = unicorn.LoadSettings(shop);

                            try
                            {
                                if (ProcessUtils.GetDatabaseShutdown(sSettings.JtlAccess.Instance))
                                {
                                    Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }

                            // Settings are stored for inactive shops as well, but only active
                            // shops go on to the id query.
                            shopSettings[shop] = sSettings;

                            if (!sSettings.ShopAktiv)
                            {
                                Log.Info("{0} is not active", shop);
                                continue;
                            }

                            activeShops.Add(shop);
                        }

                        List<ShopId> shopIds = new List<ShopId>();
                        try
                        {
                            foreach (UShop shop in activeShops)
                            {
                                // Missing modulos default to 21 here too, matching the
                                // task-creating callbacks.
                                int mod = shopModulo.Get(shop, 21);

                                // Both queries ask for ids with this action and the Scheduled
                                // status, with the modulo and a limit of 500 each. An error
                                // part-way through keeps the ids gathered so far.
                                List<long> artikelIds = unicorn.SelectModuloIds<UArtikel>(UArtikel.Columns.kArtikel, mod, typeof (Artikel).Name, shop, action, StatusValue.Scheduled, 500);
                                List<long> vakoIds = unicorn.SelectModuloIds<UVariant>(UVariant.Columns.kArtikel, mod, typeof(VakoArtikel).Name, shop, action, StatusValue.Scheduled, 500);

                                Log.ReleaseVerbose("Found {0} {1} tasks for {2}", artikelIds.Count, action, shop);
                                Log.ReleaseVerbose("Found {0} {1} vako tasks for {2}", vakoIds.Count, action, shop);

                                foreach (long artikelId in artikelIds)
                                {
                                    shopIds.Add(new ShopId {Shop = shop, Id = artikelId});
                                }

                                // A variant id is skipped if the same id is already queued for
                                // this shop. Article ids always win over variant ids.
                                foreach (long vakoId in vakoIds.Where(id => !shopIds.Exists(x => x.Id == id && x.Shop == shop)))
                                {
                                    shopIds.Add(new ShopId {Shop = shop, Id = vakoId});
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }

                        // Shuffling spreads the per-id threads across shops instead of handling
                        // one shop's ids after another's.
                        shopIds.Shuffle();

                        Log.ReleaseVerbose("Now adding {0} Tasks", shopIds.Count);
                        // Starting an hour in the past forces a database-shutdown check for the
                        // first id. After that it is checked again at most every two minutes.
                        DateTime lastCheck = DateTime.Now.AddMinutes(-60);
                        int count = 1;
                        foreach (ShopId shopId in shopIds)
                        {
                            // ReSharper disable once RedundantStringFormatCall
                            Log.Verbose("Adding Tasks for {0} {4} (Id: {1}), {2} / {3}", shopId.Shop, shopId.Id, count++, shopIds.Count, action);

                            if (stop)
                            {
                                Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
                                break;
                            }

                            try
                            {
                                try
                                {
                                    if (lastCheck < DateTime.Now.AddMinutes(-2))
                                    {
                                        // If the shop's database is shutting down, only this id is
                                        // skipped. lastCheck is not updated, so the next id checks
                                        // again.
                                        if (ProcessUtils.GetDatabaseShutdown(shopSettings.Get(shopId.Shop, new ShopSettings()).JtlAccess.Instance))
                                        {
                                            // ReSharper disable once AccessToModifiedClosure
                                            // ReSharper disable once RedundantStringFormatCall
                                            Log.Verbose("Skip shop {0}, database was shutting down", shopId.Shop.Name);
                                            continue;
                                        }

                                        lastCheck = DateTime.Now;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }

                                try
                                {
                                    new Thread(() =>
                                    {
                                        // The counter is changed from many threads, so it is
                                        // changed with Interlocked. The wait loop at the end of
                                        // the method also relies on its one-minute limit.
                                        Interlocked.Increment(ref onShopWorking);
                                        ExceptionUtils.DoCatched(() =>
                                        {
                                            // The id is cast to int before being passed on. A shop
                                            // without a settings entry gets a new, empty
                                            // ShopSettings.
                                            onShop.Invoke((int) shopId.Id, unicorn, shopId.Shop, shopSettings.Get(shopId.Shop, new ShopSettings()));
                                        }, false);
                                        Interlocked.Decrement(ref onShopWorking);
                                    }).Start();
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(e);
                            }
                        }
                    }
                    catch (DatabaseException e)
                    {
                        Log.Error(e);
                    }
                    catch (Exception e)
                    {
                        Log.Wtf(e);
                    }
                }, new UnicornLogin());
            }
            catch (KeyNotFoundException)
            {
                Log.Error("No registry data found");
            }
            catch (DatabaseException e)
            {
                Log.Error("Could not read shops");
                Log.Error(e);
            }
            catch (Exception e)
            {
                Log.Error("Error on adding task to TaskExecutor");
                Log.Error(e);
            }

            // Polls every 10 ms until no per-id thread is running, but stops waiting one minute
            // after the method started.
            while (onShopWorking > 0 && DateTime.Now < started.AddMinutes(1))
            {
                Thread.Sleep(10);
            }

            // onFinished always receives null. It runs after the wait, even if some per-id threads
            // are still working.
            onFinished.Invoke(null);

            // Setting the entry an hour back before removing it means that, if the removal fails,
            // the stale timestamp still lets the next run through.
            lock (alreadyRunningLocker)
            {
                try
                {
                    if (alreadyRunningForEachShops.ContainsKey(checkHashInt))
                        alreadyRunningForEachShops[checkHashInt] = DateTime.Now.AddHours(-1);

                    alreadyRunningForEachShops.Remove(checkHashInt);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
        }

        /// <summary>
        /// A simpler variant used by the background worker. It starts one thread per active shop
        /// with that shop's settings, does not wait for them, and has no overlap guard.
        /// </summary>
        private void ForEachShop(string type, Action<DatabaseConnector, UShop, ShopSettings> onShop)
        {
            if (stop)
            {
                Log.Verbose("Deletion service awaiting stop, aborted {0} Task", type);
                return;
            }

            Log.Verbose("{0} Timer elapsed", type);

            try
            {
                DatabaseConnector.DoWith(unicorn =>
                {
                    try
                    {
                        // Shops are filtered exactly as in the other overload: stop check,
                        // database-shutdown skip, settings lookup, active flag.
                        List<UShop> shops = unicorn.Select<UShop>().Execute();
                        Log.Info("{0} Shops found", shops.Count);

                        List<UShop> activeShops = new List<UShop>();
                        Dictionary<UShop, ShopSettings> shopSettings = new Dictionary<UShop, ShopSettings>();

                        foreach (UShop shop in shops)
                        {
                            if (stop)
                            {
                                Log.Verbose("Deletion service awaiting stop, aborted {0} Task", type);
                                break;
                            }

                            ShopSettings sSettings = unicorn.LoadSettings(shop);

                            try
                            {
                                if (ProcessUtils.GetDatabaseShutdown(sSettings.JtlAccess.Instance))
                                {
                                    Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }

                            shopSettings[shop] = sSettings;

                            if (!sSettings.ShopAktiv)
                            {
                                Log.Info("{0} is not active", shop);
                                continue;
                            }

                            activeShops.Add(shop);
                        }

                        foreach (UShop shop in activeShops)
                        {
                            Log.Verbose("Adding Tasks for {0}", shop);

                            if (stop)
                            {
                                Log.Verbose("Deletion service awaiting stop, aborted {0} Task", type);
                                break;
                            }

                            try
                            {
                                // Unlike the other overload, the database-shutdown state is
                                // checked again for every shop before its thread starts.
                                if (ProcessUtils.GetDatabaseShutdown(shopSettings.Get(shop, new ShopSettings()).JtlAccess.Instance))
                                {
                                    // ReSharper disable once AccessToModifiedClosure
                                    // ReSharper disable once RedundantStringFormatCall
                                    Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }

                            // The thread runs onShop inside DoCatched, so an exception in one
                            // shop's callback does not end the process.
                            new Thread(() =>
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    onShop.Invoke(unicorn, shop, shopSettings.Get(shop, new ShopSettings()));
                                }, false);

                            }).Start();
                        }
                    }
                    catch (DatabaseException e)
                    {
                        Log.Error(e);
                    }
                    catch (Exception e)
                    {
                        Log.Wtf(e);
                    }
                }, new UnicornLogin());
            }
            catch (KeyNotFoundException)
            {
                Log.Error("No registry data found");
            }
            catch (DatabaseException e)
            {
                Log.Error("Could not read shops");
                Log.Error(e);
            }
            catch (Exception e)
            {
                Log.Error("Error on adding task to TaskExecutor");
                Log.Error(e);
            }
        }

        /// <summary>
        /// Records the exit code on the service before ending the process with it.
        /// </summary>
        public static void ExitEnvironment(DeletionService deletionService, int exitCode = 0)
        {
            deletionService.ExitCode = exitCode;
            ExitEnvironment(exitCode);
        }

        /// <summary>
        /// Ends the process at once with the given code. Main's missing-file branch uses this.
        /// </summary>
        public static void ExitEnvironment(int exitCode = 0)
        {
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Ends the process through Environment.FailFast, which writes the message to the event log
        /// and skips finally blocks and finalizers.
        /// </summary>
        public static void ExitEnvironment(string exitMessage)
        {
            Environment.FailFast(exitMessage);
        }

        #endregion
    }
}
