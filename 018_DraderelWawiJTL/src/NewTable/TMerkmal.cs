/*
 * Maps one feature row to typed properties: a sort order, a type string and three byte-valued
 * settings. Accessors read and write the base row slot at each Columns index, and RegisterColumns
 * binds the indices to the database column names.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TMerkmal : WawiTable
	{
		public enum Columns
		{
			ID,
			Sort,
			Global,
			Typ,
			Verwendungszweck,
			Mehrfachauswahl,
		}

		public TMerkmal() : base(typeof(Columns)) { }

		public override string TableName => "tMerkmal";

		public int Sort
		{
			get { return GetInt32((int)Columns.Sort); }
			set { this[(int)Columns.Sort] = value; }
		}

		/// <summary>
		/// nGlobal, nVerwendungszweck and nMehrfachauswahl are all exposed as raw bytes, not bools
		/// or enums.
		/// </summary>
		public byte Global
		{
			get { return GetByte((int)Columns.Global); }
			set { this[(int)Columns.Global] = value; }
		}

		public string Typ
		{
			get { return (string)this[(int)Columns.Typ]; }
			set { this[(int)Columns.Typ] = value; }
		}

		public byte Verwendungszweck
		{
			get { return GetByte((int)Columns.Verwendungszweck); }
			set { this[(int)Columns.Verwendungszweck] = value; }
		}

		public byte Mehrfachauswahl
		{
			get { return GetByte((int)Columns.Mehrfachauswahl); }
			set { this[(int)Columns.Mehrfachauswahl] = value; }
		}

		/// <summary>
		/// The trailing comma in Columns adds no member, so six columns are registered here.
		/// </summary>
		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.ID,               "kMerkmal");
			RegisterColumn((int)Columns.Sort,             "nSort");
			RegisterColumn((int)Columns.Global,           "nGlobal");
			RegisterColumn((int)Columns.Typ,              "cTyp");
			RegisterColumn((int)Columns.Verwendungszweck, "nVerwendungszweck");
			RegisterColumn((int)Columns.Mehrfachauswahl,  "nMehrfachauswahl");
		}
	}
}
