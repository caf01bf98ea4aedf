/*
 * Maps a row of the tpk table, which has a name, a number and a change column but no ID, so HasId
 * is false.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TPk : WawiTable
	{
		public enum Columns
		{
			Name,
			Nummer,
			Changed,
		}

		public TPk() : base(typeof(Columns)) { }

		public override string TableName => "tpk";
		public override bool HasId => false;

		public string Name
		{
			get { return (string)this[(int)Columns.Name]; }
			set { this[(int)Columns.Name] = value; }
		}

		public int Nummer
		{
			get { return GetInt32((int)Columns.Nummer); }
			set { this[(int)Columns.Nummer] = value; }
		}

		/// <summary>
		/// dChanged is read by a direct string cast, so the slot must hold a string or null.
		/// </summary>
		public string Changed
		{
			get { return (string)this[(int)Columns.Changed]; }
			set { this[(int)Columns.Changed] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.Name,    "cName");
			// This column name is registered as "nummer" without a type prefix.
			RegisterColumn((int)Columns.Nummer,  "nummer");
			RegisterColumn((int)Columns.Changed, "dChanged");
		}
	}
}
