using System;
using System.Globalization;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tLaufendeNummern
    /// </summary>
    public sealed class TLaufendeNummern : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TLaufendeNummern() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tLaufendeNummern";
        /// <summary>
        /// Gibt die Tabelle zurück, in welcher der Eintrag verwendet wird.
        /// </summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }
        /// <summary>
        /// Gibt die Nummer zurück.
        /// </summary>
        public int Nummer
        {
            get => GetInt32((int)Columns.Nummer);
            set => this[(int)Columns.Nummer] = value;
        }
        /// <summary>
        /// Gibt den Prefix zurück.
        /// </summary>
        public string Prefix
        {
            // Returns the prefix with its date placeholders already resolved, and an empty string
            // when the column is empty. Writing the read value back stores the resolved text, not
            // the placeholders.
            get => FillVariables((string)this[(int)Columns.Prefix]);
            set => this[(int)Columns.Prefix] = value;
        }
        /// <summary>
        /// Gibt den Suffix zurück.
        /// </summary>
        public string Suffix
        {
            // Same resolution as for the prefix: placeholders are replaced at read time with the
            // current date.
            get => FillVariables((string)this[(int)Columns.Suffix]);
            set => this[(int)Columns.Suffix] = value;
        }
        /// <summary>
        /// Gibt die Firma zurück.
        /// </summary>
        public int Firma
        {
            get => GetInt32((int)Columns.Firma);
            set => this[(int)Columns.Firma] = value;
        }
        /// <summary>
        /// Gibt den Tabellennamen zurück.
        /// </summary>
        public string Table
        {
            get => (string)this[(int)Columns.Table];
            set => this[(int)Columns.Table] = value;
        }
        /// <summary>
        /// Gibt den Tabellenspaltennamen zurück.
        /// </summary>
        public string Column
        {
            get => (string)this[(int)Columns.Column];
            set => this[(int)Columns.Column] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kLaufendeNummer");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Nummer, "nNummer");
            RegisterColumn((int)Columns.Prefix, "cPrefix");
            RegisterColumn((int)Columns.Suffix, "cSuffix");
            RegisterColumn((int)Columns.Firma, "kFirma");
            RegisterColumn((int)Columns.Table, "cTable");
            RegisterColumn((int)Columns.Column, "cColumn");
        }

        /// <summary>
        /// Replaces some Placeholder.
        /// &lt;J&gt; Jahr
        /// &lt;M&gt; Monat
        /// &lt;T&gt; Tag
        /// &lt;K&gt; Kalenderwoche
        /// </summary>
        /// <param name="input">The string to replace the placeholder.</param>
        /// <returns>The replaced string.</returns>
        public static string FillVariables(string input)
        {
            // Null and empty input both give an empty string, so callers can concatenate without
            // null checks.
            if (String.IsNullOrEmpty(input))
            {
                return String.Empty;
            }

            // The current time is read once, so all placeholders in one string refer to the same
            // moment.
            DateTime now = DateTime.Now;
            // Only the exact uppercase or lowercase forms are replaced. For example, "RE<J>-"
            // becomes "RE" followed by the four-digit year and "-".
            if (input.Contains("<J>") || input.Contains("<j>"))
            {
                input = input.Replace("<J>", now.ToString("yyyy"));
                input = input.Replace("<j>", now.ToString("yyyy"));
            }

            if (input.Contains("<M>") || input.Contains("<m>"))
            {
                // The month is always two digits, so month 3 becomes "03".
                input = input.Replace("<M>", now.ToString("MM"));
                input = input.Replace("<m>", now.ToString("MM"));
            }

            if (input.Contains("<T>") || input.Contains("<t>"))
            {
                // The day is always two digits, so day 5 becomes "05".
                input = input.Replace("<T>", now.ToString("dd"));
                input = input.Replace("<t>", now.ToString("dd"));
            }

            if (input.Contains("<K>") || input.Contains("<k>"))
            {
                // Kalenderwoche
                CultureInfo cultureInfo = CultureInfo.CurrentCulture;
                // The week number follows the week rule and first weekday of the current culture,
                // so the same date can give different weeks on machines with different settings.
                int week = cultureInfo.Calendar.GetWeekOfYear(now, cultureInfo.DateTimeFormat.CalendarWeekRule, cultureInfo.DateTimeFormat.FirstDayOfWeek);
                // The week is padded to two digits, so week 7 becomes "07".
                input = input.Replace("<K>", week.ToString("00"));
                input = input.Replace("<k>", week.ToString("00"));
            }
            return input;
        }

        /// <summary>
        /// Columns from TLaufendeNummern
        /// </summary>
        public enum Columns : int
        {
            ID,
            Name,
            Nummer,
            Prefix,
            Suffix,
            Firma,
            Table,
            Column
        }
    }
}
