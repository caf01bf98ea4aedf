using Draderel.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using Draderel.Common.Properties;
using Draderel.Utils;

namespace Draderel.Common.Utils
{
    public static class StoreDLLUtils
    {
        /// <summary>
        /// The function determines whether the current operating system is a 
        /// 64-bit operating system.
        /// </summary>
        /// <returns>
        /// The function returns true if the operating system is 64-bit; 
        /// otherwise, it returns false.
        /// </returns>
        [HandleProcessCorruptedStateExceptions]
        private static bool Is64BitOperatingSystem()
        {
            // Check if this process is natively an x64 process. If it is, it 
            // will only run on x64 hardware, and therefore the OS must be x64.
            if (IntPtr.Size == 8)
                return true;
            // Check if this process is an x86 process running on x64 hardware. 
            // This check introduces the IsWow64Process function, which is 
            // documented on MSDN, but is not included in Kernel32.Net.dll. I'm 
            // using the PInvoke.Net website to get the DLLImport attribute for 
            // this method (http://pinvoke.net/default.aspx/kernel32/IsWow64Process.html).
            bool isWowProcess = false;
            // Stays false if the P/Invoke throws, for example when the entry point is missing, so
            // the result below is then false.
            bool wasSuccessful = false;
            try
            {
                wasSuccessful = NativeMethods.IsWow64Process(
                    NativeMethods.GetCurrentProcess(), out isWowProcess);
            }
            catch
            { }
            // All three conditions must hold, so a missing export, a failed call or a plain 32-bit
            // process on 32-bit Windows gives false.
            return DoesWin32MethodExist(
                "kernel32.dll", "IsWow64Process") && wasSuccessful && isWowProcess;
        }

        /// <summary>
        /// Determines whether the specified Win32 method exists.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="methodName">Name of the method to find.</param>
        /// <returns>
        /// true if the specified Win32 method exists; otherwise, false.
        /// </returns>
        [HandleProcessCorruptedStateExceptions]
        private static bool DoesWin32MethodExist(
            string moduleName, string methodName)
        {
            try
            {
                // GetModuleHandle does not load the module; it returns zero when the module is not
                // already loaded in this process.
                IntPtr moduleHandle = NativeMethods.GetModuleHandle(moduleName);
                if (moduleHandle == IntPtr.Zero)
                {
                    return false;
                }
                return (NativeMethods.GetProcAddress(
                    moduleHandle, methodName) != IntPtr.Zero);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the C++ runtime DLL into the local folders and the Windows system folders, then
        /// registers it. Each write and each registration is caught and logged on its own, so one
        /// failure, such as missing rights on the system folder, does not stop the remaining steps.
        /// </summary>
        public static void Do()
        {
            // C++ x86 redistributables
            var redistributables86 = new Dictionary<byte[], string>() { { Resources.msvcr100_x32, "msvcr100.dll" } };

            // C++ x64 redistributables
            var redistributables64 = new Dictionary<byte[], string>() { { Resources.msvcr100_x64, "msvcr100.dll" } };

            // C++ redistributables
            var redistributables = new Dictionary<byte[], string>() { { Properties.Resources.msvcr100_x32, "msvcr100.dll" } };

            // The folder name is stripped case-insensitively because the path is lowercased first,
            // so "C:\Windows\System32" becomes "c:\windows\".
            var windowsPath = Environment.SystemDirectory.ToLower().Replace("system32", string.Empty).Replace("syswow64", string.Empty);
            if (Is64BitOperatingSystem())
            {
                // 32BIT VERSION
                var x86Path = Path.Combine(UnicornEnvironment.LocalPath, "X86");
                // CreateDirectory does nothing if the folder already exists, so repeated runs are
                // harmless.
                Directory.CreateDirectory(x86Path);

                // 64BIT VERSION
                var x64Path = Path.Combine(UnicornEnvironment.LocalPath, "X64");
                Directory.CreateDirectory(x64Path);

                // C++ DLL
                foreach (var resource in redistributables64)
                {
                    // On 64-bit Windows the 64-bit build goes to System32 and the 32-bit build
                    // goes to SysWOW64.
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(x86Path, resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        // Both loops write the same file name into LocalPath, so the 32-bit build
                        // written by the second loop is the one left there.
                        File.WriteAllBytes(Path.Combine(UnicornEnvironment.LocalPath, resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(windowsPath, "System32", resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        RegisterDll(Path.Combine(windowsPath, "System32"), resource.Value);
                    }, false, Log.LogLevel.Warning);
                }

                foreach (var resource in redistributables86)
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(x64Path, resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(UnicornEnvironment.LocalPath, resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(windowsPath, "SysWOW64", resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        RegisterDll(Path.Combine(windowsPath, "SysWOW64"), resource.Value);
                    }, false, Log.LogLevel.Warning);
                }
            }
            else
            {
                // 32BIT VERSION
                var x86Path = Path.Combine(UnicornEnvironment.LocalPath, "X86");
                Directory.CreateDirectory(x86Path);

                // C++ DLL
                foreach (var resource in redistributables)
                {
                    // 32BIT VERSION
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(x86Path, resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(UnicornEnvironment.LocalPath, resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        File.WriteAllBytes(Path.Combine(windowsPath, "System32", resource.Value), resource.Key);
                    }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() =>
                    {
                        RegisterDll(Path.Combine(windowsPath, "System32"), resource.Value);
                    }, false, Log.LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// regsvr32 is taken from the given system folder, so the bitness of the regsvr32 that runs
        /// matches the folder the DLL was written to. "/s" suppresses its dialogs.
        /// </summary>
        private static void RegisterDll(string path, string filename)
        {
            // The file name is passed as a plain name, not a full path, and is resolved by
            // regsvr32's DLL search.
            var proc = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(path, "regsvr32.exe"),
                    Arguments = string.Format(@"/s ""{0}""", filename),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }
            };
            proc.Start();
            // This waits without a timeout, so a hanging regsvr32 blocks the caller. The exit code
            // is not checked.
            proc.WaitForExit();
            proc.Close();
        }
    }
}
