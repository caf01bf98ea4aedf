using System.IO;
using Xunit;

namespace Draderel.Tests.BackupManager
{
	public class BackupManagerTests
	{
		[Fact]
		public void Backup_WithoutSqlServer_LogsAndBuildsNoHalfZip()
		{
			// Manager.Backup dumps the databases before it zips the program folder; with no SQL Server here it stops
			// at that step, logs it, and still hands back the zip name it would have written.
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "program"));
			File.WriteAllText(Path.Combine(dir, "program", "a.txt"), "content");

			var zipFile = Draderel.BackupManager.Manager.Backup(Path.Combine(dir, "zips"), Path.Combine(dir, "program"));

			Assert.StartsWith(Path.Combine(dir, "zips", "Backup-"), zipFile);
			Assert.False(File.Exists(zipFile));
		}
	}
}
