/*
 * Maps a platform row to typed properties; its key is the nPlattform column rather than a
 * k-prefixed one, and it holds a string id, a name, an int flag and a currency code.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TPlattform : WawiTable
	{
		public enum Columns
		{
			Id,
			CID,
			Name,
			Inet,
			Waehrung,
		}

		public TPlattform() : base(typeof(Columns)) { }

		public override string TableName => "tPlattform";
		
		public string CID
		{
			get { return (string)this[(int)Columns.CID]; }
			set { this[(int)Columns.CID] = value; }
		}

		public string Name
		{
			get { return (string)this[(int)Columns.Name]; }
			set { this[(int)Columns.Name] = value; }
		}

		public int Inet
		{
			get { return GetInt32((int)Columns.Inet); }
			set { this[(int)Columns.Inet] = value; }
		}

		public string Waehrung
		{
			get { return (string)this[(int)Columns.Waehrung]; }
			set { this[(int)Columns.Waehrung] = value; }
		}

		protected override void RegisterColumns()
		{
			// The Id index is bound to nPlattform, so this table's key lives in an n-prefixed
			// column.
			RegisterColumn((int)Columns.Id,       "nPlattform");
			RegisterColumn((int)Columns.CID,      "cID");
			RegisterColumn((int)Columns.Name,     "cName");
			RegisterColumn((int)Columns.Inet,     "nInet");
			RegisterColumn((int)Columns.Waehrung, "cWaehrung");
		}

	}
}
