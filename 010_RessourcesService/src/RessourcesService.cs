/*
 * Runs a Windows service that keeps three recurring jobs going on System.Timers timers: a periodic
 * process and database health check, a routine that asks ProcessUtils to kill RessourcesService
 * processes other than the current one, and an hourly self-restart. Main loads settings and
 * licence data, installs a process-wide handler for unhandled exceptions and hands a new instance
 * to ServiceBase.Run. The constructor reads an optional parameters.json that sits beside the
 * assembly. OnStart first tears down any timers and threads left from an earlier start, copies the
 * application settings into shared request options, and then starts the worker threads, each of
 * which only registers its timer through AddTimer. The volatile stop flag is set by OnStop and
 * read by the timer callbacks, and awaitingRestart makes OnStop launch a restart batch once
 * teardown is done.
 */
using System;
using System.Collections.Generic;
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
using System.Timers;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Utils;
using Timer = System.Timers.Timer;

namespace RessourcesService
{
    /// <summary>
    /// Service host class. The ServiceName set in the constructor is the name under which the
    /// service control manager starts and stops it.
    /// </summary>
    public class RessourcesService : ServiceBase
    {
        /// <summary>
        /// Holds every timer that AddTimer creates, and all access to it locks on the list itself.
        /// OnStart stops and disposes the entries left from a previous start and then clears the
        /// list. OnStop disposes the timers but leaves them in the list until the next OnStart.
        /// AddTimer recreates the list if it is null.
        /// </summary>
        private volatile List<Timer> timers = new List<Timer>();
        /// <summary>
        /// OnStart sets this to false, and OnStop or the hourly restart callback sets it to true.
        /// Each timer callback reads it at the start of a tick.
        /// </summary>
        private volatile bool stop;
        /// <summary>
        /// Only the hourly restart callback sets this, just before it calls OnStop. OnStop then
        /// launches the restart batch. Nothing in the class sets it back to false.
        /// </summary>
        private volatile bool awaitingRestart;
        /// <summary>
        /// Each worker thread ends as soon as it has registered its timer. The recurring work is
        /// done by the timers and not by these threads, so the 15-second Join in OnStart and OnStop
        /// normally returns at once.
        /// </summary>
        private volatile Thread threadRessources;
        private volatile Thread threadCloseDuplicateApplications;
        private volatile Thread threadRestartApplication;
        /// <summary>
        /// Loaded in OnStart. It can stay null when loading fails. In that case the check interval
        /// falls back to 15 seconds, the wait threshold falls back to 80 ms, and duplicate checking
        /// stays switched on.
        /// </summary>
        private volatile ApplicationSettings applicationSettings;
        /// <summary>
        /// Built once in the constructor, from parameters.json or from null when the file is
        /// missing or unreadable. Its NoShutdown value is passed to each process check.
        /// </summary>
        private volatile CoreParameter coreParameter;

