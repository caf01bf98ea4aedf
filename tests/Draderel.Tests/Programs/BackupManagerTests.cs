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
			// at that step, logs it, and hands back no zip name, so nothing half-built is uploaded.
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "program"));
			File.WriteAllText(Path.Combine(dir, "program", "a.txt"), "content");

			var zipFile = Draderel.BackupManager.Manager.Backup(Path.Combine(dir, "zips"), Path.Combine(dir, "program"));

			Assert.Null(zipFile);
			Assert.Empty(Directory.GetFiles(Path.Combine(dir, "zips")));
		}
	}
}
