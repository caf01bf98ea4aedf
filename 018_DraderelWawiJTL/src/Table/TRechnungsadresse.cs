/*
 * Maps rows of the trechnungsadresse table to typed properties and turns the billing address of an
 * order into a shared Kunde object. GetKunde first loads the order from TBestellung by its WawiId,
 * then loads the address row that the order's RechnungsAdresse column points to, and passes the
 * result through Convert. The Columns enum fixes each column's index, RegisterColumns binds those
 * indexes to database column names, and each property reads and writes the row through the same
 * index.
 */
using Draderel.Common.Database;
using Draderel.Common.Exchange;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TRechnungsadresse : WawiTable, ITransformable<Draderel.Common.Interface.Kunde>
	{
		/// <summary>
		/// ID has no typed property here; it is bound to kRechnungsAdresse and is the key GetKunde
		/// filters on.
		/// </summary>
		public enum Columns : int
		{
			ID, Kunde, Firma, Anrede, Titel, Vorname, Name, Strasse, PLZ, Ort, Land, Tel, Zusatz, AdressZusatz, PostID,
			Mobil, Mail, Fax, Bundesland, ISO, KundenNr, ZHaenden
		}

		public TRechnungsadresse() : base(typeof(Columns)) {}

		public override string TableName => "trechnungsadresse";

		/// <summary>
		/// Kunde is read as a 64-bit value, while every other column with a property here is a
		/// string.
		/// </summary>
		public long Kunde {
			get => GetInt64((int) Columns.Kunde);
			set => this[(int) Columns.Kunde] = value;
		}
		public string Firma {
			get => (string) this[(int) Columns.Firma];
			set => this[(int) Columns.Firma] = value;
		}
		public string Anrede {
			get => (string) this[(int) Columns.Anrede];
			set => this[(int) Columns.Anrede] = value;
		}
		public string Titel {
			get => (string) this[(int) Columns.Titel];
			set => this[(int) Columns.Titel] = value;
		}
		public string Vorname {
			get => (string) this[(int) Columns.Vorname];
			set => this[(int) Columns.Vorname] = value;
		}
		public string Name {
			get => (string) this[(int) Columns.Name];
			set => this[(int) Columns.Name] = value;
		}
		public string Strasse {
			get => (string) this[(int) Columns.Strasse];
			set => this[(int) Columns.Strasse] = value;
		}
		public string PLZ {
			get => (string) this[(int) Columns.PLZ];
			set => this[(int) Columns.PLZ] = value;
		}
		public string Ort {
			get => (string) this[(int) Columns.Ort];
			set => this[(int) Columns.Ort] = value;
		}
		public string Land {
			get => (string) this[(int) Columns.Land];
			set => this[(int) Columns.Land] = value;
		}
		public string Tel {
			get => (string) this[(int) Columns.Tel];
			set => this[(int) Columns.Tel] = value;
		}
		public string Zusatz {
			get => (string) this[(int) Columns.Zusatz];
			set => this[(int) Columns.Zusatz] = value;
		}
		public string AdressZusatz {
			get => (string) this[(int) Columns.AdressZusatz];
			set => this[(int) Columns.AdressZusatz] = value;
		}
		public string PostID {
			get => (string) this[(int) Columns.PostID];
			set => this[(int) Columns.PostID] = value;
		}
		public string Mobil {
			get => (string) this[(int) Columns.Mobil];
			set => this[(int) Columns.Mobil] = value;
		}
		public string Mail {
			get => (string) this[(int) Columns.Mail];
			set => this[(int) Columns.Mail] = value;
		}
		public string Fax {
			get => (string) this[(int) Columns.Fax];
			set => this[(int) Columns.Fax] = value;
		}
		public string Bundesland {
			get => (string) this[(int) Columns.Bundesland];
			set => this[(int) Columns.Bundesland] = value;
		}
		public string ISO {
			get => (string) this[(int) Columns.ISO];
			set => this[(int) Columns.ISO] = value;
		}
		public string KundenNr {
			get => (string) this[(int) Columns.KundenNr];
			set => this[(int) Columns.KundenNr] = value;
		}
		public string ZHaenden {
			get => (string) this[(int) Columns.ZHaenden];
			set => this[(int) Columns.ZHaenden] = value;
		}

		/// <summary>
		/// All 22 Columns members are bound here, each to the database name of the column its
		/// property reads; the blank lines only group them.
		/// </summary>
		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kRechnungsAdresse");
			RegisterColumn((int) Columns.Kunde, "kKunde");
			RegisterColumn((int) Columns.Firma, "cFirma");
			RegisterColumn((int) Columns.Anrede, "cAnrede");
			RegisterColumn((int) Columns.Titel, "cTitel");

			RegisterColumn((int) Columns.Vorname, "cVorname");
			RegisterColumn((int) Columns.Name, "cName");
			RegisterColumn((int) Columns.Strasse, "cStrasse");
			RegisterColumn((int) Columns.PLZ, "cPLZ");
			RegisterColumn((int) Columns.Ort, "cOrt");
			RegisterColumn((int) Columns.Land, "cLand");

			RegisterColumn((int) Columns.Tel, "cTel");
			RegisterColumn((int) Columns.Zusatz, "cZusatz");
			RegisterColumn((int) Columns.AdressZusatz, "cAdressZusatz");
			RegisterColumn((int) Columns.PostID, "cPostID");
			RegisterColumn((int) Columns.Mobil, "cMobil");
			RegisterColumn((int) Columns.Mail, "cMail");
			RegisterColumn((int) Columns.Fax, "cFax");
			RegisterColumn((int) Columns.Bundesland, "cBundesland");
			RegisterColumn((int) Columns.ISO, "cISO");
			RegisterColumn((int) Columns.KundenNr, "cKundenNr");
			RegisterColumn((int) Columns.ZHaenden, "cZHaenden");
		}

		/// <summary>
		/// Looks up the address whose ID is the kRechnungsAdresse of the order with the WawiId. If
		/// no row matches, an empty address is converted, so the result is never null but may have
		/// every field null.
		/// </summary>
		public static Draderel.Common.Interface.Kunde GetKunde(DatabaseConnector wawi, Draderel.Common.Interface.Bestellung bestellung)
		{
			// When the order does not exist, tBestellung is null, so the address query is skipped
			// and an empty row is converted instead.
			var tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellung.WawiId).ExecuteFirst();
			return ((tBestellung == null ? null : wawi.Select<TRechnungsadresse>()
						.Where(Columns.ID, tBestellung.RechnungsAdresse)
						.ExecuteFirst()) ?? new TRechnungsadresse()
				).Convert();
		}

		/// <summary>
		/// Copies only part of the row: Kunde, Titel, Zusatz, PostID, Fax, ISO and ZHaenden are not
		/// carried over. Name becomes Nachname, Tel becomes Telefon, Mail becomes Email and
		/// AdressZusatz becomes the address's Anmerkung. The Land text is resolved through
		/// Land.GetLand, so the Kunde holds whatever that lookup returns for it.
		/// </summary>
		public Draderel.Common.Interface.Kunde Convert()
		{
			return new Draderel.Common.Interface.Kunde
			{
				Firma = Firma,
				Anrede = Anrede,
				Vorname = Vorname,
				Nachname = Name,
				Telefon = Tel,
				Email = Mail,
				Kundennummer = KundenNr,
				Mobil = Mobil,
				Adresse = new Draderel.Common.Interface.Adresse
				{
					Anmerkung = AdressZusatz,
					Straße = Strasse,
					Ort = Ort,
					PLZ = PLZ,
					Bundesland = Bundesland,
					Land = Draderel.Common.Interface.Land.GetLand(Land)
				}
			};
		}
	}
}
