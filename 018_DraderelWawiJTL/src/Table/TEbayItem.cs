/*
 * Maps ebay_item rows, exposing each item's primary category key and article key.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TEbayItem : WawiTable
    {
        public enum Columns
        {
            ID = 0,
            PrimaryCategoryId,
            WawiID
        }

        public TEbayItem() : base(typeof (Columns))
        {
        }

        public override string TableName => "ebay_item";

        public long PrimaryCategoryId
        {
            get
            {
                return GetInt64((int) Columns.PrimaryCategoryId);
            }
            set
            {
                this[(int) Columns.PrimaryCategoryId] = value;
            }
        }

        public long WawiID
        {
            get
            {
                return GetInt64((int) Columns.WawiID);
            }
            set
            {
                this[(int) Columns.WawiID] = value;
            }
        }

        /// <summary>
        /// The enum member WawiID is stored in kArtikel and ID in kItem, while PrimaryCategoryId
        /// keeps the same name in the database; queries by article therefore go through
        /// Columns.WawiID.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID,"kItem");
            RegisterColumn((int) Columns.PrimaryCategoryId,"PrimaryCategoryId");
            RegisterColumn((int) Columns.WawiID,"kArtikel");
        }
    }
}
