using System;
using System.Diagnostics;
using Draderel.Utils;

namespace Draderel.Logistican
{
    /// <summary>
    /// Prints a PDF file: on Windows through the shell's print verbs, elsewhere through lp.
    /// </summary>
    public static class PdfUtils
    {
        /// <summary>
        /// Without a printer name the default printer is used. Throws when the print command
        /// cannot be started or lp reports a failure.
        /// </summary>
        public static void Print(string path, string printer = null)
        {
            var named = printer.HasContent();
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                var lp = new ProcessStartInfo("lp", (named ? $"-d \"{printer}\" " : string.Empty) + $"\"{path}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(lp))
                {
                    var error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw new InvalidOperationException($"lp failed ({process.ExitCode}): {error}");
                }
                return;
            }

            var shell = new ProcessStartInfo(path)
            {
                Verb = named ? "printto" : "print",
                Arguments = named ? $"\"{printer}\"" : string.Empty,
                UseShellExecute = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            using (var process = Process.Start(shell))
            {
                process?.WaitForExit(10000);
            }
        }
    }
}
