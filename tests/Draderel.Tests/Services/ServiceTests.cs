using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Upload;
using Draderel.Common.Settings;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Xunit;
using Timer = System.Timers.Timer;

namespace Draderel.Tests.Services
{
	public class ServiceStartTests
	{
		private static readonly CoreParameter Defaults = new CoreParameter(null);

		private static object Field(Type type, object service, string name) =>
			type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)?.GetValue(service);

		// OnStart arms its timers from the GenerateThreadX threads it starts; waits until the expected
		// number is armed, then checks the intervals, the executors, and stops all it started.
		private static void AssertStarts(object service, Action start, Action stop, int[] intervals, params string[] executors)
		{
			var type = service.GetType();
			var running = (List<TaskExecutor>)Field(type, null, "executors") ?? new List<TaskExecutor>();
			try
			{
				start();
				var armed = new List<int>();
				for (var i = 0; i < 100 && armed.Count < intervals.Length; i++, Thread.Sleep(50))
				{
					var timers = (List<Timer>)Field(type, service, "timers");
					lock (timers) armed = timers.Select(t => (int)t.Interval).ToList();
				}
				Assert.Equal(intervals.OrderBy(i => i), armed.OrderBy(i => i));
				Assert.Equal(executors, running.Select(e => e.name));
			}
			finally
			{
				stop();
				foreach (var executor in running.ToList()) executor.Abort(); // Shutdown waits its full 9 s join budget
			}
		}

		[Fact]
		public void DeletionService_ArmsItsTimersAndCreatesTheQuickPrioExecutor()
		{
			var s = new DeletionService.DeletionService();
			AssertStarts(s, s.TestStart, s.TestStop, new[]
			{
				Defaults.LizenzIntervall, CoreParameter.Minutes(5), 15000, Defaults.ShopBackgroundWorkerCheckIntervall,
				Defaults.QuickPrioIntervall, Defaults.QuickPrioIntervall, Defaults.ClearOldEntriesIntervall,
				Defaults.ServicesRestartIntervall, Defaults.QuickPrioIntervall
			}, "ExecutorQuickPrio");
		}

		[Fact]
		public void OrderService_ArmsItsTimersAndCreatesGetSentRestExecutors()
		{
			var s = new OrderService.OrderService();
			AssertStarts(s, s.TestStart, s.TestStop, new[]
			{
				Defaults.LizenzIntervall, CoreParameter.Minutes(5), 15000, Defaults.BestellungQuickIntervall,
				Defaults.BestellungSlowIntervall, Defaults.BestellungSlowIntervall, Defaults.BestellungSlowIntervall,
				Defaults.ServicesRestartIntervall
			}, "ExecutorOrdersGet", "ExecutorOrdersSent", "ExecutorOrdersRest");
		}

		[Fact]
		public void StockService_ArmsItsTimersAndCreatesQuickPrioAndQuickExecutors()
		{
			var s = new StockService.StockService();
			AssertStarts(s, s.TestStart, s.TestStop, new[]
			{
				Defaults.LizenzIntervall, CoreParameter.Minutes(5), 15000, Defaults.QuickPrioIntervall,
				Defaults.QuickIntervall, Defaults.ServicesRestartIntervall
			}, "ExecutorQuickPrio", "ExecutorQuick");
		}

		[Fact]
		public void WawiService_ArmsItsTimersAndCreatesFiveSerialExecutors()
		{
			// Without settings UseShopInsteadOfTrigger is off, so GetDeletions arms no timer.
			var s = new WawiService.WawiService();
			AssertStarts(s, s.TestStart, s.TestStop, new[]
			{
				Defaults.LizenzIntervall, CoreParameter.Minutes(5), Defaults.DetectCacheIntervall, Defaults.DetectUntrackedIntervall,
				Defaults.ServicesRestartIntervall, Defaults.DetectCacheIntervall, Defaults.EANPortalUploadIntervall
			}, "ExecutorDetectDeletedArtikel", "ExecutorDetectChangeCache", "ExecutorDetectQuickChangeCache",
				"ExecutorDetectKategorieChangeCache", "ExecutorDetectUntrackedArtikel");
		}

		[Fact]
		public void UpdateService_ArmsItsWatchdogLogMonitorResourcesRestartAndCleanupTimers()
		{
			// Without a registry login the update thread arms no flag timer.
			var s = new UpdateService.UpdateService();
			AssertStarts(s, s.TestStart, s.TestStop, new[]
			{
				CoreParameter.Minutes(5), UpdateService.UpdateService.WatchdogIntervall * 1000,
				UpdateService.UpdateService.WatchdogIntervall * 1000, UpdateService.UpdateService.RessourcesLimitIntervall * 1000,
				Defaults.ServicesRestartIntervall, Defaults.CleanupOldUpdateFilesIntervall
			});
		}