        /// <summary>
        /// Process entry point. appSettings is loaded before the handler is installed because the
        /// handler lambda captures this same variable. When the handler's own reload throws, it
        /// keeps using the startup value. Both lookups swallow every exception, so a failing
        /// database or licence read does not stop the service from being run.
        /// </summary>
        public static void Main()
        {
            ApplicationSettings appSettings = null;
            try
            {
                DatabaseConnector.DoWith(unicorn =>
                {
                    appSettings = SettingsConnector.LoadSettings(unicorn);
                }, new UnicornLogin());
            }
            catch
            {
                // noop
            }

            try
            {
                DatabaseConnector.DoWith(licence =>
                {
                    // The Raygun identity is filled only when the licence e-mail has content.
                    // FullName is composed as "firm (owner), KdNr: number" from the licence
                    // record.
                    if (TextUtils.HasContent(Draderel.Licence.Lic.GetEMail(licence), false))
                    {
                        Raygun.EMail = Draderel.Licence.Lic.GetEMail(licence);
                        Raygun.Identifier = Draderel.Licence.Lic.GetLicence(licence);
                        Raygun.FullName = string.Format("{0} ({1}), KdNr: {2}", Draderel.Licence.Lic.GetFirma(licence), Draderel.Licence.Lic.GetInhaber(licence), Draderel.Licence.Lic.GetKdNr(licence));
                    }
                }, new Draderel.Common.Database.Licence.LicenceLogin());
            }
            catch
            {
                // noop
            }

            // Last-chance handler for the whole process. Socket errors are classified by pinging
            // an external host. Thread abort and interrupt exceptions return quietly. Missing
            // files trigger a warning mail and exit. An InvalidOperationException that mentions
            // enumeration switches off image sorting. Any other exception is logged and sent to
            // Raygun.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // This is an exact type comparison, so subclasses of SocketException do not match
                // here and fall through to the generic logging branch at the end.
                if (args.ExceptionObject.GetType() == typeof(SocketException))
                {
                    IPStatus ipStatus = IPStatus.Unknown;

                    try
                    {
                        // Up to four pings, each with a 500 ms timeout, choose the log message. If
                        // any of the first three succeeds, the internet is reachable, so the
                        // socket target is logged as an unreachable server. If all four fail, a
                        // missing internet connection is logged instead.
                        Ping ping = new Ping();
                        PingReply reply = ping.Send("google.de", 500);
                        if (reply != null)
                        {
                            ipStatus = reply.Status;
                        }
                    }
                    catch
                    {
                    }

                    if (ipStatus == IPStatus.Success)
                    {
                        string message = "unknown";
                        try
                        {
                            SocketException socketException = args.ExceptionObject as SocketException;
                            if (socketException != null)
                            {
                                message = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]", string.Empty);
                            }
                        }
                        catch
                        {
                        }

                        Log.Warning("RessourcesService", "Server was unreachable: " + message);
                        return;
                    }

                    // This is the second attempt. A ping that throws leaves ipStatus at its
                    // previous value, so the result still reads as a failure.
                    try
                    {
                        Ping ping = new Ping();
                        PingReply reply = ping.Send("google.de", 500);
                        if (reply != null)
                        {
                            ipStatus = reply.Status;
                        }
                    }
                    catch
                    {
                    }

                    if (ipStatus != IPStatus.Success)
                    {
                        try
                        {
                            Ping ping = new Ping();
                            PingReply reply = ping.Send("google.de", 500);
                            if (reply != null)
                            {
                                ipStatus = reply.Status;
                            }
                        }
                        catch
                        {
                        }

                        // This checks the third attempt. A success here logs the server message in
                        // the else branch below.
                        if (ipStatus != IPStatus.Success)
                        {
                            try
                            {
                                Ping ping = new Ping();
                                PingReply reply = ping.Send("google.de", 500);
                                if (reply != null)
                                {
                                    ipStatus = reply.Status;
                                }
                            }
                            catch
                            {
                            }

                            // Reached after the fourth attempt. If only this attempt succeeds,
                            // control skips both log calls and goes straight to the final return.
                            if (ipStatus != IPStatus.Success)
                            {
                                // no internet connection
                                Log.Warning("RessourcesService", "No connection to the Internet is currently available.");
                                return;
                            }
                        }
                        else
                        {
                            string message = "unknown";
                            try
                            {
                                SocketException socketException = args.ExceptionObject as SocketException;
                                if (socketException != null)
                                {
                                    message = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]", string.Empty);
                                }
                            }
                            catch
                            {
                            }

                            Log.Warning("RessourcesService", "Server was unreachable: " + message);
                            return;
                        }
                    }
                    else
                    {
                        string message = "unknown";
                        try
                        {
                            SocketException socketException = args.ExceptionObject as SocketException;
                            if (socketException != null)
                            {
                                message = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]", string.Empty);
                            }
                        }
                        catch
                        {
                        }

                        Log.Warning("RessourcesService", "Server was unreachable: " + message);
                        return;
                    }

