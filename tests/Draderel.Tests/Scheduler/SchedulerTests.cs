using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Marketplace;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Wawi.JTL;
using Xunit;

namespace Draderel.Tests.Scheduler
{
	public class TaskExecutorTests
	{
		private class RecordingTask : Task
		{
			private readonly string name;
			private readonly List<string> done;
			public ManualResetEventSlim Started = new ManualResetEventSlim();
			public ManualResetEventSlim Release = new ManualResetEventSlim(true);

			public RecordingTask(string name, object group, List<string> done)
			{
				this.name = name;
				this.done = done;
				Group = group;
			}

			protected override int DoWork()
			{
				Started.Set();
				Release.Wait(10000);
				lock (done) done.Add(name);
				return 1;
			}

			public override bool Equals(object obj) => obj is RecordingTask other && other.name == name;
			public override int GetHashCode() => name.GetHashCode();
		}

		private static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
		}

		[Fact]
		public void AddTask_PrefersTheGroupWithFewestRunningTasks()
		{
			var done = new List<string>();
			var executor = new TaskExecutor("test", 2);
			var a1 = new RecordingTask("a1", "shopA", done);
			a1.Release.Reset();
			executor.AddTask(null, a1);
			executor.StartUp();
			Assert.True(a1.Started.Wait(5000));

			executor.AddTask(null, new RecordingTask("a2", "shopA", done));
			executor.AddTask(null, new RecordingTask("b1", "shopB", done));
			WaitFor(() => { lock (done) return done.Count == 1; });
			a1.Release.Set();
			WaitFor(() => { lock (done) return done.Count == 3; });
			executor.Shutdown();

			Assert.Equal(3, done.Count);
			Assert.Equal("b1", done[0]);
		}

