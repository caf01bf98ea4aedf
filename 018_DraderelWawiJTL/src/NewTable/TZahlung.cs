/*
 * Maps rows of the tZahlung table onto typed properties, with no queries or conversions of its
 * own. Each property reads and writes the row at the index of its Columns member. Strings and the
 * date use direct casts, amounts go through GetDecimal, k- and n-prefixed numbers through
 * GetInt32, and flags through GetByte. RegisterColumns pairs each of the 17 indices with a column
 * name.
 */
using System;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TZahlung : WawiTable
	{
		/// <summary>
		/// Declaration order gives ID index 0 through Zuweisungswertung index 16. ID has no
		/// property here.
		/// </summary>
		public enum Columns : int
		{
			ID,
			Name,
			Datum,
			Betrag,
			Bestellung,
			Benutzer,
			Anzahlung,
			Hinweis,
			Zahlungsart,
			KeinExport,
			SKRManuell,
			ExternalTransactionId,
			ZahlungsabgleichUmsatz,
			Zuweisungstyp,
			Zahlungstyp,
			Zuweisungsinfo,
			Zuweisungswertung,
		}

		public TZahlung() : base(typeof(Columns))
		{
		}

		public override string TableName
		{
			get { return "tZahlung"; }
		}

		public string Name
		{
			get { return (string) this[(int) Columns.Name]; }
			set { this[(int) Columns.Name] = value; }
		}

		/// <summary>
		/// A null date in the row reads as null through the direct cast.
		/// </summary>
		public DateTime? Datum
		{
			get { return (DateTime?) this[(int) Columns.Datum]; }
			set { this[(int) Columns.Datum] = value; }
		}

		/// <summary>
		/// Betrag comes from fBetrag as a decimal, so amounts keep their decimal digits without
		/// binary rounding.
		/// </summary>
		public decimal Betrag
		{
			get { return this.GetDecimal((int) Columns.Betrag); }
			set { this[(int) Columns.Betrag] = value; }
		}

		/// <summary>
		/// Bestellung, Benutzer and Zahlungsart are ints in k-prefixed columns. kZahlungsart is the
		/// name TZahlungsart registers for its ID, so the Zahlungsart value here fits
		/// TZahlungsart.GetZahlungsart.
		/// </summary>
		public int Bestellung
		{
			get { return this.GetInt32((int) Columns.Bestellung); }
			set { this[(int) Columns.Bestellung] = value; }
		}

		public int Benutzer
		{
			get { return this.GetInt32((int) Columns.Benutzer); }
			set { this[(int) Columns.Benutzer] = value; }
		}

		/// <summary>
		/// Anzahlung and KeinExport are bytes; the class sets no range for them beyond 0 to 255.
		/// </summary>
		public byte Anzahlung
		{
			get { return this.GetByte((int) Columns.Anzahlung); }
			set { this[(int) Columns.Anzahlung] = value; }
		}

		public string Hinweis
		{
			get { return (string) this[(int) Columns.Hinweis]; }
			set { this[(int) Columns.Hinweis] = value; }
		}

		public int Zahlungsart
		{
			get { return this.GetInt32((int) Columns.Zahlungsart); }
			set { this[(int) Columns.Zahlungsart] = value; }
		}

		public byte KeinExport
		{
			get { return this.GetByte((int) Columns.KeinExport); }
			set { this[(int) Columns.KeinExport] = value; }
		}

		public string SKRManuell
		{
			get { return (string) this[(int) Columns.SKRManuell]; }
			set { this[(int) Columns.SKRManuell] = value; }
		}

		/// <summary>
		/// ExternalTransactionId is a plain string from cExternalTransactionId, read with a direct
		/// cast like the other c-prefixed columns.
		/// </summary>
		public string ExternalTransactionId
		{
			get { return (string) this[(int) Columns.ExternalTransactionId]; }
			set { this[(int) Columns.ExternalTransactionId] = value; }
		}

		public int ZahlungsabgleichUmsatz
		{
			get { return this.GetInt32((int) Columns.ZahlungsabgleichUmsatz); }
			set { this[(int) Columns.ZahlungsabgleichUmsatz] = value; }
		}

		/// <summary>
		/// Zuweisungstyp, Zahlungstyp and Zuweisungswertung are ints from n-prefixed columns, while
		/// Zuweisungsinfo between them is a string.
		/// </summary>
		public int Zuweisungstyp
		{
			get { return this.GetInt32((int) Columns.Zuweisungstyp); }
			set { this[(int) Columns.Zuweisungstyp] = value; }
		}

		public int Zahlungstyp
		{
			get { return this.GetInt32((int) Columns.Zahlungstyp); }
			set { this[(int) Columns.Zahlungstyp] = value; }
		}

		public string Zuweisungsinfo
		{
			get { return (string) this[(int) Columns.Zuweisungsinfo]; }
			set { this[(int) Columns.Zuweisungsinfo] = value; }
		}

		public int Zuweisungswertung
		{
			get { return this.GetInt32((int) Columns.Zuweisungswertung); }
			set { this[(int) Columns.Zuweisungswertung] = value; }
		}

		/// <summary>
		/// There is one call per enum member, in the same order as the enum.
		/// </summary>
		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kZahlung");
			RegisterColumn((int) Columns.Name, "cName");
			RegisterColumn((int) Columns.Datum, "dDatum");
			RegisterColumn((int) Columns.Betrag, "fBetrag");
			RegisterColumn((int) Columns.Bestellung, "kBestellung");
			RegisterColumn((int) Columns.Benutzer, "kBenutzer");
			RegisterColumn((int) Columns.Anzahlung, "nAnzahlung");
			RegisterColumn((int) Columns.Hinweis, "cHinweis");
			RegisterColumn((int) Columns.Zahlungsart, "kZahlungsart");
			RegisterColumn((int) Columns.KeinExport, "nKeinExport");
			RegisterColumn((int) Columns.SKRManuell, "cSKRManuell");
			RegisterColumn((int) Columns.ExternalTransactionId, "cExternalTransactionId");
			RegisterColumn((int) Columns.ZahlungsabgleichUmsatz, "kZahlungsabgleichUmsatz");
			RegisterColumn((int) Columns.Zuweisungstyp, "nZuweisungstyp");
			RegisterColumn((int) Columns.Zahlungstyp, "nZahlungstyp");
			RegisterColumn((int) Columns.Zuweisungsinfo, "cZuweisungsinfo");
			RegisterColumn((int) Columns.Zuweisungswertung, "nZuweisungswertung");
		}
	}
}
