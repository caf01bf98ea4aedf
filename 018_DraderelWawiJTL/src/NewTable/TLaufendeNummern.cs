/*
 * Maps tLaufendeNummern rows, each holding a name, a current number, a prefix and suffix, a
 * company key and the target table and column names. Reading Prefix or Suffix runs the stored text
 * through FillVariables, which replaces date placeholders with values taken from the clock and the
 * current culture. The database keeps the placeholders, while callers see the expanded text.
 */
using Draderel.Utils;
using System;
using System.Globalization;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TLaufendeNummern : WawiTable
    {
        public TLaufendeNummern() : base(typeof(Columns))
        { }

        public override string TableName
        {
            get { return "tLaufendeNummern"; }
        }

        /// <summary>
        /// Reports the table as AutoIncrement to WawiTable, on top of the ID slot bound to
        /// kLaufendeNummer.
        /// </summary>
        public override bool AutoIncrement
        {
            get { return true; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public int Nummer
        {
            get { return GetInt32((int)Columns.Nummer); }
            set { this[(int)Columns.Nummer] = value; }
        }

        /// <summary>
        /// The getter expands placeholders but the setter stores text as given. Setting
        /// "&lt;J&gt;-" and reading it back therefore returns the year followed by a dash, not
        /// "&lt;J&gt;-". A null column reads as an empty string.
        /// </summary>
        public string Prefix
        {
            get { return FillVariables((string)this[(int)Columns.Prefix]); }
            set { this[(int)Columns.Prefix] = value; }
        }

        public string Suffix
        {
            get { return FillVariables((string)this[(int)Columns.Suffix]); }
            set { this[(int)Columns.Suffix] = value; }
        }

        public int Firma
        {
            get { return GetInt32((int)Columns.Firma); }
            set { this[(int)Columns.Firma] = value; }
        }

        public string Table
        {
            get { return (string)this[(int)Columns.Table]; }
            set { this[(int)Columns.Table] = value; }
        }

        public string Column
        {
            get { return (string)this[(int)Columns.Column]; }
            set { this[(int)Columns.Column] = value; }
        }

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
        /// Replaces upper- or lower-case tags: &lt;J&gt; becomes the four-digit year, &lt;M&gt; the
        /// two-digit month, &lt;T&gt; the two-digit day, and &lt;K&gt; the two-digit calendar week.
        /// On the third day of month 7, for example, "&lt;T&gt;.&lt;M&gt;" becomes "03.07". Null or
        /// empty input yields an empty string, never null.
        /// </summary>
        public static string FillVariables(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            // The Contains checks only skip the Replace work; text without any tag is returned
            // unchanged.
            if (input.Contains("<J>") || input.Contains("<j>"))
            {
                input = input.Replace("<J>", DateTime.Now.ToString("yyyy"));
                input = input.Replace("<j>", DateTime.Now.ToString("yyyy"));
            }
            if (input.Contains("<M>") || input.Contains("<m>"))
            {
                input = input.Replace("<M>", DateTime.Now.ToString("MM"));
                input = input.Replace("<m>", DateTime.Now.ToString("MM"));
            }
            if (input.Contains("<T>") || input.Contains("<t>"))
            {
                input = input.Replace("<T>", DateTime.Now.ToString("dd"));
                input = input.Replace("<t>", DateTime.Now.ToString("dd"));
            }
            // The week number follows the current culture's CalendarWeekRule and FirstDayOfWeek,
            // so the same day can give different numbers on machines with different cultures. A
            // week below 10 is zero-padded by the "00" format, for example 7 becomes "07".
            if (input.Contains("<K>") || input.Contains("<k>"))
            {
                CultureInfo cultureInfo = CultureInfo.CurrentCulture;
                int calenderWeek = cultureInfo.Calendar.GetWeekOfYear(DateTime.Now, cultureInfo.DateTimeFormat.CalendarWeekRule, cultureInfo.DateTimeFormat.FirstDayOfWeek);
                input = input.Replace("<K>", calenderWeek.ToString("00"));
                input = input.Replace("<k>", calenderWeek.ToString("00"));
            }
            return input;
        }

        public enum Columns
        {
            ID = 0,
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
