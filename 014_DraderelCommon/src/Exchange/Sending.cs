using System;
using Draderel.Common.Interface;

namespace Draderel.Common.Exchange
{
    /// <summary>
    /// One parcel sent to a customer: order, carrier, tracking code and the addresses, as used for
    /// tracking links and customer notifications.
    /// </summary>
    public class Sending
    {
        public string Marketplace { get; set; }
        public int ShopId { get; set; }
        public string WawiOrderId { get; set; }
        public string MarketplaceOrderId { get; set; }
        public DateTime? OrderDate { get; set; }
        public string Logistikparter { get; set; }
        public string IdentCode { get; set; }
        public DateTime? SendDate { get; set; }
        /// <summary>Delivery time window given by the carrier, e.g. "10:00 - 12:00".</summary>
        public string Between { get; set; }
        public Kunde Kunde { get; set; }
        public Anschrift Lieferanschrift { get; set; }
    }
}
