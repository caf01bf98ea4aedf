/*
 * Runs as a Windows service that uses timers to queue article change, deletion and
 * untracked-article detection tasks for the shops stored in the unicorn database, with a licence
 * check that gates this work and can shut the service down. Main loads settings and
 * error-reporting identity, registers a process-wide unhandled-exception handler and then hands
 * control to ServiceBase.Run. OnStart creates five single-purpose TaskExecutors and starts one
 * short-lived thread per job; each thread registers a repeating timer through AddTimer. Timer
 * callbacks share the volatile stop and licenceActive flags and reach shops through ForEachShop,
 * which starts a thread per active shop. A job that runs only late in the day collects EAN and
 * portal-id pairs from the unicorn and wawi databases and uploads them in batches. OnStop sets
 * stop, halts timers and threads, shuts the executors down and, after a scheduled restart request,
 * launches a restart batch file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL.Views;
using Timer = System.Timers.Timer;

namespace WawiService
{
    public class WawiService : ServiceBase
    {
        /// <summary>
        /// Static, so it outlives any single WawiService instance: OnStart clears it and refills it
        /// with the five executors it creates, and OnStop shuts down whatever it holds at that
        /// moment.
        /// </summary>
        private readonly static List<TaskExecutor> executors = new List<TaskExecutor>();

        /// <summary>
        /// Read by every timer callback and by ForEachShop on pool and worker threads, hence
        /// volatile; once true, callbacks return or abort early and no new shop tasks are queued.
        /// OnStart resets it to false.
        /// </summary>
        private volatile bool stop = false;
        /// <summary>
        /// Set only by the restart timer just before it calls OnStop; OnStop then launches the
        /// restart batch file instead of simply ending.
        /// </summary>
        private volatile bool awaitingRestart = false;
        /// <summary>
        /// Built once in the constructor from parameters.json and read for all timer intervals and
        /// for the SlaveCore switch that decides whether untracked detection runs.
        /// </summary>
        private volatile CoreParameter coreParameter;
        /// <summary>
        /// Starts false and becomes true only after a licence check finds an active licence; every
        /// detection callback tests it, so until the first check succeeds no detection tasks are
        /// queued.
        /// </summary>
        private volatile bool licenceActive = false;
        /// <summary>
        /// Each of these thread fields holds a thread that only registers a timer and then ends;
        /// OnStart and OnStop join and abort them, and the timer callbacks abort their own thread
        /// once stop is set.
        /// </summary>
        private volatile Thread threadLicenceCheck;
        private volatile Thread threadGetDeletions;
        private volatile Thread threadGetQuick;
        private volatile Thread threadGetUntracked;
        private volatile Thread threadGetChanges;
        private volatile Thread threadCloseDuplicateApplications;
        private volatile Thread threadRestartApplication;
        private volatile Thread threadCollectPortalId;
        /// <summary>
        /// Loaded in OnStart through DoWithUnicorn and read later by the untracked-article
        /// callback; it is a separate load from appSettings below, so the two objects can differ.
        /// </summary>
        private volatile ApplicationSettings applicationSettings;

        /// <summary>
        /// Every timer created by AddTimer; access is guarded by locking the list itself, both when
        /// adding and when stopping timers in OnStart and OnStop.
        /// </summary>
        private volatile List<Timer> timers = new List<Timer>();

        /// <summary>
        /// One executor per detection kind, so a slow kind cannot hold up the others; OnStart
        /// recreates all five and registers them in the static executors list.
        /// </summary>
        private TaskExecutor executorDetectDeletedArtikel;
        private TaskExecutor executorDetectChangeCache;
        private TaskExecutor executorDetectKategorieChangeCache;
        private TaskExecutor executorDetectQuickChangeCache;
        private TaskExecutor executorDetectUntrackedArtikel;
        /// <summary>
        /// Static because Main sets it before any service instance exists; OnStart reloads it, and
        /// GenerateThreadGetDeletions reads it to decide whether a deletion timer is created at
        /// all.
        /// </summary>
        private static bool useShopInsteadOfTrigger = false;
        /// <summary>
        /// Loaded at the start of OnStart and used only to decide whether the duplicate-process
        /// check runs; if loading fails it stays null and the check runs anyway.
        /// </summary>
        private volatile ApplicationSettings appSettings;

        /// <summary>
        /// Entry point: reads settings and licence data for error reporting, installs the
        /// unhandled-exception handler and then blocks in ServiceBase.Run until the service ends.
        /// The first two steps swallow all errors, so a database that cannot be reached does not
        /// stop the service from being handed to the service control manager.
        /// </summary>
        public static void Main()
        {
            // Captured by the unhandled-exception handler below, which reloads it and writes into
            // it later; it is not the instance field of the same name.
            ApplicationSettings appSettings = null;

            try
            {
                // Sets the static trigger/shop switch early so code running before OnStart reloads
                // it already sees the stored value.
                DatabaseConnector.DoWith(unicorn =>
                {
                    appSettings = SettingsConnector.LoadSettings(unicorn);

                    useShopInsteadOfTrigger = appSettings.UseShopInsteadOfTrigger;
                }, new UnicornLogin());
            }
            catch { }

            try
            {
                // Fills the Raygun reporting identity from the licence database, but only when a
                // licence e-mail is present; otherwise those fields keep their defaults.
                DatabaseConnector.DoWith(licence =>
                {
                    if (TextUtils.HasContent(Lic.GetEMail(licence)))
                    {
                        Raygun.EMail = Lic.GetEMail(licence);
                        Raygun.Identifier = Lic.GetLicence(licence);
                        // Yields text such as "Firma (Inhaber), KdNr: 123" from the company name,
                        // owner and customer number stored with the licence.
                        Raygun.FullName = string.Format("{0} ({1}), KdNr: {2}", Lic.GetFirma(licence), Lic.GetInhaber(licence), Lic.GetKdNr(licence));
                    }
                }, new LicenceLogin());
            }
            catch { }


            // Handles exceptions that no other code caught, on any thread, and picks a reaction by
            // exception type: network diagnosis for sockets, notice mail and exit for missing
            // files, a settings change for a failed enumeration, and a report to Raygun for
            // everything else.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // Compares the exact runtime type, so an exception type derived from
                // SocketException falls through to the later branches.
                if (args.ExceptionObject.GetType() == typeof(System.Net.Sockets.SocketException))
                {
                    // Starts as Unknown, so any failure of the ping below counts as no Internet
                    // connection.
                    System.Net.NetworkInformation.IPStatus status = System.Net.NetworkInformation.IPStatus.Unknown;

                    try
                    { 
                        // Pings an external host with a 500 ms timeout to tell a general outage
                        // apart from a single unreachable server; the branches below repeat this
                        // probe up to three times in total before giving up.
                        System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                        string host = "google.de";
                        int timeout = 500;
                        System.Net.NetworkInformation.PingReply reply = ping.Send(host, timeout);
                        if (reply != null)
                        {
                            status = reply.Status;
                        }
                    }
                    catch { }

                    // The Internet is reachable, so the socket failure is put down to the remote
                    // server and its address is pulled out of the exception message.
                    if (status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        string serverName = "unknown";

                        try
                        {
                            System.Net.Sockets.SocketException ex = args.ExceptionObject as System.Net.Sockets.SocketException;

                            if (ex != null)
                            {
                                // Deletes every character except digits, '.', ':', '-', '?' and
                                // '+'; a message that ends with a host address and port therefore
                                // reduces to those digits, dots and the colon, while letters and
                                // spaces vanish.
                                serverName = Regex.Replace(ex.Message, "[^-?\\d+\\.\\:]", string.Empty);
                            }
                        }
                        catch { }

                        Log.Warning("WawiService", "Server was unreachable: " + serverName);
                    }
                    else
                    {
                        // First ping failed: a second attempt, with the same host and timeout.
                        try
                        {
                            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                            string host = "google.de";
                            int timeout = 500;
                            System.Net.NetworkInformation.PingReply reply = ping.Send(host, timeout);
                            if (reply != null)
                            {
                                status = reply.Status;
                            }
                        }
                        catch { }

                        // Still failing: a third attempt; only if this also fails is the lack of
                        // an Internet connection logged.
                        if (status != System.Net.NetworkInformation.IPStatus.Success)
                        {
                            try
                            {
                                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                                string host = "google.de";
                                int timeout = 500;
                                System.Net.NetworkInformation.PingReply reply = ping.Send(host, timeout);
                                if (reply != null)
                                {
                                    status = reply.Status;
                                }
                            }
                            catch { }

                            // If the third attempt succeeded the else branch treats the socket
                            // error as an unreachable server; otherwise the outage is logged.
                            if (status != System.Net.NetworkInformation.IPStatus.Success)
                            {
                                try
                                {
                                    System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                                    string host = "google.de";
                                    int timeout = 500;
                                    System.Net.NetworkInformation.PingReply reply = ping.Send(host, timeout);
                                    if (reply != null)
                                    {
                                        status = reply.Status;
                                    }
                                }
                                catch { }

                                if (status != System.Net.NetworkInformation.IPStatus.Success)
                                {
                                    Log.Warning("WawiService", "No connection to the Internet is currently available.");
                                }
                            }
                            else
                            {
                                string serverName = "unknown";

                                try
                                {
                                    System.Net.Sockets.SocketException ex = args.ExceptionObject as System.Net.Sockets.SocketException;

                                    if (ex != null)
                                    {
                                        serverName = Regex.Replace(ex.Message, "[^-?\\d+\\.\\:]", string.Empty);
                                    }
                                }
                                catch { }

                                Log.Warning("WawiService", "Server was unreachable: " + serverName);
                            }
                        }
                        else
                        {
                            // The second ping succeeded, so the same server-name extraction and
                            // warning are used as in the first branch.
                            string serverName = "unknown";

                            try
                            {
                                System.Net.Sockets.SocketException ex = args.ExceptionObject as System.Net.Sockets.SocketException;

                                if (ex != null)
                                {
                                    serverName = Regex.Replace(ex.Message, "[^-?\\d+\\.\\:]", string.Empty);
                                }
                            }
                            catch { }

                            Log.Warning("WawiService", "Server was unreachable: " + serverName);
                        }
                    }
                }
                else if (args.ExceptionObject is ThreadAbortException || args.ExceptionObject is ThreadInterruptedException)
                {
                    // Thread abort and interrupt exceptions get no log entry; ResetAbort is tried
                    // and the handler ends here.
                    Thread.ResetAbort();
                }
                else if (args.ExceptionObject is FileNotFoundException)
                {
                    // A missing program file leads to a warning, a notice mail to the configured
                    // warning addresses when settings can be loaded, and then process exit.
                    Log.Warning("Some files are missing, please update unicorn 2 manually: update.example/manuellupdaten");

                    try
                    {
                        // Settings are reloaded here because the copy from Main may be null if the
                        // database was unavailable at startup.
                        DatabaseConnector.DoWith(unicorn =>
                        {
                            appSettings = SettingsConnector.LoadSettings(unicorn);
                        }, new UnicornLogin());
                    }
                    catch { }

                    // Without settings there are no recipient addresses, so no mail is sent; the
                    // process still exits below.
                    if (appSettings != null)
                    {
                        try
                        {
                            // Builds a plain-text German notice for the operator asking them to
                            // stop the services, exclude the program folder from antivirus
                            // scanning, update manually and reboot; the install path comes from
                            // UnicornEnvironment.LocalPath.
                            string body = string.Empty;
                            StringBuilder bodyBuilder = new StringBuilder();
                            bodyBuilder.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                            bodyBuilder.AppendLine(string.Format(""));
                            bodyBuilder.AppendLine(string.Format("unicorn 2 hat festgestellt, dass Programmdateien fehlen oder blockiert wurden, bzw. in Quarantäne verschoben wurden."));
                            bodyBuilder.AppendLine(string.Format("Um einen reibungslosen Abgleich mit den angebundenen Marktplätzen sicherstellen zu können, führen Sie bitte folgende"));
                            bodyBuilder.AppendLine(string.Format("Anleitung auf dem PC / Server aus, wo unicorn 2 installiert ist / ausgeführt wird:"));
                            bodyBuilder.AppendLine(string.Format(""));
                            bodyBuilder.AppendLine(string.Format("1. Halten Sie beide unicorn 2 Dienste an und schließen Sie die etwaige offene unicorn 2 Konfigurationsoberfläche"));
                            bodyBuilder.AppendLine(string.Format("2. Fügen Sie das komplette unicorn 2 Programmverzeichnis als Ausnahme in Ihren AntiViren - Programmen hinzu"));
                            bodyBuilder.AppendLine(string.Format("   ({0})", UnicornEnvironment.LocalPath));
                            bodyBuilder.AppendLine(string.Format("3. Updaten Sie unicorn 2 nach folgender Anleitung: http://update.example/manuellupdaten"));
                            bodyBuilder.AppendLine(string.Format(""));
                            bodyBuilder.AppendLine(string.Format("Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden."));
                            bodyBuilder.AppendLine(string.Format(""));
                            bodyBuilder.AppendLine(string.Format("Mit freundlichen Grüßen"));
                            bodyBuilder.AppendLine(string.Format("und den besten Wünschen,"));
                            bodyBuilder.AppendLine(string.Format(""));
                            bodyBuilder.AppendLine(string.Format("telmevik software"));
                            body = bodyBuilder.ToString();

                            List<string> mailRecipients = new List<string>();

                            // With a ';' the list is split and only parts that contain '@' are
                            // kept, trimmed; two addresses separated by ';' plus a trailing ';'
                            // give two recipients, because the empty last part has no '@'. Without
                            // a ';' the whole value is used unchecked, even if it is empty.
                            if (appSettings.MailWarningMail.Contains(";"))
                            {
                                foreach (string mailRecipient in appSettings.MailWarningMail.Split(';'))
                                {
                                    if (mailRecipient.Contains("@"))
                                    {
                                        mailRecipients.Add(mailRecipient.Replace(";", string.Empty).Trim());
                                    }
                                }
                            }
                            else
                            {
                                mailRecipients.Add(appSettings.MailWarningMail);
                            }

                            // SMTP login and password come from the application configuration keys
                            // SmtpLogin and SmtpPassword; the mail has only a plain-text body.
                            Mailer mailer = new Mailer
                            {
                                from = "noreply@telmevik-software.example",
                                to = mailRecipients,
                                subject = "unicorn 2 - bitte manuell updaten!",
                                textHtml = string.Empty,
                                textPlain = body,
                                server = "mailout.telmevik-software.example",
                                port = 587,
                                login = System.Configuration.ConfigurationManager.AppSettings["SmtpLogin"],
                                pass = System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]
                            };

                            // Any failure while building or sending the mail is swallowed, so the
                            // exit below always runs.
                            mailer.Send();
                        }
                        catch { }
                    }

                    // Ends the process with exit code 0 through Environment.Exit.
                    ExitEnvironment();
                }
                else if (args.ExceptionObject is InvalidOperationException)
                {
                    // The cast is wrapped in DoCatched and can leave ioe null, which the check
                    // below treats as not matching.
                    InvalidOperationException ioe = null;

                    ExceptionUtils.DoCatched(() =>
                    {
                        ioe = args.ExceptionObject as InvalidOperationException;
                    }, false);

                    try
                    {

                        // Only failures whose message contains "enumeration" (compared in lower
                        // case) lead to a settings change; other InvalidOperationExceptions get no
                        // log entry here.
                        if (ioe != null && ioe.Message.ToLower().Contains("enumeration"))
                        {
                            DatabaseConnector.DoWith(unicorn =>
                            {
                                appSettings = SettingsConnector.LoadSettings(unicorn);

                                if (appSettings != null)
                                {
                                    // Turns image sorting off and saves the settings under the
                                    // "Core" key, so later runs read the changed value.
                                    appSettings.SortImages = false;

                                    SettingsConnector.SaveSettings(unicorn, "Core", appSettings, true);
                                }
                            }, new UnicornLogin());
                        }
                    }
                    catch  { }
                }
                else
                {
                    // Any other exception type is logged and sent to Raygun; the as-casts give
                    // null if the object is not an Exception.
                    Log.Wtf("WawiService", "Unhandled Exception");
                    Log.Wtf(args.ExceptionObject as Exception);
                    Raygun.Send(args.ExceptionObject as Exception);
                }
            };

            Log.Method();

            // Database errors are logged as errors and other failures as critical, then rethrown
            // so the process still ends with the exception.
            try
            {
                Log.Info("Running wawi service");

                // ServiceBase.Run blocks while the service runs; OnStart and OnStop are called on
                // this instance by the service control manager.
                Run(new WawiService());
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
        /// Sets the service name and reads optional tuning values from parameters.json next to the
        /// executing assembly; a missing or unreadable file only produces warnings.
        /// </summary>
        public WawiService()
        {
            Log.Method();

            Log.Info("Creating wawi service");

            // ServiceBase requires this name to match the name under which the service is
            // installed.
            ServiceName = "draderelwawi";

            // Stays null when the assembly location or directory is empty, when the file does not
            // exist or when deserialising throws; CoreParameter then receives null.
            CoreParameterFile parameterFile = null;

            try
            {
                string assemblyPath = Assembly.GetExecutingAssembly().Location;

                if (string.IsNullOrEmpty(assemblyPath) == false)
                {
                    string assemblyDirectory = Path.GetDirectoryName(assemblyPath);

                    if (string.IsNullOrEmpty(assemblyDirectory) == false)
                    {
                        string parameterFilePath = Path.Combine(assemblyDirectory, "parameters.json");

                        if (File.Exists(parameterFilePath))
                        {
                            // Reads the whole file and maps its JSON onto CoreParameterFile with
                            // Json.NET.
                            parameterFile = JsonConvert.DeserializeObject<CoreParameterFile>(new StreamReader(parameterFilePath).ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Could not load parameter file: {0}", ex.Message);
                Log.Warning(ex);
            }

            // Every interval the timers use later, and the SlaveCore switch, come from this
            // object.
            coreParameter = new CoreParameter(parameterFile);

            Log.Info("Created wawi service");
        }

        /// <summary>
        /// Refuses to run alongside the GUI, loads settings, clears whatever an earlier start left
        /// behind, creates the executors and then starts the job threads in a fixed order: licence
        /// check first, then after two seconds the remaining jobs.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Log.Method(args.Select(s => (object) s).ToArray());

            Log.Info("Starting wawi service");

            // Clears a stop flag that an earlier OnStop may have set, so timer callbacks created
            // below do not exit right away.
            stop = false;

            // If the GUI is already running, the process ends here with exit code 5 and no
            // executors or timers are created.
            if (GUIUtils.IsGuiRunning())
            {
                Log.Warning("Cant start service while GUI is running, close GUI first.");

                Environment.Exit(5);
            }

            try
            {
                // Watchdog: one minute after start it checks again for the GUI and calls OnStop if
                // the GUI has appeared since. As a background thread it does not keep the process
                // alive.
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;

                    Thread.Sleep(60 * 1000);

                    if (GUIUtils.IsGuiRunning())
                    {
                        Log.Info("GUI is running, stop wawi service now");
                        OnStop();
                    }
                }).Start();
            }
            catch { }

            try
            {
                // Fills the appSettings field, which is used only to decide on the
                // duplicate-process check; load errors are logged and leave the field unchanged.
                DatabaseConnector.DoWith(unicorn =>
                {
                    try
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            this.appSettings = SettingsConnector.LoadSettings(unicorn);
                        }, false);
                    }
                    catch (DatabaseException dex)
                    {
                        Log.Error(dex);
                    }
                    catch (Exception aex)
                    {
                        Log.Wtf(aex);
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

            // From here until the executors are recreated, OnStart undoes an earlier start on the
            // same instance: it stops and disposes old timers and clears the list, so repeated
            // starts do not stack timers.
            if (timers != null)
            {
                try
                {
                    lock (timers)
                    {
                        foreach (Timer timer in this.timers)
                        {
                            ExceptionUtils.DoCatched(() => { timer.Stop(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Close(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Dispose(); }, false);
                        }

                        ExceptionUtils.DoCatched(() => { timers.Clear(); }, false);
                    }
                }
                catch { }
            }

            // Each earlier job thread gets up to 15 seconds to finish and is then aborted and set
            // to null; a thread that was never started or has already ended is handled the same
            // way.
            if (threadCloseDuplicateApplications != null)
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
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadCloseDuplicateApplications = null; }, false);
            }

            if (threadLicenceCheck != null)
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
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadLicenceCheck = null; }, false);
            }

            if (threadGetDeletions != null)
            {
                try
                {
                    this.threadGetDeletions.Join(15000);
                    this.threadGetDeletions.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadGetDeletions = null; }, false);
            }

            if (threadGetQuick != null)
            {
                try
                {
                    this.threadGetQuick.Join(15000);
                    this.threadGetQuick.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadGetQuick = null; }, false);
            }

            if (threadGetUntracked != null)
            {
                try
                {
                    this.threadGetUntracked.Join(15000);
                    this.threadGetUntracked.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadGetUntracked = null; }, false);
            }

            if (threadGetChanges != null)
            {
                try
                {
                    this.threadGetChanges.Join(15000);
                    this.threadGetChanges.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadGetChanges = null; }, false);
            }

            if (threadRestartApplication != null)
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
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadRestartApplication = null; }, false);
            }

            if (threadCollectPortalId != null)
            {
                try
                {
                    this.threadCollectPortalId.Join(15000);
                    this.threadCollectPortalId.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch { }
                ExceptionUtils.DoCatched(() => { this.threadCollectPortalId = null; }, false);
            }

            // The executor fields and the static list are emptied before new executors are made;
            // OnStop shuts down only the executors held in the list.
            executorDetectDeletedArtikel = null;
            executorDetectChangeCache = null;
            executorDetectKategorieChangeCache = null;
            executorDetectQuickChangeCache = null;
            executorDetectUntrackedArtikel = null;
            executors.Clear();

            try
            {
                // Loads applicationSettings and applies its network-wide values: the proxy, the
                // API request timeout and the parallel connection limit, the Nagle algorithm and
                // Expect100Continue.
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    this.applicationSettings = SettingsConnector.LoadSettings(unicorn);

                    // Overwrites the value Main set, so changes saved since the process started
                    // take effect on each start.
                    useShopInsteadOfTrigger = applicationSettings.UseShopInsteadOfTrigger;

                    try
                    {
                        // Assigning the proxy fills ProxyUtils.Host and Port; the log line is
                        // written only when a host results. Errors are swallowed and the previous
                        // proxy stays.
                        ProxyUtils.DefaultProxy = applicationSettings.Proxy;

                        if (ProxyUtils.Host != null)
                        {
                            Log.Info("Using proxy {0}:{1}", ProxyUtils.Host, ProxyUtils.Port);
                        }
                    }
                    catch (Exception) { }

                    // Each setting has its own DoCatched, so a value that does not convert, such
                    // as a non-numeric timeout, is skipped without blocking the settings that
                    // follow.
                    ExceptionUtils.DoCatched(() =>
                    {
                        ApiRequest.Timeout = Convert.ToInt32(applicationSettings.Timeout);
                    }, false);

                    ExceptionUtils.DoCatched(() =>
                    {
                        ApiRequest.ParallelConnectionLimit = Convert.ToInt32(applicationSettings.ParallelConnection);
                    }, false);

                    ExceptionUtils.DoCatched(() =>
                    {
                        ApiRequest.UseNagleAlgorithm = applicationSettings.UseNagleAlgorithm;
                    }, false);

                    ExceptionUtils.DoCatched(() =>
                    {
                        ApiRequest.Expect100Continue = applicationSettings.Expect100Continue;
                    }, false);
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

            // Five executors are created with the same parameters, each registered in the static
            // list and then started; the job threads below only queue tasks onto them.
            executorDetectDeletedArtikel = new TaskExecutor("ExecutorDetectDeletedArtikel", 1, true);
            executors.Add(executorDetectDeletedArtikel);
            executorDetectDeletedArtikel.StartUp();

            executorDetectChangeCache = new TaskExecutor("ExecutorDetectChangeCache", 1, true);
            executors.Add(executorDetectChangeCache);
            executorDetectChangeCache.StartUp();

            executorDetectQuickChangeCache = new TaskExecutor("ExecutorDetectQuickChangeCache", 1, true);
            executors.Add(executorDetectQuickChangeCache);
            executorDetectQuickChangeCache.StartUp();

            executorDetectKategorieChangeCache = new TaskExecutor("ExecutorDetectKategorieChangeCache", 1, true);
            executors.Add(executorDetectKategorieChangeCache);
            executorDetectKategorieChangeCache.StartUp();

            executorDetectUntrackedArtikel = new TaskExecutor("ExecutorDetectUntrackedArtikel", 1, true);
            executors.Add(executorDetectUntrackedArtikel);
            executorDetectUntrackedArtikel.StartUp();


            // The licence check starts first; its timer also runs once at once on its own thread,
            // and that run sets licenceActive.
            this.GenerateThreadLicenceCheck();
            if (this.threadLicenceCheck != null)
            {
                Log.Info("Starting thread licence check");
                this.threadLicenceCheck.Start();
            }

            // Until the first licence check has finished, licenceActive is false and detection
            // callbacks queue nothing; this pause gives that check two seconds before the
            // detection jobs make their own first runs.
            Thread.Sleep(2000);

            // A null appSettings, meaning settings could not be loaded, also turns the
            // duplicate-process check on.
            if (this.appSettings == null || this.appSettings.CheckForDuplicateApplications)
            {
                this.GenerateThreadCloseDuplicateApplications();
                if (this.threadCloseDuplicateApplications != null)
                {
                    Log.Info("Starting close duplicate applications");
                    this.threadCloseDuplicateApplications.Start();
                }
            }

            // Each Generate method sets its thread field or leaves it unchanged if building the
            // thread fails, which is why each Start is guarded by a null check.
            this.GenerateThreadGetDeletions();
            if (this.threadGetDeletions != null)
            {
                Log.Info("Starting thread wawi get deletions");
                this.threadGetDeletions.Start();
            }

            this.GenerateThreadGetQuick();
            if (this.threadGetQuick != null)
            {
                Log.Info("Starting thread get quick");
                this.threadGetQuick.Start();
            }

            // This thread ends without creating a timer when coreParameter.SlaveCore is true.
            this.GenerateThreadGetUntracked();
            if (this.threadGetUntracked != null)
            {
                Log.Info("Starting thread get untracked");
                this.threadGetUntracked.Start();
            }

            this.GenerateThreadGetChanges();
            if (this.threadGetChanges != null)
            {
                Log.Info("Starting thread get changes");
                this.threadGetChanges.Start();
            }

            // The restart timer does not run at start; its first run comes one full
            // ServicesRestartIntervall later.
            this.GenerateThreadRestartApplication();
            if (this.threadRestartApplication != null)
            {
                Log.Info("Starting thread restart application");
                this.threadRestartApplication.Start();
            }

            // Collection of portal ids has no licence check; its callback runs only during its
            // time-of-day window.
            this.GenerateThreadCollectPortalId();
            if (this.threadCollectPortalId != null)
            {
                Log.Info("Starting thread collect portal id");
                this.threadCollectPortalId.Start();
            }
        }

        /// <summary>
        /// Stops the service's work: sets the stop flag, stops timers, waits for and aborts the job
        /// threads, shuts down executors on a separate thread and, if a scheduled restart asked for
        /// it, runs the restart batch file. It is also called directly by the licence check, the
        /// restart timer and the GUI watchdog.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info("Stopping wawi service");
            Log.Method();

            // Set first so any timer callback or ForEachShop loop running right now sees it and
            // stops adding work while the rest of the shutdown proceeds.
            ExceptionUtils.DoCatched(() => { stop = true; }, false);

            // Timers are stopped and disposed but left in the list; the next OnStart clears it.
            try
            {
                Log.Info("Stopping timers");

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
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // Each job thread may take up to 15 seconds to end before it is aborted, so with seven
            // threads still running this part can take well over a minute.
            try { if (this.threadLicenceCheck != null) { this.threadLicenceCheck.Join(15000); } if (this.threadLicenceCheck != null) { this.threadLicenceCheck.Abort(); } }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception) { }

            try { if (this.threadCloseDuplicateApplications != null) { this.threadCloseDuplicateApplications.Join(15000); } if (this.threadCloseDuplicateApplications != null) { this.threadCloseDuplicateApplications.Abort(); } }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception) { }

            try { if (this.threadGetDeletions != null) { this.threadGetDeletions.Join(15000); } if (this.threadGetDeletions != null) { this.threadGetDeletions.Abort(); } }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception) { }

            try { if (this.threadGetQuick != null) { this.threadGetQuick.Join(15000); } if (this.threadGetQuick != null) { this.threadGetQuick.Abort(); } }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception) { }

            try { if (this.threadGetUntracked != null) { this.threadGetUntracked.Join(15000); } if (this.threadGetUntracked != null) { this.threadGetUntracked.Abort(); } }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception) { }

            try { if (this.threadGetChanges != null) { this.threadGetChanges.Join(15000); } if (this.threadGetChanges != null) { this.threadGetChanges.Abort(); } }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception) { }

            try { if (this.threadRestartApplication != null) { this.threadRestartApplication.Join(15000); } if (this.threadRestartApplication != null) { this.threadRestartApplication.Abort(); } }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception) { }

            // The executors are shut down on a thread of their own, as the core service does: their workers
            // would keep the process alive after OnStop.
            List<TaskExecutor> stopping = executors.ToList();
            new Thread(() => stopping.ForEach(executor => ExceptionUtils.DoCatched(executor.Shutdown, false))).Start();
            // Logged once shutdown has been handed to the separate thread, before the executors
            // have actually finished.
            Log.Info("Stopped wawi service");

            // A restart is requested only by the restart timer, which sets awaitingRestart before
            // calling OnStop.
            if (awaitingRestart)
            {
                try
                {
                    Log.Info(string.Format("Restart wawi service ({0})...", UnicornInstance.InstanceName));

                    // The restart batch file is written if it is missing; if writing fails, the
                    // Start call below throws and the empty catch swallows it, so no restart
                    // happens.
                    if (File.Exists(ServiceUtils.RestartWawiServicePath) == false)
                    {
                        ExceptionUtils.DoCatched(ServiceUtils.CreateRestartWawiServiceBatch, false);
                    }

                    // Runs the batch file directly, without the shell and with no user profile
                    // loaded.
                    Process restartApp = new Process();
                    ProcessStartInfo restartInfo = new ProcessStartInfo();

                    restartInfo.CreateNoWindow = false;
                    restartInfo.FileName = ServiceUtils.RestartWawiServicePath;
                    restartInfo.LoadUserProfile = false;
                    restartInfo.UseShellExecute = false;
                    restartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    restartInfo.Verb = "runas";

                    restartApp.StartInfo = restartInfo;
                    restartApp.Start();
                }

                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Lets code outside the service control manager, such as a console host, call the
        /// protected OnStart.
        /// </summary>
        public void TestStart()
        {
            OnStart(new string[0]);
        }


        /// <summary>
        /// Counterpart to TestStart for the protected OnStop.
        /// </summary>
        public void TestStop()
        {
            OnStop();
        }

        /// <summary>
        /// Creates a repeating System.Timers.Timer with the interval in milliseconds, registers it
        /// in timers so it can be stopped later and starts it. With executeNow the action also runs
        /// once right away on a new thread, so the first run is immediate and the next comes one
        /// interval later. An interval of zero or below creates no timer and runs nothing.
        /// </summary>
        private void AddTimer(int intervall, Action action, bool executeNow = false)
        {
            if (intervall > 0)
            {
                // AutoReset keeps the timer firing; Elapsed runs on the thread pool, so a run that
                // takes longer than the interval overlaps with the next one.
                Timer timer = new Timer(intervall) { AutoReset = true };
                timer.Elapsed += (sender, args) =>
                {
                    action.Invoke();
                };

                // Recreates the list if it was ever set to null, so the lock below always has an
                // object.
                if (timers == null)
                {
                    timers = new List<Timer>();
                }

                // Adding and starting happen under the same lock OnStop takes, so OnStop cannot
                // miss a timer that is being registered.
                lock (timers)
                {
                    timers.Add(timer);

                    timer.Start();
                }

                if (executeNow)
                {
                    new Thread(() => { action.Invoke(); }).Start();
                }
            }
        }

        /// <summary>
        /// Builds the thread that registers the licence timer. Each tick opens the unicorn and
        /// licence databases, reads the first ULicence row and sets licenceActive: a missing row or
        /// any failure writes a do-not-run state to settings and calls OnStop, an inactive licence
        /// only logs, and an active one sets the flag true.
        /// </summary>
        private void GenerateThreadLicenceCheck()
        {
            try
            {
                threadLicenceCheck = new Thread(() =>
                {
                    Log.Info("Started thread licence check");

                    // The interval comes from coreParameter.LizenzIntervall; executeNow is true,
                    // so the first check runs as soon as this thread starts.
                    AddTimer(coreParameter.LizenzIntervall, () =>
                    {
                        // After stop has been set, the thread that registered this timer is
                        // aborted; the check itself still runs for this tick.
                        if (this.stop)
                        {
                            this.threadLicenceCheck.Abort();
                        }

                        try
                        {
                            // The licence connection is nested inside the unicorn one, so both are
                            // open while the row is read.
                            DatabaseConnector.DoWith(unicorn =>
                            {
                                DatabaseConnector.DoWith(licence =>
                                {
                                    try
                                    {
                                        try
                                        {
                                            // ExecuteFirst returns a single row; the branches
                                            // below tell a missing row, a row whose decrypted
                                            // Active value is not "Y" and a valid row apart.
                                            ULicence es = licence.Select<ULicence>().ExecuteFirst();

                                            /*
                                             * Variant 1 comparing object with null
                                             * if manipulated, object would be null
                                             * 
                                             * Variant 2 comparing true value
                                             * if manipulated, Crypter would throw an exception because trying to decrypt an modified value
                                             */

                                            if (es == null)
                                            {
                                                // A missing licence row leads to the hardest
                                                // reaction: the flag is cleared, CoreAllowedToRun
                                                // and OtherServicesAllowedToRun are set false in
                                                // settings saved under "ProcessUtils", with
                                                // LastRessourcesCheck set to now, and the service is
                                                // stopped.
                                                licenceActive = false;
                                                Log.Error("Licence was manipulated, initiate shutdown.");
                                                try
                                                {
                                                    DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                                    {
                                                        // A fresh settings load inside its own connector, so
                                                        // the save does not depend on the licence connection
                                                        // that is already open; a failed save is swallowed
                                                        // and OnStop still runs.
                                                        ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);

                                                        if (appSettings != null)
                                                        {
                                                            appSettings.CoreAllowedToRun = false;
                                                            appSettings.OtherServicesAllowedToRun = false;
                                                            appSettings.LastRessourcesCheck = DateTime.Now;

                                                            ExceptionUtils.DoCatched(() => {
                                                                SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                            }, false);
                                                        }
                                                    });
                                                }
                                                catch { }

                                                OnStop();
                                            }
                                            else if (!Crypter.Decrypt(es.Active).Equals("Y"))
                                            {
                                                // An inactive licence only clears the flag and logs:
                                                // timers keep running, but every detection callback
                                                // skips its work until a later check finds the
                                                // licence active again.
                                                licenceActive = false;
                                                Log.Warning("=============================================");
                                                Log.Warning("Licence is not active");
                                                Log.Warning("=============================================");
                                            }
                                            else
                                            {
                                                // The only place the flag becomes true; detection
                                                // callbacks start queuing tasks from their next
                                                // tick.
                                                licenceActive = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any exception while reading or decrypting, for
                                            // example when Crypter cannot decrypt the Active
                                            // value, takes the same shutdown path as a missing
                                            // row.
                                            licenceActive = false;
                                            Log.Error(ex);
                                            Log.Error("Licence was manipulated, initiate shutdown.");
                                            try
                                            {
                                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                                {
                                                    ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);

                                                    if (appSettings != null)
                                                    {
                                                        appSettings.CoreAllowedToRun = false;
                                                        appSettings.OtherServicesAllowedToRun = false;
                                                        appSettings.LastRessourcesCheck = DateTime.Now;

                                                        ExceptionUtils.DoCatched(() => {
                                                            SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                        }, false);
                                                    }
                                                });
                                            }
                                            catch { }

                                            OnStop();
                                        }
                                    }
                                    catch (DatabaseException ex)
                                    {
                                        // Database and other failures around the licence read also
                                        // write the do-not-run settings and stop the service; each
                                        // of these handlers logs at a different level.
                                        licenceActive = false;
                                        Log.Error("Could not validate licence, initiate shutdown.");
                                        Log.Error(ex);
                                        try
                                        {
                                            DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                            {
                                                ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);

                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;

                                                    ExceptionUtils.DoCatched(() => {
                                                        SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                    }, false);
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
                                                ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);

                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;

                                                    ExceptionUtils.DoCatched(() => {
                                                        SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                    }, false);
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
                            // An abort hitting the callback thread while the database calls are
                            // running is reset here, so the timer's pool thread can carry on.
                            Thread.ResetAbort();
                        }

                        catch (DatabaseException ex)
                        {
                            // Failing to open either database counts like an invalid licence:
                            // settings are marked as not allowed to run and the service stops.
                            licenceActive = false;
                            Log.Error("Could not connect to unicorn/licence database, initiate shutdown.");
                            Log.Error(ex);
                            try
                            {
                                DatabaseConnector.DoWithUnicorn(unicornIntern =>
                                {
                                    ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);

                                    if (appSettings != null)
                                    {
                                        appSettings.CoreAllowedToRun = false;
                                        appSettings.OtherServicesAllowedToRun = false;
                                        appSettings.LastRessourcesCheck = DateTime.Now;

                                        ExceptionUtils.DoCatched(() => {
                                            SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                        }, false);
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
                                    ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);

                                    if (appSettings != null)
                                    {
                                        appSettings.CoreAllowedToRun = false;
                                        appSettings.OtherServicesAllowedToRun = false;
                                        appSettings.LastRessourcesCheck = DateTime.Now;

                                        ExceptionUtils.DoCatched(() => {
                                            SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                        }, false);
                                    }
                                });
                            }
                            catch { }

                            OnStop();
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

        /// <summary>
        /// Builds the thread that, every five minutes and once at start, waits a random 1 to 119
        /// seconds and then ends other processes named "WawiService" through ProcessUtils, leaving
        /// out the current process id.
        /// </summary>
        private void GenerateThreadCloseDuplicateApplications()
        {
            try
            {
                threadCloseDuplicateApplications = new Thread(() =>
                {
                    AddTimer(CoreParameter.Minutes(5), () =>
                    {
                        if (this.stop)
                        {
                            this.threadCloseDuplicateApplications.Abort();
                        }

                        try
                        {
                            // Random.Next(1, 120) excludes 120, so the wait is 1 to 119 whole
                            // seconds; because of it, two instances whose timers fire together are
                            // unlikely to act in the same second.
                            Thread.Sleep(new Random().Next(1, 120) * 1000);

                            try
                            {
                                Process currentProcess = Process.GetCurrentProcess();

                                // The current process id is passed as the only exclusion, so only
                                // other processes with that name are affected.
                                if (currentProcess.Id > 0)
                                {
                                    ProcessUtils.KillProcesses("WawiService", new List<int> { currentProcess.Id });
                                }
                            }
                            catch { }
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

        /// <summary>
        /// Builds the thread for deleted-article detection, which creates a timer only when
        /// useShopInsteadOfTrigger is true; otherwise the thread ends and deletions are never
        /// queued from here.
        /// </summary>
        private void GenerateThreadGetDeletions()
        {
            try
            {
                threadGetDeletions = new Thread(() =>
                    {
                        Log.Info("Started thread get deletions");

                        // Read once when the thread runs; if the setting changes later, it takes
                        // effect only after the next OnStart builds a new thread.
                        if (useShopInsteadOfTrigger)
                        {
                            AddTimer(coreParameter.DetectDeletionsIntervall, () =>
                            {
                                if (this.stop)
                                {
                                    this.threadGetDeletions.Abort();
                                }

                                ForEachShop("Artikel", (unicorn, shop, shopSettings) =>
                                {
                                    // Every detection callback needs the three conditions: active
                                    // licence, active shop and article sync turned on for that
                                    // shop.
                                    if (this.licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                                    {
                                        // Deletions are queued only inside the shop's quick time
                                        // spans; outside them this shop is skipped for this tick.
                                        if (TimeUtils.IsInRange(shopSettings.QuickTimeSpans) == false)
                                        {
                                            Log.Verbose("Detect deleted articles was suppressed for shop {0}, because of runtime settings", shop.Name);

                                            return;
                                        }

                                        // Runs on the per-shop thread from ForEachShop and hands
                                        // that thread's unicorn connector to the task.
                                        executorDetectDeletedArtikel.AddTask(unicorn, new TaskDetectDeletions());
                                    }
                                });
                            }, true);
                        }
                    });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread get deletions");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread for quick change detection: each DetectCacheIntervall tick queues one
        /// quick TaskDetectChangeCache per licensed, active, syncing shop that is in either its
        /// quick or its lazy time spans.
        /// </summary>
        private void GenerateThreadGetQuick()
        {
            try
            {
                threadGetQuick = new Thread(() =>
                {
                    Log.Info("Started thread get quick");

                    AddTimer(coreParameter.DetectCacheIntervall, () =>
                    {
                        if (this.stop)
                        {
                            this.threadGetQuick.Abort();
                        }

                        ForEachShop("Artikel", (unicorn, shop, shopSettings) =>
                        {
                            if (this.licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                            {
                                // Skipped only when the current time is in neither time-span list;
                                // being in either one is enough.
                                if (TimeUtils.IsInRange(shopSettings.QuickTimeSpans) == false && TimeUtils.IsInRange(shopSettings.LazyTimeSpans) == false)
                                {
                                    Log.Verbose("Detect quick changed articles was suppressed for shop {0}, because of runtime settings", shop.Name);

                                    return;
                                }

                                // Constructor arguments (true, false) mark this as the quick
                                // variant; the change thread below uses (false, false) and (false,
                                // true).
                                executorDetectQuickChangeCache.AddTask(new TaskDetectChangeCache(true, false));
                            }
                        });
                    }, true);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread get quick");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread for untracked-article detection, which creates a timer only when this
        /// core is not a slave core; per shop it queues one task in shop mode or ten tasks
        /// otherwise.
        /// </summary>
        private void GenerateThreadGetUntracked()
        {
            try
            {
                threadGetUntracked = new Thread(() =>
                {
                    Log.Info("Started thread get untracked");

                    if (coreParameter.SlaveCore == false)
                    {
                        AddTimer(coreParameter.DetectUntrackedIntervall, () =>
                        {
                            if (this.stop)
                            {
                                this.threadGetUntracked.Abort();
                            }

                            ForEachShop("Artikel", (unicorn, shop, shopSettings) =>
                            {
                                if (this.licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                                {
                                    // Untracked detection runs only inside the lazy time spans,
                                    // unlike quick and change detection, which also run in the
                                    // quick spans.
                                    if (TimeUtils.IsInRange(shopSettings.LazyTimeSpans) == false)
                                    {
                                        Log.Verbose("Detect untracked articles was suppressed for shop {0}, because of runtime settings", shop.Name);

                                        return;
                                    }

                                    Log.Info("Started get untracked for shop: {0}", shop);

                                    // Read from applicationSettings on each tick, not from the
                                    // static flag, so it reflects the settings loaded in the last
                                    // OnStart.
                                    if (applicationSettings.UseShopInsteadOfTrigger)
                                    {
                                        executorDetectUntrackedArtikel.AddTask(unicorn, new TaskDetectUntrackedArtikel(1, 10, applicationSettings.UseShopInsteadOfTrigger));
                                    }
                                    else
                                    {
                                        // Queues ten tasks whose first argument runs from 0 to 9
                                        // with 10 as the second; shop mode instead queues one task
                                        // with arguments 1 and 10.
                                        for (int i = 0; i < 10; i++)
                                        {
                                            executorDetectUntrackedArtikel.AddTask(unicorn, new TaskDetectUntrackedArtikel(i, 10, applicationSettings.UseShopInsteadOfTrigger));
                                        }
                                    }
                                }
                            });
                        }, true);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread get untracked");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread whose timer asks for a service restart every ServicesRestartIntervall;
        /// with executeNow false the first request comes after one full interval.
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
                        // If a stop is already under way no further restart is requested, so an
                        // OnStop already in progress is not repeated.
                        if (this.stop)
                        {
                            return;
                        }

                        try
                        {
                            try
                            {
                                //restart service
                                Log.Info("Automatically restart service in max. 60 seconds");
                                // stop and awaitingRestart must be set before OnStop, which reads
                                // awaitingRestart at its end to decide whether to launch the
                                // restart batch.
                                this.stop = true;
                                this.awaitingRestart = true;
                                OnStop();
                            }
                            catch { }
                        }
                        catch
                        {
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

        /// <summary>
        /// Builds the thread for regular change detection. It shares the DetectCacheIntervall with
        /// quick detection and, through a shared counter, replaces every eleventh queued task with
        /// a category change check.
        /// </summary>
        private void GenerateThreadGetChanges()
        {
            try
            {
                threadGetChanges = new Thread(() =>
                    {
                        Log.Info("Started thread get changes");

                        // Captured by the timer callback and shared by all shops and all ticks of
                        // this thread; it is not reset by a new tick.
                        int detectionsSinceLastKategorieCheck = 0;
                        // The counter is changed from the per-shop threads that ForEachShop
                        // starts, which run at the same time, so updates go through this lock.
                        object locker = new object();

                        // Runs at once and then every DetectCacheIntervall.
                        AddTimer(coreParameter.DetectCacheIntervall, () =>
                        {
                            if (this.stop)
                            {
                                this.threadGetChanges.Abort();
                            }

                            ForEachShop("Artikel", (unicorn, shop, shopSettings) =>
                            {
                                if (this.licenceActive && shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                                {
                                    if (TimeUtils.IsInRange(shopSettings.QuickTimeSpans) == false && TimeUtils.IsInRange(shopSettings.LazyTimeSpans) == false)
                                    {
                                        Log.Verbose("Detect changed articles was suppressed for shop {0}, because of runtime settings", shop.Name);

                                        return;
                                    }

                                    lock (locker)
                                    {
                                        // Post-increment compares the old value: values 0 through
                                        // 9 queue a normal change task, and at value 10 a category
                                        // task is queued instead and the counter goes back to 0.
                                        // With three shops per tick, the category task comes after
                                        // about three to four ticks.
                                        if (detectionsSinceLastKategorieCheck++ >= 10)
                                        {
                                            executorDetectKategorieChangeCache.AddTask(new TaskDetectChangeCache(false, true));

                                            detectionsSinceLastKategorieCheck = 0;
                                        }
                                        else
                                        {
                                            executorDetectChangeCache.AddTask(new TaskDetectChangeCache(false, false));
                                        }
                                    }
                                }
                            });
                        }, true);
                    });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread get changes");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread whose timer runs Collect at once and every EANPortalUploadIntervall,
        /// but only during the evening and night window.
        /// </summary>
        private void GenerateThreadCollectPortalId()
        {
            try
            {
                threadCollectPortalId = new Thread(() =>
                {
                    Log.Info("Started thread collect portal id");

                    AddTimer(coreParameter.EANPortalUploadIntervall, () =>
                    {
                        // Two windows, 21:00 to 23:59:59 and 00:00 to 05:00, both with strict
                        // comparisons: 22:30 and 03:15 run, while 12:00, exactly 21:00:00 and
                        // exactly 05:00:00 do not.
                        TimeSpan dayStart = new TimeSpan(21, 0, 0);
                        TimeSpan dayEnd = new TimeSpan(23, 59, 59);
                        TimeSpan nightStart = new TimeSpan(0, 0, 0);
                        TimeSpan nightEnd = new TimeSpan(5, 0, 0);
                        TimeSpan currentTime = DateTime.Now.TimeOfDay;
                        if (currentTime > dayStart && currentTime < dayEnd || currentTime > nightStart && currentTime < nightEnd)
                        {
                            // Checked only inside the window; outside it the tick does nothing
                            // anyway.
                            if (this.stop)
                            {
                                return;
                            }

                            try
                            {
                                Collect();
                            }
                            catch { }
                        }
                    }, true);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread restart application");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Starts three independent tasks and returns without waiting. Upload does not wait for the
        /// two collectors, so rows they insert during this run may be uploaded only on a later
        /// tick.
        /// </summary>
        public static void Collect()
        {
            new System.Threading.Tasks.Task(CollectPortalFromUnicorn).Start();
            new System.Threading.Tasks.Task(CollectPortalFromWawi).Start();
            new System.Threading.Tasks.Task(Upload).Start();
        }

        /// <summary>
        /// Copies portal ids from unicorn articles into UPortalNeu rows: builds a map of shop base
        /// ids to marketplace names, reads articles not yet flagged as synced, inserts one row each
        /// and then flags the article. A duplicate insert still flags the article, so it is not
        /// tried again.
        /// </summary>
        private static void CollectPortalFromUnicorn()
        {
            try
            {
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    // Later keyed by the article's ShopId; a duplicate shop base id keeps the last
                    // marketplace seen.
                    List<ShopBase> shopBases = UShop.GetShopBases(unicorn);
                    Dictionary<long, string> shopBaseIdMarketplace = new Dictionary<long, string>();

                    foreach (ShopBase shopBase in shopBases)
                    {
                        shopBaseIdMarketplace[shopBase.Id] = shopBase.Marketplace.ToString();
                    }

                    // Without any shop base there is no marketplace to record, so nothing is
                    // collected.
                    if (shopBaseIdMarketplace.Count == 0)
                    {
                        return;
                    }

                    // Only rows of class Artikel with PortalIdSync false and an EAN and portal id
                    // that are neither null nor empty.
                    List<UArtikel> uArtikels = unicorn.Select<UArtikel>().Where(UArtikel.Columns.ObjectClass, "=", typeof(Artikel).Name).Where(UArtikel.Columns.PortalIdSync, false).WhereRaw(UArtikel.Columns.Ean, "IS NOT NULL").WhereRaw(UArtikel.Columns.Ean, "!= ''").WhereRaw(UArtikel.Columns.PortalId, "IS NOT NULL").WhereRaw(UArtikel.Columns.PortalId, "!= ''").OrderBy(UArtikel.Columns.LastCheck).Execute();

                    // Rows are read oldest LastCheck first and then shuffled, so the shown code
                    // leaves the order random; the shuffle runs only for three or more rows.
                    if (uArtikels != null && uArtikels.Count > 2)
                    {
                        uArtikels.Shuffle();
                    }

                    // A null result is treated as an empty list.
                    foreach (UArtikel uArtikel in uArtikels ?? new List<UArtikel>())
                    {
                        try
                        {
                            // Values are trimmed before insert; an article whose ShopId has no
                            // entry in the map throws KeyNotFoundException here, which is logged
                            // and leaves the article unflagged for the next run.
                            UPortalNeu uPortalNeu = new UPortalNeu
                            {
                                Ean = uArtikel.Ean.Trim(),
                                PortalId = uArtikel.PortalId.Trim(),
                                Sync = false,
                                Marketplace = shopBaseIdMarketplace[uArtikel.ShopId]
                            };

                            unicorn.Insert(uPortalNeu);

                            // Set only after the insert succeeded, so an article whose insert
                            // failed for another reason is tried again next time.
                            uArtikel.PortalIdSync = true;
                            unicorn.Update(uArtikel).Execute();
                        }
                        catch (Exception ex)
                        {
                            // A database message containing "doppelt" means the pair is already
                            // stored, so the article is flagged as synced anyway and no warning is
                            // written for the insert.
                            if (ex.InnerException != null && ex.InnerException.Message.Contains("doppelt"))
                            {
                                try
                                {
                                    uArtikel.PortalIdSync = true;
                                    unicorn.Update(uArtikel).Execute();
                                }
                                catch (Exception exINTERN)
                                {
                                    Log.Warning(exINTERN);
                                }

                                continue;
                            }

                            Log.Warning(ex);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// For each wawi access returned by UShop.GetAllJtlAccesses, starts one task for
        /// CollectEbayFromWawi and one for CollectAmazonFromWawi and does not wait for them; each
        /// opens its own connections, since this method's connector may already be closed when they
        /// run.
        /// </summary>
        private static void CollectPortalFromWawi()
        {
            try
            {
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    // The false argument is passed through as stored; its meaning lies in UShop.
                    List<JTLAccess> shopsJtlAccesses = UShop.GetAllJtlAccesses(unicorn, false);
                    
                    foreach (JTLAccess jtlAccess in shopsJtlAccesses)
                    {
                        try
                        {
                            System.Threading.Tasks.Task ebayTask = new System.Threading.Tasks.Task(() => { CollectEbayFromWawi(jtlAccess); });
                            ebayTask.Start();

                            System.Threading.Tasks.Task amazonTask = new System.Threading.Tasks.Task(() => { CollectAmazonFromWawi(jtlAccess); });
                            amazonTask.Start();
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Reads VEbayPortalId rows from the given wawi database and inserts up to two UPortalNeu
        /// rows per entry, one for PortalId1 and one for PortalId2 if set; duplicates are skipped
        /// without a log entry.
        /// </summary>
        private static void CollectEbayFromWawi(JTLAccess jtlAccess)
        {
            try
            {
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    // The wawi connection is opened with the given access and nested inside the
                    // unicorn one, so rows are read from one database and written to the other.
                    DatabaseConnector.DoWith(wawi =>
                    {
                        List<VEbayPortalId> vEbayPortalIds = wawi.Select<VEbayPortalId>().Execute();

                        if (vEbayPortalIds != null)
                        {
                            foreach (VEbayPortalId vEbayPortalId in vEbayPortalIds)
                            {
                                // Each portal id column is tried on its own, so an empty or
                                // failing first id does not stop the second.
                                if (TextUtils.HasContent(vEbayPortalId.PortalId1))
                                {
                                    try
                                    {
                                        UPortalNeu uPortalNeu = new UPortalNeu
                                        {
                                            Ean = vEbayPortalId.Ean.Trim(),
                                            PortalId = vEbayPortalId.PortalId1.Trim(),
                                            Sync = false,
                                            Marketplace = vEbayPortalId.Marketplace
                                        };

                                        unicorn.Insert(uPortalNeu);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A duplicate PortalId1 is not logged, and PortalId2 of
                                        // this row is still tried.
                                        if (ex.InnerException == null || ex.InnerException.Message.Contains("doppelt") == false)
                                        {
                                            Log.Warning(ex);
                                        }
                                    }
                                }

                                // A duplicate here moves on to the next row; any other failure is
                                // logged, and the loop also continues.
                                if (TextUtils.HasContent(vEbayPortalId.PortalId2))
                                {
                                    try
                                    {
                                        UPortalNeu uPortalNeu = new UPortalNeu
                                        {
                                            Ean = vEbayPortalId.Ean.Trim(),
                                            PortalId = vEbayPortalId.PortalId2.Trim(),
                                            Sync = false,
                                            Marketplace = vEbayPortalId.Marketplace
                                        };

                                        unicorn.Insert(uPortalNeu);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex.InnerException != null && ex.InnerException.Message.Contains("doppelt"))
                                        {
                                            continue;
                                        }

                                        Log.Warning(ex);
                                    }
                                }
                            }
                        }
                    }, jtlAccess);
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Works like CollectEbayFromWawi for VAmazonPortalId rows, but only one portal id column
        /// is read per row.
        /// </summary>
        private static void CollectAmazonFromWawi(JTLAccess jtlAccess)
        {
            try
            {
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    DatabaseConnector.DoWith(wawi =>
                    {
                        // A null result skips the loop; an EAN that is null makes Trim throw,
                        // which is logged as a warning and the next row is processed.
                        List<VAmazonPortalId> vAmazonPortalIds = wawi.Select<VAmazonPortalId>().Execute();

                        if (vAmazonPortalIds != null)
                        {
                            foreach (VAmazonPortalId vAmazonPortalId in vAmazonPortalIds)
                            {
                                if (TextUtils.HasContent(vAmazonPortalId.PortalId1))
                                {
                                    try
                                    {
                                        UPortalNeu uPortalNeu = new UPortalNeu
                                        {
                                            Ean = vAmazonPortalId.Ean.Trim(),
                                            PortalId = vAmazonPortalId.PortalId1.Trim(),
                                            Sync = false,
                                            Marketplace = vAmazonPortalId.Marketplace
                                        };

                                        unicorn.Insert(uPortalNeu);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex.InnerException != null && ex.InnerException.Message.Contains("doppelt"))
                                        {
                                            continue;
                                        }

                                        Log.Warning(ex);
                                    }
                                }
                            }
                        }
                    }, jtlAccess);
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Sends stored EAN and portal-id pairs to the portal upload service in groups, keyed by
        /// the licence; without a licence key nothing is uploaded.
        /// </summary>
        public static void Upload()
        {
            try
            {
                // Stays empty if the licence database cannot be read, which then stops the upload
                // with a warning.
                string licenceKey = string.Empty;

                try
                {
                    DatabaseConnector.DoWith(licence =>
                    {
                        licenceKey = Lic.GetLicence(licence);
                    }, new LicenceLogin());
                }
                catch { }

                if (TextUtils.HasContent(licenceKey) == false)
                {
                    Log.Warning("Cant get licencekey");
                    return;
                }

                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    // Rows with Uploaded false, grouped by Split(10); each group is sent as one
                    // batch.
                    List<List<UPortalNeu>> portalUploadList = unicorn.Select<UPortalNeu>().Where(UPortalNeu.Columns.Uploaded, false).Execute().Split(10);

                    if (portalUploadList != null)
                    {
                        foreach (List<UPortalNeu> uPortalNeuList in portalUploadList)
                        {
                            // Each row becomes an entity with its EAN, marketplace and portal id,
                            // the last under the name portalkategorie.
                            List<PortalUploadBatchEntity> portalUploadBatchEntities = new List<PortalUploadBatchEntity>();

                            foreach (UPortalNeu uPortalNeu in uPortalNeuList)
                            {
                                try
                                {
                                    portalUploadBatchEntities.Add(new PortalUploadBatchEntity { ean = uPortalNeu.Ean, marketplace = uPortalNeu.Marketplace, portalkategorie = uPortalNeu.PortalId });
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }
                            }

                            // On success every row of the group is marked Sync true and saved; on
                            // error only a warning is written and the rows stay as they are.
                            PortalUploadTask.Sync(portalUploadBatchEntities, licenceKey,
                                success =>
                                {
                                    foreach (UPortalNeu uPortalNeu in uPortalNeuList)
                                    {
                                        uPortalNeu.Sync = true;
                                        unicorn.Update(uPortalNeu).Execute();
                                    }
                                }, error =>
                                {
                                    Log.Warning("Error on uploading portal id to database");
                                });

                            // Half a second between batches, so ten groups take at least five
                            // seconds in total.
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Shared loop behind the detection timers: reads all shops, loads each shop's settings,
        /// leaves out shops whose database is shutting down or that are inactive, and starts one
        /// thread per remaining shop that calls onShop with its own unicorn connector. The type
        /// argument only appears in log lines.
        /// </summary>
        private void ForEachShop(string type, Action<DatabaseConnector, UShop, ShopSettings> onShop)
        {
            // Checked before any database work, again in each loop below, so a stop set in the
            // middle of a run stops the remaining shops.
            if (stop)
            {
                Log.Verbose("Wawi service awaiting stop, aborted {0} Task", type);

                return;
            }

            Log.Verbose("{0} Timer elapsed", type);

            try
            {
                DatabaseConnector.DoWith(unicorn =>
                {
                    try
                    {
                        // All shops are read; Count is logged before the null check in the loop
                        // below.
                        List<UShop> shops = unicorn.Select<UShop>().Execute();

                        Log.Info("{0} Shops found", shops.Count);

                        List<UShop> activeShops = new List<UShop>();
                        Dictionary<UShop, ShopSettings> shopSettings = new Dictionary<UShop, ShopSettings>();

                        foreach (UShop shop in shops ?? new List<UShop>())
                        {
                            if (stop)
                            {
                                Log.Verbose("Wawi service awaiting stop, aborted {0} Task", type);
                                break;
                            }

                            // Settings are loaded one shop at a time inside this connector; the
                            // third argument is passed as false.
                            ShopSettings setting = SettingsConnector.LoadSettings(unicorn, shop, false);

                            try
                            {
                                // A shop whose wawi instance is in database shutdown is skipped;
                                // if that check throws, the error is only logged and the shop is
                                // handled normally.
                                if (ProcessUtils.GetDatabaseShutdown(setting.JtlAccess.Instance))
                                {
                                    Log.Verbose("Skip shop {0}, database was shutting down", shop.Name);

                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }

                            // Settings are stored before the active check, so inactive shops are
                            // also in the dictionary, though only active ones are passed on.
                            shopSettings[shop] = setting;

                            if (!setting.ShopAktiv)
                            {
                                Log.Info("{0} is not active", shop);
                                continue;
                            }

                            activeShops.Add(shop);
                        }

                        // The second loop checks stop and the database shutdown state again,
                        // because either can change while the first loop loads settings.
                        foreach (UShop shop in activeShops ?? new List<UShop>())
                        {
                            Log.Verbose("Adding Tasks for {0}", shop);

                            if (stop)
                            {
                                Log.Verbose("Wawi service awaiting stop, aborted {0} Task", type);
                                break;
                            }

                            try
                            {
                                // Get with a new ShopSettings as default guards against a shop
                                // missing from the dictionary.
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

                            // One thread per shop runs the callback, and ForEachShop returns
                            // without waiting for them; callbacks for different shops therefore
                            // run at the same time, which is why shared state in the callbacks is
                            // locked.
                            new Thread(() =>
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    // Every callback gets its own unicorn connector, because the
                                    // callback thread may still be running after the enclosing
                                    // DoWith has returned.
                                    DatabaseConnector.DoWithUnicorn(shopUnicorn => onShop(shopUnicorn, shop, shopSettings.Get(shop, new ShopSettings())));
                                }, false);
                            }).Start();
                        }
                    }
                    catch (DatabaseException ex)
                    {
                        Log.Error(ex);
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
        /// Stores the exit code in ServiceBase.ExitCode and then ends the process with the same
        /// code.
        /// </summary>
        public static void ExitEnvironment(WawiService wawiService, int exitCode = 0)
        {
            wawiService.ExitCode = exitCode;

            ExitEnvironment(exitCode);
        }

        /// <summary>
        /// Ends the process through Environment.Exit, so finally blocks on other threads do not
        /// run.
        /// </summary>
        public static void ExitEnvironment(int exitCode = 0)
        {
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Environment.FailFast ends the process at once without running finally blocks or
        /// finalizers and writes the message to the Windows event log.
        /// </summary>
        public static void ExitEnvironment(string exitMessage)
        {
            Environment.FailFast(exitMessage);
        }
    }
}
