/*
 * Runs a single update pass. If this process is not already the temp copy, it relaunches itself
 * from the temp environment. It then loads the application settings and uses an updateSystem.Net
 * controller to query an update server, download any found release after a random delay and
 * install it. Search, download and install are chained through controller events, one-shot timers
 * and a worker thread, while the main thread only sleeps until the shared deadline end passes.
 * Before installing, ExecuteUpdate checks every shop's Wawi version, zips a rollup point, stops
 * the services and kills listed processes. Exit then clears the update flags, starts the services
 * again and ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using updateSystemDotNet;
using updateSystemDotNet.Core.Types;
using Draderel.Common;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Updater;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;
using Draderel.Common.Database;
using System.Diagnostics;
using Timer = System.Timers.Timer;

namespace Draderel.Updater
{
    /// <summary>
    /// All state here is static and is shared between the main thread, the controller event
    /// handlers, the timer callbacks and the ExecuteUpdate thread, so values set in Main are read
    /// later from other threads.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Copied from the stored settings in Main. When true, the download after a found update
        /// waits 0 to 4 random minutes; when false, it starts almost at once.
        /// </summary>
        private static bool InitialUpdateDone = false;
        /// <summary>
        /// Loaded once in Main and kept for the whole run. It stays null when that load fails,
        /// which SearchUpdates checks before reading the update channels. LastUpdateSearch is
        /// written back through this same instance, and the rollup pruning also reads its
        /// MaxUpdateRollupPoints.
        /// </summary>
        private static ApplicationSettings applicationSettings;

        /// <summary>
        /// Starts at VersionUtils.Standardversion and is only overwritten during installation,
        /// where it ends up holding the version handed to Update.
        /// </summary>
        private static Version UpdateVersion = VersionUtils.Standardversion;
        #region main
        /// <summary>
        /// Startup order: relaunch from the temp environment if needed, hook the crash handler,
        /// load settings and proxy, run MissingSettingsUtils.Check, then block inside
        /// SearchUpdates. A failure in the settings or missing-settings steps is logged or ignored,
        /// so the search still runs, using default channels if needed.
        /// </summary>
        private static void Main(string[] args)
        {
            // Prüfen, ob temp-Environment verwendet werden muss
            if (!UnicornEnvironment.IsTempEnvironment)
            {
                // When this is not the temp copy, RunLocalTemp starts Updater.exe there and this
                // process ends with code 0. Only if that launch throws does this process go on and
                // run the update from its current location.
                try
                {
                    Log.Info("Start updater in temp environment ... (" + UnicornEnvironment.TempEnvironmentPath + ")");
                    UnicornEnvironment.RunLocalTemp(true, "Updater.exe");
                    Environment.Exit(0);
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                    Log.Warning("Problem on temp environment, so start updater directly ...");
                }
            }

            // Registered after the relaunch step, so it covers the process that actually goes on
            // to search and install.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Log.Info("  ");
            Log.Info("  ============================");
            Log.Info("   STARTING UNICORN 2 UPDATER ");
            Log.Info("  ============================");
            Log.Info("  ");
            Log.Info("  by telmevik software");
            Log.Info("  Copyright 2012 - " + DateTime.Now.Year);
            Log.Info("  ");

            try
            {
                // One UnicornLogin session loads the settings, sets the shared default proxy from
                // them and copies InitialUpdateDone. If the load throws, applicationSettings stays
                // null and the catch below only logs a warning.
                DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
                {
                    applicationSettings = unicorn.LoadSettings();

                    ProxyUtils.DefaultProxy = applicationSettings.Proxy;

                    InitialUpdateDone = applicationSettings.InitialUpdateDone;
                }, new UnicornLogin());

                // Read after the session, so the log shows the proxy that the settings set.
                // Nothing is logged when no host is set.
                if (ProxyUtils.Host != null)
                {
                    Log.Info("Using proxy {0}:{1}", ProxyUtils.Host, ProxyUtils.Port);
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }

            #region Prepare Informations to set by user
            try
            {
                // Any exception from MissingSettingsUtils.Check is swallowed, so an incomplete
                // setup does not stop the update search.
                MissingSettingsUtils.Check();
            }
            catch (Exception)
            {
            }
            #endregion 

            // Returns only when the wait loop inside SearchUpdates ends. Paths that call Exit end
            // the process from within it instead.
            SearchUpdates();
        }
        #endregion

        #region UnhandledException
        /// <summary>
        /// Crash handler. It first fills the Raygun user data from the licence database, but only
        /// when an e-mail is stored, and then sends the exception. The licence lookup sits in an
        /// empty catch and the send goes through ExceptionUtils.DoCatched, so a reporting failure
        /// stays inside this handler.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Send Crash Report to Raygun.io
            try
            {
                // Uses a LicenceLogin session rather than UnicornLogin. The user block is only set
                // when GetEMail returns content; otherwise the report goes out without user data
                // being set here.
                DatabaseConnector.DoWith(delegate(DatabaseConnector licence)
                {
                    if (Licence.Lic.GetEMail(licence).HasContent())
                    {
                        Raygun.Client.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(Licence.Lic.GetEMail(licence));
                        Raygun.Client.UserInfo.IsAnonymous = false;
                        // FullName has the form "Firma (Inhaber), KdNr: number", built from
                        // GetFirma, GetInhaber and GetKdNr. Identifier holds the value returned by
                        // GetLicence.
                        Raygun.Client.UserInfo.FullName = $"{Licence.Lic.GetFirma(licence)} ({Licence.Lic.GetInhaber(licence)}), KdNr: {Licence.Lic.GetKdNr(licence)}";
                        Raygun.Client.UserInfo.Identifier = Licence.Lic.GetLicence(licence);
                        Raygun.Client.UserInfo.Email = Licence.Lic.GetEMail(licence);
                    }
                }, new LicenceLogin());
            }
            catch
            {
            }

            // ExceptionObject is cast with as, so an object that is not an Exception reaches Send
            // as null. Failures while sending are logged by DoCatched at warning level.
            ExceptionUtils.DoCatched(() => Raygun.Client.Send((e.ExceptionObject as System.Exception)), false, Log.LogLevel.Warning);
        }
        #endregion

        #region Update Search Method
        /// <summary>
        /// Builds the update controller, wires its four events and starts an asynchronous check,
        /// then sleeps until the shared deadline end passes. end starts ten minutes ahead. The
        /// no-update and download-error handlers pull it back to now, and a found update pushes it
        /// to DateTime.MaxValue, so this thread keeps the process alive until a later path calls
        /// Exit.
        /// </summary>
        private static void SearchUpdates()
        {
            Log.Method();

            // Captured by the handlers below, which move it either to stop or to prolong the wait
            // loop at the bottom of this method.
            DateTime end = DateTime.Now.AddMinutes(10);

            #region Search for updates
            // Marks the update as running in the registry. RemoveUpdateFlags resets this mark on
            // the ending paths.
            RegistryFlags.UpdateInProgress = true;

            // The environment directory must exist before the controller is pointed at it through
            // applicationLocation; it is also given full access for everyone.
            DirectoryUtils.CreateIfNotExists(UnicornEnvironment.EnvironmentPath);
            DirectoryUtils.GrantFullAccessToEveryone(UnicornEnvironment.EnvironmentPath);

            string url = "http://update.licence-server-1.example/";
            // Keeps the number of the chosen server for the "Update found on updateserver" log
            // line and the changelog blocks.
            int updateServer = 1;
            switch (new Random().Next(1, 3))
            {
                case 1: url = "http://update.licence-server-1.example/";
                    updateServer = 1;
                    break;
                case 2: url = "http://update.licence-server-2.example/";
                    updateServer = 2;
                    break;
                case 3: url = "http://update.licence-server-3.example/";
                    updateServer = 3;
                    break;
            }

            // Defaults used when the settings did not load: major and minor channels on, nightly
            // builds off, nothing skipped. If reading a property throws, the values assigned
            // before it are kept and the rest stay at these defaults.
            bool updateChannelMajor = true;
            bool updateChannelMinor = true;
            bool updateChannelNightlyBuild = false;
            List<Version> updatesToSkip = new List<Version>();

            if (applicationSettings != null)
            {
                try
                {
                    updateChannelMajor = applicationSettings.UpdateChannelMajor;
                    updateChannelMinor = applicationSettings.UpdateChannelMinor;
                    updateChannelNightlyBuild = applicationSettings.UpdateChannelNightlyBuild;
                    // A null skip list in the settings becomes an empty list, so the skip loop in
                    // updateFound can iterate it without a null check.
                    updatesToSkip = applicationSettings.UpdatesToSkip ?? new List<Version>();
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }
            }

            // The release filter maps the channels one to one: UpdateChannelMajor to final
            // releases, UpdateChannelMinor to beta and UpdateChannelNightlyBuild to alpha.
            // applicationLocation is the environment directory prepared above.
            updateController controller = new updateController
            {
                updateUrl = url,
                projectId = "00000000-0000-0000-0000-000000000000", // Project Id of server
                publicKey = "<RSAKeyValue><Modulus>vNMn+tq4c6Co+YV09ksVsdk1aM9Ap6qT8VtliiwsXAOnOcTtCQcrsgy7UFRrpSMscyMRTCr85klbFWRgHmJwPRXDBnvVHqHpvcnXcPYhuA7DlnpT6qTn0hmDrrI6s/sbzFmPJ24Ak4qsWzfrbKn5qhA9RLEenSAnR1tSB5uM9MEhHCDYIZONfmhguWhXoJMjKhxQDCdc6WWtOYNNKP3CZF/sGtKhjvCeR6hMfW9coTRohOUGoKYhtdBGNxUQslXFa5E/sD1IscpJMPxrQUbkAtNpr7KkpXS+HnoQyJuxYc7uE7St+ZxD8muFrnBhIPbsMSUWv7uGJkXHoab1fPEDZQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", // Public key for digital signatures
                releaseFilter =
                {
                    checkForFinal = updateChannelMajor,
                    checkForBeta = updateChannelMinor,
                    checkForAlpha = updateChannelNightlyBuild
                },

                autoCloseHostApplication = false, // Close the host application upon download & install execution (Default: true)
                autoCloseUpdateInstaller = true, // Close the update installer upon host application failure (Default: false)
                showDialogsInTaskbar = false, // Display native dialogs in the system taskbar (Default: true)
                enableLogging = true, // Create a log file for update events (Default: false)
                disableCancel = true, // Do not display cancel button
                applicationLocation = UnicornEnvironment.EnvironmentPath
            };

            // The installed version from VersionManager is handed to the controller as its current
            // release version and is logged in the same form.
            controller.releaseInfo.Version = VersionManager.Version.ToString();
            Log.Info("Current installed Version: {0}", VersionManager.Version);

            // One flag per ten-percent step, captured by the progress handler, so each step is
            // logged at most once during the download.
            bool step10printed = false;
            bool step20printed = false;
            bool step30printed = false;
            bool step40printed = false;
            bool step50printed = false;
            bool step60printed = false;
            bool step70printed = false;
            bool step80printed = false;
            bool step90printed = false;
            bool step100printed = false;

            // Lock object
            object locker = new object();

            // The lock serialises progress events, so overlapping events cannot log the same step
            // twice. The checks are separate ifs, not else-ifs, so one event can log several
            // steps: a jump from 5 to 35 percent logs 10%, 20% and 30% in that order.
            controller.downloadUpdatesProgressChanged += (object o, updateSystemDotNet.appEventArgs.downloadUpdatesProgressChangedEventArgs eventArgs) =>
            {
                lock (locker)
                {
                    if (eventArgs.ProgressPercentage >= 10 && !step10printed)
                    {
                        Log.Info("10%");
                        step10printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 20 && !step20printed)
                    {
                        Log.Info("20%");
                        step20printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 30 && !step30printed)
                    {
                        Log.Info("30%");
                        step30printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 40 && !step40printed)
                    {
                        Log.Info("40%");
                        step40printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 50 && !step50printed)
                    {
                        Log.Info("50%");
                        step50printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 60 && !step60printed)
                    {
                        Log.Info("60%");
                        step60printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 70 && !step70printed)
                    {
                        Log.Info("70%");
                        step70printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 80 && !step80printed)
                    {
                        Log.Info("80%");
                        step80printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 90 && !step90printed)
                    {
                        Log.Info("90%");
                        step90printed = true;
                    }
                    if (eventArgs.ProgressPercentage >= 100 && !step100printed)
                    {
                        Log.Info("100%");
                        step100printed = true;
                    }
                }
            };

            // End of the download. On error the run is cleaned up and ended here; on success the
            // install moves to a new thread.
            controller.downloadUpdatesCompleted += (object o, System.ComponentModel.AsyncCompletedEventArgs eventArgs) =>
            {
                if (eventArgs.Error != null)
                {
                    // The error path clears the database and registry flags, deletes the
                    // updateSystem.Net.Logs folder under the temp directory, pulls the deadline to
                    // now and calls Exit.
                    Log.Error("Error on download update {0}", eventArgs.Error);

                    // Clear update flags from database
                    RemoveUpdateFlags();

                    try
                    {
                        // Makes sure the temp root exists before looking for the log folder under
                        // it. The files are deleted one by one before the recursive delete of the
                        // folder; any failure is only logged.
                        DirectoryUtils.CreateIfNotExists(Path.GetTempPath());

                        string logDirectory = Path.Combine(Path.GetTempPath(), "updateSystem.Net.Logs");
                        if (Directory.Exists(logDirectory))
                        {
                            foreach (string file in Directory.GetFiles(logDirectory))
                            {
                                string filename = Path.GetFileName(file);
                                File.Delete(Path.Combine(logDirectory, filename));
                            }
                            Directory.Delete(logDirectory, true);
                        }
                    }
                    catch (FileNotFoundException fileNotFoundException)
                    {
                        Log.Warning("#1");
                        Log.Warning(fileNotFoundException);
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                    try
                    {
                        end = DateTime.Now;
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                    Exit();
                }
                else
                {
                    // On success, ExecuteUpdate runs on its own thread named Updater.ExecuteUpdate
                    // with a fresh UnicornLogin session, so this handler returns as soon as the
                    // thread has started.
                    Log.Info("Download update complete");

                    // Download complete create new thread and execute update
                    new Thread(() => DatabaseConnector.DoWith(unicorn => ExecuteUpdate(unicorn, controller), new UnicornLogin())) { Name = "Updater.ExecuteUpdate" }.Start();
                }
            };

            // Runs after each search. It saves the search time first, then ends the run if nothing
            // was found. A positive result does nothing here; the updateFound handler carries the
            // flow on.
            controller.checkForUpdatesCompleted += (object sender, updateSystemDotNet.appEventArgs.checkForUpdatesCompletedEventArgs args) =>
            {
                #region save searchdate in applicationsettings
                try
                {
                    // Writes to the instance loaded in Main. If that instance is null or the save
                    // fails, the empty catch drops the error and the search time is not stored.
                    applicationSettings.LastUpdateSearch = DateTime.Now;
                    DatabaseConnector.DoWithUnicorn(delegate (DatabaseConnector unicorn)
                    {
                        unicorn.SaveSettings("Updater", applicationSettings);
                    });
                }
                catch
                {
                }
                #endregion

                #region clean up (updater is only for update)
                Log.Info("Check for updates complete");

                // An error is only logged here. Whether the run ends depends only on args.Result
                // below.
                if (args.Error != null)
                {
                    Log.Error("Error on looking for an update: {0}", args.Error);
                }

                // No update found: the same cleanup as after a failed download (flags cleared,
                // temp log folder removed, deadline pulled to now), followed by Exit.
                if (!args.Result)
                {
                    Log.Info("No update found");

                    // Clear update flags from database
                    RemoveUpdateFlags();

                    try
                    {
                        DirectoryUtils.CreateIfNotExists(Path.GetTempPath());

                        string logDirectory = Path.Combine(Path.GetTempPath(), "updateSystem.Net.Logs");
                        if (Directory.Exists(logDirectory))
                        {
                            foreach (string file in Directory.GetFiles(logDirectory))
                            {
                                string filename = Path.GetFileName(file);
                                File.Delete(Path.Combine(logDirectory, filename));
                            }
                            Directory.Delete(logDirectory, true);
                        }
                    }
                    catch (FileNotFoundException fileNotFoundException)
                    {
                        Log.Warning("#2");
                        Log.Warning(fileNotFoundException);
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                    try
                    {
                        end = DateTime.Now;
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                    Exit();
                }
                #endregion
            };

            // An update was found. This handler saves the search time, picks a delay for load
            // control, checks the skip list, appends the changelog and then starts a one-shot
            // timer for the download.
            controller.updateFound += (object sender, updateSystemDotNet.appEventArgs.updateFoundEventArgs args) =>
            {
                #region save searchdate in applicationsettings
                try
                {
                    applicationSettings.LastUpdateSearch = DateTime.Now;
                    DatabaseConnector.DoWithUnicorn(delegate (DatabaseConnector unicorn)
                    {
                        unicorn.SaveSettings("Updater", applicationSettings);
                    });
                }
                catch
                {
                }
                #endregion 

                #region next search
                // Next(0, 5) returns 0 to 4. Before the initial update is done, delay stays 0 and
                // the download starts right away.
                Random random = new Random();

                int delay = 0;
                if (InitialUpdateDone)
                {
                    delay = random.Next(0, 5);
                }

                // downloadTime is only used in the log and the changelog; the timer below uses
                // delay directly.
                DateTime downloadTime = DateTime.Now.AddMinutes(delay);

                // An update was found: every further path ends the process via Exit()
                end = DateTime.MaxValue;

                // The last entry of newUpdatePackages counts as the found version for the skip
                // check and the log. The checks before the download and before the install use the
                // highest parseable package version instead.
                Version updateVersion = new Version(args.Result.newUpdatePackages[args.Result.newUpdatePackages.Count - 1].releaseInfo.Version);
                Log.Info("Update found, version {0}", updateVersion);
                Log.Info("Update found on updateserver: {0}", updateServer.ToString());

                #region Skip update if rollup is already done
                bool updateSkip = false;
                foreach (Version skipVersion in updatesToSkip)
                {
                    if (skipVersion.Equals(updateVersion))
                    {
                        updateSkip = true;
                    }
                }

                // A skipped version marks the update as unavailable, clears the flags and ends the
                // process. Exit clears the flags once more on its own.
                if (updateSkip)
                {
                    Log.Info("Update skipped, because of rollup for this version already done!", updateVersion);

                    try
                    {
                        DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                        {
                            SetAvailable(unicorn, false);
                        }, new UnicornLogin());
                    }
                    catch
                    {
                    }
                    ExceptionUtils.DoCatched(() => RemoveUpdateFlags());
                    Exit();
                }
                #endregion 

                // Adds one block per package: header, version, release type (with the step number
                // only for alpha and beta), release, found and download times, size, server, an
                // optional SERVICEPACK marker, the description and the German changelog text.
                StringBuilder sbChangelog = new StringBuilder();

                foreach (updatePackage package in args.Result.newUpdatePackages)
                {
                    sbChangelog.AppendLine("-----------------------------------------");
                    sbChangelog.AppendLine("unicorn 2 Update");
                    sbChangelog.AppendLine(string.Format("Version: {0}", package.releaseInfo.Version));
                    sbChangelog.AppendLine(string.Format("Status: {0} {1}", package.releaseInfo.Type, package.releaseInfo.Type == releaseTypes.Alpha || package.releaseInfo.Type == releaseTypes.Beta ? package.releaseInfo.Step.ToString() : string.Empty));
                    try
                    {
                        // If converting ReleaseDate throws, the remaining date lines and the size
                        // line of this block are skipped and a warning is logged. The server line
                        // and the rest of the block are still written.
                        sbChangelog.AppendLine(string.Format("Erschienen am {0} um {1} Uhr", Convert.ToDateTime(package.ReleaseDate).ToString("dd.MM.yyyy"), Convert.ToDateTime(package.ReleaseDate).ToString("HH:mm:ss")));
                        sbChangelog.AppendLine(string.Format("Gefunden am {0} um {1} Uhr", DateTime.Now.ToString("dd.MM.yyyy"), DateTime.Now.ToString("HH:mm:ss")));
                        sbChangelog.AppendLine(string.Format("Download am {0} um {1} Uhr", downloadTime.ToString("dd.MM.yyyy"), downloadTime.ToString("HH:mm:ss")));
                        // Size in megabytes is the byte count divided by 1048576, formatted with
                        // ##.##. For example, 1572864 bytes gives 1.5, and values below 1 lose the
                        // leading zero, so 524288 bytes gives .5.
                        sbChangelog.AppendLine(string.Format("Größe: {0} MB", (package.packageSize / 1048576.00).ToString(@"##.##")));
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }
                    ExceptionUtils.DoCatched(() =>
                    {
                        sbChangelog.AppendLine(string.Format("Updateserver: {0}", updateServer));
                    });
                    sbChangelog.AppendLine();
                    if (package.isServicePack)
                    {
                        sbChangelog.AppendLine("SERVICEPACK");
                        sbChangelog.AppendLine();
                    }
                    sbChangelog.AppendLine();
                    sbChangelog.AppendLine(package.Description);
                    sbChangelog.AppendLine();
                    sbChangelog.AppendLine("Changelog:");
                    sbChangelog.AppendLine();
                    sbChangelog.AppendLine(controller.currentUpdateResult.Changelogs[package].germanChanges);
                    sbChangelog.AppendLine();
                }

                // Changelog.txt in the environment directory is appended to and never replaced, so
                // each found update adds its blocks after the earlier ones. A write failure is
                // only logged.
                string changelog = Path.Combine(UnicornEnvironment.EnvironmentPath, "Changelog.txt");
                string changes = sbChangelog.ToString();

                #region write changelog to environment dir
                try
                {
                    File.AppendAllText(changelog, changes, Encoding.Default);
                }
                catch (FileNotFoundException fileNotFoundException)
                {
                    Log.Warning("#3");
                    Log.Warning(fileNotFoundException);
                }
                catch (Exception exception)
                {
                    Log.Warning("Error on writing changelog: {0}", exception.Message);
                }
                #endregion

                Log.Info("See changelog at {0}", changelog);
                Log.Info("Wait for download {0} minutes (load control) (= {1})", delay, downloadTime);

                // System.Timers.Timer does not accept an interval of zero, so a delay of 0 becomes
                // 1 ms; a delay of 3 minutes gives 3 * 60 * 1000 = 180000 ms. With AutoReset off,
                // the timer fires once.
                Timer timer = new Timer(delay * 60 * 1000 > 0 ? delay * 60 * 1000 : 1) { AutoReset = false };
                // Runs on a timer thread. It first checks again whether the found version is
                // already installed and only then starts the download. If either check calls Exit,
                // the download never starts.
                timer.Elapsed += (object s, ElapsedEventArgs a) =>
                {
                    #region check updated version and dates - cancel if processed
                    try
                    {
                        DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                        {
                            Version foundMaximumVersion = new Version(0, 0, 0, 0);
                            foreach (updatePackage updatePackage in controller.currentUpdateResult.newUpdatePackages)
                            {
                                try
                                {
                                    if (new Version(updatePackage.releaseInfo.Version) > foundMaximumVersion)
                                        foundMaximumVersion = new Version(updatePackage.releaseInfo.Version);
                                }
                                catch (Exception exception)
                                {
                                    Log.Warning(exception);
                                }
                            }

                            if (foundMaximumVersion > new Version(0, 0, 0, 0) && VersionManager.Version >= foundMaximumVersion)
                            {
                                Log.Info("Update already installed, not needet to install update again, quit updater now.");

                                SetAvailable(unicorn, false);

                                // Clear update flags from database
                                RemoveUpdateFlags();

                                Exit();
                            }

                            ApplicationSettings settings = null;
                            try
                            {
                                settings = unicorn.LoadSettings();

                                if (settings != null && settings.Version >= foundMaximumVersion)
                                {
                                    Log.Info("Update already installed, not needet to install update again, quit updater now.");

                                    SetAvailable(unicorn, false);

                                    // Clear update flags from database
                                    RemoveUpdateFlags();

                                    Exit();
                                }
                            }
                            catch (Exception exception)
                            {
                                Log.Warning(exception);
                            }
                        }, new UnicornLogin());
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }
                    #endregion

                    #region Start download
                    // The result of the download arrives through the downloadUpdatesCompleted
                    // handler above, which either ends the run or starts ExecuteUpdate.
                    Log.Info("Download update now");
                    try
                    {
                        controller.downloadUpdates();
                    }
                    catch (Exception exception)
                    {
                        // No download event follows, so the wait ends here
                        Log.Error(exception);
                        end = DateTime.Now;
                    }
                    #endregion

                    // s is the timer that just fired. It is stopped, closed and disposed after the
                    // download was started, and each step is caught on its own.
                    Timer elapsedTimer = (Timer)s;
                    ExceptionUtils.DoCatched(() => elapsedTimer.Stop());
                    ExceptionUtils.DoCatched(() => elapsedTimer.Close());
                    ExceptionUtils.DoCatched(() => elapsedTimer.Dispose());
                };
                timer.Start();
                #endregion
            };

            #region check, search and download updates
            // checkForUpdatesAsync returns at once. Its results arrive through the handlers above
            // on other threads, while this thread checks end once per second.
            Log.Info("Updatecontroller is looking for an update");
            try
            {
                controller.checkForUpdatesAsync();

                while (DateTime.Now < end)
                {
                    Thread.Sleep(1000);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Updatecontroller crashes on looking for an update: {0}", exception.Message);
            }
            #endregion
            #endregion
        }
        #endregion

        #region SetVersion
        /// <summary>
        /// Writes the given version to the stored settings and to VersionManager. Each write has
        /// its own empty catch, so a database failure does not block the VersionManager write, and
        /// the other way round.
        /// </summary>
        public static void SetVersion(Version version)
        {
            #region wawi
            try
            {
                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                {
                    ApplicationSettings settings = unicorn.LoadSettings();

                    settings.Version = version;

                    unicorn.SaveSettingsWithoutDelete("Updater", settings, true);
                }, new UnicornLogin());
            }
            catch (Exception)
            {
            }
            #endregion

            #region regestry
            try
            {
                VersionManager.Version = version;
            }
            catch (Exception)
            {
            }
            #endregion
        }
        #endregion

        #region SetToken
        /// <summary>
        /// Stores the token in the two places IsLocal compares: the stored settings and
        /// RegistryFlags.Token. Each write fails silently on its own.
        /// </summary>
        public static void SetToken(string token)
        {
            #region wawi
            try
            {
                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                {
                    ApplicationSettings settings = unicorn.LoadSettings();

                    settings.Token = token;

                    unicorn.SaveSettingsWithoutDelete("Updater", settings, true);
                }, new UnicornLogin());
            }
            catch (Exception)
            {
            }
            #endregion

            #region regestry
            try
            {
                RegistryFlags.Token = token;
            }
            catch (Exception)
            {
            }
            #endregion
        }
        #endregion

        #region RemoveUpdateFlags
        /// <summary>
        /// Clear flags for update availability and UpdateInProgress
        /// </summary>
        public static void RemoveUpdateFlags()
        {
            #region wawi
            // Both database flags are cleared in one session. A failure there is swallowed, and
            // the registry flags below are still reset. Because it only writes fixed values,
            // repeated calls on one path leave the same result.
            try
            {
                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                {
                    SetAvailable(unicorn, false);
                    SetStartRemoteUpdate(unicorn, false);
                }, new UnicornLogin());
            }
            catch (Exception)
            {
            }
            #endregion

            #region registery
            try
            {
                // Resets the UpdateInProgress mark set at the start of SearchUpdates and sets its
                // validity value to null.
                RegistryFlags.UpdateInProgress = false;
                RegistryFlags.UpdateInProgressValid = null;
            }
            catch (Exception)
            {
            }
            #endregion
        }
        #endregion

        #region Exit
        /// <summary>
        /// Common end of a run: clear the flags, start the services with local forced to true (so
        /// the core service is started too), then end the process with code 0. Nothing after a call
        /// to Exit runs.
        /// </summary>
        private static void Exit()
        {
            RemoveUpdateFlags();
            StartServices(true);

            Environment.Exit(0);
        }
        #endregion

        #region ExecuteUpdate
        /// <summary>
        /// Runs on the Updater.ExecuteUpdate thread with the caller's session. In order, it repeats
        /// the already-installed check, sets UpdateAvailable, checks suppression and the Wawi
        /// version of every shop, writes a rollup zip and stops the services. Thirty seconds later
        /// it kills processes and installs; another sixty seconds later it moves the logs, restarts
        /// the services and exits.
        /// </summary>
        private static void ExecuteUpdate(DatabaseConnector unicorn, updateController controller)
        {
            #region check newest verion in wawisettings
            try
            {
                // The same already-installed check as in the download timer, run again here after
                // the download has finished.
                Version foundMaximumVersion = new Version(0, 0, 0, 0);
                foreach (updatePackage updatePackage in controller.currentUpdateResult.newUpdatePackages)
                {
                    try
                    {
                        if (new Version(updatePackage.releaseInfo.Version) > foundMaximumVersion)
                            foundMaximumVersion = new Version(updatePackage.releaseInfo.Version);
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }
                }

                if (foundMaximumVersion > new Version(0, 0, 0, 0) && VersionManager.Version >= foundMaximumVersion)
                {
                    Log.Info("Update already installed, not needet to install update again, quit updater now.");

                    SetAvailable(unicorn, false);

                    // Clear update flags from database
                    RemoveUpdateFlags();

                    Exit();
                }

                ApplicationSettings settings = null;
                try
                {
                    settings = unicorn.LoadSettings();

                    if (settings != null && settings.Version >= foundMaximumVersion)
                    {
                        Log.Info("Update already installed, not needet to install update again, quit updater now.");

                        SetAvailable(unicorn, false);

                        // Clear update flags from database
                        RemoveUpdateFlags();

                        Exit();
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
            #endregion

            // Set flags for availability
            Log.Info("Setting available");
            // UpdateAvailable is only set once the already-installed checks have passed. The
            // ending paths below clear it again through RemoveUpdateFlags.
            SetAvailable(unicorn, true);
            Log.Info("Available set");

            #region Perform update
            // local decides whether the core service is stopped here and restarted later; IsLocal
            // at the bottom of the class sets the rule.
            try
            {
                // load settings
                ApplicationSettings settings = unicorn.LoadSettings();

                // If environment is local, stop core service
                bool local = IsLocal(settings);

                #region Check if update should suppressed
                Log.Info("Check update suppressing");
                try
                {
                    settings = unicorn.LoadSettings();
                    // Updates are held back while SuppressUpdateUntil lies in the future; the else
                    // branch near the end of this method logs that and exits.
                    if (settings.SuppressUpdateUntil <= DateTime.Now)
                    {
                        // The stored Wawi bounds are the starting values. Each package's custom
                        // fields can only raise them, so the highest value across all packages
                        // wins. For example, a stored MinWawiVersion of 1.0 with packages giving
                        // 1.2 and 1.1 results in 1.2. Unparseable field values are ignored.
                        Version minWawiVersion = settings.MinWawiVersion;
                        Version exceedingWawiVersion = settings.ExceedingWawiVersion;
                        Version maxWawiVersion = settings.MaxWawiVersion;

                        foreach (updatePackage updatePackage in controller.currentUpdateResult.newUpdatePackages)
                        {
                            if (updatePackage.customFields.ContainsKey("MinWawiVersion"))
                            {
                                try
                                {
                                    Version packageVersion = new Version(updatePackage.customFields["MinWawiVersion"]);
                                    if (packageVersion > minWawiVersion)
                                        minWawiVersion = packageVersion;
                                }
                                catch
                                {
                                }
                            }
                            if (updatePackage.customFields.ContainsKey("ExceedingWawiVersion"))
                            {
                                try
                                {
                                    Version packageVersion = new Version(updatePackage.customFields["ExceedingWawiVersion"]);
                                    if (packageVersion > exceedingWawiVersion)
                                        exceedingWawiVersion = packageVersion;
                                }
                                catch
                                {
                                }
                            }
                            if (updatePackage.customFields.ContainsKey("MaxWawiVersion"))
                            {
                                try
                                {
                                    Version packageVersion = new Version(updatePackage.customFields["MaxWawiVersion"]);
                                    if (packageVersion > maxWawiVersion)
                                        maxWawiVersion = packageVersion;
                                }
                                catch
                                {
                                }
                            }
                        }
                        Log.Info("MinWawiVersion in update is {0}", minWawiVersion);
                        Log.Info("MaxWawiVersion in update is {0}", maxWawiVersion);
                        if (exceedingWawiVersion != null)
                        {
                            Log.Info("ExceedingWawiVersion in update is {0}", exceedingWawiVersion);
                        }

                        #region Check for wawi version compatibility
                        // Check JTL Version
                        // Some updates need special JTLs...
                        // Ask the update file

                        Log.Info("Check wawi version for all shops");

                        // A single shop outside the bounds is enough to cancel. A shop whose check
                        // throws is skipped by the empty catch and does not cancel the update.
                        bool doCancelUpdate = false;
                        try
                        {
                            // Every UShop row is checked. If the shop query itself throws, no shop
                            // is checked and the update goes on.
                            foreach (UShop shop in unicorn.Select<UShop>().Execute())
                            {
                                try
                                {
                                    ShopSettings tmpSettings = unicorn.LoadSettings(shop, false);
                                    try
                                    {
                                        // SearchNewArtikel is read and assigned back unchanged
                                        // before the shop settings are saved again. Any failure in
                                        // that save is ignored.
                                        bool tmpValue = tmpSettings.SearchNewArtikel;
                                        tmpSettings.SearchNewArtikel = tmpValue;
                                        unicorn.SaveSettingsWithoutDelete("Updater", shop, tmpSettings, false);
                                    }
                                    catch
                                    {
                                    }

                                    Version actualWawiVersion = new Version(0,0,0,0);

                                    DatabaseConnector.DoWith(delegate (DatabaseConnector wawi)
                                    {
                                        TVersion versionTable = wawi.Select<TVersion>().ExecuteFirst();
                                        actualWawiVersion = versionTable != null ? versionTable.Version : new Version(0, 0, 0, 0);
                                    }, tmpSettings.JtlAccess);

                                    // A shop exactly at exceedingWawiVersion passes both bounds.
                                    // For example, with min 1.2, max 1.5 and exceeding 1.7, a shop
                                    // at 1.7 passes, while a shop at 1.6 or 1.1 cancels the
                                    // update.
                                    if (actualWawiVersion != exceedingWawiVersion && actualWawiVersion < minWawiVersion)
                                    {
                                        doCancelUpdate = true;
                                        Log.Info("{0} Shop {1} does not achieve minimum wawi version of update (shop is: {2}, update needs at least: {3})", shop.Marketplace, shop.Name, actualWawiVersion, minWawiVersion);
                                    }
                                    if (actualWawiVersion != exceedingWawiVersion && actualWawiVersion > maxWawiVersion)
                                    {
                                        doCancelUpdate = true;
                                        Log.Info("{0} Shop {1} does not achieve maximum wawi version of update (shop is: {2}, update needs at most: {3})", shop.Marketplace, shop.Name, actualWawiVersion, maxWawiVersion);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }

                        // Cancelling starts the services with the real local value, and Exit then
                        // starts them again with local forced to true. The services have not been
                        // stopped yet at this point.
                        if (doCancelUpdate)
                        {
                            Log.Info("Found at least 1 shop that does not achieve the minimum or maximum wawi version of the update");
                            Log.Info("Cancel unicorn update now");
                            Log.Info("Please update all your wawis connected with unicorn to a version between {0} or {1}", minWawiVersion, maxWawiVersion);

                            SetAvailable(unicorn, false);

                            // Clear update flags from database
                            RemoveUpdateFlags();

                            StartServices(local);
                            Exit();
                        }
                        #endregion

                        #region Create rollup-point
                        try
                        {
                            // The zip is named after VersionUtils.Version, for example
                            // 3.1.0.0.zip; RollupVersion parses that name back when old points are
                            // pruned.
                            Log.Info(string.Format("Create update-rollup-point: {0}", VersionUtils.Version));

                            //This path is a directory
                            if (!Directory.Exists(UnicornEnvironment.RollupPath))
                            {
                                Directory.CreateDirectory(UnicornEnvironment.RollupPath);
                            }

                            ExceptionUtils.DoCatched(() => DirectoryUtils.GrantFullAccessToEveryone(UnicornEnvironment.RollupPath));
                            string rollupPointZip = Path.Combine(UnicornEnvironment.RollupPath,
                                    string.Format("{0}.zip",VersionUtils.Version));
                            try
                            {
                                bool step10printed = false;
                                bool step20printed = false;
                                bool step30printed = false;
                                bool step40printed = false;
                                bool step50printed = false;
                                bool step60printed = false;
                                bool step70printed = false;
                                bool step80printed = false;
                                bool step90printed = false;
                                bool step100printed = false;

                                // Adds every file under the environment directory, except files
                                // whose name contains dbserver, whose extension contains sql, or
                                // whose full path contains temp or rollup.
                                var zip = Draderel.Utils.Zip.Create(rollupPointZip);
                                int allFiles = 0;
                                try
                                {
                                    // allFiles counts every file, skipped ones included, and stays
                                    // 0 if counting throws. A value of 0 turns off all percentage
                                    // logs below through the allFiles > 0 tests, and through them
                                    // the 100% log as well.
                                    allFiles = Directory.EnumerateFiles(UnicornEnvironment.EnvironmentPath, "*.*", SearchOption.AllDirectories).Count();
                                }
                                catch { }
                                int actualFile = 0;
                                foreach (var file in Directory.EnumerateFiles(UnicornEnvironment.EnvironmentPath, "*.*", SearchOption.AllDirectories))
                                {
                                    string filename = Path.GetFileNameWithoutExtension(file);

                                    string fileExtension = Path.GetExtension(file);
                                    if ((TextUtils.Contains(filename, false, new[] { "dbserver" }) ||
                                         TextUtils.Contains(fileExtension, false, new[] { "sql" }) ||
                                         TextUtils.Contains(file, false, new[] { "temp" }) ||
                                         TextUtils.Contains(file, false, new[] { "rollup" })))
                                        continue;

                                    Draderel.Utils.Zip.AddFile(zip, file, UnicornEnvironment.EnvironmentPath);

                                    actualFile++;

                                    // The percentage is added files over all files: with 200
                                    // files, the 10% step is logged at the 20th added file.
                                    if (!step10printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 10.0)
                                    {
                                        Log.Info("10%");
                                        step10printed = true;
                                    }
                                    if (!step20printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 20.0)
                                    {
                                        Log.Info("20%");
                                        step20printed = true;
                                    }
                                    if (!step30printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 30.0)
                                    {
                                        Log.Info("30%");
                                        step30printed = true;
                                    }
                                    if (!step40printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 40.0)
                                    {
                                        Log.Info("40%");
                                        step40printed = true;
                                    }
                                    if (!step50printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 50.0)
                                    {
                                        Log.Info("50%");
                                        step50printed = true;
                                    }
                                    if (!step60printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 60.0)
                                    {
                                        Log.Info("60%");
                                        step60printed = true;
                                    }
                                    if (!step70printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 70.0)
                                    {
                                        Log.Info("70%");
                                        step70printed = true;
                                    }
                                    if (!step80printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 80.0)
                                    {
                                        Log.Info("80%");
                                        step80printed = true;
                                    }
                                    if (!step90printed && allFiles > 0 && ((double)actualFile / allFiles) * 100.0 >= 90.0)
                                    {
                                        Log.Info("90%");
                                        step90printed = true;
                                    }
                                    // The 100% log needs the 90% step already logged and at least
                                    // allFiles - 5 added files; with 200 files that means 195.
                                    if (!step100printed && step90printed && actualFile >= (allFiles - 5))
                                    {
                                        Log.Info("100%");
                                        step100printed = true;
                                    }
                                }
                                Draderel.Utils.Zip.Close(zip);
                            }
                            catch (Exception exception)
                            {
                                // A failed zip is only logged. Pruning and the update itself go
                                // on, even without a complete rollup point.
                                Log.Error(exception);
                            }
                            string[] rollupPoints = Directory.GetFiles(UnicornEnvironment.RollupPath);
                            if (rollupPoints != null && (rollupPoints.Length - applicationSettings.MaxUpdateRollupPoints - 1) > 0)
                            {
                                Array.Sort(rollupPoints, (a, b) => RollupVersion(a).CompareTo(RollupVersion(b)));

                                var pointsToRemove = new List<string>();
                                for (int i = 0; i < (rollupPoints.Length - applicationSettings.MaxUpdateRollupPoints - 1); i++)
                                {
                                    ExceptionUtils.DoCatched(delegate
                                    {
                                        pointsToRemove.Add(rollupPoints[i]);
                                    });
                                }

                                // Paths are gathered first and deleted afterwards. Each failed
                                // delete is logged and the next file is still tried.
                                foreach (var pointToRemove in pointsToRemove)
                                {
                                    try
                                    {
                                        ExceptionUtils.DoCatched(delegate {
                                            Log.Info("Clear old update-rollup-point: {0}", Path.GetFileName(pointToRemove).ToLower().Replace(".zip", ""));
                                        });
                                        System.IO.File.Delete(pointToRemove);
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.Warning(exception);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any failure in the rollup step is logged only at verbose level, and
                            // the update continues.
                            Log.Verbose(exception);
                        }
                        #endregion

                        Log.Info("Environment is {0}local", local ? string.Empty : "not ");

                        Log.Info("Stopping services");
                        // StopServices reads service status outside its try blocks, so a failing
                        // status query ends up in the catch near the end of this method, which
                        // clears the flags and exits.
                        StopServices(local);
                        Log.Info("Services stopped");

                        #region Wait before install update
                        {
                            // After the services stop, the install waits 30 seconds on a one-shot
                            // timer. This thread then returns, and the process stays alive through
                            // the main thread's wait loop, whose end was set to DateTime.MaxValue.
                            int waitSeconds = 30;
                            DateTime dT = DateTime.Now.AddSeconds(waitSeconds);
                            Log.Info("Wait {0} seconds", waitSeconds);
                            Timer timer = new Timer(waitSeconds * 1000) { AutoReset = false };
                            timer.Elapsed += (object s, ElapsedEventArgs a) =>
                            {
                                #region Kill persitent unicorn processes
                                Log.Info("Kill persistent processes");
                                Log.Info("Wait 0-90 seconds");
                                // Processes are killed by name; two spellings of one name that
                                // differ only in case are both listed. Other Updater processes
                                // follow, with this process's Id handed over in the list.
                                ProcessUtils.KillProcesses("Draderel");
                                ProcessUtils.KillProcesses("Core");
                                ProcessUtils.KillProcesses("UpdateService");
                                ProcessUtils.KillProcesses("Logistican");
                                ProcessUtils.KillProcesses("LogViewer");
                                ProcessUtils.KillProcesses("HeidiSQL");
                                ProcessUtils.KillProcesses("heidisql");
                                ProcessUtils.KillProcesses("prnthlpr");
                                ProcessUtils.KillProcesses("SumatraPDF");
                                ProcessUtils.KillProcesses("OrderService");
                                ProcessUtils.KillProcesses("StockService");
                                ProcessUtils.KillProcesses("DeletionService");
                                ProcessUtils.KillProcesses("WawiService");
                                ProcessUtils.KillProcesses("RessourcesService");

                                Process currentProcess = Process.GetCurrentProcess();
                                if (currentProcess != null && currentProcess.Id > 0)
                                {
                                    ProcessUtils.KillProcesses("Updater", new List<int>() { currentProcess.Id });
                                }
                                #endregion

                                #region Install update
                                Log.Info("Installing update");
                                try
                                {
                                    #region Install update on updatecontroller
                                    Log.Info("Apply update on updatecontroller");
                                    // After applyUpdate, the loop checks once per second until no
                                    // process named updateInstaller is running. This loop has no
                                    // time limit.
                                    controller.applyUpdate();

                                    Log.Info("Wait for updater finished ...");
                                    while (Process.GetProcessesByName("updateInstaller").Length > 0)
                                    {
                                        Thread.Sleep(1000);
                                    }
                                    Log.Info("... updater finished!");
                                    #endregion

                                    // Update updatecontroller on embedded updatecontroller
                                    #region Install update on updater

                                    // Read the current Version from Registry
                                    UpdateVersion = VersionManager.Version;
                                    // UpdateVersion starts from the installed version and takes
                                    // the version of each package for which
                                    // VersionComparer.IsVersionHigherOrEqual returns true. It ends
                                    // up holding the last package that passed, or the installed
                                    // version if none did.
                                    Log.Info("Get newest updateversion, installed version: {0}", UpdateVersion);

                                    foreach (updatePackage package in controller.currentUpdateResult.newUpdatePackages)
                                    {
                                        Log.Info("Is updateversion {0} higher or equal than installed version {1}", package.releaseInfo.Version, UpdateVersion);
                                        if (VersionComparer.IsVersionHigherOrEqual(UpdateVersion, new Version(package.releaseInfo.Version)))
                                        {
                                            Log.Info("Yes, updateversion {0} is higher or equal", package.releaseInfo.Version);
                                            UpdateVersion = new Version(package.releaseInfo.Version);
                                        }
                                        else
                                        {
                                            Log.Info("No");
                                        }
                                    }
                                    Log.Info("Newest updateversion: {0}", UpdateVersion);

                                    // Write Version to Registry
                                    Update updater = new Update(UpdateVersion, VersionManager.Version);

                                    Log.Info("Apply update on updater");
                                    // Update is built from the chosen UpdateVersion and the
                                    // current VersionManager.Version, then applied.
                                    updater.Apply();
                                    Log.Info("applied");
                                    #endregion
                                }
                                catch (updateSystemDotNet.appExceptions.invalidSignatureException exception)
                                {
                                    // Each failure type is only logged with its own message. In
                                    // every case the flow goes on to clear the flags and start the
                                    // log-move timer.
                                    Log.Error("Updatedownload was invalid {0}", exception.Message);
                                }
                                catch (InvalidOperationException exception)
                                {
                                    Log.Error("No update found {0}", exception.Message);
                                }
                                catch (DirectoryNotFoundException exception)
                                {
                                    Log.Error("Downloadfolder not found {0}", exception.Message);
                                }
                                catch (FileNotFoundException exception)
                                {
                                    Log.Error("Updateinstaller or updatepackage not found {0}", exception.Message);
                                }
                                catch (Exception exception)
                                {
                                    Log.Error("Error on installing update {0}", exception.Message);
                                }
                                #endregion

                                #region Clear databse flags
                                // The flags are cleared right after the install attempt, whether
                                // it worked or not, and before the 60-second log move.
                                RemoveUpdateFlags();
                                #endregion

                                #region Move updatelog from temp to instance
                                // The log move runs 60 seconds later on another one-shot timer,
                                // then restarts the services and exits.
                                Timer timerMoveLog = new Timer(60000) { AutoReset = false };
                                timerMoveLog.Elapsed += (object logTimerSender, ElapsedEventArgs logTimerArgs) =>
                                {
                                    try
                                    {
                                        Log.Info("Copy updatelog from temp to instance directory");

                                        try
                                        {
                                            // UpdatePath is created and opened to everyone before
                                            // copying. A failure there is only logged, and the
                                            // copy is still attempted.
                                            DirectoryUtils.CreateIfNotExists(UnicornEnvironment.UpdatePath);
                                            DirectoryUtils.GrantFullAccessToEveryone(UnicornEnvironment.UpdatePath);
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.Warning(exception);
                                        }

                                        try
                                        {
                                            DirectoryUtils.CreateIfNotExists(Path.GetTempPath());

                                            string logDirectory = Path.Combine(Path.GetTempPath(), "updateSystem.Net.Logs");
                                            if (Directory.Exists(logDirectory))
                                            {
                                                foreach (string file in Directory.GetFiles(logDirectory))
                                                {
                                                    string filename = Path.GetFileName(file);
                                                    // File.Copy without overwrite throws when the target
                                                    // already exists. The catch then ends the loop, and
                                                    // the remaining files and the folder stay in temp.
                                                    File.Copy(Path.Combine(logDirectory, filename), Path.Combine(UnicornEnvironment.UpdatePath, filename));
                                                    Thread.Sleep(1000);
                                                    File.Delete(Path.Combine(logDirectory, filename));
                                                }
                                                Directory.Delete(logDirectory, true);
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.Warning(exception);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Verbose(e);
                                    }
                                    
                                    // Services are started here with the real local value; Exit
                                    // afterwards starts them again with local forced to true.
                                    StartServices(local);

                                    // Clear flag in database if not is set
                                    RemoveUpdateFlags();
                                    Log.Info("Execute update finished");
                                    Exit();
                                };
                                timerMoveLog.Start();
                                #endregion
                            };
                            timer.Start();
                        }
                        #endregion
                    }
                    else
                    {
                        // Suppressed: the UpdateAvailable set above is cleared again through
                        // RemoveUpdateFlags before Exit. Services were not stopped on this path.
                        Log.Info("Suppressing update until " + settings.SuppressUpdateUntil);

                        RemoveUpdateFlags();
                        Log.Info("Execute update finished");
                        Exit();
                    }
                }
                catch (Exception exception)
                {
                    // Any error between the suppression check and stopping the services lands
                    // here. The services are not restarted in this block, but Exit starts them.
                    Log.Error("Error on install update {0}", exception.Message);

                    RemoveUpdateFlags();
                    Log.Info("Execute update finished");
                    Exit();
                }
                #endregion
            }
            catch (Exception exception)
            {
                // Reached when loading the settings or IsLocal throws before the suppression
                // check, or when the inner catch itself throws. It also clears the flags and
                // exits.
                Log.Verbose(exception);

                RemoveUpdateFlags();
                Log.Info("Execute update finished");
                Exit();
            }
            #endregion
        }
        #endregion

        #region RollupVersion
        private static Version RollupVersion(string path)
        {
            Version version;
            return Version.TryParse(Path.GetFileNameWithoutExtension(path), out version) ? version : new Version(0, 0, 0, 0);
        }
        #endregion

        #region Set in Database available
        /// <summary>
        /// Load, change and save of one settings field in the caller's session. Failures are logged
        /// as errors and not rethrown, so the caller goes on either way.
        /// </summary>
        private static void SetAvailable(DatabaseConnector unicorn, bool available)
        {
            try
            {
                ApplicationSettings settings = unicorn.LoadSettings();

                settings.UpdateAvailable = available;

                unicorn.SaveSettingsWithoutDelete("Updater.ExecuteUpdate", settings, false);
            }
            catch (Exception exception)
            {
                Log.Error("Error on setting available {0}", exception.Message);
            }
        }
        #endregion

        #region Set in Database startRemoteUpdate
        /// <summary>
        /// Same load, change and save as SetAvailable, applied to StartRemoteUpdate. Within this
        /// class only RemoveUpdateFlags calls it, always with false.
        /// </summary>
        private static void SetStartRemoteUpdate(DatabaseConnector unicorn, bool startRemoteUpdate)
        {
            try
            {
                ApplicationSettings settings = unicorn.LoadSettings();

                settings.StartRemoteUpdate = startRemoteUpdate;

                unicorn.SaveSettingsWithoutDelete("Updater.ExecuteUpdate", settings, false);
            }
            catch (Exception exception)
            {
                Log.Error("Error on setting startRemoteUpdate {0}", exception.Message);
            }
        }
        #endregion 

        #region StartServices
        /// <summary>
        /// Starts the core service only when local, then the update, deletion, order, stock, wawi
        /// and ressources services, in that order. Each service has its own try with an empty
        /// catch, so one failing start or status query does not stop the others.
        /// </summary>
        private static void StartServices(bool local)
        {
            #region Start core service
            if (local)
            {
                try
                {
                    Log.Info("Core service is in status {0}", CoreServiceProxy.GetStatus(UnicornInstance.InstanceName));

                    Log.Info("Starting core service");
                    try
                    {
                        CoreServiceProxy.Start(UnicornInstance.InstanceName);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Error on starting core service {0}", exception.Message);
                    }

                    Log.Info("Core service is in status {0}", CoreServiceProxy.GetStatus(UnicornInstance.InstanceName));
                }
                catch
                {
                }
            }
            #endregion

            #region Start update service
            try
            {
                Log.Info("Update service is in status {0}", UpdateServiceProxy.GetStatus(UnicornInstance.InstanceName));

                Log.Info("Starting update service");
                try
                {
                    UpdateServiceProxy.Start(UnicornInstance.InstanceName);
                }
                catch (Exception exception)
                {
                    Log.Error("Error on starting update service {0}", exception.Message);
                }

                Log.Info("Update service is in status {0}", UpdateServiceProxy.GetStatus(UnicornInstance.InstanceName));
            }
            catch
            {
            }
            #endregion

            #region Start deletion service
            try
            {
                Log.Info("Deletion service is in status {0}", DeletionServiceProxy.GetStatus(UnicornInstance.InstanceName));

                Log.Info("Starting deletion service");
                try
                {
                    DeletionServiceProxy.Start(UnicornInstance.InstanceName);
                }
                catch (Exception exception)
                {
                    Log.Error("Error on starting deletion service {0}", exception.Message);
                }

                Log.Info("Deletion service is in status {0}", DeletionServiceProxy.GetStatus(UnicornInstance.InstanceName));
            }
            catch
            {
            }
            #endregion

            #region Start order service
            try
            {
                Log.Info("Order service is in status {0}", OrderServiceProxy.GetStatus(UnicornInstance.InstanceName));

                Log.Info("Starting order service");
                try
                {
                    OrderServiceProxy.Start(UnicornInstance.InstanceName);
                }
                catch (Exception exception)
                {
                    Log.Error("Error on starting order service {0}", exception.Message);
                }

                Log.Info("Order service is in status {0}", OrderServiceProxy.GetStatus(UnicornInstance.InstanceName));
            }
            catch
            {
            }
            #endregion

            #region Start stock service
            try
            {
                Log.Info("Stock service is in status {0}", StockServiceProxy.GetStatus(UnicornInstance.InstanceName));

                Log.Info("Starting stock service");
                try
                {
                    StockServiceProxy.Start(UnicornInstance.InstanceName);
                }
                catch (Exception exception)
                {
                    Log.Error("Error on starting stock service {0}", exception.Message);
                }

                Log.Info("Stock service is in status {0}", StockServiceProxy.GetStatus(UnicornInstance.InstanceName));
            }
            catch
            {
            }
            #endregion

            #region Start wawi service
            try
            {
                Log.Info("Wawi service is in status {0}", WawiServiceProxy.GetStatus(UnicornInstance.InstanceName));

                Log.Info("Starting wawi service");
                try
                {
                    WawiServiceProxy.Start(UnicornInstance.InstanceName);
                }
                catch (Exception exception)
                {
                    Log.Error("Error on starting wawi service {0}", exception.Message);
                }

                Log.Info("Wawi service is in status {0}", WawiServiceProxy.GetStatus(UnicornInstance.InstanceName));
            }
            catch
            {
            }
            #endregion

            #region Start ressources service
            try
            {
                Log.Info("Ressources service is in status {0}", RessourcesServiceProxy.GetStatus(UnicornInstance.InstanceName));

                Log.Info("Starting ressources service");
                try
                {
                    RessourcesServiceProxy.Start(UnicornInstance.InstanceName);
                }
                catch (Exception exception)
                {
                    Log.Error("Error on starting ressources service {0}", exception.Message);
                }

                Log.Info("Ressources service is in status {0}", RessourcesServiceProxy.GetStatus(UnicornInstance.InstanceName));
            }
            catch
            {
            }
            #endregion
        }
        #endregion 

        #region StopServices
        /// <summary>
        /// Stops the same services in the same order as StartServices, with the core service only
        /// when local. Only the Stop calls are guarded, so an exception from a GetStatus call
        /// leaves this method and skips the services after it.
        /// </summary>
        private static void StopServices(bool local = true)
        {
            #region Stop core service
            if (local)
            {
                Log.Info("Stopping core service");
                Log.Info("Core service is in status {0}", CoreServiceProxy.GetStatus(UnicornInstance.InstanceName));
                try
                {
                    CoreServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Core service successfully stopped");
                }
                catch (Exception exception)
                {
                    Log.Warning("Exception on stopping core service {0}", exception.Message);
                    Log.Warning(exception);
                }
                Log.Info("Core service is in status {0}", CoreServiceProxy.GetStatus(UnicornInstance.InstanceName));
            }
            #endregion

            #region Stop update service
            Log.Info("Update service is in status {0}", UpdateServiceProxy.GetStatus(UnicornInstance.InstanceName));
            Log.Info("Stopping update service");
            try
            {
                UpdateServiceProxy.Stop(UnicornInstance.InstanceName);
                Log.Info("Update service successfully stopped");
            }
            catch (Exception exception)
            {
                Log.Warning("Exception on stopping update service {0}", exception.Message);
                Log.Warning(exception);
            }
            Log.Info("Update service is in status {0}", UpdateServiceProxy.GetStatus(UnicornInstance.InstanceName));
            #endregion

            #region Stop Deletion Service
            Log.Info("Deletion service is in status {0}", DeletionServiceProxy.GetStatus(UnicornInstance.InstanceName));
            Log.Info("Stopping deletion service");
            try
            {
                DeletionServiceProxy.Stop(UnicornInstance.InstanceName);
                Log.Info("Deletion service successfully stopped");
            }
            catch (Exception exception)
            {
                Log.Warning("Exception on stopping deletion service {0}", exception.Message);
                Log.Warning(exception);
            }
            Log.Info("Deletion service is in status {0}", DeletionServiceProxy.GetStatus(UnicornInstance.InstanceName));
            #endregion

            #region Stop Order Service
            Log.Info("Order service is in status {0}", OrderServiceProxy.GetStatus(UnicornInstance.InstanceName));
            Log.Info("Stopping order service");
            try
            {
                OrderServiceProxy.Stop(UnicornInstance.InstanceName);
                Log.Info("Order service successfully stopped");
            }
            catch (Exception exception)
            {
                Log.Warning("Exception on stopping order service {0}", exception.Message);
                Log.Warning(exception);
            }
            Log.Info("Order service is in status {0}", OrderServiceProxy.GetStatus(UnicornInstance.InstanceName));
            #endregion

            #region Stop Stock Service
            Log.Info("Stock service is in status {0}", StockServiceProxy.GetStatus(UnicornInstance.InstanceName));
            Log.Info("Stopping stock service");
            try
            {
                StockServiceProxy.Stop(UnicornInstance.InstanceName);
                Log.Info("Stock service successfully stopped");
            }
            catch (Exception exception)
            {
                Log.Warning("Exception on stopping stock service {0}", exception.Message);
                Log.Warning(exception);
            }
            Log.Info("Stock service is in status {0}", StockServiceProxy.GetStatus(UnicornInstance.InstanceName));
            #endregion

            #region Stop Wawi Service
            Log.Info("Wawi service is in status {0}", WawiServiceProxy.GetStatus(UnicornInstance.InstanceName));
            Log.Info("Stopping wawi service");
            try
            {
                WawiServiceProxy.Stop(UnicornInstance.InstanceName);
                Log.Info("Wawi service successfully stopped");
            }
            catch (Exception exception)
            {
                Log.Warning("Exception on stopping wawi service {0}", exception.Message);
                Log.Warning(exception);
            }
            Log.Info("Wawi service is in status {0}", WawiServiceProxy.GetStatus(UnicornInstance.InstanceName));
            #endregion

            #region Stop Ressources Service
            Log.Info("Ressources service is in status {0}", RessourcesServiceProxy.GetStatus(UnicornInstance.InstanceName));
            Log.Info("Stopping ressources service");
            try
            {
                RessourcesServiceProxy.Stop(UnicornInstance.InstanceName);
                Log.Info("Ressources service successfully stopped");
            }
            catch (Exception exception)
            {
                Log.Warning("Exception on stopping ressources service {0}", exception.Message);
                Log.Warning(exception);
            }
            Log.Info("Ressources service is in status {0}", RessourcesServiceProxy.GetStatus(UnicornInstance.InstanceName));
            #endregion
        }
        #endregion 

        #region IsLocal
        /// <summary>
        /// With Update.CHECKTOKEN set, the environment counts as local when the settings token
        /// equals the registry token. The two fallbacks differ, so two missing tokens give false:
        /// null and null become "noAppToken" compared with "noRegToken". Without that check, every
        /// environment counts as local.
        /// </summary>
        private static bool IsLocal(ApplicationSettings settings)
        {
            if (Update.CHECKTOKEN)
            {
                return (settings.Token ?? "noAppToken").Equals(RegistryFlags.Token ?? "noRegToken");
            }
            else
            {
                return true;
            }
        }
        #endregion
    }
}
