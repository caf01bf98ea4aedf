/*
 * Maps rows of the tStueckliste table to typed properties: each row links kStueckliste to an
 * article kArtikel with a decimal quantity fAnzahl. kStueckliste is an alias for ID at index 0.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TStueckliste : WawiTable
	{
		public enum Columns
		{
			ID, Artikel, Anzahl,
			kStueckliste = ID
		}

		public TStueckliste() : base(typeof(Columns)) {}

		public override string TableName => "tStueckliste";

		public int Artikel {
			get => GetInt32((int) Columns.Artikel);
			set => this[(int) Columns.Artikel] = value;
		}
		public decimal Anzahl {
			get => GetDecimal((int) Columns.Anzahl);
			set => this[(int) Columns.Anzahl] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kStueckliste");
			RegisterColumn((int) Columns.Artikel, "kArtikel");
			RegisterColumn((int) Columns.Anzahl, "fAnzahl");
		}
	}
}
