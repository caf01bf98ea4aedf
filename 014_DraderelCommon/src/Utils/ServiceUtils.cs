using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using System;
using System.IO;
using Draderel.Utils;

namespace Draderel.Common.Utils
{
    public static class ServiceUtils
    {
        #region Properties

        public static string StartServicesPath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "startServices.cmd");
        public static string StopServicesPath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "stopServices.cmd");
        public static string RestartServicesPath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "restartServices.cmd");

        public static string RestartOrderServicePath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "restartOrderService.cmd");
        public static string RestartStockServicePath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "restartStockService.cmd");
        public static string RestartRessourcesServicePath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "restartRessourcesService.cmd");
        public static string RestartDeletionServicePath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "restartDeletionService.cmd");
        public static string RestartWawiServicePath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "restartWawiService.cmd");
        public static string RestartCoreServicePath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "restartCoreService.cmd");

        public static string CheckUpdatePath = Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "checkUpdate.cmd");

        #endregion

        public static void CreateStartServicesBatch()
        {
            if (File.Exists(StartServicesPath))
            {
                File.Delete(StartServicesPath);
            }

            // FileMode.Create truncates any existing file, so the delete above only matters if the
            // file cannot be overwritten in place; the writer is closed only on the normal path,
            // so an exception below leaves the handle open until finalization.
            var writer = new StreamWriter(new FileStream(StartServicesPath, FileMode.Create));

            try
            {
                var unicorn = new UnicornLogin();

                // Only a named instance of the form "host\instance" gets a start line for its SQL
                // Server service; a default instance or any failure while reading the login writes
                // nothing here, and the unicorn services are still written below.
                if (unicorn.Instance.Contains(@"\"))
                {
                    // The host part before the first backslash decides locality; a remote server's
                    // SQL service cannot be started by this script, so nothing is written for it.
                    if (DatabaseUtils.IsLocal(unicorn.Instance.Substring(0, unicorn.Instance.IndexOf(@"\"))))
                    {
                        // The substring keeps the leading backslash, which is stripped further
                        // down, after the port and suffix cuts.
                        var instance = unicorn.Instance.Substring(unicorn.Instance.IndexOf(@"\"));

                        if (instance.Contains(","))
                        {
                            // A trailing ",port" is cut first, so for "srv\INST,1433" the instance
                            // becomes "\INST".
                            instance = instance.Substring(0, instance.IndexOf(","));
                        }

                        if (instance.Contains(":"))
                        {
                            // A ":" suffix is cut as well, so "\INST:x" gives "\INST" before the
                            // backslash is removed.
                            instance = instance.Substring(0, instance.IndexOf(":"));
                        }

                        instance = instance.Replace(@"\", string.Empty);

                        // Named SQL Server instances are installed as services called
                        // "MSSQL$<instance>", so "INST" gives "MSSQL$INST".
                        var serviceName = string.Format("MSSQL${0}", instance);

                        // The line is written only when the service exists on this machine, so the
                        // script never tries to start a service that is not installed.
                        if (ServiceInstaller.ServiceIsInstalled(serviceName))
                        {
                            writer.WriteLine(string.Format(@"net start ""{0}""", serviceName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the login or probing the service is logged and
                // skipped, so the file always gets the service start lines.
                Log.Warning(ex);
            }

            // Each service name is "<base> <instance name>", so several installations on one
            // machine each address their own services. The SQL service, if written, comes first so
            // the database is up before the services, and core is started last.
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelwawi", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelressources", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelupdate", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelorder", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelstock", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "dradereldeletion", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelcore", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateStopServicesBatch()
        {
            if (File.Exists(StopServicesPath))
            {
                File.Delete(StopServicesPath);
            }

            var writer = new StreamWriter(new FileStream(StopServicesPath, FileMode.Create));

            // Unlike the start script, this one turns echo off.
            writer.WriteLine("@echo off");

            // Core is stopped first, the reverse of its start position.
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelcore", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelupdate", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelwawi", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelressources", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelorder", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelstock", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "dradereldeletion", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            // After "net stop", any process that did not exit is forced down by image name. This
            // matches every process with that image name on the machine, not just this instance's.
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "Core.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "UpdateService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "WawiService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "RessourcesService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "OrderService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "StockService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "DeletionService.exe"));

            writer.Close();
        }

        public static void CreateRestartServicesBatch()
        {
            if (File.Exists(RestartServicesPath))
            {
                File.Delete(RestartServicesPath);
            }

            var writer = new StreamWriter(new FileStream(RestartServicesPath, FileMode.Create));

            writer.WriteLine("@echo off");

            // The stop section, forced kills and start order here match the separate stop and
            // start scripts, except that no SQL Server start line is written.
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelcore", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelupdate", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelwawi", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelressources", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelorder", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelstock", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "dradereldeletion", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "Core.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "UpdateService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "WawiService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "RessourcesService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "OrderService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "StockService.exe"));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "DeletionService.exe"));

            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelwawi", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelressources", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelupdate", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelorder", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelstock", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "dradereldeletion", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelcore", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateRestartOrderServiceBatch()
        {
            if (File.Exists(RestartOrderServicePath))
            {
                File.Delete(RestartOrderServicePath);
            }

            var writer = new StreamWriter(new FileStream(RestartOrderServicePath, FileMode.Create));

            writer.WriteLine("@echo off");

            // The countdown waits about five seconds before the restart: each "ping -n 2" to the
            // local host takes roughly one second between its two echoes.
            writer.WriteLine("echo Automatically restart unicorn 2 order in");
            writer.WriteLine("echo 5&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 4&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 3&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 2&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 1&ping -n 2 127.0.0.1 > nul");
            // The stop, kill and start sequence is the same in every single-service restart script
            // below; only the base name and image name change.
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelorder", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "OrderService.exe"));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelorder", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateRestartStockServiceBatch()
        {
            if (File.Exists(RestartStockServicePath))
            {
                File.Delete(RestartStockServicePath);
            }

            var writer = new StreamWriter(new FileStream(RestartStockServicePath, FileMode.Create));

            writer.WriteLine("@echo off");

            writer.WriteLine("echo Automatically restart unicorn 2 stock in");
            writer.WriteLine("echo 5&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 4&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 3&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 2&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 1&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelstock", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "StockService.exe"));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelstock", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateRestartRessourcesServiceBatch()
        {
            if (File.Exists(RestartRessourcesServicePath))
            {
                File.Delete(RestartRessourcesServicePath);
            }

            var writer = new StreamWriter(new FileStream(RestartRessourcesServicePath, FileMode.Create));

            writer.WriteLine("@echo off");

            writer.WriteLine("echo Automatically restart unicorn 2 ressources in");
            writer.WriteLine("echo 5&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 4&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 3&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 2&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 1&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelressources", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "RessourcesService.exe"));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelressources", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateRestartDeletionServiceBatch()
        {
            if (File.Exists(RestartDeletionServicePath))
            {
                File.Delete(RestartDeletionServicePath);
            }

            var writer = new StreamWriter(new FileStream(RestartDeletionServicePath, FileMode.Create));

            writer.WriteLine("@echo off");

            writer.WriteLine("echo Automatically restart unicorn 2 deletion in");
            writer.WriteLine("echo 5&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 4&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 3&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 2&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 1&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "dradereldeletion", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "DeletionService.exe"));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "dradereldeletion", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateRestartWawiServiceBatch()
        {
            if (File.Exists(RestartWawiServicePath))
            {
                File.Delete(RestartWawiServicePath);
            }

            var writer = new StreamWriter(new FileStream(RestartWawiServicePath, FileMode.Create));

            writer.WriteLine("@echo off");

            writer.WriteLine("echo Automatically restart unicorn 2 wawi in");
            writer.WriteLine("echo 5&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 4&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 3&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 2&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 1&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelwawi", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "WawiService.exe"));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelwawi", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateRestartCoreServiceBatch()
        {
            if (File.Exists(RestartCoreServicePath))
            {
                File.Delete(RestartCoreServicePath);
            }

            var writer = new StreamWriter(new FileStream(RestartCoreServicePath, FileMode.Create));

            writer.WriteLine("@echo off");

            writer.WriteLine("echo Automatically restart unicorn 2 core in");
            writer.WriteLine("echo 5&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 4&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 3&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 2&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine("echo 1&ping -n 2 127.0.0.1 > nul");
            writer.WriteLine(string.Format(@"net stop ""{0} {1}""", "draderelcore", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));
            writer.WriteLine(string.Format(@"taskkill /im {0} /f", "Core.exe"));
            writer.WriteLine(string.Format(@"net start ""{0} {1}""", "draderelcore", UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder)));

            writer.Close();
        }

        public static void CreateCheckUpdateBatch()
        {
            // The restart script is rebuilt first, so the "call" below always runs a script
            // matching the current instance name. A failure is only logged, and any older file
            // then stays in place.
            ExceptionUtils.DoCatched(CreateRestartServicesBatch, false, Log.LogLevel.Warning);

            if (File.Exists(CheckUpdatePath))
            {
                File.Delete(CheckUpdatePath);
            }

            var writer = new StreamWriter(new FileStream(CheckUpdatePath, FileMode.Create));

            writer.WriteLine("@echo off");

            writer.WriteLine("echo ===============================");
            writer.WriteLine("echo 1. Restart all services");
            writer.WriteLine("echo ===============================");
            // "call" returns control to this script after the restart script ends, so step 2 still
            // runs.
            writer.WriteLine("call \"{0}\"", RestartServicesPath);

            writer.WriteLine("echo ===============================");
            writer.WriteLine("echo 2. Check for unicorn 2 updates");
            writer.WriteLine("echo ===============================");
            // The updater runs from the environment folder after all services have been restarted.
            writer.WriteLine("call \"{0}\"", Path.Combine(string.Format(UnicornEnvironment.EnvironmentPath), "Updater.exe"));

            writer.Close();
        }
    }
}
