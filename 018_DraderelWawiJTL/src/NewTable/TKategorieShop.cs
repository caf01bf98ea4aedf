/*
 * Maps tKategorieShop, the link between categories and a shop together with its sync flags, and
 * adds three shop-wide operations. DeleteAllKategorie clears a shop's rows in this table and in
 * the queue. GetFull reads the categories whose cInet flag is "Y". SetFinish reports processed
 * category ids to the Wawi FinishKategorie procedure in batches.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Procedures;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TKategorieShop : WawiTable
	{
		/// <summary>
		/// Maximum number of category ids that SetFinish sends in one FinishKategorie call.
		/// </summary>
		public const int Chunksize = 50;

		public override string TableName
		{
			get
			{
				return "tKategorieShop";
			}
		}

		public override bool HasId
		{
			get
			{
				return false;
			}
		}

		public int Kategorie
		{
			get
			{
				return this.GetInt32(0);
			}
			set
			{
				this[0] = value;
			}
		}

		public int Shop
		{
			get
			{
				return this.GetInt32(1);
			}
			set
			{
				this[1] = value;
			}
		}

		public string Inet
		{
			get
			{
				return (string) this[2];
			}
			set
			{
				this[2] = value;
			}
		}

		public string DelInet
		{
			get
			{
				return (string) this[3];
			}
			set
			{
				this[3] = value;
			}
		}

		public bool InBearbeitung
		{
			get
			{
				return (bool) this[4];
			}
			set
			{
				this[4] = value;
			}
		}

		public enum Columns
		{
			Kategorie,
			Shop,
			Inet,
			DelInet,
			InBearbeitung
		}

		public TKategorieShop () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.Kategorie, "kKategorie");
			RegisterColumn ((int)Columns.Shop, "kShop");
			RegisterColumn ((int)Columns.Inet, "cInet");
			RegisterColumn ((int)Columns.DelInet, "cDelInet");
			RegisterColumn ((int)Columns.InBearbeitung, "nInBearbeitung");
		}

		/// <summary>
		/// Die kategoien fuer diesen Shop löschen
		/// </summary>
		public static void DeleteAllKategorie(DatabaseConnector wawi, TShop tShop)
		{
			// The two deletions run in separate DoCatched blocks, so the TQueue cleanup is still
			// attempted when the table delete fails.
			ExceptionUtils.DoCatched (delegate {
				wawi.Delete<TKategorieShop>().Where (Columns.Shop, tShop.Id)
				.Execute();
			}, false, Log.LogLevel.Info);
			ExceptionUtils.DoCatched (delegate {
				TQueue.DeleteAllKategorie(wawi, tShop);
			}, false, Log.LogLevel.Info);
		}

		/// <summary>
		/// Fuer den gegebenen Shop alle Kategorien holen
		/// </summary>
		public static Dictionary<Kategorie, ActionValue> GetFull (
			DatabaseConnector wawi, WawiShop wawiShop)
		{
			var result = new Dictionary<Kategorie, ActionValue> ();
			// A negative shop WawiId returns the empty dictionary without querying.
			if (wawiShop.WawiId >= 0) {
				var tbl = wawi.Select<TKategorieShop> ()
				              .Where (Columns.Shop, wawiShop.WawiId)
				              .Where (Columns.Inet, "Y")
				              .Execute ();
				if (tbl != null) {
					// Each selected category is returned with ActionValue.Mod and holds only its
					// Wawi id. Each Add runs inside DoCatched, so a failing entry does not stop
					// the loop.
					foreach (var value in tbl) {
						ExceptionUtils.DoCatched (
							delegate {
							result.Add (new Kategorie { WawiId = value.Kategorie }, ActionValue.Mod);
							}, false, Log.LogLevel.Info);
					}
				}
			}
			return result;
		}

		/// <param name="idList">
		/// ID list of categories which has to be set finished
		/// </param>
		public static void SetFinish (DatabaseConnector wawi, List<long> idList,
		                              WawiShop wawiShop)
		{
			if (idList == null || idList.Count == 0) {
				return;
			}
			var first = true;
			// Example: 120 ids give chunks of 50, 50 and 20. Each chunk is imploded into one
			// comma-separated string and sent in a single procedure call.
			foreach (var chunk in idList.Split (Chunksize)) {
				try {
					string implosion = chunk.Implode (", ", false);
					// Each chunk gets up to ten attempts and leaves the loop on the first success.
					// From the second chunk on, every attempt first waits one second.
					for (int tries = 0; tries < 10; tries++) {
						try {
							if (!first) {
								System.Threading.Thread.Sleep (1000);
							}
							Procedures.Wawi.FinishKategorie (wawi, implosion, wawiShop.WawiId);
							break;
						} catch (Exception ex) {
							if (tries == 4) {
								Log.Warning (ex);
							}
						}
					}
				} catch (Exception ex) {
					Log.Warning (ex);
				}
				first = false;
			}
		}
	}
}
