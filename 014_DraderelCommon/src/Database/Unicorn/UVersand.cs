/*
 * Maps tVersand rows, each linking a shop, an order's Wawi and marketplace ids and a Wawi shipment
 * id. Properties read and write cells by Columns index, and RegisterColumns binds those indexes to
 * column names. Add saves the matching row if one is found, otherwise a new one; Contains and both
 * Get methods run filtered selects and take the first hit, with null meaning no match.
 */
using System.Linq;
using Draderel.Common.Interface;

namespace Draderel.Common.Database.Unicorn
{
    public sealed class UVersand : UnicornTable
    {
        /// <summary>
        /// Passes the Columns enum type to UnicornTable; the indexes used by the properties and by
        /// RegisterColumns come from that enum.
        /// </summary>
        public UVersand()
            : base(typeof(Columns)) { }

        public override string TableName
        {
            get { return "tVersand"; }
        }

        public int ShopId
        {
            get { return GetInt32((int)Columns.ShopId); }
            // Private setters limit writes to this class, which assigns them only in Add when
            // building a new row.
            private set { this[(int)Columns.ShopId] = value; }
        }

        public long WawiOrderId
        {
            get { return GetInt64((int)Columns.WawiOrderId); }
            private set { this[(int)Columns.WawiOrderId] = value; }
        }

        public string MarketplaceOrderId
        {
            get { return (string)this[(int)Columns.MarketplaceOrderId]; }
            private set { this[(int)Columns.MarketplaceOrderId] = value; }
        }

        public long WawiVersandId
        {
            get { return GetInt64((int)Columns.WawiVersandId); }
            private set { this[(int)Columns.WawiVersandId] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.WawiOrderId, "cWawiOrderId");
            RegisterColumn((int)Columns.MarketplaceOrderId, "cMarketplaceOrderId");
            RegisterColumn((int)Columns.WawiVersandId, "cWawiVersandId");
        }
        /// <summary>
        /// Values are the column indexes; ID (0) is registered as kId but has no property here.
        /// </summary>
        public enum Columns : int
        {
            ID = 0,
            ShopId = 1,
            WawiOrderId = 2,
            MarketplaceOrderId = 3,
            WawiVersandId = 4
        }

        public static void Add(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, VersandInfo info)
        {
            // A row that already exists is saved again as fetched, unchanged; only a missing one
            // is filled from shop, order and shipment info.
            UVersand UVersand = GetFromWawiId(unicorn,shop,bestellung,info);

            if (UVersand == null)
            {
                UVersand = new UVersand();
                UVersand.ShopId = (int)shop.Id;
                UVersand.WawiOrderId = bestellung.WawiId;
                UVersand.MarketplaceOrderId = bestellung.ShopId;
                UVersand.WawiVersandId = info.WawiId;
            }
            unicorn.Save(UVersand);
        }

        public static bool Contains(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, VersandInfo info)
        {
            // Uses the Wawi order id lookup, so a row that matches only by marketplace order id is
            // not found.
            return GetFromWawiId(unicorn, shop, bestellung, info) != null;
        }

        public static UVersand GetFromWawiId(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, VersandInfo info)
        {
            return unicorn.Select<UVersand>()
                            .Where(Columns.ShopId, shop.Id)
                            .Where(Columns.WawiOrderId, bestellung.WawiId)
                            .Where(Columns.WawiVersandId, info.WawiId)
                            .ExecuteFirst();
        }
        /// <summary>
        /// Same filters as GetFromWawiId except the marketplace order id, bestellung.ShopId,
        /// replaces the Wawi order id.
        /// </summary>
        public static UVersand GetFromShopId(DatabaseConnector unicorn, UShop shop, Bestellung bestellung, VersandInfo info)
        {
            return unicorn.Select<UVersand>()
                            .Where(Columns.ShopId, shop.Id)
                            .Where(Columns.MarketplaceOrderId, bestellung.ShopId)
                            .Where(Columns.WawiVersandId, info.WawiId)
                            .ExecuteFirst();
        }
        
    }
}
