/*
 * Maps rows of the tWaehrung table onto typed properties and offers two static lookups on it. Each
 * Columns member is an index: the properties read and write the row at that index through the base
 * indexer or the GetDecimal and GetByte helpers, and RegisterColumns pairs the same index with a
 * database column name. GetDefault fetches the row whose Standard column is 1. GetKurs finds a row
 * by the ISO code in EAMapping and returns its Faktor as a double, or 1 when nothing matches.
 */
using System;
using Draderel.Common.Interface;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TWaehrung : WawiTable
    {
        /// <summary>
        /// Declaration order fixes each member's integer index, from ID at 0 to Aktualisiert at 9.
        /// The properties and RegisterColumns both cast these members to int, and a member is
        /// paired with a column name only through a RegisterColumn call below. ID has no property
        /// in this class.
        /// </summary>
        public enum Columns : int
        {
            ID,
            Name,
            NameHTML,
            Faktor,
            EAMapping,
            Standard,
            VorBetrag,
            TrennzeichenCent,
            TrennzeichenTausend,
            Aktualisiert,
        }

		/// <summary>
		/// Hands the Columns enum type to the base class; no column values are set here.
		/// </summary>
		public TWaehrung() : base(typeof(Columns))
		{
		}

        public override string TableName
        {
            get { return "tWaehrung"; }
        }

        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public string NameHTML
        {
            get { return (string) this[(int) Columns.NameHTML]; }
            set { this[(int) Columns.NameHTML] = value; }
        }

        /// <summary>
        /// Stored as a decimal and read through GetDecimal. GetKurs casts it to double, so long
        /// decimal fractions can lose precision there.
        /// </summary>
        public decimal Faktor
        {
            get { return this.GetDecimal((int) Columns.Faktor); }
            set { this[(int) Columns.Faktor] = value; }
        }

        public string EAMapping
        {
            get { return (string) this[(int) Columns.EAMapping]; }
            set { this[(int) Columns.EAMapping] = value; }
        }

        /// <summary>
        /// GetDefault looks for the value 1 in this column.
        /// </summary>
        public byte Standard
        {
            get { return this.GetByte((int) Columns.Standard); }
            set { this[(int) Columns.Standard] = value; }
        }

        public byte VorBetrag
        {
            get { return this.GetByte((int) Columns.VorBetrag); }
            set { this[(int) Columns.VorBetrag] = value; }
        }

        public string TrennzeichenCent
        {
            get { return (string) this[(int) Columns.TrennzeichenCent]; }
            set { this[(int) Columns.TrennzeichenCent] = value; }
        }

        public string TrennzeichenTausend
        {
            get { return (string) this[(int) Columns.TrennzeichenTausend]; }
            set { this[(int) Columns.TrennzeichenTausend] = value; }
        }

        public DateTime? Aktualisiert
        {
            // This is a direct cast, so a null value in the row reads as a null DateTime?.
            get { return (DateTime?) this[(int) Columns.Aktualisiert]; }
            set { this[(int) Columns.Aktualisiert] = value; }
        }

		/// <summary>
		/// Each call pairs an enum index with its column name. The prefix matches the property
		/// type: c for strings, f for the decimal, n for bytes, d for the date and k for the ID.
		/// </summary>
		protected override void RegisterColumns()
		{
            RegisterColumn((int) Columns.ID, "kWaehrung");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.NameHTML, "cNameHTML");
            RegisterColumn((int) Columns.Faktor, "fFaktor");
            RegisterColumn((int) Columns.EAMapping, "cEAMapping");
            RegisterColumn((int) Columns.Standard, "nStandard");
            RegisterColumn((int) Columns.VorBetrag, "nVorBetrag");
            RegisterColumn((int) Columns.TrennzeichenCent, "cTrennzeichenCent");
            RegisterColumn((int) Columns.TrennzeichenTausend, "cTrennzeichenTausend");
            RegisterColumn((int) Columns.Aktualisiert, "dAktualisiert");
		}

        /// <summary>
        /// Gibt die Standardwährung zurück
        /// </summary>
        /// <param name="wawi">Datenbankschnittstelle</param>
        /// <returns>Standardwährung</returns>
        public static TWaehrung GetDefault(DatabaseConnector wawi)
        {
            // Only the first row the query yields with Standard equal to 1 counts, even if several
            // rows are flagged. If none is flagged, the caller gets whatever ExecuteFirst returns
            // for no match, which GetKurs below treats as null.
            return wawi.Select<TWaehrung>().Where(Columns.Standard, 1).ExecuteFirst();
        }

        public static double GetKurs(DatabaseConnector wawi, Waehrung waehrung)
        {
            // WaehrungsUtil.ToIso turns the enum value into the string that is compared against
            // EAMapping; only the first matching row is used.
            TWaehrung currency = wawi.Select<TWaehrung>().Where(Columns.EAMapping, WaehrungsUtil.ToIso(waehrung)).ExecuteFirst();
            // No matching row gives 1.0, so converting an amount by this rate leaves it unchanged.
            // Otherwise a Faktor of 1.2500 comes back as 1.25.
            return (currency == null ? 1d : (double) currency.Faktor);
        }
	}
}
