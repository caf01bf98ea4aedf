/*
 * Opens a unicorn connection, loads the application settings and calls Manager.Backup only when
 * AutoBackupAktiv is set. Any error in that block is logged and the run still returns 0.
 */
using System;
using System.Threading;
using Draderel.BackupManager;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Scheduler.Executor;

namespace Draderel.Scheduler.Tasks
{
    public class TaskBackup : Task
    {
        protected override int DoWork()
        {
            try
            {
                Log.Method();
                try
                {
                    DatabaseConnector.DoWith(
                        unicorn =>
                        {
                            var appSettings = SettingsConnector.LoadSettings(unicorn);
                            if (appSettings.AutoBackupAktiv)
                            {
                                Manager.Backup(unicorn, null);
                            }
                            // Set on the loaded settings object even when the backup is switched
                            // off.
                            appSettings.LastAutoBackup = DateTime.Now;
                        }, new UnicornLogin());
                }
                catch (Exception e)
                {
                    Log.Error("Error during backup");
                    Log.Error(e);
                }

                return 0;
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the pending abort, so it is not rethrown when this catch
                // ends.
                Thread.ResetAbort();
                return 0;
            }
        }
    }
}
