using System;
using System.Diagnostics;
using System.IO;

namespace Draderel.Utils
{
	/// <summary>
	/// Where the program is installed and where it runs: programs that replace the installed files
	/// (Updater, BackupManager) run from a copy in the temp folder, which still knows the installation path.
	/// </summary>
	public static class UnicornEnvironment
	{
		private const string EnvironmentVariable = "UNICORN_ENVIRONMENT";

		/// <summary>The folder of the running program.</summary>
		public static string LocalPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

		/// <summary>The name of the folder of the running program.</summary>
		public static string LocalFolder => Path.GetFileName(LocalPath);

		public static string TempDirPath => Path.GetTempPath();

		/// <summary>The folder of the installation, also when the program runs from the temp copy.</summary>
		public static string EnvironmentPath => Environment.GetEnvironmentVariable(EnvironmentVariable) ?? LocalPath;

		public static string TempEnvironmentPath => Path.Combine(TempDirPath, "unicorn", Path.GetFileName(EnvironmentPath));

		public static bool IsTempEnvironment => string.Equals(Path.GetFullPath(LocalPath), Path.GetFullPath(TempEnvironmentPath), StringComparison.OrdinalIgnoreCase);

		public static string RollupPath => Path.Combine(EnvironmentPath, "Rollup");

		public static string UpdatePath => Path.Combine(EnvironmentPath, "Update");

		public static string BackupFolder => Path.Combine(EnvironmentPath, "Backup");

		public static void RunApp(string exe)
		{
			Process.Start(new ProcessStartInfo(Path.Combine(EnvironmentPath, exe)) { WorkingDirectory = EnvironmentPath });
		}

		public static void RunLocalTemp(bool copy, string exe)
		{
			RunLocalTemp(copy, exe, new ProcessStartInfo());
		}

		public static void RunLocalTemp(bool copy, string exe, string[] args)
		{
			RunLocalTemp(copy, exe, new ProcessStartInfo { Arguments = string.Join(" ", args) });
		}

		/// <summary>
		/// Starts the program from the temp copy of the installation; with copy the installed files are copied there first.
		/// </summary>
		public static void RunLocalTemp(bool copy, string exe, ProcessStartInfo startInfo)
		{
			var source = EnvironmentPath;
			var target = TempEnvironmentPath;
			if (copy || !File.Exists(Path.Combine(target, exe)))
			{
				Directory.CreateDirectory(target);
				foreach (var file in Directory.GetFiles(source))
				{
					File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
				}
			}
			startInfo.FileName = Path.Combine(target, exe);
			startInfo.WorkingDirectory = target;
			startInfo.UseShellExecute = false;
			startInfo.EnvironmentVariables[EnvironmentVariable] = source;
			Process.Start(startInfo);
		}

		public static string GenerateUnicornTempFile(string extension)
		{
			return Path.Combine(TempDirPath, Guid.NewGuid().ToString("N") + "." + extension.TrimStart('.'));
		}
	}
}
