/*
 * Maps the draderel_vAmazonPortalId view to typed string properties for marketplace, EAN and one
 * portal id per row. Each Columns member indexes the row values, and RegisterColumns binds it to
 * its database column. A new column therefore needs an enum member, a property and a registration
 * that use the same index.
 */
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Wawi.JTL.Views
{
    public class VAmazonPortalId : WawiTable
    {
        public VAmazonPortalId() : base(typeof(Columns))
        {
        }

        public enum Columns
        {
            Marketplace,
            Ean,
            PortalId1,
        }

        public override string TableName => "draderel_vAmazonPortalId";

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

        /// <summary>
        /// Cast directly to string, so the column must hold text or null.
        /// </summary>
        public string PortalId1
        {
            get { return (string) this[(int) Columns.PortalId1]; }
            set { this[(int) Columns.PortalId1] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Marketplace, "cMarketplace");
            RegisterColumn((int) Columns.Ean, "cEan");
            RegisterColumn((int) Columns.PortalId1, "cPortalId1");
        }
    }
}
