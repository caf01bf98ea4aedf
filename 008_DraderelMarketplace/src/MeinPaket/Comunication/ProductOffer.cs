/*
 * Defines the per-country price entry and the unit-price element sent with product offers. Amounts
 * are kept as doubles for computation and reach XmlSerializer only through string properties
 * formatted with two decimals in the invariant culture, so the decimal separator is a dot on any
 * machine. InternationalPrice copies its product, price, unit price and dispatch type from a
 * ProductOffer and decides the fixed-cost flag from the shipping maximum and the dispatch type.
 * UnitPrice.Create turns a base-price record and a price into a per-unit amount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;
using VersandInfo = Draderel.Common.Interface.VersandInfo;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlType(TypeName = "internationalPrice")]
    public class InternationalPrice
    {
        [XmlElement(ElementName = "productId")]
        public string ProductId { get; set; }
        [XmlElement(ElementName = "deliveryZone")]
        public string DeliveryZone { get; set; }
        [XmlElement(ElementName = "country")]
        public string Country { get; set; }
        /// <summary>
        /// Not serialized itself; PriceFormatted carries this value, and DeliveryCostFormatted does
        /// the same for DeliveryCost.
        /// </summary>
        [XmlIgnore]
        public double Price { get; set; }
        [XmlElement(ElementName = "price")]
        public string PriceFormatted
        {
            // Formats with exactly two decimals and no digit grouping, so 12.5 becomes "12.50" and
            // 1234.567 becomes "1234.57".
            get { return String.Format(CultureInfo.InvariantCulture, "{0:0.00}", Price); }
            // Parses with the invariant culture, so "12.50" reads back as 12.5 whatever the
            // machine locale is.
            set { Price = value.CatchParseErrors(v => Double.Parse(v, CultureInfo.InvariantCulture)); }
        }
        [XmlElement("unitprice")]
        public UnitPrice UnitPrice { get; set; }

        [XmlIgnore]
        public double DeliveryCost { get; set; }
        [XmlElement(ElementName = "deliveryCost")]
        public string DeliveryCostFormatted
        {
            get { return String.Format(CultureInfo.InvariantCulture, "{0:0.00}", DeliveryCost); }
            set { DeliveryCost = value.CatchParseErrors(v => Double.Parse(v, CultureInfo.InvariantCulture)); }
        }
        [XmlElement(ElementName = "fixedCost")]
        public bool FixedCost { get; set; }
        [XmlElement(ElementName = "dispatchType")]
        public string DispatchType { get; set; }

        public InternationalPrice()
        {
        }

        /// <summary>
        /// Every field is copied from the offer before the try block, so all of them are set even
        /// if the fixed-cost check below throws.
        /// </summary>
        public InternationalPrice(ProductOffer offer, string country, double deliveryCost, double maximum, UShop shop)
        {
            this.ProductId = offer.ProductId;
            this.Country = country;
            this.Price = offer.Price;
            this.UnitPrice = offer.UnitPrice;
            this.DeliveryCost = deliveryCost;
            this.DispatchType = offer.DispatchType;
            try
            {
                // FixedCost becomes true only when maximum lies strictly between 0.01 and 999.99
                // and the trimmed, upper-cased dispatch type is FORWARDING_AGENCY or BULK_GOODS.
                // For example, maximum 50 with " bulk_goods " sets it, while maximum 1000 does
                // not; otherwise the flag keeps its default of false.
                if (maximum > 0.01 && maximum < 999.99)
                {
                    if (offer.DispatchType.ToUpper().Trim().Equals("FORWARDING_AGENCY") || offer.DispatchType.ToUpper().Trim().Equals("BULK_GOODS"))
                    {
                        this.FixedCost = true;
                    }
                }
            }
            catch (Exception e)
            {
                // A null DispatchType throws inside the check. The exception is logged against the
                // shop, and the object is still built with FixedCost false.
                Log.Warning(e, shop);
            }
        }
    }

    public class UnitPrice
    {
        [XmlAttribute(AttributeName = "unit")]
        public string BaseUnit { get; set; }
        [XmlText]
        public string Price { get; set; }

        /// <summary>
        /// Returns null when there is no base price, when the unit has no entry in the mapping, or
        /// when the formatted result is infinite; in each of these cases no unit price is produced.
        /// </summary>
        public static UnitPrice Create(Grundpreis grundpreis, double preis)
        {
            Dictionary<Common.Enums.Unit, string> base_unit = new Dictionary<Common.Enums.Unit, string>
            {
                { Common.Enums.Unit.Stück, "per_piece" },
                { Common.Enums.Unit.KiloGramm, "per_1kg" },
                { Common.Enums.Unit.Liter, "per_1l" },
                { Common.Enums.Unit.Meter, "per_1m" },
                { Common.Enums.Unit.QuadratMeter, "per_1m2" },
                { Common.Enums.Unit.KubikMeter, "per_1m3" },
                { Common.Enums.Unit.Gramm, "per_100g" },
                { Common.Enums.Unit.Milliliter, "per_100ml" },
            };

            if (grundpreis == null)
                return null;

            var unit = grundpreis.Unit;

            var name = base_unit.Get(unit);
            if (name == null)
                return null;

            // Gram and millilitre prices are quoted per 100, so the volume is divided by 100. For
            // example, 500 g at 4.99 gives a count of 5 and a price of "1.00" per_100g. A count of
            // zero or below is replaced by 1, which avoids division by zero and yields the plain
            // price.
            double count = unit == Common.Enums.Unit.Gramm || unit == Common.Enums.Unit.Milliliter ? grundpreis.Volume / 100 : grundpreis.Volume;
            if (count <= 0)
                count = 1;

            String price = String.Format(CultureInfo.InvariantCulture, "{0:0.00}", preis / count);
            // Catches the "Infinity" text that invariant formatting produces for an infinite
            // quotient, such as a price divided by a positive count very close to zero.
            if (price.ToLower().Equals("infinity"))
                return null;
            return new UnitPrice() { BaseUnit = name, Price = price };
        }
    }
}
