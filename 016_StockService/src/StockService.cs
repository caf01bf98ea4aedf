/*
 * Runs a Windows service that queues article sync tasks for every configured shop on repeating
 * timers. OnStart loads application and shop settings and derives a partition count per shop from
 * its article count. It then creates two task executors and starts short-lived threads that each
 * register a timer: licence check, duplicate-process cleanup, worker-count adjustment, two article
 * sync loops and a periodic self-restart. The sync timers go through ForEachShop, which collects
 * scheduled ids per shop, runs a callback per id in parallel and hands the collected tasks to an
 * executor. The stop flag, licenceActive, the static executor lists and the static run guard are
 * shared by all these callbacks, and OnStop unwinds the same parts in order.
 */
namespace StockService
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Timers;
    using Draderel;
    using Draderel.Common;
    using Draderel.Common.Database;
    using Draderel.Common.Database.Licence;
    using Draderel.Common.Database.Unicorn;
    using Draderel.Common.Enums;
    using Draderel.Common.Interface;
    using Draderel.Common.Logging;
    using Draderel.Common.Settings;
    using Draderel.Common.Utils;
    using Draderel.Licence;
    using Draderel.Scheduler.Executor;
    using Draderel.Scheduler.Tasks;
    using Draderel.Utils;
    using Draderel.Wawi.JTL.NewTable;
    using Timer = System.Timers.Timer;
    using UnicornSettingsConnector = Draderel.Common.Database.Unicorn.SettingsConnector;

    /// <summary>
    /// Both OnStart and OnStop may run more than once per process, through the restart timer or the
    /// GUI watchdog, so OnStart first tears down whatever a previous start left behind before
    /// building new timers, threads and executors.
    /// </summary>
    public class StockService : ServiceBase
    {
        /// <summary>
        /// Holds every timer created by AddTimer. Code that changes or walks it locks on the list
        /// itself. OnStop stops and disposes the timers but leaves them in the list, and the next
        /// OnStart empties it.
        /// </summary>
        private volatile List<Timer> timers = new List<Timer>();
        /// <summary>
        /// Every executor that OnStop shuts down. OnStart clears it and adds the two new executors,
        /// so it never holds instances from an earlier start after OnStart has run.
        /// </summary>
        private static readonly List<TaskExecutor> executors = new List<TaskExecutor>();
        /// <summary>
        /// The executors among which ModifyWorkerCount divides threadCount. It holds the same two
        /// executors as the executors list. ModifyWorkerCount divides by its count, so an empty
        /// list makes that method fail and log a warning.
        /// </summary>
        private static readonly List<TaskExecutor> syncExecutors = new List<TaskExecutor>();
        /// <summary>
        /// Total worker budget shared by all sync executors. ModifyWorkerCount replaces it with the
        /// stored ThreadCount setting at most once every five seconds.
        /// </summary>
        private static int threadCount = 12;
        private static ThrottleType throttleAction = ThrottleType.Nothing;
        /// <summary>
        /// Refreshed by ModifyWorkerCount as OtherServicesAllowedToRun OR CoreAllowedToRun from the
        /// stored settings. When it becomes false, the modify-worker timer stops the service. The
        /// licence check writes both of those settings to false.
        /// </summary>
        private static bool coreAllowedToRun = true;
        /// <summary>
        /// Set by OnStop and by the restart timer, reset only by OnStart. Every timer callback and
        /// both ForEachShop loops check it so that work already in flight ends early.
        /// </summary>
        private volatile bool stop = false;
        /// <summary>
        /// Partition count per shop for the prio sync, filled in OnStart. It is passed to
        /// ForEachShop both as part of the run-guard key and for the id selection. A shop missing
        /// from the map falls back to 21 wherever Get is used.
        /// </summary>
        private readonly Dictionary<UShop, int> quickPrioShopModulo = new Dictionary<UShop, int>();
        private readonly Dictionary<UShop, int> quickShopModulo = new Dictionary<UShop, int>();
        /// <summary>
        /// Set only by the restart timer. When true, OnStop launches the restart batch after
        /// shutting down.
        /// </summary>
        private volatile bool awaitingRestart = false;
        /// <summary>
        /// Built in the constructor from parameters.json. It supplies the timer intervals and, per
        /// marketplace, the number of articles each sync task should cover.
        /// </summary>
        private volatile CoreParameter coreParameter;
        /// <summary>
        /// Stays false until a licence check reads an active licence. Both sync loops create tasks
        /// only while it is true, and any failed or negative check sets it back to false.
        /// </summary>
        private volatile bool licenceActive = false;
        /// <summary>
        /// Each of these threads only registers one timer and then ends. The timer callbacks
        /// themselves run on thread-pool threads, not on these threads.
        /// </summary>
        private volatile Thread threadLicenceCheck = null;
        private volatile Thread threadModifyWorker = null;
        private volatile Thread threadModQuickPrio = null;
        private volatile Thread threadModQuick = null;
        private volatile Thread threadCloseDuplicateApplications = null;
        private volatile Thread threadRestartApplication = null;
        private TaskExecutor executorQuickPrio;
        private TaskExecutor executorQuick;
        /// <summary>
        /// Loaded in OnStart and passed to every TaskSyncArtikel. It stays null if loading failed,
        /// in which case the modify-worker interval falls back to 15 seconds and the duplicate
        /// check runs.
        /// </summary>
        private volatile ApplicationSettings appSettings = null;
        /// <summary>
        /// Set to this in the constructor so the modify-worker callback can call OnStop on the
        /// running instance.
        /// </summary>
        private volatile StockService core;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first ModifyWorkerCount call always reloads the
        /// settings.
        /// </summary>
        private static DateTime lastModifyWorkerCountLoad = default(DateTime);

        /// <summary>
        /// Entry point. It prepares the error-reporting identity and the process-wide
        /// unhandled-exception handler, then blocks in ServiceBase.Run until the service ends.
        /// </summary>
        public static void Main()
        {
            // This local is captured by the exception handler below, which reloads it in two of
            // its branches. A failed load is swallowed and leaves it null.
            ApplicationSettings appSettings = null;
            try
            {
                DatabaseConnector.DoWith(unicorn =>
                {
                    appSettings = UnicornSettingsConnector.LoadSettings(unicorn);
                }, new UnicornLogin());
            }
            catch (Exception)
            { }
            try
            {
                // Fills the error-reporting identity from the licence database only when a licence
                // e-mail is stored. Any failure leaves the identity unset and startup continues.
                DatabaseConnector.DoWith(licence =>
                {
                    if (Draderel.Utils.TextUtils.HasContent(Lic.GetEMail(licence)))
                    {
                        Draderel.Common.Raygun.EMail = Lic.GetEMail(licence);
                        Draderel.Common.Raygun.Identifier = Lic.GetLicence(licence);
                        Draderel.Common.Raygun.FullName = $"{Lic.GetFirma(licence)} ({Lic.GetInhaber(licence)}), KdNr: {Lic.GetKdNr(licence)}";
                    }
                }, new LicenceLogin());
            }
            catch (Exception)
            { }

            // The branches are tested in order: SocketException, thread abort or interrupt,
            // FileNotFoundException, InvalidOperationException, then everything else. Only the
            // last branch logs the exception as unhandled and sends it to error reporting.
            // Returning from this handler does not keep the process alive after an unhandled
            // exception.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // The exact runtime type is compared, so a subclass of SocketException is not
                // handled here and reaches the generic branch at the end.
                if (args.ExceptionObject.GetType() == typeof(SocketException))
                {
                    // Up to four pings to a public host, 500 ms each, decide which warning to
                    // write. If any of the first three pings succeeds, "Server was unreachable" is
                    // logged. If all four fail, "No connection" is logged. If only the fourth
                    // succeeds, nothing is logged. Every path returns without reporting the
                    // exception.
                    var status = IPStatus.Unknown;
                    try
                    {
                        var pingSender = new Ping();
                        var reply = pingSender.Send("google.de", 500);
                        if (reply != null)
                        {
                            status = reply.Status;
                        }
                    }
                    catch (Exception) { }
                    if (status == IPStatus.Success)
                    {
                        var server = "unknown";
                        try
                        {
                            var socketException = args.ExceptionObject as SocketException;
                            if (socketException != null)
                            {
                                server = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]",
                                    string.Empty);
                            }
                        }
                        catch (Exception) { }
                        Log.Warning("StockService", "Server was unreachable: " + server);
                        return;
                    }
                    try
                    {
                        var pingSender = new Ping();
                        var reply = pingSender.Send("google.de", 500);
                        if (reply != null)
                        {
                            status = reply.Status;
                        }
                    }
                    catch (Exception) { }
                    if (status != IPStatus.Success)
                    {
                        try
                        {
                            var pingSender = new Ping();
                            var reply = pingSender.Send("google.de", 500);
                            if (reply != null)
                            {
                                status = reply.Status;
                            }
                        }
                        catch (Exception)
                        { }
                        if (status != IPStatus.Success)
                        {
                            try
                            {
                                var pingSender = new Ping();
                                var reply = pingSender.Send("google.de", 500);
                                if (reply != null)
                                {
                                    status = reply.Status;
                                }
                            }
                            catch (Exception)
                            { }
                            if (status != IPStatus.Success)
                            {
                                Log.Warning("StockService", "No connection to the Internet is currently available.");
                                return;
                            }
                        }
                        else
                        {
                            var server = "unknown";
                            try
                            {
                                var socketException = args.ExceptionObject as SocketException;
                                if (socketException != null)
                                {
                                    server = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]",
                                        string.Empty);
                                }
                            }
                            catch (Exception) { }
                            Log.Warning("StockService", "Server was unreachable: " + server);
                            return;
                        }
                    }
                    else
                    {
                        var server = "unknown";
                        try
                        {
                            var socketException = args.ExceptionObject as SocketException;
                            if (socketException != null)
                            {
                                server = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]",
                                    string.Empty);
                            }
                        }
                        catch (Exception) { }
                        Log.Warning("StockService", "Server was unreachable: " + server);
                        return;
                    }
                    return;
                }
                // Aborted or interrupted worker threads end up here. The handler calls ResetAbort
                // and returns without logging.
                if (args.ExceptionObject is ThreadAbortException ||
                    args.ExceptionObject is ThreadInterruptedException)
                {
                    Thread.ResetAbort();
                    return;
                }
                // A missing program file reloads the settings, mails update instructions to the
                // configured warning addresses and then exits the process with code 0. The exit
                // happens whether or not the mail was sent.
                if (args.ExceptionObject is FileNotFoundException)
                {
                    Log.Warning("Some files are missing, please update unicorn 2 manually: update-help.example/manuellupdaten");
                    try
                    {
                        DatabaseConnector.DoWith(unicorn =>
                        {
                            appSettings = UnicornSettingsConnector.LoadSettings(unicorn);
                        }, new UnicornLogin());
                    }
                    catch (Exception)
                    { }
                    if (appSettings != null)
                    {
                        try
                        {
                            var body = string.Empty;
                            var builder = new StringBuilder();
                            builder.AppendLine($"Sehr geehrter Anwender, sehr geehrte Anwenderin,");
                            builder.AppendLine($"");
                            builder.AppendLine($"unicorn 2 hat festgestellt, dass Programmdateien fehlen oder blockiert wurden, bzw. in Quarantäne verschoben wurden.");
                            builder.AppendLine($"Um einen reibungslosen Abgleich mit den angebundenen Marktplätzen sicherstellen zu können, führen Sie bitte folgende");
                            builder.AppendLine($"Anleitung auf dem PC / Server aus, wo unicorn 2 installiert ist / ausgeführt wird:");
                            builder.AppendLine($"");
                            builder.AppendLine($"1. Halten Sie beide unicorn 2 Dienste an und schließen Sie die etwaige offene unicorn 2 Konfigurationsoberfläche");
                            builder.AppendLine($"2. Fügen Sie das komplette unicorn 2 Programmverzeichnis als Ausnahme in Ihren AntiViren - Programmen hinzu");
                            builder.AppendLine($"   ({UnicornEnvironment.LocalPath})");
                            builder.AppendLine($"3. Updaten Sie unicorn 2 nach folgender Anleitung: http://update-help.example/manuellupdaten");
                            builder.AppendLine($"");
                            builder.AppendLine($"Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden.");
                            builder.AppendLine($"");
                            builder.AppendLine($"Mit freundlichen Grüßen");
                            builder.AppendLine($"und den besten Wünschen,");
                            builder.AppendLine($"");
                            builder.AppendLine($"telmevik software");
                            body = builder.ToString();

                            var recipients = new List<string>();
                            if (appSettings.MailWarningMail.Contains(";"))
                            {
                                foreach (var mail in appSettings.MailWarningMail.Split(';'))
                                {
                                    if (mail.Contains("@"))
                                    {
                                        recipients.Add(mail.Replace(";", string.Empty).Trim());
                                    }
                                }
                            }
                            else
                            {
                                recipients.Add(appSettings.MailWarningMail);
                            }

                            var mailer = new Mailer
                            {
                                @from = "noreply@mailhost.example",
                                to = recipients,
                                subject = "unicorn 2 - bitte manuell updaten!",
                                textHtml = string.Empty,
                                textPlain = body,
                                server = "mailout.mailhost.example",
                                port = 587,
                                login = "<SMTP_LOGIN>",
                                pass = "<SMTP_PASSWORD>",
                            };

                            mailer.Send();
                        }
                        catch
                        { }
                    }
                    ExitEnvironment(0);
                    return;
                }
                // Every InvalidOperationException returns silently. Only one whose message
                // contains "enumeration" in any case, such as a collection modified during
                // enumeration, also sets SortImages to false in the stored settings.
                if (args.ExceptionObject is InvalidOperationException)
                {
                    InvalidOperationException ioe = null;
                    // The cast sits in DoCatched so that a failure leaves ioe null, and the
                    // settings change below is then skipped.
                    ExceptionUtils.DoCatched(() =>
                    {
                        ioe = args.ExceptionObject as InvalidOperationException;
                    }, logLevel: Log.LogLevel.Transaction);
                    try
                    {
                        if (ioe != null &&
                            ioe.Message.ToLower().Contains("enumeration"))
                        {
                            DatabaseConnector.DoWith(unicorn =>
                            {
                                appSettings = UnicornSettingsConnector.LoadSettings(unicorn);
                                if (appSettings != null)
                                {
                                    appSettings.SortImages = false;
                                    UnicornSettingsConnector.SaveSettings(unicorn, "Stock Service", appSettings, true);
                                }
                            }, new UnicornLogin());
                        }
                    }
                    catch (Exception)
                    { }
                    return;
                }

                // Any other exception is logged twice, as a message and as the exception, and is
                // sent to error reporting. For a non-Exception object the cast yields null.
                Log.Wtf("StockService", "Unhandled Exception");
                Log.Wtf(args.ExceptionObject as Exception);
                Draderel.Common.Raygun.Send(args.ExceptionObject as Exception);
            };
            Log.Method();

            try
            {
                Log.Info("Running stock service");
                // Run blocks while the service is running. A DatabaseException is logged as an
                // error and any other exception as a critical failure, and both are rethrown.
                Run(new StockService());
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
        /// Sets the service name and builds coreParameter from parameters.json in the assembly's
        /// own folder. When the file is missing or cannot be read or parsed, a warning is logged
        /// and CoreParameter receives null.
        /// </summary>
        public StockService()
        {
            Log.Method();
            Log.Info("Creating stock service");
            ServiceName = "draderelstock";

            CoreParameterFile coreParameterFile = null;
            try
            {
                // The folder comes from the executing assembly's location, not the working
                // directory. This matters because a service usually starts with a different
                // working directory.
                var file = Assembly.GetExecutingAssembly().Location;
                if (!string.IsNullOrEmpty(file))
                {
                    var folder = Path.GetDirectoryName(file);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        var parameterFile = Path.Combine(folder, "parameters.json");
                        if (File.Exists(parameterFile))
                        {
                            coreParameterFile = JsonConvert.DeserializeObject<CoreParameterFile>(new StreamReader(parameterFile).ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Could not load parameter file: {ex.Message}");
                Log.Warning(ex);
            }
            coreParameter = new CoreParameter(coreParameterFile);
            core = this;

            Log.Info("Created stock service");
        }

        /// <summary>
        /// OnStart order: check for a running GUI, start the GUI watchdog, clear leftovers of a
        /// previous start, load settings and partition counts, create the two executors, start the
        /// licence thread, wait two seconds, start the remaining threads and finally ensure the two
        /// companion services.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Log.Method(args.Select(s => (object)s).ToArray());
            Log.Info("Starting stock service");
            stop = false;
            // A running GUI ends the whole process at once with exit code 5, before any timer or
            // executor exists.
            if (GUIUtils.IsGuiRunning())
            {
                Log.Warning("Cant start service while GUI is running, close GUI first.");
                Environment.Exit(5);
            }
            try
            {
                // Watchdog: a background thread waits 60 seconds and calls OnStop if the GUI has
                // started in the meantime. Being a background thread, it does not keep the process
                // alive.
                new Thread((ThreadStart)delegate
                {
                    var currentThread = Thread.CurrentThread;
                    currentThread.IsBackground = true;

                    Thread.Sleep(1000 * 60);
                    if (GUIUtils.IsGuiRunning())
                    {
                        Log.Info("GUI is running, stop stock service now");
                        OnStop();
                    }
                }).Start();
            }
            catch (Exception ex) { }
            // OnStop disposes the timers but does not empty the list, so this block stops, closes,
            // disposes and then clears them. This keeps a second start from leaving old timers
            // firing alongside the new ones.
            if (this.timers != null)
            {
                try
                {
                    lock (this.timers)
                    {
                        foreach (var timer in timers)
                        {
                            ExceptionUtils.DoCatched(
                                () => { timer.Stop(); },
                                logLevel: Log.LogLevel.Transaction
                            );
                            ExceptionUtils.DoCatched(
                                () => { timer.Close(); },
                                logLevel: Log.LogLevel.Transaction
                            );
                            ExceptionUtils.DoCatched(
                                () => { timer.Dispose(); },
                                logLevel: Log.LogLevel.Transaction
                            );
                        }
                        ExceptionUtils.DoCatched(
                           () => { timers.Clear(); },
                           logLevel: Log.LogLevel.Transaction
                       );
                    }
                }
                catch
                { }
            }
            // Each leftover thread is joined for up to 15 seconds and then aborted. With six
            // threads, this can add up to 90 seconds before new work is set up. The field is then
            // set to null so the matching Generate method can create a fresh thread.
            if (this.threadCloseDuplicateApplications != null)
            {
                try
                {
                    this.threadCloseDuplicateApplications.Join(1000 * 15);
                    this.threadCloseDuplicateApplications.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    ;
                }
                ExceptionUtils.DoCatched(
                   () => { this.threadCloseDuplicateApplications = null; },
                   logLevel: Log.LogLevel.Transaction
               );
            }
            if (this.threadLicenceCheck != null)
            {
                try
                {
                    this.threadLicenceCheck.Join(1000 * 15);
                    this.threadLicenceCheck.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    ;
                }
                ExceptionUtils.DoCatched(
                   () => { this.threadLicenceCheck = null; },
                   logLevel: Log.LogLevel.Transaction
               );
            }
            if (this.threadModifyWorker != null)
            {
                try
                {
                    this.threadModifyWorker.Join(1000 * 15);
                    this.threadModifyWorker.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    ;
                }
                ExceptionUtils.DoCatched(
                   () => { this.threadModifyWorker = null; },
                   logLevel: Log.LogLevel.Transaction
               );
            }
            if (this.threadModQuickPrio != null)
            {
                try
                {
                    this.threadModQuickPrio.Join(1000 * 15);
                    this.threadModQuickPrio.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    ;
                }
                ExceptionUtils.DoCatched(
                   () => { this.threadModQuickPrio = null; },
                   logLevel: Log.LogLevel.Transaction
               );
            }
            if (this.threadModQuick != null)
            {
                try
                {
                    this.threadModQuick.Join(1000 * 15);
                    this.threadModQuick.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    ;
                }
                ExceptionUtils.DoCatched(
                   () => { this.threadModQuick = null; },
                   logLevel: Log.LogLevel.Transaction
               );
            }
            if (this.threadRestartApplication != null)
            {
                try
                {
                    this.threadRestartApplication.Join(1000 * 15);
                    this.threadRestartApplication.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    ;
                }
                ExceptionUtils.DoCatched(
                   () => { this.threadRestartApplication = null; },
                   logLevel: Log.LogLevel.Transaction
               );
            }
            // Only the references are dropped here. New executors are created further down, and
            // both static lists are emptied so that ModifyWorkerCount and OnStop see only the new
            // ones.
            if (this.executorQuickPrio != null)
            {
                this.executorQuickPrio = null;
            }
            if (this.executorQuick != null)
            {
                this.executorQuick = null;
            }
            executors.Clear();
            syncExecutors.Clear();

            try
            {
                DatabaseConnector.DoWithUnicorn((unicorn) =>
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        // A failed settings load is logged at transaction level and leaves
                        // appSettings null. The proxy line below then throws into its own catch,
                        // and each ApiRequest setting fails in its own DoCatched.
                        appSettings = UnicornSettingsConnector.LoadSettings(unicorn);
                    }, logLevel: Log.LogLevel.Transaction);

                    try
                    {
                        ProxyUtils.DefaultProxy = appSettings.Proxy;
                        if (ProxyUtils.Host != null)
                        {
                            Log.Info("Using proxy {0}:{1}", ProxyUtils.Host, ProxyUtils.Port);
                        }
                    }
                    catch (Exception)
                    {
                        ;
                    }
                    ExceptionUtils.DoCatched(() =>
                    {
                        // Each ApiRequest setting is applied in its own DoCatched, so one bad
                        // value does not keep the others from being set.
                        ApiRequest.Timeout = Convert.ToInt32(appSettings.Timeout);
                    }, logLevel: Log.LogLevel.Transaction);
                    ExceptionUtils.DoCatched(() =>
                    {
                        ApiRequest.ParallelConnectionLimit = Convert.ToInt32(appSettings.ParallelConnection);
                    }, logLevel: Log.LogLevel.Transaction);
                    ExceptionUtils.DoCatched(() =>
                    {
                        ApiRequest.UseNagleAlgorithm = appSettings.UseNagleAlgorithm;
                    }, logLevel: Log.LogLevel.Transaction);
                    ExceptionUtils.DoCatched(() =>
                    {
                        ApiRequest.Expect100Continue = appSettings.Expect100Continue;
                    }, logLevel: Log.LogLevel.Transaction);

                    // For each shop, the number of articles decides how many partitions the quick
                    // syncs use. For example, 10,000 articles at 500 per task give 20 partitions.
                    // A result that rounds to 0 is stored as 1, so a partition count is never 0.
                    foreach (var shop in UShop.GetShops(unicorn))
                    {
                        try
                        {
                            ShopSettings shopSettings = UnicornSettingsConnector.LoadSettings(unicorn, shop, false);
                            DatabaseConnector.DoWith((wawi) =>
                            {
                                var artikelCount = 1000L;
                                // When shop-instead-of-trigger is enabled for the shop, the
                                // article count comes from TArtikelShop for that shop. Otherwise
                                // it counts TArtikel rows whose nIstVater is 0. The starting value
                                // of 1000 is always overwritten by one of these two paths.
                                if (appSettings.UseShopInsteadOfTrigger &&
                                    shopSettings != null &&
                                    shopSettings.ShopInsteadOfTrigger > 0)
                                {
                                    artikelCount = TArtikelShop.GetArtikelCount(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger));
                                }
                                else
                                {
                                    artikelCount = wawi
                                       .AggregateFunction<TArtikel>()
                                       .Count()
                                       .Where(TArtikel.Columns.nIstVater, 0)
                                       .Count(TArtikel.Columns.kArtikel)
                                       .ExecuteInt64();
                                }
                                var quickPrioShopModulo = (int)Math.Round(artikelCount / coreParameter[shop.Marketplace].QuickPrioArtikelPerTask);
                                var quickShopModulo = (int)Math.Round(artikelCount / coreParameter[shop.Marketplace].QuickArtikelPerTask);
                                // The this. prefix is required because the locals above shadow the
                                // fields with the same names.
                                this.quickPrioShopModulo[shop] = (quickPrioShopModulo > 0) ? quickPrioShopModulo : 1;
                                this.quickShopModulo[shop] = (quickShopModulo > 0) ? quickShopModulo : 1;
                            }, shopSettings.JtlAccess);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }
                    }

                    // Writes the just-loaded settings back under the "Stock service" source.
                    UnicornSettingsConnector.SaveSettings(unicorn, "Stock service", appSettings);
                });
            }
            catch (KeyNotFoundException)
            {
                Log.Error("No registry data found");
            }
            catch (DatabaseException ex)
            {
                Log.Error("Could not read upspeed setting / could not set modulos");
                Log.Error(ex);
            }
            // Integer division of CoreServiceProxy.ThreadCount sets the starting sizes; for
            // example, 12 gives 6 and 4. The first ModifyWorkerCount call then resizes both
            // executors to threadCount divided by two.
            this.executorQuickPrio = new TaskExecutor("ExecutorQuickPrio", CoreServiceProxy.ThreadCount / 2);
            executors.Add(this.executorQuickPrio);
            syncExecutors.Add(this.executorQuickPrio);
            this.executorQuickPrio.StartUp();
            this.executorQuick = new TaskExecutor("ExecutorQuick", CoreServiceProxy.ThreadCount / 3);
            executors.Add(this.executorQuick);
            syncExecutors.Add(this.executorQuick);
            this.executorQuick.StartUp();
            // The licence thread starts first. Its timer runs once at once, and the two-second
            // sleep gives that first check time to set licenceActive before the other threads
            // start.
            GenerateThreadLicenceCheck();
            if (threadLicenceCheck != null)
            {
                Log.Info("Starting thread licence check");
                threadLicenceCheck.Start();
            }
            Thread.Sleep(2000);

            // Without loaded settings the duplicate-process cleanup runs by default, and it is
            // skipped only when the settings explicitly turn it off.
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
            GenerateThreadModQuick();
            if (threadModQuick != null)
            {
                Log.Info("Starting thread mod quick");
                threadModQuick.Start();
            }
            GenerateThreadModQuickPrio();
            if (threadModQuickPrio != null)
            {
                Log.Info("Starting thread mod quick prio");
                threadModQuickPrio.Start();
            }
            GenerateThreadRestartApplication();
            if (threadRestartApplication != null)
            {
                Log.Info("Starting thread restart application");
                threadRestartApplication.Start();
            }

            // The two companion services are installed and started if needed. Each step has its
            // own empty catch, so a failed install still lets the start attempts run.
            try
            {
                if (!WawiServiceProxy.IsInstalled())
                {
                    WawiServiceProxy.Install();
                }
            }
            catch
            { }
            try
            {
                if (!WawiServiceProxy.IsRunning())
                {
                    WawiServiceProxy.Start();
                }
            }
            catch
            { }
            try
            {
                if (!RessourcesServiceProxy.IsInstalled())
                {
                    RessourcesServiceProxy.Install();
                }
            }
            catch
            { }
            try
            {
                if (!RessourcesServiceProxy.IsRunning())
                {
                    RessourcesServiceProxy.Start();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// OnStop is called by the service control manager and also from the licence, restart,
        /// modify-worker and GUI-watchdog paths. It can therefore run on a timer thread while
        /// another call is still in progress.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info("Stopping stock service");
            Log.Method();
            ExceptionUtils.DoCatched(
                () =>
                {
                    // Setting stop first makes any timer callback or ForEachShop loop that is
                    // still running leave at its next check.
                    stop = true;
                },
                logLevel: Log.LogLevel.Transaction
            );
            try
            {
                Log.Info("Stopping timers");
                // The timers are stopped and disposed but stay in the list. OnStart removes them
                // on the next start.
                if (this.timers != null)
                {
                    lock (this.timers)
                    {
                        foreach (var timer in timers)
                        {
                            ExceptionUtils.DoCatched(
                                () => { timer.Stop(); },
                                logLevel: Log.LogLevel.Transaction
                            );
                            ExceptionUtils.DoCatched(
                                () => { timer.Close(); },
                                logLevel: Log.LogLevel.Transaction
                            );
                            ExceptionUtils.DoCatched(
                                () => { timer.Dispose(); },
                                logLevel: Log.LogLevel.Transaction
                            );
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
                // Each registering thread gets up to 15 seconds to finish before Abort. A
                // ThreadAbortException caught here is reset so that OnStop itself continues.
                if (threadLicenceCheck != null)
                {
                    threadLicenceCheck.Join(1000 * 15);
                }
                if (threadLicenceCheck != null)
                {
                    threadLicenceCheck.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            { }
            try
            {
                if (threadCloseDuplicateApplications != null)
                {
                    threadCloseDuplicateApplications.Join(1000 * 15);
                }
                if (threadCloseDuplicateApplications != null)
                {
                    threadCloseDuplicateApplications.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            { }
            try
            {
                if (threadModifyWorker != null)
                {
                    threadModifyWorker.Join(1000 * 15);
                }
                if (threadModifyWorker != null)
                {
                    threadModifyWorker.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            { }
            try
            {
                if (threadModQuickPrio != null)
                {
                    threadModQuickPrio.Join(1000 * 15);
                }
                if (threadModQuickPrio != null)
                {
                    threadModQuickPrio.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            { }
            try
            {
                if (threadModQuick != null)
                {
                    threadModQuick.Join(1000 * 15);
                }
                if (threadModQuick != null)
                {
                    threadModQuick.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            { }
            try
            {
                if (threadRestartApplication != null)
                {
                    threadRestartApplication.Join(1000 * 15);
                }
                if (threadRestartApplication != null)
                {
                    threadRestartApplication.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            { }
            // The executors are shut down on a thread of their own, as the core service does: their workers
            // would keep the process alive after OnStop.
            List<TaskExecutor> stopping = executors.ToList();
            // The executor list is copied first, so a later OnStart that clears the static list
            // does not change which executors this thread shuts down.
            new Thread(() => stopping.ForEach(executor => ExceptionUtils.DoCatched(executor.Shutdown, false))).Start();
            Log.Info("Stopped stock service");


            // For a restart requested by the restart timer, the batch file is created if it is
            // missing and then launched as a separate process. Any failure here is swallowed.
            if (awaitingRestart)
            {
                try
                {
                    Log.Info($"Restart stock service ({UnicornInstance.InstanceName})...");
                    if (!File.Exists(ServiceUtils.RestartStockServicePath))
                    {
                        ExceptionUtils.DoCatched(
                            ServiceUtils.CreateRestartStockServiceBatch,
                            logLevel: Log.LogLevel.Transaction
                        );
                    }
                    var processInfo = new Process();
                    processInfo.StartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = false,
                        FileName = ServiceUtils.RestartStockServicePath,
                        LoadUserProfile = false,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Verb = "runas"
                    };
                    processInfo.Start();
                }
                catch (Exception)
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Runs the service lifecycle directly, without the service control manager, passing an
        /// empty argument array.
        /// </summary>
        public void TestStart()
        {
            OnStart(new string[0]);
        }

        public void TestStop()
        {
            OnStop();
        }

        /// <summary>
        /// Registers a repeating timer with the interval in milliseconds. An interval of 0 or less
        /// registers nothing, and the action then never runs, not even with executeNow. Elapsed
        /// runs on pool threads, so calls of one action can overlap when it takes longer than the
        /// interval.
        /// </summary>
        void AddTimer(int intervall, Action action, bool executeNow = false)
        {
            if (intervall > 0)
            {
                var timer = new Timer(intervall)
                {
                    AutoReset = true
                };
                timer.Elapsed += (sender, args) =>
                {
                    action.Invoke();
                };
                if (this.timers == null)
                {
                    this.timers = new List<Timer>();
                }
                lock (this.timers)
                {
                    this.timers.Add(timer);
                    timer.Start();
                }
                if (executeNow)
                {
                    // executeNow runs the action once at once on its own thread, in parallel with
                    // the timer schedule; it does not reset the timer.
                    new Thread((ThreadStart)delegate
                    {
                        action.Invoke();
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Every ServicesRestartIntervall milliseconds this sets stop and awaitingRestart and calls
        /// OnStop, which then launches the restart batch. Once stop is already set, the callback
        /// does nothing.
        /// </summary>
        private void GenerateThreadRestartApplication()
        {
            try
            {
                this.threadRestartApplication = new Thread((ThreadStart)delegate
                {
                    Log.Info("Started thread restart application");
                    AddTimer(coreParameter.ServicesRestartIntervall, () =>
                    {
                        if (stop) return;
                        try
                        {
                            Log.Info("Automatically restart service in max. 60 seconds");
                            stop = true;
                            awaitingRestart = true;
                            OnStop();
                        }
                        catch { }
                    },
                    executeNow: false);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread restart application");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// The prio quick sync. Each timer tick runs ForEachShop with the prio partition map. Each
        /// onShop call adds a task to restTasks, and onFinished moves all collected tasks into
        /// executorQuickPrio. restTasks is created once per thread and reused by every tick.
        /// </summary>
        private void GenerateThreadModQuickPrio()
        {
            try
            {
                this.threadModQuickPrio = new Thread((ThreadStart)delegate
                {
                    Log.Info("Started thread mod quick prio");
                    var restTasks = new List<Task>();
                    AddTimer(coreParameter.QuickPrioIntervall, () =>
                    {
                        // Abort targets the registering thread, which has already ended, so this
                        // callback goes on. ForEachShop then returns at its own stop check without
                        // calling onFinished.
                        if (stop)
                        {
                            threadModQuickPrio.Abort();
                        }
                        ForEachShop("Artikel", quickPrioShopModulo, ActionValue.ModQuickPrio, (id, unicorn, shop, shopSettings) =>
                        {
                            // A task is created only while the licence is active, the shop is
                            // active, article sync is enabled and the current time is inside the
                            // shop's QuickTimeSpans.
                            if (licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                            {
                                if (!TimeUtils.IsInRange(shopSettings.QuickTimeSpans))
                                {
                                    Log.Verbose("Mod quick prio sync was suppressed for shop {0}, because of runtime settings", shop.Name);
                                    return;
                                }

                                // The split uses the shop's prio partition count (21 when missing)
                                // together with the id that ForEachShop passed for this call.
                                var task = new TaskSyncArtikel(
                                    SyncType.QuickRestPrio,
                                    shop,
                                    shopSettings,
                                    appSettings,
                                    new ModuloSplit(quickPrioShopModulo.Get(shop, 21), id)
                                );
                                // onShop runs on a separate thread per id, so adding to the shared
                                // list must be locked.
                                lock (restTasks)
                                {
                                    restTasks.Add(task);
                                }
                            }
                        }, onFinished => {
                            lock (restTasks)
                            {
                                // More than two tasks are shuffled, so the executor receives shops
                                // in random order instead of grouped by shop.
                                if (restTasks.Count > 2)
                                {
                                    restTasks.Shuffle();
                                }
                                if (restTasks.Count > 0)
                                {
                                    // All collected tasks are queued through one unicorn
                                    // connection and the list is cleared afterwards. Tasks added
                                    // by onShop threads that finish after this point wait for the
                                    // next tick.
                                    DatabaseConnector.DoWith(unicorn =>
                                    {
                                        foreach (var task in restTasks)
                                        {
                                            executorQuickPrio.AddTask(unicorn, task);
                                        }
                                        restTasks.Clear();
                                    }, new UnicornLogin());
                                }
                            }
                        });
                    });
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread mod quick prio");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// The same scheme as the prio sync, but driven by QuickIntervall and quickShopModulo. It
        /// builds QuickRest tasks and queues them on executorQuick.
        /// </summary>
        private void GenerateThreadModQuick()
        {
            try
            {
                this.threadModQuick = new Thread((ThreadStart)delegate
                {
                    Log.Info("Started thread mod quick");
                    var restTasks = new List<Task>();
                    AddTimer(coreParameter.QuickIntervall, () =>
                    {
                        if (stop)
                        {
                            threadModQuick.Abort();
                        }
                        ForEachShop("Artikel", quickShopModulo, ActionValue.ModQuick, (id, unicorn, shop, shopSettings) =>
                        {
                            if (licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                            {
                                if (!TimeUtils.IsInRange(shopSettings.QuickTimeSpans))
                                {
                                    Log.Verbose("Mod quick sync was suppressed for shop {0}, because of runtime settings", shop.Name);
                                    return;
                                }

                                var task = new TaskSyncArtikel(
                                    SyncType.QuickRest,
                                    shop,
                                    shopSettings,
                                    appSettings,
                                    new ModuloSplit(quickShopModulo.Get(shop, 21), id)
                                );
                                lock (restTasks)
                                {
                                    restTasks.Add(task);
                                }
                            }
                        }, onFinished => {
                            lock (restTasks)
                            {
                                if (restTasks.Count > 2)
                                {
                                    restTasks.Shuffle();
                                }
                                if (restTasks.Count > 0)
                                {
                                    DatabaseConnector.DoWith(unicorn =>
                                    {
                                        foreach (var task in restTasks)
                                        {
                                            executorQuick.AddTask(unicorn, task);
                                        }
                                        restTasks.Clear();
                                    }, new UnicornLogin());
                                }
                            }
                        });
                    });
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread mod quick");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Every LizenzIntervall milliseconds, and once at once, this reads the first licence row.
        /// A licence whose decrypted Active value is "Y" sets licenceActive. Any other value clears
        /// it but lets the service keep running. A missing row or any failure clears it, stores
        /// both run flags as false and stops the service.
        /// </summary>
        private void GenerateThreadLicenceCheck()
        {
            try
            {
                this.threadLicenceCheck = new Thread((ThreadStart)delegate
                {
                    Log.Info("Started thread licence check");
                    AddTimer(coreParameter.LizenzIntervall, () =>
                    {
                        if (stop)
                        {
                            threadLicenceCheck.Abort();
                        }
                        try
                        {
                            // The unicorn connection is opened around the licence connection. A
                            // failure to open either one reaches the outer catches at the end of
                            // the callback.
                            DatabaseConnector.DoWith(unicorn =>
                            {
                                DatabaseConnector.DoWith(licence =>
                                {
                                    try
                                    {
                                        try
                                        {
                                            var uLicence = licence.Select<ULicence>().ExecuteFirst();
                                            // No licence row is handled like manipulation: both
                                            // run-permission flags are stored as false and the
                                            // service stops.
                                            if (uLicence == null)
                                            {
                                                licenceActive = false;
                                                Log.Error("Licence was manipulated, initiate shutdown.");
                                                try
                                                {
                                                    DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                                    {
                                                        var appSettings = UnicornSettingsConnector.LoadSettings(unicornIntern);
                                                        if (appSettings != null)
                                                        {
                                                            // ModifyWorkerCount reads these flags, so once both
                                                            // are false coreAllowedToRun also stays false and
                                                            // the modify-worker timer would stop the service as
                                                            // well.
                                                            appSettings.CoreAllowedToRun = false;
                                                            appSettings.OtherServicesAllowedToRun = false;
                                                            appSettings.LastRessourcesCheck = DateTime.Now;
                                                            ExceptionUtils.DoCatched(
                                                                () =>
                                                                {
                                                                    UnicornSettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                                },
                                                                logLevel: Log.LogLevel.Transaction
                                                            );
                                                        }
                                                    });
                                                }
                                                catch { }
                                                OnStop();
                                            }
                                            else
                                            {
                                                // Only an exact "Y" after decryption counts as
                                                // active. Any other value only logs a warning, and
                                                // the sync loops then create no tasks until a later
                                                // check succeeds.
                                                if (!Crypter.Decrypt(uLicence.Active).Equals("Y"))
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
                                        }
                                        catch (Exception ex)
                                        {
                                            licenceActive = false;
                                            Log.Error(ex);
                                            Log.Error("Licence was manipulated, initiate shutdown.");
                                            try
                                            {
                                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                                {
                                                    var appSettings = UnicornSettingsConnector.LoadSettings(unicornIntern);
                                                    if (appSettings != null)
                                                    {
                                                        appSettings.CoreAllowedToRun = false;
                                                        appSettings.OtherServicesAllowedToRun = false;
                                                        appSettings.LastRessourcesCheck = DateTime.Now;
                                                        ExceptionUtils.DoCatched(
                                                            () =>
                                                            {
                                                                UnicornSettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                            },
                                                            logLevel: Log.LogLevel.Transaction
                                                        );
                                                    }
                                                });
                                            }
                                            catch { }
                                            OnStop();
                                        }
                                    }
                                    catch (DatabaseException ex)
                                    {
                                        licenceActive = false;
                                        Log.Error("Could not validate licence, initiate shutdown.");
                                        Log.Error(ex);
                                        try
                                        {
                                            DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                            {
                                                var appSettings = UnicornSettingsConnector.LoadSettings(unicornIntern);
                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;
                                                    ExceptionUtils.DoCatched(
                                                        () =>
                                                        {
                                                            UnicornSettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                        },
                                                        logLevel: Log.LogLevel.Transaction
                                                    );
                                                }
                                            });
                                        }
                                        catch { }
                                        OnStop();
                                    }
                                    catch (Exception ex)
                                    {
                                        licenceActive = false;
                                        Log.Error("Could not validate licence, initiate shutdown.");
                                        Log.Wtf(ex);
                                        try
                                        {
                                            DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                            {
                                                var appSettings = UnicornSettingsConnector.LoadSettings(unicornIntern);
                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;
                                                    ExceptionUtils.DoCatched(
                                                        () =>
                                                        {
                                                            UnicornSettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                        },
                                                        logLevel: Log.LogLevel.Transaction
                                                    );
                                                }
                                            });
                                        }
                                        catch { }
                                        OnStop();
                                    }
                                }, new LicenceLogin());
                            }, new UnicornLogin());
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort of this pool thread is reset so the thread can return to
                            // the pool.
                            Thread.ResetAbort();
                        }
                        catch (DatabaseException ex)
                        {
                            licenceActive = false;
                            Log.Error("Could not connect to unicorn/licence database, initiate shutdown.");
                            Log.Error(ex);
                            try
                            {
                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                {
                                    var appSettings = UnicornSettingsConnector.LoadSettings(unicornIntern);
                                    if (appSettings != null)
                                    {
                                        appSettings.CoreAllowedToRun = false;
                                        appSettings.OtherServicesAllowedToRun = false;
                                        appSettings.LastRessourcesCheck = DateTime.Now;
                                        ExceptionUtils.DoCatched(
                                            () =>
                                            {
                                                UnicornSettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                            },
                                            logLevel: Log.LogLevel.Transaction
                                        );
                                    }
                                });
                            }
                            catch { }
                            OnStop();
                        }
                        catch (Exception ex)
                        {
                            licenceActive = false;
                            Log.Wtf("Could not connect to unicorn/licence database, initiate shutdown.");
                            Log.Wtf(ex);
                            try
                            {
                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                {
                                    var appSettings = UnicornSettingsConnector.LoadSettings(unicornIntern);
                                    if (appSettings != null)
                                    {
                                        appSettings.CoreAllowedToRun = false;
                                        appSettings.OtherServicesAllowedToRun = false;
                                        appSettings.LastRessourcesCheck = DateTime.Now;
                                        ExceptionUtils.DoCatched(
                                            () =>
                                            {
                                                UnicornSettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                            },
                                            logLevel: Log.LogLevel.Transaction
                                        );
                                    }
                                });
                            }
                            catch { }
                            OnStop();
                        }
                    }, executeNow: true);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread licence check");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Every five minutes, and once at once, this waits a random 1 to 119 seconds. It then
        /// calls ProcessUtils.KillProcesses with the name "StockService" and a list holding the
        /// current process id.
        /// </summary>
        private void GenerateThreadCloseDuplicateApplications()
        {
            try
            {
                this.threadCloseDuplicateApplications = new Thread((ThreadStart)delegate
                {
                    AddTimer(CoreParameter.Minutes(5), () =>
                    {
                        if (stop)
                        {
                            threadCloseDuplicateApplications.Abort();
                        }
                        try
                        {
                            // Random.Next excludes its upper bound, so the delay is between 1 and
                            // 119 whole seconds.
                            Thread.Sleep(new Random().Next(1, 120) * 1000);
                            try
                            {
                                var currentProcess = Process.GetCurrentProcess();
                                if (currentProcess.Id > 0)
                                {
                                    ProcessUtils.KillProcesses("StockService", new List<int>() { currentProcess.Id });
                                }
                            }
                            catch
                            { }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }
                    }, executeNow: true);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate close duplicate applications thread");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Runs ModifyWorkerCount on a timer. The interval is CheckProcessIntervallInSeconds times
        /// 1000, or 15 seconds while appSettings is null. appSettings is read when the thread runs,
        /// after OnStart has loaded it.
        /// </summary>
        private void GenerateThreadModifyWorker()
        {
            try
            {
                this.threadModifyWorker = new Thread((ThreadStart)delegate
                {
                    Log.Info("Started thread modifyWorker");
                    AddTimer(Convert.ToInt32(appSettings != null ? appSettings.CheckProcessIntervallInSeconds * 1000 : 15000), () =>
                    {
                        if (stop)
                        {
                            threadModifyWorker.Abort();
                        }
                        try
                        {
                            try
                            {
                                StockService.ModifyWorkerCount();
                                // The flag has just been refreshed by ModifyWorkerCount. When
                                // running is no longer allowed, stop is set and OnStop is called
                                // on the instance stored in core.
                                if (!coreAllowedToRun)
                                {
                                    Log.Info("Service isn't anymore allowed to run => call onStop()");
                                    ExceptionUtils.DoCatched(
                                        () =>
                                        {
                                            stop = true;
                                        },
                                        logLevel: Log.LogLevel.Transaction
                                    );
                                    if (core != null)
                                    {
                                        ExceptionUtils.DoCatched(
                                            () =>
                                            {
                                                core.OnStop();
                                            },
                                            logLevel: Log.LogLevel.Transaction
                                        );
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
                    }, executeNow: true);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread modifyWorker");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Spreads the thread budget over the sync executors. The settings are reloaded at most
        /// every five seconds and only while executors exist. Each executor then has its hanging
        /// threads killed and its worker count set.
        /// </summary>
        public static void ModifyWorkerCount()
        {
            try
            {

                if (syncExecutors != null &&
                    syncExecutors.Count > 0)
                {
                    // The timestamp is updated even when loading failed, so a failed load is
                    // retried only after another five seconds.
                    if (lastModifyWorkerCountLoad < DateTime.Now.AddSeconds(-5))
                    {
                        try
                        {
                            DatabaseConnector.DoWithUnicorn(unicorn =>
                            {
                                var appSettings = UnicornSettingsConnector.LoadSettings(unicorn);
                                if (appSettings != null)
                                {
                                    threadCount = Convert.ToInt32(appSettings.ThreadCount);
                                    throttleAction = appSettings.ThrottleAction;
                                    coreAllowedToRun = (appSettings.OtherServicesAllowedToRun || appSettings.CoreAllowedToRun);
                                }
                            });
                        }
                        catch
                        { }
                        lastModifyWorkerCountLoad = DateTime.Now;
                    }
                }

                // Convert.ToInt32 rounds half to even. For example, 12 over 2 gives 6, 5 over 2
                // gives 2, 7 over 2 gives 4, and 1 over 2 gives 0, which is raised to 1. With no
                // executors the division gives infinity, the conversion throws, and the outer
                // catch logs a warning.
                var threadsForEachTask = Convert.ToInt32(Convert.ToDouble(threadCount) / Convert.ToDouble(syncExecutors.Count));
                if (threadsForEachTask < 1)
                {
                    threadsForEachTask = 1;
                }

                foreach (var syncExecutor in syncExecutors)
                {
                    // Killing hanging threads and resizing each have their own catch, so a failure
                    // in one still lets the other run, and lets the remaining executors run too.
                    try
                    {
                        syncExecutor.KillHangingThreads();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                    try
                    {
                        syncExecutor.ModifyWorkerCount(threadsForEachTask, throttleAction);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Joins every entry as "|id-value|". For example, shop 3 with 20 partitions and shop 7
        /// with 1 give "|3-20||7-1|". The result follows the dictionary's enumeration order.
        /// </summary>
        public static string GetHashFromShopModulo(Dictionary<UShop, int> shopModulos)
        {
            return shopModulos.Aggregate(string.Empty, (current, shopModulo) => current + "|" + shopModulo.Key.Id + "-" + shopModulo.Value + "|");
        }

        /// <summary>
        /// Guards against overlapping ForEachShop runs of the same kind. The key is derived from
        /// type, action and partition map, and the value is the start time of the run. The guard is
        /// static, so it is shared by every instance and every timer in the process.
        /// </summary>
        public static object alreadyRunningLocker = new object();
        public static Dictionary<long, DateTime> alreadyRunningForEachShops = new Dictionary<long, DateTime>();
        public static DateTime? alreadyRunningLastClear = null;

        /// <summary>
        /// Timer-driven run: skips when stopping or when a same-key run started less than five
        /// minutes ago. It loads the usable shops, collects scheduled item and variant ids per
        /// shop, and calls onShop for each id on its own thread. It then waits up to one minute,
        /// calls onFinished and releases the guard.
        /// </summary>
        private void ForEachShop(string type, Dictionary<UShop, int> shopModulo, ActionValue action, Action<int, DatabaseConnector, UShop, ShopSettings> onShop, Action<object> onFinished)
        {
            var onShopWorking = 0;
            var start = DateTime.Now;
            if (stop)
            {
                Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
                return;
            }
            Log.Verbose("{0} Timer fired", type);

            // The run key is the MD5 text of type, action and the partition-map string, turned
            // into a number by TextUtils.ExtractDigitsToInt. A changed partition count therefore
            // gives a different key.
            var checkHashInt = TextUtils.ExtractDigitsToInt(HashUtils.CalculateMd5Hash(type + action + GetHashFromShopModulo(shopModulo)));
            lock (alreadyRunningLocker)
            {
                try
                {
                    // At most every ten minutes the whole map is emptied, which also drops entries
                    // left by runs that never released their key.
                    if (!alreadyRunningLastClear.HasValue ||
                        alreadyRunningLastClear < DateTime.Now.AddMinutes(-10))
                    {
                        alreadyRunningForEachShops.Clear();
                        alreadyRunningLastClear = DateTime.Now;
                    }
                }
                catch
                { }
                // A run of the same key that started less than five minutes ago makes this call
                // return without calling onFinished. For example, a run started three minutes ago
                // blocks, while one started six minutes ago is replaced.
                if (alreadyRunningForEachShops.ContainsKey(checkHashInt))
                {
                    var runStarted = alreadyRunningForEachShops[checkHashInt];
                    if (runStarted > DateTime.Now.AddMinutes(-5))
                    {
                        Log.ReleaseVerbose("ForEachShop for type: {0} and action {1} is already running!", type, action);
                        return;
                    }
                    ExceptionUtils.DoCatched(
                        () =>
                        {
                            alreadyRunningForEachShops.Remove(checkHashInt);
                        },
                        logLevel: Log.LogLevel.Transaction
                    );
                }
                try
                {
                    // Add throws on a key that still exists; the fallback then overwrites the
                    // start time instead.
                    alreadyRunningForEachShops.Add(checkHashInt, DateTime.Now);
                }
                catch
                {
                    ExceptionUtils.DoCatched(
                        () =>
                        {
                            alreadyRunningForEachShops[checkHashInt] = DateTime.Now;
                        },
                        logLevel: Log.LogLevel.Transaction
                    );
                }
            }
            try
            {
                DatabaseConnector.DoWith(unicorn =>
                {
                    try
                    {
                        var shops = unicorn
                            .Select<UShop>()
                            .Execute();
                        Log.Info("{0} Shops found", shops.Count);
                        var activeShops = new List<UShop>();
                        var shopSettings = new Dictionary<UShop, ShopSettings>();
                        // A shop is skipped when its database instance is shutting down. If that
                        // check throws, the shop is kept. Settings are recorded for every shop
                        // that reaches that point, but only active shops get ids. A set stop flag
                        // ends the loop early.
                        foreach (var shop in shops)
                        {
                            if (stop)
                            {
                                Log.Verbose("Core service awaiting stop, aborted {0} Task", type);
                                break;
                            }
                            var shopSetting = UnicornSettingsConnector.LoadSettings(unicorn, shop, false);
                            try
                            {
                                if (ProcessUtils.GetDatabaseShutdown(shopSetting.JtlAccess.Instance))
                                {
                                    Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }
                            shopSettings[shop] = shopSetting;
                            if (!shopSetting.ShopAktiv)
                            {
                                Log.Info("{0} is not active", shop);
                                continue;
                            }
                            activeShops.Add(shop);
                        }
                        var shopIds = new List<ShopId>();
                        try
                        {
                            foreach (var shop in activeShops)
                            {
                                // Item ids and variant ids are fetched with the shop's partition
                                // count, the action and the Scheduled status, each with 500 as the
                                // last argument. One try surrounds all shops, so an error keeps
                                // the ids already collected but skips the remaining shops.
                                var modulo = shopModulo.Get(shop, 21);
                                var itemIds = unicorn.SelectModuloIds<UArtikel>(UArtikel.Columns.nModulo, modulo, typeof(Artikel).Name, shop, action, StatusValue.Scheduled, 500);
                                var variantIds = unicorn.SelectModuloIds<UVariant>(UVariant.Columns.nModulo, modulo, typeof(VakoArtikel).Name, shop, action, StatusValue.Scheduled, 500);
                                Log.ReleaseVerbose("Found {0} {1} tasks for {2}", itemIds.Count, action, shop);
                                Log.ReleaseVerbose("Found {0} {1} vako tasks for {2}", variantIds.Count, action, shop);
                                foreach (var itemId in itemIds)
                                {
                                    shopIds.Add(new ShopId()
                                    {
                                        Shop = shop,
                                        Id = itemId
                                    });
                                }
                                // A variant id is skipped if the same id is already in the list
                                // for this shop. Each id of a shop therefore yields one onShop
                                // call per run.
                                foreach (var variantId in variantIds.Where(id => !shopIds.Exists(x => x.Id == id && x.Shop == shop)))
                                {
                                    shopIds.Add(new ShopId()
                                    {
                                        Shop = shop,
                                        Id = variantId
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                        // The ids of all shops are mixed into random order before the threads are
                        // started.
                        shopIds.Shuffle();
                        Log.ReleaseVerbose("Now adding {0} Tasks", shopIds.Count);
                        // Starting an hour back forces the shutdown check for the first id. After
                        // a passed check it repeats only every two minutes. A skipped id leaves
                        // lastCheck unchanged, so the next id checks again.
                        var lastCheck = DateTime.Now.AddMinutes(-60);
                        var count = 1;
                        foreach (var shopId in shopIds)
                        {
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
                                        if (ProcessUtils.GetDatabaseShutdown(shopSettings.Get(shopId.Shop, new ShopSettings()).JtlAccess.Instance))
                                        {
                                            Log.Verbose("Skip shop {0}, database was shutting down", shopId.Shop.Name);
                                            continue;
                                        }
                                        lastCheck = DateTime.Now;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }
                                try
                                {
                                    // One thread is started per id, and each thread opens its own
                                    // unicorn connection. onShopWorking counts the threads still
                                    // inside onShop and feeds the wait loop below.
                                    new Thread((ThreadStart)delegate
                                    {
                                        Interlocked.Increment(ref onShopWorking);
                                        ExceptionUtils.DoCatched(
                                            () =>
                                            {
                                                // The id is converted to int for onShop, and the
                                                // settings fall back to a new ShopSettings when a
                                                // shop is missing. Any exception from onShop is
                                                // logged by DoCatched, and the counter is still
                                                // decremented.
                                                DatabaseConnector.DoWithUnicorn(shopUnicorn => onShop(Convert.ToInt32(shopId.Id), shopUnicorn, shopId.Shop, shopSettings.Get(shopId.Shop, new ShopSettings())));
                                            },
                                            logLevel: Log.LogLevel.Transaction
                                        );
                                        Interlocked.Decrement(ref onShopWorking);
                                    }).Start();
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                            }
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

            // Waits until no onShop thread is working, or until one minute after this call began.
            // Shop loading counts toward that minute. onFinished then gets whatever tasks exist at
            // that point.
            while (onShopWorking > 0 &&
                DateTime.Now < start.AddMinutes(1))
            {
                Thread.Sleep(10);
            }

            onFinished(null);

            // The key is removed so the next tick of the same kind can run at once instead of
            // waiting five minutes.
            lock (alreadyRunningLocker)
            {
                try
                {
                    if (alreadyRunningForEachShops.ContainsKey(checkHashInt))
                    {
                        alreadyRunningForEachShops[checkHashInt] = DateTime.Now.AddHours(-1);
                    }
                    alreadyRunningForEachShops.Remove(checkHashInt);
                }
                catch(Exception ex)
                {
                    Log.Warning(ex);
                }
            }
        }

        /// <summary>
        /// Simpler form without partitions or run guard. It loads usable shops the same way and
        /// starts one thread per active shop that calls onShop with its own unicorn connection. It
        /// returns without waiting for those threads.
        /// </summary>
        private void ForEachShop(string type, Action<DatabaseConnector, UShop, ShopSettings> onShop)
        {
            if (stop)
            {
                Log.Verbose("Stock service awaiting stop, aborted {0} Task", type);
                return;
            }
            Log.Verbose("{0} Timer elapsed", type);

            try
            {
                DatabaseConnector.DoWith(unicorn =>
                {
                    try
                    {
                        var shops = unicorn
                            .Select<UShop>()
                            .Execute();
                        Log.Info("{0} Shops found", shops.Count);
                        var activeShops = new List<UShop>();
                        var shopSettings = new Dictionary<UShop, ShopSettings>();
                        foreach (var shop in shops)
                        {
                            if (stop)
                            {
                                Log.Verbose("Stock service awaiting stop, aborted {0} Task", type);
                                break;
                            }
                            var shopSetting = UnicornSettingsConnector.LoadSettings(unicorn, shop, false);
                            try
                            {
                                if (ProcessUtils.GetDatabaseShutdown(shopSetting.JtlAccess.Instance))
                                {
                                    Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }
                            shopSettings[shop] = shopSetting;
                            if (!shopSetting.ShopAktiv)
                            {
                                Log.Info("{0} is not active", shop);
                                continue;
                            }
                            activeShops.Add(shop);
                        }
                        foreach (var shop in activeShops)
                        {
                            Log.Verbose("Adding Tasks for {0}", shop);
                            if (stop)
                            {
                                Log.Verbose("Stock service awaiting stop, aborted {0} Task", type);
                                break;
                            }
                            try
                            {
                                // The shutdown state is checked a second time just before each
                                // shop's thread starts, because time may have passed since the
                                // first loop.
                                if (ProcessUtils.GetDatabaseShutdown(shopSettings.Get(shop, new ShopSettings()).JtlAccess.Instance))
                                {
                                    Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }
                            new Thread((ThreadStart)delegate
                            {
                                ExceptionUtils.DoCatched(
                                    () =>
                                    {
                                        DatabaseConnector.DoWithUnicorn(shopUnicorn => onShop(shopUnicorn, shop, shopSettings.Get(shop, new ShopSettings())));
                                    },
                                    logLevel: Log.LogLevel.Transaction
                                );
                            }).Start();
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
        /// Stores the exit code on the service and then ends the process through Environment.Exit.
        /// </summary>
        public static void ExitEnvironment(StockService stockService, int exitCode = 0)
        {
            stockService.ExitCode = exitCode;
            ExitEnvironment(exitCode);
        }

        public static void ExitEnvironment(int exitCode = 0)
        {
            // Environment.Exit ends the process from any thread and reports the given code to the
            // operating system.
            Environment.Exit(exitCode);
        }

        public static void ExitEnvironment(string exitMessage)
        {
            // FailFast ends the process at once with the message, without running pending finally
            // blocks or finalizers.
            Environment.FailFast(exitMessage);
        }
    }
}
