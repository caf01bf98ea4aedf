/*
 * Maps the draderel_vEbayPortalId view to typed string properties: marketplace, EAN and two portal
 * ids per row. Each Columns member indexes the row values, and RegisterColumns binds it to its
 * database column under the same index. A new column therefore needs an enum member, a property
 * and a registration.
 */
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Wawi.JTL.Views
{
    // ReSharper disable once InconsistentNaming
    public class VEbayPortalId : WawiTable
    {
        public VEbayPortalId() : base(typeof(Columns))
        {
        }

        public enum Columns
        {
            Marketplace,
            Ean,
            PortalId1,
            PortalId2,
        }

        public override string TableName => "draderel_vEbayPortalId";

        public string Marketplace
        {
            get { return (string) this[(int) Columns.Marketplace]; }
            set { this[(int) Columns.Marketplace] = value; }
        }

        public string Ean
        {
            get { return (string) this[(int) Columns.Ean]; }
            set { this[(int) Columns.Ean] = value; }
        }

        public string PortalId1
        {
            get { return (string) this[(int) Columns.PortalId1]; }
            set { this[(int) Columns.PortalId1] = value; }
        }


        /// <summary>
        /// Second portal id, bound to cPortalId2 and cast directly to string like the other
        /// columns.
        /// </summary>
        public string PortalId2
        {
            get { return (string) this[(int) Columns.PortalId2]; }
            set { this[(int) Columns.PortalId2] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Marketplace, "cMarketplace");
            RegisterColumn((int) Columns.Ean, "cEan");
            RegisterColumn((int) Columns.PortalId1, "cPortalId1");
            RegisterColumn((int) Columns.PortalId2, "cPortalId2");
        }
    }
}
