/*
 * Maps tZustandWarengruppe rows, each linking a kZustand key to a kWarengruppe key. The row's own
 * key, kZustandWarengruppe, sits at position 0 and is reached through ID in the Columns enum.
 */
namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TZustandWarengruppe : WawiTable
	{
		public TZustandWarengruppe()
			: base(typeof (Draderel.Wawi.JTL.NewTable.TZustandWarengruppe.Columns))
		{
		}

		public override string TableName
		{
			get
			{
				return "tZustandWarengruppe";
			}
		}

		public int Zustand
		{
			get
			{
				return this.GetInt32(1);
			}
			set
			{
				this[1] = value;
			}
		}

		public int Warengruppe
		{
			get
			{
				return this.GetInt32(2);
			}
			set
			{
				this[2] = value;
			}
		}

		protected override void RegisterColumns()
		{
			this.RegisterColumn(0, "kZustandWarengruppe");
			this.RegisterColumn(1, "kZustand");
			this.RegisterColumn(2, "kWarengruppe");
		}

		public enum Columns
		{
			ID,
			Zustand,
			Warengruppe,
		}
	}
}
