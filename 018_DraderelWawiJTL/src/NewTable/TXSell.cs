/*
 * Maps rows of the tXSell table onto the ints Artikel, XSellArtikel and XSellGruppe plus the byte
 * EigenesFeld. RegisterColumns pairs every Columns index, ID included, with its column name.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TXSell : WawiTable
	{
		public enum Columns : int
		{
			ID,
			Artikel,
			XSellArtikel,
			XSellGruppe,
			EigenesFeld,
		}

		public TXSell() : base(typeof(Columns))
		{
		}

		public override string TableName
		{
			get { return "tXSell"; }
		}

		/// <summary>
		/// Artikel is stored in kArtikel, the same column name VLagerbestandEx uses for its article
		/// field.
		/// </summary>
		public int Artikel
		{
			get { return this.GetInt32((int) Columns.Artikel); }
			set { this[(int) Columns.Artikel] = value; }
		}

		public int XSellArtikel
		{
			get { return this.GetInt32((int) Columns.XSellArtikel); }
			set { this[(int) Columns.XSellArtikel] = value; }
		}

		public int XSellGruppe
		{
			get { return this.GetInt32((int) Columns.XSellGruppe); }
			set { this[(int) Columns.XSellGruppe] = value; }
		}

		/// <summary>
		/// This byte is read through GetByte and set without any range check beyond the byte type.
		/// </summary>
		public byte EigenesFeld
		{
			get { return this.GetByte((int) Columns.EigenesFeld); }
			set { this[(int) Columns.EigenesFeld] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kXSell");
			RegisterColumn((int) Columns.Artikel, "kArtikel");
			RegisterColumn((int) Columns.XSellArtikel, "kXSellArtikel");
			RegisterColumn((int) Columns.XSellGruppe, "kXSellGruppe");
			RegisterColumn((int) Columns.EigenesFeld, "nEigenesFeld");
		}
	}
}
