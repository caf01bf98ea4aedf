/*
 * Maps rows of tLogistik onto typed properties. Strings are cast from the indexer, Standard is a
 * byte and the two template keys are int. RegisterColumns binds ID to kLogistik and every other
 * member to its own name behind a c, n or k prefix.
 */
namespace Draderel.Wawi.JTL.Table
{
    public sealed class TLogistik : WawiTable
    {
        public TLogistik() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tLogistik"; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public string URL
        {
            get { return (string)this[(int)Columns.URL]; }
            set { this[(int)Columns.URL] = value; }
        }

        /// <summary>
        /// Standard is the raw byte from nStandard. Nothing in this class selects a standard row,
        /// unlike TKundenGruppe.GetStandard, which filters its own Standard column for 1.
        /// </summary>
        public byte Standard
        {
            get { return GetByte((int)Columns.Standard); }
            set { this[(int)Columns.Standard] = value; }
        }

        public string AmazonCC
        {
            get { return (string)this[(int)Columns.AmazonCC]; }
            set { this[(int)Columns.AmazonCC] = value; }
        }

        public string EbayCC
        {
            get { return (string)this[(int)Columns.EbayCC]; }
            set { this[(int)Columns.EbayCC] = value; }
        }

        /// <summary>
        /// ExportVorlage and SendungsdatenImportVorlage are read with GetInt32 from their
        /// k-prefixed columns.
        /// </summary>
        public int ExportVorlage
        {
            get { return GetInt32((int)Columns.ExportVorlage); }
            set { this[(int)Columns.ExportVorlage] = value; }
        }

        public int SendungsdatenImportVorlage
        {
            get { return GetInt32((int)Columns.SendungsdatenImportVorlage); }
            set { this[(int)Columns.SendungsdatenImportVorlage] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kLogistik");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.URL, "cURL");
            RegisterColumn((int)Columns.Standard, "nStandard");
            RegisterColumn((int)Columns.AmazonCC, "cAmazonCC");
            RegisterColumn((int)Columns.EbayCC, "cEbayCC");
            RegisterColumn((int)Columns.ExportVorlage, "kExportVorlage");
            RegisterColumn((int)Columns.SendungsdatenImportVorlage, "kSendungsdatenImportVorlage");
        }

        public enum Columns
        {
            ID,
            Name,
            URL,
            Standard,
            AmazonCC,
            EbayCC,
            ExportVorlage,
            SendungsdatenImportVorlage,
            /// <summary>
            /// KLogistik and kLogistik both alias ID, so either one addresses index 0 and needs no
            /// registration of its own.
            /// </summary>
            KLogistik = ID, kLogistik = ID
        }
    }
}
