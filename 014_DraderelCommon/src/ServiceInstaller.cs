/*
 * Drives the Win32 service control manager. Each public method opens a manager handle with only
 * the rights it needs, opens the named service, acts on it and closes both handles in finally
 * blocks, innermost first. Failures inside are raised as ApplicationException and then absorbed by
 * an outer catch, so Uninstall, InstallAndStart, StartService and StopService return silently
 * whatever happens, and the queries fall back to false or NotFound. Stopping sends a stop control,
 * polls the state for about five seconds and then kills the process found through WMI. Starting
 * waits for Running, using the service's own progress reports to time the wait.
 */
using System.Runtime.ExceptionServices;
using Draderel.Common.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;

namespace Draderel.Common
{
    /// <summary>
    /// Installs, starts, stops and removes Windows services.
    /// </summary>
    public class ServiceInstaller
    {
        /// <summary>
        /// Service type passed to CreateService so that the service runs in a process of its own.
        /// </summary>
        const Int32 SERVICE_WIN32_OWN_PROCESS = 0x00000010;

        /// <summary>
        /// Declared as a sequential class so it is passed by reference to the native calls, which
        /// fill its fields in place; the field order must match the Win32 SERVICE_STATUS layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SERVICE_STATUS
        {
            public Int32 dwServiceType = 0;
            /// <summary>
            /// Filled by the native status query and read by every state check here; it stays 0
            /// until a query succeeds.
            /// </summary>
            public ServiceState dwCurrentState = 0;
            public Int32 dwControlsAccepted = 0;
            public Int32 dwWin32ExitCode = 0;
            public Int32 dwServiceSpecificExitCode = 0;
            /// <summary>
            /// Together with dwWaitHint this drives the timeout in WaitForServiceStatus.
            /// </summary>
            public Int32 dwCheckPoint = 0;
            public Int32 dwWaitHint = 0;
        };

        [DllImport("advapi32.dll")]
        public static extern int ControlService(IntPtr hService, ServiceControl dwControl, SERVICE_STATUS lpServiceStatus);

        /// <summary>
        /// The attribute lets the catch blocks in this method also catch corrupted-state
        /// exceptions, such as access violations from the native calls, on .NET Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void Uninstall(string serviceName)
        {
            try
            {
                IntPtr scm = OpenSCManager(ScmAccessRights.AllAccess);

                try
                {
                    // A zero handle means the service is absent or cannot be opened with full
                    // access; the resulting exception reaches the outer catch, so uninstalling a
                    // missing service does nothing.
                    IntPtr service = Common.Utils.NativeMethods.OpenService(scm, serviceName, ServiceAccessRights.AllAccess);

                    if (service == IntPtr.Zero)
                        throw new ApplicationException("Service not installed.");

                    try
                    {
                        // The service is stopped before it is deleted; if a status query inside
                        // the stop routine throws, DeleteService is not reached and the outer
                        // catch absorbs the exception.
                        StopService(service, serviceName);

                        if (!Common.Utils.NativeMethods.DeleteService(service))
                            throw new ApplicationException("Could not delete service " + Marshal.GetLastWin32Error());
                    }
                    finally
                    {
                        Common.Utils.NativeMethods.CloseServiceHandle(service);
                    }
                }
                finally
                {
                    Common.Utils.NativeMethods.CloseServiceHandle(scm);
                }
            }
            catch { }
        }

        [HandleProcessCorruptedStateExceptions]
        public static bool ServiceIsInstalled(string serviceName)
        {
            try
            {
                IntPtr scm = OpenSCManager(ScmAccessRights.Connect);

                try
                {
                    // QueryStatus is the smallest right that proves the service exists; the handle
                    // is closed at once because only its existence matters.
                    IntPtr service = Common.Utils.NativeMethods.OpenService(scm, serviceName, ServiceAccessRights.QueryStatus);

                    if (service == IntPtr.Zero)
                        return false;

                    Common.Utils.NativeMethods.CloseServiceHandle(service);
                    return true;
                }
                finally
                {
                    Common.Utils.NativeMethods.CloseServiceHandle(scm);
                }
            }
            catch { }
            // Reached when the manager cannot be opened, so a failed connection also reads as not
            // installed.
            return false;
        }

