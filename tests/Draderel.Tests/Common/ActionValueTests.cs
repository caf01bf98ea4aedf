using System.Collections.Generic;
using System.Reflection;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Marketplace;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.Views;
using Xunit;

namespace Draderel.Tests.Common
{
	public class ActionValueTests
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

		// What UArtikel.CheckAction decides for a record in the given state: the name a caller passes enters
		// through FromChangeCache and Accept maps it onto what the record can take.
		private static ActionValue Decide(UArtikel record, ActionValue passed)
		{
			var stored = typeof(UArtikel).GetMethod("FromChangeCache", Private).Invoke(null, new object[] { passed });
			return (ActionValue) typeof(UArtikel).GetMethod("Accept", Private).Invoke(null, new[] { record, stored });
		}

		private static UArtikel Uploaded(ActionValue pending = ActionValue.None) =>
			new UArtikel { ShopArtId = "4711", Status = StatusValue.Uploaded, Action = pending };

		[Fact]
		public void ChangeCacheStatuses_ScheduleAsTheStoredActionsTheSyncReads()
		{
			// The row text as the Wawi triggers write it, decoded the way VChangeCache reads cStatus.
			ActionValue Row(string cStatus)
			{
				var row = new VArtikel();
				row[(int) VChangeCache.Columns.Status] = cStatus;
				return row.Status.Value;
			}

			Assert.Equal(ActionValue.Add, Decide(new UArtikel(), Row("insert")));
			Assert.Equal(ActionValue.Mod, Decide(Uploaded(), Row("insert")));
			Assert.Equal(ActionValue.Add, Decide(new UArtikel(), Row("update")));
			Assert.Equal(ActionValue.Mod, Decide(Uploaded(), Row("update")));
			Assert.Equal(ActionValue.Del, Decide(Uploaded(), Row("delete")));
			Assert.Equal(ActionValue.ModQuick, Decide(Uploaded(), Row("change")));
			// A pending full Mod covers a quick change; a record in progress takes nothing.
			Assert.Equal(ActionValue.None, Decide(Uploaded(ActionValue.Mod), Row("change")));
			Assert.Equal(ActionValue.None, Decide(new UArtikel { ShopArtId = "4711", Status = StatusValue.InProgress }, Row("update")));
			// A record never uploaded has nothing to delete (CheckAction then drops the record itself).
			Assert.Equal(ActionValue.None, Decide(new UArtikel(), Row("delete")));
			Assert.Equal(ActionValue.none, Row("unknown"));
		}

		private class RecordingJtl : JtlConnector
		{
			public readonly List<ActionValue> Asked = new List<ActionValue>();

			public RecordingJtl(UShop shop) : base(shop) { }

			public override void GetArtikel(Draderel.Common.Database.DatabaseConnector wawi, Draderel.Common.Database.DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, bool filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, System.Action<Artikel> onArtikel, System.Action<Artikel> onInactiveArtikel, System.Action<System.Exception> onError, int maxPictures, Land steuerRelevantesLand) => Asked.Add(objectAction);

			public override void GetVakoArtikel(Draderel.Common.Database.DatabaseConnector wawi, Draderel.Common.Database.DatabaseConnector unicorn, List<Sprache> supportedLanguages, List<Features> supportedFeatures, bool filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, System.Action<VakoArtikel> onArtikel, System.Action<VakoArtikel> onInactiveArtikel, System.Action<System.Exception> onError, int maxPictures, Land steuerRelevantesLand, bool checkAddActionNeedet) => Asked.Add(objectAction);
		}

		[Fact]
		public void ServiceSyncs_ReadTheActionsTheirServicesBucketAndSchedule()
		{
			var expected = new Dictionary<SyncType, ActionValue>
			{
				[SyncType.LazyAdd] = ActionValue.Add, // Core lazy tasks (ActionValue.Add buckets)
				[SyncType.LazyRest] = ActionValue.Mod, // Core foreign lazy tasks (ActionValue.Mod buckets)
				[SyncType.QuickDelete] = ActionValue.Del, // DeletionService (Del and Inactive buckets)
				[SyncType.QuickRestPrio] = ActionValue.ModQuickPrio, // StockService
				[SyncType.QuickRest] = ActionValue.ModQuick, // StockService
			};
			foreach (var pair in expected)
			{
				var shop = new UShop { Id = 3, Marketplace = Marketplaces.Hood };
				var task = new TaskSyncArtikel(pair.Key, shop, new ShopSettings(), new ApplicationSettings(), new ModuloSplit(1, 0));
				var jtl = new RecordingJtl(shop);
				typeof(TaskSyncArtikel).GetField("jtl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, jtl);
				typeof(TaskSyncArtikel).GetField("marketplace", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, MarketplaceConnectors.Create(shop));
				typeof(TaskSyncArtikel).GetMethod("DoWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(task, null);

				Assert.Equal(new[] { pair.Value, pair.Value }, jtl.Asked.ToArray());
			}
		}
	}
}
