/*
 * Maps one language-specific name of a feature, identified by the feature key and the language key
 * together, with no separate ID column.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TMerkmalSprache : WawiTable
	{
		public enum Columns
		{
			Merkmal,
			Sprache,
			Name,
		}

		public TMerkmalSprache() : base(typeof(Columns)) { }

		public override string TableName => "tMerkmalSprache";
		/// <summary>
		/// HasId is false because the row has no own key column; kMerkmal and kSprache together
		/// pick a row.
		/// </summary>
		public override bool HasId => false;

		public int Merkmal
		{
			get { return GetInt32((int)Columns.Merkmal); }
			set { this[(int)Columns.Merkmal] = value; }
		}

		public int Sprache
		{
			get { return GetInt32((int)Columns.Sprache); }
			set { this[(int)Columns.Sprache] = value; }
		}

		public string Name
		{
			get { return (string)this[(int)Columns.Name]; }
			set { this[(int)Columns.Name] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.Merkmal, "kMerkmal");
			RegisterColumn((int)Columns.Sprache, "kSprache");
			RegisterColumn((int)Columns.Name,    "cName");
		}
	}
}
