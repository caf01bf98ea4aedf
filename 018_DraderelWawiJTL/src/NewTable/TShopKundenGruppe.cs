/*
 * Maps tShopKundenGruppe, which assigns customer groups to a web shop. SetGroupsToShop links every
 * TKundenGruppe row to the shop and marks the group whose Standard is 1 as the default.
 * DeleteAllKundengruppen removes all of a shop's links inside DoCatched.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Common.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TShopKundenGruppe : WawiTable
	{
		public override string TableName
		{
			get
			{
				return "tShopKundenGruppe";
			}
		}

		public override bool HasId
		{
			get
			{
				return false;
			}
		}

		public int WebShop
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

		public int KundenGruppe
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

		public bool Standard
		{
			get
			{
				return this.DecodeIntBool(2);
			}
			set
			{
				this[2] = value;
			}
		}

		public enum Columns
		{
			WebShop,
			KundenGruppe,
			Standard
		}

		public TShopKundenGruppe () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.WebShop, "kWebShop");
			RegisterColumn ((int)Columns.KundenGruppe, "kKundenGruppe");
			RegisterColumn ((int)Columns.Standard, "nStandard");
		}

		public static void SetGroupsToShop (DatabaseConnector wawi, TShop tShop)
		{
			// A null shop returns before any query runs.
			if (tShop == null) {
				return;
			}
			var list = wawi.Select<TKundenGruppe>().Execute ();
			if (list != null) {
				// Each group is inserted separately, so a failed insert is logged and the
				// remaining groups are still linked.
				foreach (var value in list) {
					try {
						// Both ids go through Convert.ToInt32. A conversion failure lands in the
						// same catch and skips only this group.
						var tShopKundenGruppe = new TShopKundenGruppe {
							WebShop = Convert.ToInt32 (tShop.Id),
							KundenGruppe = Convert.ToInt32 (value.Id),
							Standard = value.Standard == 1
						};
						wawi.Insert (tShopKundenGruppe);
					} catch (Exception ex) {
						Log.Warning (ex);
					}
				}
			}
		}

		public static void DeleteAllKundengruppen (DatabaseConnector wawi, TShop tShop)
		{
			ExceptionUtils.DoCatched (delegate {
				wawi.Delete<TShopKundenGruppe>().Where (Columns.WebShop, tShop.Id)
				.Execute();
			}, false, Log.LogLevel.Info);
		}
	}
}
