/*
 * Maps rows of tPortalNeu, pairing a marketplace and portal id with an EAN and a sync flag,
 * through the UnicornTable slot indexer.
 */
namespace Draderel.Common.Database.Unicorn
{
    public sealed class UPortalNeu : UnicornTable
    {
        public UPortalNeu() : base(typeof (Columns))
        {
        }

        public override string TableName => "tPortalNeu";

        public string Marketplace
        {
            get => (string) this[1];
            set => this[1] = value;
        }

        public string PortalId
        {
            get => (string) this[2];
            set => this[2] = value;
        }

        public string Ean
        {
            get => (string) this[3];
            set => this[3] = value;
        }

        /// <summary>
        /// Write-only; the flag can be set for saving but cannot be read through this class.
        /// </summary>
        public bool Sync
        {
            set => this[4] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kId");
            RegisterColumn((int) Columns.Marketplace, "cMarketplace");
            RegisterColumn((int) Columns.PortalId, "cPortalId");
            RegisterColumn((int) Columns.Ean, "cEan");
            RegisterColumn((int) Columns.Sync, "bSync");
        }

        #region Columns enum

        public enum Columns
        {
            ID,
            Marketplace,
            PortalId,
            Ean,
            Sync,
            /// <summary>
            /// Alias of Sync with the same value 4, so both names address the bSync column in
            /// queries.
            /// </summary>
            Uploaded = Sync,
        }

        #endregion Columns enum
    }
}
