/*
 * Maps rows of the tstring table, a kString key and a cValue text, to typed properties; Id is an
 * alias for ID at index 0.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TString : WawiTable
	{
		public enum Columns
		{
			ID, Value,
			Id = ID
		}

		public TString() : base(typeof(Columns)) {}

		public override string TableName => "tstring";

		public string Value {
			get => (string) this[(int) Columns.Value];
			set => this[(int) Columns.Value] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kString");
			RegisterColumn((int) Columns.Value, "cValue");
		}
	}
}
