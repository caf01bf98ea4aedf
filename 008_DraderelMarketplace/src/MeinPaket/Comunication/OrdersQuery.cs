/*
 * Turns a marketplace order-query response (XML) into Bestellung objects. XmlSerializer fills
 * OrdersResponse and its nested Order, Address, ContactData, OrderEntry, Price and
 * OrderConsignment classes from the response. GetBestellungen then walks each Order in turn. It
 * copies the header and address data, then resolves each order entry's ProductId to one or more
 * articles. The lookup goes through the unicorn database first and the wawi database second, and
 * it falls back to a plain article if nothing matches. Last, a CANCELED consignment status marks
 * the order as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using TArtikel2 = Draderel.Wawi.JTL.Table.TArtikel2;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    /// <summary>
    /// The root element name and namespace must match the response exactly for XmlSerializer to
    /// read it. Child elements without their own Namespace are read in this same namespace.
    /// </summary>
    [XmlRoot(ElementName = "queryResponse", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/orders")]
    public class OrdersResponse
    {
        /// <summary>
        /// Despite its name, this list holds one Order per repeated order element. It can be null
        /// after deserialization, which GetBestellungen checks for.
        /// </summary>
        [XmlElement(ElementName = "order")] public List<Order> GetRequestStatuses { get; set; }

        /// <summary>
        /// Builds one Bestellung per Order, in input order, and returns an empty list when there
        /// are no orders. With noMapping set, entries carry only ShopId and Menge and skip every
        /// database lookup. Otherwise each entry adds at least one article, and it can add several
        /// when more than one child article matches its ProductId.
        /// </summary>
        public List<Bestellung> GetBestellungen(DatabaseConnector unicorn,
            Common.Database.Unicorn.UShop shop,
            DatabaseConnector wawi, List<Sprache> supportedLanguages, List<Features> supportedFeatures,
            ShopSettings shopSettings, bool noMapping = false)
        {
            List<Bestellung> ret = new List<Bestellung>();
            if (GetRequestStatuses != null)
            {
                foreach (Order order in GetRequestStatuses)
                {
                    // A missing price becomes zero, and Zahlungsart is always Other. Contact data
                    // is applied only on top of a billing-address Kunde, overwriting Kundennummer,
                    // Email and Telefon. Without a billing address the contact data is ignored and
                    // an empty Kunde is used.
                    Bestellung item = new Bestellung()
                    {
                        Shop = shop.Convert(),
                        ShopId = order.OrderId,
                        Bestelldatum = order.OrderDateParsed,
                        Gesamtkosten = order.TotalPrice != null ? (decimal) order.TotalPrice.Value : decimal.Zero,
                        Versandkosten =
                            order.TotalDeliveryCosts != null ? (decimal) order.TotalDeliveryCosts.Value : decimal.Zero,
                        VersandDienstleister = order.DeliveryMethod,
                        Zahlungsart = Zahlungsart.Other,
                        Lieferanschrift = order.DeliveryAddress != null
                            ? order.DeliveryAddress.ToAnschrift<Anschrift>()
                            : new Anschrift(),
                        Kunde = order.BillingAddress != null
                            ? (order.ContactData != null
                                ? order.ContactData.ToAnschrift(order.BillingAddress.ToAnschrift<Kunde>())
                                : order.BillingAddress.ToAnschrift<Kunde>())
                            : new Kunde(),
                    };
                    // Benutzername comes from the billing address's CustomerId. It is set only
                    // when a billing address exists, because otherwise Kunde is the empty default.
                    if (order.BillingAddress != null)
                    {
                        item.Kunde.Benutzername = order.BillingAddress.CustomerId;
                    }

                    // An order without entries still produces a Bestellung, just with no articles.
                    if (order.OrderEntries != null)
                    {
                        foreach (OrderEntry entry in order.OrderEntries)
                        {
                            // The marketplace ProductId is the key for every lookup below. It is
                            // also the value that child articles must equal to be picked.
                            string artikelnummer = entry.ProductId;


                            //noMapping wird verwendet, um Angebotsbestellung zu verarbeiten (also SalesOrder nicht echtes Orderobjekt)
                            if (noMapping)
                            {
                                // Bypasses all lookups, so the article carries only the
                                // marketplace id and the quantity.
                                Artikel noMapArtikel = new Artikel
                                {
                                    ShopId = entry.ProductId,
                                    Menge = entry.Quantity
                                };
                                item.Artikel.Add(noMapArtikel);
                                continue;
                            }

                            // Ids containing "Variant-" or "Vako-" go straight to the variant
                            // lookup. The boolean from UpdateForWawi is ignored here, so the
                            // article is added even when the lookup fails.
                            if (artikelnummer.Contains("Variant-") || artikelnummer.Contains("Vako-"))
                            {
                                VakoArtikel art = OrderHelpers.CreateArtikel<VakoArtikel>(artikelnummer, entry);
                                UVariant.UpdateForWawi(unicorn, shop, art);
                                item.Artikel.Add(art);
                            }
                            else
                            {
                                // add records whether any article for this entry has already been
                                // put into item.Artikel. If it stays false, the plain art is added
                                // at the end so the entry is never dropped.
                                bool add = false;
                                Artikel art = OrderHelpers.CreateArtikel<Artikel>(artikelnummer, entry);

                                // When the shop-id lookup fails, the fallbacks run in order: first
                                // as a variant, then by a wawi id parsed from parentheses in the
                                // ProductId.
                                if (!UArtikel.UpdateFromShopId(unicorn, shop, art))
                                {
                                    bool found = false;

                                    try
                                    {
                                        VakoArtikel vako = OrderHelpers.CreateArtikel<VakoArtikel>(artikelnummer, entry);

                                        if (UVariant.UpdateForWawi(unicorn, shop, vako))
                                        {
                                            add = true;
                                            item.Artikel.Add(vako);
                                            found = true;
                                        }
                                        else
                                        {
                                            // Keeps the marketplace id on the fallback article, so
                                            // it is identifiable if it ends up being added
                                            // unresolved.
                                            art.ArtikelNummer = artikelnummer;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A failing variant lookup is only logged. found stays
                                        // false, so the parenthesis fallback below still runs.
                                        Log.Warning(e, shop);
                                    }

                                    if (!found)
                                    {
                                        // Example: "Shirt (1234)" gives Substring from the space
                                        // onward, " (1234)" minus its first char, which is
                                        // "(1234)". Removing the parentheses and trimming leaves
                                        // "1234", so WawiId becomes 1234. Text after the closing
                                        // parenthesis, as in "A (12) red", makes Convert.ToInt32
                                        // throw. The outer catch then logs it, and the plain art
                                        // is added.
                                        if (artikelnummer.Contains(" (") && artikelnummer.Contains(")"))
                                        {
                                            try
                                            {
                                                art.WawiId =
                                                    Convert.ToInt32(
                                                        artikelnummer.Substring(artikelnummer.IndexOf(" (") + 1)
                                                            .Replace("(", string.Empty).Replace(")", string.Empty)
                                                            .Trim());
                                                // The wawi id is known to unicorn, so the wawi
                                                // article is loaded and its children are searched
                                                // for one whose ArtikelNummer equals the ProductId.
                                                if (UArtikel.UpdateFromWawiId(unicorn, shop, art))
                                                {
                                                    try
                                                    {
                                                        // Wawi databases below JtlConnector.MinVersion are
                                                        // read through the TArtikel2 table. Newer ones use
                                                        // TArtikel, whose AddChildren takes two extra
                                                        // arguments.
                                                        if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
                                                        {
                                                            var artDb =
                                                                wawi.Select<TArtikel2>()
                                                                    .Where(TArtikel2.Columns.kArtikel, art.WawiId)
                                                                    .ExecuteFirst();

                                                            if (artDb != null)
                                                            {
                                                                // A new, empty dictionary is passed on each call, so
                                                                // nothing is shared between entries. The loop below
                                                                // reads the children from art.VakoArtikel after this
                                                                // call.
                                                                artDb.AddChildren(wawi, unicorn, shop,
                                                                    supportedLanguages,
                                                                    new Dictionary<long, Artikel>(), art,
                                                                    supportedFeatures, shopSettings);
                                                                // When there are no children, add stays false and
                                                                // the parent art is added at the end.
                                                                if (art.VakoArtikel != null)
                                                                {
                                                                    foreach (VakoArtikel vakoArtikel in art.VakoArtikel)
                                                                    {
                                                                        // The match is an exact, case-sensitive string
                                                                        // comparison against the ProductId, and every
                                                                        // matching child is added. If none matches, the
                                                                        // parent art is added instead.
                                                                        if (
                                                                            TextUtils.HasContent(
                                                                                vakoArtikel.ArtikelNummer, false) &&
                                                                            vakoArtikel.ArtikelNummer.Equals(
                                                                                artikelnummer))
                                                                        {
                                                                            add = true;
                                                                            item.Artikel.Add(vakoArtikel);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Same child search as the branch above, against the
                                                            // newer TArtikel table.
                                                            var artDb =
                                                                wawi.Select<TArtikel>()
                                                                    .Where(TArtikel.Columns.kArtikel, art.WawiId)
                                                                    .ExecuteFirst();

                                                            if (artDb != null)
                                                            {
                                                                artDb.AddChildren(wawi, unicorn, shop,
                                                                    supportedLanguages,
                                                                    new Dictionary<long, Artikel>(), art,
                                                                    supportedFeatures, shopSettings, 1, Land.DE);
                                                                if (art.VakoArtikel != null)
                                                                {
                                                                    foreach (VakoArtikel vakoArtikel in art.VakoArtikel)
                                                                    {
                                                                        if (
                                                                            TextUtils.HasContent(
                                                                                vakoArtikel.ArtikelNummer, false) &&
                                                                            vakoArtikel.ArtikelNummer.Equals(
                                                                                artikelnummer))
                                                                        {
                                                                            add = true;
                                                                            item.Artikel.Add(vakoArtikel);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Warning(e, shop);
                                                    }
                                                }
                                                else
                                                {
                                                    // The parsed wawi id is unknown as an article, so it
                                                    // is tried as a variant carrying that WawiId.
                                                    try
                                                    {
                                                        VakoArtikel vako = OrderHelpers.CreateArtikel<VakoArtikel>(artikelnummer, entry);

                                                        vako.WawiId = art.WawiId;
                                                        if (UVariant.UpdateForWawi(unicorn, shop, vako))
                                                        {
                                                            add = true;
                                                            item.Artikel.Add(vako);
                                                        }
                                                        else
                                                        {
                                                            // When the variant lookup also fails, the
                                                            // marketplace id is kept on the plain article that
                                                            // is added at the end.
                                                            art.ArtikelNummer = artikelnummer;
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Warning(e, shop);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Parse errors and failures of the nested steps land
                                                // here and are logged through ReleaseVerbose rather
                                                // than Warning. The plain art is still added
                                                // afterwards.
                                                Log.ReleaseVerbose(e);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The shop-id lookup succeeded, so art.WawiId as it stands now
                                    // selects the wawi row whose children are searched. This
                                    // repeats the version-dependent logic of the parenthesis
                                    // branch.
                                    try
                                    {
                                        if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
                                        {
                                            var artDb =
                                                wawi.Select<TArtikel2>().Where(TArtikel2.Columns.kArtikel, art.WawiId)
                                                    .ExecuteFirst();

                                            if (artDb != null)
                                            {
                                                artDb.AddChildren(wawi, unicorn, shop, supportedLanguages,
                                                    new Dictionary<long, Artikel>(), art, supportedFeatures,
                                                    shopSettings);
                                                if (art.VakoArtikel != null)
                                                {
                                                    foreach (VakoArtikel vakoArtikel in art.VakoArtikel)
                                                    {
                                                        if (
                                                            TextUtils.HasContent(vakoArtikel.ArtikelNummer, false) &&
                                                            vakoArtikel.ArtikelNummer.Equals(artikelnummer))
                                                        {
                                                            add = true;
                                                            item.Artikel.Add(vakoArtikel);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var artDb =
                                                wawi.Select<TArtikel>().Where(TArtikel.Columns.kArtikel, art.WawiId)
                                                    .ExecuteFirst();

                                            if (artDb != null)
                                            {
                                                artDb.AddChildren(wawi, unicorn, shop, supportedLanguages,
                                                    new Dictionary<long, Artikel>(), art, supportedFeatures,
                                                    shopSettings, 1, Land.DE);
                                                if (art.VakoArtikel != null)
                                                {
                                                    foreach (VakoArtikel vakoArtikel in art.VakoArtikel)
                                                    {
                                                        if (
                                                            TextUtils.HasContent(vakoArtikel.ArtikelNummer, false) &&
                                                            vakoArtikel.ArtikelNummer.Equals(artikelnummer))
                                                        {
                                                            add = true;
                                                            item.Artikel.Add(vakoArtikel);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A failure here is logged and leaves add as it was. The
                                        // art is then added unless a child had already been added
                                        // before the exception.
                                        Log.Warning(e, shop);
                                    }
                                }

                                // Guarantees one article per entry when no variant or child was
                                // matched.
                                if (!add)
                                {
                                    item.Artikel.Add(art);
                                }
                            }
                        }
                    }

                    // Only the consignment status decides cancellation. It is upper-cased first,
                    // so "canceled" and "Canceled" both match, while any other spelling or status
                    // leaves Storno unset.
                    if (order.Consignment != null)
                    {
                        var status = order.Consignment.ConsignmentStatus;
                        if (TextUtils.HasContent(status, false) && Equals(status.ToUpper(), "CANCELED"))
                        {
                            item.Storno = new Storno(item, StornoReason.OrderCanceled);
                        }
                    }

                    // Every order is returned, including cancelled orders and orders without
                    // articles.
                    ret.Add(item);
                }
            }

            return ret;
        }
    }


    public class Order
    {
        [XmlElement(ElementName = "orderId")] public string OrderId { get; set; }
        [XmlElement(ElementName = "orderDate")] public string OrderDate { get; set; }

        /// <summary>
        /// Parsed anew on each access from the orderDate text with the fixed format. Being
        /// read-only, it is skipped by XmlSerializer, and the "?? null" does not change the result.
        /// </summary>
        public DateTime? OrderDateParsed
        {
            get { return OrderDate.ParseDate("yyyy-MM-ddTHH:mm:ss") ?? null; }
        }

        [XmlElement(ElementName = "lastModificationDate")]
        public string LastModificationDate { get; set; }

        /// <summary>
        /// Parsed the same way as OrderDateParsed. GetBestellungen does not read it.
        /// </summary>
        public DateTime? LastModificationDateParsed
        {
            get { return LastModificationDate.ParseDate("yyyy-MM-ddTHH:mm:ss") ?? null; }
        }

        [XmlElement(ElementName = "totalPrice")]
        public Price TotalPrice { get; set; }

        [XmlElement(ElementName = "totalDeliveryCosts")]
        public Price TotalDeliveryCosts { get; set; }

        [XmlElement(ElementName = "deliveryMethod")]
        public string DeliveryMethod { get; set; }

        [XmlElement(ElementName = "contactData")]
        public ContactData ContactData { get; set; }

        [XmlElement(ElementName = "deliveryAddress")]
        public Address DeliveryAddress { get; set; }

        [XmlElement(ElementName = "billingAddress")]
        public Address BillingAddress { get; set; }

        [XmlElement(ElementName = "orderEntry")]
        public List<OrderEntry> OrderEntries { get; set; }

        [XmlElement(ElementName = "consignment")]
        public OrderConsignment Consignment { get; set; }
    }

    /// <summary>
    /// Holds the contact part of an order, which is merged into the Kunde built from the billing
    /// address.
    /// </summary>
    public class ContactData
    {
        [XmlElement(ElementName = "customerId")]
        public string CustomerId { get; set; }

        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "phoneNumber")]
        public string PhoneNumber { get; set; }


        /// <summary>
        /// Modifies and returns the same Kunde instance it receives. Null fields overwrite any
        /// values already there, so it must run after the billing-address conversion to take
        /// precedence.
        /// </summary>
        public Kunde ToAnschrift(Kunde kunde)
        {
            kunde.Kundennummer = CustomerId;
            kunde.Email = Email;
            kunde.Telefon = PhoneNumber;
            return kunde;
        }
    }

    /// <summary>
    /// A plain holder for the address elements, used for both the delivery and the billing address.
    /// Only the billing address's CustomerId is read directly, becoming Benutzername.
    /// </summary>
    public class Address
    {
        [XmlElement(ElementName = "customerId")]
        public string CustomerId { get; set; }

        [XmlElement(ElementName = "packstationId")]
        public string PackstationId { get; set; }

        [XmlElement(ElementName = "salutation")]
        public string Salutation { get; set; }

        [XmlElement(ElementName = "firstName")]
        public string FirstName { get; set; }

        [XmlElement(ElementName = "lastName")] public string LastName { get; set; }

        [XmlElement(ElementName = "title")] public string Titel { get; set; }
        [XmlElement(ElementName = "company")] public string Company { get; set; }
        [XmlElement(ElementName = "street")] public string Street { get; set; }

        [XmlElement(ElementName = "houseNumber")]
        public string HouseNumber { get; set; }

        [XmlElement(ElementName = "addressAddition")]
        public string AddressAddition { get; set; }

        [XmlElement(ElementName = "zipCode")] public string ZipCode { get; set; }
        [XmlElement(ElementName = "city")] public string City { get; set; }
        [XmlElement(ElementName = "country")] public string Country { get; set; }
    }

    /// <summary>
    /// productId, meinPaketId and ean are read from the common namespace, while name, quantity and
    /// the prices stay in the orders namespace. A wrong namespace here would leave those properties
    /// null without any error.
    /// </summary>
    public class OrderEntry
    {
        [XmlElement(ElementName = "productId", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string ProductId { get; set; }

        [XmlElement(ElementName = "meinPaketId", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string MeinPaketId { get; set; }

        [XmlElement(ElementName = "ean", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string Ean { get; set; }

        [XmlElement(ElementName = "name")] public string Name { get; set; }
        /// <summary>
        /// Copied to Menge in the noMapping path. In the other paths the entry is passed whole to
        /// OrderHelpers.CreateArtikel.
        /// </summary>
        [XmlElement(ElementName = "quantity")] public long Quantity { get; set; }
        [XmlElement(ElementName = "basePrice")] public Price BasePrice { get; set; }
        [XmlElement(ElementName = "totalPrice")] public Price TotalPrice { get; set; }
    }

    /// <summary>
    /// A monetary amount whose element text is parsed into Value, with the currency read from the
    /// attribute. GetBestellungen converts Value to decimal.
    /// </summary>
    public class Price
    {
        [XmlAttribute(AttributeName = "currency")]
        public string Currency { get; set; }

        [XmlText]
        public string ValueFormatted
        {
            // Always writes two decimals with a dot in invariant culture, so a Value of 3
            // serializes as "3.00".
            get { return Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture); }
            set
            {
                // Parsed with invariant culture, so "12.50" gives 12.5. 0d is passed to
                // CatchParseErrors as the fallback value for text that cannot be parsed.
                Value = value.CatchParseErrors(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture), 0d);
            }
        }

        /// <summary>
        /// Excluded from serialization, so the amount travels only as the formatted element text.
        /// </summary>
        [XmlIgnore] public double Value { get; set; }
    }

    /// <summary>
    /// Of its two fields, GetBestellungen only compares ConsignmentStatus, against CANCELED.
    /// </summary>
    [XmlType(TypeName = "consignment")]
    public class OrderConsignment
    {
        [XmlElement(ElementName = "consignmentId")]
        public string ConsignmentId { get; set; }

        [XmlElement(ElementName = "consignmentStatus")]
        public string ConsignmentStatus { get; set; }
    }
}
