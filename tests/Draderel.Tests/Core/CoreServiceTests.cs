using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Core.Service;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace Draderel.Tests.Core
{
	// The service logs from many threads and keeps statics (executors, upload manager): it runs
	// after the parallel tests, alone.
	[CollectionDefinition("CoreService", DisableParallelization = true)]
	public class CoreServiceCollection
	{
	}

	/// <summary>
	/// Runs the core service behind its licence gate (TestStart) with no SQL Server:
	/// every database step fails and is logged the way the code does it.
	/// </summary>
	[Collection("CoreService")]
	public class CoreServiceTests
	{
		private static object Get(object core, string field)
		{
			return typeof(CoreService).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(core);
		}

		[Fact]
		public void TestStart_CreatesThe13Executors_AndArmsATimerPerAction_WithTheIntervalOfParametersJson()
		{
			// One distinct interval (all longer than a day, so no timer fires during the test) per
			// CoreParameter interval StartTimers reads.
			var names = new[] { "ServicesRestartIntervall", "CheckSettingsIntervall", "SearchNewArtiklesCheckIntervall", "LazyIntervall",
				"DetectStatusIntervall", "UploadEanIntervall", "SendReportIntervall", "LizenzIntervall", "BackupIntervall",
				"DetectGhostsIntervall", "SMSIntervall", "EANPortalUploadIntervall", "ErrorIntervall", "TruncateLogFilesIntervall",
				"RescheduleOldArtikelIntervall", "CompleteUpdateIntervall", "CheckCredentials", "CheckWawiUpdates", "CheckVersion",
				"InactiveScheduleIntervall", "LogistikerIntervall", "CollectorIntervall" };
			var parameters = names.Select((name, i) => new { name, ms = 100000000 + i * 1000 }).ToDictionary(p => p.name, p => p.ms);
			var file = Path.Combine(Path.GetDirectoryName(typeof(CoreService).Assembly.Location), "parameters.json");
			File.WriteAllText(file, JsonConvert.SerializeObject(parameters));
			try
			{
				var core = new CoreService();
				Assert.Equal(parameters["LazyIntervall"], ((CoreParameter) Get(core, "coreParameter")).LazyIntervall);

				var executors = (List<TaskExecutor>) Get(null, "Executors");
				int before = executors.Count;
				core.TestStart();
				try
				{
					Assert.Equal(new[] { "ExecutorParallel", "ExecutorAddSerial", "ExecutorAddParallel", "ExecutorSetParallel", "ExecutorSetSerial",
						"ExecutorQuickPrio", "ExecutorQuick", "ExecutorDetectUntrackedArtikel", "ExecutorDetectDeletedArtikel",
						"ExecutorDetectChangeCache", "ExecutorDetectStatus", "ExecutorUploadEan", "ExecutorUploadReport" },
						executors.Skip(before).Select(e => e.name));
					Assert.Same(executors[before], Get(core, "executorParallel"));

					List<int> armed;
					var timers = (List<System.Timers.Timer>) Get(core, "timers");
					lock (timers) armed = timers.Select(t => (int) t.Interval).ToList();
					foreach (var name in names)
						Assert.True(armed.Count(ms => ms == parameters[name]) == (name == "CheckCredentials" ? 2 : 1), name);
					// No settings database: the resource check runs every 15 s.
					Assert.Contains(15000, armed);
				}
				finally
				{
					core.TestStop();
				}
			}
			finally
			{
				File.Delete(file);
				// The constructor starts the upload manager, whose workers tick every millisecond on
				// the thread pool; the service process would end with it, the test host does not.
				UploadManager.Stop();
			}
		}

		[Fact]
		public void GetHashFromShopModulo_JoinsShopIdAndModulo()
		{
			var modulos = new Dictionary<UShop, int> { { new UShop { Id = 3 }, 25 }, { new UShop { Id = 7 }, 1 } };
			Assert.Equal("|3-25||7-1|", CoreService.GetHashFromShopModulo(modulos));
		}

		[Fact]
		public void WorkOnLazyAdd_PutsTheShopsAddSyncInTheSerialOrParallelList()
		{
			var core = new CoreService();
			UploadManager.Stop();
			var serial = new List<Task>();
			var parallel = new List<Task>();
			typeof(CoreService).GetField("serialAddTasks", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(core, serial);
			typeof(CoreService).GetField("parallelAddTasks", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(core, parallel);
			typeof(CoreService).GetField("appSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(core, new ApplicationSettings());

			var shop = new UShop { Id = 11 };
			core.WorkOnLazyAdd(0, null, shop, new ShopSettings { SyncArtikel = true, ForceSerial = false });
			core.WorkOnLazyAdd(0, null, shop, new ShopSettings { SyncArtikel = true, ForceSerial = true });
			core.WorkOnLazyAdd(0, null, shop, new ShopSettings { SyncArtikel = false });

			Assert.Equal(SyncType.LazyAdd, Assert.IsType<TaskSyncArtikel>(Assert.Single(parallel)).SyncType);
			Assert.Equal(SyncType.LazyAdd, Assert.IsType<TaskSyncArtikel>(Assert.Single(serial)).SyncType);
		}

		[Fact]
		public void WorkOnPortalCollector_QueuesTheShopsCollectionOnTheParallelExecutor()
		{
			var core = new CoreService();
			UploadManager.Stop();
			var executor = new TaskExecutor("ExecutorParallel", 1);
			typeof(CoreService).GetField("executorParallel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(core, executor);
			var shop = new UShop { Id = 11, Marketplace = Marketplaces.Hood };

			core.WorkOnPortalCollector(null, shop, new ShopSettings());

			var queued = (List<Task>)typeof(TaskExecutor).GetField("tasks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(executor);
			Assert.Equal(shop, Assert.IsType<TaskPortalCollector>(Assert.Single(queued)).Group);
		}
	}
}
