/*
 * Holds the installer's shared state as static properties that startup and the install steps read
 * and write. It covers target paths, database hosts and credentials, licence and language choices,
 * and the parsed console options. The login properties build a new MasterLogin from DBHost and
 * DBSaPass on every read, so they follow later changes to those values. ShowConsoleError ends a
 * console installation with exit code -1.
 */
#region using

using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Console = System.Console;

#endregion

namespace Draderel.Installer
{
    public static class Settings
    {
        public static string Location { get; set; }

        public static bool Debug
        {
            get { return false; }
        }

        public static string TempDBHost { get; set; }
        public static string TempDBSaPass { get; set; }

        public static string DBHost { get; set; }
        public static string DBUsername { get; set; }
        public static string DBUserPass { get; set; }
        public static string DBSaPass { get; set; }

        /// <summary>
        /// Without a Database the login targets the instance itself; the two properties below add
        /// the DRADEREL and LICENCE databases.
        /// </summary>
        public static ILogin MasterLogin
        {
            get
            {
                return new MasterLogin {Password = DBSaPass, Instance = DBHost};
            }
        }

        public static ILogin UnicornMasterLogin
        {
            get
            {
                return new MasterLogin {Password = DBSaPass, Instance = DBHost, Database = "DRADEREL"};
            }
        }

        public static ILogin LicenceMasterLogin
        {
            get
            {
                return new MasterLogin {Password = DBSaPass, Instance = DBHost, Database = "LICENCE"};
            }
        }

        public static string InstallPath
        {
            get
            {
                // Plain concatenation with no separator added, so BasePath needs a trailing
                // separator: "C:\Hosting\" plus "Inst1" gives "C:\Hosting\Inst1".
                return BasePath + InstanceFolder;
            }
        }

        public static string BasePath { get; set; }
        public static string InstanceFolder { get; set; }
        public static string LicenceStep { get; set; }
        public static bool LicenceValid { get; set; }
        public static string Language { get; set; }

        public static string Token { get; set; }

        public static string MSSQLVersion { get; set; }
        public static string Architektur { get; set; }

        /// <summary>
        /// Filled by Main only on console runs, keyed by option name without the dash.
        /// </summary>
        public static Dictionary<string, string> arguments { get; set; }
        public static bool StopOnError { get; set; }

        public static void ShowConsoleError()
        {
            ShowConsoleError(string.Empty);
        }

        /// <summary>
        /// Waits for Enter only when StopOnError is set, then always exits with -1, so no caller
        /// continues after this call.
        /// </summary>
        public static void ShowConsoleError(string message)
        {
            Console.WriteLine(string.Empty);
            if (!string.IsNullOrEmpty(message))
            {
                Console.WriteLine(@"FAILURE: {0}", message);
            }
            Console.WriteLine(string.Empty);
            Console.WriteLine(@"press any key to abort installation and close console.");
            if (StopOnError)
            {
                Console.ReadLine();
            }
            System.Environment.Exit(-1);
        }
    }
}
