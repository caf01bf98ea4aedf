/*
 * Installs, queries, starts, stops and removes a Windows service for one instance folder through
 * ServiceInstaller. The service name and display name are the fixed constants followed by the
 * folder, and each parameterless overload fills in UnicornInstance.InstanceName as the folder.
 */
using Draderel.Utils;

namespace Draderel.Common
{
    public static class WawiServiceProxy
    {
        public const string ServiceName = "draderelwawi";
        public const string DisplayName = "unicorn 2 wawi";
        public const string FileName = "WawiService.exe";

        public static bool IsInstalled()
        {
            return IsInstalled(UnicornInstance.InstanceName);
        }

        public static bool IsInstalled(string instanceFolder)
        {
            return ServiceInstaller.ServiceIsInstalled(GetServiceName(instanceFolder));
        }

        public static void Install()
        {
            // The default install points at WawiService.exe in UnicornEnvironment.LocalPath for
            // the current instance.
            Install(System.IO.Path.Combine(UnicornEnvironment.LocalPath, FileName), UnicornInstance.InstanceName);
        }

        public static void Install(string path, string instanceFolder)
        {
            // Installs and starts in one call, under the name from GetServiceName and a display
            // name such as "unicorn 2 wawi Shop1".
            ServiceInstaller.InstallAndStart(GetServiceName(instanceFolder), GetDisplayName(instanceFolder), path);
        } 

        public static bool IsRunning()
        {
            return IsRunning(UnicornInstance.InstanceName);
        }

        public static bool IsRunning(string instanceFolder)
        {
            var status = GetStatus(instanceFolder);

            // Start pending, continue pending and running all count as running, so a service that
            // is still starting already reports true; any other state gives false.
            if (status == ServiceState.StartPending
               || status == ServiceState.Running
               || status == ServiceState.ContinuePending)
            {
                return true;
            }
            return false;
        }

        public static ServiceState GetStatus()
        {
           return GetStatus(UnicornInstance.InstanceName);
        }

        public static ServiceState GetStatus(string instanceFolder)
        {
            return ServiceInstaller.GetServiceStatus(GetServiceName(instanceFolder)); 
        }

        public static void Start()
        {
            Start(UnicornInstance.InstanceName);
        }

        public static void Stop()
        {
            Stop(UnicornInstance.InstanceName);
        }

        public static void Start(string instanceFolder)
        {
            ServiceInstaller.StartService(GetServiceName(instanceFolder));
        }

        public static void Stop(string instanceFolder)
        {
            ServiceInstaller.StopService(GetServiceName(instanceFolder));
        }

        /// <summary>
        /// There is no parameterless overload, so removal always needs the folder named explicitly.
        /// </summary>
        public static void Deinstall(string instanceFolder)
        {
            ServiceInstaller.Uninstall(GetServiceName(instanceFolder));
        }

        /// <summary>
        /// With folder "Shop1" this gives "draderelwawi Shop1". Install, query, start, stop and
        /// uninstall must all build the name the same way.
        /// </summary>
        private static string GetServiceName(string instanceFolder)
        {
            return $"{ServiceName} {instanceFolder}";
        }

        private static string GetDisplayName(string instanceFolder)
        {
            return $"{DisplayName} {instanceFolder}";
        }
    }
}
