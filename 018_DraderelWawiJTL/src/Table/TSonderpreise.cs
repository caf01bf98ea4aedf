/*
 * Maps rows of the tSonderpreise table, a net price per customer group and shop, to typed
 * properties. Columns fixes each index and RegisterColumns binds it to its database name, with ID
 * bound to kArtikelSonderpreis.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TSonderpreise : WawiTable
	{
		public enum Columns
		{
			ID, KundenGruppe, Shop, NettoPreis
		}

		public TSonderpreise() : base(typeof(Columns)) {}

		public override string TableName => "tSonderpreise";

		public int KundenGruppe {
			get => GetInt32((int) Columns.KundenGruppe);
			set => this[(int) Columns.KundenGruppe] = value;
		}
		public int Shop {
			get => GetInt32((int) Columns.Shop);
			set => this[(int) Columns.Shop] = value;
		}
		public decimal NettoPreis {
			get => GetDecimal((int) Columns.NettoPreis);
			set => this[(int) Columns.NettoPreis] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kArtikelSonderpreis");
			RegisterColumn((int) Columns.KundenGruppe, "kKundenGruppe");
			RegisterColumn((int) Columns.Shop, "kShop");
			RegisterColumn((int) Columns.NettoPreis, "fNettoPreis");
		}
	}
}
