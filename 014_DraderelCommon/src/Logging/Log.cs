/*
 * Gives the application one static entry point for logging and fans each message out to a group of
 * providers. The static constructor builds a LoggerGroup and reads the live-logging flag and log
 * path from the database settings. It then adds console, file, JSON text, Raygun and, outside
 * installers, database providers in that order, wraps the group in a Logger and hooks unhandled
 * AppDomain exceptions. The public level methods check that this Logger exists and forward to it,
 * adding marketplace, shop id and shop name where given. Socket failures that reach the
 * unhandled-exception hook are classified by pinging an external host before a warning is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Common.Logging {
    public static class Log {
        /// <summary>
        /// Assigned once in the static constructor to a new Logger, so it is null only while that
        /// constructor runs before the assignment.
        /// </summary>
        private static readonly Logger log;
        /// <summary>
        /// Marks that the live-logging setting has been read, whether the read succeeded or threw.
        /// </summary>
        private static readonly bool writeLiveChecked;
        /// <summary>
        /// Taken from ApplicationSettings.LiveLogging and handed to the Logger constructor; stays
        /// false when the settings are null or cannot be loaded.
        /// </summary>
        private static bool writeLive;

        /// <summary>
        /// Holds the same LoggerGroup the static Logger writes into.
        /// </summary>
        public static LogProvider Provider { get; private set; }

        /// <summary>
        /// Values follow declaration order, Transaction being 0 and Wtf 7, so providers can filter
        /// with &gt;=; DatabaseProvider, for example, stores messages at Warning (4) or above.
        /// </summary>
        public enum LogLevel {
            Transaction,
            Verbose,
            Update,
            Info,
            Warning,
            Error,
            Exception,
            Wtf,
            Never = -1, // below every level, so no provider logs it
        }

        #region Constructor / Destructor
        /// <summary>
        /// Runs once, on first use of Log. Each provider is added in its own try block, so a
        /// failing constructor only skips that provider, and the failure is reported through log to
        /// the providers already added.
        /// </summary>
        static Log() {
            bool installer = false;
            try {
                // GetEntryAssembly can return null, for example when the process was started from
                // unmanaged code; the resulting exception is swallowed and installer stays false.
                installer = Assembly.GetEntryAssembly().FullName.Contains("Installer");
            } catch { }
            LoggerGroup loggerGroup = new LoggerGroup();
            Provider = loggerGroup;

            if (!writeLiveChecked) {
                try {
                    // Any exception during this settings read leaves writeLive at false.
                    DatabaseConnector.DoWith(unicorn =>
                    {
                        ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                        if (settings != null)
                            writeLive = settings.LiveLogging;
                    }, new UnicornLogin());

                    writeLiveChecked = true;
                }
                catch (Exception e) {
                    writeLiveChecked = true;
                    // log is not assigned yet at this point, so this warning returns without being
                    // written anywhere.
                    Log.Warning(e);
                }
            }

            // Created before any provider is added so that the failures below can be reported
            // through it.
            log = new Logger(loggerGroup, null, writeLive);
            try {
                loggerGroup.Providers.Add(new ConsoleProvider());
            } catch (Exception e) {
                log.Error("Could not add ConsoleProvider: {0}", e);
            }

            try {
                // Defaults to the machine-wide application data folder; a LogPath from the
                // settings replaces it, and a failed settings read keeps the default.
                string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                try {
                    DatabaseConnector.DoWith(unicorn => {
                        ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                        if (settings != null) {
                            logPath = settings.LogPath;
                        }
                    }, new UnicornLogin());
                } catch { }
                // JsonTxtProvider gets the base folder itself, while the FileProvider gets the
                // full file path built next.
                JsonTxtProvider.LogPath = logPath;
                // The file sits under the log path in a fixed two-level subfolder, then the folder
                // from UnicornInstance.GetInstanceNameOrElse with LocalFolder as fallback. It is
                // named after the entry assembly plus a start timestamp down to ten-thousandths of
                // a second, e.g. Filelog-Shop-<yyyy.MM.dd-HH.mm.ss.ffff>.log for Shop.exe, so each
                // process start writes a new file.
                string path = Path.Combine(logPath, "telmevik software", "unicorn 2", UnicornInstance.GetInstanceNameOrElse(Draderel.Utils.UnicornEnvironment.LocalFolder), string.Format("Filelog-{0}-{1:yyyy.MM.dd-HH.mm.ss.ffff}.log", Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location), DateTime.Now));
                loggerGroup.Providers.Add(new FileProvider(path));
            } catch (Exception e) {
                log.Error("Could not add FileProvider: {0}", e);
            }

            try {
                loggerGroup.Providers.Add(new JsonTxtProvider());
            } catch (Exception e) {
                log.Error("Could not add SqLiteProvider: {0}", e);
            }

            try {
                loggerGroup.Providers.Add(new RaygunProvider());
            } catch (Exception e) {
                log.Error("Could not add RaygunProvider: {0}", e);
            }

            // Installer processes get no DatabaseProvider, so nothing they log reaches tLastError
            // or the ULog table.
            if (!installer) {
                try {
                    loggerGroup.Providers.Add(new DatabaseProvider());
                }
                catch (Exception e) {
                    log.Error("Could not add DatabaseProvider: {0}", e);
                }
            }
            // Runs for any exception that no catch block handled in this AppDomain; it only
            // reports the exception and cannot stop the process from ending.
            AppDomain.CurrentDomain.UnhandledException += (sender, eo) => {
                // The type must match exactly, so subclasses of SocketException take the generic
                // error path below. The host is pinged up to four times with a 500 ms timeout
                // each; a success on any of the first three attempts logs the server as
                // unreachable with the error code, and four failures in a row log that no Internet
                // connection is available.
                if (eo.ExceptionObject.GetType() == typeof(SocketException)) {
                    // Stays Unknown when Send throws or returns null, which counts as a failed
                    // attempt.
                    IPStatus status = IPStatus.Unknown;
                    try {
                        Ping ping = new Ping();
                        PingReply reply = ping.Send("google.de", 500);
                        if (reply != null)
                            status = reply.Status;
                    } catch { }

                    if (status == IPStatus.Success) {
                        string errorCode = "unknown";
                        try {
                            var e = eo.ExceptionObject as SocketException;
                            if (e != null) {
                                // The pattern removes every character except digits and - ? + . :
                                // so a message such as "code 42: retry." becomes "42:.", keeping
                                // only the numeric parts of the text.
                                errorCode = Regex.Replace(e.Message, @"[^-?\d+\.\:]", String.Empty);
                            }
                        } catch { }
                        // Reaching the outside host means the local network works, so the socket
                        // error is reported as the server being unreachable.
                        log.Warning("UserInterface", "Server was unreachable: " + errorCode);
                    } else {
                        // Second attempt; each retry runs only while every earlier attempt has
                        // failed.
                        try {
                            Ping ping = new Ping();
                            PingReply reply = ping.Send("google.de", 500);
                            if (reply != null)
                                status = reply.Status;
                        } catch { }

                        if (status != IPStatus.Success) {
                            try {
                                Ping ping = new Ping();
                                PingReply reply = ping.Send("google.de", 500);
                                if (reply != null)
                                    status = reply.Status;
                            }
                            catch { }

                            if (status != IPStatus.Success) {
                                try {
                                    Ping ping = new Ping();
                                    PingReply reply = ping.Send("google.de", 500);
                                    if (reply != null)
                                        status = reply.Status;
                                }
                                catch { }
                                if (status != IPStatus.Success) {
                                    log.Warning("UserInterface", "No connection to the Internet is currently available.");
                                }
                            } else {
                                string errorCode = "unknown";
                                try {
                                    var e = eo.ExceptionObject as SocketException;
                                    if (e != null) {
                                        errorCode = Regex.Replace(e.Message, @"[^-?\d+\.\:]", String.Empty);
                                    }
                                }
                                catch { }
                                log.Warning("UserInterface", "Server was unreachable: " + errorCode);
                            }
                        } else {
                            string errorCode = "unknown";
                            try {
                                var e = eo.ExceptionObject as SocketException;
                                if (e != null) {
                                    errorCode = Regex.Replace(e.Message, @"[^-?\d+\.\:]", String.Empty);
                                }
                            }
                            catch { }
                            log.Warning("UserInterface", "Server was unreachable: " + errorCode);
                        }
                    }
                } else {
                    // Any other exception object is sent to Raygun and then logged as an error; if
                    // the object is not an Exception, the event args' text is logged instead.
                    Raygun.Send(eo.ExceptionObject as Exception);
                    var ex = eo.ExceptionObject as Exception;
                    log.Error("Unhandled Exception in AppDomain");
                    if (ex != null)
                        log.Error(ex);
                    else
                        log.Error(eo.ToString());
                }
            };
        }
        #endregion

        /// <summary>
        /// Composite provider that keeps its providers in insertion order; being a LogProvider
        /// itself, it lets a single Logger drive the whole chain.
        /// </summary>
        private class LoggerGroup : LogProvider {
            private readonly List<LogProvider> providerList = new List<LogProvider>();

            #region Members
            public List<LogProvider> Providers {
                get { return this.providerList; }
            }
            #endregion

            #region Handle
            /// <summary>
            /// Each provider receives the original message rather than the previous provider's
            /// result, but a null result ends the loop before the next provider; the last result is
            /// returned. A provider that throws is skipped and msg keeps its value, so the chain
            /// continues, and with no providers the input message comes back unchanged.
            /// </summary>
            protected override LogMessage OnHandle(LogMessage message, bool writeLive = false) {
                LogMessage msg = message;
                foreach (var provider in this.providerList) {
                    if (msg == null) break;
                    try {
                        msg = provider.Handle(message, writeLive);
                    } catch (Exception) { }
                }

                return msg;
            }
            #endregion
        }

        #region Methods

        /// <summary>
        /// Writes one Info line per loaded assembly between two marker lines. Names are matched by
        /// case-sensitive substring, so an assembly named e.g. MySystemTools is skipped as well,
        /// and an assembly whose name or version cannot be read is skipped silently.
        /// </summary>
        public static void LogAssemblies() {
            Log.Info("-----Loaded Assemblies-----");
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                try {
                    var assemblyName = assembly.GetName().Name;
                    if (assemblyName.Contains("Microsoft"))
                        continue;
                    if (assemblyName.Contains("System"))
                        continue;
                    if (assemblyName.Contains("mscorlib"))
                        continue;
                    if (assemblyName.Contains("vshost"))
                        continue;
                    LogAssembly(assembly);
                }
                catch (Exception) { }
            }
            Log.Info("-----Loaded Assemblies-----");
        }

        public static void LogAssembly(Assembly assembly) {
            var version = assembly.GetName().Version;
            DateTime buildDate = new DateTime(2000, 1, 1).Add(new TimeSpan(TimeSpan.TicksPerDay * version.Build + // days since 1 January 2000
                                                     TimeSpan.TicksPerSecond * 2 * version.Revision)); // seconds since midnight, (multiply by 2 to get original)
            Log.Info("{0} build on {1:yyyy.MM.dd-HH.mm.ss}", assembly.GetName().Name, buildDate);
        }

        #region Log methods
        // Identity
        public static void Identity(string app) {
            // Every forwarder below uses the same null check; it only matters for calls made while
            // the static constructor is still running, before log is assigned.
            if (log != null) {
                log.Identity(app);
            }
        }

        // Method
        public static void Method(params object[] args) { }

        // Transaction
        public static void Transaction(String message, params object[] args) { }

        // Verbose
        public static void Verbose(Exception e) { }
        public static void Verbose(String message, params object[] args) { }
        /// <summary>
        /// The ReleaseVerbose overloads forward verbose output to the Logger's Verbose and
        /// VerboseArray methods.
        /// </summary>
        public static void ReleaseVerbose(Exception e) { 
            if (log != null) {
                log.Verbose(e);
            }
        }
        public static void ReleaseVerbose(string message, params object[] args) {
            if (log != null) {
                log.VerboseArray(message, args);
            }
        }

        // Update
        public static void Update(string message, params object[] args) { 
            // Update messages are the ones DatabaseProvider copies into the tLastError table.
            if (log != null) {
                log.UpdateArray(message, args);
            }
        }

        // Info
        public static void Info(string message, params object[] args) { 
            if (log != null) {
                log.InfoArray(message, args);
            }
        }

        // Warning
        public static void Warning(Exception e) { 
            if (e is System.Threading.ThreadInterruptedException) return; // no worries we just ask here so the other method just has to handle the others
            if (log != null) {
                log.Warning(e);
            }
        }
        /// <summary>
        /// The long shop id is narrowed to int by a cast before it reaches the Logger, as in every
        /// overload that takes a shop id.
        /// </summary>
        public static void Warning(Exception e, Marketplaces marketplace, long shopId, string shopName) { 
            if (e is System.Threading.ThreadInterruptedException) return; // no worries we just ask here so the other method just has to handle the others
            if (log != null) {
                log.Warning(e, (int)marketplace, (int)shopId, shopName);
            }
        }
        /// <summary>
        /// A null shop is logged with Marketplaces.All, id 0 and an empty name; every UShop
        /// overload resolves the shop this way.
        /// </summary>
        public static void Warning(Exception e, UShop shop) { 
            if (e is System.Threading.ThreadInterruptedException) return; // no worries we just ask here so the other method just has to handle the others
            if (log != null) {
                log.Warning(e, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }
        /// <summary>
        /// Warning(message) resolves to the params overload with no format arguments, and
        /// Warning(e) still drops a ThreadInterruptedException after the message has already been
        /// written.
        /// </summary>
        public static void Warning(Exception e, string message) { 
            // The message (if any) is logged before the exception itself.
            if (!String.IsNullOrEmpty(message)) Warning(message);
            Warning(e);
        }
        /// <summary>
        /// The format arguments are handed to the Logger as one array rather than expanded.
        /// </summary>
        public static void Warning(String message, params object[] args) { 
            if (log != null) {
                log.WarningArray(message, args);
            }
        }
        public static void Warning(String message, Marketplaces marketplace, long shopId, string shopName, params object[] args) { 
            if (log != null) {
                log.WarningArray(message, args, (int)marketplace, (int)shopId, shopName);
            }
        }
        public static void Warning(String message, UShop shop, params object[] args) { 
            if (log != null) {
                log.WarningArray(message, args, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }

        // Error
        public static void Error(Exception e) { 
            if (e is System.Threading.ThreadInterruptedException) return; // no worries we just ask here so the other method just has to handle the others
            if (log != null) {
                log.Error(e);
            }
        }
        public static void Error(Exception e, Marketplaces marketplace, long shopId, string shopName) { 
            if (e is System.Threading.ThreadInterruptedException) return; // no worries we just ask here so the other method just has to handle the others
            if (log != null) {
                log.Error(e, (int)marketplace, (int)shopId, shopName);
            }
        }
        public static void Error(Exception e, UShop shop) { 
            if (e is System.Threading.ThreadInterruptedException) return; // no worries we just ask here so the other method just has to handle the others
            if (log != null) {
                log.Error(e, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }
        public static void Error(String message, params object[] args) { 
            if (log != null) {
                log.ErrorArray(message, args);
            }
        }
        public static void Error(String message, Marketplaces marketplace, long shopId, string shopName, params object[] args) { 
            if (log != null) {
                log.ErrorArray(message, args, (int)marketplace, (int)shopId, shopName);
            }
        }
        public static void Error(String message, UShop shop, params object[] args) { 
            if (log != null) {
                log.ErrorArray(message, args, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }

        // Exception
        public static void Exception(Exception e) { 
            // Unlike Warning and Error, the Exception and Wtf overloads do not filter out
            // ThreadInterruptedException.
            if (log != null) {
                log.Exception(e);
            }
        }
        public static void Exception(Exception e, Marketplaces marketplace, long shopId, string shopName) { 
            if (log != null) {
                log.Exception(e, (int)marketplace, (int)shopId, shopName);
            }
        }
        public static void Exception(Exception e, UShop shop) {
            if (log != null) {
                log.Exception(e, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }
        public static void Exception(String message, params object[] args) { 
            if (log != null) {
                log.ExceptionArray(message, args);
            }
        }
        public static void Exception(String message, Marketplaces marketplace, long shopId, string shopName, params object[] args) { 
            if (log != null) {
                log.ExceptionArray(message, args, (int)marketplace, (int)shopId, shopName);
            }
        }
        public static void Exception(String message, UShop shop, params object[] args) {
            if (log != null) {
                log.ExceptionArray(message, args, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }

        /// <summary>
        /// Wtf is the highest level, so any provider that filters with &gt;= Warning, such as
        /// DatabaseProvider, receives it.
        /// </summary>
        public static void Wtf(Exception e) { 
            if (log != null) {
                log.Wtf(e);
            }
        }
        public static void Wtf(Exception e, Marketplaces marketplace, long shopId, string shopName) { 
            if (log != null) {
                log.Wtf(e, (int)marketplace, (int)shopId, shopName);
            }
        }
        public static void Wtf(Exception e, UShop shop) { 
            if (log != null) {
                log.Wtf(e, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }
        public static void Wtf(String message, params object[] args) { 
            if (log != null) {
                log.WtfArray(message, args);
            }
        }
        public static void Wtf(String message, Marketplaces marketplace, long shopId, string shopName, params object[] args) { 
            if (log != null) {
                log.WtfArray(message, args, (int)marketplace, (int)shopId, shopName);
            }
        }
        public static void Wtf(String message, UShop shop, params object[] args) { 
            if (log != null) {
                log.WtfArray(message, args, (int)(shop?.Marketplace ?? Marketplaces.All), (int)(shop?.Id ?? 0), shop?.Name ?? String.Empty);
            }
        }

        #endregion
        #endregion
    }
}