                    return;
                }

                // Thread abort and interrupt exceptions end the handler without logging or
                // reporting anything.
                if (args.ExceptionObject is ThreadAbortException)
                {
                    Thread.ResetAbort();
                    return;
                }

                if (args.ExceptionObject is ThreadInterruptedException)
                {
                    Thread.ResetAbort();
                    return;
                }

                // Missing program files. The handler logs a warning, reloads the settings to get
                // the current warning address, mails manual-update instructions in German, and
                // ends the process with exit code 0. If the reload throws, the settings from Main
                // are used. If no settings exist at all, no mail is sent.
                if (args.ExceptionObject is FileNotFoundException)
                {
                    Log.Warning("Some files are missing, please update unicorn 2 manually: update-guide.example/manuellupdaten");
                    try
                    {
                        DatabaseConnector.DoWith(unicorn =>
                        {
                            appSettings = SettingsConnector.LoadSettings(unicorn);
                        }, new UnicornLogin());
                    }
                    catch
                    {
                        // noop
                    }

                    // send email
                    if (appSettings != null)
                    {
                        try
                        {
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
                            stringBuilder.AppendLine(string.Format("3. Updaten Sie unicorn 2 nach folgender Anleitung: http://update-guide.example/manuellupdaten"));
                            stringBuilder.AppendLine(string.Format(string.Empty));
                            stringBuilder.AppendLine(string.Format("Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden."));
                            stringBuilder.AppendLine(string.Format(string.Empty));
                            stringBuilder.AppendLine(string.Format("Mit freundlichen Grüßen"));
                            stringBuilder.AppendLine(string.Format("und den besten Wünschen,"));
                            stringBuilder.AppendLine(string.Format(string.Empty));
                            stringBuilder.AppendLine(string.Format("Northwind Team"));
                            body = stringBuilder.ToString();

                            List<string> recipients = new List<string>();
                            // Recipient parsing. A value holding two addresses, each followed by
                            // ';', splits into three parts. The empty last part has no '@' and is
                            // dropped, and the other two are trimmed. A value without ';' is added
                            // as it is, untrimmed and unchecked. A null value throws at Contains,
                            // and the catch below then skips sending.
                            if (appSettings.MailWarningMail.Contains(";"))
                            {
                                foreach (string address in appSettings.MailWarningMail.Split(';'))
                                {
                                    if (address.Contains("@"))
                                    {
                                        recipients.Add(address.Replace(";", string.Empty).Trim());
                                    }
                                }
                            }
                            else
                            {
                                recipients.Add(appSettings.MailWarningMail);
                            }

                            // Sends plain text only, because textHtml stays empty. Any error from
                            // Send is swallowed by the catch below.
                            Mailer mailer = new Mailer
                            {
                                from = "noreply@northwind-team.example",
                                to = recipients,
                                subject = "unicorn 2 - bitte manuell updaten!",
                                textHtml = string.Empty,
                                textPlain = body,
                                server = "mailout.northwind-team.example",
                                port = 587,
                                login = "<SMTP_LOGIN>",
                                pass = "<SMTP_PASSWORD>"
                            };
                            mailer.Send();
                        }
                        catch
                        {
                            // noop
                        }
                    }

                    // The process ends whether or not the mail went out.
                    ExitEnvironment(0);
                    return;
                }

                if (args.ExceptionObject is InvalidOperationException)
                {
                    InvalidOperationException ioe = null;
                    ExceptionUtils.DoCatched(() =>
                    {
                        ioe = args.ExceptionObject as InvalidOperationException;
                    }, false, Log.LogLevel.Verbose);

                    try
                    {
                        // ToLower makes the "enumeration" match case-insensitive. On a match, the
                        // settings are reloaded, SortImages is set to false, and the result is
                        // saved under the "Core" key. Any other InvalidOperationException is
                        // neither logged nor reported.
                        if (ioe != null && ioe.Message.ToLower().Contains("enumeration"))
                        {
                            // disable sorting images
                            DatabaseConnector.DoWith(unicorn =>
                            {
                                appSettings = SettingsConnector.LoadSettings(unicorn);
                                if (appSettings != null)
                                {
                                    appSettings.SortImages = false;
                                    SettingsConnector.SaveSettings(unicorn, "Core", appSettings, true);
                                }
                            }, new UnicornLogin());
                        }
                    }
                    catch
                    {
                        // noop
                    }
                }
                else
                {
                    // Every remaining exception type is logged at the highest level and sent to
                    // Raygun. An exception object that is not an Exception becomes null through
                    // the as-cast.
                    Log.Wtf("RessourcesService", "Unhandled Exception");
                    Log.Wtf(args.ExceptionObject as Exception);
                    Raygun.Send(args.ExceptionObject as Exception);
                }
            };

            // Run blocks for as long as the service is hosted. Errors from it are logged, database
            // errors at error level and everything else at the highest level, and then rethrown.
            Log.Method();
            try
            {
                Log.Info("Running ressources service");
                Run(new RessourcesService());
            }
            catch (DatabaseException databaseException)
            {
                Log.Error(databaseException);
                throw;
            }
            catch (Exception ex)
            {
                Log.Wtf(ex);
                throw;
            }
        }

        /// <summary>
        /// Sets the service name and loads parameters.json from the directory of the executing
        /// assembly. Any I/O or JSON error is logged as a warning and leaves coreParameterFile
        /// null, so CoreParameter is still constructed.
        /// </summary>
        public RessourcesService()
        {
            Log.Method();
            Log.Info("Creating ressources service");
            ServiceName = "draderelressources";

            CoreParameterFile coreParameterFile = null;
            try
            {
                // Location is an empty string for assemblies loaded from bytes, which is why both
                // the path and its directory are checked for content before use.
                string codeBase = Assembly.GetExecutingAssembly().Location;
                if (!string.IsNullOrEmpty(codeBase))
                {
                    string path = Path.GetDirectoryName(codeBase);
                    if (!string.IsNullOrEmpty(path))
                    {
                        string coreParameterFilePath = Path.Combine(path, "parameters.json");
                        if (File.Exists(coreParameterFilePath))
                        {
                            string coreParameterFileContent = new StreamReader(coreParameterFilePath).ReadToEnd();
                            coreParameterFile = JsonConvert.DeserializeObject<CoreParameterFile>(coreParameterFileContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Could not load parameter file: {0}", ex.Message);
                Log.Warning(ex);
            }

            coreParameter = new CoreParameter(coreParameterFile);
            Log.Info("Created ressources service");
        }

        /// <summary>
        /// Start sequence: refuse to run beside the GUI, dispose timers and threads from an earlier
        /// start, apply the stored settings, then create and start the worker threads. Because of
        /// the teardown at the top, a second call replaces the previous timers instead of adding to
        /// them.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Log.Method(args.Select(s => (object)s).ToArray());
            Log.Info("Starting ressources service");

            // Resetting the flag lets timer callbacks work again after an earlier OnStop,
            // including the hourly self-restart path.
            stop = false;
            // Environment.Exit ends the process with code 5 at this point, so none of the setup
            // below runs while the GUI is open.
            if (GUIUtils.IsGuiRunning())
            {
                Log.Warning("Cant start service while GUI is running, close GUI first.");
                Environment.Exit(5);
            }

            try
            {
                // A second check one minute later: if the GUI was opened in the meantime, the
                // service stops itself through OnStop. Being a background thread, it does not keep
                // the process alive.
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Thread.Sleep(1000 * 60);
                    if (GUIUtils.IsGuiRunning())
                    {
                        Log.Info("GUI is running, stop ressources service now");
                        OnStop();
                    }
                }).Start();
            }
            catch
            {
                // noop
            }

            // stop services
            if (timers != null)
            {
                // Each Stop, Close and Dispose call is guarded separately, so a failure in one
                // still lets the others run. The list is then emptied, so the timers added below
                // are the only ones present.
                try
                {
                    lock (timers)
                    {
                        foreach (Timer timer in timers)
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                timer.Stop();
                            }, false, Log.LogLevel.Verbose);
                            ExceptionUtils.DoCatched(() =>
                            {
                                timer.Close();
                            }, false, Log.LogLevel.Verbose);
                            ExceptionUtils.DoCatched(() =>
                            {
                                timer.Dispose();
                            }, false, Log.LogLevel.Verbose);
                        }
                        ExceptionUtils.DoCatched(() =>
                        {
                            timers.Clear();
                        }, false, Log.LogLevel.Verbose);
                    }
                }
                catch
                {
                    // noop
                }
            }

            // Each previous worker thread gets up to 15 seconds to finish before Abort. The field
            // is then cleared, so the Generate methods below create fresh threads.
            if (threadCloseDuplicateApplications != null)
            {
                try
                {
                    threadCloseDuplicateApplications.Join(15 * 1000);
                    threadCloseDuplicateApplications.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    // noop
                }

                ExceptionUtils.DoCatched(() =>
                {
                    threadCloseDuplicateApplications = null;
                }, false, Log.LogLevel.Verbose);
            }

            if (threadRessources != null)
            {
                try
                {
                    threadRessources.Join(15 * 1000);
                    threadRessources.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    // noop
                }

                ExceptionUtils.DoCatched(() =>
                {
                    threadRessources = null;
                }, false, Log.LogLevel.Verbose);
            }

            if (threadRestartApplication != null)
            {
                try
                {
                    threadRestartApplication.Join(15 * 1000);
                    threadRestartApplication.Abort();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch
                {
                    // noop
                }

                ExceptionUtils.DoCatched(() =>
                {
                    threadRestartApplication = null;
                }, false, Log.LogLevel.Verbose);
            }

            // load master settings
            try
            {
                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    // A null result leaves every shared request option untouched and skips the
                    // save below.
                    applicationSettings = SettingsConnector.LoadSettings(unicorn);
                    if (applicationSettings != null)
                    {
                        try
                        {
                            // ProxyUtils receives the stored proxy. The host and port are logged
                            // only when it exposes a host afterwards.
                            ProxyUtils.DefaultProxy = applicationSettings.Proxy;
                            if (ProxyUtils.Host != null)
                            {
                                Log.Info("Using proxy {0}:{1}", ProxyUtils.Host, ProxyUtils.Port);
                            }
                        }
                        catch (Exception)
                        {
                            // noop
                        }

                        // Each ApiRequest option is set in its own guarded call. A value that
                        // Convert.ToInt32 rejects leaves only that option at its previous setting.
                        ExceptionUtils.DoCatched(() =>
                        {
                            ApiRequest.Timeout = Convert.ToInt32(applicationSettings.Timeout);
                        }, false, Log.LogLevel.Verbose);

                        ExceptionUtils.DoCatched(() =>
                        {
                            ApiRequest.ParallelConnectionLimit = Convert.ToInt32(applicationSettings.ParallelConnection);
                        }, false, Log.LogLevel.Verbose);

                        ExceptionUtils.DoCatched(() =>
                        {
                            ApiRequest.UseNagleAlgorithm = applicationSettings.UseNagleAlgorithm;
                        }, false, Log.LogLevel.Verbose);

                        ExceptionUtils.DoCatched(() =>
                        {
                            ApiRequest.Expect100Continue = applicationSettings.Expect100Continue;
                        }, false, Log.LogLevel.Verbose);

                        // These counts are forced to 8 and 3 whatever was stored. The settings are
                        // then written back through SaveSettingsWithoutDelete under the
                        // "RessourcesService" key.
                        applicationSettings.ThreadCount = 8;
                        applicationSettings.UploadThreadCount = 3;
                        ExceptionUtils.DoCatched(() =>
                        {
                            SettingsConnector.SaveSettingsWithoutDelete(unicorn, "RessourcesService", applicationSettings, true);
                        }, false, Log.LogLevel.Verbose);
                    }
                });
            }
            catch (KeyNotFoundException)
            {
                // Only these two exception types are caught here. Any other exception thrown while
                // loading leaves OnStart before any worker thread is started.
                Log.Error("No registry data found");
            }
            catch (DatabaseException databaseException)
            {
                Log.Error("Could not read upspeed setting / could not set modulos");
                Log.Error(databaseException);
            }

            // The order of the three generate-and-start pairs doesn't matter. Each thread only
            // registers one independent timer.
            GenerateThreadRessources();
            if (threadRessources != null)
            {
                Log.Info("Starting thread ressources");
                threadRessources.Start();
            }

            // Duplicate checking runs unless loaded settings switch it off. When no settings could
            // be loaded, it defaults to on.
            if (applicationSettings == null || applicationSettings.CheckForDuplicateApplications)
            {
                GenerateThreadCloseDuplicateApplications();
                if (threadCloseDuplicateApplications != null)
                {
                    Log.Info("Starting close duplicate applications");
                    threadCloseDuplicateApplications.Start();
                }
            }

            GenerateThreadRestartApplication();
            if (threadRestartApplication != null)
            {
                Log.Info("Starting thread restart application");
                threadRestartApplication.Start();
            }
        }

        /// <summary>
        /// Stop sequence: set the stop flag, dispose all timers, give each worker thread up to 15
        /// seconds before Abort, and optionally start the restart batch. Besides the service
        /// control manager, the GUI watcher in OnStart and the hourly restart timer also call this.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info("Stopping ressources service");
            Log.Method();

            ExceptionUtils.DoCatched(() =>
            {
                // Set first, so a timer tick that is already running sees the flag while teardown
                // proceeds.
                stop = true;
            }, false, Log.LogLevel.Verbose);

            // stop services
            try
            {
                Log.Info("Stopping timers");
                if (timers != null)
                {
                    // Unlike OnStart, this keeps the disposed timers in the list. The next OnStart
                    // disposes them again and clears the list.
                    lock (timers)
                    {
                        foreach (Timer timer in timers)
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                timer.Stop();
                            }, false, Log.LogLevel.Verbose);
                            ExceptionUtils.DoCatched(() =>
                            {
                                timer.Close();
                            }, false, Log.LogLevel.Verbose);
                            ExceptionUtils.DoCatched(() =>
                            {
                                timer.Dispose();
                            }, false, Log.LogLevel.Verbose);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // ressources
            try
            {
                if (threadRessources != null)
                {
                    threadRessources.Join(15 * 1000);
                }

                if (threadRessources != null)
                {
                    threadRessources.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                // noop
            }

            // close duplicate applications
            try
            {
                if (threadCloseDuplicateApplications != null)
                {
                    threadCloseDuplicateApplications.Join(15 * 1000);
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
            {
                // noop
            }

            // restart application
            try
            {
                if (threadRestartApplication != null)
                {
                    threadRestartApplication.Join(15 * 1000);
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
            {
                // noop
            }

            Log.Info("Stopped ressources service");

            // True only after the hourly restart callback, so a normal stop never relaunches
            // anything.
            if (awaitingRestart)
            {
                try
                {
                    Log.Info(string.Format("Restart ressources service ({0})...", UnicornInstance.InstanceName));
                    // The batch is created here if it doesn't exist yet, so the restart also works
                    // when nothing else has written it.
                    if (!File.Exists(ServiceUtils.RestartRessourcesServicePath))
                    {
                        // master maybe wasnt started yet
                        ExceptionUtils.DoCatched(ServiceUtils.CreateRestartRessourcesServiceBatch, false, Log.LogLevel.Verbose);
                    }

                    // The batch runs as its own process, independent of this service's shutdown.
                    Process proc = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.CreateNoWindow = false;
                    startInfo.FileName = ServiceUtils.RestartRessourcesServicePath;
                    startInfo.LoadUserProfile = false;
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.Verb = "runas";
                    proc.StartInfo = startInfo;
                    proc.Start();
                }
                catch (Exception)
                {
                    // noop
                }
            }
        }

        /// <summary>
        /// TestStart and TestStop let a caller drive the protected lifecycle methods directly,
        /// without the service control manager.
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
        /// Static, so all instances share it. It starts one hour in the past so that the very first
        /// ressources tick passes the 15-second throttle.
        /// </summary>
        private static DateTime lastRessourcesCheck = DateTime.Now.AddHours(-1);
        /// <summary>
        /// Serialises ressources checks, whose timer ticks can overlap.
        /// </summary>
        private static readonly object ressourcesCheckLocker = new object();

        /// <summary>
        /// Creates a repeating timer that runs action every intervall milliseconds and keeps it in
        /// timers so that OnStart and OnStop can dispose it. An interval of zero or less adds
        /// nothing. With executeNow, the action also runs once at once instead of waiting for the
        /// first interval.
        /// </summary>
        private void AddTimer(int intervall, Action action, bool executeNow = false)
        {
            if (intervall > 0)
            {
                Timer timer = new Timer(intervall)
                {
                    AutoReset = true
                };
                // Elapsed is raised on thread-pool threads, so ticks can overlap when an action
                // runs longer than the interval.
                timer.Elapsed += (sender, args) =>
                {
                    action.Invoke();
                };

                if (timers == null)
                {
                    timers = new List<Timer>();
                }
                // The timer is started while the lock is held, so a concurrent teardown either
                // sees it in the list or runs before it exists.
                lock (timers)
                {
                    timers.Add(timer);
                    timer.Start();
                }

                // run now
                if (executeNow)
                {
                    // The immediate run uses its own foreground thread, so the registering thread
                    // doesn't wait for it.
                    new Thread(() =>
                    {
                        action.Invoke();
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Creates, but doesn't start, the thread that registers the hourly restart timer.
        /// </summary>
        private void GenerateThreadRestartApplication()
        {
            try
            {
                threadRestartApplication = new Thread(() =>
                {
                    Log.Info("Started thread restart application");

                    // 1000 * 60 * 60 is 3,600,000 ms, one hour. Setting stop before OnStop makes
                    // any tick that is still queued return at once.
                    AddTimer(1000 * 60 * 60, () =>
                    {
                        if (stop)
                        {
                            return;
                        }

                        try
                        {
                            Log.Info("Automatically restart service in max. 60 seconds");
                            stop = true;
                            awaitingRestart = true;
                            OnStop();
                        }
                        catch
                        {
                            // noop
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread restart application");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Creates the thread that registers the duplicate-process timer. The first check runs
        /// immediately because executeNow is true.
        /// </summary>
        private void GenerateThreadCloseDuplicateApplications()
        {
            try
            {
                threadCloseDuplicateApplications = new Thread(() =>
                 {
                     int checkMinutes = 5;
                     // The interval comes from CoreParameter.Minutes with 5 minutes.
                     AddTimer(CoreParameter.Minutes(checkMinutes), () =>
                      {
                          if (stop)
                          {
                              threadCloseDuplicateApplications.Abort();
                          }

                          try
                          {
                              // Random.Next(1, 120) excludes the upper bound, so the kill happens
                              // between 1 and 119 seconds after each tick.
                              Thread.Sleep(new Random().Next(1, 2 * 60) * 1000);

                              try
                              {
                                  // close all other RessourcesService processes except the current one
                                  Process currentProcess = Process.GetCurrentProcess();
                                  // The current process id is passed as the exclusion list, so
                                  // this instance is never among the processes killed.
                                  if (currentProcess.Id > 0)
                                  {
                                      ProcessUtils.KillProcesses("RessourcesService", new List<int> { currentProcess.Id });
                                  }
                              }
                              catch
                              {
                                  // noop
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

        /// <summary>
        /// Creates the thread that registers the periodic resource and database check.
        /// </summary>
        private void GenerateThreadRessources()
        {
            try
            {
                threadRessources = new Thread(() =>
                {
                    Log.Info("Started thread ressources");

                    // The interval is CheckProcessIntervallInSeconds times 1000, so 30 becomes
                    // 30,000 ms. Without settings it is 15,000 ms. A result of zero or less
                    // creates no timer at all.
                    AddTimer(
                        Convert.ToInt32(applicationSettings != null ? applicationSettings.CheckProcessIntervallInSeconds * 1000 : 15 * 1000),
                        () =>
                        {
                            if (stop)
                            {
                                threadRessources.Abort();
                            }

                            try
                            {
                                // The lock plus the timestamp form a throttle. With a 10-second
                                // interval, a tick at 0 s runs, the tick at 10 s returns because
                                // the last check is within 15 seconds, and the tick at 20 s runs
                                // again.
                                lock (ressourcesCheckLocker)
                                {
                                    try
                                    {
                                        if (lastRessourcesCheck >= DateTime.Now.AddSeconds(-15))
                                        {
                                            return;
                                        }
                                        // The timestamp is taken before the work starts, so a long
                                        // check still counts from its start time.
                                        lastRessourcesCheck = DateTime.Now;

                                        ExceptionUtils.DoCatched(() =>
                                        {
                                            // Errors from the process check are logged verbosely
                                            // and don't prevent the database checks below.
                                            ProcessUtils.CheckProcess(true, coreParameter.NoShutdown);
                                        }, false, Log.LogLevel.Verbose);

                                        try
                                        {
                                            // The master login reuses the database name of the
                                            // normal Unicorn login.
                                            ILogin unicornMaster = new RegistryMasterLogin
                                            {
                                                Database = new UnicornLogin().Database
                                            };

                                            DatabaseConnector.DoWith(unicorn =>
                                            {
                                                // 80 ms is used when no settings are loaded.
                                                // Otherwise WaitingTaskDetectFromMs is passed to
                                                // every CheckDatabase call in this tick.
                                                int waitingTimeMs = 80;
                                                if (applicationSettings != null)
                                                {
                                                    waitingTimeMs = Convert.ToInt32(applicationSettings.WaitingTaskDetectFromMs);
                                                }

                                                // check unicorn 
                                                ExceptionUtils.DoCatched(() =>
                                                {
                                                    DatabaseUtils.CheckDatabase(
                                                        unicorn,
                                                        unicornMaster,
                                                        waitingTimeMs);
                                                }, false, Log.LogLevel.Verbose);

                                                // check the databases of all active shops
                                                List<UShop> shops = UShop.GetActiveShops(unicorn, true);
                                                // Each active shop is checked on its own connection.
                                                // A failure while loading settings or connecting is
                                                // logged verbosely, and the loop moves on to the
                                                // next shop.
                                                foreach (UShop shop in shops)
                                                {
                                                    try
                                                    {
                                                        ShopSettings settings = Draderel.Common.Database.Unicorn.SettingsConnector.LoadSettings(unicorn, shop, false);
                                                        DatabaseConnector wawi = new DatabaseConnector();
                                                        wawi.Connect(settings.JtlAccess, false);
                                                        // The check is wrapped separately so that Disconnect
                                                        // still runs when CheckDatabase throws.
                                                        ExceptionUtils.DoCatched(() =>
                                                        {
                                                            DatabaseUtils.CheckDatabase(
                                                                wawi,
                                                                settings.JtlAccess,
                                                                waitingTimeMs);
                                                        }, false, Log.LogLevel.Verbose);
                                                        wawi.Disconnect();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Verbose(ex);
                                                    }
                                                }
                                            }, unicornMaster);

                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Verbose(ex);
                                        }
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        Thread.ResetAbort();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached only for exceptions that escape the inner handlers, for
                                // example while acquiring the lock.
                                Log.Error("Error on adding task to TaskExecutor");
                                Log.Error(ex);
                            }

                        }, false);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate thread ressources");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Records the exit code on the service instance, then ends the process with that same code
        /// through Environment.Exit.
        /// </summary>
        public static void ExitEnvironment(RessourcesService ressourcesService, int exitCode = 0)
        {
            ressourcesService.ExitCode = exitCode;
            ExitEnvironment(exitCode);
        }
        public static void ExitEnvironment(int exitCode = 0)
        {
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Environment.FailFast ends the process immediately with the given message, skipping
        /// finally blocks and pending finalizers.
        /// </summary>
        public static void ExitEnvironment(string exitMessage)
        {
            Environment.FailFast(exitMessage);
        }
    }
}