        [HandleProcessCorruptedStateExceptions]
        public static void InstallAndStart(string serviceName, string displayName, string fileName)
        {
            try
            {
                IntPtr scm = OpenSCManager(ScmAccessRights.AllAccess);

                try
                {
                    // An existing service is reused as it is, so this call does not change its
                    // display name or binary path; only a missing service is created, as an
                    // auto-start service with normal error control.
                    IntPtr service = Common.Utils.NativeMethods.OpenService(scm, serviceName, ServiceAccessRights.AllAccess);

                    if (service == IntPtr.Zero)
                        service = Common.Utils.NativeMethods.CreateService(scm, serviceName, displayName, ServiceAccessRights.AllAccess, SERVICE_WIN32_OWN_PROCESS, ServiceBootFlag.AutoStart, ServiceError.Normal, fileName, null, IntPtr.Zero, null, null, null);

                    // Covers a failed CreateService; the exception ends in the outer catch, so a
                    // failed installation is silent to callers.
                    if (service == IntPtr.Zero)
                        throw new ApplicationException("Failed to install service.");

                    try
                    {
                        // The start also runs for a service that already existed; if it is already
                        // running, the wait returns at once.
                        StartService(service);
                    }
                    finally
                    {
                        Common.Utils.NativeMethods.CloseServiceHandle(service);
                    }
                }
                finally
                {
                    Common.Utils.NativeMethods.CloseServiceHandle(scm);
                }
            }
            catch { }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void StartService(string serviceName)
        {
            try
            {
                IntPtr scm = OpenSCManager(ScmAccessRights.Connect);

                try
                {
                    // Start is needed for the start call and QueryStatus for the state polling
                    // that follows it.
                    IntPtr service = Common.Utils.NativeMethods.OpenService(scm, serviceName, ServiceAccessRights.QueryStatus | ServiceAccessRights.Start);

                    if (service == IntPtr.Zero)
                        throw new ApplicationException("Could not open service.");

                    try
                    {
                        StartService(service);
                    }
                    finally
                    {
                        Common.Utils.NativeMethods.CloseServiceHandle(service);
                    }
                }
                finally
                {
                    Common.Utils.NativeMethods.CloseServiceHandle(scm);
                }
            }
            catch { }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void StopService(string serviceName)
        {
            try
            {
                IntPtr scm = OpenSCManager(ScmAccessRights.Connect);

                try
                {
                    // Stop is needed for the control call and QueryStatus for the polling that
                    // follows it.
                    IntPtr service = Common.Utils.NativeMethods.OpenService(scm, serviceName, ServiceAccessRights.QueryStatus | ServiceAccessRights.Stop);

                    if (service == IntPtr.Zero)
                        throw new ApplicationException("Could not open service.");

                    try
                    {
                        StopService(service, serviceName);
                    }
                    finally
                    {
                        Common.Utils.NativeMethods.CloseServiceHandle(service);
                    }
                }
                finally
                {
                    Common.Utils.NativeMethods.CloseServiceHandle(scm);
                }
            }
            catch { }
        }

        [HandleProcessCorruptedStateExceptions]
        private static void StartService(IntPtr service)
        {
            try
            {
                // The native result is ignored; success is judged only by whether the service
                // reaches Running, so a service that is already running passes straight away.
                Common.Utils.NativeMethods.StartService(service, 0, 0);
            }
            catch { }
            // The exception propagates to the public caller's catch, where it only skips the rest
            // of that caller's steps.
            if (!WaitForServiceStatus(service, ServiceState.Running))
                throw new ApplicationException("Unable to start service");
        }

        private static void StopService(IntPtr service, string serviceName)
        {
            ServiceInstaller.SERVICE_STATUS info = new ServiceInstaller.SERVICE_STATUS();
            // The result of the control call is not checked; the polling below decides what
            // happens next.
            ControlService(service, ServiceControl.Stop, info);
            // The state is checked at once and again after each of five one-second pauses, giving
            // the service about five seconds to reach Stopped before its process is killed.
            if (GetServiceStatus(service) == ServiceState.Stopped)
                return;
            Thread.Sleep(1000);
            if (GetServiceStatus(service) == ServiceState.Stopped)
                return;
            Thread.Sleep(1000);
            if (GetServiceStatus(service) == ServiceState.Stopped)
                return;
            Thread.Sleep(1000);
            if (GetServiceStatus(service) == ServiceState.Stopped)
                return;
            Thread.Sleep(1000);
            if (GetServiceStatus(service) == ServiceState.Stopped)
                return;
            Thread.Sleep(1000);
            if (GetServiceStatus(service) == ServiceState.Stopped)
                return;
            // Processes are found by service name through WMI; a failed Kill, for example for a
            // process that has already exited, is ignored.
            List<Process> processeFromService = GetProcessesFromService(serviceName);
            foreach (Process p in processeFromService)
            {
                try
                {
                    p.Kill();
                }
                catch { }
            }
        }

        public static List<Process> GetProcessesFromService(string serviceName)
        {
            List<Process> r = new List<Process>();
            // Backslashes are doubled first and single quotes are escaped second, so the name fits
            // inside the quoted WQL literal; a'b becomes a\'b, and a null name becomes an empty
            // string.
            string escapedServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher s = new ManagementObjectSearcher(
              string.Format("SELECT ProcessId FROM Win32_Service WHERE Name='{0}'",
              escapedServiceName));
            try
            {
                // Each matching Win32_Service row carries the id of its hosting process. An id
                // with no live process makes GetProcessById throw ArgumentException and is
                // skipped, and a failed query returns whatever was collected so far.
                foreach (ManagementObject mo in s.Get())
                {
                    uint pid = (uint)mo["ProcessId"];
                    try
                    {
                        r.Add(Process.GetProcessById((int)pid));
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return r;
        }

        [HandleProcessCorruptedStateExceptions]
        public static ServiceState GetServiceStatus(string serviceName)
        {
            try
            {
                IntPtr scm = OpenSCManager(ScmAccessRights.Connect);

                try
                {
                    IntPtr service = Common.Utils.NativeMethods.OpenService(scm, serviceName, ServiceAccessRights.QueryStatus);

                    // NotFound is also returned when the manager is unreachable or the status
                    // query fails, so callers cannot tell these cases apart.
                    if (service == IntPtr.Zero)
                        return ServiceState.NotFound;

                    try
                    {
                        return GetServiceStatus(service);
                    }
                    finally
                    {
                        Common.Utils.NativeMethods.CloseServiceHandle(service);
                    }
                }
                finally
                {
                    Common.Utils.NativeMethods.CloseServiceHandle(scm);
                }
            }
            catch { }
            return ServiceState.NotFound;
        }

        [HandleProcessCorruptedStateExceptions]
        private static ServiceState GetServiceStatus(IntPtr service)
        {
            ServiceInstaller.SERVICE_STATUS status = new ServiceInstaller.SERVICE_STATUS();
            int result = 0;
            try
            {
                // A zero result, or an exception from the native call, becomes an
                // ApplicationException; on success the current state is the value the manager
                // reported.
                result = Common.Utils.NativeMethods.QueryServiceStatus(service, status);
            }
            catch { }
            if (result == 0)
                throw new ApplicationException("Failed to query service status.");
            return status.dwCurrentState;
        }

        [HandleProcessCorruptedStateExceptions]
        private static bool WaitForServiceStatus(IntPtr service, ServiceState desiredStatus)
        {
            ServiceInstaller.SERVICE_STATUS status = new ServiceInstaller.SERVICE_STATUS();
            try
            {
                Common.Utils.NativeMethods.QueryServiceStatus(service, status);
            }
            catch { }
            // Returns early when the state already matches; if the first query failed, the fields
            // stay 0 and the loop runs.
            if (status.dwCurrentState == desiredStatus)
                return true;
            // The timeout restarts each time the service advances dwCheckPoint; without progress,
            // the wait ends once the elapsed ticks exceed dwWaitHint.
            int dwStartTickCount = Environment.TickCount;
            int dwOldCheckPoint = status.dwCheckPoint;
            while (status.dwCurrentState != desiredStatus)
            {
                // Each poll waits 30 seconds, so with a wait hint of 2000 ms and no checkpoint
                // change the loop ends after the first poll, about 30 seconds after it began.
                Thread.Sleep(30000);
                try
                {
                    // A failed query ends the wait, and the result then depends on the last state
                    // that was read.
                    if (Common.Utils.NativeMethods.QueryServiceStatus(service, status) == 0)
                        break;
                }
                catch
                {
                    break;
                }
                if (status.dwCheckPoint > dwOldCheckPoint)
                {
                    dwStartTickCount = Environment.TickCount;
                    dwOldCheckPoint = status.dwCheckPoint;
                }
                else if (Environment.TickCount - dwStartTickCount > status.dwWaitHint)
                    break;
            }
            return (status.dwCurrentState == desiredStatus);
        }

        private static IntPtr OpenSCManager(ScmAccessRights rights)
        {
            // Null machine and database names open the local default service database; a zero
            // handle is turned into an exception for the callers' catch blocks.
            IntPtr scm = Common.Utils.NativeMethods.OpenSCManager(null, null, rights);
            if (scm == IntPtr.Zero)
                throw new ApplicationException("Could not connect to service control manager.");
            return scm;
        }
    }
}