		[Fact]
		public void RessourcesService_ArmsItsResourceDuplicateAndRestartTimers()
		{
			// Without settings the resource check runs every 15 s; the service has no executors.
			var s = new RessourcesService.RessourcesService();
			AssertStarts(s, s.TestStart, s.TestStop, new[] { 15000, CoreParameter.Minutes(5), 60 * 60 * 1000 });
		}
	}

	public class OrderSentTests
	{
		[Fact]
		public void WorkOnOrderSent_QueuesSentOrdersAndLogisticsShipmentsOfAShopWithOrderSync()
		{
			var service = new OrderService.OrderService();
			var executor = new TaskExecutor("ExecutorOrdersSent", 1, true);
			typeof(OrderService.OrderService).GetField("executorOrdersSent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, executor);
			typeof(OrderService.OrderService).GetField("licenceActive", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, true);
			var shop = new UShop { Id = 5, Marketplace = Marketplaces.Hood };

			service.WorkOnOrderSent(null, shop, new ShopSettings { ShopAktiv = true, SyncBestellungen = false });
			service.WorkOnOrderSent(null, shop, new ShopSettings { ShopAktiv = true, SyncBestellungen = true });

			var queued = (List<Task>)typeof(TaskExecutor).GetField("tasks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(executor);
			Assert.Equal(new[] { typeof(TaskSyncBestellungSent), typeof(TaskSyncLogistiker) }, queued.Select(t => t.GetType()));
			Assert.All(queued, t => Assert.Equal(shop, t.Group));
		}
	}

	public class ModuloBucketTests
	{
		[Fact]
		public void BucketsAreTakenOnTheColumnTheTaskSplitSelects()
		{
			// 003 buckets on kArtikel, 016 on nModulo; TaskSyncArtikel's ModuloSplit selects WawiArtId % mod = id.
			var split = new UArtikel().GetColumnName(UArtikel.Columns.WawiArtId);
			Assert.Equal(split, new UArtikel().GetColumnName(UArtikel.Columns.kArtikel));
			Assert.Equal(split, new UArtikel().GetColumnName(UArtikel.Columns.nModulo));
			Assert.Equal(new UVariant().GetColumnName(UVariant.Columns.WawiArtId), new UVariant().GetColumnName(UVariant.Columns.kArtikel));
			Assert.Equal(new UVariant().GetColumnName(UVariant.Columns.WawiArtId), new UVariant().GetColumnName(UVariant.Columns.nModulo));
		}

		[Fact]
		public void ForEachShop_WithoutServerFinishesOnceAndFreesItsGuard()
		{
			var service = new DeletionService.DeletionService();
			var forEachShop = typeof(DeletionService.DeletionService).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
				.Single(m => m.Name == "ForEachShop" && m.GetParameters().Length == 5);
			var modulo = new Dictionary<UShop, int> { [new UShop { Id = 3 }] = 7 };
			int shops = 0, finished = 0;
			Action<int, Draderel.Common.Database.DatabaseConnector, UShop, Draderel.Common.Settings.ShopSettings> onShop = (id, u, shop, settings) => shops++;
			Action<object> onFinished = o => finished++;

			forEachShop.Invoke(service, new object[] { "Artikel", modulo, ActionValue.Del, onShop, onFinished });
			forEachShop.Invoke(service, new object[] { "Artikel", modulo, ActionValue.Del, onShop, onFinished });

			Assert.Equal(0, shops);
			Assert.Equal(2, finished);
			Assert.NotEqual(DeletionService.DeletionService.GetHashFromShopModulo(modulo),
				DeletionService.DeletionService.GetHashFromShopModulo(new Dictionary<UShop, int> { [new UShop { Id = 3 }] = 8 }));
		}
	}

	public class PortalUploadTests
	{
		[Fact]
		public void Upload_SendsChunksOfTenAndLeavesAFailedChunkUnsynced()
		{
			var rows = Enumerable.Range(1, 25).Select(i => new UPortalNeu { Ean = "400000000000" + i, PortalId = "p" + i, Marketplace = "Amazon" }).ToList();
			var chunks = rows.Split(10);
			Assert.Equal(new[] { 10, 10, 5 }, chunks.Select(c => c.Count));

			// The portal host is not reachable here, so the chunk ends in onError, not in the callback that marks the rows synced.
			string ok = null;
			Exception error = null;
			PortalUploadTask.Sync(chunks[2].Select(p => new PortalUploadBatchEntity { ean = p.Ean, marketplace = p.Marketplace, portalkategorie = p.PortalId }).ToList(),
				"LICENCE", s => ok = s, e => error = e);
			Assert.Null(ok);
			Assert.NotNull(error);
		}
	}
}
