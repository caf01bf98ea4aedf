using System;
using System.Diagnostics;
using Draderel.Installer;
using Xunit;

namespace Draderel.Tests.Installer
{
	public class ConsoleArgumentsTests
	{
		// Runs the installer's console path in its own process, since it ends with Environment.Exit.
		private static string Run(string arguments, out int exitCode)
		{
			// CodeBase, not Location: the test runner may shadow-copy the assembly away from its dependencies.
			var exe = new Uri(typeof(Program).Assembly.CodeBase).LocalPath;
			var onMono = Type.GetType("Mono.Runtime") != null;
			var process = Process.Start(new ProcessStartInfo
			{
				FileName = onMono ? "mono" : exe,
				Arguments = onMono ? "\"" + exe + "\" " + arguments : arguments,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			});
			process.StandardInput.Close();
			var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
			process.WaitForExit();
			exitCode = process.ExitCode;
			return output;
		}

		[Fact]
		public void MissingSapw_IsReportedAndEndsWithFailureCode()
		{
			int exitCode;
			var output = Run("-instance sqlhost -location /tmp/unicorn", out exitCode);

			Assert.Contains("instance: sqlhost", output);
			Assert.Contains("location: /tmp/unicorn", output);
			Assert.Contains("=> parameter sapw is missing!", output);
			Assert.DoesNotContain("=> parameter instance is missing!", output);
			Assert.True(exitCode == -1 || exitCode == 255, "exit code " + exitCode);
		}

		[Fact]
		public void HyphenatedHost_AndUnquotedLocationWithSpaces_AreTakenAsTyped()
		{
			int exitCode;
			var output = Run("-instance sql-host -location /tmp/Example Vendor/unicorn 2/hosting copy for the shop one", out exitCode);

			Assert.Contains("instance: sql-host", output);
			Assert.Contains("location: /tmp/Example Vendor/unicorn 2/hosting copy for the shop one", output);
			Assert.Contains("=> parameter sapw is missing!", output);
		}
	}
}
