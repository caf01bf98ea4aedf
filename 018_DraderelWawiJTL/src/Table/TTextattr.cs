/*
 * Maps rows of the ttextattr table, a kTextAttr key and a cValue text, to typed properties; Id and
 * KTextattr are both aliases for ID at index 0.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TTextattr : WawiTable
	{
		public enum Columns
		{
			ID, Value,
			Id = ID, KTextattr = ID
		}

		public TTextattr() : base(typeof(Columns)) {}

		public override string TableName => "ttextattr";

		public string Value {
			get => (string) this[(int) Columns.Value];
			set => this[(int) Columns.Value] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kTextAttr");
			RegisterColumn((int) Columns.Value, "cValue");
		}
	}
}
