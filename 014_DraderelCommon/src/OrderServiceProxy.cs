using System.IO;
using Draderel.Utils;

namespace Draderel.Common
{
    /// <summary>
    /// Class Windows Service
    /// </summary>
    public static class OrderServiceProxy
    {
        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public const string ServiceName = "draderelorder";

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        /// <value>The name of the display.</value>
        public const string DisplayName = "unicorn 2 order";

        /// <summary>
        /// Gets the file name.
        /// </summary>
        /// <value>The file name.</value>
        public const string FileName = "OrderService.exe";

        /// <summary>
        /// Determines whether this instance is installed.
        /// </summary>
        /// <returns><c>true</c> if this instance is installed; otherwise, <c>false</c>.</returns>
        public static bool IsInstalled()
        {
            // Checks the service of the current instance. Each instance registers its own copy,
            // under a name that ends in the instance name.
            return IsInstalled(UnicornInstance.InstanceName);
        }

        /// <summary>
        /// Determines whether the specified instance folder is installed.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        /// <returns><c>true</c> if the specified instance folder is installed; otherwise, <c>false</c>.</returns>
        public static bool IsInstalled(string instanceFolder)
        {
            // Returns false when the service is absent. It also returns false when the service
            // control manager cannot be opened or the service cannot be opened, because
            // ServiceInstaller catches those errors.
            return ServiceInstaller.ServiceIsInstalled(GetServiceName(instanceFolder));
        }

        /// <summary>
        /// Installs this instance.
        /// </summary>
        public static void Install()
        {
            // The executable is expected in UnicornEnvironment.LocalPath under FileName.
            Install(Path.Combine(UnicornEnvironment.LocalPath, FileName), UnicornInstance.InstanceName);
        }

        /// <summary>
        /// Installs the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="instanceFolder">The instance folder.</param>
        public static void Install(string path, string instanceFolder)
        {
            // If a service of this name already exists, it is only started; its registered display
            // name and executable path stay as they are. Errors, including a start that never
            // reaches Running, end silently.
            ServiceInstaller.InstallAndStart(GetServiceName(instanceFolder), GetDisplayName(instanceFolder), path);
        }

        /// <summary>
        /// Determines whether this instance is running.
        /// </summary>
        /// <returns><c>true</c> if this instance is running; otherwise, <c>false</c>.</returns>
        public static bool IsRunning()
        {
            return IsRunning(UnicornInstance.InstanceName);
        }

        /// <summary>
        /// Determines whether the specified instance folder is running.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        /// <returns><c>true</c> if the specified instance folder is running; otherwise, <c>false</c>.</returns>
        public static bool IsRunning(string instanceFolder)
        {
            ServiceState state = GetStatus(instanceFolder);
            // StartPending and ContinuePending count as running. StopPending, the paused states,
            // Stopped and NotFound count as not running.
            return state == ServiceState.StartPending || state == ServiceState.Running || state == ServiceState.ContinuePending;
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <returns>ServiceState.</returns>
        public static ServiceState GetStatus()
        {
            return GetStatus(UnicornInstance.InstanceName);
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        /// <returns>ServiceState.</returns>
        public static ServiceState GetStatus(string instanceFolder)
        {
            // NotFound is returned both for a missing service and for any failure to reach or
            // query it.
            return ServiceInstaller.GetServiceStatus(GetServiceName(instanceFolder));
        }

        /// <summary>
        /// Starts this service with default instance folder.
        /// </summary>
        public static void Start()
        {
            Start(UnicornInstance.InstanceName);
        }

        /// <summary>
        /// Stops this service with default instance folder.
        /// </summary>
        public static void Stop()
        {
            Stop(UnicornInstance.InstanceName);
        }

        /// <summary>
        /// Starts the specified instance folder.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        public static void Start(string instanceFolder)
        {
            ServiceInstaller.StartService(GetServiceName(instanceFolder));
        }

        /// <summary>
        /// Stops the specified instance folder.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        public static void Stop(string instanceFolder)
        {
            // Waits about five seconds for Stopped, then kills the processes found for the
            // service.
            ServiceInstaller.StopService(GetServiceName(instanceFolder));
        }

        /// <summary>
        /// Deinstalls the specified instance folder.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        public static void Deinstall(string instanceFolder)
        {
            // Stops the service before deleting it. A missing service and any other failure end
            // without an exception.
            ServiceInstaller.Uninstall(GetServiceName(instanceFolder));
        }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        /// <returns>System.String.</returns>
        private static string GetServiceName(string instanceFolder)
        {
            // The name is ServiceName, one space, then the instance folder; folder "main" gives
            // "draderelorder main". A null folder is formatted as empty, leaving a trailing space.
            return string.Format("{0} {1}", ServiceName, instanceFolder);
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <param name="instanceFolder">The instance folder.</param>
        /// <returns>System.String.</returns>
        private static string GetDisplayName(string instanceFolder)
        {
            // Built like the service name, so the service list shows which instance the entry
            // belongs to.
            return string.Format("{0} {1}", DisplayName, instanceFolder);
        }
    }
}
