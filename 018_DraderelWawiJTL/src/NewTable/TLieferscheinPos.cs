/*
 * Maps one delivery-note line to typed properties: the note it belongs to, the order line it
 * ships, a decimal quantity and a note text. Each accessor uses the slot at its Columns index, and
 * RegisterColumns names the database column for each index.
 */
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TLieferscheinPos : WawiTable
	{
		public enum Columns
		{
			ID,
			Lieferschein,
			BestellPos,
			Anzahl,
			Hinweis
		}

		public TLieferscheinPos() : base(typeof(Columns)) { }

		public override string TableName => "tLieferscheinPos";

		public int Lieferschein
		{
			get { return GetInt32((int)Columns.Lieferschein); }
			set { this[(int)Columns.Lieferschein] = value; }
		}

		public int BestellPos
		{
			get { return GetInt32((int)Columns.BestellPos); }
			set { this[(int)Columns.BestellPos] = value; }
		}

		/// <summary>
		/// Quantity is a decimal read through GetDecimal from fAnzahl, so fractional amounts are
		/// kept.
		/// </summary>
		public decimal Anzahl
		{
			get { return GetDecimal((int)Columns.Anzahl); }
			set { this[(int)Columns.Anzahl] = value; }
		}

		public string Hinweis
		{
			get { return (string)this[(int)Columns.Hinweis]; }
			set { this[(int)Columns.Hinweis] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.ID,           "kLieferscheinPos");
			RegisterColumn((int)Columns.Lieferschein, "kLieferschein");
			RegisterColumn((int)Columns.BestellPos,   "kBestellPos");
			RegisterColumn((int)Columns.Anzahl,       "fAnzahl");
			RegisterColumn((int)Columns.Hinweis,      "cHinweis");
		}
	}
}
