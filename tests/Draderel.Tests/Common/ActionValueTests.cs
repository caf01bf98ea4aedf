using System.Reflection;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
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
	}
}
