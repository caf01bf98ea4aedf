/*
 * Maps one measurement-unit row to typed properties: two code strings, an int key in
 * kBezugsMassEinheit and a decimal factor. Each accessor uses the slot at its Columns index, and
 * RegisterColumns binds the indices to column names.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TMassEinheit : WawiTable
	{
		public enum Columns
		{
			/// <summary>
			/// This table names its key member Id, not ID, so code written against the other tables
			/// must use this spelling.
			/// </summary>
			Id,
			Code,
			DisplayCode,
			BezugsMassEinheit,
			BezugsMassEinheitFaktor
		}

		public TMassEinheit() : base(typeof(Columns)) { }

		public override string TableName => "tMassEinheit";


		public string Code
		{
			get { return (string)this[(int)Columns.Code]; }
			set { this[(int)Columns.Code] = value; }
		}

		public string DisplayCode
		{
			get { return (string)this[(int)Columns.DisplayCode]; }
			set { this[(int)Columns.DisplayCode] = value; }
		}

		public int BezugsMassEinheit
		{
			get { return GetInt32((int)Columns.BezugsMassEinheit); }
			set { this[(int)Columns.BezugsMassEinheit] = value; }
		}

		/// <summary>
		/// The factor is read as a decimal, keeping its fractional digits.
		/// </summary>
		public decimal BezugsMassEinheitFaktor
		{
			get { return GetDecimal((int)Columns.BezugsMassEinheitFaktor); }
			set { this[(int)Columns.BezugsMassEinheitFaktor] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.Id,                      "kMassEinheit");
			RegisterColumn((int)Columns.Code,                    "cCode");
			RegisterColumn((int)Columns.DisplayCode,             "cDisplayCode");
			RegisterColumn((int)Columns.BezugsMassEinheit,       "kBezugsMassEinheit");
			RegisterColumn((int)Columns.BezugsMassEinheitFaktor, "fBezugsMassEinheitFaktor");
		}
	}
}
