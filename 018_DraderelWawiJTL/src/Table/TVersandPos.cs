/*
 * Maps tVersandPos rows, each linking a shipment key to a delivery note position together with a
 * decimal quantity. No ID column is registered. Properties read and write base-indexer slots by
 * Columns ordinal, matching the names bound in RegisterColumns.
 */
#region using

using Draderel.Common.Database;

#endregion

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TVersandPos : WawiTable
	{
		public TVersandPos() : base(typeof (Columns))
		{
		}

		public override string TableName
		{
			get { return "tVersandPos"; }
		}

		public override bool HasId
		{
			get { return false; }
		}

		public int Versand
		{
			get { return GetInt32((int) Columns.Versand); }
			set { this[(int)Columns.Versand] = value; }
		}

		public int LieferscheinPos
		{
			get { return GetInt32((int)Columns.LieferscheinPos); }
			set { this[(int)Columns.LieferscheinPos] = value; }
		}

		public decimal Anzahl
		{
			// The quantity is read as decimal, so fractional amounts from fAnzahl are kept.
			get { return GetDecimal((int) Columns.Anzahl); }
			set { this[(int) Columns.Anzahl] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.Versand, "kVersand");
			RegisterColumn((int) Columns.LieferscheinPos, "kLieferscheinPos");
			RegisterColumn((int) Columns.Anzahl, "fAnzahl");
		}

		public enum Columns
		{
			Versand,
            LieferscheinPos,
			Anzahl,
			/// <summary>
			/// An alias with the same ordinal as Versand (0). Either name addresses the kVersand
			/// column.
			/// </summary>
			VersandInfo_kVersand = Versand
		}
	}
}
