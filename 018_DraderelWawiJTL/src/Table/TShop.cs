/*
 * Maps rows of the tShop table to typed properties, converts a row to a WawiShop that holds only
 * its ID and name, and finds a default shop ID by probing IDs in order. Columns fixes each
 * column's index, RegisterColumns binds those indexes to database names, and the properties read
 * and write through them.
 */
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TShop : WawiTable, ITransformable<WawiShop>
	{
		/// <summary>
		/// kShop is an alias with the same value as ID, so both refer to index 0 and the kShop
		/// column.
		/// </summary>
		public enum Columns
		{
			ID, APIKey, Name, ServerWeb, BenutzerWeb, PasswortWeb, HttpPut, ShopAuftragsNr, Gesperrt, Firma, Angebot, Kategorie,
			kShop = ID
		}

		public TShop() : base(typeof(Columns)) {}

		public override string TableName => "tShop";

		public string APIKey {
			get => (string) this[(int) Columns.APIKey];
			set => this[(int) Columns.APIKey] = value;
		}
		public string Name {
			get => (string) this[(int) Columns.Name];
			set => this[(int) Columns.Name] = value;
		}
		public string ServerWeb {
			get => (string) this[(int) Columns.ServerWeb];
			set => this[(int) Columns.ServerWeb] = value;
		}
		public string BenutzerWeb {
			get => (string) this[(int) Columns.BenutzerWeb];
			set => this[(int) Columns.BenutzerWeb] = value;
		}
		public string PasswortWeb {
			get => (string) this[(int) Columns.PasswortWeb];
			set => this[(int) Columns.PasswortWeb] = value;
		}
		/// <summary>
		/// HttpPut, ShopAuftragsNr, Gesperrt and Angebot are read as bytes rather than as bool.
		/// </summary>
		public byte HttpPut {
			get => GetByte((int) Columns.HttpPut);
			set => this[(int) Columns.HttpPut] = value;
		}
		public byte ShopAuftragsNr {
			get => GetByte((int) Columns.ShopAuftragsNr);
			set => this[(int) Columns.ShopAuftragsNr] = value;
		}
		public byte Gesperrt {
			get => GetByte((int) Columns.Gesperrt);
			set => this[(int) Columns.Gesperrt] = value;
		}
		public int Firma {
			get => GetInt32((int) Columns.Firma);
			set => this[(int) Columns.Firma] = value;
		}
		public byte Angebot {
			get => GetByte((int) Columns.Angebot);
			set => this[(int) Columns.Angebot] = value;
		}
		public int Kategorie {
			get => GetInt32((int) Columns.Kategorie);
			set => this[(int) Columns.Kategorie] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kShop");
			RegisterColumn((int) Columns.APIKey, "cAPIKey");
			RegisterColumn((int) Columns.Name, "cName");
			RegisterColumn((int) Columns.ServerWeb, "cServerWeb");
			RegisterColumn((int) Columns.BenutzerWeb, "cBenutzerWeb");
			RegisterColumn((int) Columns.PasswortWeb, "cPasswortWeb");
			RegisterColumn((int) Columns.HttpPut, "nHttpPut");
			RegisterColumn((int) Columns.ShopAuftragsNr, "nShopAuftragsNr");
			RegisterColumn((int) Columns.Gesperrt, "nGesperrt");
			RegisterColumn((int) Columns.Firma, "kFirma");
			RegisterColumn((int) Columns.Angebot, "nAngebot");
			RegisterColumn((int) Columns.Kategorie, "kKategorie");
		}

		public WawiShop Convert()
		{
			return new WawiShop
			{
				WawiId = Id,
				Name = Name
			};
		}

		/// <summary>
		/// Queries IDs 1 through 199 one at a time and returns the first that exists, or 0 when
		/// none does. Example: with shops 3 and 5 present, IDs 1 and 2 come back empty and 3 is
		/// returned. IDs of 200 and above are never checked.
		/// </summary>
		public static long GetStandard(DatabaseConnector wawi)
		{
			for(var i = 1; i < 200; i++)
			{
				var tShop = wawi.Select<TShop>()
					.Where(Columns.ID, i)
					.ExecuteFirst();

				if(tShop != null) return tShop.Id;
			}

			return 0;
		}
	}
}
