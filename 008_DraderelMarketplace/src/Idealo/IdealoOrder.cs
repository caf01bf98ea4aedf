/*
 * Maps an idealo order, read from JSON through the JsonProperty names, onto the internal
 * Bestellung model. ToBestellung builds the order header and chooses the customer and delivery
 * addresses, copying one address into the other when only one is present. It converts each
 * LineItem through ToArtikel, which also matches the article or variant against the Unicorn
 * database, and then spreads the order total evenly over all units if the line sums exceed it.
 * Address.ToAddress builds either a Kunde or an Anschrift from the same address fields. Errors are
 * logged as warnings against the shop instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Utils;


using Draderel.Common.Logging;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings.Shops;

namespace Draderel.Marketplace.Idealo
{
    public class IdealoOrder
    {
        [JsonProperty(PropertyName = "order_number")]
        public String OrderNumber { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public String CreatedAt { get; set; }

        [JsonProperty(PropertyName = "status")]
        public String Status { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public String Currency { get; set; }

        [JsonProperty(PropertyName = "total_line_items_price")]
        public Decimal? TotalLineItemsPrice { get; set; }

        [JsonProperty(PropertyName = "total_price")]
        public Decimal? TotalPrice { get; set; }

        [JsonProperty(PropertyName = "total_shipping")]
        public Decimal? TotalShipping { get; set; }

        [JsonProperty(PropertyName = "total_tax")]
        public Decimal? TotalTax { get; set; }

        [JsonProperty(PropertyName = "vat_rate")]
        public float? VatRate { get; set; }

        [JsonProperty(PropertyName = "updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty(PropertyName = "customer")]
        public Customer Customer { get; set; }

        [JsonProperty(PropertyName = "shipping_address")]
        public Address ShippingAddress { get; set; }

        [JsonProperty(PropertyName = "billing_address")]
        public Address BillingAddress { get; set; }

        [JsonProperty(PropertyName = "line_items")]
        public List<LineItem> LineItems { get; set; }

        [JsonProperty(PropertyName = "fulfillment")]
        public Fulfillment Fulfillment { get; set; }

        [JsonProperty(PropertyName = "payment")]
        public Payment Payment { get; set; }

        /// <summary>
        /// Returns null when OrderNumber has no content or when any step outside the per-item loop
        /// throws; the exception is logged against the shop. Each line item is converted on its
        /// own, so a failing item is logged and left out without dropping the order.
        /// </summary>
        public Bestellung ToBestellung(DatabaseConnector unicorn, UShop shop,  ShopSettings shopSettings, IdealoShopSettings idealoShopSettings)
        {
            if (!TextUtils.HasContent(OrderNumber)) return null;
            try
            {
                // CreatedAt is parsed with the invariant culture, with DateTime.Now given to
                // CatchParseErrors as the fallback. Missing totals become 0, and the idealo order
                // number serves as the order's ShopId.
                Bestellung o = new Bestellung
                {
                    ShopId = OrderNumber,
                    Shop = shop.Convert(),
                    BestellStatus = MapStatus(Status),

                    Bestelldatum = TextUtils.CatchParseErrors(CreatedAt, (s) => DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture), DateTime.Now),
                    Kunde = new Kunde(),
                    Lieferanschrift = new Anschrift(),
                    Artikel = new List<Artikel>(),

                    Gesamtkosten = TotalPrice ?? 0,
                    Versandkosten = TotalShipping ?? 0,
                    Waehrung = WaehrungsUtil.MapFromIso(Currency)
                };
                // Zahlungsart and the transaction id are set only when the payment block and the
                // matching string are present. Otherwise they keep the values from the Bestellung
                // constructor.
                if (Payment != null)
                {
                    if (TextUtils.HasContent(Payment.PaymentMethod))
                    {
                        o.Zahlungsart = MapZahlungsart(Payment.PaymentMethod);
           

                    }
                    if (TextUtils.HasContent(Payment.TransactionId))
                        o.ZahlungsTransactionId = Payment.TransactionId;
                }
                // Bezahlt is only ever set to true here, and only when the shop settings say
                // payments are taken over. In every other case it keeps its default.
                if (shopSettings.ZahlungUebernehmen)
                {
                    o.Bezahlt = true;
                }
                // The two flags show which address objects the payload delivered. If both are
                // missing, Kunde and Lieferanschrift stay as the empty objects created above.
                bool foundBilling = false;
                bool foundShipping = false;
                // Rechnungsadresse
                if (BillingAddress != null)
                {
                    foundBilling = true;
                    o.Kunde = BillingAddress.ToAddress<Kunde>();
                    o.Kunde.Email = Customer.Email; 
                    o.Kunde.Telefon = Customer.Phone;
                }
                if (ShippingAddress != null)
                {
                    foundShipping = true;
                    o.Lieferanschrift = ShippingAddress.ToAddress<Anschrift>();
                    o.Lieferanschrift.Email = Customer.Email;
                    o.Lieferanschrift.Telefon = Customer.Phone;
                }
                // IDealo kommt auch teilweise vor, dass die Daten nur in einem Objekt enthalten sind, daher füllen wir die fehlenden Objekte nach.
                if (!foundBilling && foundShipping)
                {
                    foundBilling = true;
                    o.Kunde = ShippingAddress.ToAddress<Kunde>();
                    o.Kunde.Email = Customer.Email;
                    o.Kunde.Telefon = Customer.Phone;
                }
                // The mirror case runs when only the billing address is present: it is converted
                // again as the delivery address.
                if (!foundShipping && foundBilling)
                {
                    foundShipping = true;
                    o.Lieferanschrift = BillingAddress.ToAddress<Anschrift>();
                    o.Lieferanschrift.Email = Customer.Email; 
                    o.Lieferanschrift.Telefon = Customer.Phone;
                }
                // sum collects the line totals of the converted items, and count collects their
                // total quantity, not the number of lines. Both feed the price check below.
                decimal sum = 0;
                long count = 0;
                foreach (LineItem lineItem in this.LineItems)
                {
                    try
                    {

                        Artikel a = lineItem.ToArtikel(unicorn, shop, shopSettings);
                        // The order-level VatRate applies to every article, and 19 is used when
                        // the payload has no rate.
                        a.MwSt = Draderel.Common.Interface.Steuer.GetSteuer(Convert.ToDecimal(VatRate ?? 19));
                        o.Artikel.Add(a);
                        sum += a.GesamtPreis;
                        count += a.Menge;
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, shop);
                    }
                }
                if(sum > o.Gesamtkosten + 0.01m)
                {
                    foreach (Artikel a in o.Artikel)
                    {
                        a.Preis = o.Gesamtkosten / count;
                        a.GesamtPreis = a.Preis * a.Menge;
                    }
                }
                
                return o;
            }
            catch (Exception e)
            {
                Log.Warning(e, shop);
            }
            return null;
        }
        
        /// <summary>
        /// Every input, "PROCESSING" or any other, yields InBearbeitung, so the order always starts
        /// in processing.
        /// </summary>
        private Status MapStatus(string status)
        {
            
            try
            {
                    if (Equals(status, "PROCESSING")) return Draderel.Common.Enums.Status.InBearbeitung;
                    
               
            }
            catch { }
            return Draderel.Common.Enums.Status.InBearbeitung; //Auf Processing, da von idealo bezahlt
        }
        
        /// <summary>
        /// The static object.Equals compares case-sensitively and accepts null. Any method other
        /// than PAYPAL, CREDITCARD or SOFORT maps to Idealo_Handling_Fee.
        /// </summary>
        private Zahlungsart MapZahlungsart(String zahlungsart)
        {
            try
            {
                if (Equals(zahlungsart, "PAYPAL")) return Zahlungsart.Idealo_Paypal;
                if (Equals(zahlungsart, "CREDITCARD")) return Zahlungsart.Idealo_CreditCard;
                if (Equals(zahlungsart, "SOFORT")) return Zahlungsart.Idealo_Sofortueberweisung;
            }
            catch { }
            return Zahlungsart.Idealo_Handling_Fee;
        }

        /// <summary>
        /// These fields carry merchant, shipping and cancellation data under their own JSON names.
        /// ToBestellung does not read them.
        /// </summary>
        [JsonProperty(PropertyName = "merchant_order_no")]
        public String MerchantOrderNo { get; set; }

        [JsonProperty(PropertyName = "tracking_number")]
        public String TrackingNumber { get; set; }

        [JsonProperty(PropertyName = "carrier")]
        public String Carrier { get; set; }

        [JsonProperty(PropertyName = "reason")]
        public String Reason { get; set; }

        [JsonProperty(PropertyName = "comment")]
        public String Comment { get; set; }

        [JsonProperty(PropertyName = "remaining_quantity")]
        public int? RemainingQuantity { get; set; }
    }

    /// <summary>
    /// Customer supplies the email and phone number that ToBestellung copies onto both the customer
    /// and the delivery address.
    /// </summary>
    public class Customer
    {
        [JsonProperty(PropertyName = "email")]
        public String Email { get; set; }
        
        [JsonProperty(PropertyName = "phone")]
        public String Phone { get; set; }
        }

    public class Address
    {
        [JsonProperty(PropertyName = "address1")]
        public String Address1 { get; set; }

        [JsonProperty(PropertyName = "address2")]
        public String Address2 { get; set; }

        [JsonProperty(PropertyName = "city")]
        public String City { get; set; }


        [JsonProperty(PropertyName = "country")]
        public String Country { get; set; }
        
        [JsonProperty(PropertyName = "given_name")]
        public String GivenName { get; set; }

        [JsonProperty(PropertyName = "family_name")]
        public String FamilyName { get; set; }

        [JsonProperty(PropertyName = "zip")]
        public String Zip { get; set; }

        [JsonProperty(PropertyName = "salutation")]
        public String Salutation { get; set; }

        /// <summary>
        /// T must derive from Anschrift, so one conversion serves both Kunde and Anschrift.
        /// Address1 becomes the street, Address2 the remark, and Country is resolved through
        /// Land.GetLand.
        /// </summary>
        public T ToAddress<T>() where T : Anschrift, new()
        {
            T t = new T();
            t.Vorname = GivenName;
            t.Nachname = FamilyName;
            t.Geschlecht = MapGender(Salutation);
            t.Adresse = new Adresse
            {
                Straße = Address1,
                Anmerkung = Address2,
                PLZ = Zip,
                Ort = City,
                Land = Land.GetLand(Country)
            };
            return t;
        }
        /// <summary>
        /// Only the exact strings "MR" and "MRS" are recognised. Any other value, null or a
        /// different casing gives Neutral.
        /// </summary>
        private Geschlecht MapGender(String gender)
        {
            try
            {
                if (Equals(gender, "MR")) return Geschlecht.Männlich;
                if (Equals(gender, "MRS")) return Geschlecht.Weiblich;
            }
            catch { }
            return Geschlecht.Neutral;
        }

    }

    /// <summary>
    /// LineItem is a single idealo order line, which ToArtikel turns into an Artikel.
    /// </summary>
    public class LineItem
    {
        [JsonProperty(PropertyName = "price")]
        public decimal? Price { get; set; }

        [JsonProperty(PropertyName = "quantity")]
        public int Quantity { get; set; }

        [JsonProperty(PropertyName = "sku")]
        public String Sku { get; set; }
        
        [JsonProperty(PropertyName = "title")]
        public String Title { get; set; }

        [JsonProperty(PropertyName = "delivery_time")]
        public string DeliveryTime { get; set; }
        [JsonProperty(PropertyName = "item_price")]
        public decimal? ItemPrice { get; set; }

        /// <summary>
        /// Builds the Artikel from the line, then tries to match it against the database as a
        /// variant first and as a plain article second. A failing lookup is logged, and the
        /// unmatched article is still returned.
        /// </summary>
        public Artikel ToArtikel(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            // For quantities above 1, the unit price comes from ItemPrice, then from Price, then
            // 0; for a single unit only Price is used. Example: quantity 3, ItemPrice 5 and Price
            // 15 give Preis 5 and GesamtPreis 15.
            Artikel a = new Artikel
            {
                ShopId = Sku,
                ArtikelNummer = Sku,
                Preis = Quantity > 1 ? this.ItemPrice ?? this.Price ?? 0 : this.Price ?? 0,
                Menge = Quantity,
                Name = Title
                 
            };
            a.GesamtPreis = a.Preis * a.Menge;
            //Für Varianten
            try
            {
                // A VakoArtikel is built from the article and given the same ShopId (the SKU). It
                // is attached to the article only when UVariant finds a matching variant; if not,
                // the plain article is updated by its ShopId.
                VakoArtikel v = new VakoArtikel(a, shopSettings.InheritAttributeToParent);
                v.ShopId = a.ShopId;
                if (UVariant.UpdateFromShopIdAndParent(unicorn, shop, v))
                {
                    a.VakoArtikel.Add(v);
                }
                else
                {
                    UArtikel.UpdateFromShopId(unicorn, shop, a);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, shop);
            }
            return a;

        }
    }

    /// <summary>
    /// Fulfillment holds the shipping type, the carrier, the transaction code and the offered
    /// options, each option with a name and a price.
    /// </summary>
    public class Fulfillment
    {
        [JsonProperty(PropertyName = "type")]
        public String Type { get; set; }

        [JsonProperty(PropertyName = "carrier")]
        public String Carrier { get; set; }

        [JsonProperty(PropertyName = "transaction_code")]
        public String TransactionCode { get; set; }

        [JsonProperty(PropertyName = "fulfillment_options")]
        public List<FulfillmentOptions> FulfillmentOptions { get; set; }
    }

    public class FulfillmentOptions
    {
        [JsonProperty(PropertyName = "name")]
        public String Name { get; set; }

        [JsonProperty(PropertyName = "price")]
        public Decimal Price { get; set; }
    }

    /// <summary>
    /// PaymentMethod is what MapZahlungsart maps, and TransactionId is copied to the order as
    /// given.
    /// </summary>
    public class Payment
    {
        [JsonProperty(PropertyName = "payment_method")]
        public String PaymentMethod { get; set; }

        [JsonProperty(PropertyName = "transaction_id")]
        public String TransactionId { get; set; }
    }
}
