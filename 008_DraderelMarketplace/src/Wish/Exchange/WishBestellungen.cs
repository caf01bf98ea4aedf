using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Draderel.Marketplace.Wish.Exchange
{
    /// <summary>
    /// Answer of Wish API v2 "order/get-fulfill": a list of {"Order": {...}} entries.
    /// </summary>
    public class WishBestellungen
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("data")]
        public List<OrderData> Data { get; set; } = new List<OrderData>();

        public class OrderData
        {
            [JsonProperty("Order")]
            public WishBestellung Bestellung { get; set; }
        }
    }

    /// <summary>
    /// Answer of Wish API v2 "order" (one order by id).
    /// </summary>
    public class WishStornoBestellungen
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("data")]
        public WishBestellungen.OrderData Data { get; set; }
    }

    public class WishBestellung
    {
        [JsonProperty("order_id")]
        public string OrderId { get; set; }

        [JsonProperty("order_time")]
        public DateTime OrderTime { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("is_wish_express")]
        public bool IsWishExpress { get; set; }

        [JsonProperty("days_to_fulfill")]
        public int DaysToFulfill { get; set; }

        [JsonProperty("buyer_id")]
        public string BuyerId { get; set; }

        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("shipping")]
        public decimal Shipping { get; set; }

        [JsonProperty("refunded_reason")]
        public string RefundedReason { get; set; }

        [JsonProperty("ShippingDetail")]
        public WishShippingDetail ShippingDetail { get; set; }
    }

    public class WishShippingDetail
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("street_address1")]
        public string StreetAddress1 { get; set; }

        [JsonProperty("street_address2")]
        public string StreetAddress2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zipcode")]
        public string Zipcode { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }
    }
}
