/*
 * Builds the marketplace's auctionUpdate request from a batch of queued product tasks, then
 * settles each task from the server's answer or from a request-level error. Callers queue
 * ResultTask<Artikel> items through AddArtikel. ToXml turns each non-null product into at most one
 * auction element: either a quick price-and-stock update, or a full listing with shipping,
 * payment, categories, variants, attributes and images. While building, ToXml removes from
 * artikelList the products that have no shipping method and the ones sent for deletion instead,
 * and records every sent variant in vakoList. ParseResponse, SetSuccess and OnError therefore work
 * on the tasks left after that pruning. The per-product flags and shipmethodDic are instance
 * fields that are refilled for each product in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Common.Settings.Shops;

namespace Draderel.Marketplace.Hood.Requests
{
    /// <summary>
    /// One instance carries one batch. The tasks in artikelList are resolved by ParseResponse,
    /// SetSuccess or OnError, and the first two clear the list afterwards. vakoList and
    /// AuctionsCount keep growing for as long as the instance is used, because neither is reset in
    /// this class.
    /// </summary>
    class AuctionUpdate : HoodRequest
    {
        /// <summary>
        /// Supplies SupportedZahlungsarten for the payment defaults, keysWithoutDefinedValues and
        /// keysWithDefinedValues for mapping product attributes to dedicated XML elements, and the
        /// Shop under which confirmed variants are saved in ParseResponse. ToXml reads
        /// SupportedZahlungsarten without a null check, so a full (non-quick) build needs a
        /// connector.
        /// </summary>
        private readonly HoodConnector connector;

        public bool success { get; set; }
        public string auctionID { get; set; }
        /// <summary>
        /// Wawi database handed to JtlConnector.HasImage. Only the main-article images it accepts
        /// are considered for the images element.
        /// </summary>
        public DatabaseConnector Wawi { get; set; }
        public UShop shop { get; set; }
        /// <summary>
        /// Database for SettingsConnector.LoadSettings and for the UVariant and UArtikel calls.
        /// Every ToXml run needs it, quick or not, because the shop settings are loaded before the
        /// product loop starts.
        /// </summary>
        public DatabaseConnector unicorn { get; set; }
        /// <summary>
        /// When true, ToXml sends only auctionID, auctionMode, salesTax, priceBuyNow and quantity
        /// per product. It skips per-product settings, shipping, payment, variants and images, so
        /// in quick mode no product is dropped for lacking a shipping group.
        /// </summary>
        public bool quick { get; set; }
        /// <summary>
        /// Supplies VersandKlassenMapping, which turns an article's VersandKlasse into a shipping
        /// group number, with "6" as the default. A full build reads it whenever a product ends up
        /// with fewer than two shipping methods.
        /// </summary>
        public MarketplaceSettings marketplaceSettings { get; set; }

        /// <summary>
        /// Mapped to autoRenew for every product of a full build: true sends "yes", false sends
        /// "no".
        /// </summary>
        private bool renew = false;

        bool useSecondCategory = false;
        string category = "";
        /// <summary>
        /// Text for category2ID. It is written only when UseSecondCategory is set and the text has
        /// content. The element itself is appended only when the product has at least two
        /// categories.
        /// </summary>
        string category2 = "";

        /// <summary>
        /// Listing feature flags. In a full build each true flag adds its feature element with the
        /// text "yes", and a false flag leaves the element out entirely.
        /// </summary>
        bool useBold = false;
        bool useBackground = false;
        bool useGallery = false;
        bool useCategory = false;
        bool useXXLImage = false;
        bool useHomepage = false;
        bool useHomepageImage = false;
        /// <summary>
        /// Payment flags. In a full build each true flag adds one option element to payOptions. The
        /// values are set per product, first from the shop's payment settings and then from the
        /// product's function attributes.
        /// </summary>
        bool usewireTransfer = false;
        bool usecashOnDelivery = false;
        bool usecash = false;
        bool useescrow = false;
        bool useseeDescription = false;
        bool useclickAndBuy = false;
        bool usepayPal = false;
        bool usemoneyBookers = false;
        bool usemoneyBookersEscrow = false;
        bool useinvoice = false;
        bool useBillSAFE = false;
        bool useSofortueberweisung = false;

        /// <summary>
        /// Tasks to send. ToXml iterates a copy of this list and removes a task when its product is
        /// dropped or sent for deletion. The response handlers then resolve whatever is left.
        /// </summary>
        public List<ResultTask<Artikel>> artikelList = new List<ResultTask<Artikel>>();
        /// <summary>
        /// Backing value of IfIsSoldOut; it holds "hide" until it is set.
        /// </summary>
        private string ifIsSoldOutOption = "hide";
        /// <summary>
        /// Every variant written as a productOption during ToXml, across all products of the batch.
        /// ParseResponse picks out the variants belonging to each confirmed product and saves them.
        /// </summary>
        private List<VakoArtikel> vakoList = new List<VakoArtikel>();
        /// <summary>
        /// Shipping methods of the product currently being built, keyed by method name and mapped
        /// to a price. Keys such as "pickup_nat" or the shipping group keys carry a region suffix
        /// (_nat, _eu, _at, _ch, _int), which the free-shipping thresholds match on by substring.
        /// </summary>
        public Dictionary<string, double> shipmethodDic = new Dictionary<string, double>();

        /// <summary>
        /// Passed to ArtikelBildUploadTask when a variant image has no URL yet but carries image
        /// data.
        /// </summary>
        public string licencekey;

        /// <summary>
        /// Keeps the connector. Every other input arrives through properties and AddArtikel before
        /// ToXml runs.
        /// </summary>
        public AuctionUpdate(HoodConnector connector) : base()
        {
            this.connector = connector;
        }

        /// <summary>
        /// These payment properties only change the backing flags. In a full build ToXml overwrites
        /// every one of them for each product from settings and attributes, so a value set here is
        /// replaced before payOptions is built.
        /// </summary>
        public bool WireTransfer
        {
            get { return this.usewireTransfer; }
            set { this.usewireTransfer = value; }
        }
        public bool CashOnDelivery
        {
            get { return this.usecashOnDelivery; }
            set { this.usecashOnDelivery = value; }
        }
        public bool Cash
        {
            get { return false; }
            set { this.usecash = value; }
        }
        public bool Escrow
        {
            get { return this.useescrow; }
            set { this.useescrow = value; }
        }
        public bool SeeDescription
        {
            get { return this.useseeDescription; }
            set { this.useseeDescription = value; }
        }
        public bool ClickAndBuy
        {
            get { return this.useclickAndBuy; }
            set { this.useclickAndBuy = value; }
        }
        public bool PayPal
        {
            get { return this.usepayPal; }
            set { this.usepayPal = value; }
        }
        public bool MoneyBookers
        {
            get { return this.usemoneyBookers; }
            set { this.usemoneyBookers = value; }
        }
        public bool MoneyBookersEscrow
        {
            get { return this.usemoneyBookersEscrow; }
            set { this.usemoneyBookersEscrow = value; }
        }
        /// <summary>
        /// Function name for this request, as exposed to the HoodRequest base class.
        /// </summary>
        public override string FunctionName
        {
            get { return "auctionUpdate"; }
        }

        /// <summary>
        /// Raised by one for each auction element added in ToXml and never reset there, so it
        /// counts across repeated builds of the same instance.
        /// </summary>
        public int AuctionsCount { get; set; }

        /// <summary>
        /// Queues a task without checking for duplicates. Adding the same task twice yields two
        /// auction elements and two resolutions with the same ShopId.
        /// </summary>
        public void AddArtikel(ResultTask<Artikel> artikel)
        {
            this.artikelList.Add(artikel);
        }

        /// <summary>
        /// Stores a sold-out mode. The ifIsSoldOut element that ToXml writes is derived from each
        /// product's StockPolicy instead.
        /// </summary>
        public string IfIsSoldOut
        {
            get
            {
                return this.ifIsSoldOutOption;
            }
            set
            {
                this.ifIsSoldOutOption = value;
            }
        }

        /// <summary>
        /// Backing text for Category. ToXml takes categoryID from artikel.PortalId rather than from
        /// this value.
        /// </summary>
        public string Category
        {
            get { return this.category; }
            set { this.category = value; }
        }
        public string Category2
        {
            get { return this.category2; }
            set { this.category2 = value; }
        }

        public bool Renew { get { return this.renew; } set { this.renew = value; } }
        public bool UseSecondCategory { get { return this.useSecondCategory; } set { this.useSecondCategory = value; } }

        /// <summary>
        /// Flags for bold title, background colour, gallery, category, XXL image, homepage and
        /// homepage image. Each one feeds the feature element of the same topic in ToXml.
        /// </summary>
        public bool UseBold { get { return this.useBold; } set { this.useBold = value; } }
        public bool UseBackground { get { return this.useBackground; } set { this.useBackground = value; } }
        public bool UseGallery { get { return this.useGallery; } set { this.useGallery = value; } }
        public bool UseCategory { get { return this.useCategory; } set { this.useCategory = value; } }
        public bool UseXXLImage { get { return this.useXXLImage; } set { this.useXXLImage = value; } }
        public bool UseHomepage { get { return this.useHomepage; } set { this.useHomepage = value; } }
        public bool UseHomepageImage { get { return this.useHomepageImage; } set { this.useHomepageImage = value; } }

        /// <summary>
        /// Builds the request document. For each product it creates an auction element with
        /// children in a fixed order, appends it to auctions and counts it in AuctionsCount. An
        /// ItemException from any product aborts the whole build. Any other exception drops only
        /// that product, and its task stays in artikelList. A product without any shipping method
        /// is dropped before its listing fields are built, so shipping is resolved first.
        /// </summary>
        protected override XmlDocument ToXml(UShop shop)
        {

            // Outer container from the HoodRequest base. The auctions element collected below is
            // attached to it only after the loop, and the container then goes into basisContainer,
            // which is the document returned.
            XmlElement pc = this.CreateApiContainer();

            XmlElement auctions = basisContainer.CreateElement("auctions");

            // Shop-level settings. ZahlungsartEinstellungen feeds the payment defaults, and
            // ShopInsteadOfTrigger filters variants by shop.
            var shopSettings = SettingsConnector.LoadSettings(this.unicorn, shop);
            // The same settings read as HoodShopSettings. They give ShopMode and the per-region
            // free-shipping thresholds used for every product of the batch.
            var hoodShopSetting = SettingsConnector.LoadSettings(this.unicorn, shop).To<HoodShopSettings>();

            // Iterates a snapshot because products dropped for missing shipping, or sent for
            // deletion, are removed from artikelList inside the loop. Removing items from the list
            // being enumerated would make the next iteration throw InvalidOperationException.
            foreach (var task in this.artikelList.ToList())
            {
                // task.Item is the product to send; the task itself is the object that gets
                // resolved or removed.
                var artikel = task.Item;

                // A task without an item is only logged and adds no auction element.
                if (artikel != null)
                {
                    // Start value of the image limit used further down: 15 in ShopProducts mode, 5
                    // in DefaultListing mode and 2 otherwise. In ShopProducts mode the limit grows
                    // by one per productOption, and it is capped at 100 before images are added. A
                    // ShopProducts product with four options may therefore send up to 19 images.
                    var productOptionsStock = (hoodShopSetting.ShopMode == HoodShopSettings.ShopModeEnum.ShopProducts) ? 15 : ((hoodShopSetting.ShopMode == HoodShopSettings.ShopModeEnum.DefaultListing) ? 5 : 2);
                    try
                    {

                        // auctionID carries the product's shop ID. ParseResponse matches
                        // confirmations and errors against this same ID. auctionMode is fixed to
                        // "shopProduct".
                        XmlElement auction = basisContainer.CreateElement("auction");
                        XmlElement auctionID = basisContainer.CreateElement("auctionID");
                        auctionID.InnerText = artikel.ShopId;
                        XmlElement auctionMode = basisContainer.CreateElement("auctionMode");
                        auctionMode.InnerText = "shopProduct";
                        XmlElement quantity = basisContainer.CreateElement("quantity");
                        // Stock is rounded down to whole units, so 7.8 is sent as "7". Like the
                        // other format strings here, ToString uses the current thread culture for
                        // the number.
                        quantity.InnerText = Math.Floor(artikel.Lagerbestand).ToString("0");
                        XmlElement priceBuyNow = basisContainer.CreateElement("priceBuyNow");
                        // The normal price is the default buy-now price. The reduced price just
                        // below may replace it, and in the single-option variant case the
                        // variant's price replaces it later.
                        priceBuyNow.InnerText = artikel.Preis.ToString("0.00");

                        // The reduced price wins only when it is above zero and more than one cent
                        // below the normal price. Example: Preis 20.00 with PreisReduziert 17.50
                        // sends 17.50. PreisReduziert 19.995 is not below 19.99, so 20.00 is sent.
                        if ((double)artikel.PreisReduziert > 0 && (double)artikel.PreisReduziert < ((double)artikel.Preis - 0.01))
                            priceBuyNow.InnerText = artikel.PreisReduziert.ToString("0.00");

                        XmlElement salesTax = basisContainer.CreateElement("salesTax");
                        // Tax rate with two decimals: a Satz of 19 becomes "19.00". These first
                        // three children are the same in quick and full auctions.
                        salesTax.InnerText = artikel.MwSt.Satz.ToString("0.00");

                        auction.AppendChild(auctionID);
                        auction.AppendChild(auctionMode);
                        auction.AppendChild(salesTax);

                        // Full build: everything up to the matching else applies. A quick build
                        // adds only priceBuyNow and quantity.
                        if (!this.quick)
                        {
                            // Settings for this particular product. Its VersandkostenGroup is the
                            // first source of shipping methods and prices.
                            var artikelSettings = SettingsConnector.LoadSettings(this.unicorn, shop, artikel);

                            // The flags and shipmethodDic are fields, so values from the
                            // previous product in artikelList would carry over. They are reset
                            // here before each product's settings and attributes are applied.
                            // useCategory and useSecondCategory are not reset and keep the values
                            // set through their properties.
                            this.shipmethodDic.Clear();
                            this.useBold = false;
                            this.useBackground = false;
                            this.useGallery = false;
                            this.useXXLImage = false;
                            this.useHomepage = false;
                            this.useHomepageImage = false;
                            this.usewireTransfer = false;
                            this.usecashOnDelivery = false;
                            this.usecash = false;
                            this.useescrow = false;
                            this.useseeDescription = false;
                            this.useclickAndBuy = false;
                            this.usepayPal = false;
                            this.usemoneyBookers = false;
                            this.usemoneyBookersEscrow = false;
                            this.useinvoice = false;
                            this.useBillSAFE = false;
                            this.useSofortueberweisung = false;

                            // For each payment type the connector supports, the last matching
                            // entry in the shop's ZahlungsartEinstellungen decides. With no
                            // matching entry, a new ZahlungsartEinstellung for that type is used,
                            // so Aktiv keeps the default that type starts with. A null settings
                            // list is treated as empty.
                            foreach (var supported in connector.SupportedZahlungsarten)
                            {
                                var regelungszahlart = new ZahlungsartEinstellung { Zahlungsart = supported };
                                foreach (var zahlungsartEinstellung in shopSettings.ZahlungsartEinstellungen ?? new List<ZahlungsartEinstellung>())
                                {
                                    if (zahlungsartEinstellung.Zahlungsart == supported)
                                    {
                                        regelungszahlart = zahlungsartEinstellung;
                                    }
                                }

                                // Maps payment types to flags; OnlinePayment drives the payPal
                                // flag. A supported type without a case changes no flag. In this
                                // loop moneyBookersEscrow and cash are not set at all; only the
                                // attributes below can set them.
                                switch (supported)
                                {
                                    case Zahlungsart.BankTransfer:
                                        this.usewireTransfer = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.CashOnDelivery:
                                        this.usecashOnDelivery = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.Escrow:
                                        this.useescrow = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.SeeDescription:
                                        this.useseeDescription = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.ClickAndBuy:
                                        this.useclickAndBuy = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.OnlinePayment:
                                        this.usepayPal = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.MoneyBookers:
                                        this.usemoneyBookers = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.Invoice:
                                        this.useinvoice = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.BillSAFE:
                                        this.useBillSAFE = regelungszahlart.Aktiv;
                                        break;
                                    case Zahlungsart.Sofort:
                                        this.useSofortueberweisung = regelungszahlart.Aktiv;
                                        break;
                                }
                            }

                            // Function attributes override the settings for this product. Keys are
                            // compared case-sensitively against lowercase names, while values are
                            // lower-cased first, so "Ja" and "JA" both count as "ja". Example:
                            // paypal = "Ja" turns the payPal flag on even if OnlinePayment is
                            // inactive in the shop settings, and paypal = "nein" turns it off even
                            // if it is active.
                            foreach (var attr in artikel.FunktionsAttribute)
                            {
                                if (attr.Value != null && attr.Value.HasContent() && attr.Value.ToLower().Equals("ja"))
                                {
                                    if (attr.Key.Equals("wiretransfer"))
                                        this.usewireTransfer = true;
                                    if (attr.Key.Equals("cashondelivery"))
                                        this.usecashOnDelivery = true;
                                    if (attr.Key.Equals("cash"))
                                        this.usecash = true;
                                    if (attr.Key.Equals("escrow"))
                                        this.useescrow = true;
                                    if (attr.Key.Equals("seedescription"))
                                        this.useseeDescription = true;
                                    if (attr.Key.Equals("clickandbuy"))
                                        this.useclickAndBuy = true;
                                    if (attr.Key.Equals("paypal"))
                                        this.usepayPal = true;
                                    if (attr.Key.Equals("moneybookers"))
                                        this.usemoneyBookers = true;
                                    if (attr.Key.Equals("moneybookersescrow"))
                                        this.usemoneyBookersEscrow = true;
                                    if (attr.Key.Equals("invoice"))
                                        this.useinvoice = true;
                                    if (attr.Key.Equals("billsafe"))
                                        this.useBillSAFE = true;
                                    if (attr.Key.Equals("sofortueberweisung") || attr.Key.Equals("sofortüberweisung"))
                                        this.useSofortueberweisung = true;
                                    // pickup_nat = "ja" adds a pickup method. The 1.00 stored with
                                    // it never reaches the XML, because the shipmethods loop
                                    // writes "yes" for this key. It still counts as one entry in
                                    // the fewer-than-two checks below.
                                    if (attr.Key.Equals("pickup_nat"))
                                        this.shipmethodDic.Add("pickup_nat", 1.00);
                                }

                                // A "nein" value switches the named flag off. Besides the payment
                                // keys it covers fett, hervorheben, galerie, xxlbild,
                                // homepagebenutzen and homepagebildbenutzen, and for pickup_nat it
                                // removes the pickup method again.
                                if (attr.Value != null && attr.Value.HasContent() && attr.Value.ToLower().Equals("nein"))
                                {
                                    if (attr.Key.Equals("fett"))
                                        this.useBold = false;
                                    if (attr.Key.Equals("hervorheben"))
                                        this.useBackground = false;
                                    if (attr.Key.Equals("galerie"))
                                        this.useGallery = false;
                                    if (attr.Key.Equals("xxlbild"))
                                        this.useXXLImage = false;
                                    if (attr.Key.Equals("homepagebenutzen"))
                                        this.useHomepage = false;
                                    if (attr.Key.Equals("homepagebildbenutzen"))
                                        this.useHomepageImage = false;
                                    if (attr.Key.Equals("wiretransfer"))
                                        this.usewireTransfer = false;
                                    if (attr.Key.Equals("cashondelivery"))
                                        this.usecashOnDelivery = false;
                                    if (attr.Key.Equals("cash"))
                                        this.usecash = false;
                                    if (attr.Key.Equals("escrow"))
                                        this.useescrow = false;
                                    if (attr.Key.Equals("seedescription"))
                                        this.useseeDescription = false;
                                    if (attr.Key.Equals("clickandbuy"))
                                        this.useclickAndBuy = false;
                                    if (attr.Key.Equals("paypal"))
                                        this.usepayPal = false;
                                    if (attr.Key.Equals("moneybookers"))
                                        this.usemoneyBookers = false;
                                    if (attr.Key.Equals("moneybookersescrow"))
                                        this.usemoneyBookersEscrow = false;
                                    if (attr.Key.Equals("invoice"))
                                        this.useinvoice = false;
                                    if (attr.Key.Equals("billsafe"))
                                        this.useBillSAFE = false;
                                    if (attr.Key.Equals("sofortueberweisung") || attr.Key.Equals("sofortüberweisung"))
                                        this.useSofortueberweisung = false;
                                    if (attr.Key.Equals("pickup_nat") && this.shipmethodDic.ContainsKey("pickup_nat"))
                                        this.shipmethodDic.Remove("pickup_nat");
                                }
                            }

                            // Price that the free-shipping thresholds and listPrice compare
                            // against. It is the reduced price when that passes the same
                            // more-than-one-cent rule as priceBuyNow, and Preis otherwise.
                            var nettoPreis = Convert.ToDouble(artikel.Preis);
                            if ((double)artikel.PreisReduziert > 0 && (double)artikel.PreisReduziert < ((double)artikel.Preis - 0.01))
                                nettoPreis = Convert.ToDouble(artikel.PreisReduziert);
                            // Each shipping group entry is copied with its price, or with 0 when a
                            // free-shipping threshold applies. A threshold counts only when it is
                            // above zero and only for keys containing its region suffix. It
                            // applies when nettoPreis is above it or within 0.0001 of it. Example:
                            // with ShippingCostFreeNat 50, a "_nat" entry priced 4.90 stays 4.90
                            // at nettoPreis 49.99 and becomes 0 at 50.00.
                            foreach (var item in artikelSettings.VersandkostenGroup)
                            {
                                try
                                {
                                    double preis = item.Value;
                                    if (hoodShopSetting.ShippingCostFreeNat > 0 && item.Key.Contains("_nat"))
                                    {
                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeNat || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeNat, 0.0001))
                                            preis = 0;
                                    }
                                    if (hoodShopSetting.ShippingCostFreeEu > 0 && item.Key.Contains("_eu"))
                                    {
                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeEu || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeEu, 0.0001))
                                            preis = 0;
                                    }
                                    if (hoodShopSetting.ShippingCostFreeAt > 0 && item.Key.Contains("_at"))
                                    {
                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeAt || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeAt, 0.0001))
                                            preis = 0;
                                    }
                                    if (hoodShopSetting.ShippingCostFreeCh > 0 && item.Key.Contains("_ch"))
                                    {
                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeCh || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeCh, 0.0001))
                                            preis = 0;
                                    }
                                    if (hoodShopSetting.ShippingCostFreeInt > 0 && item.Key.Contains("_int"))
                                    {
                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeInt || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeInt, 0.0001))
                                            preis = 0;
                                    }

                                    // Dictionary.Add throws when the key is already present, for
                                    // example pickup_nat added from an attribute. The empty catch
                                    // swallows that, so the entry added first keeps its price.
                                    shipmethodDic.Add(item.Key, preis);
                                }
                                catch
                                {

                                }
                            }

                            // First fallback, used when the product has fewer than two shipping
                            // methods, for instance none or only pickup_nat. It runs when the
                            // product names a group through a versandgruppe or versandkostengruppe
                            // function attribute, or when VersandKlassenMapping maps its
                            // VersandKlasse to a number below 6. The mapping's default, "6", does
                            // not qualify.
                            if (this.shipmethodDic.Count < 2)
                            {
                                if(
                                    artikel.FunktionsAttribute != null && (
                                    artikel.FunktionsAttribute.ContainsKey("versandgruppe")
                                    || artikel.FunktionsAttribute.ContainsKey("versandkostengruppe")
                                    )
                                    || Convert.ToInt32(this.marketplaceSettings.VersandKlassenMapping.Get(artikel.VersandKlasse, "6")) < 6
                                    )
                                {
                                    try
                                    {
                                        var dummy = new Artikel();
                                        // The group number becomes a negative WawiId on a
                                        // placeholder Artikel. versandgruppe is preferred over
                                        // versandkostengruppe, which is preferred over the mapped
                                        // VersandKlasse. Example: versandgruppe "3" gives WawiId
                                        // -3. A value that is not a number throws, and the catch
                                        // below skips the whole fallback.
                                        dummy.WawiId = -1 * Convert.ToInt32(artikel.FunktionsAttribute.Get("versandgruppe", artikel.FunktionsAttribute.Get("versandkostengruppe",  this.marketplaceSettings.VersandKlassenMapping.Get(artikel.VersandKlasse, "6"))));
                                        // Only groups 1 to 5 are looked up. WawiId -3 passes,
                                        // while group "7" (WawiId -7) or group "0" (WawiId 0)
                                        // loads nothing.
                                        if (dummy.WawiId >= -5 && dummy.WawiId < 0)
                                        {
                                            // Settings loaded for the placeholder article. Their
                                            // VersandkostenGroup entries go through the same
                                            // free-shipping rule and are added next to the
                                            // product's own entries, without replacing existing
                                            // keys.
                                            var shopsettings = SettingsConnector.LoadSettings(this.unicorn, shop, dummy);
                                            foreach (var item in shopsettings.VersandkostenGroup)
                                            {
                                                try
                                                {
                                                    var preis = item.Value;
                                                    if (hoodShopSetting.ShippingCostFreeNat > 0 && item.Key.Contains("_nat"))
                                                    {
                                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeNat || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeNat, 0.0001))
                                                            preis = 0;
                                                    }
                                                    if (hoodShopSetting.ShippingCostFreeEu > 0 && item.Key.Contains("_eu"))
                                                    {
                                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeEu || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeEu, 0.0001))
                                                            preis = 0;
                                                    }
                                                    if (hoodShopSetting.ShippingCostFreeAt > 0 && item.Key.Contains("_at"))
                                                    {
                                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeAt || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeAt, 0.0001))
                                                            preis = 0;
                                                    }
                                                    if (hoodShopSetting.ShippingCostFreeCh > 0 && item.Key.Contains("_ch"))
                                                    {
                                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeCh || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeCh, 0.0001))
                                                            preis = 0;
                                                    }
                                                    if (hoodShopSetting.ShippingCostFreeInt > 0 && item.Key.Contains("_int"))
                                                    {
                                                        if (nettoPreis > hoodShopSetting.ShippingCostFreeInt || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeInt, 0.0001))
                                                            preis = 0;
                                                    }
                                                    this.shipmethodDic.Add(item.Key, preis);
                                                }
                                                catch
                                                {
                                                    
                                                }
                                            }
                                        }
                                    }
                                    catch(Exception E) { }
                                }
                            }
                            // Second fallback, used when there are still fewer than two methods.
                            // The shipping groups of the placeholder with WawiId -1 are added
                            // under the same rules, and entries that already exist are kept.
                            if (this.shipmethodDic.Count < 2)
                            {
                                var versandArtikel = new Artikel();
                                versandArtikel.WawiId = -1;
                                var shopsettings = SettingsConnector.LoadSettings(this.unicorn, shop, versandArtikel);

                                foreach (var item in shopsettings.VersandkostenGroup)
                                {
                                    try
                                    {
                                        var preis = item.Value;
                                        if (hoodShopSetting.ShippingCostFreeNat > 0 && item.Key.Contains("_nat"))
                                        {
                                            if (nettoPreis > hoodShopSetting.ShippingCostFreeNat || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeNat, 0.0001))
                                                preis = 0;
                                        }
                                        if (hoodShopSetting.ShippingCostFreeEu > 0 && item.Key.Contains("_eu"))
                                        {
                                            if (nettoPreis > hoodShopSetting.ShippingCostFreeEu || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeEu, 0.0001))
                                                preis = 0;
                                        }
                                        if (hoodShopSetting.ShippingCostFreeAt > 0 && item.Key.Contains("_at"))
                                        {
                                            if (nettoPreis > hoodShopSetting.ShippingCostFreeAt || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeAt, 0.0001))
                                                preis = 0;
                                        }
                                        if (hoodShopSetting.ShippingCostFreeCh > 0 && item.Key.Contains("_ch"))
                                        {
                                            if (nettoPreis > hoodShopSetting.ShippingCostFreeCh || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeCh, 0.0001))
                                                preis = 0;
                                        }
                                        if (hoodShopSetting.ShippingCostFreeInt > 0 && item.Key.Contains("_int"))
                                        {
                                            if (nettoPreis > hoodShopSetting.ShippingCostFreeInt || MathUtils.IsApproximatelyEqual(nettoPreis, hoodShopSetting.ShippingCostFreeInt, 0.0001))
                                                preis = 0;
                                        }
                                        this.shipmethodDic.Add(item.Key, preis);
                                    }
                                    catch
                                    {
                                        
                                    }
                                }
                            }

                            // A product with no shipping method at all is failed on its own task
                            // and taken out of the request and its task list, so no later answer
                            // reports it again. The other products continue.
                            if (this.shipmethodDic.Count == 0)
                            {
                                Log.Warning("No Shipping group was found!", shop);
                                task.OnError(ItemError.Artikel.Allgemeines.ShippingGroupIsMissing.ToList());
                                this.artikelList.Remove(task);
                                continue;
                            }

                            // categoryID comes from the product's PortalId; the prodCatID elements
                            // further down carry the shop categories.
                            XmlElement categoryID = basisContainer.CreateElement("categoryID");
                            categoryID.InnerText = artikel.PortalId;

                            XmlElement auctionName = basisContainer.CreateElement("auctionName");
                            // Title in a CDATA section, cut to 75 with Points.Dots. The
                            // single-option variant case below replaces this element with one that
                            // adds the option text.
                            XmlNode auctionNameNode = basisContainer.CreateCDataSection(artikel.Name.Cut(75, Points.Dots, true));
                            auctionName.AppendChild(auctionNameNode);

                            // The subtitle is built only when the untertitel function attribute
                            // has content, and it is cut to 79. Otherwise it stays null and is
                            // left out.
                            XmlElement auctionNameSubTitle = null;
                            try
                            {
                                if (artikel.FunktionsAttribute != null &&
                                    artikel.FunktionsAttribute.ContainsKey("untertitel") && artikel.FunktionsAttribute["untertitel"].HasContent())
                                {
                                    auctionNameSubTitle = basisContainer.CreateElement("auctionNameSubTitle");
                                    XmlNode auctionNameSubTitleNode = basisContainer.CreateCDataSection(artikel.FunktionsAttribute["untertitel"].Cut(79, Points.Dots, true));
                                    auctionNameSubTitle.AppendChild(auctionNameSubTitleNode);
                                }
                            }
                            catch { }

                            XmlElement condition = basisContainer.CreateElement("condition");
                            // Condition mapping. gut, PreOwned_based_on_EN15194 and
                            // verpackungschaden all send "usedGood", and any value without a case
                            // falls back to "new".
                            switch (artikel.Condition)
                            {
                                case Condition.neu:
                                    condition.InnerText = "new";
                                    break;
                                case Condition.wieNeu:
                                    condition.InnerText = "likeNew";
                                    break;
                                case Condition.sehrGut:
                                    condition.InnerText = "veryGood";
                                    break;
                                case Condition.gut:
                                case Condition.PreOwned_based_on_EN15194:
                                case Condition.verpackungschaden:
                                    condition.InnerText = "usedGood";
                                    break;
                                case Condition.akzeptabel:
                                    condition.InnerText = "acceptable";
                                    break;
                                case Condition.überholt:
                                    condition.InnerText = "refurbished";
                                    break;
                                case Condition.defekt:
                                    condition.InnerText = "defect";
                                    break;
                                default:
                                    condition.InnerText = "new";
                                    break;
                            }

                            XmlElement description = basisContainer.CreateElement("description");
                            // An empty description is replaced by Constants.BeschreibungFolgtLong.
                            // Any text under 80 characters gets Constants.BeschreibungFolgtMiddle
                            // appended after two line breaks.
                            var beschreibung = (!artikel.Beschreibung.HasContent()) ? Constants.BeschreibungFolgtLong : artikel.Beschreibung;
                            if (beschreibung.Length < 80)
                            {
                                beschreibung = beschreibung + "<br><br>" + Constants.BeschreibungFolgtMiddle;
                            }
                            // Random.Next(0, 10) returns a value from 0 to 9, so zero to nine
                            // spaces are appended. The description of two builds of the same
                            // product can therefore differ in trailing spaces.
                            int rndLen = (new Random()).Next(0, 10);
                            for (var i = 0; i < rndLen; ++i)
                            {
                                beschreibung += " ";
                            }
                            // Texts longer than 63989 characters are cut to their first 63988; a
                            // text of exactly 63989 characters is left as is. The same cut is
                            // applied again after the single-option notice is prepended.
                            if (beschreibung.Length > 63989)
                            {
                                beschreibung = beschreibung.Substring(0, 63988);
                            }
                            XmlNode descriptionNode = basisContainer.CreateCDataSection(beschreibung);
                            description.AppendChild(descriptionNode);

                            // The start date is today as dd.MM.yyyy, and the start time is the
                            // current local time. Both are taken when the product is built.
                            XmlElement startdate = basisContainer.CreateElement("startDate");
                            startdate.InnerText = DateTime.Today.ToString("dd.MM.yyyy");
                            XmlElement starttime = basisContainer.CreateElement("startTime");
                            // "HH" is the 24-hour clock, so 14:05 is sent as "14:05".
                            starttime.InnerText = DateTime.Now.ToString("HH:mm");
                            XmlElement durationInDays = basisContainer.CreateElement("durationInDays");
                            // Fixed run time of 14 days for every product.
                            durationInDays.InnerText = "14";
                            XmlElement autoRenew = basisContainer.CreateElement("autoRenew");
                            autoRenew.InnerText = (this.renew) ? "yes" : "no";

                            // unitSet records that the main article's base price unit was mapped.
                            // skippedSet records that a variant's unit was used for packagingUnit
                            // because the main article had none. Both decide below whether
                            // packagingSize and packagingUnit are appended.
                            XmlElement packagingSize = basisContainer.CreateElement("packagingSize");
                            XmlElement packagingUnit = basisContainer.CreateElement("packagingUnit");
                            bool unitSet = false;
                            bool skippedSet = false;
                            // Base-price units are mapped to the marketplace's unit codes. km, cm,
                            // mm and dm are sent as "m" with a volume factor. Example: 500 mm become
                            // 500 × 0.001 = 0.5 "m", and 25 cm become 0.25 "m". Units without a
                            // case leave packagingSize unset.
                            if (artikel.Grundpreis != null)
                            {
                                var grundpreisUnit = string.Empty;

                                // The factor stays 1.0 unless a length unit below is converted to
                                // "m".
                                double packagingFactor = 1.0;

                                switch (artikel.Grundpreis.Unit)
                                {
                                    case Common.Enums.Unit.Gramm:
                                        grundpreisUnit = "g";
                                        break;
                                    case Common.Enums.Unit.KiloGramm:
                                        grundpreisUnit = "kg";
                                        break;
                                    case Common.Enums.Unit.KubikMeter:
                                        grundpreisUnit = "cqm";
                                        break;
                                    case Common.Enums.Unit.Liter:
                                        grundpreisUnit = "l";
                                        break;
                                    case Common.Enums.Unit.KiloMeter:
                                        grundpreisUnit = "m";
                                        packagingFactor = 1000.0;
                                        break;
                                    case Common.Enums.Unit.ZentiMeter:
                                        grundpreisUnit = "m";
                                        packagingFactor = 0.01;
                                        break;
                                    case Common.Enums.Unit.Milliliter:
                                        grundpreisUnit = "ml";
                                        break;
                                    case Common.Enums.Unit.MilliMeter:
                                        grundpreisUnit = "m";
                                        packagingFactor = 0.001;
                                        break;
                                    case Common.Enums.Unit.QuadratMeter:
                                        grundpreisUnit = "qm";
                                        break;
                                    case Common.Enums.Unit.Dezimeter:
                                        grundpreisUnit = "m";
                                        packagingFactor = 0.1;
                                        break;
                                    case Common.Enums.Unit.Stück:
                                        grundpreisUnit = "Stk";
                                        break;
                                }

                                // Only mapped units fill the elements. A Grundpreis whose unit has
                                // no case leaves both elements empty and unitSet false.
                                if (grundpreisUnit.HasContent())
                                {
                                    // The volume is scaled by the unit factor. For example, Volume
                                    // 2 with KiloMeter sends 2 × 1000 = 2000 with the unit "m".
                                    packagingSize.InnerText = TextUtils.ShrinkDecimalToString(artikel.Grundpreis.Volume * packagingFactor);
                                    packagingUnit.InnerText = grundpreisUnit;
                                    unitSet = true;
                                }
                            }

                            // category2ID gets text only when a second category is in use and
                            // Category2 has content.
                            XmlElement category2ID = basisContainer.CreateElement("category2ID");
                            if (this.useSecondCategory && this.category2.HasContent())
                                category2ID.InnerText = this.category2;


                            // Feature elements are created for every product, but they get "yes"
                            // and are appended only when their flag is true.
                            XmlElement featureBold = basisContainer.CreateElement("featureBoldTitle");
                            if (useBold)
                                featureBold.InnerText = "yes";

                            XmlElement featureBackGroundColor = basisContainer.CreateElement("featureBackGroundColor");
                            if (useBackground)
                                featureBackGroundColor.InnerText = "yes";

                            XmlElement featureGallery = basisContainer.CreateElement("featureGallery");
                            if (useGallery)
                                featureGallery.InnerText = "yes";

                            XmlElement featureCategory = basisContainer.CreateElement("featureCategory");
                            if (useCategory)
                                featureCategory.InnerText = "yes";

                            XmlElement featureHomePage = basisContainer.CreateElement("featureHomePage");
                            if (useHomepage)
                                featureHomePage.InnerText = "yes";

                            XmlElement featureHomePageImage = basisContainer.CreateElement("featureHomePageImage");
                            if (useHomepageImage)
                                featureHomePageImage.InnerText = "yes";

                            XmlElement featureXXLImage = basisContainer.CreateElement("featureXXLImage");
                            if (useXXLImage)
                                featureXXLImage.InnerText = "yes";

                            XmlElement prodCatID = basisContainer.CreateElement("prodCatID");
                            XmlElement prodCatID2 = basisContainer.CreateElement("prodCatID2");
                            XmlElement prodCatID3 = basisContainer.CreateElement("prodCatID3");
                            // Up to three categories are filled from the product's own categories
                            // that have a shop ID and are Uploaded. If none qualify, the parents are
                            // tried, then the grandparents, then the great-grandparents. Each
                            // level runs only while nothing has been found yet.
                            int catCount = 0;
                            foreach (var kat in artikel.Kategorien)
                            {
                                // Slots are filled in the order of artikel.Kategorien, taking
                                // categories that have a shop ID and the Uploaded status. The
                                // first such category goes to prodCatID, the second to prodCatID2
                                // and the third to prodCatID3.
                                if (kat.ShopId.HasContent() && kat.Status == StatusValue.Uploaded && catCount < 3)
                                {
                                    catCount++;
                                    switch (catCount)
                                    {
                                        case 1:
                                            prodCatID.InnerText = kat.ShopId;
                                            break;
                                        case 2:
                                            prodCatID2.InnerText = kat.ShopId;
                                            break;
                                        case 3:
                                            prodCatID3.InnerText = kat.ShopId;
                                            break;
                                    }
                                    if (catCount == 3)
                                        break;
                                }
                            }
                            // Example: a product has two categories, neither uploaded, but both
                            // their parents are. The parents then fill prodCatID and prodCatID2.
                            // If only one parent qualifies, prodCatID2 stays empty.
                            if (catCount == 0)
                            {
                                foreach (var kat in artikel.Kategorien)
                                {
                                    if (kat.OberKategorie != null && kat.OberKategorie.ShopId.HasContent() && kat.OberKategorie.Status == StatusValue.Uploaded && catCount < 3)
                                    {
                                        catCount++;

                                        switch (catCount)
                                        {
                                            case 1:
                                                prodCatID.InnerText = kat.OberKategorie.ShopId;
                                                break;
                                            case 2:
                                                prodCatID2.InnerText = kat.OberKategorie.ShopId;
                                                break;
                                            case 3:
                                                prodCatID3.InnerText = kat.OberKategorie.ShopId;
                                                break;
                                        }

                                        if (catCount == 3)
                                            break;
                                    }
                                }
                            }
                            // Third level: grandparents, again used only when no slot is filled
                            // yet.
                            if (catCount == 0)
                            {
                                foreach (var kat in artikel.Kategorien)
                                {
                                    if (kat.OberKategorie != null && kat.OberKategorie.OberKategorie != null && kat.OberKategorie.OberKategorie.ShopId.HasContent() && kat.OberKategorie.OberKategorie.Status == StatusValue.Uploaded && catCount < 3)
                                    {
                                        catCount++;
                                        switch (catCount)
                                        {
                                            case 1:
                                                prodCatID.InnerText = kat.OberKategorie.OberKategorie.ShopId;
                                                break;
                                            case 2:
                                                prodCatID2.InnerText = kat.OberKategorie.OberKategorie.ShopId;
                                                break;
                                            case 3:
                                                prodCatID3.InnerText = kat.OberKategorie.OberKategorie.ShopId;
                                                break;
                                        }
                                        if (catCount == 3)
                                            break;
                                    }
                                }
                            }
                            // Fourth level: great-grandparents. If none of them qualify either,
                            // the prodCatID elements stay empty.
                            if (catCount == 0)
                            {
                                foreach (var kat in artikel.Kategorien)
                                {
                                    if (kat.OberKategorie != null && kat.OberKategorie.OberKategorie != null && kat.OberKategorie.OberKategorie.OberKategorie != null && kat.OberKategorie.OberKategorie.OberKategorie.ShopId.HasContent() && kat.OberKategorie.OberKategorie.OberKategorie.Status == StatusValue.Uploaded && catCount < 3)
                                    {
                                        catCount++;
                                        switch (catCount)
                                        {
                                            case 1:
                                                prodCatID.InnerText = kat.OberKategorie.OberKategorie.OberKategorie.ShopId;
                                                break;
                                            case 2:
                                                prodCatID2.InnerText = kat.OberKategorie.OberKategorie.OberKategorie.ShopId;
                                                break;
                                            case 3:
                                                prodCatID3.InnerText = kat.OberKategorie.OberKategorie.OberKategorie.ShopId;
                                                break;
                                        }
                                        if (catCount == 3)
                                            break;
                                    }
                                }
                            }

                            XmlElement shortDesc = basisContainer.CreateElement("shortDesc");
                            // Short description with HTML stripped, cut to 490. The element is
                            // appended only when text remains.
                            var shortDescText = HtmlUtils.StripHtml(artikel.KurzBeschreibung, false).Cut(490, Points.Dots, true);
                            XmlNode shortDescNode = basisContainer.CreateCDataSection(shortDescText);
                            if (shortDescText.HasContent())
                                shortDesc.AppendChild(shortDescNode);

                            XmlElement ifIsSoldOut = basisContainer.CreateElement("ifIsSoldOut");
                            // Sold-out behaviour follows the product's StockPolicy: true sends
                            // "hide", false sends "endLess".
                            ifIsSoldOut.InnerText = (artikel.StockPolicy) ? "hide" : "endLess";

                            XmlElement isApproved = basisContainer.CreateElement("isApproved");
                            // Fixed values: every full auction is marked approved and is not
                            // published as an auction.
                            isApproved.InnerText = "yes";

                            XmlElement showOnStartPage = basisContainer.CreateElement("showOnStartPage");
                            // Sends 1 or 0, taken from artikel.Homepage.
                            showOnStartPage.InnerText = (artikel.Homepage) ? "1" : "0";

                            XmlElement publishAsAuction = basisContainer.CreateElement("publishAsAuction");
                            publishAsAuction.InnerText = "no";

                            XmlElement unit = basisContainer.CreateElement("unit");
                            // Readable base price: the shortened volume, a space, and the name of
                            // the Unit enum value. It is appended only when Grundpreis is set.
                            if (artikel.Grundpreis != null)
                                unit.InnerText = artikel.Grundpreis.Volume.ShrinkDecimalToString() + " " + artikel.Grundpreis.Unit;

                            XmlElement listPrice = basisContainer.CreateElement("listPrice");
                            // listPrice carries the recommended price only when it exceeds
                            // nettoPreis by more than a cent. Example: PreisUvp 29.99 at
                            // nettoPreis 24.99 sends "29.99". At nettoPreis 30.00 the text is "0",
                            // and an element with "0" is left out when appending.
                            if (artikel.PreisUvp > 0 && artikel.PreisUvp > ((decimal)nettoPreis + 0.01m))
                                listPrice.InnerText = artikel.PreisUvp.ToString("0.00");
                            else
                                listPrice.InnerText = "0";

                            XmlElement itemNumber = basisContainer.CreateElement("itemNumber");
                            // Article number, or the WawiId when there is none, cut to 40 without
                            // a suffix.
                            itemNumber.InnerText = (artikel.ArtikelNummer.HasContent()) ?
                                artikel.ArtikelNummer.Cut(40, Points.Empty, true) :
                                artikel.WawiId.ToString().Cut(40, Points.Empty, true);

                            XmlElement Ean = basisContainer.CreateElement("ean");
                            if (artikel.Ean.HasContent())
                            {
                                // A 12-character EAN gets a leading zero, so "012345678905" is
                                // sent as "0012345678905". The padded value is written back to
                                // artikel.Ean, and the length check runs before trimming.
                                if (artikel.Ean.Length == 12)
                                    artikel.Ean = "0" + artikel.Ean;
                                Ean.InnerText = artikel.Ean.Trim();
                            }
                            XmlElement isbn = basisContainer.CreateElement("isbn");
                            if (artikel.Isbn.HasContent())
                            {
                                isbn.InnerText = artikel.Isbn;
                            }
                            XmlElement mpn = basisContainer.CreateElement("mpn");
                            if (artikel.Mpn.HasContent())
                            {
                                mpn.InnerText = artikel.Mpn;
                            }

                            XmlElement fsk = basisContainer.CreateElement("fsk");
                            // fsk and usk are sent only for values of 0 and above; a negative
                            // value leaves them out.
                            if (artikel.Fsk >= 0)
                                fsk.InnerText = artikel.Fsk.ToString();

                            XmlElement usk = basisContainer.CreateElement("usk");
                            if (artikel.Usk >= 0)
                                usk.InnerText = artikel.Usk.ToString();

                            // For a rating of 18 or more, when no specialShippmentFsk18 method
                            // exists yet, an extra "_nat" method is created from the first "_nat"
                            // entry found, at its price plus 4.50. A price of 4.90 thus becomes
                            // 9.40. The break right after Add matters, because changing the
                            // dictionary while enumerating it would throw on the next MoveNext.
                            if (artikel.Fsk >= 18 || artikel.Usk >= 18)
                            {
                                if (!this.shipmethodDic.ContainsKey("specialShippmentFsk18_nat") &&
                                    !this.shipmethodDic.ContainsKey("specialShippmentFsk18_eu") &&
                                    !this.shipmethodDic.ContainsKey("specialShippmentFsk18_at") &&
                                    !this.shipmethodDic.ContainsKey("specialShippmentFsk18_ch") &&
                                    !this.shipmethodDic.ContainsKey("specialShippmentFsk18_int"))
                                {
                                    foreach(var item in this.shipmethodDic)
                                    {
                                        if(item.Key.Contains("_nat"))
                                        {
                                            this.shipmethodDic.Add("specialShippmentFsk18_nat", item.Value + 4.50);
                                            break;
                                        }
                                    }
                                }
                            }

                            XmlElement manufacturer = basisContainer.CreateElement("manufacturer");
                            try
                            {
                                // The name is used with every "?" removed and is cut to 47.
                                // Constants.ManufacturerUnknown is sent instead when there is no
                                // manufacturer, when the name is empty after removing "?", or when
                                // an exception occurs.
                                if (artikel.Hersteller != null && artikel.Hersteller.Name.HasContent() && artikel.Hersteller.Name.Replace("?", "").HasContent())
                                {
                                    manufacturer.InnerText = artikel.Hersteller.Name.Replace("?", "").Cut(47, Points.Dots, true);
                                }
                                else
                                    manufacturer.InnerText = Constants.ManufacturerUnknown;
                            }
                            catch (Exception e)
                            {
                                manufacturer.InnerText = Constants.ManufacturerUnknown;
                                Log.Warning(e, shop);
                            }

                            XmlElement deliveryDaysOnStockFrom = basisContainer.CreateElement("deliveryDaysOnStockFrom");
                            XmlElement deliveryDaysOnStockTo = basisContainer.CreateElement("deliveryDaysOnStockTo");
                            // Extra days between the from and to delivery values, 3 by default. A
                            // deliverydaytoaddition attribute in the range 0 to 7 replaces it, and
                            // values outside that range fall back to 3. A value that is not a
                            // number leaves 0, because Int32.TryParse writes 0 to its out argument
                            // on failure.
                            int lieferzeitAufschlag = 3;
                            try
                            {
                                if (artikel.FunktionsAttribute != null &&
                                artikel.FunktionsAttribute.ContainsKey("deliverydaytoaddition") && Int32.TryParse(artikel.FunktionsAttribute["deliverydaytoaddition"], out lieferzeitAufschlag))
                                {
                                    if (lieferzeitAufschlag < 0 || lieferzeitAufschlag > 7)
                                        lieferzeitAufschlag = 3;
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }


                            // On-stock range: Lieferzeit 2 with the default addition of 3 sends 2
                            // to 5.
                            deliveryDaysOnStockFrom.InnerText = artikel.Lieferzeit.ToString();
                            deliveryDaysOnStockTo.InnerText = (artikel.Lieferzeit + lieferzeitAufschlag).ToString();

                            XmlElement deliveryDaysNotOnStockFrom = basisContainer.CreateElement("deliveryDaysNotOnStockFrom");
                            XmlElement deliveryDaysNotOnStockTo = basisContainer.CreateElement("deliveryDaysNotOnStockTo");

                            // The not-on-stock range shifts the on-stock range by the supplytime
                            // attribute. Lieferzeit 2, addition 3 and supplytime 10 send 12 to 15.
                            // If supplytime is not a number, the first conversion throws before
                            // either value changes, so both keep the on-stock range.
                            int notOnStockFrom = artikel.Lieferzeit;
                            int notOnStockTo = artikel.Lieferzeit + lieferzeitAufschlag;
                            if(artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("supplytime"))
                            {
                                try
                                {
                                    notOnStockFrom = notOnStockFrom + Convert.ToInt32(artikel.FunktionsAttribute["supplytime"]);
                                    notOnStockTo = notOnStockTo + Convert.ToInt32(artikel.FunktionsAttribute["supplytime"]);
                                }
                                catch
                                {

                                }
                            }
                            deliveryDaysNotOnStockFrom.InnerText = notOnStockFrom.ToString();
                            deliveryDaysNotOnStockTo.InnerText = notOnStockTo.ToString();

                            XmlElement Weight = basisContainer.CreateElement("weight");
                            // Weight with three decimals, so 1.5 gives "1.500". The element is
                            // appended later only for a weight above zero.
                            if (artikel.ArtikelGewicht.ToString().HasContent())
                            {
                                Weight.InnerText = artikel.ArtikelGewicht.ToString("0.000");
                            }

                            XmlElement referenceID = basisContainer.CreateElement("referenceID");
                            // referenceID carries the WawiId. It is appended after the attributes
                            // and properties.
                            referenceID.InnerText = artikel.WawiId.ToString();

                            auction.AppendChild(categoryID);
                            auction.AppendChild(condition);
                            auction.AppendChild(startdate);
                            auction.AppendChild(starttime);
                            auction.AppendChild(durationInDays);
                            auction.AppendChild(autoRenew);

                            // category2ID is appended when a second category is in use and the
                            // product has at least two categories. This happens even if Category2
                            // had no content and the element stays empty.
                            if (this.useSecondCategory && artikel.Kategorien.Count >= 2)
                                auction.AppendChild(category2ID);

                            if (useBold)
                                auction.AppendChild(featureBold);
                            if (useBackground)
                                auction.AppendChild(featureBackGroundColor);
                            if (useGallery)
                                auction.AppendChild(featureGallery);
                            if (useCategory)
                                auction.AppendChild(featureCategory);
                            if (useHomepage)
                                auction.AppendChild(featureHomePage);
                            if (useHomepageImage)
                                auction.AppendChild(featureHomePageImage);
                            if (useXXLImage)
                                auction.AppendChild(featureXXLImage);
                            // The prodCatID elements are appended according to how many categories
                            // the product has, not how many slots were filled. A product with
                            // three categories of which only one qualified therefore sends
                            // prodCatID2 and prodCatID3 without text.
                            if (artikel.Kategorien.Count >= 1)
                                auction.AppendChild(prodCatID);
                            if (artikel.Kategorien.Count >= 2)
                                auction.AppendChild(prodCatID2);
                            if (artikel.Kategorien.Count >= 3)
                                auction.AppendChild(prodCatID3);
                            if (shortDescText.HasContent())
                                auction.AppendChild(shortDesc);

                            auction.AppendChild(ifIsSoldOut);
                            auction.AppendChild(isApproved);
                            auction.AppendChild(showOnStartPage);
                            auction.AppendChild(publishAsAuction);
                            if (artikel.Grundpreis != null)
                                auction.AppendChild(unit);
                            try
                            {
                                // A listPrice of "0" means there is no recommended price, so the
                                // element is not appended.
                                if (listPrice != null && listPrice.InnerText.HasContent() && !listPrice.InnerText.Equals("0"))
                                    auction.AppendChild(listPrice);
                            }
                            catch
                            {
                            }

                            // Set in the single-option case below. vakoVariantCheck and the hash
                            // of the last processed variant then steer the image section to that
                            // variant's pictures.
                            var vakoVariantCheck = false;
                            var vakoArtikelVakoHash = string.Empty;

                            // Distinct property values collected on the multi-property option
                            // path. The variant image section sends a variant image only if one of
                            // the image's values is contained in one of these titles.
                            var titles = new List<string>();

                            if (artikel.VakoArtikel != null && artikel.VakoArtikel.Count > 0)
                            {
                                try
                                {
                                    XmlElement productOptions = basisContainer.CreateElement("productOptions");

                                    // Single-property mode means exactly one property name and a
                                    // shop mode other than ShopProducts. In this mode
                                    // productOptions gets a name attribute (the property name, cut
                                    // to 30), and each option gets an optionName instead of
                                    // optionDetails, mpn, ean and PackagingSize.
                                    if (artikel.EigenschaftenNamen.Count == 1 && hoodShopSetting.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts)
                                    {
                                        productOptions.SetAttributeNode(basisContainer.CreateAttribute("name"));
                                        productOptions.SetAttribute("name", artikel.EigenschaftenNamen[0].Name.Cut(30, Points.Empty, true));
                                    }

                                    // vakowerte holds the distinct property descriptions already
                                    // sent, so duplicate variants are skipped. echteWerteCount
                                    // counts property values processed in both modes, while
                                    // variantCount counts only those on the multi-property path.
                                    // Both feed the decision after the loop.
                                    List<string> vakowerte = new List<string>();
                                    long echteWerteCount = 0;

                                    long variantCount = 0;
                                    // productoptiontest collects the option text used in the
                                    // single-option title and notice. ean, isbnString, mpnString
                                    // and packagingsize keep the last non-empty values seen among
                                    // the variants sent on the multi-property path.
                                    string productoptiontest = string.Empty;
                                    string ean = string.Empty;
                                    string isbnString = string.Empty;
                                    string mpnString = string.Empty;
                                    string packagingsize = string.Empty;

                                    // These are overwritten for every variant that passes the
                                    // stock check. After the loop they hold the last such
                                    // variant's values, even if that variant was then skipped as a
                                    // duplicate or by the shop filter.
                                    decimal vakoArtikelPreis = 0;
                                    decimal vakoArtikelPreisReduziert = 0;
                                    decimal vakoArtikelLagerbestand = 0;

                                    foreach (VakoArtikel vakoArtikel in artikel.VakoArtikel)
                                    {
                                        try
                                        {
                                            UVariant.Filter(
                                              unicorn, shop, vakoArtikel,
                                              (add) =>
                                              {
                                              },
                                              (change) =>
                                              {
                                              },
                                              (rest) =>
                                              {
                                              }
                                            );

                                            // Wenn kein Lagerbestand aber Aktiv => Überspringen
                                            if (artikel.StockPolicy && vakoArtikel.LagerAktiv && vakoArtikel.Lagerbestand <= 0)
                                                continue;

                                            // Text describing this variant's property values.
                                            // Variants are identified by it, so two variants with
                                            // the same description are sent only once.
                                            string variantEigenschaften = vakoArtikel.GetEigenschaftWertDescription();

                                            // Local copies used for this variant's option.
                                            // vakoLagerbestand may be swapped for the main
                                            // article's stock just below.
                                            var vakoPreis = vakoArtikel.Preis;
                                            var vakoPreisReduziert = vakoArtikel.PreisReduziert;
                                            var vakoLagerbestand = vakoArtikel.Lagerbestand;
                                            vakoArtikelPreis = vakoArtikel.Preis;
                                            vakoArtikelPreisReduziert = vakoArtikel.PreisReduziert;
                                            vakoArtikelLagerbestand = vakoArtikel.Lagerbestand;

                                            // Same last-variant rule as the values above; the
                                            // image section compares VakoHash against this value.
                                            vakoArtikelVakoHash = vakoArtikel.VakoHash;

                                            // Wenn kein Lagerbestand aber Kein Aktiv => Nur in Variante uploaden
                                            if (artikel.StockPolicy && !vakoArtikel.LagerAktiv && vakoArtikel.Lagerbestand <= 0)
                                            {
                                                // Example: main stock 12 and variant stock 0,
                                                // without active stock keeping on the variant, sends
                                                // optionQuantity 12.
                                                vakoLagerbestand = artikel.Lagerbestand;
                                            }

                                            // Variants with an empty description, or with a
                                            // description already sent, are not written.
                                            if (variantEigenschaften.HasContent(true) && !vakowerte.Contains(variantEigenschaften))
                                            {
                                                try
                                                {
                                                    // A variant is included when it names no shops, when
                                                    // ShopInsteadOfTrigger is 0 or below, or when one of
                                                    // its shops has that WawiId.
                                                    if (vakoArtikel.Shops == null || shopSettings.ShopInsteadOfTrigger <= 0 || vakoArtikel.Shops.Any(vakoshop => vakoshop.WawiId == shopSettings.ShopInsteadOfTrigger))
                                                    {
                                                        vakowerte.Add(variantEigenschaften);
                                                        // vakoList collects every variant that was sent.
                                                        // After a confirmed response, those of the confirmed
                                                        // product are saved.
                                                        this.vakoList.Add(vakoArtikel);

                                                        // Elements of one option; which of them end up in
                                                        // the productOption depends on the mode.
                                                        XmlElement productOption = basisContainer.CreateElement("productOption");
                                                        XmlElement optionPrice = basisContainer.CreateElement("optionPrice");
                                                        XmlElement optionQuantity = basisContainer.CreateElement("optionQuantity");
                                                        XmlElement optionItemNumber = basisContainer.CreateElement("optionItemNumber");

                                                        XmlElement optionName = basisContainer.CreateElement("optionName");

                                                        XmlElement mpnOption = basisContainer.CreateElement("mpn");
                                                        XmlElement eanOption = basisContainer.CreateElement("ean");

                                                        XmlElement packagingSizeOption = null;

                                                        XmlElement optionDetails = basisContainer.CreateElement("optionDetails");

                                                        // The first property with a non-empty value names
                                                        // the option. Each property examined counts towards
                                                        // echteWerteCount. productoptiontest is set to the
                                                        // option name, so in this mode it holds the name of
                                                        // the last included variant.
                                                        if (artikel.EigenschaftenNamen.Count == 1 && hoodShopSetting.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts)
                                                        {
                                                            string eigenschaftsWertString = string.Empty;
                                                            foreach (WertEigenschaft vakoEigenschaft in vakoArtikel.Eigenschaften)
                                                            {
                                                                try
                                                                {
                                                                    eigenschaftsWertString = vakoEigenschaft.Wert.Wert;
                                                                }
                                                                catch { }

                                                                optionName.InnerText = eigenschaftsWertString.Cut(30, Points.Empty, true);

                                                                productoptiontest = optionName.InnerText;

                                                                echteWerteCount++;

                                                                if (eigenschaftsWertString.HasContent())
                                                                {
                                                                    break;
                                                                }

                                                            }
                                                        }
                                                        else
                                                        {

                                                            // Each property becomes a nameValueList in
                                                            // optionDetails, with name and value cut to 30. Each
                                                            // step has its own catch, so a property that fails
                                                            // loses only its own part.
                                                            foreach (WertEigenschaft vakoEigenschaft in vakoArtikel.Eigenschaften)
                                                            {
                                                                try
                                                                {
                                                                    XmlElement nameValueList = basisContainer.CreateElement("nameValueList");
                                                                    XmlElement name = basisContainer.CreateElement("name");
                                                                    XmlElement value = basisContainer.CreateElement("value");

                                                                    try
                                                                    {
                                                                        XmlNode nameValue = basisContainer.CreateCDataSection(vakoEigenschaft.Name.Cut(30, Points.Empty, true));
                                                                        name.AppendChild(nameValue);
                                                                    }
                                                                    catch(Exception E)
                                                                    {
                                                                        Log.ReleaseVerbose(E);
                                                                    }

                                                                    try
                                                                    {
                                                                        XmlNode valueValue = basisContainer.CreateCDataSection(vakoEigenschaft.Wert.ToString().Cut(30, Points.Empty, true));
                                                                        value.AppendChild(valueValue);

                                                                        try
                                                                        {
                                                                            if (!titles.Contains(vakoEigenschaft.Wert.ToString()))
                                                                                titles.Add(vakoEigenschaft.Wert.ToString());
                                                                        }
                                                                        catch (Exception E)
                                                                        {
                                                                            Log.Warning(E, shop);
                                                                        }

                                                                    }
                                                                    catch (Exception E)
                                                                    {
                                                                        Log.ReleaseVerbose(E);
                                                                    }

                                                                    try
                                                                    {
                                                                        nameValueList.AppendChild(name);
                                                                        nameValueList.AppendChild(value);
                                                                        optionDetails.AppendChild(nameValueList);
                                                                    }
                                                                    catch (Exception E)
                                                                    {
                                                                        Log.ReleaseVerbose(E);
                                                                    }

                                                                    try
                                                                    {
                                                                        // Appends "Name: Wert" with no separator and without
                                                                        // a reset between variants. One variant with Farbe
                                                                        // Rot and Größe XL gives "Farbe: RotGröße: XL".
                                                                        productoptiontest += $"{vakoEigenschaft.Name}: {vakoEigenschaft.Wert}";
                                                                    }
                                                                    catch (Exception E)
                                                                    {
                                                                        Log.ReleaseVerbose(E);
                                                                    }

                                                                    echteWerteCount++;
                                                                    variantCount++;

                                                                }
                                                                catch (Exception E)
                                                                {
                                                                    Log.ReleaseVerbose(E);
                                                                }
                                                            }

                                                            // Options carry the variant's MPN and EAN, trimmed,
                                                            // and empty when null. The outer ean, isbnString and
                                                            // mpnString keep the last non-empty values for the
                                                            // single-option case.
                                                            mpnOption.InnerText = (vakoArtikel.Mpn ?? "").Trim();
                                                            eanOption.InnerText = (vakoArtikel.Ean ?? "").Trim();

                                                            if (vakoArtikel.Ean.HasContent())
                                                                ean = vakoArtikel.Ean.Trim();
                                                            if (vakoArtikel.Isbn.HasContent())
                                                                isbnString = vakoArtikel.Isbn;
                                                            if (vakoArtikel.Mpn.HasContent())
                                                                mpnString = vakoArtikel.Mpn;

                                                            // Same unit mapping and factors as for the main
                                                            // article, sent per option as PackagingSize.
                                                            if (vakoArtikel.Grundpreis != null)
                                                            {
                                                                var unitvako = string.Empty;
                                                                double packagingFactor = 1.0;

                                                                switch (vakoArtikel.Grundpreis.Unit)
                                                                {
                                                                    case Common.Enums.Unit.Gramm:
                                                                        unitvako = "g";
                                                                        break;
                                                                    case Common.Enums.Unit.KiloGramm:
                                                                        unitvako = "kg";
                                                                        break;
                                                                    case Common.Enums.Unit.KubikMeter:
                                                                        unitvako = "cqm";
                                                                        break;
                                                                    case Common.Enums.Unit.Liter:
                                                                        unitvako = "l";
                                                                        break;
                                                                    case Common.Enums.Unit.KiloMeter:
                                                                        unitvako = "m";
                                                                        packagingFactor = 1000.0;
                                                                        break;
                                                                    case Common.Enums.Unit.ZentiMeter:
                                                                        unitvako = "m";
                                                                        packagingFactor = 0.01;
                                                                        break;
                                                                    case Common.Enums.Unit.Milliliter:
                                                                        unitvako = "ml";
                                                                        break;
                                                                    case Common.Enums.Unit.MilliMeter:
                                                                        unitvako = "m";
                                                                        packagingFactor = 0.001;
                                                                        break;
                                                                    case Common.Enums.Unit.QuadratMeter:
                                                                        unitvako = "qm";
                                                                        break;
                                                                    case Common.Enums.Unit.Dezimeter:
                                                                        unitvako = "m";
                                                                        packagingFactor = 0.1;
                                                                        break;
                                                                    case Common.Enums.Unit.Stück:
                                                                        unitvako = "Stk";
                                                                        break;
                                                                }

                                                                if (unitvako.HasContent())
                                                                {
                                                                    packagingSizeOption = basisContainer.CreateElement("PackagingSize");
                                                                    packagingSizeOption.InnerText = TextUtils.ShrinkDecimalToString(vakoArtikel.Grundpreis.Volume * packagingFactor);
                                                                    packagingsize = packagingSizeOption.InnerText;
                                                                    // The first variant's unit is used only when the
                                                                    // main article had no mapped unit; later variants
                                                                    // leave packagingUnit unchanged.
                                                                    if (!unitSet && !skippedSet)
                                                                    {
                                                                        packagingUnit.InnerText = unitvako;// die von hauptartikeln ist wichtiger wenn vako unit vom hauptartikel abweicht
                                                                        skippedSet = true;
                                                                    }
                                                                }

                                                            }
                                                        }

                                                        // A variant's reduced price has to be more than 0.10
                                                        // below its normal price. Example: 10.00 with a
                                                        // reduced 9.95 sends 10.00, while a reduced 9.50
                                                        // sends 9.50.
                                                        optionPrice.InnerText = vakoPreis.ToString("0.00");

                                                        if (vakoPreisReduziert > 0 && (double)vakoPreisReduziert < ((double)vakoPreis - 0.1))
                                                            optionPrice.InnerText = vakoPreisReduziert.ToString("0.00");

                                                        try
                                                        {
                                                            // Stock without decimals. A failure here only leaves
                                                            // optionQuantity empty.
                                                            optionQuantity.InnerText = vakoLagerbestand.ToString("0");
                                                        }
                                                        catch (Exception E)
                                                        {
                                                            Log.ReleaseVerbose(E);
                                                        }

                                                        try
                                                        {
                                                            // The option number is the variant ShopId without
                                                            // Artikel.RawPrefix, cut to 20. If the result is
                                                            // empty or contains neither VakoPrefix nor
                                                            // VariantPrefix, GenerateShopId supplies a new one.
                                                            // The result is written back to the variant, which
                                                            // ParseResponse later saves.
                                                            vakoArtikel.ShopId = vakoArtikel.ShopId.Replace(Artikel.RawPrefix, string.Empty).Cut(20, Points.Empty, true);
                                                            if (!vakoArtikel.ShopId.HasContent() || (!vakoArtikel.ShopId.Contains(VakoArtikel.VakoPrefix) && !vakoArtikel.ShopId.Contains(VakoArtikel.VariantPrefix)))
                                                            {
                                                                vakoArtikel.ShopId = vakoArtikel.GenerateShopId();
                                                            }
                                                            optionItemNumber.InnerText = vakoArtikel.ShopId;
                                                        }
                                                        catch (Exception E)
                                                        {
                                                            Log.ReleaseVerbose(E);
                                                        }

                                                        ExceptionUtils.DoCatched(() => productOption.AppendChild(optionPrice), false);
                                                        ExceptionUtils.DoCatched(() => productOption.AppendChild(optionQuantity), false);
                                                        ExceptionUtils.DoCatched(() => productOption.AppendChild(optionItemNumber), false);
                                                        try
                                                        {
                                                            // Single-property mode appends only optionName.
                                                            // Otherwise the option gets mpn, ean, optionDetails
                                                            // and, when a unit was mapped, PackagingSize.
                                                            if (artikel.EigenschaftenNamen.Count == 1 && hoodShopSetting.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts)
                                                            {
                                                                productOption.AppendChild(optionName);
                                                            }
                                                            else
                                                            {
                                                                productOption.AppendChild(mpnOption);
                                                                productOption.AppendChild(eanOption);
                                                                productOption.AppendChild(optionDetails);
                                                                if (packagingSizeOption != null)
                                                                    productOption.AppendChild(packagingSizeOption);
                                                            }
                                                        }
                                                        catch (Exception E)
                                                        {
                                                            Log.ReleaseVerbose(E);
                                                        }

                                                        try
                                                        {
                                                            productOptions.AppendChild(productOption);
                                                            
                                                            // In ShopProducts mode the image limit rises by one
                                                            // for each option added.
                                                            if (hoodShopSetting.ShopMode == HoodShopSettings.ShopModeEnum.ShopProducts)
                                                                productOptionsStock++;
                                                        }
                                                        catch (Exception E)
                                                        {
                                                            Log.ReleaseVerbose(E);
                                                        }
                                                    }
                                                }
                                                catch (Exception E)
                                                {
                                                    Log.ReleaseVerbose(E);
                                                }
                                            }

                                        }
                                        catch (Exception E)
                                        {
                                            Log.ReleaseVerbose(E);
                                        }
                                    }

                                    // Single-option handling applies when productOptions has one
                                    // child, when the multi-property path counted exactly one
                                    // property value in total, or in single-property mode.
                                    // Otherwise the options are sent only when there are at least
                                    // two distinct variant descriptions and two counted values.
                                    if (productOptions.ChildNodes.Count == 1 || variantCount == 1 || (artikel.EigenschaftenNamen.Count == 1 && hoodShopSetting.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts))
                                    {
                                        // GetElementsByTagName counts productOption elements at
                                        // any depth below productOptions.
                                        XmlNodeList nl = productOptions.GetElementsByTagName("productOption");

                                        // With exactly one option, the listing is turned into a
                                        // plain product for that option.
                                        if (nl.Count == 1)
                                        {
                                            auctionName = null;
                                            auctionName = basisContainer.CreateElement("auctionName");

                                            auctionNameNode = null;
                                            // The title becomes "Name - option", cut to 75. For
                                            // example, Name "Shirt" with option "Rot" gives "Shirt
                                            // - Rot".
                                            auctionNameNode = basisContainer.CreateCDataSection((artikel.Name + " - " + productoptiontest).Cut(75, Points.Dots, true));
                                            auctionName.AppendChild(auctionNameNode);

                                            description = null;
                                            description = basisContainer.CreateElement("description");
                                            // A notice naming the only available option ({0} is
                                            // productoptiontest) is placed in front of the
                                            // description, followed by the same length cut as
                                            // before.
                                            var extend = string.Format(@"
<hr color='red' width='100%' />
<b><font size='+2' face='Helvetica'>ACHTUNG</font></b>
<br /><br />
<font face='Helvetica'>Aktuell ist dieser Artikel nur in<br /><br />
<b>{0}</b><br /><br />

erh&auml;ltlich.</font><br /><br>
<font size='-1' face='Helvetica'><i>F&uuml;r andere Ausf&uuml;hrungen wenden Sie sich bitte an unseren Kundendienst.</i></font>
<hr color='red' width='100%' /><br /><br />", productoptiontest);

                                            beschreibung = extend + beschreibung;
                                            if (beschreibung.Length > 63989)
                                            {
                                                beschreibung = beschreibung.Substring(0, 63988);
                                            }

                                            descriptionNode = null;
                                            descriptionNode = basisContainer.CreateCDataSection(beschreibung);
                                            description.AppendChild(descriptionNode);

                                            // The variant's EAN, ISBN and MPN replace the main
                                            // elements, and the EAN gets the same 12-to-13
                                            // padding. They are appended later only when the main
                                            // article's own Ean, Isbn or Mpn has content.
                                            if (ean.HasContent())
                                            {
                                                Ean = null;
                                                Ean = basisContainer.CreateElement("ean");

                                                if (ean.Length == 12)
                                                    ean = "0" + ean;
                                                Ean.InnerText = ean.Trim();
                                            }
                                            if (isbnString.HasContent())
                                            {
                                                isbn = null;
                                                isbn = basisContainer.CreateElement("isbn");
                                                isbn.InnerText = isbnString;
                                            }
                                            if (mpnString.HasContent())
                                            {
                                                mpn = null;
                                                mpn = basisContainer.CreateElement("mpn");
                                                mpn.InnerText = mpnString;
                                            }

                                            // The variant's packaging size replaces the main one.
                                            // It is appended later only if unitSet or skippedSet
                                            // is true.
                                            if (packagingsize.HasContent())
                                            {
                                                packagingSize = null;
                                                packagingSize = basisContainer.CreateElement("packagingSize");
                                                packagingSize.InnerText = packagingsize;
                                            }

                                            // Price and stock come from the loop's last-variant
                                            // values, each only when above zero. The price follows
                                            // the one-cent rule of the main price, and the stock
                                            // is rounded down like the main quantity.
                                            if (vakoArtikelPreis > 0)
                                            {
                                                priceBuyNow = null;
                                                priceBuyNow = basisContainer.CreateElement("priceBuyNow");
                                                priceBuyNow.InnerText = vakoArtikelPreis.ToString("0.00");

                                                if (vakoArtikelPreisReduziert > 0 && (double)vakoArtikelPreisReduziert < ((double)vakoArtikelPreis - 0.01))
                                                    priceBuyNow.InnerText = vakoArtikelPreisReduziert.ToString("0.00");
                                            }

                                            if (vakoArtikelLagerbestand > 0)
                                            {
                                                quantity = null;
                                                quantity = basisContainer.CreateElement("quantity");
                                                quantity.InnerText = Math.Floor(vakoArtikelLagerbestand).ToString("0");
                                            }

                                            vakoVariantCheck = true;

                                            // Variants of this product are already uploaded, but
                                            // it now has only one option. The listing is deleted
                                            // and re-queued for insert instead of updated, and the
                                            // product leaves this request and its task list through
                                            // the continue below. It is then resolved only by the
                                            // delete callbacks.
                                            if (UVariant.CountUploaded(this.unicorn, shop, artikel) > 0)
                                            {
                                                // del.Send is called here, during ToXml, before this
                                                // update request itself goes out, and
                                                // DontCheckAuctionCount is set on this request. On
                                                // success the product is deleted locally and queued
                                                // again with ActionValue.Add. On failure it is
                                                // marked with ActionValue.Del.
                                                Log.ReleaseVerbose($@"UVariant.CountUploaded was > 0, now call AuctionDelete()");
                                                this.DontCheckAuctionCount = true;
                                                var del = new AuctionDelete();
                                                del.AddArtikel(new ResultTask<Artikel>(
                                                    artikel,
                                                    new Action<string>(success => {
                                                        Log.ReleaseVerbose($@"UVariant.CountUploaded was > 0, AuctionDelete().Success");
                                                        UArtikel.Delete(this.unicorn, shop, artikel);
                                                        UArtikel.CheckAction(this.unicorn, shop, new Artikel { WawiId = artikel.WawiId }, false, ActionValue.Add, false, false, true, null, "Hood.AuctionUpdate");
                                                    }),
                                                    new Action<List<ItemError>>(errors =>
                                                    {
                                                        Log.ReleaseVerbose($@"UVariant.CountUploaded was > 0, AuctionDelete().Error");
                                                        UArtikel.CheckAndSetToDelete(this.unicorn, shop, artikel, ActionValue.Del, "Hood.AuctionUpdate");
                                                    })
                                                    ));
                                                del.Send(shop);
                                                this.artikelList.Remove(task);
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // Reached with zero or several options. The title,
                                            // description, price and quantity stay those of the
                                            // main article.
                                            Log.ReleaseVerbose($@"no (or multiple) productoption found");
                                        }

                                        // When the single-option branch is taken with more than
                                        // one productOption, for example because variantCount
                                        // is 1, the options are still appended. With zero or one
                                        // option nothing is appended.
                                        if (nl.Count > 1)
                                        {
                                            auction.AppendChild(productOptions);
                                        }
                                        else
                                        {
                                            Log.ReleaseVerbose($@"NOT append child, because options count <= 1");
                                        }
                                    }
                                    else if (vakowerte.Count >= 2 && echteWerteCount >= 2)
                                    {
                                        auction.AppendChild(productOptions);
                                    }
                                    else
                                    {
                                        Log.ReleaseVerbose($@"NOT append child, because vakowerte.count < 2 || echteWerteCount < 2");
                                    }
                                }
                                catch (Exception E)
                                {
                                    // Any exception in the variant section is logged. The auction
                                    // then goes out without productOptions unless they had already
                                    // been appended.
                                    Log.ReleaseVerbose(E);
                                }
                            }

                            // packagingSize is appended when a main or variant unit was mapped and
                            // the element has text. packagingUnit is appended only when the main
                            // article's unit was mapped.
                            if ((unitSet || skippedSet) && packagingSize.InnerText.HasContent()) auction.AppendChild(packagingSize);
                            if (unitSet && packagingUnit.InnerText.HasContent()) auction.AppendChild(packagingUnit);

                            // Title, description, price and quantity are appended here, after the
                            // variant section, so the single-option replacements above take
                            // effect.
                            auction.AppendChild(auctionName);
                            auction.AppendChild(description);
                            auction.AppendChild(priceBuyNow);
                            auction.AppendChild(quantity);
                            try
                            {
                                if (auctionNameSubTitle != null && artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("untertitel") && artikel.FunktionsAttribute["untertitel"].HasContent())
                                    auction.AppendChild(auctionNameSubTitle);
                            }
                            catch
                            {

                            }
                            auction.AppendChild(itemNumber);
                            // These checks use the main article's fields, even when the element
                            // was replaced with variant data.
                            if (artikel.Ean.HasContent())
                                auction.AppendChild(Ean);
                            if (artikel.Isbn.HasContent())
                                auction.AppendChild(isbn);
                            if (artikel.Mpn.HasContent())
                                auction.AppendChild(mpn);
                            auction.AppendChild(manufacturer);
                            auction.AppendChild(deliveryDaysOnStockFrom);
                            auction.AppendChild(deliveryDaysOnStockTo);
                            auction.AppendChild(deliveryDaysNotOnStockFrom);
                            auction.AppendChild(deliveryDaysNotOnStockTo);
                            if (artikel.Fsk >= 0)
                                auction.AppendChild(fsk);
                            if (artikel.Usk >= 0)
                                auction.AppendChild(usk);
                            if (artikel.ArtikelGewicht > 0)
                            {
                                if (artikel.ArtikelGewicht.ToString().HasContent())
                                {
                                    auction.AppendChild(Weight);
                                }
                            }

                            // Product attributes that have no dedicated element are collected here
                            // for productProperties. Each title is taken only once, compared
                            // case-sensitively.
                            var attriblist = new List<ArtikelAttribut>();
                            try
                            {
                                if (connector != null && artikel.ArtikelAttribute != null)
                                {
                                    foreach (var attribut in artikel.ArtikelAttribute)
                                    {
                                        try
                                        {
                                            if (attribut.Wert.HasContent())
                                            {
                                                // A title matching one of keysWithoutDefinedValues,
                                                // ignoring case and surrounding spaces, becomes an
                                                // element named by the connector's key. Its value is
                                                // cut to 30 with Points.Ellipsis. If an element of
                                                // that name is already in the auction, it is kept,
                                                // so the first source wins.
                                                if (connector.keysWithoutDefinedValues.Any(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                                {
                                                    XmlElement tag = basisContainer.CreateElement(connector.keysWithoutDefinedValues.First(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())));
                                                    tag.InnerText = attribut.Wert.Cut(30, Points.Ellipsis, true);

                                                    if (auction.SelectSingleNode(tag.LocalName) == null)
                                                        auction.AppendChild(tag);
                                                }
                                                else if (connector.keysWithDefinedValues.Any(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                                {
                                                    // For keysWithDefinedValues, the value has to match
                                                    // one of the allowed values, ignoring case and
                                                    // spaces, and the allowed value's own spelling is
                                                    // sent. Example: allowed "Blau" with attribute "blau
                                                    // " sends "Blau". A value that does not match is
                                                    // dropped and does not go to productProperties
                                                    // either.
                                                    KeyValuePair<string, List<string>> tagValuePair = connector.keysWithDefinedValues.First(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim()));

                                                    if (tagValuePair.Value.Any(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim())))
                                                    {
                                                        XmlElement tag = basisContainer.CreateElement(tagValuePair.Key);
                                                        tag.InnerText = tagValuePair.Value.First(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim()));

                                                        if (auction.SelectSingleNode(tag.LocalName) == null)
                                                            auction.AppendChild(tag);
                                                    }
                                                }
                                                else if (attribut.Titel.HasContent() && attribut.Wert.HasContent() && !attriblist.Any(attr => attr.Titel.Equals(attribut.Titel)))
                                                {
                                                    attriblist.Add(attribut);
                                                }

                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning(e, shop);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e, shop);
                            }

                            try
                            {
                                // Merkmale follow the same rules after the attributes. For the
                                // same element name or property title, the attribute's value is
                                // therefore the one sent.
                                if (connector != null && artikel.ArtikelMerkmale != null)
                                {
                                    foreach (var attribut in artikel.ArtikelMerkmale)
                                    {
                                        try
                                        {
                                            if (attribut.Wert.HasContent())
                                            {
                                                if (connector.keysWithoutDefinedValues.Any(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                                {
                                                    XmlElement tag = basisContainer.CreateElement(connector.keysWithoutDefinedValues.First(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())));
                                                    tag.InnerText = attribut.Wert.Cut(30, Points.Ellipsis, true);

                                                    if (auction.SelectSingleNode(tag.LocalName) == null)
                                                        auction.AppendChild(tag);
                                                }
                                                else if (connector.keysWithDefinedValues.Any(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                                {
                                                    KeyValuePair<string, List<string>> tagValuePair = connector.keysWithDefinedValues.First(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim()));

                                                    if (tagValuePair.Value.Any(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim())))
                                                    {
                                                        XmlElement tag = basisContainer.CreateElement(tagValuePair.Key);
                                                        tag.InnerText = tagValuePair.Value.First(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim()));

                                                        if (auction.SelectSingleNode(tag.LocalName) == null)
                                                            auction.AppendChild(tag);
                                                    }
                                                }
                                                else if (attribut.Titel.HasContent() && attribut.Wert.HasContent() && !attriblist.Any(attr => attr.Titel.Equals(attribut.Titel)))
                                                {
                                                    attriblist.Add(attribut);
                                                }

                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning(e, shop);
                                        }

                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e, shop);
                            }

                            try
                            {
                                // Each collected property becomes a nameValueList with title and
                                // value as CDATA, not cut. The element is appended only when at
                                // least one property was collected.
                                if (attriblist != null && attriblist.Count > 0)
                                {
                                    XmlElement productProperties = basisContainer.CreateElement("productProperties");

                                    foreach (var attribut in attriblist)
                                    {
                                        try
                                        {
                                            XmlElement nameValueList = basisContainer.CreateElement("nameValueList");
                                            XmlElement name = basisContainer.CreateElement("name");
                                            XmlElement value = basisContainer.CreateElement("value");

                                            XmlNode nameValue = basisContainer.CreateCDataSection(attribut.Titel);
                                            name.AppendChild(nameValue);

                                            XmlNode valueValue = basisContainer.CreateCDataSection(attribut.Wert);
                                            value.AppendChild(valueValue);

                                            nameValueList.AppendChild(name);
                                            nameValueList.AppendChild(value);
                                            productProperties.AppendChild(nameValueList);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning(e, shop);
                                        }
                                    }

                                    auction.AppendChild(productProperties);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e, shop);
                            }

                            auction.AppendChild(referenceID);

                            // Images are sent only when the product's pictures changed; otherwise
                            // the auction has no images element.
                            if (artikel.PicturesChanged)
                            {
                                XmlElement images = basisContainer.CreateElement("images");
                                int count = 0;

                                // hashlist holds the hashes already sent for this product, from
                                // main and variant images alike, so one picture is not sent twice.
                                List<string> hashlist = new List<string>();

                                // The limit never exceeds 100, in line with the count < 100 checks
                                // below.
                                if (productOptionsStock > 100)
                                    productOptionsStock = 100;

                                foreach (ArtikelBild artikelBild in artikel.ArtikelBilder)
                                {
                                    // Main images accepted by JtlConnector.HasImage come first,
                                    // until the limit is reached.
                                    if (JtlConnector.HasImage(this.Wawi, shop, artikel, artikelBild))
                                    {
                                        if (count >= productOptionsStock)
                                            break;

                                        // Identity for duplicate detection: the stored hash, or
                                        // else an MD5 of the URL, or else an MD5 of the image's
                                        // WawiId. Images without a URL are not sent.
                                        string hash = artikelBild.Hash;
                                        if (!hash.HasContent() && artikelBild.Url.HasContent())
                                        {
                                            hash = HashUtils.CalculateMd5Hash(artikelBild.Url);
                                        }
                                        if (!hash.HasContent())
                                        {
                                            hash = HashUtils.CalculateMd5Hash(artikelBild.WawiId.ToString());
                                        }

                                        if (artikelBild.Url.HasContent())
                                        {
                                            XmlElement imageURL = basisContainer.CreateElement("imageURL");
                                            imageURL.InnerText = artikelBild.Url;

                                            // An image whose hash was already sent is logged and
                                            // skipped.
                                            if (hash.HasContent() && hashlist.Contains(hash))
                                            {
                                                Log.Info("Bild was already uploaded.");
                                            }
                                            else if (count < 100)
                                            {
                                                images.AppendChild(imageURL);
                                                count++;

                                                try
                                                {
                                                    if (hash.HasContent() && !hashlist.Contains(hash))
                                                        hashlist.Add(hash);
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e, shop);
                                                }
                                            }
                                        }
                                    }
                                }

                                // firstImage is the first variant image that fits its variant's
                                // properties; firstImageWasUsed marks that one was found.
                                bool firstImageWasUsed = false;
                                ArtikelBild firstImage = null;

                                if (artikel.VakoArtikel != null)
                                {
                                    foreach (var vako in artikel.VakoArtikel)
                                    {
                                        List<XmlNode> shorties = new List<XmlNode>();

                                        // Single-option case: only the variant whose VakoHash
                                        // equals the last processed hash is used. The main images
                                        // gathered so far are set aside in shorties and images
                                        // restarts empty, so that variant's images come first and
                                        // the main images follow in the block at the end of this
                                        // loop.
                                        if(vakoVariantCheck && vakoArtikelVakoHash.HasContent()) // Ja, es muss der Artikelhashwert genommen werden, da sonst die Bilder falsch zugeordnet werden!
                                        {
                                            if (!vakoArtikelVakoHash.Equals(vako.VakoHash)) 
                                                continue;
                                            foreach(XmlNode node in images.ChildNodes) 
                                                shorties.Add(node);
                                            images = null; 
                                            images = basisContainer.CreateElement("images");
                                        }

                                        // A variant image needs a source other than Empty and a
                                        // description. Reaching the limit stops the loop for this
                                        // variant.
                                        foreach (ArtikelBild artikelBild in vako.ArtikelBilder)
                                        {
                                            if (artikelBild.Source != ArtikelBildSource.Empty)
                                            {
                                                if (!artikelBild.Beschreibung.HasContent())
                                                    continue;

                                                if (count >= productOptionsStock)
                                                    break;

                                                string hash = artikelBild.Hash;

                                                // In the single-option case a variant image is sent
                                                // as a plain imageURL, under the same hash and
                                                // 100-image rules as the main images, and the
                                                // description matching below is skipped.
                                                if (vakoVariantCheck)
                                                {
                                                    if (!hash.HasContent() && artikelBild.Url.HasContent())
                                                    {
                                                        hash = HashUtils.CalculateMd5Hash(artikelBild.Url);
                                                    }
                                                    if (!hash.HasContent())
                                                    {
                                                        hash = HashUtils.CalculateMd5Hash(artikelBild.WawiId.ToString());
                                                    }
                                                    if (artikelBild.Url.HasContent())
                                                    {
                                                        XmlElement imageURL = basisContainer.CreateElement("imageURL");
                                                        imageURL.InnerText = artikelBild.Url;

                                                        if (hash.HasContent() && hashlist.Contains(hash))
                                                        {
                                                            Log.Info("Bild was already uploaded.");
                                                        }
                                                        else if (count < 100)
                                                        {
                                                            images.AppendChild(imageURL);
                                                            count++;
                                                            try
                                                            {
                                                                if (hash.HasContent() && !hashlist.Contains(hash))
                                                                    hashlist.Add(hash);
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                Log.Warning(e, shop);
                                                            }
                                                        }
                                                    }
                                                    continue;
                                                }

                                                // Otherwise the image has to fit every property of
                                                // the variant: for each property, at least one
                                                // space-separated word of its value must occur in
                                                // the image description, ignoring case. Example:
                                                // Farbe "Dunkel Blau" and Größe "XL" fit the
                                                // description "blau xl vorne" but not "blau vorne".
                                                var beschreibungFit = true;
                                                foreach (var eigenschaft in vako.Eigenschaften)
                                                {
                                                    try
                                                    {
                                                        var found = false;
                                                        foreach (var wertString in eigenschaft.Wert.ToString().Split(' '))
                                                        {
                                                            try
                                                            {
                                                                if (artikelBild.Beschreibung.ToLower().Contains(wertString.ToLower().Trim()))
                                                                {
                                                                    found = true;
                                                                    break;
                                                                }
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                Log.Warning(e, shop);
                                                            }
                                                        }
                                                        if (!found)
                                                        {
                                                            beschreibungFit = false;
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Warning(e, shop);
                                                    }
                                                }

                                                if (!beschreibungFit)
                                                    continue;

                                                if (!hash.HasContent() && artikelBild.Url.HasContent())
                                                {
                                                    hash = HashUtils.CalculateMd5Hash(artikelBild.Url);
                                                }
                                                if (!hash.HasContent())
                                                {
                                                    hash = HashUtils.CalculateMd5Hash(artikelBild.WawiId.ToString());
                                                }

                                                // The first fitting variant image is remembered for
                                                // products that have no main images.
                                                if(firstImage == null)
                                                {
                                                    firstImage = artikelBild;
                                                }
                                                firstImageWasUsed = true;

                                                // When the image has no URL but has image data, an
                                                // ArtikelBildUploadTask is run before the URL is
                                                // checked again.
                                                if (!artikelBild.Url.HasContent() && artikelBild.Image != null)
                                                {
                                                    new ArtikelBildUploadTask(artikelBild, this.licencekey).OnCreate();
                                                }

                                                if (artikelBild.Url.HasContent())
                                                {
                                                    if (hash.HasContent() && hashlist.Contains(hash))
                                                    {
                                                        Log.Info("Bild was already uploaded.");
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // Variant images go out as image elements containing
                                                            // imageURL plus optionDetails, which lists every
                                                            // property name and value without cutting.
                                                            XmlElement image = basisContainer.CreateElement("image");
                                                            XmlElement imageURL = basisContainer.CreateElement("imageURL");
                                                            imageURL.InnerText = artikelBild.Url;
                                                            image.AppendChild(imageURL);

                                                            XmlElement optionDetails = basisContainer.CreateElement("optionDetails");

                                                            List<string> vakoeigenschaften = new List<string>();
                                                            try
                                                            {
                                                                foreach (WertEigenschaft vakoEigenschaft in vako.Eigenschaften)
                                                                {
                                                                    XmlElement nameValueList = basisContainer.CreateElement("nameValueList");
                                                                    XmlElement name = basisContainer.CreateElement("name");
                                                                    XmlElement value = basisContainer.CreateElement("value");

                                                                    XmlNode nameValue = basisContainer.CreateCDataSection(vakoEigenschaft.Name);
                                                                    name.AppendChild(nameValue);

                                                                    XmlNode valueValue = basisContainer.CreateCDataSection(vakoEigenschaft.Wert.ToString());
                                                                    value.AppendChild(valueValue);

                                                                    try
                                                                    {
                                                                        if (!vakoeigenschaften.Contains(vakoEigenschaft.Wert.ToString()))
                                                                            vakoeigenschaften.Add(vakoEigenschaft.Wert.ToString());
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                        Log.Warning(e, shop);
                                                                    }

                                                                    nameValueList.AppendChild(name);
                                                                    nameValueList.AppendChild(value);
                                                                    optionDetails.AppendChild(nameValueList);
                                                                }
                                                                image.AppendChild(optionDetails);
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                Log.Warning(e, shop);
                                                            }

                                                            if (count < 100)
                                                            {
                                                                try
                                                                {
                                                                    if (hash.HasContent() && !hashlist.Contains(hash))
                                                                        hashlist.Add(hash);
                                                                }
                                                                catch { }

                                                                // When titles were collected, the image is added
                                                                // only if one of its values is contained in a title.
                                                                // Without titles, or without values, it is added
                                                                // directly. In both cases the hash is recorded once
                                                                // count is below 100.
                                                                if (titles.Count > 0 && vakoeigenschaften.Count > 0)
                                                                {
                                                                    bool found = false;
                                                                    foreach (var ve in vakoeigenschaften)
                                                                    {
                                                                        if (found)
                                                                            break;
                                                                        foreach (var t in titles)
                                                                        {
                                                                            if (t.Contains(ve))
                                                                            {
                                                                                images.AppendChild(image);
                                                                                count++;
                                                                                try
                                                                                {
                                                                                    if (hash.HasContent() && !hashlist.Contains(hash))
                                                                                        hashlist.Add(hash);
                                                                                }
                                                                                catch { }
                                                                                found = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    images.AppendChild(image);
                                                                    count++;
                                                                    try
                                                                    {
                                                                        if (hash.HasContent() && !hashlist.Contains(hash))
                                                                            hashlist.Add(hash);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Warning(e, shop);
                                                        }
                                                    }
                                                }
                                            }

                                        }

                                        // Puts the set-aside main images back after the chosen
                                        // variant's images, as long as fewer than 100 have been
                                        // counted.
                                        if(vakoVariantCheck && vakoArtikelVakoHash.HasContent())
                                        {
                                            if (!vakoArtikelVakoHash.Equals(vako.VakoHash))
                                                continue;
                                            foreach(XmlNode node in shorties)
                                            {
                                                if(count < 100)
                                                {
                                                    images.AppendChild(node);
                                                    count++;
                                                }
                                            }
                                        }

                                    }

                                    
                                }

                                // A product without main images gets the first fitting variant
                                // image as a plain imageURL.
                                if(artikel.ArtikelBilder.Count == 0)
                                {
                                    if (firstImageWasUsed && firstImage.Url.HasContent())
                                    {
                                        XmlElement imageURL = basisContainer.CreateElement("imageURL");
                                        imageURL.InnerText = firstImage.Url;

                                        if (count < 100)
                                        {
                                            images.AppendChild(imageURL);
                                            count++;
                                        }
                                    }
                                }

                                auction.AppendChild(images);
                            }

                            // One option element is created per payment flag, and only the active
                            // ones are appended below.
                            XmlElement payOptions = basisContainer.CreateElement("payOptions");

                            XmlElement wireTransfer = basisContainer.CreateElement("option");
                            if (usewireTransfer)
                                wireTransfer.InnerText = "wireTransfer";

                            XmlElement cashOnDelivery = basisContainer.CreateElement("option");
                            if (usecashOnDelivery)
                                cashOnDelivery.InnerText = "cashOnDelivery";
                            

                            XmlElement cash = basisContainer.CreateElement("option");
                            if (usecash)
                                cash.InnerText = "cash";

                            XmlElement escrow = basisContainer.CreateElement("option");
                            if (useescrow)
                                escrow.InnerText = "escrow";

                            XmlElement seeDescription = basisContainer.CreateElement("option");
                            if (useseeDescription)
                                seeDescription.InnerText = "seeDescription";

                            XmlElement clickAndBuy = basisContainer.CreateElement("option");
                            if (useclickAndBuy)
                                clickAndBuy.InnerText = "clickAndBuy";

                            XmlElement payPal = basisContainer.CreateElement("option");
                            if (usepayPal)
                                payPal.InnerText = "payPal";

                            XmlElement moneyBookers = basisContainer.CreateElement("option");
                            if (usemoneyBookers)
                                moneyBookers.InnerText = "moneyBookers";

                            XmlElement moneyBookersEscrow = basisContainer.CreateElement("option");
                            if (usemoneyBookersEscrow)
                                moneyBookersEscrow.InnerText = "moneyBookersEscrow";

                            XmlElement invoice = basisContainer.CreateElement("option");
                            if (useinvoice)
                                invoice.InnerText = "invoice";

                            XmlElement billsafe = basisContainer.CreateElement("option");
                            if (useBillSAFE)
                                billsafe.InnerText = "BillSAFE";

                            XmlElement sofortueberweisung = basisContainer.CreateElement("option");
                            if (useSofortueberweisung)
                                sofortueberweisung.InnerText = "Sofortueberweisung";

                            // The order of the options in payOptions is fixed here, independent of
                            // the order in which the flags were set.
                            if (usewireTransfer)
                                payOptions.AppendChild(wireTransfer);
                            if (usecashOnDelivery)
                                payOptions.AppendChild(cashOnDelivery);
                            if (useescrow)
                                payOptions.AppendChild(escrow);
                            if (useseeDescription)
                                payOptions.AppendChild(seeDescription);
                            if (useclickAndBuy)
                                payOptions.AppendChild(clickAndBuy);
                            if (usepayPal)
                                payOptions.AppendChild(payPal);
                            if (usemoneyBookers)
                                payOptions.AppendChild(moneyBookers);
                            if (usemoneyBookersEscrow)
                                payOptions.AppendChild(moneyBookersEscrow);
                            if (useinvoice)
                                payOptions.AppendChild(invoice);
                            if (useBillSAFE)
                                payOptions.AppendChild(billsafe);
                            if (useSofortueberweisung)
                                payOptions.AppendChild(sofortueberweisung);

                            auction.AppendChild(payOptions);

                            // One shipmethod per dictionary entry, with the key as its name
                            // attribute and the price with two decimals. For example, a "_nat"
                            // entry of 4.9 sends "4.90".
                            XmlElement shipmethods = basisContainer.CreateElement("shipmethods");
                            int shipmethodCounter = 0;
                            foreach (var stuff in this.shipmethodDic)
                            {
                                shipmethodCounter++;

                                XmlElement shipmethod = basisContainer.CreateElement("shipmethod");
                                shipmethod.SetAttributeNode(basisContainer.CreateAttribute("name"));
                                shipmethod.SetAttribute("name", stuff.Key);

                                XmlElement value = basisContainer.CreateElement("value");
                                // Pickup is sent as "yes" instead of a price.
                                if(stuff.Key.Equals("pickup_nat"))
                                {
                                    value.InnerText = "yes";
                                }
                                else
                                {
                                    value.InnerText = stuff.Value.ToString("0.00");
                                }
                                shipmethod.AppendChild(value);
                                shipmethods.AppendChild(shipmethod);
                            }
                            
                            if(shipmethodCounter == 0)
                            {
                                // add default
                                foreach (var item in artikelSettings.VersandkostenGroup)
                                {
                                    if(item.Key.Equals("pickup_nat"))
                                        continue;

                                    XmlElement shipmethod = basisContainer.CreateElement("shipmethod");
                                    shipmethod.SetAttributeNode(basisContainer.CreateAttribute("name"));
                                    shipmethod.SetAttribute("name", item.Key);

                                    XmlElement value = basisContainer.CreateElement("value");
                                    if (item.Key.Equals("pickup_nat"))
                                    {
                                        value.InnerText = "yes";
                                    }
                                    else
                                    {
                                        value.InnerText = item.Value.ToString("0.00");
                                    }
                                    shipmethod.AppendChild(value);
                                    shipmethods.AppendChild(shipmethod);
                                }

                            }

                            auction.AppendChild(shipmethods);
                        }
                        else
                        {
                            // Quick build: only price and quantity follow the first three
                            // elements.
                            auction.AppendChild(priceBuyNow);
                            auction.AppendChild(quantity);
                        }

                        // Only a fully built auction is added and counted.
                        auctions.AppendChild(auction);
                        AuctionsCount++;
                    }
                    catch (ItemException e)
                    {
                        // An ItemException is logged and rethrown, which ends the whole build; the
                        // tasks of this batch stay in artikelList.
                        Log.Warning("Could not create request", shop);
                        Log.Warning(e.Message, shop);

                        throw e;
                    }
                    catch (Exception e)
                    {
                        // Any other exception drops only this product. Its task stays in
                        // artikelList, so ParseResponse reports it as not updated.
                        Log.Warning("Could not create request", shop);
                        Log.Warning(e, shop);
                        continue;
                    }
                }
                else Log.Warning("artikel was null", shop);
            }

            // The auctions element is attached even when the loop added no auction to it.
            pc.AppendChild(auctions);

            basisContainer.AppendChild(pc);
            return basisContainer;
        }


        /// <summary>
        /// Reports every remaining task as successful, passing its product's ShopId, and then
        /// empties the list. A task that fails is skipped, and the others still get their call.
        /// </summary>
        protected override void SetSuccess()
        {
            try
            {
                foreach (var resulttask in this.artikelList)
                {
                    try
                    {
                        var artikel = resulttask.Item;
                        resulttask.OnSuccess(artikel.ShopId);
                    }
                    catch { }
                }
                this.artikelList.Clear();
            }
            catch { }
        }

        /// <summary>
        /// Collects the shop IDs the server confirmed and an error text per shop ID, then resolves
        /// each remaining task. Confirmed tasks succeed and their variants are saved; all others
        /// fail. The list is cleared afterwards.
        /// </summary>
        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            var confirmations = new List<string>();
            var errors = new Dictionary<string, string>();
            try
            {
                // Each /response/auction node reports one auction. A node without a status throws,
                // which ends the reading, and the tasks are then resolved from what was read so
                // far.
                var nodes = responseFromServer.SelectNodes("/response/auction");

                foreach (XmlNode node in nodes)
                {
                    // Only the exact status "success" counts as a confirmation; any other status
                    // is treated as an error.
                    var result = node.SelectSingleNode("status").InnerText;

                    if (result.Equals("success"))
                    {
                        var auctionShopId = node.SelectSingleNode("auctionID").InnerText;
                        try
                        {
                            confirmations.Add(auctionShopId);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            // A second error for the same auctionID makes Add throw, so the first
                            // error text is kept.
                            errors.Add(node.SelectSingleNode("auctionID").InnerText, node.SelectSingleNode("itemError").InnerText);
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }

            // On each confirmed product, the variants of that product sent in the request are
            // saved.
            foreach (var task in this.artikelList.Where(task => confirmations.Contains(task.Item.ShopId)))
            {
                // Unlike SetSuccess, which passes the ShopId, a confirmed task here is given null.
                task.OnSuccess(null);

                foreach (VakoArtikel vakoArtikel in this.vakoList.Where(vako => task.Item.VakoArtikel?.Contains(vako) == true))
                {
                    // Variants are saved under connector.Shop. The match checks that the variant
                    // is contained in this product's VakoArtikel.
                    UVariant.Save(this.unicorn, this.connector.Shop, vakoArtikel);
                }
            }

            // An unconfirmed task gets the server's error text for its ShopId, or "Could not
            // update item" when the answer said nothing about it.
            foreach (var task in this.artikelList.Where(task => !confirmations.Contains(task.Item.ShopId)))
            {
                if (errors.ContainsKey(task.Item.ShopId))
                {
                    task.OnError(new ItemError(errors[task.Item.ShopId], false).ToList());
                }
                else
                {
                    task.OnError(new ItemError("Could not update item", false).ToList());
                }
            }



            this.artikelList.Clear();
        }

        /// <summary>
        /// Request-level failure: every task in artikelList gets the same error, mapped from known
        /// message parts. The list is not cleared here.
        /// </summary>
        protected override void OnError(string error, string query)
        {
            foreach (var task in this.artikelList)
            {
                // Known messages map to fixed item errors: no auctions in the request, an article
                // already deleted or not found, or a non-numeric auctionID.
                if (error.Contains("No auctions found in Request"))
                {
                    task.OnError(ItemError.Sonstiges.Kommunikation.NoProductsInRequest.ToList());
                    continue;
                }
                else if (error.Contains("wurde bereits gelöscht") || error.Contains("wurde nicht gefunden") || error.Contains("exestiert nicht") || error.Contains("#xf6;scht"))
                {
                    task.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                    continue;
                }
                else if (error.Contains("auctionID not numeric"))
                {
                    task.OnError(ItemError.Artikel.Allgemeines.ShopIdIsInvalid.ToList());
                    continue;
                }
                else if (error.Contains("|"))
                {
                    // A message containing "|" is split into one ItemError per part, so "A|B"
                    // gives two errors. Any other message is passed on as a single error.
                    try
                    {
                        List<ItemError> erlist = new List<ItemError>();
                        foreach (string s in error.Split('|'))
                        {
                            erlist.Add(new ItemError(s, false));
                        }
                        task.OnError(erlist);
                    }
                    catch
                    {
                        task.OnError(new ItemError(error, false).ToList());
                    }
                }
                else
                {
                    task.OnError(new ItemError(error, false).ToList());
                }
            }
        }
    }
}
