/*
 * Runs the installer: it hooks handlers that log unhandled exceptions, requires administrator
 * rights, unpacks the language archive, then chooses between the graphical installer and a console
 * hosting installation from the command-line arguments. A first start with no arguments or with a
 * lang= argument shows an extraction form, waits for it and restarts the same executable with
 * "noextract" appended. The second run strips that marker and goes on to the language setup and
 * the main form. The console path parses -name value options into Settings.arguments, checks that
 * instance, sapw and location are present, and hands over to HostingInstaller. Settings is the
 * state shared by both paths.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using ICSharpCode.SharpZipLib.Zip;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Utils;
using Console = System.Console;
using Timer = System.Timers.Timer;

#endregion

namespace Draderel.Installer
{
    public static class Program
    {
        /// <summary>
        /// When true, Main swaps the received arguments for a fixed sample set of hosting options
        /// before they are parsed.
        /// </summary>
        private static bool debug;

        /// <summary>
        /// Unpacks each entry of the archive at zipFile below path. A failure on one entry is
        /// logged as a warning and the loop moves on to the next entry. A failure opening the
        /// archive or reading the next entry ends the loop with an info log. Nothing is thrown to
        /// the caller, so a missing archive only leaves a log line.
        /// </summary>
        private static void Extract(string zipFile, string path)
        {
            try
            {
                var zip = Zip.Open(zipFile);
                ZipEntry zipEntry;
                while ((zipEntry = zip.GetNextEntry()) != null)
                {
                    try
                    {
                        // The folder is created for every entry, directories included, so empty
                        // folders in the archive appear too. For a top-level file GetDirectoryName
                        // gives an empty string, and Combine yields path itself.
                        Directory.CreateDirectory(Path.Combine(path, Path.GetDirectoryName(zipEntry.Name)));
                        if (zipEntry.IsFile)
                        {
                            Zip.ExtractFile(zip, Path.Combine(path, zipEntry.Name));
                            Log.Verbose("Extracted file {0}", zipEntry.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning("Could not extract file {0}: {1}", zipEntry.Name, e.Message);
                    }
                }

                Log.Info("Extracted archive {0}", zipFile);
            }
            catch (Exception e)
            {
                Log.Info("Could not extract archive {0}: {1}", zipFile, e.Message);
            }
        }

        /// <summary>
        /// Builds the text that logs the arguments with the sa password hidden, working on a copy
        /// so args stays unchanged. An item that is exactly sapw (leading dashes aside) has the
        /// following item masked: [-sapw, p] becomes "-sapw", "***". An item carrying its own
        /// value, such as "-sapw p", is replaced whole by "-sapw ***". The result is handed to
        /// Implode with the separator ", ".
        /// </summary>
        private static string MaskSecretArguments(string[] arguments)
        {
            var masked = arguments.ToArray();
            for (var i = 0; i < masked.Length; i++)
            {
                if (masked[i] != null && masked[i].TrimStart('-').StartsWith("sapw"))
                {
                    if (masked[i].Trim().TrimStart('-') == "sapw" && i + 1 < masked.Length)
                    {
                        masked[i + 1] = "***";
                    }
                    else
                    {
                        masked[i] = "-sapw ***";
                    }
                }
            }
            return masked.Implode<string>(", ");
        }

        // The main entry point for the application.
        [STAThread]
        private static void Main(string[] args)
        {
            // argumentLine keeps the original arguments, so the restart below passes them on unchanged
            // with "noextract" added.
            var argumentLine = string.Join(" ", args);
            #region Setup UI Exception Handling

            // Exceptions on the UI thread are only logged (message, stack trace, full text) and
            // are not sent to Raygun.
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs eventArgs)
            {
                var ex = eventArgs.Exception;
                Log.Error("Unhandled exception in installer ui");
                Log.Error(ex.Message);
                Log.Error(ex.StackTrace);
                Log.Error(ex.ToString());
            };
            // A SocketException is only logged as a warning, and the handler returns. Any other
            // exception is logged and sent to Raygun, with the licence holder attached as the user
            // when the licence can be read.
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs eventArgs)
            {
                // The type is compared exactly, so subclasses of SocketException take the general
                // path below.
                if (eventArgs.ExceptionObject.GetType() == typeof (SocketException))
                {
                    // Up to four pings with a 500 ms timeout test whether the network works. A
                    // ping that throws or returns null leaves status as it was. When one of the
                    // first three succeeds, the server is logged as unreachable. After four
                    // failures, a missing Internet connection is logged.
                    var status = IPStatus.Unknown;
                    try
                    {
                        var pinger = new Ping();
                        var reply = pinger.Send("google.de", 500);
                        if (reply != null)
                        {
                            status = reply.Status;
                        }
                    }
                    catch
                    {
                    }
                    if (status == IPStatus.Success)
                    {
                        var port = "unknown";
                        try
                        {
                            var socketException = eventArgs.ExceptionObject as SocketException;
                            if (socketException != null)
                            {
                                port = Regex.Replace(socketException.Message, "[^-?\\d+\\.\\:]", string.Empty);
                            }
                        }
                        catch
                        {
                        }
                        Log.Warning("UserInterface", "Server was unreachable: " + port);
                    }
                    else
                    {
                        try
                        {
                            var pinger = new Ping();
                            var reply = pinger.Send("google.de", 500);
                            if (reply != null)
                            {
                                status = reply.Status;
                            }
                        }
                        catch
                        {
                        }
                        if (status != IPStatus.Success)
                        {
                            try
                            {
                                var pinger = new Ping();
                                var reply = pinger.Send("google.de", 500);
                                if (reply != null)
                                {
                                    status = reply.Status;
                                }
                            }
                            catch
                            {
                            }
                            if (status != IPStatus.Success)
                            {
                                try
                                {
                                    var pinger = new Ping();
                                    var reply = pinger.Send("google.de", 500);
                                    if (reply != null)
                                    {
                                        status = reply.Status;
                                    }
                                }
                                catch
                                {
                                }
                                if (status != IPStatus.Success)
                                {
                                    Log.Warning("UserInterface", "No connection to the Internet is currently available.");
                                }
                            }
                            else
                            {
                                var port = "unknown";
                                try
                                {
                                    var socketException = eventArgs.ExceptionObject as SocketException;
                                    if (socketException != null)
                                    {
                                        port = Regex.Replace(socketException.Message, "[^-?\\d+\\.\\:]", string.Empty);
                                    }
                                }
                                catch
                                {
                                }
                                Log.Warning("UserInterface", "Server was unreachable: " + port);
                            }
                        }
                        else
                        {
                            var port = "unknown";
                            try
                            {
                                var socketException = eventArgs.ExceptionObject as SocketException;
                                if (socketException != null)
                                {
                                    port = Regex.Replace(socketException.Message, "[^-?\\d+\\.\\:]", string.Empty);
                                }
                            }
                            catch
                            {
                            }
                            Log.Warning("UserInterface", "Server was unreachable: " + port);
                        }
                    }
                    return;
                }
                // ExceptionObject need not be an Exception; when the cast gives null, the event
                // arguments are logged instead.
                var ex = eventArgs.ExceptionObject as Exception;
                Log.Error("Unhandled Exception in AppDomain");
                if (ex != null)
                {
                    Log.Error(ex);
                }
                else
                {
                    Log.Error(eventArgs.ToString());
                }
                try
                {
                    // Licence data is read only to label the crash report. Any failure opening or
                    // reading it is swallowed so the report below is still sent.
                    DatabaseConnector.DoWith(delegate(DatabaseConnector licence)
                    {
                        // Raygun Benutzerinformationen setzen
                        if (TextUtils.HasContent(Lic.GetEMail(licence), false))
                        {
                            Raygun.Client.UserInfo =
                                    new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(Lic.GetEMail(licence));
                            Raygun.Client.UserInfo.IsAnonymous = false;
                            Raygun.Client.UserInfo.FullName =
                                    $"{Lic.GetFirma(licence)} ({Lic.GetInhaber(licence)}), KdNr: {Lic.GetKdNr(licence)}";
                            // Replaces the identifier taken from the constructor argument with the
                            // licence value.
                            Raygun.Client.UserInfo.Identifier = Lic.GetLicence(licence);
                            Raygun.Client.UserInfo.Email = Lic.GetEMail(licence);
                        }
                    }, new LicenceLogin());
                }
                catch
                {
                }
                // When ExceptionObject is not an Exception, the cast hands null to Send.
                ExceptionUtils.DoCatched(delegate { Raygun.Client.Send(eventArgs.ExceptionObject as Exception); }, false, Log.LogLevel.Verbose);
            };
            #endregion

            #region Check Administrator Permissions

            try
            {
                // A start without administrator rights shows a message and exits with code 0. If
                // the check itself throws, the error is only logged and startup continues.
                if (AdminUtils.IsAdministrator() == false)
                {
                    MessageBoxUnicorn.Show(true, "Bitte starten Sie die Installation von unicorn 2\r\nmit Adminrechten (Rechtsklick -> \"Als Administrator ausführen\")");
                    Environment.Exit(0);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
            #endregion

            #region Extract Archive & Language

            try
            {
                #region extract - Archiv & Language

                // noextract is searched as a substring of the whole argument line, not as a
                // separate argument.
                if (!argumentLine.Contains("noextract"))
                {
                    // No arguments or a lang= argument means a graphical start. It extracts in a
                    // form and restarts. Any other argument set extracts silently in this process
                    // and continues to the console installation.
                    if (args.Length == 0 || argumentLine.Contains("lang="))
                    {
                        HideConsoleWindow();
                        SkinManager.EnableFormSkins();
                        UserLookAndFeel.Default.SetSkinStyle("Office 2013");
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        var extractor = new FormExtractor(Path.Combine(UnicornEnvironment.LocalPath, "lang-install.zip"));
                        extractor.Show();
                        Thread.Sleep(250);
                        extractor.StartExtract(UnicornEnvironment.LocalPath);

                        // Spins until the form sets its finished flag; this thread does nothing
                        // else until then.
                        do
                        {
                        } while (!extractor.finished);
                        // Restarts with the original argument line plus " noextract" and ends this
                        // process with code 0. The new process skips this block and strips the
                        // marker, then continues with the same arguments as before.
                        Process.Start(new ProcessStartInfo
                        {
                            CreateNoWindow = false,
                            UseShellExecute = false,
                            
                            FileName = Application.ExecutablePath,
                            WindowStyle = ProcessWindowStyle.Normal,
                            Arguments = argumentLine + " noextract"
                        });
                        Environment.Exit(0);
                    }
                    else
                    {
                        // Extract logs its own errors, so a missing archive does not stop the
                        // console installation.
                        Extract(Path.Combine(UnicornEnvironment.LocalPath, "lang-install.zip"), UnicornEnvironment.LocalPath);
                    }
                }
                else
                {
                    // Drops each argument that contains noextract, so the marker reaches neither
                    // the log nor the option parsing.
                    args = (from s in args where !TextUtils.Contains(s, false, new[] {"noextract"}) select s).ToArray();
                }
                #endregion
            }
            catch (Exception e)
            {
                // An extraction or restart failure is only logged; startup carries on with the
                // argument checks.
                Log.Error(e.Message);
                Log.Error(e.StackTrace);
                Log.Error(e.ToString());
            }
            #endregion

            #region Check cli Arguments

            debug = false;
            Log.Info("Starting with the arguments " + MaskSecretArguments(args));

            if (debug)
            {
                args = new List<string>
                {
                    @"-instance localhost\UNI2HOST2",
                    @"-sapw <sa-password>",
                    @"-location C:\Program Files (x86)\Example Vendor\unicorn 2"
                }.ToArray();
            }

            // The graphical installer runs for no arguments, a lang= argument or noressourcescheck
            // (any case). Everything else is taken as hosting options for the console
            // installation.
            if (args.Length == 0 || string.Join(string.Empty, args).Contains("lang=") || string.Join(string.Empty, args).ToLower().Contains("noressourcescheck"))
            {
                if (string.Join(string.Empty, args).Contains("lang="))
                {
                    // The language is the joined argument text with "lang=" removed, so lang= is
                    // expected as the only argument: "lang=en" gives "en".
                    var all = string.Join(string.Empty, args);
                    Settings.Language = all.Replace("lang=", string.Empty);
                    Translator.Change(all.Replace("lang=", string.Empty));
                }
                else
                {
                    // Without lang=, the two-letter code of the installed UI culture goes through
                    // Translator.GetLanguage.
                    var lang = Translator.GetLanguage(CultureInfo.InstalledUICulture.TwoLetterISOLanguageName);
                    Settings.Language = lang;
                    Translator.Change(lang);
                }
                Log.Info("Installer Language: {0}", Settings.Language);
                HideConsoleWindow();
                try
                {
                    SkinManager.EnableFormSkins();
                    UserLookAndFeel.Default.SetSkinStyle("Office 2013");
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                }
                catch
                {
                }
                
                // noressourcescheck passes false to MainForm; every other graphical start passes
                // true.
                if (args.Length != 0 && string.Join(string.Empty, args).ToLower().Contains("noressourcescheck"))
                {
                    Application.Run(new MainForm(false));
                }
                else
                {
                    Application.Run(new MainForm(true));
                }
            }
            else
            {
                ShowConsoleWindow();
                Log.Info("unicorn 2 hosting installation");
                Log.Info("Show Console Window");

                // Console runs default to waiting for Enter on failure, unless -stopOnError
                // overrides it below.
                Settings.StopOnError = true;

                var optionNames = new List<string>();
                optionNames.Add(@"help");
                optionNames.Add(@"stopOnError");
                optionNames.Add(@"instance");
                optionNames.Add(@"sapw");
                optionNames.Add(@"location");

                Settings.arguments = new Dictionary<string, string>();

                // All arguments are joined with spaces and split on " -". Each piece starting with
                // a known name becomes that name's trimmed value. Example: "-instance localhost\X
                // -sapw p" splits into "", "instance localhost\X " and "sapw p", giving instance =
                // localhost\X and sapw = p. The same option given twice makes Add throw.
                foreach (var argument in optionNames)
                {
                    foreach (var arg in (@" " + args.Implode<string>(@" ")).Split(new[] {@" -"}, StringSplitOptions.None))
                    {
                        if (arg.StartsWith(argument))
                        {
                            Settings.arguments.Add(argument, arg.Replace(argument, string.Empty).Trim());
                        }
                    }
                }
                if (Settings.arguments.ContainsKey("stopOnError"))
                {
                    // Only the exact text "true" keeps the wait. "True", "false" and an empty
                    // value all turn it off, since Equals compares case-sensitively.
                    Settings.StopOnError = Settings.arguments["stopOnError"].Equals("true");
                }
                // After the usage text, ShowConsoleError ends the process with exit code -1,
                // waiting for Enter first when StopOnError is set.
                if (Settings.arguments.ContainsKey("help"))
                {
                    Console.WriteLine(@"possible parameter for a hosting installation:");
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(@"parameter          e.g. value                optional / required");
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(@"-stopOnError       true | false              optional           ");
                    Console.WriteLine(@"-instance          localhost\DRADEREL1                  required");
                    Console.WriteLine(@"-sapw              secretDBSAPass                       required");
                    Console.WriteLine(@"-location          C:\Program\unicorn 2                 required");
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(@"application's exit codes:");
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(@"-1                 failed  - installation was NOT successfully.");
                    Console.WriteLine(@" 1                 success - installation was successfully.");
                    Settings.ShowConsoleError();
                    Console.ReadLine();
                }
                else
                {
                    Console.WriteLine(@"unicorn 2 hosting installation");
                    Console.WriteLine(string.Empty);
                    // Options given without a value are not echoed.
                    foreach (var argument in Settings.arguments)
                    {
                        if (!string.IsNullOrEmpty(argument.Value))
                        {
                            Console.WriteLine(@"{0}: {1}", argument.Key, argument.Value);
                        }
                    }
                    Console.WriteLine(string.Empty);

                    // All three required options are checked before giving up, so every missing
                    // one is reported in one run. A key present with an empty value counts as
                    // missing.
                    var good = true;
                    if (!Settings.arguments.ContainsKey("instance") || string.IsNullOrEmpty(Settings.arguments["instance"]))
                    {
                        Console.WriteLine(@"=> parameter instance is missing!");
                        Log.Warning("=> parameter instance is missing!");
                        good = false;
                    }
                    if (!Settings.arguments.ContainsKey("sapw") || string.IsNullOrEmpty(Settings.arguments["sapw"]))
                    {
                        Console.WriteLine(@"=> parameter sapw is missing!");
                        Log.Warning("=> parameter sapw is missing!");
                        good = false;
                    }
                    if (!Settings.arguments.ContainsKey("location") || string.IsNullOrEmpty(Settings.arguments["location"]))
                    {
                        Console.WriteLine(@"=> parameter location is missing!");
                        Log.Warning("=> parameter location is missing!");
                        good = false;
                    }
                    if (!good)
                    {
                        // ShowConsoleError exits with code -1 after an optional wait for Enter.
                        Settings.ShowConsoleError();
                        return;
                    }
                    Console.WriteLine(@"got all required parameters");
                    Log.Info("got all required parameters");
                    Console.WriteLine(string.Empty);
                    // Reached only with instance, sapw and location all non-empty in
                    // Settings.arguments.
                    var hostingInstaller = new HostingInstaller();
                    hostingInstaller.start();
                }
            }
            #endregion
        }
        

        /// <summary>
        /// Joins the two embedded SQL scripts, draderel first and licence second, with a blank line
        /// between them.
        /// </summary>
        public static string getSQL()
        {
            string tmp = "";
            tmp += Properties.Resources.draderel;
            tmp += "\r\n\r\n";
            tmp += Properties.Resources.licence;

            return tmp;
        }

        /// <summary>
        /// Makes a console visible, allocating one when the process has none and otherwise showing
        /// the existing window. The attribute lets the empty catch also take corrupted-state
        /// exceptions from the native calls, so any failure here is ignored.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void ShowConsoleWindow()
        {
            try
            {
                var handle = NativeMethods.GetConsoleWindow();

                if (handle == IntPtr.Zero)
                    NativeMethods.AllocConsole();
                else
                    NativeMethods.ShowWindow(handle, SW_SHOW);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any failure while hiding is ignored, as in ShowConsoleWindow.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void HideConsoleWindow()
        {
            try
            {
                var handle = NativeMethods.GetConsoleWindow();
                NativeMethods.ShowWindow(handle, SW_HIDE);
            }
            catch
            {
            }
        }

        /// <summary>
        /// ShowWindow command values for hiding and showing a window.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;
    }
}
