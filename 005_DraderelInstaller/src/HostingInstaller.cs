using System;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Console = System.Console;

namespace Draderel.Installer
{
    /// <summary>
    /// The console install: with the sa login of the given instance it creates the databases
    /// DRADEREL and LICENCE where they are missing and runs the installer's SQL. Ends the process
    /// with 1 on success and -1 (ShowConsoleError) on failure, the codes the help lists.
    /// </summary>
    public class HostingInstaller
    {
        public void start()
        {
            Settings.DBHost = Settings.arguments["instance"];
            Settings.DBSaPass = Settings.arguments["sapw"];
            Settings.Location = Settings.arguments["location"];

            try
            {
                Console.WriteLine(@"connecting to {0}", Settings.DBHost);
                var configurator = new DatabaseConfigurator();
                configurator.Connect(Settings.MasterLogin);
                var dataPath = configurator.GetDataPath();

                CreateIfMissing(configurator, Settings.UnicornMasterLogin, new Database
                {
                    DatabaseName = Settings.UnicornMasterLogin.Database,
                    DataFileName = Settings.DBHost.Substring(Settings.DBHost.LastIndexOf("\\") + 1),
                    DataPathName = dataPath + "Draderel_Data.mdf",
                    DataFileSize = "5120KB",
                    DataFileGrowth = "1024KB",
                    LogFileName = "Draderel_Log",
                    LogPathName = dataPath + "Draderel_Log.ldf",
                    LogFileSize = "5MB",
                    LogFileGrowth = "5MB"
                });
                CreateIfMissing(configurator, Settings.LicenceMasterLogin, new Database
                {
                    DatabaseName = Settings.LicenceMasterLogin.Database,
                    DataFileName = "LICENCE",
                    DataPathName = dataPath + "License_Data.mdf",
                    DataFileSize = "5120KB",
                    DataFileGrowth = "1024KB",
                    LogFileName = "U2License_Log",
                    LogPathName = dataPath + "License_Log.ldf",
                    LogFileSize = "5MB",
                    LogFileGrowth = "5MB"
                });

                Console.WriteLine(@"creating tables");
                configurator.Execute(Program.getSQL());
            }
            catch (Exception e)
            {
                Log.Error("Hosting installation failed: {0}", e.Message);
                Log.Error(e);
                Settings.ShowConsoleError(e.Message);
            }

            Console.WriteLine(@"installation was successfully");
            Log.Info("Hosting installation finished");
            Environment.Exit(1);
        }

        private static void CreateIfMissing(DatabaseConfigurator master, ILogin login, Database database)
        {
            try
            {
                using (var configurator = new DatabaseConfigurator())
                {
                    configurator.Connect(login);
                }
                Console.WriteLine(@"database {0} exists", login.Database);
            }
            catch (Exception)
            {
                Console.WriteLine(@"creating database {0}", login.Database);
                master.CreateDatabase(database);
            }
        }
    }
}
