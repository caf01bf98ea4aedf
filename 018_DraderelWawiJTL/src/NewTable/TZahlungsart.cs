/*
 * Maps rows of the tZahlungsart table onto typed properties and resolves a row to a Zahlungsart
 * enum value. Properties read and write the row at their Columns index, and RegisterColumns names
 * each index. GetZahlungsart selects the row by ID, then parses its Name into Zahlungsart without
 * regard to case. A failing query, a missing row or an unparsable name all give
 * default(Zahlungsart), and exceptions are logged as warnings rather than thrown.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TZahlungsart : WawiTable
	{
		/// <summary>
		/// ID through SkontoZeitraum take indices 0 to 11. kZahlungsart is an alias with the value
		/// of ID, so it names index 0 as well and adds no column.
		/// </summary>
		public enum Columns : int
		{
			ID,
			Name,
			PrtString,
			Lastschrift,
			PrtStringVor,
			PaymentOption,
			Konto,
			AusliefernVorZahlung,
			Prioritaet,
			MahnwesenAktiv,
			SkontoWert,
			SkontoZeitraum,
			kZahlungsart = ID
		}

		public TZahlungsart() : base(typeof(Columns))
		{
		}

		public override string TableName
		{
			get { return "tZahlungsart"; }
		}

		public string Name
		{
			get { return (string) this[(int) Columns.Name]; }
			set { this[(int) Columns.Name] = value; }
		}

		public string PrtString
		{
			get { return (string) this[(int) Columns.PrtString]; }
			set { this[(int) Columns.PrtString] = value; }
		}

		public byte Lastschrift
		{
			get { return this.GetByte((int) Columns.Lastschrift); }
			set { this[(int) Columns.Lastschrift] = value; }
		}

		public string PrtStringVor
		{
			get { return (string) this[(int) Columns.PrtStringVor]; }
			set { this[(int) Columns.PrtStringVor] = value; }
		}

		public string PaymentOption
		{
			get { return (string) this[(int) Columns.PaymentOption]; }
			set { this[(int) Columns.PaymentOption] = value; }
		}

		public string Konto
		{
			get { return (string) this[(int) Columns.Konto]; }
			set { this[(int) Columns.Konto] = value; }
		}

		public byte AusliefernVorZahlung
		{
			get { return this.GetByte((int) Columns.AusliefernVorZahlung); }
			set { this[(int) Columns.AusliefernVorZahlung] = value; }
		}

		public byte Prioritaet
		{
			get { return this.GetByte((int) Columns.Prioritaet); }
			set { this[(int) Columns.Prioritaet] = value; }
		}

		public byte MahnwesenAktiv
		{
			get { return this.GetByte((int) Columns.MahnwesenAktiv); }
			set { this[(int) Columns.MahnwesenAktiv] = value; }
		}

		/// <summary>
		/// SkontoWert is a decimal from fSkontoWert and SkontoZeitraum an int from an n-prefixed
		/// column; no calculation in this class uses them.
		/// </summary>
		public decimal SkontoWert
		{
			get { return this.GetDecimal((int) Columns.SkontoWert); }
			set { this[(int) Columns.SkontoWert] = value; }
		}

		public int SkontoZeitraum
		{
			get { return this.GetInt32((int) Columns.SkontoZeitraum); }
			set { this[(int) Columns.SkontoZeitraum] = value; }
		}

		/// <summary>
		/// Only ID is registered, not the kZahlungsart alias, which shares its index.
		/// </summary>
		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kZahlungsart");
			RegisterColumn((int) Columns.Name, "cName");
			RegisterColumn((int) Columns.PrtString, "cPrtString");
			RegisterColumn((int) Columns.Lastschrift, "nLastschrift");
			RegisterColumn((int) Columns.PrtStringVor, "cPrtStringVor");
			RegisterColumn((int) Columns.PaymentOption, "cPaymentOption");
			RegisterColumn((int) Columns.Konto, "cKonto");
			RegisterColumn((int) Columns.AusliefernVorZahlung, "nAusliefernVorZahlung");
			RegisterColumn((int) Columns.Prioritaet, "nPrioritaet");
			RegisterColumn((int) Columns.MahnwesenAktiv, "nMahnwesenAktiv");
			RegisterColumn((int) Columns.SkontoWert, "fSkontoWert");
			RegisterColumn((int) Columns.SkontoZeitraum, "nSkontoZeitraum");
		}

		/// <summary>
		/// Gibt die Zahlungsart für den Datensatz mit der übergebenen Nummer zurück
		/// </summary>
		/// <param name="wawi">Datenbankschnittstelle</param>
		/// <param name="zahlungsartId">Primärschlüssel der gewünschten Zahlungsart</param>
		/// <returns>Zahlungsart</returns>
		public static Zahlungsart GetZahlungsart(DatabaseConnector wawi, int zahlungsartId)
		{
            // default(Zahlungsart) is the enum's zero value. Callers get it back on every failure
            // path below.
            Zahlungsart result = default(Zahlungsart);
            TZahlungsart t = null;
            try
            {
                // An exception from the query is logged and leaves t null, which the check below
                // turns into the default result.
                t = wawi.Select<TZahlungsart>().Where(Columns.ID, zahlungsartId).ExecuteFirst();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
			// This check covers both a query that found no row and one that threw.
			if (t == null)
			{
				return result;
			}
            try
            {
                // The row's Name must spell a Zahlungsart member; case is ignored, so a name
                // differing only in case still parses. As with any Enum.Parse, a numeric string
                // such as "3" yields that number cast to Zahlungsart.
                result = (Zahlungsart)System.Enum.Parse(typeof(Zahlungsart), t.Name, true);
            }
            catch (Exception ex)
            {
                // A null Name or one matching no member ends up here, and result keeps its default
                // value.
                Log.Warning(ex);
            }
			return result;
		}
	}
}
