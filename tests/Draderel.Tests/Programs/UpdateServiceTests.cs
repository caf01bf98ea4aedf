using System;
using System.IO;
using System.Linq;
using Draderel.Common.Logging;
using Newtonsoft.Json;
using Xunit;

namespace Draderel.Tests.UpdateService
{
	[Collection("JsonLog")]
	public class UpdateServiceTests
	{
		[Fact]
		public void LogMonitor_CountsCrashLinesOfADaysJsonLog()
		{
			// The log monitor reads a day's JSON log of all programs and counts the CLR crash lines against LogMonitorLimit
			// (a past day here, so that what other tests log today does not count).
			Log.Verbose("log monitor test"); // Log sets LogPath when it starts, so it starts first
			JsonTxtProvider.LogPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			var day = DateTime.Today.AddDays(-3);
			var file = Path.Combine(JsonTxtProvider.FileNameBase, JsonTxtProvider.GetDatePath(day) + "-Core.log");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			var lines = Enumerable.Range(0, Draderel.UpdateService.UpdateService.LogMonitorLimit)
				.Select(i => new LogMessage { TimeStamp = day, Message = "[]Common Language Runtime detected an invalid program." })
				.Concat(new[] { new LogMessage { TimeStamp = day, Message = "Sync finished" } })
				.Select(m => JsonConvert.SerializeObject(m));
			File.WriteAllLines(file, lines.Concat(new[] { "no json" }));

			var messages = JsonTxtProvider.Read(day, day, true);

			Assert.Equal(Draderel.UpdateService.UpdateService.LogMonitorLimit + 1, messages.Count);
			Assert.Equal(Draderel.UpdateService.UpdateService.LogMonitorLimit, messages.Count(m => m.Message.ToLower().Contains("common language runtime")));
		}
	}
}
