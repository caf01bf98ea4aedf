/*
 * Maps rows of vArtikelAttributSprachePlattform, which consist of four int columns: kAttribut,
 * kArtikel, kShop and kArtikelAttribut. HasId returns false and position 0 holds kAttribut. The
 * Columns enum therefore has no ID member, and every column, including position 0, is reached
 * through its own property.
 */
namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class VArtikelAttributSprachePlattform : WawiTable
	{
		public VArtikelAttributSprachePlattform()
			: base(typeof (Draderel.Wawi.JTL.NewTable.VArtikelAttributSprachePlattform.Columns))
		{
		}

		public override string TableName
		{
			get
			{
				return "vArtikelAttributSprachePlattform";
			}
		}

		public override bool HasId
		{
			get
			{
				return false;
			}
		}

		public int Attribut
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

		public int Artikel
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

		public int Shop
		{
			get
			{
				return this.GetInt32(2);
			}
			set
			{
				this[2] = value;
			}
		}

		public int ArtikelAttribut
		{
			get
			{
				return this.GetInt32(3);
			}
			set
			{
				this[3] = value;
			}
		}

		protected override void RegisterColumns()
		{
			this.RegisterColumn(0, "kAttribut");
			this.RegisterColumn(1, "kArtikel");
			this.RegisterColumn(2, "kShop");
			this.RegisterColumn(3, "kArtikelAttribut");
		}

		public enum Columns
		{
			Attribut,
			Artikel,
			Shop,
			ArtikelAttribut,
		}
	}
}
