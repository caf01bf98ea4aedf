/*
 * Binds the draderel_vExistingShopArtikel view, whose rows pair a Wawi id with a shop id.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.Views
{
    public class VExistingShopArtikel : WawiTable
    {
        public VExistingShopArtikel() : base(typeof(Columns))
        {
        }

        public enum Columns
        {
            ID,
            Shop,
            /// <summary>
            /// ShopID has the same value as Shop and so refers to the kShop column.
            /// </summary>
            ShopID = Shop
        }

        public override string TableName => "draderel_vExistingShopArtikel";

        public long Shop
        {
            // Read through GetInt64 rather than a direct cast.
            get { return GetInt64((int) Columns.Shop); }
            set { this[(int) Columns.Shop] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kWawiId");
            RegisterColumn((int) Columns.Shop, "kShop");
        }
    }
}
