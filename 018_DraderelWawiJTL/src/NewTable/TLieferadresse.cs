/*
 * Wraps one row of the delivery-address table as typed properties, each reading and writing a slot
 * in the base row by its Columns index. RegisterColumns pairs every index with its database column
 * name. GetAnschrift finds an order by its WawiId, follows that order's LieferAdresse key to this
 * table and passes the row, or an empty one, to Convert. Convert copies only the name, company,
 * street, place, phone and mail fields into an Anschrift; the other columns stay unused.
 */
using System;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TLieferadresse : WawiTable, ITransformable<Anschrift>
	{
		/// <summary>
		/// Member positions are the column indices used by every accessor and by RegisterColumns,
		/// so inserting a member shifts all later indices.
		/// </summary>
		public enum Columns
		{
			ID,
			Kunde,
			Firma,
			Anrede,
			Titel,
			Vorname,
			Name,
			Strasse,
			PLZ,
			Ort,
			Land,
			Tel,
			Zusatz,
			AdressZusatz,
			PostID,
			Mobil,
			Mail,
			Fax,
			Bundesland,
			ISO,
			/// <summary>
			/// Alias of ID; it shares index 0 and adds no column.
			/// </summary>
			kLieferadresse = ID
		}

		public TLieferadresse() : base(typeof(Columns)) { }

		public override string TableName => "tlieferadresse";

		public int Kunde
		{
			get { return GetInt32((int)Columns.Kunde); }
			set { this[(int)Columns.Kunde] = value; }
		}

		public string Firma
		{
			// A direct string cast returns null for a null slot but throws InvalidCastException if
			// the slot holds a non-string value.
			get { return (string)this[(int)Columns.Firma]; }
			set { this[(int)Columns.Firma] = value; }
		}

		public string Anrede
		{
			get { return (string)this[(int)Columns.Anrede]; }
			set { this[(int)Columns.Anrede] = value; }
		}

		public string Titel
		{
			get { return (string)this[(int)Columns.Titel]; }
			set { this[(int)Columns.Titel] = value; }
		}

		public string Vorname
		{
			get { return (string)this[(int)Columns.Vorname]; }
			set { this[(int)Columns.Vorname] = value; }
		}

		public string Name
		{
			get { return (string)this[(int)Columns.Name]; }
			set { this[(int)Columns.Name] = value; }
		}

		public string Strasse
		{
			get { return (string)this[(int)Columns.Strasse]; }
			set { this[(int)Columns.Strasse] = value; }
		}

		public string PLZ
		{
			get { return (string)this[(int)Columns.PLZ]; }
			set { this[(int)Columns.PLZ] = value; }
		}

		public string Ort
		{
			get { return (string)this[(int)Columns.Ort]; }
			set { this[(int)Columns.Ort] = value; }
		}

		public string Land
		{
			get { return (string)this[(int)Columns.Land]; }
			set { this[(int)Columns.Land] = value; }
		}

		public string Tel
		{
			get { return (string)this[(int)Columns.Tel]; }
			set { this[(int)Columns.Tel] = value; }
		}

		public string Zusatz
		{
			get { return (string)this[(int)Columns.Zusatz]; }
			set { this[(int)Columns.Zusatz] = value; }
		}

		public string AdressZusatz
		{
			get { return (string)this[(int)Columns.AdressZusatz]; }
			set { this[(int)Columns.AdressZusatz] = value; }
		}

		public string PostID
		{
			get { return (string)this[(int)Columns.PostID]; }
			set { this[(int)Columns.PostID] = value; }
		}

		public string Mobil
		{
			get { return (string)this[(int)Columns.Mobil]; }
			set { this[(int)Columns.Mobil] = value; }
		}

		public string Mail
		{
			get { return (string)this[(int)Columns.Mail]; }
			set { this[(int)Columns.Mail] = value; }
		}

		public string Fax
		{
			get { return (string)this[(int)Columns.Fax]; }
			set { this[(int)Columns.Fax] = value; }
		}

		public string Bundesland
		{
			get { return (string)this[(int)Columns.Bundesland]; }
			set { this[(int)Columns.Bundesland] = value; }
		}

		public string ISO
		{
			get { return (string)this[(int)Columns.ISO]; }
			set { this[(int)Columns.ISO] = value; }
		}
		
		/// <summary>
		/// Each call binds one enum index to its column name; an index left unregistered has no
		/// database column behind it.
		/// </summary>
		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.ID,           "kLieferAdresse");
			RegisterColumn((int)Columns.Kunde,        "kKunde");
			RegisterColumn((int)Columns.Firma,        "cFirma");
			RegisterColumn((int)Columns.Anrede,       "cAnrede");
			RegisterColumn((int)Columns.Titel,        "cTitel");
			RegisterColumn((int)Columns.Vorname,      "cVorname");
			RegisterColumn((int)Columns.Name,         "cName");
			RegisterColumn((int)Columns.Strasse,      "cStrasse");
			RegisterColumn((int)Columns.PLZ,          "cPLZ");
			RegisterColumn((int)Columns.Ort,          "cOrt");
			RegisterColumn((int)Columns.Land,         "cLand");
			RegisterColumn((int)Columns.Tel,          "cTel");
			RegisterColumn((int)Columns.Zusatz,       "cZusatz");
			RegisterColumn((int)Columns.AdressZusatz, "cAdressZusatz");
			RegisterColumn((int)Columns.PostID,       "cPostID");
			RegisterColumn((int)Columns.Mobil,        "cMobil");
			RegisterColumn((int)Columns.Mail,         "cMail");
			RegisterColumn((int)Columns.Fax,          "cFax");
			RegisterColumn((int)Columns.Bundesland,   "cBundesland");
			RegisterColumn((int)Columns.ISO,          "cISO");
		}

		#region Methods

		/// <summary>
		/// Looks the address up by the delivery-address key of the order with the WawiId; when no
		/// row matches, an empty row is converted, so the caller gets an Anschrift with empty
		/// fields instead of null.
		/// </summary>
		public static Anschrift GetAnschrift(DatabaseConnector wawi, Bestellung bestellung)
		{
			// ExecuteFirst yields null when no order has this WawiId, which the next statement
			// checks.
			var tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellung.WawiId).ExecuteFirst();
			// The parentheses make ?? cover both a missing order and a missing address row, so
			// lieferadresse is never null.
			var lieferadresse =
				(tBestellung == null ? null : wawi.Select<TLieferadresse>()
				    .Where(Columns.ID, tBestellung.LieferAdresse)
				    .ExecuteFirst()) ?? new TLieferadresse();
			return lieferadresse.Convert();
		}

		/// <summary>
		/// Name becomes Nachname and AdressZusatz becomes Anmerkung; Titel, Zusatz, PostID, Mobil,
		/// Fax, ISO and Kunde are not carried over.
		/// </summary>
		public Anschrift Convert()
		{
			// Land holds the country as stored in cLand and is resolved through Land.GetLand; the
			// fully qualified name is needed because the Land property hides the type.
			return new Anschrift
			{
				Firma   = Firma,
				Anrede  = Anrede,
				Vorname = Vorname,
				Nachname = Name,
				Adresse = new Adresse
				{
					Anmerkung = AdressZusatz,
					Straße    = Strasse,
					Ort       = Ort,
					PLZ       = PLZ,
					Bundesland = Bundesland,
					Land      = Draderel.Common.Interface.Land.GetLand(Land),
				},
				Telefon = Tel,
				Email   = Mail,
			};
		}

		#endregion
	}
}
