/*
 * Maps rows of tAdressExportFelder, the per-field entries of an address export template, onto
 * typed properties. Each property reads or writes one slot of the base indexer, keyed by a Columns
 * ordinal. RegisterColumns binds the same ordinals to database column names. Only the
 * kAdressExportVorlage value ties a field row to its template row.
 */
#region using

using Draderel.Common.Database;

#endregion

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TAdressExportFelder : WawiTable
    {
        #region Properties

        public TAdressExportFelder() : base(typeof(Columns))
		{
		}

        /// <summary>
        /// Returning false means no ID column is registered for this table. A row is identified
        /// only by its values, such as template key plus FeldNr.
        /// </summary>
        public override bool HasId
        {
            get { return false; }
		}

        public override string TableName
		{
            get { return "tAdressExportFelder"; }
		}

        /// <summary>
        /// 'kAdressExportVorlage', N'int', 4
        /// </summary>
        public long AdressExportVorlage
		{
            // The database type is int, but the value is read through GetInt64, so the property is
            // long. Assigning a value outside int range would not fit the column.
            get { return GetInt64((int)Columns.AdressExportVorlage); }
            set { this[(int)Columns.AdressExportVorlage] = value; }
		}

        /// <summary>
        /// nFeldNr', N'int', 4
        /// </summary>
        public long FeldNr
		{
            get { return GetInt64((int)Columns.FeldNr); }
            set { this[(int)Columns.FeldNr] = value; }
		}

        /// <summary>
        /// cPrefix', N'char', 20
        /// </summary>
        public string Prefix
		{
            get { return (string)this[(int)Columns.Prefix]; }
            set { this[(int)Columns.Prefix] = value; }
		}

        /// <summary>
        /// cWert', N'char', 1000
        /// </summary>
        public string Wert
		{
            get { return (string)this[(int)Columns.Wert]; }
            set { this[(int)Columns.Wert] = value; }
		}

        /// <summary>
        /// cSuffix', N'char', 20
        /// </summary>
        public string Suffix
		{
            get { return (string)this[(int)Columns.Suffix]; }
            set { this[(int)Columns.Suffix] = value; }
		}

        /// <summary>
        /// cStandardWert', N'char', 1000
        /// </summary>
        public string StandardWert
		{
            get { return (string)this[(int)Columns.StandardWert]; }
            set { this[(int)Columns.StandardWert] = value; }
		}

        /// <summary>
        /// cName', N'char', 255
        /// </summary>
        public string Name
		{
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
		}

        /// <summary>
        /// nMaxlen', N'int', 4
        /// </summary>
        public long Maxlen
		{
            get { return GetInt64((int)Columns.Maxlen); }
            set { this[(int)Columns.Maxlen] = value; }
		}

        /// <summary>
        /// The property is spelled with one 'z', while RegisterColumns binds it to the column
        /// "cZusatzzeile". Search by the enum member, not by the column text.
        /// </summary>
        public string Zusatzeile
        {
            get { return (string)this[(int)Columns.Zusatzeile]; }
            set { this[(int)Columns.Zusatzeile] = value; }
        }

        #endregion

        /// <summary>
        /// Every Columns member is registered here and none is registered as ID, which matches
        /// HasId being false. A new enum member needs a matching line here and a property above.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.AdressExportVorlage, "kAdressExportVorlage");
            RegisterColumn((int)Columns.FeldNr, "nFeldNr");
            RegisterColumn((int)Columns.Prefix, "cPrefix");
            RegisterColumn((int)Columns.Wert, "cWert");
            RegisterColumn((int)Columns.Suffix, "cSuffix");
            RegisterColumn((int)Columns.StandardWert, "cStandardWert");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Maxlen, "nMaxlen");
            RegisterColumn((int)Columns.Zusatzeile, "cZusatzzeile");
        }

		/// <summary>
		/// Columns
		/// </summary>
		public enum Columns
		{
            /// <summary>
            /// Ordinals follow declaration order from 0. The properties and RegisterColumns both
            /// cast these members to int, so they stay in step as long as both use the enum.
            /// </summary>
            AdressExportVorlage,
            FeldNr,
            Prefix,
            Wert,
            Suffix,
            StandardWert,
            Name,
            Maxlen,
            Zusatzeile
        }
	}
}
