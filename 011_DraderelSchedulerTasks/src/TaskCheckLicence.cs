/*
 * Checks the licence on each run and shuts the service down when the check cannot be completed. A
 * licence connection is opened inside a unicorn connection. The full licence check updates
 * core.LicenceActive and logs when the licence becomes active again, and Lic.Validate runs
 * afterwards. Exceptions from the check, from validation or from the connections themselves all
 * take the same shutdown path. That path clears the run flags in the application settings over a
 * separate connection, ignores any error while doing so, and then calls core.Stop. The return
 * value is 0 in every handled case, so it does not report the outcome.
 */
using System;
using System.Threading;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Scheduler.Executor;

namespace Draderel.Scheduler.Tasks
{
    public class TaskCheckLicence : Task
    {
        private ServiceExpander core;
        /// <summary>
        /// The service instance is kept between runs, so LicenceActive holds the previous run's
        /// answer for the transition check.
        /// </summary>
        public TaskCheckLicence(ServiceExpander core)
        {
            this.core = core;
        }
        protected override int DoWork()
        {
            try
            {
                DatabaseConnector.DoWith(
                    unicorn =>
                    {
                        DatabaseConnector.DoWith(
                            licence =>
                            {
                                try
                                {
                                    try
                                    {
                                        // A false answer only logs a warning and clears
                                        // LicenceActive; the service is stopped only when an
                                        // exception is thrown.
                                        var genLicenceCheckAnswer = Lic.CheckFullLicence(licence, Lic.GetLicence(licence));
                                        if (!genLicenceCheckAnswer)
                                        {
                                            Log.Warning("Licence not active");
                                        }
                                        else if (!core.LicenceActive)
                                        {
                                            Log.Info("=========================");
                                            Log.Info("Licence is active again!");
                                            Log.Info("=========================");
                                        }
                                        // Assigned after the log branch, so the banner only marks
                                        // a false-to-true change: if the previous value was false
                                        // and the answer is true, it is logged; if both are true,
                                        // nothing is logged.
                                        core.LicenceActive = genLicenceCheckAnswer;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error("Could not check full licence");
                                        Log.Error(e);
                                        try
                                        {
                                            // Uses its own connection from DoWithUnicorn rather
                                            // than the outer unicorn one. The empty catch below
                                            // makes sure that a failure anywhere in this block
                                            // still reaches core.Stop.
                                            DatabaseConnector.DoWithUnicorn(
                                                unicornIntern =>
                                                {
                                                    var appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                                    if (appSettings != null)
                                                    {
                                                        // Both run flags are cleared and LastRessourcesCheck
                                                        // is stamped before saving; if LoadSettings returns
                                                        // null, the save is skipped but core.Stop still
                                                        // runs.
                                                        appSettings.CoreAllowedToRun = false;
                                                        appSettings.OtherServicesAllowedToRun = false;
                                                        appSettings.LastRessourcesCheck = DateTime.Now;
                                                        ExceptionUtils.DoCatched(
                                                            () => SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true), false, Log.LogLevel.Error);
                                                    }
                                                });
                                        }
                                        // ReSharper disable once EmptyGeneralCatchClause
                                        catch { }
                                        // This catch does not return, so Lic.Validate below still
                                        // runs after the service has been told to stop.
                                        core.Stop();
                                    }

                                    // Exceptions thrown here, or thrown inside the check-failure
                                    // handler above, go to the two catches below.
                                    Lic.Validate(licence);

                                }
                                catch (DatabaseException e)
                                {
                                    // Same shutdown sequence as for a failed check, logged at
                                    // Error level.
                                    Log.Error("Could not validate licence");
                                    Log.Error(e);
                                    try
                                    {
                                        DatabaseConnector.DoWithUnicorn(
                                            unicornIntern =>
                                            {
                                                var appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;
                                                    ExceptionUtils.DoCatched(
                                                        () => SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true), false, Log.LogLevel.Error);
                                                }
                                            });
                                    }
                                    // ReSharper disable once EmptyGeneralCatchClause
                                    catch { }
                                    core.Stop();
                                }
                                catch (Exception e)
                                {
                                    // Any other exception type gets the same shutdown, logged
                                    // through Log.Wtf.
                                    Log.Wtf("Could not validate licence");
                                    Log.Wtf(e);
                                    try
                                    {
                                        DatabaseConnector.DoWithUnicorn(
                                            unicornIntern =>
                                            {
                                                var appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;
                                                    ExceptionUtils.DoCatched(
                                                        () => SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true), false, Log.LogLevel.Error);
                                                }
                                            });
                                    }
                                    // ReSharper disable once EmptyGeneralCatchClause
                                    catch { }
                                    core.Stop();
                                }
                            }, new LicenceLogin());
                    }, new UnicornLogin());
            }
            catch (ThreadAbortException)
            {
                // No shutdown happens for a thread abort; ResetAbort stops the abort from being
                // rethrown, and the task returns 0.
                Thread.ResetAbort();
                return 0;
            }
            catch (DatabaseException e)
            {
                // Exceptions that escape the outer DoWith are handled here with the same settings
                // update and core.Stop as those inside the lambda.
                Log.Error("Could not connect to unicorn/licence database");
                Log.Error(e);
                try
                {
                    DatabaseConnector.DoWithUnicorn(
                            unicornIntern =>
                            {
                                var appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                if (appSettings != null)
                                {
                                    appSettings.CoreAllowedToRun = false;
                                    appSettings.OtherServicesAllowedToRun = false;
                                    appSettings.LastRessourcesCheck = DateTime.Now;
                                    ExceptionUtils.DoCatched(
                                        () => SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true), false, Log.LogLevel.Error);
                                }
                            });
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch { }
                core.Stop();
                return 0;
            }
            catch (Exception e)
            {
                // Non-database exceptions escaping the DoWith calls take the same shutdown, logged
                // through Log.Wtf.
                Log.Wtf("Could not connect to unicorn/licence database");
                Log.Wtf(e);
                try
                {
                    DatabaseConnector.DoWithUnicorn(
                            unicornIntern =>
                            {
                                var appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                if (appSettings != null)
                                {
                                    appSettings.CoreAllowedToRun = false;
                                    appSettings.OtherServicesAllowedToRun = false;
                                    appSettings.LastRessourcesCheck = DateTime.Now;
                                    ExceptionUtils.DoCatched(
                                        () => SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true), false, Log.LogLevel.Error);
                                }
                            });
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch { }
                core.Stop();
                return 0;
            }
            // Also reached after an inner handler has already called core.Stop, because those
            // handlers do not leave the lambdas by throwing.
            return 0;
        }
    }
}
