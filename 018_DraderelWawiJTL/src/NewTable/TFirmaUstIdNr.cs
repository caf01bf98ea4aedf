/*
 * Maps rows of tFirmaUStIdNr, where each row links a company key kFirma to a country code cLandISO
 * and the text cUStId. It follows the usual WawiTable pattern of enum slots, registered column
 * names and indexer-backed properties.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TFirmaUstIdNr : WawiTable
    {
        public TFirmaUstIdNr() : base(typeof(Columns))
        { }

        public override string TableName
        {
            get { return "tFirmaUStIdNr"; }
        }

        public int Firma
        {
            get { return GetInt32((int)Columns.Firma); }
            set { this[(int)Columns.Firma] = value; }
        }

        public string LandISO
        {
            get { return (string)this[(int)Columns.LandISO]; }
            set { this[(int)Columns.LandISO] = value; }
        }

        public string UstId
        {
            get { return (string)this[(int)Columns.UstId]; }
            set { this[(int)Columns.UstId] = value; }
        }

        /// <summary>
        /// Slot 0 is the row key kFirmaUStIdNr. Firma holds the company key as an int, and the two
        /// text columns are cast directly to string.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kFirmaUStIdNr");
            RegisterColumn((int)Columns.Firma, "kFirma");
            RegisterColumn((int)Columns.LandISO, "cLandISO");
            RegisterColumn((int)Columns.UstId, "cUStId");
        }

        public enum Columns
        {
            ID = 0,
            Firma,
            LandISO,
            UstId,
        }
    }
}
