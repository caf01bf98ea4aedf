/*
 * Records one sent shipping notification per row in tBenachrichtigung. The row copies the order,
 * carrier and tracking fields of a Sending plus the email and SMS texts that were sent. Save
 * always builds a new object and saves it without looking for an existing row, so each call
 * records a separate notification. The column properties are private and write-only, so nothing
 * here reads the table back.
 */
using Draderel.Common.Exchange;

namespace Draderel.Common.Database.Unicorn
{
    public sealed class UBenachrichtigung : UnicornTable
    {
        #region Enums

        public enum Columns
        {
            ID,

            Marketplace,
            ShopId,
            WawiOrderId,
            MarketplaceOrderId,
            OrderDate,
            Logistiker,
            IdentCode,
            SMS,
            EMail,
            SendDate,
            /// <summary>
            /// Logistikparter is an alias with the same value as Logistiker, so both names address
            /// column index 6 (cLogistiker).
            /// </summary>
            Logistikparter = Logistiker,
        }

        #endregion

        public UBenachrichtigung() : base(typeof(UBenachrichtigung.Columns)) { }

        public override string TableName => "tBenachrichtigung";

        #region Columns

        string Marketplace { set { this[(int)Columns.Marketplace]                   = value; } }
        int ShopId { set { this[(int)Columns.ShopId]                                = value; } }
        string WawiOrderId { set { this[(int)Columns.WawiOrderId]                   = value; } }
        string MarketplaceOrderId { set { this[(int)Columns.MarketplaceOrderId]     = value; } }
        System.DateTime? OrderDate { set { this[(int)Columns.OrderDate]             = value; } }
        string Logistiker { set { this[(int)Columns.Logistiker]                     = value; } }
        string IdentCode { set { this[(int)Columns.IdentCode]                       = value; } }
        string SMS { set { this[(int)Columns.SMS]                                   = value; } }
        string EMail { set { this[(int)Columns.EMail]                               = value; } }
        System.DateTime? SendDate { set { this[(int)Columns.SendDate]               = value; } }

        #endregion

        /// <summary>
        /// Indexes 0 to 10 follow the Columns enum order; the alias adds no column of its own.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kId");
            RegisterColumn(1, "cMarketplace");
            RegisterColumn(2, "kShopId");
            RegisterColumn(3, "cWawiOrderId");
            RegisterColumn(4, "cMarketplaceOrderId");
            RegisterColumn(5, "dOrderDate");
            RegisterColumn(6, "cLogistiker");
            RegisterColumn(7, "cIdentCode");
            RegisterColumn(8, "cSMS");
            RegisterColumn(9, "cEMail");
            RegisterColumn(10, "dSendDate");
        }

        #region Management

        /// <summary>
        /// The shop ID stored in the row comes from sending.ShopId. The sending's Logistikparter
        /// value goes into the Logistiker column.
        /// </summary>
        public static void Save(DatabaseConnector unicorn, UShop shop, Sending sending, string email, string sms)
        {
            var uBenachrichtigung = new UBenachrichtigung
            {
                Marketplace = sending.Marketplace,
                ShopId = sending.ShopId,
                WawiOrderId = sending.WawiOrderId,
                MarketplaceOrderId = sending.MarketplaceOrderId,
                OrderDate = sending.OrderDate,
                Logistiker = sending.Logistikparter,
                IdentCode = sending.IdentCode,
                SendDate = sending.SendDate,
                EMail = email,
                SMS = sms,
            };

            unicorn.Save(uBenachrichtigung);
        }

        #endregion

    }
}
