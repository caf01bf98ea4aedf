/*
 * Maps tZustandKategorie rows, each linking a kZustand key to a kKategorie key with an IstMarkiert
 * flag. The flag is kept as an int in nIstMarkiert through DecodeIntBool and EncodeIntBool, while
 * the two keys are read as plain ints.
 */
namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TZustandKategorie : WawiTable
	{
		public TZustandKategorie()
			: base(typeof (Draderel.Wawi.JTL.NewTable.TZustandKategorie.Columns))
		{
		}

		public override string TableName
		{
			get
			{
				return "tZustandKategorie";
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

		public int Kategorie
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

		public bool IstMarkiert
		{
			get
			{
				return this.DecodeIntBool(3);
			}
			set
			{
				this.EncodeIntBool(3, value);
			}
		}

		protected override void RegisterColumns()
		{
			this.RegisterColumn(0, "kZustandKategorie");
			this.RegisterColumn(1, "kZustand");
			this.RegisterColumn(2, "kKategorie");
			this.RegisterColumn(3, "nIstMarkiert");
		}

		public enum Columns
		{
			ID,
			Zustand,
			Kategorie,
			IstMarkiert,
		}
	}
}