		[Fact]
		public void AddTask_RefusesAnEqualTaskAndEverythingAfterShutdown()
		{
			var done = new List<string>();
			var executor = new TaskExecutor("test", 1);

			Assert.True(executor.AddTask(null, new RecordingTask("x", "g", done)));
			Assert.False(executor.AddTask(null, new RecordingTask("x", "g", done)));
			executor.Shutdown();
			Assert.False(executor.AddTask(null, new RecordingTask("y", "g", done)));
			executor.StartUp();
			Thread.Sleep(1000);
			Assert.Empty(done);
		}
	}

	public class TaskTests
	{
		private static UShop Shop(long id) => new UShop { Id = id, Marketplace = Marketplaces.Hood };

		private static TaskSyncArtikel Sync(SyncType type, long shopId, int modulo, int id) =>
			new TaskSyncArtikel(type, Shop(shopId), new ShopSettings(), new ApplicationSettings(), new ModuloSplit(modulo, id));

		[Fact]
		public void TaskSyncArtikel_EqualForSameShopSplitAndCollidingSyncType()
		{
			Assert.Equal(Sync(SyncType.Full, 3, 4, 1), Sync(SyncType.Full, 3, 4, 1));
			Assert.Equal(Sync(SyncType.Stock, 3, 4, 1), Sync(SyncType.ArtikelErstellenUndAendern, 3, 4, 1));
			Assert.NotEqual(Sync(SyncType.Full, 3, 4, 1), Sync(SyncType.Full, 3, 4, 2));
			Assert.NotEqual(Sync(SyncType.Full, 3, 4, 1), Sync(SyncType.Full, 5, 4, 1));
			Assert.NotEqual(Sync(SyncType.Full, 3, 4, 1), Sync(SyncType.Stock, 3, 4, 1));
			Assert.Equal(Shop(3), Sync(SyncType.Full, 3, 4, 1).Group);
		}

		[Fact]
		public void TaskSyncArtikel_Start_WithoutServer_RunsCreateWorkDeleteJobAndDestroyInThisOrder()
		{
			// with the instance key the task's connector holds a login, so DeleteJob reaches the database and logs its failure
			RegistryAccess.Get(true);
			var output = new StringWriter();
			var console = Console.Out;
			Console.SetOut(output);
			int result;
			try
			{
				result = Sync(SyncType.Full, 3, 1, 0).Start();
			}
			finally
			{
				Console.SetOut(console);
			}

			var log = output.ToString();
			var steps = new[]
			{
				"Error on creating base (TaskArtikel)", "Error on connection to licence-db", "Error on creating marketplace connector (step 2)",
				"Could not save task job check scheduled artikel", "Could not delete task from database"
			};
			Assert.Equal(0, result);
			for (int i = 0; i < steps.Length; i++)
			{
				Assert.True(log.IndexOf(steps[i], StringComparison.Ordinal) >= 0, steps[i]);
				if (i > 0) Assert.True(log.IndexOf(steps[i - 1], StringComparison.Ordinal) < log.IndexOf(steps[i], StringComparison.Ordinal), steps[i]);
			}
		}

		private class RecordingJtl : JtlConnector
		{
			public readonly List<ActionValue> Asked = new List<ActionValue>();

			public RecordingJtl(UShop shop) : base(shop) { }

			public override void GetArtikel(Draderel.Common.Database.DatabaseConnector wawi, Draderel.Common.Database.DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, bool filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, System.Action<Artikel> onArtikel, System.Action<Artikel> onInactiveArtikel, System.Action<System.Exception> onError, int maxPictures, Land steuerRelevantesLand) => Asked.Add(objectAction);

			public override void GetVakoArtikel(Draderel.Common.Database.DatabaseConnector wawi, Draderel.Common.Database.DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, bool filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, System.Action<VakoArtikel> onArtikel, System.Action<VakoArtikel> onInactiveArtikel, System.Action<System.Exception> onError, int maxPictures, Land steuerRelevantesLand, bool checkAddActionNeeded) => Asked.Add(objectAction);
		}

		[Fact]
		public void ServiceSyncs_ReadTheActionsTheirServicesBucketAndSchedule()
		{
			var expected = new Dictionary<SyncType, ActionValue>
			{
				[SyncType.LazyAdd] = ActionValue.Add, // Core lazy tasks (ActionValue.Add buckets)
				[SyncType.LazyRest] = ActionValue.Mod, // Core lazy Mod tasks (ActionValue.Mod buckets)
				[SyncType.QuickDelete] = ActionValue.Del, // DeletionService (Del and Inactive buckets)
				[SyncType.QuickRestPrio] = ActionValue.ModQuickPrio, // StockService
				[SyncType.QuickRest] = ActionValue.ModQuick, // StockService
			};
			foreach (var pair in expected)
			{
				var shop = Shop(3);
				var task = Sync(pair.Key, 3, 1, 0);
				var jtl = new RecordingJtl(shop);
				typeof(TaskSyncArtikel).GetField("jtl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, jtl);
				typeof(TaskSyncArtikel).GetField("marketplace", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, MarketplaceConnectors.Create(shop));
				typeof(TaskSyncArtikel).GetMethod("DoWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(task, null);

				Assert.Equal(new[] { pair.Value, pair.Value }, jtl.Asked.ToArray());
			}
		}

		[Fact]
		public void ModuloSplit_EqualByModuloAndId()
		{
			Assert.Equal(new ModuloSplit(4, 1), new ModuloSplit(4, 1));
			Assert.Equal(new ModuloSplit(4, 1).GetHashCode(), new ModuloSplit(4, 1).GetHashCode());
			Assert.NotEqual(new ModuloSplit(4, 1), new ModuloSplit(4, 2));
			Assert.NotEqual(new ModuloSplit(4, 1), new ModuloSplit(5, 1));
		}

		[Fact]
		public void TaskDetectGhosts_CheckResult_TalliesErrorsPerStatus()
		{
			var result = new TaskDetectGhosts.CheckResult();
			var missing1 = new Artikel { WawiId = 77 };
			var missing2 = new Artikel { WawiId = 78 };
			var inactive = new Artikel { WawiId = 79 };

			result.SetError(missing1, "missing");
			result.SetError(missing2, "missing");
			result.SetError(inactive, "Delete/Error");
			result.SetError(missing1, new ArtikelBild(), "not mapped correctly");

			Assert.Equal(2, result.ArtikelErrorCount["missing"]);
			Assert.Equal(1, result.ArtikelErrorCount["Delete/Error"]);
			Assert.Equal(new long[] { 0, 1, 2 }, new[] { missing1.WawiId, missing2.WawiId, inactive.WawiId });
			Assert.Equal("missing", result.ArtikelErrors[missing2]);
			Assert.Equal(1, result.ArtikelBildErrorCount["not mapped correctly"]);
		}

		[Fact]
		public void HandleArtikel_ChildWithoutCategoryList_InheritsTheParentsCategories()
		{
			var task = Sync(SyncType.Full, 3, 1, 0);
			typeof(TaskSyncArtikel).GetField("marketplace", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, new Draderel.Marketplace.Dummy.DummyConnector(Shop(3)));
			var kategorie = new Kategorie();
			var child = new Artikel { Parent = new Artikel { WawiId = 5, Kategorien = new List<Kategorie> { kategorie } }, Kategorien = null };
			try { typeof(TaskSyncArtikel).GetMethod("HandleArtikel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(task, new object[] { child, ActionValue.Add }); }
			catch (TargetInvocationException) { } // the filter step after it needs the databases

			Assert.Equal(new[] { kategorie }, child.Kategorien);
		}

		[Fact]
		public void Assert_ParentWithSeparatelyListedVariants_IsValidOnce()
		{
			var task = Sync(SyncType.Full, 3, 1, 0);
			var marketplace = new Draderel.Marketplace.Dummy.DummyConnector(Shop(3));
			marketplace.SupportedFeatures.Add(Features.variante_mit_eigener_artikelnummer);
			typeof(TaskSyncArtikel).GetField("marketplace", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, marketplace);
			var parent = new Artikel();
			parent.VakoArtikel.Add(new VakoArtikel());
			var valid = 0;

			var assert = Array.Find(typeof(TaskSyncArtikel).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance), m => m.Name == "Assert" && m.IsGenericMethodDefinition);
			assert.MakeGenericMethod(typeof(Artikel)).Invoke(task, new object[] { null, parent, new Action<Artikel>(a => valid++) });

			Assert.Equal(1, valid);
		}
	}
}
