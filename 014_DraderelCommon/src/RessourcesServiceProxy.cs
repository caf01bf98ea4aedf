/*
 * Controls one Windows service per program instance through ServiceInstaller: installing it,
 * querying its state, starting, stopping and removing it. The service and display names both end
 * in the instance folder name, so several instances can each have their own service. Each overload
 * without arguments uses UnicornInstance.InstanceName.
 */
using System;
using System.ServiceProcess;
using System.IO;
using Draderel.Utils;

namespace Draderel.Common
{
    public static class RessourcesServiceProxy
    {
        public const string ServiceName = "draderelressources";
        public const string DisplayName = "unicorn 2 ressources";
        public const string FileName = "RessourcesService.exe";

        public static bool IsInstalled()
        {
            return IsInstalled(UnicornInstance.InstanceName);
        }

        public static bool IsInstalled(String instanceFolder)
        {
            return ServiceInstaller.ServiceIsInstalled(GetServiceName(instanceFolder));
        }

        public static void Install()
        {
            // The default install takes RessourcesService.exe from UnicornEnvironment.LocalPath
            // and starts the service as soon as it is installed.
            Install(Path.Combine(UnicornEnvironment.LocalPath, FileName), UnicornInstance.InstanceName);
        }

        public static void Install(string path, String instanceFolder)
        {
            ServiceInstaller.InstallAndStart(GetServiceName(instanceFolder), GetDisplayName(instanceFolder), path);
        }

        public static bool IsRunning()
        {
            return IsRunning(UnicornInstance.InstanceName);
        }

        public static bool IsRunning(String instanceFolder)
        {
            ServiceState state = GetStatus(instanceFolder);

            // Only these three states count as running. A stopped service or one stopping or
            // pausing gives false, while one still starting already gives true.
            return state == ServiceState.StartPending || state == ServiceState.Running || state == ServiceState.ContinuePending;
        }

        public static ServiceState GetStatus()
        {
            return GetStatus(UnicornInstance.InstanceName);
        }

        public static ServiceState GetStatus(String instanceFolder)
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

        public static void Start(String instanceFolder)
        {
            ServiceInstaller.StartService(GetServiceName(instanceFolder));
        }

        public static void Stop(String instanceFolder)
        {
            ServiceInstaller.StopService(GetServiceName(instanceFolder));
        }

        public static void Deinstall(String instanceFolder)
        {
            ServiceInstaller.Uninstall(GetServiceName(instanceFolder));
        }

        static string GetServiceName(String instanceFolder)
        {
            // E.g. instance "main" gives "draderelressources main"; install, status, start, stop
            // and uninstall must all use this same name or they miss the service.
            return String.Format("{0} {1}", ServiceName, instanceFolder);
        }

        /// <summary>
        /// Uses the same pattern as the service name. For example, instance "main" gives "unicorn 2
        /// ressources main".
        /// </summary>
        static string GetDisplayName(String instanceFolder)
        {
            return String.Format("{0} {1}", DisplayName, instanceFolder);
        }
    }
}
