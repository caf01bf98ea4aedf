/*
 * Runs a Windows service whose OnStart creates one thread per job; each thread only sets up its
 * job with AddTimer, so the work itself runs on repeating timer callbacks. The jobs launch the
 * updater on a remote request or every half hour, start stopped services and restart an idle core,
 * install missing services, restart the core when its log repeats runtime errors, kill service
 * processes when ProcessUtils.CheckShutdown allows, restart all services periodically, and delete
 * day-old update archives. They share the stop flag, the timer list, coreParameter from the
 * constructor and registry update flags. OnStop disposes every timer, then joins and aborts the
 * threads.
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
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Utils;
using Timer = System.Timers.Timer;

namespace Draderel.UpdateService
{
    /// <summary>
    /// Hosts every job in one service process. A job thread field stays null when its Generate
    /// method failed on first start or was never called, as happens to the duplicate check when
    /// settings disable it.
    /// </summary>
    public class UpdateService : ServiceBase
    {
        /// <summary>
        /// Set only by OnStop, and read first by every timer callback; volatile so a callback on a
        /// pool thread sees the write without taking a lock.
        /// </summary>
        private volatile bool stop = false;
        /// <summary>
        /// Each job thread does at most a login check plus one AddTimer call and then ends, so
        /// these fields mainly give OnStop something to join and abort.
        /// </summary>
        private volatile Thread threadUpdateService = null;
        private volatile Thread threadWatchdog = null;
        private volatile Thread threadLogMonitor = null;
        private volatile Thread threadRessourcesLimit = null;
        private volatile Thread threadServicesRestart = null;
        private volatile Thread threadCloseDuplicateApplications = null;
        private volatile Thread threadCleanupOldUpdateFiles = null;
        /// <summary>
        /// Every timer made by AddTimer, kept so OnStop can stop and dispose them all; the list
        /// itself is the lock object for adding timers and for the shutdown loop.
        /// </summary>
        private volatile List<Timer> timers = new List<Timer>();
        /// <summary>
        /// Built in the constructor from parameters.json, or from null when that file is absent or
        /// unreadable; it supplies the services-restart interval, the cleanup interval and the
        /// NoShutdown value.
        /// </summary>
        private volatile CoreParameter coreParameter = null;

        /// <summary>
        /// In seconds. The flag check is due 15 s after the previous one, but the update job only
        /// ticks every 30 s, so in practice the remote update flag is read on every tick.
        /// </summary>
        public const int FlagInterval = 15;
        /// <summary>
        /// In seconds (30 minutes) between regular updater launches; also used to push the regular
        /// check out after a remote request has just started the updater.
        /// </summary>
        public const int UpdateIntervall = 1800;
        /// <summary>
        /// In seconds, multiplied by 1000 for the timer; both the watchdog and the log monitor tick
        /// at this rate.
        /// </summary>
        public const int WatchdogIntervall = 120;
        /// <summary>
        /// Used as minutes (180, three hours): the watchdog only judges core activity after running
        /// this long, and a core that processed no article within this window is restarted.
        /// </summary>
        public const int WatchdogActivityLimit = 180;
        public const int LogMonitorIntervall = 120;
        /// <summary>
        /// Number of matching runtime-error lines within a single log scan that triggers a core
        /// restart.
        /// </summary>
        public const int LogMonitorLimit = 10;
        /// <summary>
        /// In seconds between resource-limit checks; multiplied by 1000 for the timer.
        /// </summary>
        public const int RessourcesLimitIntervall = 120;

        /// <summary>
        /// Read once in OnStart; stays null when the database read fails, in which case the
        /// duplicate check is started as if it were enabled.
        /// </summary>
        private volatile ApplicationSettings appSettings = null;

        /// <summary>
        /// Installs a process-wide handler for unhandled exceptions, then hands a new UpdateService
        /// to ServiceBase.Run. A failure there is logged, as an error for a database problem and as
        /// a severe event otherwise, and rethrown so the process still ends with it.
        /// </summary>
        public static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => {
                // Socket errors are sorted by pinging a public host. If the first ping answers,
                // the remote server is blamed and its endpoint logged. If not, the ping is
                // retried: an answer to the second or third ping still logs the server message,
                // and four failed pings log that no Internet connection is available.
                if (args.ExceptionObject.GetType() == typeof(SocketException)) {
                    // Stays Unknown when Send throws or gives no reply, which the checks below
                    // treat as a failed ping.
                    IPStatus serverState = IPStatus.Unknown;
                    try {
                        var ping = new Ping();
                        // Each ping waits at most 500 ms for an answer, so the whole sorting adds
                        // roughly two seconds at most, plus name resolution.
                        var reply = ping.Send("google.de", 500);
                        if (reply != null) {
                            serverState = reply.Status;
                        }
                    }
                    catch {
                    }
                    if (serverState == IPStatus.Success) {
                        String from_url = "unknown";
                        try {
                            var socketException = args.ExceptionObject as SocketException;
                            if (socketException != null) {
                                from_url = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]", string.Empty);
                            }
                        } catch {
                        }
                        Log.Warning("UpdateService", "Server was unreachable: " + from_url);
                    } else {
                        try {
                            var ping = new Ping();
                            var reply = ping.Send("google.de", 500);
                            if (reply != null) {
                                serverState = reply.Status;
                            }
                        }
                        catch {
                        }
                        if (serverState != IPStatus.Success) {
                            try {
                                var ping = new Ping();
                                var reply = ping.Send("google.de", 500);
                                if (reply != null) {
                                    serverState = reply.Status;
                                }
                            }
                            catch {
                            }
                            if (serverState != IPStatus.Success) {
                                try {
                                    var ping = new Ping();
                                    var reply = ping.Send("google.de", 500);
                                    if (reply != null) {
                                        serverState = reply.Status;
                                    }
                                }
                                catch {
                                }
                                if (serverState != IPStatus.Success) {
                                    Log.Warning("UpdateService", "No connection to the Internet is currently available.");
                                }
                            } else {
                                String from_url = "unknown";
                                try {
                                    var socketException = args.ExceptionObject as SocketException;
                                    if (socketException != null) {
                                        from_url = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]", string.Empty);
                                    }
                                } catch {
                                }
                                Log.Warning("UpdateService", "Server was unreachable: " + from_url);
                            }
                        } else {
                            String from_url = "unknown";
                            try {
                                var socketException = args.ExceptionObject as SocketException;
                                if (socketException != null) {
                                    from_url = Regex.Replace(socketException.Message, @"[^-?\d+\.\:]", string.Empty);
                                }
                            } catch {
                            }
                            Log.Warning("UpdateService", "Server was unreachable: " + from_url);
                        }
                    }
                } else {
                    // Any other exception is logged as severe and then sent to the error reporting
                    // client.
                    Log.Wtf("UpdateService", "Unhandled Exception");
                    Log.Wtf(args.ExceptionObject as Exception);
                    try {
                        // Before sending, the licence's contact data is attached as the report's
                        // user, but only when the licence has an e-mail; any failure while reading
                        // the licence is swallowed so the report is still attempted.
                        DatabaseConnector.DoWith(licence => {
                            if (TextUtils.HasContent(Lic.GetEMail(licence))) {
                                Raygun.Client.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(Lic.GetEMail(licence)) {
                                    IsAnonymous = false,
                                    FullName = Lic.GetFirma(licence) + " (" + Lic.GetInhaber(licence) + "), KdNr: " + Lic.GetKdNr(licence),
                                    Identifier = Lic.GetLicence(licence),
                                    Email = Lic.GetEMail(licence)
                                };
                            }
                        }, new LicenceLogin());
                    } catch {
                    }
                    ExceptionUtils.DoCatched(() => {
                        Raygun.Client.Send(args.ExceptionObject as Exception);
                    });
                }
            };
            Log.Method();
            try {
                Log.Info("Running update service");
                Run(new UpdateService());
            } catch (DatabaseException e) {
                Log.Error(e);
                throw;
            } catch (Exception e) {
                Log.Wtf(e);
                throw;
            }
        }

        /// <summary>
        /// Sets the service name and looks for parameters.json in the folder of the executing
        /// assembly. An empty location, a missing file or invalid JSON leaves parameterFile null;
        /// read and parse errors are logged as warnings, and CoreParameter is then built from null.
        /// </summary>
        public UpdateService()
        {
            Log.Method();
            Log.Info("Creating update service");
            ServiceName = "draderelupdate";
            CoreParameterFile parameterFile = null;
            try {
                String currentExec = Assembly.GetExecutingAssembly().Location;
                if (!String.IsNullOrEmpty(currentExec)) {
                    String currentExecPath = Path.GetDirectoryName(currentExec);
                    if (!String.IsNullOrEmpty(currentExecPath)) {
                        String parameterFileName = Path.Combine(currentExecPath, "parameters.json");
                        if (File.Exists(parameterFileName)) {
                            parameterFile = JsonConvert.DeserializeObject<CoreParameterFile>(new StreamReader(parameterFileName).ReadToEnd());
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning("Could not load parameter file: {0}", e.Message);
                Log.Warning(e);
            }
            coreParameter = new CoreParameter(parameterFile);
            Log.Info("Created update service");
        }

        /// <summary>
        /// TestStart and TestStop expose the protected OnStart and OnStop so the jobs can run
        /// without the service control manager; an empty array is passed because OnStart enumerates
        /// args for logging and would throw on null.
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
        /// Loads settings, then creates and starts each job thread in turn. Every Generate method
        /// catches its own failure, which is why each thread field is checked for null before
        /// Start.
        /// </summary>
        protected override void OnStart(String[] args)
        {
            Log.Method(args.Select(s => s).ToArray());
            Log.Info("Starting update service");

            // A running GUI ends the whole process with exit code 5 before any job is set up.
            if (GUIUtils.IsGuiRunning()) {
                Log.Warning("Cant start service while GUI is running, close GUI first.");
                Environment.Exit(5);
            }

            //Load app settings
            try {
                // Settings are read here only to decide whether the duplicate check runs; every
                // job reloads settings on each of its ticks.
                DatabaseConnector.DoWith(unicorn => {
                    try {
                        // read settings
                        ExceptionUtils.DoCatched(() => {
                            appSettings = SettingsConnector.LoadSettings(unicorn);
                        });
                    }
                    catch (DatabaseException e) {
                        Log.Error(e);
                    }
                    catch (Exception e) {
                        Log.Wtf(e);
                    }
                }, new UnicornLogin());
            } catch (KeyNotFoundException) {
                Log.Error("No registry data found");
            } catch (DatabaseException e) {
                Log.Error("Could not read shops");
                Log.Error(e);
            } catch (Exception e) {
                Log.Error("Error on adding task to TaskExecutor");
                Log.Error(e);
            }
            // The duplicate check starts when settings could not be read or when they enable it.
            if (appSettings == null || appSettings.CheckForDuplicateApplications) {
                GenerateThreadCloseDuplicateApplications();
                if (threadCloseDuplicateApplications != null) {
                    Log.Info("Starting close duplicate applications");
                    threadCloseDuplicateApplications.Start();
                }
            }
            GenerateThreadUpdateService();
            if (threadUpdateService != null) {
                Log.Info("Starting update service");
                threadUpdateService.Start();
            }
            GenerateThreadWatchdog();
            if (threadWatchdog != null) {
                Log.Info("Starting watchdog");
                threadWatchdog.Start();
            }
            GenerateThreadLogMonitor();
            if (threadLogMonitor != null) {
                Log.Info("Starting log watchdog");
                threadLogMonitor.Start();
            }
            GenerateThreadRessourcesLimit();
            if (threadRessourcesLimit != null) {
                Log.Info("Starting monitor resources limit");
                threadRessourcesLimit.Start();
            }
            GenerateThreadServicesRestart();
            if (threadServicesRestart != null) {
                Log.Info("Starting services restart thread");
                threadServicesRestart.Start();
            }
            GenerateThreadCleanupOldUpdateFiles();
            if (threadCleanupOldUpdateFiles != null) {
                Log.Info("Starting cleanup old update files thread");
                threadCleanupOldUpdateFiles.Start();
            }
        }

        /// <summary>
        /// Schedules a job every CoreParameter.Minutes(5), which also runs once at once through
        /// executeNow. After a random pause it calls ProcessUtils.KillProcesses for the name
        /// UpdateService, passing this process's id in the same list argument that the other
        /// callers in this class build as their exclusion list.
        /// </summary>
        private void GenerateThreadCloseDuplicateApplications()
        {
            //close duplicate applications thread
            try {
                threadCloseDuplicateApplications = new Thread(() => {
                    AddTimer(CoreParameter.Minutes(5), () => {
                        if (stop) {
                            threadCloseDuplicateApplications.Abort();
                        }
                        try {
                            // Random.Next excludes its upper bound, so the pause is 1 to 119
                            // seconds; it blocks only the thread running this callback.
                            Thread.Sleep(new Random().Next(1, 2 * 60) * 1000); // we have multiple sources how to start the UpdateService. In that case, we wait a few seconds before closing our self!
                            // Close also me, cause I am a duplicate!
                            try {
                                Process currentProcess = Process.GetCurrentProcess();
                                if (currentProcess.Id > 0) {
                                    ProcessUtils.KillProcesses("UpdateService", new List<int> {
                                        currentProcess.Id
                                    });
                                }
                            } catch {
                            }
                        } catch (Exception e) {
                            Log.Warning(e);
                        }
                    }, true);
                });
            } catch (Exception e) {
                Log.Warning("Could not generate close duplicate applications thread");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Schedules the update job, but only when the stored login has instance, user and
        /// password; otherwise the thread ends without adding any timer. Unlike the watchdog, the
        /// login is read just once here, so completing it later needs a service restart.
        /// </summary>
        private void GenerateThreadUpdateService()
        {
            //update service thread
            try {
                threadUpdateService = new Thread(() => {
                    try
                    {
                        Log.Info("Started update service");
                        // get login data
                        UnicornLogin unicornLogin = new UnicornLogin();
                        if (TextUtils.HasContent(unicornLogin.Instance) && TextUtils.HasContent(unicornLogin.User) &&
                            TextUtils.HasContent(unicornLogin.Password))
                        {
                            try
                            {
                                // The timer is added inside DoWith, so every tick reuses the
                                // object DoWith passes to this callback.
                                DatabaseConnector.DoWith(unicorn =>
                                {
                                    // Both due times are locals captured by the tick closure, so
                                    // each tick sees the values the previous tick set. Example:
                                    // started at 12:00:00, the first tick at 12:00:30 finds both
                                    // due; the flag check is then due at 12:00:45 and the regular
                                    // check at 12:30:30.
                                    DateTime nextFlagCheck = DateTime.Now.AddSeconds(FlagInterval);
                                    DateTime nextUpdateCheck = DateTime.Now.AddSeconds(FlagInterval);
                                    // Ticks every 30 s, in milliseconds for the timer.
                                    AddTimer(30 * 1000, () =>
                                    {
                                        if (stop)
                                        {
                                            threadUpdateService.Abort();
                                        }
                                        // Loaded on every tick so a flag saved between ticks is
                                        // acted on; if loading throws, this tick ends without any
                                        // of the checks below.
                                        ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                                        // While no update is flagged, the validity time is cleared
                                        // so that the next time the flag appears it starts a fresh
                                        // two-hour window.
                                        if (!RegistryFlags.UpdateInProgress)
                                        {
                                            RegistryFlags.UpdateInProgressValid = null;
                                            // REMOTE UPDATE
                                            if (nextFlagCheck < DateTime.Now)
                                            {
                                                try
                                                {
                                                    // Search for remote update request
                                                    if (settings.StartRemoteUpdate)
                                                    {
                                                        // remote update request found
                                                        // reset update request flag
                                                        settings.StartRemoteUpdate = false;
                                                        // The request flag is cleared and saved before the
                                                        // updater starts; if saving throws, the updater is
                                                        // not started and the flag stays set for the next
                                                        // flag check.
                                                        SettingsConnector.SaveSettings(unicorn, "UpdateService", settings);
                                                        // trigger update
                                                        UnicornEnvironment.RunLocalTemp(true, "Updater.exe", new string[0]);
                                                        // Postpones the regular check by 30 minutes so it
                                                        // does not start a second updater right after this
                                                        // one.
                                                        nextUpdateCheck = DateTime.Now.AddSeconds(UpdateIntervall);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Error("Error on checking update flag: {0}", e.Message);
                                                    Log.Error(e);
                                                }
                                                // Set even after an error, so a failing flag check
                                                // is retried on the next due time, which in practice
                                                // is the next tick.
                                                nextFlagCheck = DateTime.Now.AddSeconds(FlagInterval);
                                            }
                                            // UPDATE
                                            if (nextUpdateCheck < DateTime.Now)
                                            {
                                                Log.Info("Check for an update");
                                                try
                                                {
                                                    // A SuppressUpdateUntil still in the future skips
                                                    // launching, yet the check is rescheduled 30 minutes
                                                    // out below either way, so a suppression that ends
                                                    // in between waits for the next due time.
                                                    if (settings.SuppressUpdateUntil <= DateTime.Now)
                                                    {
                                                        try
                                                        {
                                                            Log.Info("Start Updater in {0}", UnicornEnvironment.TempEnvironmentPath);
                                                            UnicornEnvironment.RunLocalTemp(true, "Updater.exe", new string[0]);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Error("Error on creating temporary updater: {0}", e.Message);
                                                            Log.Error(e);
                                                        }
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Error("Error on checking update: {0}", e.Message);
                                                }
                                                nextUpdateCheck = DateTime.Now.AddSeconds(UpdateIntervall);
                                            }
                                        }
                                        else
                                        {
                                            // An update is flagged. The first tick that sees the
                                            // flag stamps a deadline two hours out; a later tick
                                            // past that deadline treats the update as stuck,
                                            // clears both registry flags and resets the update
                                            // settings.
                                            Log.Verbose("Update in progress");
                                            if (RegistryFlags.UpdateInProgressValid != null)
                                            {
                                                DateTime updateInProgressValid = (DateTime) RegistryFlags.UpdateInProgressValid;
                                                Log.Verbose("UpdateInProgressValid flag valid for {0:hh\\:mm\\:ss}",
                                                    updateInProgressValid - DateTime.Now);
                                                // clear invalid flag, something went wrong
                                                if (updateInProgressValid < DateTime.Now)
                                                {
                                                    Log.Info("Clearing UpdateInProgressValid flag", updateInProgressValid - DateTime.Now);
                                                    RegistryFlags.UpdateInProgressValid = null;
                                                    RegistryFlags.UpdateInProgress = false;
                                                    settings.UpdateAvailable = false;
                                                    settings.StartRemoteUpdate = false;
                                                    // Clearing UpdateAvailable and StartRemoteUpdate
                                                    // matters because the watchdog and log monitor pause
                                                    // while either one is set.
                                                    SettingsConnector.SaveSettings(unicorn, "UpdaterService::ThreadUpdateService", settings);
                                                }
                                            }
                                            else
                                            {
                                                // Found unset flag on previous run
                                                Log.Info("Detected update in progress");
                                                // Example: first seen at 10:00:10, valid until
                                                // 12:00:10; the first tick after that, about
                                                // 12:00:40, clears the flags.
                                                RegistryFlags.UpdateInProgressValid = DateTime.Now.AddHours(2);
                                            }
                                        }
                                    });
                                }, unicornLogin);
                            }
                            catch (KeyNotFoundException e)
                            {
                                // These catches cover only errors while entering DoWith and adding
                                // the timer; errors inside a tick happen later on a timer thread
                                // and never reach them.
                                Log.Error("Could not read unicorn login data from registry");
                                Log.Error(e);
                            }
                            catch (DatabaseException e)
                            {
                                Log.Error("Could not connect to database");
                                Log.Error(e);
                            }
                            catch (Exception e)
                            {
                                Log.Error("Could not trigger update search");
                                Log.Error(e);
                            }
                        }
                    } catch (Exception) {
                    }
                }) {
                    Name = "UpdateService.TriggerUpdater()"
                };
            } catch (Exception e) {
                Log.Warning("Could not generate update service thread");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Schedules, every WatchdogIntervall (120 s), a check that starts stopped or paused
        /// services and restarts an idle core. The check is skipped while the registry marks an
        /// update in progress, while the login data is incomplete, and while settings request or
        /// announce an update.
        /// </summary>
        private void GenerateThreadWatchdog()
        {
            //watchdog thread
            try {
                threadWatchdog = new Thread(() => {
                    Log.Info("Started watchdog");
                    // Taken once when the thread runs; the activity check compares against it so
                    // the core gets the full three hours after service start before it can be
                    // judged idle.
                    DateTime watchdogStartTime = DateTime.Now;
                    AddTimer(WatchdogIntervall * 1000, () => {
                        if (stop) {
                            threadWatchdog.Abort();
                        }
                        try {
                            String instanceName = UnicornInstance.InstanceName;
                            Log.Info("Watchdog is monitoring unicorn 2 service: {0}", instanceName);
                            if (!RegistryFlags.UpdateInProgress) {
                                // get login data
                                UnicornLogin unicornLogin = new UnicornLogin();
                                // The login is re-read on every tick, so it can be completed after
                                // start without restarting the service.
                                if (TextUtils.HasContent(unicornLogin.Instance) && TextUtils.HasContent(unicornLogin.User) && TextUtils.HasContent(unicornLogin.Password)) {
                                    DatabaseConnector.DoWith(unicorn => {
                                        ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                                        // Pauses while settings request a remote update or
                                        // announce an available one; the update job clears both
                                        // when a flagged update outlives its two-hour window.
                                        if (!settings.StartRemoteUpdate && !settings.UpdateAvailable) {
                                            //Check core service state
                                            try {
                                                // Stopped, paused, stop-pending and pause-pending
                                                // services are started; NOT_FOUND is only logged
                                                // here, since the log monitor is the job that
                                                // installs missing services. Any other state is left
                                                // alone.
                                                switch (CoreServiceProxy.GetStatus(instanceName)) {
                                                    case ServiceState.NOT_FOUND:
                                                        Log.Warning("Core service not found");
                                                        break;
                                                    case ServiceState.STOPPED:
                                                    case ServiceState.STOP_PENDING:
                                                    case ServiceState.PAUSED:
                                                    case ServiceState.PAUSE_PENDING:
                                                        Log.Info("Core service was not running, start core service now");
                                                        CoreServiceProxy.Start(instanceName);
                                                        break;
                                                }
                                            } catch (Exception e) {
                                                Log.Warning(e);
                                            }
                                            // watchdog started longer than the activity limit ago
                                            if (watchdogStartTime <= DateTime.Now.AddMinutes(-WatchdogActivityLimit)) {
                                                try {
                                                    // use DateTime because MySQL does not support DateTimeOffsets
                                                    DateTime validDateTime = DateTime.Now.AddMinutes(-WatchdogActivityLimit);
                                                    if (unicorn.Select<UArtikel>().Where(UArtikel.Columns.LastProcess, ">", validDateTime).ExecuteFirst() == null) {
                                                        Log.Info("Core service seems to be sleeping, restart core service now");
                                                        CoreServiceProxy.Restart(instanceName);
                                                    }
                                                } catch (Exception e) {
                                                    Log.Warning(e);
                                                }
                                            }
                                            // Check order service state
                                            try {
                                                // Each service check sits in its own try, so a
                                                // failure for one service still lets the later ones
                                                // be checked; the order is core, order, wawi,
                                                // ressources, stock, deletion.
                                                switch (OrderServiceProxy.GetStatus(instanceName)) {
                                                    case ServiceState.NOT_FOUND:
                                                        Log.Warning("Order service not found");
                                                        break;
                                                    case ServiceState.STOPPED:
                                                    case ServiceState.STOP_PENDING:
                                                    case ServiceState.PAUSED:
                                                    case ServiceState.PAUSE_PENDING:
                                                        Log.Info("Order service was not running, start order service now");
                                                        OrderServiceProxy.Start(instanceName);
                                                        break;
                                                }
                                            }
                                            catch (Exception e) {
                                                Log.Warning(e);
                                            }
                                            // Check wawi service state
                                            try {
                                                switch (WawiServiceProxy.GetStatus(instanceName)) {
                                                    case ServiceState.NOT_FOUND:
                                                        Log.Warning("Wawi service not found");
                                                        break;
                                                    case ServiceState.STOPPED:
                                                    case ServiceState.STOP_PENDING:
                                                    case ServiceState.PAUSED:
                                                    case ServiceState.PAUSE_PENDING:
                                                        Log.Info("Wawi service was not running, start deletion service now");
                                                        WawiServiceProxy.Start(instanceName);
                                                        break;
                                                }
                                            }
                                            catch (Exception e) {
                                                Log.Warning(e);
                                            }
                                            // Check ressources service state
                                            try {
                                                switch (RessourcesServiceProxy.GetStatus(instanceName)) {
                                                    case ServiceState.NOT_FOUND:
                                                        Log.Warning("Ressources service not found");
                                                        break;
                                                    case ServiceState.STOPPED:
                                                    case ServiceState.STOP_PENDING:
                                                    case ServiceState.PAUSED:
                                                    case ServiceState.PAUSE_PENDING:
                                                        Log.Info("Ressources service was not running, start deletion service now");
                                                        RessourcesServiceProxy.Start(instanceName);
                                                        break;
                                                }
                                            }
                                            catch (Exception e) {
                                                Log.Warning(e);
                                            }
                                            // Check stock service state
                                            try {
                                                switch (StockServiceProxy.GetStatus(instanceName)) {
                                                    case ServiceState.NOT_FOUND:
                                                        Log.Warning("Stock service not found");
                                                        break;
                                                    case ServiceState.STOPPED:
                                                    case ServiceState.STOP_PENDING:
                                                    case ServiceState.PAUSED:
                                                    case ServiceState.PAUSE_PENDING:
                                                        Log.Info("Stock service was not running, start stock service now");
                                                        StockServiceProxy.Start(instanceName);
                                                        break;
                                                }
                                            }
                                            catch (Exception e) {
                                                Log.Warning(e);
                                            }
                                            // Check deletion service state
                                            try {
                                                switch (DeletionServiceProxy.GetStatus(instanceName)) {
                                                    case ServiceState.NOT_FOUND:
                                                        Log.Warning("Deletion service not found");
                                                        break;
                                                    case ServiceState.STOPPED:
                                                    case ServiceState.STOP_PENDING:
                                                    case ServiceState.PAUSED:
                                                    case ServiceState.PAUSE_PENDING:
                                                        Log.Info("Deletion service was not running, start deletion service now");
                                                        DeletionServiceProxy.Start(instanceName);
                                                        break;
                                                }
                                            }
                                            catch (Exception e) {
                                                Log.Warning(e);
                                            }
                                        } else {
                                            Log.Info("Watchdog is pausing, because an update is in progress");
                                        }
                                    }, unicornLogin);
                                }
                            } else {
                                Log.Info("Update in progress");
                            }
                        } catch (Exception e) {
                            Log.Warning(e);
                        }
                    });
                });
            } catch (Exception e) {
                Log.Warning("Could not generate watchdog thread");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Schedules, every WatchdogIntervall (120 s) and only outside a flagged update, a check
        /// that installs missing services when running as administrator. While the core is in a
        /// state other than the stopped, paused, pending or not-found ones, it scans new log
        /// entries for runtime errors and restarts the core once LogMonitorLimit of them appear in
        /// one scan.
        /// </summary>
        private void GenerateThreadLogMonitor()
        {
            //log monitor thread
            try {
                threadLogMonitor = new Thread(() => {
                    Log.Info("Started log monitor");
                    // Both locals live in the tick closure: errorCount is reset at the start of
                    // each scan, and lastMonitor marks the end of the previous scan.
                    int errorCount = 0;
                    DateTime lastMonitor = DateTime.Now;
                    AddTimer(WatchdogIntervall * 1000, () => {
                        if (stop) {
                            threadLogMonitor.Abort();
                        }
                        try {
                            String instanceName = UnicornInstance.InstanceName;
                            Log.Info("Watchdog is monitoring log: {0}", instanceName);
                            if (!RegistryFlags.UpdateInProgress) {
                                try {
                                    // Each install attempt has its own try and is tried only with
                                    // administrator rights; without them a missing service is only
                                    // logged, and the next tick checks again.
                                    if (!CoreServiceProxy.IsInstalled()) {
                                        Log.Warning("Core service is not installed");
                                        if (AdminUtils.IsAdministrator()) {
                                            Log.Info("Try install core service now");
                                            CoreServiceProxy.Install();
                                        }
                                    }
                                }
                                catch (Exception e) {
                                    Log.Warning(e);
                                }
                                try {
                                    if (!WawiServiceProxy.IsInstalled()) {
                                        Log.Warning("Wawi service is not installed");
                                        if (AdminUtils.IsAdministrator()) {
                                            Log.Info("Try install wawi service now");
                                            WawiServiceProxy.Install();
                                        }
                                    }
                                }
                                catch (Exception e) {
                                    Log.Warning(e);
                                }
                                try {
                                    if (!RessourcesServiceProxy.IsInstalled()) {
                                        Log.Warning("Ressources service is not installed");
                                        if (AdminUtils.IsAdministrator()) {
                                            Log.Info("Try install ressources service now");
                                            RessourcesServiceProxy.Install();
                                        }
                                    }
                                }
                                catch (Exception e) {
                                    Log.Warning(e);
                                }
                                try {
                                    if (!OrderServiceProxy.IsInstalled())
                                    {
                                        Log.Warning("Order service is not installed");
                                        if (AdminUtils.IsAdministrator())
                                        {
                                            Log.Info("Try install order service now");
                                            OrderServiceProxy.Install();
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }
                                try {
                                    if (!StockServiceProxy.IsInstalled()) {
                                        Log.Warning("Stock service is not installed");
                                        if (AdminUtils.IsAdministrator()) {
                                            Log.Info("Try install stock service now");
                                            StockServiceProxy.Install();
                                        }
                                    }
                                }
                                catch (Exception e) {
                                    Log.Warning(e);
                                }
                                try {
                                    if (!DeletionServiceProxy.IsInstalled()) {
                                        Log.Warning("Deletion service is not installed");
                                        if (AdminUtils.IsAdministrator()) {
                                            Log.Info("Try install deletion service now");
                                            DeletionServiceProxy.Install();
                                        }
                                    }
                                }
                                catch (Exception e) {
                                    Log.Warning(e);
                                }
                                // get login data
                                UnicornLogin unicornLogin = new UnicornLogin();
                                if (TextUtils.HasContent(unicornLogin.Instance) && TextUtils.HasContent(unicornLogin.User) && TextUtils.HasContent(unicornLogin.Password)) {
                                    DatabaseConnector.DoWith(unicorn => {
                                        ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                                        if (!settings.StartRemoteUpdate && !settings.UpdateAvailable) {
                                            bool warn = false;
                                            try {
                                                // warn is set only for a state not listed here;
                                                // NOT_FOUND tries an install instead, and a stopped
                                                // or paused core is not scanned at all.
                                                switch (CoreServiceProxy.GetStatus(instanceName)) {
                                                    case ServiceState.NOT_FOUND:
                                                        Log.Warning("Core service not found");
                                                        if (AdminUtils.IsAdministrator()) {
                                                            Log.Warning("Try install core service now");
                                                            ExceptionUtils.DoCatched(() => {
                                                                CoreServiceProxy.Install();
                                                            });
                                                        }
                                                        break;
                                                    case ServiceState.STOPPED:
                                                    case ServiceState.STOP_PENDING:
                                                    case ServiceState.PAUSED:
                                                    case ServiceState.PAUSE_PENDING:
                                                        Log.Info("Core service is not running");
                                                        break;
                                                    default:
                                                        warn = true;
                                                        break;
                                                }
                                            }
                                            catch (Exception e) {
                                                Log.Warning(e);
                                            }
                                            if (warn) {
                                                // Entries older than lastMonitor are skipped below,
                                                // so each scan counts only lines written since the
                                                // previous scan.
                                                List<LogMessage> logMessage = JsonTxtProvider.Read(DateTime.Now, DateTime.Now, true);
                                                errorCount = 0;
                                                if (logMessage != null) {
                                                    foreach (LogMessage l in logMessage) {
                                                        try {
                                                            // Messages of two characters or fewer are ignored
                                                            // and a leading "[]" is stripped before matching; an
                                                            // entry with a null message throws and is skipped by
                                                            // the catch below.
                                                            if (l.TimeStamp >= lastMonitor && l.Message.Length > 2) {
                                                                String m = l.Message.Substring(0, 2).Equals("[]") ? l.Message.Substring(2) : l.Message;
                                                                if (TextUtils.HasContent(m)) {
                                                                    // Lowercased match against four runtime-error
                                                                    // phrases in English and German, so messages in
                                                                    // either language count toward the limit.
                                                                    if (m.ToLower().Contains("common language runtime") || m.ToLower().Contains("ungültiges programm") ||
                                                                        m.ToLower().Contains("invalid program") || m.ToLower().Contains("speicher zu lesen oder zu schreiben")) {
                                                                        // On the tenth match the settings record the
                                                                        // problem: ClrProblemCounter restarts at 1 when the
                                                                        // last occurrence is more than six hours old,
                                                                        // otherwise it grows. Example: last at 09:00, now
                                                                        // 14:00, a counter of 3 becomes 4; last at 07:00
                                                                        // gives 1.
                                                                        if (++errorCount >= LogMonitorLimit) {
                                                                            Log.Warning("Watchdog detected invalid progam {0} times in {1} seconds, restart core service now", errorCount, WatchdogIntervall);
                                                                            try {
                                                                                ApplicationSettings currentSettings = SettingsConnector.LoadSettings(unicorn);
                                                                                if (currentSettings.ClrProblemLastOccurance < DateTime.Now.AddHours(-6)) {
                                                                                    currentSettings.ClrProblemCounter = 1;
                                                                                } else {
                                                                                    currentSettings.ClrProblemCounter++;
                                                                                }
                                                                                currentSettings.ClrProblemLastOccurance = DateTime.Now;
                                                                                SettingsConnector.SaveSettings(unicorn, "UpdateService.ThreadLogMonitor", currentSettings,
                                                                                    true);
                                                                            }
                                                                            catch (Exception) {
                                                                                // ignored
                                                                            }
                                                                            // The restart follows even if saving the counter
                                                                            // failed; break then ends the scan, so one scan
                                                                            // restarts the core at most once.
                                                                            CoreServiceProxy.Restart(instanceName);
                                                                            errorCount = 0;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch {
                                                            // ignore
                                                        }
                                                    }
                                                } else {
                                                    Log.Warning("Watchdog couldn't get logs (logs were null)");
                                                }
                                                // Advanced only when a scan ran, so lines written
                                                // while the core was stopped or paused still pass
                                                // the lastMonitor filter of the next scan.
                                                lastMonitor = DateTime.Now;
                                            }
                                        } else {
                                            Log.Info("Watchdog is pausing, because an update is in progress");
                                        }
                                    }, unicornLogin);
                                }
                            } else {
                                Log.Info("Update in progress");
                            }
                        } catch (Exception e) {
                            Log.Warning(e);
                        }
                    });
                });
            } catch (Exception e) {
                Log.Warning("Could not generate watchdog thread");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Every 120 s, whether or not an update is flagged, checks the core state. When the core
        /// is in a state not listed below and ProcessUtils.CheckShutdown(coreParameter.NoShutdown)
        /// returns true, the core is stopped; a minute later the state and CheckShutdown are asked
        /// again, and only if both still agree are processes killed by name.
        /// </summary>
        private void GenerateThreadRessourcesLimit()
        {
            //resources limit thread
            try {
                threadRessourcesLimit = new Thread(() => {
                    Log.Info("Started resources limit");
                    AddTimer(RessourcesLimitIntervall * 1000, () => {
                        if (stop) {
                            threadRessourcesLimit.Abort();
                        }
                        try {
                            String instanceName = UnicornInstance.InstanceName;
                            Log.Info("Watchdog is monitoring resources limit: {0}", instanceName);
                            bool warn = false;
                            try {
                                switch (CoreServiceProxy.GetStatus(instanceName)) {
                                    case ServiceState.NOT_FOUND:
                                        Log.Warning("Core service not found");
                                        if (AdminUtils.IsAdministrator()) {
                                            Log.Warning("Try install core service now");
                                            ExceptionUtils.DoCatched(() => {
                                                CoreServiceProxy.Install();
                                            });
                                        }
                                        break;
                                    case ServiceState.STOPPED:
                                    case ServiceState.STOP_PENDING:
                                    case ServiceState.PAUSED:
                                    case ServiceState.PAUSE_PENDING:
                                        Log.Info("Core service is not running");
                                        break;
                                    default:
                                        warn = true;
                                        break;
                                }
                            }
                            catch (Exception e) {
                                Log.Warning(e);
                            }
                            if (warn && ProcessUtils.CheckShutdown(coreParameter.NoShutdown)) {
                                CoreServiceProxy.Stop(instanceName);
                                // Gives the core a minute to stop; the wait blocks only this
                                // callback and stays inside the 120 s interval.
                                Thread.Sleep(60000); // 1 minute
                                // check for core
                                try {
                                    warn = false;
                                    switch (CoreServiceProxy.GetStatus(instanceName)) {
                                        case ServiceState.NOT_FOUND:
                                            Log.Warning("Core service not found");
                                            if (AdminUtils.IsAdministrator()) {
                                                Log.Warning("Try install core service now");
                                                ExceptionUtils.DoCatched(() => {
                                                    CoreServiceProxy.Install();
                                                });
                                            }
                                            break;
                                        case ServiceState.STOPPED:
                                        case ServiceState.STOP_PENDING:
                                        case ServiceState.PAUSED:
                                        case ServiceState.PAUSE_PENDING:
                                            Log.Info("Core service is not running");
                                            break;
                                        default:
                                            warn = true;
                                            break;
                                    }
                                }
                                catch (Exception e) {
                                    Log.Warning(e);
                                }
                                // A core that now reports stopped, paused, pending or not found is
                                // left as it is; only a core still in another state leads to the
                                // kills.
                                if (warn && ProcessUtils.CheckShutdown(coreParameter.NoShutdown)) {
                                    // This process's id is collected into the list every
                                    // KillProcesses call below receives, so the kills by name
                                    // leave the process running this loop in place.
                                    List<int> excludedProcessIds = new List<int>();
                                    try
                                    {
                                        Process currentProcess = Process.GetCurrentProcess();
                                        if (currentProcess.Id > 0)
                                        {
                                            excludedProcessIds.Add(currentProcess.Id);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // These calls are not wrapped one by one, so a throw from one
                                    // name skips the remaining names and lands in the outer catch
                                    // of this tick.
                                    ProcessUtils.KillProcesses("Draderel", excludedProcessIds);
                                    ProcessUtils.KillProcesses("Core", excludedProcessIds);
                                    ProcessUtils.KillProcesses("Logistican", excludedProcessIds);
                                    ProcessUtils.KillProcesses("LogViewer", excludedProcessIds);
                                    ProcessUtils.KillProcesses("HeidiSQL", excludedProcessIds);
                                    ProcessUtils.KillProcesses("heidisql", excludedProcessIds);
                                    ProcessUtils.KillProcesses("prnthlpr", excludedProcessIds);
                                    ProcessUtils.KillProcesses("SumatraPDF", excludedProcessIds);
                                    ProcessUtils.KillProcesses("OrderService", excludedProcessIds);
                                    ProcessUtils.KillProcesses("StockService", excludedProcessIds);
                                    ProcessUtils.KillProcesses("DeletionService", excludedProcessIds);
                                    ProcessUtils.KillProcesses("WawiService", excludedProcessIds);
                                    ProcessUtils.KillProcesses("RessourcesService", excludedProcessIds);
                                }
                            }
                        } catch (Exception e) {
                            Log.Warning(e);
                        }
                    });
                });
            } catch (Exception e) {
                Log.Warning("Could not generate watchdog thread");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Restarts all background services periodically. Running services are stopped with the
        /// core last, leftover processes are killed after 30 s, and then each service is started
        /// again 10 s apart, again with the core last.
        /// </summary>
        private void GenerateThreadServicesRestart()
        {
            //services restart thread
            try
            {
                threadServicesRestart = new Thread(() =>
                {
                    Log.Info("Started thread services restart");
                    // A non-positive ServicesRestartIntervall leaves this job unscheduled, because
                    // AddTimer ignores such intervals.
                    AddTimer(coreParameter.ServicesRestartIntervall, () =>
                    {
                        if (stop)
                        {
                            threadServicesRestart.Abort();
                        }
                        try
                        {
                            // Only running services are stopped, and each stop is wrapped so one
                            // failure does not skip the rest.
                            if (OrderServiceProxy.IsRunning())
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    OrderServiceProxy.Stop();
                                });
                            }
                            if (WawiServiceProxy.IsRunning())
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    WawiServiceProxy.Stop();
                                });
                            }
                            if (DeletionServiceProxy.IsRunning())
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    DeletionServiceProxy.Stop();
                                });
                            }
                            if (StockServiceProxy.IsRunning())
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    StockServiceProxy.Stop();
                                });
                            }
                            if (RessourcesServiceProxy.IsRunning())
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    RessourcesServiceProxy.Stop();
                                });
                            }
                            if (CoreServiceProxy.IsRunning())
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    CoreServiceProxy.Stop();
                                });
                            }
                            // Gives the stops 30 s to finish before any matching process still
                            // alive is killed by name.
                            System.Threading.Thread.Sleep(30 * 1000);
                            List<int> exclusionProcessId = new List<int>();
                            try
                            {
                                Process currentProcess = Process.GetCurrentProcess();
                                if (currentProcess.Id > 0)
                                {
                                    exclusionProcessId.Add(currentProcess.Id);
                                }
                            }
                            catch
                            {
                            }
                            // Each kill is wrapped on its own, unlike in the resource-limit job,
                            // so one failing name does not keep the others or the restarts from
                            // running.
                            ExceptionUtils.DoCatched(() =>
                            {
                                ProcessUtils.KillProcesses("OrderService", exclusionProcessId);
                            });
                            ExceptionUtils.DoCatched(() =>
                            {
                                ProcessUtils.KillProcesses("WawiService", exclusionProcessId);
                            });
                            ExceptionUtils.DoCatched(() =>
                            {
                                ProcessUtils.KillProcesses("DeletionService", exclusionProcessId);
                            });
                            ExceptionUtils.DoCatched(() =>
                            {
                                ProcessUtils.KillProcesses("StockService", exclusionProcessId);
                            });
                            ExceptionUtils.DoCatched(() =>
                            {
                                ProcessUtils.KillProcesses("RessourcesService", exclusionProcessId);
                            });
                            ExceptionUtils.DoCatched(() =>
                            {
                                ProcessUtils.KillProcesses("Core", exclusionProcessId);
                            });
                            // Starts follow the same order as the stops, each 10 s after the
                            // previous one, so a full pass takes at least 30 + 5 × 10 = 80 s plus
                            // the time of the calls themselves.
                            ExceptionUtils.DoCatched(() =>
                            {
                                OrderServiceProxy.Start();
                            });
                            System.Threading.Thread.Sleep(10 * 1000);
                            ExceptionUtils.DoCatched(() =>
                            {
                                WawiServiceProxy.Start();
                            });
                            System.Threading.Thread.Sleep(10 * 1000);
                            ExceptionUtils.DoCatched(() =>
                            {
                                DeletionServiceProxy.Start();
                            });
                            System.Threading.Thread.Sleep(10 * 1000);
                            ExceptionUtils.DoCatched(() =>
                            {
                                StockServiceProxy.Start();
                            });
                            System.Threading.Thread.Sleep(10 * 1000);
                            ExceptionUtils.DoCatched(() =>
                            {
                                RessourcesServiceProxy.Start();
                            });
                            System.Threading.Thread.Sleep(10 * 1000);
                            ExceptionUtils.DoCatched(() =>
                            {
                                CoreServiceProxy.Start();
                            });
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
                Log.Warning("Could not generate services restart thread");
                Log.Warning(e);
            }
        }

        public const int CleanupOldUpdateFilesIntervall = 30 * 60;

        /// <summary>
        /// Schedules the old-update cleanup every coreParameter.CleanupOldUpdateFilesIntervall and
        /// runs it once right away; each pass collects candidate temp and profile folders and hands
        /// each one to checkFolderForOldUpdate.
        /// </summary>
        private void GenerateThreadCleanupOldUpdateFiles()
        {
            //cleanup old update files thread
            try
            {
                threadCleanupOldUpdateFiles = new Thread(() =>
                {
                    Log.Info("Started thread cleanup old update files");
                    AddTimer(coreParameter.CleanupOldUpdateFilesIntervall, () =>
                    {
                        if (stop)
                        {
                            threadCleanupOldUpdateFiles.Abort();
                        }
                        try
                        {
                            List<String> checkPaths = new List<string>();
                            // The sources overlap and some may be null; a duplicate is simply
                            // scanned again, and a null or missing path is logged and skipped by
                            // checkFolderForOldUpdate.
                            checkPaths.AddRange(new List<String>(){
                                UnicornEnvironment.TempDirPath,
                                Path.GetTempPath(),
                                Environment.GetEnvironmentVariable("TEMP"),
                                Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User),
                                Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine),
                                Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process),
                                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Local", "Temp")
                            });
                            try
                            {
                                // Adds the local temp folder of each profile under C:\Users that
                                // has one; an error on one profile skips only that profile, while
                                // failing to list C:\Users skips them all.
                                foreach (String userFolder in Directory.GetDirectories("C:\\Users\\"))
                                {
                                    try
                                    {
                                        String subPath = Path.Combine(userFolder, "AppData", "Local", "Temp");
                                        if (Directory.Exists(subPath))
                                        {
                                            checkPaths.Add(subPath);
                                        }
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
                            checkPaths.ForEach(checkFolderForOldUpdate);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                        // Logged whether or not the pass ran into an error.
                        Log.Info("Finished check for old update files");
                    }, true);
                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not generate cleanup old update files thread");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Finds every file named updateInstaller.zip below path and removes old ones, unless the
        /// zip's containing folder has a name starting with instanz in any case. A zip in a shared
        /// folder is deleted on its own; any other containing folder is handed to DeleteIfExists.
        /// Errors on one file are logged and the scan goes on.
        /// </summary>
        private void checkFolderForOldUpdate(String path)
        {
            try
            {
                Log.Info("Check folder {0} for old update files", path);
                // Directory.Exists returns false for null or empty paths, so the null entries of
                // the candidate list end here.
                if (!Directory.Exists(path))
                {
                    Log.Info("Folder {0} not exists", path);
                    return;
                }
                // Checked before searching so a folder the service cannot use is skipped with an
                // info line instead of a warning.
                if (!DirectoryUtils.HasPermissions(path))
                {
                    Log.Info("unicorn has no permissions for folder {0}", path);
                    return;
                }
                DirectoryInfo currentDirectory = new DirectoryInfo(path);
                // GetFiles collects every match before the loop, so a folder removed for one match
                // can still show up for a later match, whose removal then fails and is logged by
                // the inner catch; an unreadable subfolder makes GetFiles throw and ends the scan
                // of this root in the outer catch.
                foreach (FileInfo fileInfo in currentDirectory.GetFiles("updateInstaller.zip", SearchOption.AllDirectories))
                {
                    try
                    {
                        String filePath = Path.GetFullPath(fileInfo.FullName);
                        String name = Path.GetFileName(filePath.Substring(0, filePath.LastIndexOf(Path.DirectorySeparatorChar)));
                        Log.Info("Found folder {0}", name);
                        if (!name.ToLower().StartsWith("instanz"))
                        {
                            // A zip lying directly in a shared folder, such as a temp folder, the
                            // profile or one of its top folders, is removed alone once it is a day old.
                            if (isSharedFolder(fileInfo.DirectoryName, path))
                            {
                                // "A day old" means created before this moment yesterday: a file
                                // created at 09:00 Monday is deleted by the first pass after 09:00
                                // Tuesday.
                                if (fileInfo.CreationTime < DateTime.Now.AddDays(-1))
                                {
                                    fileInfo.Delete();
                                    Log.Info("{0} successfully deleted", fileInfo.FullName);
                                }
                            }
                            else if (Directory.GetCreationTime(fileInfo.DirectoryName) < DateTime.Now.AddDays(-1))
                            {
                                // Here the age of the folder itself, not of the zip, decides; a
                                // folder created within the last day is only logged as not old
                                // enough.
                                DirectoryUtils.DeleteIfExists(fileInfo.DirectoryName, true);
                                Log.Info("{0} successfully deleted", name);
                                Thread.Sleep(50);
                            }
                            else
                            {
                                    Log.Info("{0} is not old enough", name);
                            }
                        }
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
        /// Decides whether a zip's folder must be kept: it is kept when it equals the scanned root,
        /// the profile or one of the known temp folders, or when it sits directly inside the
        /// profile. Example with profile C:\Users\x: C:\Users\x\Downloads is shared, so only the
        /// zip is deleted, while C:\Users\x\Downloads\setup is not, so that folder goes to
        /// DeleteIfExists.
        /// </summary>
        private static bool isSharedFolder(String folder, String root)
        {
            // Paths are made absolute and stripped of trailing separators, so C:\Temp\ and C:\Temp
            // compare equal; a path that GetFullPath rejects throws, and the caller logs it for
            // that file.
            Func<String, String> norm = p => Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            String profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            List<String> shared = new List<String>() {
                root,
                profile,
                Path.GetTempPath(),
                UnicornEnvironment.TempDirPath,
                Environment.GetEnvironmentVariable("TEMP"),
                Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp")
            };
            String normalizedFolder = norm(folder);
            String parent = Path.GetDirectoryName(normalizedFolder);
            // Null or empty entries are skipped before normalizing, and all comparisons ignore
            // case.
            return shared.Any(s => !String.IsNullOrEmpty(s) && String.Equals(norm(s), normalizedFolder, StringComparison.OrdinalIgnoreCase)) ||
                (!String.IsNullOrEmpty(parent) && !String.IsNullOrEmpty(profile) && String.Equals(norm(parent), norm(profile), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates a repeating System.Timers.Timer with intervall in milliseconds, registers it in
        /// timers and starts it; the action then runs on a pool thread at each tick. A non-positive
        /// intervall adds nothing at all, which also keeps the Timer constructor from throwing on
        /// such values.
        /// </summary>
        private void AddTimer(int intervall, Action action, bool executeNow = false)
        {
            if (intervall > 0) {
                Timer timer = new Timer(intervall);
                timer.AutoReset = true;
                timer.Elapsed += (sender, args) => {
                    action.Invoke();
                };
                if (timers == null) {
                    timers = new List<Timer>();
                }
                // Add and Start happen under the list's lock so the OnStop loop cannot run while a
                // timer is being added.
                lock (timers) {
                    timers.Add(timer);
                    timer.Start();
                }
                if (executeNow) {
                    // This one-off run is on its own untracked thread, so OnStop neither joins nor
                    // aborts it, and it can overlap the first tick if it runs long.
                    new Thread(() => {
                        action.Invoke();
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Raises the stop flag, then stops, closes and disposes every registered timer, and
        /// finally waits up to 15 s for each job thread before aborting it. Since each job thread
        /// ends once its timer is added, the joins normally return at once, and the worst case is
        /// seven waits of 15 s.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info("Stopping update service");
            Log.Method();
            ExceptionUtils.DoCatched(() => stop = true);
            try {
                Log.Info("Stopping timers");
                if (timers != null) {
                    lock (timers) {
                        foreach (Timer timer in timers) {
                            // Each call is wrapped separately so a timer that fails to stop is
                            // still closed and disposed, and the loop goes on to the next timer.
                            ExceptionUtils.DoCatched(timer.Stop);
                            ExceptionUtils.DoCatched(timer.Close);
                            ExceptionUtils.DoCatched(timer.Dispose);
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e);
            }
            //try stop update service thread
            try {
                if (threadUpdateService != null) {
                    // Each thread gets its own try block, so an error on one thread does not keep
                    // the later threads from being joined and aborted.
                    threadUpdateService.Join(15000); // 15 seconds
                }
                if (threadUpdateService != null) {
                    threadUpdateService.Abort();
                }
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception) {
                // ignore
            }
            //try stop close duplicate applications thread
            try {
                if (threadCloseDuplicateApplications != null) {
                    threadCloseDuplicateApplications.Join(15000); // 15 seconds
                }
                if (threadCloseDuplicateApplications != null) {
                    threadCloseDuplicateApplications.Abort();
                }
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception) {
                // ignore
            }
            //try stop watchdog thread
            try {
                if (threadWatchdog != null) {
                    threadWatchdog.Join(15000); // 15 seconds
                }
                if (threadWatchdog != null) {
                    threadWatchdog.Abort();
                }
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception) {
                // ignore
            }
            //try stop log monitor thread
            try {
                if (threadLogMonitor != null) {
                    threadLogMonitor.Join(15000); // 15 seconds
                }
                if (threadLogMonitor != null) {
                    threadLogMonitor.Abort();
                }
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception) {
                // ignore
            }
            //try stop cleanup old update files thread
            try {
                if (threadCleanupOldUpdateFiles != null) {
                    threadCleanupOldUpdateFiles.Join(15000); // 15 seconds
                }
                if (threadCleanupOldUpdateFiles != null) {
                    threadCleanupOldUpdateFiles.Abort();
                }
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception) {
                // ignore
            }
            //try stop resources limit thread
            try {
                if (threadRessourcesLimit != null) {
                    threadRessourcesLimit.Join(15000); // 15 seconds
                }
                if (threadRessourcesLimit != null) {
                    threadRessourcesLimit.Abort();
                }
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception) {
                // ignore
            }
            //try stop services restart thread
            try {
                if (threadServicesRestart != null) {
                    threadServicesRestart.Join(15000); // 15 seconds
                }
                if (threadServicesRestart != null) {
                    threadServicesRestart.Abort();
                }
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception) {
                // ignore
            }
            Log.Info("Stopped update service");
        }

        private static Mindscape.Raygun4Net.RaygunClient raygunClient = new Mindscape.Raygun4Net.RaygunClient("RAYGUN_API_KEY");
    }
}
