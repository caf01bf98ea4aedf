/*
 * Builds one batched insert request that lists shop articles on the marketplace and reports the
 * outcome back to each article's ResultTask. Callers queue articles with AddArtikel. ToXml then
 * walks the queue and turns each article into one auction element, resolving its payment options,
 * shipping groups, categories, variants and images, and it drops any article that has no shipping
 * group. The queue in artikelList is the state shared between building and answering:
 * ParseResponse matches reply entries to it by WawiId, SetSuccess reports every queued task as
 * done, and OnError applies one error text to all of them. ParseResponse and SetSuccess empty the
 * queue afterwards. The payment and feature flag fields serve as scratch state and are reset at
 * the start of each article.
 */
namespace Draderel.Marketplace.Hood.Requests
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using Draderel.Common;
    using Draderel.Common.Database;
    using Draderel.Common.Database.Unicorn;
    using Draderel.Common.Enums;
    using Draderel.Common.Exceptions;
    using Draderel.Common.Interface;
    using Draderel.Common.Logging;
    using Draderel.Common.Settings;
    using Draderel.Common.Settings.Shops;
    using Draderel.Common.Upload;
    using Draderel.Common.Utils;
    using Draderel.Wawi.JTL;
    using Draderel.Utils;

    #endregion

    /// <summary>
    ///     The auction insert.
    /// </summary>
    internal class AuctionInsert : HoodRequest
    {
        #region Fields
        /// <summary>
        /// The renew.
        /// </summary>
        private bool renew;

        /// <summary>
        /// The use second category.
        /// </summary>
        private bool useSecondCategory;

        /// <summary>
        /// The category.
        /// </summary>
        private string category;

        /// <summary>
        /// The category 2.
        /// </summary>
        private string category2;

        /// <summary>
        /// The use bold.
        /// </summary>
        private bool useBold;

        /// <summary>
        /// The use background.
        /// </summary>
        private bool useBackground;

        /// <summary>
        /// The use gallery.
        /// </summary>
        private bool useGallery;

        /// <summary>
        /// The use category.
        /// </summary>
        private bool useCategory;

        /// <summary>
        /// The use xxl image.
        /// </summary>
        private bool useXXLImage;

        /// <summary>
        /// The use homepage.
        /// </summary>
        private bool useHomepage;

        /// <summary>
        /// The use homepage image.
        /// </summary>
        private bool useHomepageImage;

        /// <summary>
        /// The use wire transfer.
        /// </summary>
        private bool usewireTransfer;

        /// <summary>
        /// The use cash on delivery.
        /// </summary>
        private bool usecashOnDelivery;

        /// <summary>
        /// The use cash.
        /// </summary>
        private bool usecash;

        /// <summary>
        /// The use escrow.
        /// </summary>
        private bool useescrow;

        /// <summary>
        /// The use see description.
        /// </summary>
        private bool useseeDescription;

        /// <summary>
        /// The use click and buy.
        /// </summary>
        private bool useclickAndBuy;

        /// <summary>
        /// The use pay pal.
        /// </summary>
        private bool usepayPal;

        /// <summary>
        /// The use money bookers.
        /// </summary>
        private bool usemoneyBookers;

        /// <summary>
        /// The use money bookers escrow.
        /// </summary>
        private bool usemoneyBookersEscrow;

        /// <summary>
        /// The useinvoice.
        /// </summary>
        private bool useinvoice;

        /// <summary>
        /// The use BillSAFE.
        /// </summary>
        private bool useBillSAFE;

        /// <summary>
        /// Set inside ToXml for each article, first from the shop's payment settings and then from
        /// the article's function attributes. When it ends up true, one option element for it is
        /// added to payOptions.
        /// </summary>
        private bool useSofortueberweisung;

        /// <summary>
        /// The connector.
        /// </summary>
        private readonly HoodConnector connector;

        /// <summary>
        /// Passed to each ArtikelBildUploadTask that ToXml creates for a variant image that has
        /// image data but no URL yet.
        /// </summary>
        public String licencekey;

        /// <summary>
        /// ParseResponse uses this property only as context for its log warnings. ToXml takes its
        /// own shop parameter, which hides this property inside that method.
        /// </summary>
        public UShop shop { get; set; }

        /// <summary>
        /// ToXml reads every settings source through this connector: shop settings, article
        /// settings, the negative pseudo-id shipping groups, and the variant filter call.
        /// </summary>
        public DatabaseConnector unicorn { get; set; }

        /// <summary>
        /// Handed to JtlConnector.HasImage, which decides for each article image whether it is
        /// included in the request.
        /// </summary>
        public DatabaseConnector Wawi { get; set; }
        
        /// <summary>
        /// Only VersandKlassenMapping is read from it. That mapping turns an article's
        /// VersandKlasse into a shipping group number, with "6" when no entry exists, and it is
        /// consulted only when the article has fewer than two shipping groups.
        /// </summary>
        public MarketplaceSettings marketplaceSettings { get; set; }

        /// <summary>
        /// Queue of pending tasks. ToXml loops over a copy of it so that entries can be removed
        /// during the loop. The response handlers answer whatever remains and then, in
        /// ParseResponse and SetSuccess, clear it.
        /// </summary>
        public List<ResultTask<Artikel>> artikelList = new List<ResultTask<Artikel>>();

        private string ifIsSoldOutOption = "hide";

        private List<VakoArtikel> vakoList = new List<VakoArtikel>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AuctionInsert"/> class.
        /// </summary>
        /// <param name="connector">
        /// The connector.
        /// </param>
        public AuctionInsert(HoodConnector connector)
        {
            // The connector supplies the list of supported payment types, plus the attribute keys
            // (keysWithoutDefinedValues and keysWithDefinedValues) that ToXml maps onto auction
            // elements.
            this.connector = connector;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether use wire transfer.
        /// </summary>
        public bool WireTransfer
        {
            // Plain accessors. ToXml resets the payment flags for each article and rebuilds them
            // from shop settings and function attributes, so a value set through these properties
            // is overwritten while the request is built.
            get
            {
                return this.usewireTransfer;
            }

            set
            {
                this.usewireTransfer = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use cash on delivery.
        /// </summary>
        public bool CashOnDelivery
        {
            get
            {
                return this.usecashOnDelivery;
            }

            set
            {
                this.usecashOnDelivery = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use cash.
        /// </summary>
        public bool Cash
        {
            get { return false; }

            set
            {
                this.usecash = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use escrow.
        /// </summary>
        public bool Escrow
        {
            get
            {
                return this.useescrow;
            }

            set
            {
                this.useescrow = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use see description.
        /// </summary>
        public bool SeeDescription
        {
            get
            {
                return this.useseeDescription;
            }

            set
            {
                this.useseeDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use click and buy.
        /// </summary>
        public bool ClickAndBuy
        {
            get
            {
                return this.useclickAndBuy;
            }

            set
            {
                this.useclickAndBuy = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use pay pal.
        /// </summary>
        public bool PayPal
        {
            get
            {
                return this.usepayPal;
            }

            set
            {
                this.usepayPal = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use money bookers.
        /// </summary>
        public bool MoneyBookers
        {
            get
            {
                return this.usemoneyBookers;
            }

            set
            {
                this.usemoneyBookers = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use money bookers escrow.
        /// </summary>
        public bool MoneyBookersEscrow
        {
            get
            {
                return this.usemoneyBookersEscrow;
            }

            set
            {
                this.usemoneyBookersEscrow = value;
            }
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        public override string FunctionName
        {
            get
            {
                // The operation name of this request. Every queued article is sent in one call
                // under this name.
                return "auctionInsert";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The add artikel.
        /// </summary>
        /// <param name="artikel">
        /// The artikel.
        /// </param>
        public void AddArtikel(ResultTask<Artikel> artikel)
        {
            // Only queues the task; nothing is checked until ToXml runs. Duplicates are kept, so
            // an article added twice produces two auction elements, and both tasks are answered
            // from the same reply entry.
            this.artikelList.Add(artikel);
        }

        /// <summary>
        /// The add artikel.
        /// </summary>
        /// <param name="artikel">
        /// The artikel.
        /// </param>
        public void AddArtikel(List<ResultTask<Artikel>> artikel)
        {
            // Appends the tasks in their given order. A null list makes AddRange throw
            // ArgumentNullException.
            this.artikelList.AddRange(artikel);
        }

        /// <summary>
        ///     The ifIsSoldOut.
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
        /// The category.
        /// </summary>
        public string Category
        {
            get
            {
                return this.category;
            }

            set
            {
                this.category = value;
            }
        }

        /// <summary>
        /// The category 2.
        /// </summary>
        public string Category2
        {
            get
            {
                return this.category2;
            }

            set
            {
                this.category2 = value;
            }
        }

        /// <summary>
        /// The renew.
        /// </summary>
        public bool Renew
        {
            // ToXml reads this value for every article and writes the autoRenew element as "yes"
            // when it is true and "no" otherwise.
            get { return renew; }
            set { renew = value; }
        }

        /// <summary>
        /// The use second category.
        /// </summary>
        public bool UseSecondCategory
        {
            // ToXml reads this flag together with Category2 when it builds the category2ID
            // element.
            get
            {
                return this.useSecondCategory;
            }

            set
            {
                this.useSecondCategory = value;
            }
        }

        /// <summary>
        /// The use bold.
        /// </summary>
        public bool UseBold
        {
            get
            {
                return this.useBold;
            }

            set
            {
                this.useBold = value;
            }
        }

        /// <summary>
        /// The use background.
        /// </summary>
        public bool UseBackground
        {
            get
            {
                return this.useBackground;
            }

            set
            {
                this.useBackground = value;
            }
        }

        /// <summary>
        /// The use gallery.
        /// </summary>
        public bool UseGallery
        {
            get
            {
                return this.useGallery;
            }

            set
            {
                this.useGallery = value;
            }
        }

        /// <summary>
        /// The use category.
        /// </summary>
        public bool UseCategory
        {
            get
            {
                return this.useCategory;
            }

            set
            {
                this.useCategory = value;
            }
        }

        /// <summary>
        /// The use xxl image.
        /// </summary>
        public bool UseXXLImage
        {
            get
            {
                return this.useXXLImage;
            }

            set
            {
                this.useXXLImage = value;
            }
        }

        /// <summary>
        /// The use homepage.
        /// </summary>
        public bool UseHomepage
        {
            get
            {
                return this.useHomepage;
            }

            set
            {
                this.useHomepage = value;
            }
        }

        /// <summary>
        /// The use homepage image.
        /// </summary>
        public bool UseHomepageImage
        {
            get
            {
                return this.useHomepageImage;
            }

            set
            {
                this.useHomepageImage = value;
            }
        }

        /// <summary>
        /// The to xml.
        /// </summary>
        /// <param name="shop">
        /// The shop.
        /// </param>
        /// <returns>
        /// The <see cref="XmlDocument"/>.
        /// </returns>
        protected override XmlDocument ToXml(UShop shop)
        {
            // All nodes are created from basisContainer. The api container and the auctions list
            // are attached only at the very end, after every queued article has been processed.
            XmlElement apiContainer = this.CreateApiContainer();
            
            XmlElement auctions = this.basisContainer.CreateElement("auctions");
            // shopSettings supplies the payment settings per Zahlungsart and ShopInsteadOfTrigger,
            // which limits which variants are listed.
            ShopSettings shopSettings = SettingsConnector.LoadSettings(this.unicorn, shop, false);
            
            // The same shop settings are loaded a second time and converted to HoodShopSettings.
            // This gives the shop mode, which sets the image limit and the variant layout, and the
            // free-shipping thresholds for each region.
            HoodShopSettings hoodShopSettings = SettingsConnector.LoadSettings(this.unicorn, shop, false).To<HoodShopSettings>();

            // The loop runs over a copy made by ToList because articles without a shipping group
            // are removed from artikelList inside the loop. Enumerating the list itself would
            // throw InvalidOperationException on the step after a removal.
            foreach (ResultTask<Artikel> artikelTask in this.artikelList.ToList())
            {
                Artikel article = artikelTask.Item;
                // Maps shipping method names to costs for this article. The keys carry a region
                // suffix such as _nat or _eu, which the free-shipping checks match with Contains.
                // Dictionary.Add throws on a key that is already present, so the first source that
                // adds a key keeps it.
                Dictionary<string, double> shpGrps = new Dictionary<string, double>();

                // Tasks without an item are skipped. No auction is built for them, and they stay
                // in the queue.
                if (article != null)
                {
                    // Image limit for this article, chosen by shop mode: 15 for ShopProducts, 5
                    // for DefaultListing, 2 for any other mode. In ShopProducts mode the limit
                    // grows by one for each variant option written, and it is capped at 100 before
                    // images are collected. Example: ShopProducts with 4 options allows up to 19
                    // images.
                    int maxVarCount = hoodShopSettings.ShopMode == HoodShopSettings.ShopModeEnum.ShopProducts ? 15 : hoodShopSettings.ShopMode == HoodShopSettings.ShopModeEnum.DefaultListing ? 5 : 2;
                    // A general exception while building one article is logged, and that article
                    // is left out of the request. Its task still stays in the queue, so the
                    // response handlers answer it later.
                    try
                    {
                        // Article-level settings. Their VersandkostenGroup is the first shipping
                        // source, and it is also written unchanged as a fallback when no other
                        // shipmethod is produced.
                        ArtikelSettings settings = SettingsConnector.LoadSettings(this.unicorn, shop, article);
                        
                        // Every flag is cleared for each article so that choices made for the
                        // previous article in the batch do not carry over. The flags are then
                        // rebuilt from the shop's payment settings and the article's function
                        // attributes.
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

                        // For each payment type the connector supports, the shop's stored setting
                        // for that type is looked up. If the shop has none, a fresh
                        // ZahlungsartEinstellung holding only the type is used, and its Aktiv
                        // value decides the flag.
                        foreach (Zahlungsart toAdds in connector.SupportedZahlungsarten)
                        {
                            ZahlungsartEinstellung toAdd = new ZahlungsartEinstellung
                            {
                                Zahlungsart = toAdds
                            };
                            // A null settings list is treated as empty. If several entries share
                            // one Zahlungsart, the last one wins, because the loop does not stop
                            // at the first match.
                            foreach (ZahlungsartEinstellung zahlungsartEinstellung in shopSettings.ZahlungsartEinstellungen ?? new List<ZahlungsartEinstellung>())
                            {
                                if (zahlungsartEinstellung.Zahlungsart == toAdds)
                                {
                                    toAdd = zahlungsartEinstellung;
                                }
                            }
                            // Each listed type copies Aktiv into its flag. A supported type that
                            // is not listed leaves every flag unchanged. The cash and the second
                            // escrow flags are not set here; only function attributes can turn
                            // them on.
                            switch (toAdds)
                            {
                                case Zahlungsart.Ueberweisung:
                                    usewireTransfer = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.Nachnahme:
                                    usecashOnDelivery = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.Treuhand:
                                    useescrow = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.OffenerVerkauf:
                                    useseeDescription = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.ClickAndBuy:
                                    useclickAndBuy = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.Paypal:
                                    usepayPal = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.Moneybookers:
                                    usemoneyBookers = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.Rechnung:
                                    useinvoice = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.BillSAFE:
                                    useBillSAFE = toAdd.Aktiv;
                                    break;
                                case Zahlungsart.Sofortueberweisung:
                                    useSofortueberweisung = toAdd.Aktiv;
                                    break;
                            }
                        }

                        // Function attributes override the shop settings for this article. A value
                        // of "ja" turns a payment flag on and "nein" turns it off; the value is
                        // lower-cased first, so its case does not matter. Keys are compared
                        // case-sensitively, so only the exact lower-case spellings shown here
                        // match.
                        foreach (KeyValuePair<string, string> tag in article.FunktionsAttribute)
                        {
                            if (tag.Value != null && tag.Value.HasContent() && tag.Value.ToLower().Equals("ja"))
                            {
                                if (tag.Key.Equals("wiretransfer"))
                                {
                                    this.usewireTransfer = true;
                                }

                                if (tag.Key.Equals("cashondelivery"))
                                {
                                    this.usecashOnDelivery = true;
                                }

                                if (tag.Key.Equals("cash"))
                                {
                                    this.usecash = true;
                                }

                                if (tag.Key.Equals("escrow"))
                                {
                                    this.useescrow = true;
                                }

                                if (tag.Key.Equals("seedescription"))
                                {
                                    this.useseeDescription = true;
                                }

                                if (tag.Key.Equals("clickandbuy"))
                                {
                                    this.useclickAndBuy = true;
                                }

                                if (tag.Key.Equals("paypal"))
                                {
                                    this.usepayPal = true;
                                }

                                if (tag.Key.Equals("moneybookers"))
                                {
                                    this.usemoneyBookers = true;
                                }

                                if (tag.Key.Equals("moneybookersescrow"))
                                {
                                    this.usemoneyBookersEscrow = true;
                                }

                                if (tag.Key.Equals("invoice"))
                                {
                                    this.useinvoice = true;
                                }

                                if (tag.Key.Equals("billsafe"))
                                {
                                    this.useBillSAFE = true;
                                }

                                if (tag.Key.Equals("sofortueberweisung") || tag.Key.Equals("sofortüberweisung"))
                                {
                                    this.useSofortueberweisung = true;
                                }

                                if (tag.Key.Equals("pickup_nat"))
                                {
                                    // pickup_nat is added with cost 1 before any settings groups,
                                    // so a settings entry with the same key later fails its Add
                                    // and is skipped. It counts toward the shpGrps.Count checks
                                    // below but is never written out as a shipmethod.
                                    shpGrps.Add("pickup_nat", 1);
                                }
                            }

                            // The "nein" branch mirrors the payment keys, also covers the listing
                            // feature keys, and removes pickup_nat again only when it is present.
                            if (tag.Value != null && tag.Value.HasContent() && tag.Value.ToLower().Equals("nein"))
                            {
                                if (tag.Key.Equals("fett"))
                                {
                                    this.useBold = false;
                                }

                                if (tag.Key.Equals("hervorheben"))
                                {
                                    this.useBackground = false;
                                }

                                if (tag.Key.Equals("galerie"))
                                {
                                    this.useGallery = false;
                                }

                                if (tag.Key.Equals("xxlbild"))
                                {
                                    this.useXXLImage = false;
                                }

                                if (tag.Key.Equals("homepagebenutzen"))
                                {
                                    this.useHomepage = false;
                                }

                                if (tag.Key.Equals("homepagebildbenutzen"))
                                {
                                    this.useHomepageImage = false;
                                }

                                if (tag.Key.Equals("wiretransfer"))
                                {
                                    this.usewireTransfer = false;
                                }

                                if (tag.Key.Equals("cashondelivery"))
                                {
                                    this.usecashOnDelivery = false;
                                }

                                if (tag.Key.Equals("cash"))
                                {
                                    this.usecash = false;
                                }

                                if (tag.Key.Equals("escrow"))
                                {
                                    this.useescrow = false;
                                }

                                if (tag.Key.Equals("seedescription"))
                                {
                                    this.useseeDescription = false;
                                }

                                if (tag.Key.Equals("clickandbuy"))
                                {
                                    this.useclickAndBuy = false;
                                }

                                if (tag.Key.Equals("paypal"))
                                {
                                    this.usepayPal = false;
                                }

                                if (tag.Key.Equals("moneybookers"))
                                {
                                    this.usemoneyBookers = false;
                                }

                                if (tag.Key.Equals("moneybookersescrow"))
                                {
                                    this.usemoneyBookersEscrow = false;
                                }

                                if (tag.Key.Equals("invoice"))
                                {
                                    this.useinvoice = false;
                                }

                                if (tag.Key.Equals("billsafe"))
                                {
                                    this.useBillSAFE = false;
                                }

                                if (tag.Key.Equals("sofortueberweisung") || tag.Key.Equals("sofortüberweisung"))
                                {
                                    this.useSofortueberweisung = false;
                                }

                                if (tag.Key.Equals("pickup_nat") && shpGrps.ContainsKey("pickup_nat"))
                                {
                                    shpGrps.Remove("pickup_nat");
                                }
                            }
                        }

                        // Effective selling price for the free-shipping checks. The reduced price
                        // replaces the normal price only when it is positive and more than 0.01
                        // below it. Example: Preis 20.00 with PreisReduziert 19.99 keeps 20.00,
                        // while PreisReduziert 19.50 gives 19.50.
                        double price = Convert.ToDouble(article.Preis);

                        if (article.PreisReduziert > 0 && article.PreisReduziert < article.Preis - 0.01M)
                        {
                            price = Convert.ToDouble(article.PreisReduziert);
                        }
                        
                        // Copies the article's own shipping groups into shpGrps. A group's cost
                        // drops to 0 when its region has a positive free-shipping threshold and
                        // the effective price reaches that threshold.
                        foreach (KeyValuePair<string, double> obj in settings.VersandkostenGroup)
                        {
                            try
                            {
                                var usedPrices = obj.Value;
                                // A threshold of 0 or less switches free shipping off for that
                                // region. "Reaching" means above the threshold or within 0.0001 of
                                // it. Example: with ShippingCostFreeNat 50, a price of 50.00 or
                                // 79.90 sets every _nat group to 0, while 49.99 keeps the
                                // configured cost.
                                if (hoodShopSettings.ShippingCostFreeNat > 0 && obj.Key.Contains("_nat"))
                                {
                                    if (price > hoodShopSettings.ShippingCostFreeNat || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeNat, 0.0001))
                                    {
                                        usedPrices = 0;
                                    }
                                }
                                if (hoodShopSettings.ShippingCostFreeEu > 0 && obj.Key.Contains("_eu"))
                                {
                                    if (price > hoodShopSettings.ShippingCostFreeEu || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeEu, 0.0001))
                                    {
                                        usedPrices = 0;
                                    }
                                }
                                if (hoodShopSettings.ShippingCostFreeAt > 0 && obj.Key.Contains("_at"))
                                {
                                    if (price > hoodShopSettings.ShippingCostFreeAt || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeAt, 0.0001))
                                    {
                                        usedPrices = 0;
                                    }
                                }
                                if (hoodShopSettings.ShippingCostFreeCh > 0 && obj.Key.Contains("_ch"))
                                {
                                    if (price > hoodShopSettings.ShippingCostFreeCh || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeCh, 0.0001))
                                    {
                                        usedPrices = 0;
                                    }
                                }
                                if (hoodShopSettings.ShippingCostFreeInt > 0 && obj.Key.Contains("_int"))
                                {
                                    if (price > hoodShopSettings.ShippingCostFreeInt || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeInt, 0.0001))
                                    {
                                        usedPrices = 0;
                                    }
                                }

                                // Add throws on a key that is already present, for example
                                // pickup_nat coming from an attribute. The catch turns this into a
                                // verbose log line, so the earlier value keeps priority.
                                shpGrps.Add(obj.Key, usedPrices);
                            }
                            catch
                            {
                                Log.Verbose("Funktionsattribut mit diesen Versandkosten war schon vorhanden und hat höhere Priorität: {0}", obj.Key);
                            }
                        }
                        // Fewer than two groups counts as too few. The article then looks for a
                        // shipping group number in its function attributes or in the shipping
                        // class mapping.
                        if (shpGrps.Count < 2)
                        {
                            // This extra lookup runs only when the article has a versandgruppe or
                            // versandkostengruppe attribute, or when its VersandKlasse maps to a
                            // number below 6. An unmapped class falls back to "6" and so does not
                            // qualify.
                            if ((article.FunktionsAttribute != null && (article.FunktionsAttribute.ContainsKey("versandgruppe") || article.FunktionsAttribute.ContainsKey("versandkostengruppe"))) || Convert.ToInt32(marketplaceSettings.VersandKlassenMapping.Get(article.VersandKlasse, "6")) < 6)
                            {
                                try
                                {
                                    Artikel inst = new Artikel();
                                    // The group number is taken from versandgruppe, then
                                    // versandkostengruppe, then the class mapping. It is negated
                                    // and used as the WawiId of a pseudo article, and that pseudo
                                    // article's settings are loaded. Example: versandgruppe "3"
                                    // gives WawiId -3. A non-numeric value throws, and the outer
                                    // catch only logs it.
                                    inst.WawiId = -1 * Convert.ToInt32(article.FunktionsAttribute.Get("versandgruppe", article.FunktionsAttribute.Get("versandkostengruppe", marketplaceSettings.VersandKlassenMapping.Get(article.VersandKlasse, "6"))));
                                    // Only group numbers 1 to 5, which are ids -5 to -1, are
                                    // looked up. Group 0, groups above 5 and negative attribute
                                    // values, which turn into positive ids, are ignored.
                                    if (inst.WawiId >= -5 && inst.WawiId < 0)
                                    {
                                        ArtikelSettings msettings = SettingsConnector.LoadSettings(this.unicorn, shop, inst);
                                        foreach (KeyValuePair<string, double> obj in msettings.VersandkostenGroup)
                                        {
                                            try
                                            {
                                                // Applies the same free-shipping zeroing as for the
                                                // article's own groups. Keys already present keep
                                                // their earlier value because Add fails for them.
                                                var usedPrices = obj.Value;
                                                if (hoodShopSettings.ShippingCostFreeNat > 0 && obj.Key.Contains("_nat"))
                                                {
                                                    if (price > hoodShopSettings.ShippingCostFreeNat || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeNat, 0.0001))
                                                    {
                                                        usedPrices = 0;
                                                    }
                                                }
                                                if (hoodShopSettings.ShippingCostFreeEu > 0 && obj.Key.Contains("_eu"))
                                                {
                                                    if (price > hoodShopSettings.ShippingCostFreeEu || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeEu, 0.0001))
                                                    {
                                                        usedPrices = 0;
                                                    }
                                                }
                                                if (hoodShopSettings.ShippingCostFreeAt > 0 && obj.Key.Contains("_at"))
                                                {
                                                    if (price > hoodShopSettings.ShippingCostFreeAt || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeAt, 0.0001))
                                                    {
                                                        usedPrices = 0;
                                                    }
                                                }
                                                if (hoodShopSettings.ShippingCostFreeCh > 0 && obj.Key.Contains("_ch"))
                                                {
                                                    if (price > hoodShopSettings.ShippingCostFreeCh || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeCh, 0.0001))
                                                    {
                                                        usedPrices = 0;
                                                    }
                                                }
                                                if (hoodShopSettings.ShippingCostFreeInt > 0 && obj.Key.Contains("_int"))
                                                {
                                                    if (price > hoodShopSettings.ShippingCostFreeInt || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeInt, 0.0001))
                                                    {
                                                        usedPrices = 0;
                                                    }
                                                }

                                                shpGrps.Add(obj.Key, usedPrices);
                                            }
                                            catch
                                            {
                                                Log.Verbose("Funktrionsattribut mit diesen Versandkosten war schon vorhanden und hat höhere Priorität: {0}", obj.Key);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Verbose(ex);
                                }

                            }
                        }
                        // If there are still fewer than two groups, the groups stored under pseudo
                        // id -1 are merged in. This again never overwrites a key that is already
                        // present.
                        if (shpGrps.Count < 2)
                        {
                            Artikel inst = new Artikel();
                            inst.WawiId = -1;
                            foreach (KeyValuePair<string, double> obj in SettingsConnector.LoadSettings(this.unicorn, shop, inst).VersandkostenGroup)
                            {
                                try
                                {
                                    var usedPrices = obj.Value;
                                    if (hoodShopSettings.ShippingCostFreeNat > 0 && obj.Key.Contains("_nat"))
                                    {
                                        if (price > hoodShopSettings.ShippingCostFreeNat || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeNat, 0.0001))
                                        {
                                            usedPrices = 0;
                                        }
                                    }
                                    if (hoodShopSettings.ShippingCostFreeEu > 0 && obj.Key.Contains("_eu"))
                                    {
                                        if (price > hoodShopSettings.ShippingCostFreeEu || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeEu, 0.0001))
                                        {
                                            usedPrices = 0;
                                        }
                                    }
                                    if (hoodShopSettings.ShippingCostFreeAt > 0 && obj.Key.Contains("_at"))
                                    {
                                        if (price > hoodShopSettings.ShippingCostFreeAt || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeAt, 0.0001))
                                        {
                                            usedPrices = 0;
                                        }
                                    }
                                    if (hoodShopSettings.ShippingCostFreeCh > 0 && obj.Key.Contains("_ch"))
                                    {
                                        if (price > hoodShopSettings.ShippingCostFreeCh || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeCh, 0.0001))
                                        {
                                            usedPrices = 0;
                                        }
                                    }
                                    if (hoodShopSettings.ShippingCostFreeInt > 0 && obj.Key.Contains("_int"))
                                    {
                                        if (price > hoodShopSettings.ShippingCostFreeInt || MathUtils.IsApproximatelyEqual(price, hoodShopSettings.ShippingCostFreeInt, 0.0001))
                                        {
                                            usedPrices = 0;
                                        }
                                    }

                                    shpGrps.Add(obj.Key, usedPrices);
                                }
                                catch
                                {
                                    Log.Verbose("Funktrionsattribut mit diesen Versandkosten war schon vorhanden und hat höhere Priorität: {0}", obj.Key);
                                }
                            }
                        }

                        // An article with no shipping group at all is reported as an error and
                        // taken out of the request and its task list, so an empty request does not
                        // report it as a success. The rest of the batch still goes on.
                        if (shpGrps.Count == 0)
                        {
                            Log.Warning("No Shipping group was found!", shop);
                            artikelTask.OnError.Invoke(ItemError.Artikel.Allgemeines.ShippingGroupIsMissing.ToList());
                            this.artikelList.Remove(artikelTask);
                            continue;

                        }

                        // The elements are created first and appended later in a fixed order.
                        // auctionName, description, ean, isbn, mpn, packagingSize, priceBuyNow and
                        // quantity can still be replaced by single-variant values before they are
                        // appended.
                        XmlElement auction = this.basisContainer.CreateElement("auction");

                        XmlElement auctionMode = this.basisContainer.CreateElement("auctionMode");
                        // Every auction is sent in shopProduct mode and, further down, with
                        // publishAsAuction "no", whatever the article data says.
                        auctionMode.InnerText = "shopProduct";

                        XmlElement categoryID = this.basisContainer.CreateElement("categoryID");
                        categoryID.InnerText = article.PortalId;

                        XmlElement auctionName = this.basisContainer.CreateElement("auctionName");
                        // The name goes into a CDATA section so that markup characters are sent
                        // unchanged. Cut shortens it to 75 characters.
                        XmlNode auctionNameCData = this.basisContainer.CreateCDataSection(article.Name.Cut(75));
                        auctionName.AppendChild(auctionNameCData);

                        XmlElement auctionNameSubTitle = null;
                        // The subtitle element is built only when the untertitel attribute has
                        // content, and it is cut to 79 characters. Any exception here leaves the
                        // subtitle out without logging.
                        try
                        {
                            if (article.FunktionsAttribute != null)
                            {
                                if (article.FunktionsAttribute.ContainsKey("untertitel") && article.FunktionsAttribute["untertitel"].HasContent())
                                {
                                    auctionNameSubTitle = this.basisContainer.CreateElement("auctionNameSubTitle");
                                    XmlNode auctionNameSubTitleCData = this.basisContainer.CreateCDataSection(article.FunktionsAttribute["untertitel"].Cut(79));
                                    auctionNameSubTitle.AppendChild(auctionNameSubTitleCData);
                                }
                            }
                        }
                        catch
                        {
                        }

                        XmlElement quantity = this.basisContainer.CreateElement("quantity");
                        // Stock is rounded down to a whole number, so 7.9 is sent as "7".
                        quantity.InnerText = Math.Floor(article.Lagerbestand).ToString("0");

                        XmlElement condition = this.basisContainer.CreateElement("condition");
                        // Any condition not listed in this switch is sent as "new".
                        switch (article.Condition)
                        {
                            case Condition.gut:
                                condition.InnerText = "likeNew";
                                break;
                            case Condition.sehrGut:
                                condition.InnerText = "veryGood";
                                break;
                            case Condition.wieNeu:
                            case Condition.überholt:
                            case Condition.SelectedNew:
                                condition.InnerText = "usedGood";
                                break;
                            case Condition.akzeptabel:
                                condition.InnerText = "acceptable";
                                break;
                            case Condition.Selected:
                                condition.InnerText = "refurbished";
                                break;
                            case Condition.defekt:
                                condition.InnerText = "defect";
                                break;
                            default:
                                condition.InnerText = "new";
                                break;
                        }

                        XmlElement description = this.basisContainer.CreateElement("description");
                        // An empty description is replaced by Constants.BeschreibungFolgtLong. A
                        // body shorter than 100 characters gets Constants.BeschreibungFolgtMiddle
                        // appended after two line breaks. A body longer than 63989 characters is
                        // cut to its first 63988, so a 70,000-character body ends up with 63,988
                        // characters.
                        string body = (article.Beschreibung.HasContent() ? article.Beschreibung : Constants.BeschreibungFolgtLong);

                        if (body.Length < 100)
                        {
                            body = body + "<br><br>" + Constants.BeschreibungFolgtMiddle;
                        }

                        if (body.Length > 63989)
                        {
                            body = body.Substring(0, 63988);
                        }

                        XmlNode descriptionCData = this.basisContainer.CreateCDataSection(body);
                        description.AppendChild(descriptionCData);

                        XmlElement startDate = this.basisContainer.CreateElement("startDate");
                        // Start date and time come from the local clock at build time, so every
                        // article in one request shares roughly the same start.
                        startDate.InnerText = DateTime.Today.ToString("dd.MM.yyyy");

                        XmlElement startTime = this.basisContainer.CreateElement("startTime");
                        startTime.InnerText = DateTime.Now.ToString("HH:mm");

                        XmlElement durationInDays = this.basisContainer.CreateElement("durationInDays");
                        // Every listing is sent with a fixed duration of 14 days.
                        durationInDays.InnerText = "14";

                        XmlElement autoRenew = this.basisContainer.CreateElement("autoRenew");
                        autoRenew.InnerText = renew ? "yes" : "no";

                        XmlElement priceBuyNow = this.basisContainer.CreateElement("priceBuyNow");
                        // Written with two decimals. The block below replaces this with the
                        // reduced price under the same 0.01 rule that was used for the effective
                        // price.
                        priceBuyNow.InnerText = article.Preis.ToString("0.00");

                        if (article.PreisReduziert > 0 && article.PreisReduziert < article.Preis - 0.01M)
                        {
                            // priceBuyNowPreisReduziert refers to the same element, so this
                            // overwrites the normal price that was already written.
                            XmlElement priceBuyNowPreisReduziert = priceBuyNow;
                            priceBuyNowPreisReduziert.InnerText = article.PreisReduziert.ToString("0.00");
                        }

                        XmlElement salesTax = this.basisContainer.CreateElement("salesTax");
                        salesTax.InnerText = article.MwSt.Satz.ToString("0.00");

                        XmlElement packagingSize = this.basisContainer.CreateElement("packagingSize");

                        XmlElement packagingUnit = this.basisContainer.CreateElement("packagingUnit");

                        // packagingSet records that the article itself has a mapped base-price
                        // unit. packagingUnitSet records that the unit was taken from a variant
                        // instead. Together they decide below whether packagingSize and
                        // packagingUnit are appended.
                        bool packagingSet = false;
                        bool packagingUnitSet = false;
                        // The base-price unit is mapped to the marketplace's unit codes, and some
                        // units are scaled by a multiplier. Example: Unit.ZentiMeter with Volume 250 gives
                        // size "2.5" and unit "m". A unit not listed leaves the string empty, so
                        // nothing is marked as set.
                        if (article.Grundpreis != null)
                        {
                            string valueString = String.Empty;
                            double multiplier = 1;
                   

                            switch (article.Grundpreis.Unit)
                            {
                                case Unit.Gramm:
                                    valueString = "g";
                                    break;
                                case Unit.KiloGramm:
                                    valueString = "kg";
                                    break;
                                case Unit.KubikMeter:
                                    valueString = "cqm";
                                    break;
                                case Unit.Liter:
                                    valueString = "l";
                                    break;
                                case Unit.KiloMeter:
                                    valueString = "m";
                                    multiplier = 1000;
                                    break;
                                case Unit.Meter:
                                    valueString = "m";
                                    break;
                                case Unit.Milliliter:
                                    valueString = "ml";
                                    break;
                                case Unit.MilliMeter:
                                    valueString = "m";
                                    multiplier = 0.001;
                                    break;
                                case Unit.QuadratMeter:
                                    valueString = "qm";
                                    break;
                                case Unit.ZentiMeter:
                                    valueString = "m";
                                    multiplier = 0.01;
                                    break;
                                case Unit.Stück:
                                    valueString = "Stk";
                                    break;
                            }

                            if (valueString.HasContent())
                            {
                                packagingSize.InnerText = (article.Grundpreis.Volume * multiplier).ShrinkDecimalToString(3);
                                packagingUnit.InnerText = valueString;
                                packagingSet = true;
                            }
                        }

                        XmlElement category2ID = this.basisContainer.CreateElement("category2ID");

                        if (this.useSecondCategory && this.category2.HasContent())
                        {
                            category2ID.InnerText = this.category2;
                        }

                        // Each feature element is filled with "yes" from its flag and, further
                        // down, appended only under the same flag.
                        XmlElement boldTitle = this.basisContainer.CreateElement("featureBoldTitle");

                        if (this.useBold)
                        {
                            boldTitle.InnerText = "yes";
                        }

                        XmlElement backgroundColor = this.basisContainer.CreateElement("featureBackGroundColor");

                        if (this.useBackground)
                        {
                            backgroundColor.InnerText = "yes";
                        }

                        XmlElement gallery = this.basisContainer.CreateElement("featureGallery");

                        if (this.useGallery)
                        {
                            gallery.InnerText = "yes";
                        }

                        XmlElement featureCategory = this.basisContainer.CreateElement("featureCategory");

                        if (this.useCategory)
                        {
                            featureCategory.InnerText = "yes";
                        }

                        XmlElement featureHomePage = this.basisContainer.CreateElement("featureHomePage");

                        if (this.useHomepage)
                        {
                            featureHomePage.InnerText = "yes";
                        }

                        XmlElement featureHomePageImage = this.basisContainer.CreateElement("featureHomePageImage");

                        if (this.useHomepageImage)
                        {
                            featureHomePageImage.InnerText = "yes";
                        }

                        XmlElement xxlImage = this.basisContainer.CreateElement("featureXXLImage");

                        if (this.useXXLImage)
                        {
                            xxlImage.InnerText = "yes";
                        }

                        // These three elements receive up to three category ids, filled in the
                        // order the qualifying categories are found.
                        XmlElement prodCatID = this.basisContainer.CreateElement("prodCatID");
                        XmlElement prodCat2ID = this.basisContainer.CreateElement("prodCatID2");
                        XmlElement prodCat3ID = this.basisContainer.CreateElement("prodCatID3");

                        int categoryCount = 0;

                        // At most three product categories are sent. Only categories with a shop
                        // id and status Uploaded count.
                        foreach (Kategorie category in article.Kategorien)
                        {
                            if (category.ShopId.HasContent() && category.Status == StatusValue.Uploaded && categoryCount < 3)
                            {
                                categoryCount++;
                                switch (categoryCount)
                                {
                                    case 1:
                                        prodCatID.InnerText = category.ShopId;
                                        break;
                                    case 2:
                                        prodCat2ID.InnerText = category.ShopId;
                                        break;
                                    case 3:
                                        prodCat3ID.InnerText = category.ShopId;
                                        break;
                                }

                                if (categoryCount == 3)
                                {
                                    break;
                                }
                            }
                        }

                        // If none of the article's own categories qualifies, the search moves one
                        // parent level up. It can climb up to three levels and stops at the first
                        // level that yields at least one id. Example: a category whose parent is
                        // not uploaded but whose grandparent is contributes the grandparent's
                        // ShopId.
                        if (categoryCount == 0)
                        {
                            foreach (Kategorie category in article.Kategorien)
                            {
                                if (category.OberKategorie != null && category.OberKategorie.ShopId.HasContent() && category.OberKategorie.Status == StatusValue.Uploaded && categoryCount < 3)
                                {
                                    categoryCount++;
                                    switch (categoryCount)
                                    {
                                        case 1:
                                            prodCatID.InnerText = category.OberKategorie.ShopId;
                                            break;
                                        case 2:
                                            prodCat2ID.InnerText = category.OberKategorie.ShopId;
                                            break;
                                        case 3:
                                            prodCat3ID.InnerText = category.OberKategorie.ShopId;
                                            break;
                                    }

                                    if (categoryCount == 3)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Second parent level. It is tried only when the categories themselves and
                        // their direct parents produced no id.
                        if (categoryCount == 0)
                        {
                            foreach (Kategorie category in article.Kategorien)
                            {
                                if (category.OberKategorie != null && category.OberKategorie.OberKategorie != null && category.OberKategorie.OberKategorie.ShopId.HasContent() && category.OberKategorie.OberKategorie.Status == StatusValue.Uploaded && categoryCount < 3)
                                {
                                    categoryCount++;
                                    switch (categoryCount)
                                    {
                                        case 1:
                                            prodCatID.InnerText = category.OberKategorie.OberKategorie.ShopId;
                                            break;
                                        case 2:
                                            prodCat2ID.InnerText = category.OberKategorie.OberKategorie.ShopId;
                                            break;
                                        case 3:
                                            prodCat3ID.InnerText = category.OberKategorie.OberKategorie.ShopId;
                                            break;
                                    }

                                    if (categoryCount == 3)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Third parent level. If this level also finds nothing, the three prodCat
                        // elements stay empty.
                        if (categoryCount == 0)
                        {
                            foreach (Kategorie category in article.Kategorien)
                            {
                                if (category.OberKategorie != null && category.OberKategorie.OberKategorie != null && category.OberKategorie.OberKategorie.OberKategorie != null && category.OberKategorie.OberKategorie.OberKategorie.ShopId.HasContent() && category.OberKategorie.OberKategorie.OberKategorie.Status == StatusValue.Uploaded && categoryCount < 3)
                                {
                                    categoryCount++;
                                    switch (categoryCount)
                                    {
                                        case 1:
                                            prodCatID.InnerText = category.OberKategorie.OberKategorie.OberKategorie.ShopId;
                                            break;
                                        case 2:
                                            prodCat2ID.InnerText = category.OberKategorie.OberKategorie.OberKategorie.ShopId;
                                            break;
                                        case 3:
                                            prodCat3ID.InnerText = category.OberKategorie.OberKategorie.OberKategorie.ShopId;
                                            break;
                                    }

                                    if (categoryCount == 3)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        XmlElement shortDesc = this.basisContainer.CreateElement("shortDesc");

                        // HTML is stripped from the short description before it is cut to 490
                        // characters. The CDATA node is attached, and shortDesc later appended,
                        // only when the result still has content.
                        string shortBody = HtmlUtils.StripHtml(article.KurzBeschreibung, false).Cut(490);
                        XmlNode shortBodyCData = this.basisContainer.CreateCDataSection(shortBody);

                        if (shortBody.HasContent())
                        {
                            shortDesc.AppendChild(shortBodyCData);
                        }

                        XmlElement ifIsSoldOut = this.basisContainer.CreateElement("ifIsSoldOut");
                        ifIsSoldOut.InnerText = article.StockPolicy ? "hide" : "endLess";

                        XmlElement isApproved = this.basisContainer.CreateElement("isApproved");
                        // isApproved is always "yes" and publishAsAuction always "no";
                        // showOnStartPage follows article.Homepage as "1" or "0".
                        isApproved.InnerText = "yes";

                        XmlElement showOnStartPage = this.basisContainer.CreateElement("showOnStartPage");
                        showOnStartPage.InnerText = article.Homepage ? "1" : "0";

                        XmlElement publishAsAuction = this.basisContainer.CreateElement("publishAsAuction");
                        publishAsAuction.InnerText = "no";

                        XmlElement unit = this.basisContainer.CreateElement("unit");

                        if (article.Grundpreis != null)
                        {
                            // Joins the volume, shortened by ShrinkDecimalToString(3), with the
                            // name of the Unit enum member, for example "250 ZentiMeter".
                            // packagingUnit, by contrast, carries the mapped short code.
                            unit.InnerText = article.Grundpreis.Volume.ShrinkDecimalToString(3) + " " + article.Grundpreis.Unit;
                        }

                        XmlElement listPrice = this.basisContainer.CreateElement("listPrice");

                        // The recommended price is sent only when it is positive and more than
                        // 0.01 above the effective price. Otherwise the text is "0", which keeps
                        // the element out of the auction later. Example: price 19.50 with PreisUvp
                        // 24.90 sends "24.90".
                        if (article.PreisUvp > 0 && article.PreisUvp > (decimal)(price + 0.01))
                        {
                            XmlElement listPriceElement = listPrice;
                            listPriceElement.InnerText = article.PreisUvp.ToString("0.00");
                        }
                        else
                        {
                            listPrice.InnerText = "0";
                        }

                        XmlElement itemNumber = this.basisContainer.CreateElement("itemNumber");
                        // ArtikelNummer is used, or the WawiId when ArtikelNummer is empty, cut to
                        // 40 characters with Points.None.
                        itemNumber.InnerText = (!article.ArtikelNummer.HasContent() ? article.WawiId.ToString() : article.ArtikelNummer).Cut(40, Points.None);

                        XmlElement itemNumberUniqueFlag = this.basisContainer.CreateElement("itemNumberUniqueFlag");
                        // Always "1"; it is sent together with itemNumber on every auction.
                        itemNumberUniqueFlag.InnerText = "1";

                        XmlElement ean = this.basisContainer.CreateElement("ean");

                        // A 12-digit code gets a leading zero to become 13 digits, so
                        // "123456789012" turns into "0123456789012". The change is written back to
                        // article.Ean, so it stays on the article object after the request is
                        // built.
                        if (article.Ean.HasContent())
                        {
                            if (article.Ean.Length == 12)
                            {
                                article.Ean = "0" + article.Ean;
                            }

                            ean.InnerText = article.Ean.Trim();
                        }

                        XmlElement isbn = this.basisContainer.CreateElement("isbn");

                        if (article.Isbn.HasContent())
                        {
                            isbn.InnerText = article.Isbn;
                        }

                        XmlElement mpn = this.basisContainer.CreateElement("mpn");

                        if (article.Mpn.HasContent())
                        {
                            mpn.InnerText = article.Mpn;
                        }

                        XmlElement fsk = this.basisContainer.CreateElement("fsk");

                        // FSK and USK are sent when they are zero or higher. A negative value
                        // leaves the element out.
                        if (article.Fsk >= 0)
                        {
                            fsk.InnerText = article.Fsk.ToString();
                        }

                        XmlElement usk = this.basisContainer.CreateElement("usk");

                        if (article.Usk >= 0)
                        {
                            usk.InnerText = article.Usk.ToString();
                        }

                        // For an 18+ rating, when no specialShippmentFsk18 group exists for any
                        // region, one is added for _nat. Its cost is the first key containing _nat
                        // met during enumeration plus 4.50, so a _nat group at 5.90 gives 10.40.
                        // The break right after Add ends the enumeration, which is why changing
                        // shpGrps inside this foreach does not throw.
                        if (article.Fsk >= 18 || article.Usk >= 18)
                        {
                            if (!shpGrps.ContainsKey("specialShippmentFsk18_nat") && !shpGrps.ContainsKey("specialShippmentFsk18_eu") && !shpGrps.ContainsKey("specialShippmentFsk18_at") && !shpGrps.ContainsKey("specialShippmentFsk18_ch") && !shpGrps.ContainsKey("specialShippmentFsk18_int"))
                            {
                                foreach (KeyValuePair<string, double> obj in shpGrps)
                                {
                                    if (obj.Key.Contains("_nat"))
                                    {
                                        shpGrps.Add("specialShippmentFsk18_nat", obj.Value + 4.50);
                                        break;
                                    }
                                }
                            }
                        }

                        XmlElement manufacturer = this.basisContainer.CreateElement("manufacturer");

                        // Question marks are removed from the manufacturer name. A name that is
                        // empty after that falls back to Constants.ManufacturerUnknown; any other
                        // name is cut to 47 characters.
                        if (article.Hersteller != null && article.Hersteller.Name.HasContent() && article.Hersteller.Name.Replace("?", "").HasContent())
                        {
                            manufacturer.InnerText = article.Hersteller.Name.Replace("?", "").Cut(47);
                        }
                        else
                        {
                            manufacturer.InnerText = Constants.ManufacturerUnknown;
                        }

                        XmlElement deliveryDaysOnStockFrom = this.basisContainer.CreateElement("deliveryDaysOnStockFrom");
                        XmlElement deliveryDaysOnStockTo = this.basisContainer.CreateElement("deliveryDaysOnStockTo");

                        // Width of the delivery window in days: 3 when the deliverydaytoaddition
                        // attribute is absent or parses to a number outside 0 through 7. Example:
                        // Lieferzeit 2 with an addition of 5 gives a window of 2 to 7 days.
                        int deliveryAddition = 3;
                        try
                        {
                            if (article.FunktionsAttribute != null && article.FunktionsAttribute.ContainsKey("deliverydaytoaddition"))
                            {
                                if (int.TryParse(article.FunktionsAttribute["deliverydaytoaddition"], out deliveryAddition))
                                {
                                    if (deliveryAddition < 0 || deliveryAddition > 7)
                                    {
                                        deliveryAddition = 3;
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.Warning(ex);
                        }

                        deliveryDaysOnStockFrom.InnerText = article.Lieferzeit.ToString();
                        deliveryDaysOnStockTo.InnerText = (article.Lieferzeit + deliveryAddition).ToString();

                        XmlElement deliveryDaysNotOnStockFrom = this.basisContainer.CreateElement("deliveryDaysNotOnStockFrom");
                        XmlElement deliveryDaysNotOnStockTo = this.basisContainer.CreateElement("deliveryDaysNotOnStockTo");

                        // The out-of-stock window is the in-stock window shifted by the supplytime
                        // attribute. Example: Lieferzeit 2, addition 3 and supplytime 10 give 12
                        // to 15. A non-numeric supplytime throws in Convert.ToInt32, the empty
                        // catch swallows it, and the window stays unshifted.
                        int notOnStockFrom = article.Lieferzeit;
                        int notOnStockTo = article.Lieferzeit + deliveryAddition;

                        if (article.FunktionsAttribute != null && article.FunktionsAttribute.ContainsKey("supplytime"))
                        {
                            try
                            {
                                notOnStockFrom += Convert.ToInt32(article.FunktionsAttribute["supplytime"]);
                                notOnStockTo += Convert.ToInt32(article.FunktionsAttribute["supplytime"]);
                            }
                            catch { }
                        }

                        deliveryDaysNotOnStockFrom.InnerText = notOnStockFrom.ToString();
                        deliveryDaysNotOnStockTo.InnerText = notOnStockTo.ToString();

                        XmlElement weight = this.basisContainer.CreateElement("weight");
                        if ((article.ArtikelGewicht).ToString().HasContent())
                        {
                            weight.InnerText = article.ArtikelGewicht.ToString("0.000");
                        }

                        XmlElement referenceID = this.basisContainer.CreateElement("referenceID");
                        // ParseResponse reads referenceID from each reply entry and matches it
                        // against the article's WawiId, so this value links the reply to the task.
                        referenceID.InnerText = article.WawiId.ToString();

                        // The order of these AppendChild calls sets the order of the children
                        // inside each auction element.
                        auction.AppendChild(auctionMode);
                        auction.AppendChild(categoryID);
                        auction.AppendChild(condition);
                        auction.AppendChild(startDate);
                        auction.AppendChild(startTime);
                        auction.AppendChild(durationInDays);
                        auction.AppendChild(autoRenew);
                        auction.AppendChild(salesTax);

                        if (this.useSecondCategory && article.Kategorien.Count >= 2)
                        {
                            auction.AppendChild(category2ID);
                        }

                        if (this.useBold)
                        {
                            auction.AppendChild(boldTitle);
                        }

                        if (this.useBackground)
                        {
                            auction.AppendChild(backgroundColor);
                        }

                        if (this.useGallery)
                        {
                            auction.AppendChild(gallery);
                        }

                        if (this.useCategory)
                        {
                            auction.AppendChild(featureCategory);
                        }

                        if (this.useHomepage)
                        {
                            auction.AppendChild(featureHomePage);
                        }

                        if (this.useHomepageImage)
                        {
                            auction.AppendChild(featureHomePageImage);
                        }

                        if (this.useXXLImage)
                        {
                            auction.AppendChild(xxlImage);
                        }

                        if (article.Kategorien.Count >= 1)
                        {
                            auction.AppendChild(prodCatID);
                        }

                        if (article.Kategorien.Count >= 2)
                        {
                            auction.AppendChild(prodCat2ID);
                        }

                        if (article.Kategorien.Count >= 3)
                        {
                            auction.AppendChild(prodCat3ID);
                        }

                        if (shortBody.HasContent())
                        {
                            auction.AppendChild(shortDesc);
                        }

                        auction.AppendChild(ifIsSoldOut);
                        auction.AppendChild(isApproved);
                        auction.AppendChild(showOnStartPage);
                        auction.AppendChild(publishAsAuction);

                        if (article.Grundpreis != null)
                        {
                            auction.AppendChild(unit);
                        }

                        try
                        {
                            // A list price of "0" means no recommended price applies, so the
                            // element is left out.
                            if (listPrice != null && listPrice.InnerText.HasContent() && !listPrice.InnerText.Equals("0"))
                            {
                                auction.AppendChild(listPrice);
                            }
                        }
                        catch { }
                        // These values carry variant results into the image step. vakoHash holds
                        // the hash of the last variant that passed the stock filter. vakoValues
                        // holds the distinct property values written in the name/value layout.
                        bool variantSet = false;
                        string vakoHash = string.Empty;
                        List<string> vakoValues = new List<string>();
                        // Only articles with variants enter this block. An exception inside it
                        // ends variant handling for this article, but the auction is still
                        // completed without productOptions.
                        if (article.VakoArtikel != null && article.VakoArtikel.Count > 0)
                        {
                            try
                            {
                                XmlElement productOptions = this.basisContainer.CreateElement("productOptions");
                                // With a single property name outside ShopProducts mode, options
                                // are simple named choices: productOptions carries the property
                                // name, cut to 30, and each option carries only an optionName.
                                // Otherwise every option lists all its properties as name/value
                                // pairs, together with its own mpn, ean and packaging size.
                                if (article.EigenschaftenNamen.Count == 1 && hoodShopSettings.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts)
                                {
                                    productOptions.SetAttributeNode(this.basisContainer.CreateAttribute("name"));
                                    productOptions.SetAttribute("name", article.EigenschaftenNamen[0].Name.Cut(30, Points.None));
                                }

                                // alreadyUsed keeps option titles unique. optionCount and
                                // variantCount count the property values written. sTitle, sean,
                                // sisbn, smpn, packagingSz and the singleItem fields collect
                                // variant values for the case where only one option remains.
                                List<string> alreadyUsed = new List<string>();
                                long optionCount = 0;
                                long variantCount = 0;
                                string sTitle = string.Empty;
                                string sean = string.Empty;
                                string sisbn = string.Empty;
                                string smpn = string.Empty;
                                decimal singleItemPrice = 0;
                                decimal singleItemPriceUVP = 0;
                                decimal singleItemLagerbestand = 0;
                                string packagingSz = string.Empty;

                                foreach (VakoArtikel obj in article.VakoArtikel)
                                {
                                    try
                                    {
                                        UVariant.Filter(unicorn, shop, obj, add => { }, change => { }, rest => { });

                                        // When the article uses stock control, a variant that
                                        // tracks its own stock and has none left is left out
                                        // entirely.
                                        if (article.StockPolicy && obj.LagerAktiv && obj.Lagerbestand <= 0)
                                        {
                                            continue;
                                        }

                                        string title = obj.GetEigenschaftWertDescription();

                                        decimal pp = obj.Preis;
                                        decimal pr = obj.PreisReduziert;
                                        decimal lg = obj.Lagerbestand;

                                        singleItemPrice = obj.Preis;
                                        singleItemPriceUVP = obj.PreisReduziert;
                                        singleItemLagerbestand = obj.Lagerbestand;
                                        vakoHash = obj.VakoHash;

                                        // When the article uses stock control, a variant without
                                        // its own stock tracking and no stock uses the article's
                                        // stock for its optionQuantity.
                                        if (article.StockPolicy && !obj.LagerAktiv && obj.Lagerbestand <= 0)
                                        {
                                            lg = article.Lagerbestand;
                                        }

                                        // A variant whose description is empty, or repeats one
                                        // already listed, is skipped, so two variants with the
                                        // same property values produce a single option.
                                        if (title.HasContent(true) && !alreadyUsed.Contains(title))
                                        {
                                            try
                                            {
                                                // A variant is listed when it has no shop list, when
                                                // ShopInsteadOfTrigger is 0 or less, or when one of
                                                // its shops has that WawiId.
                                                if (obj.Shops == null || shopSettings.ShopInsteadOfTrigger <= 0 || obj.Shops.Any(vakoshop => vakoshop.WawiId == shopSettings.ShopInsteadOfTrigger))
                                                {
                                                    alreadyUsed.Add(title);
                                                    this.vakoList.Add(obj);
                                                    XmlElement productOption = this.basisContainer.CreateElement("productOption");

                                                    XmlElement optionPrice = this.basisContainer.CreateElement("optionPrice");

                                                    XmlElement optionQuantity = this.basisContainer.CreateElement("optionQuantity");

                                                    XmlElement optionItemNumber = this.basisContainer.CreateElement("optionItemNumber");

                                                    XmlElement optionName = this.basisContainer.CreateElement("optionName");

                                                    XmlElement mpnOption = this.basisContainer.CreateElement("mpn");

                                                    XmlElement eanOption = this.basisContainer.CreateElement("ean");

                                                    XmlElement optionPackagingSize = null;

                                                    XmlElement optionDetails = this.basisContainer.CreateElement("optionDetails");

                                                    if (article.EigenschaftenNamen.Count == 1 && hoodShopSettings.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts)
                                                    {
                                                        // Takes the first non-empty property value as the
                                                        // option name, cut to 30 characters. Every value
                                                        // tried counts toward optionCount, including empty
                                                        // ones.
                                                        foreach (WertEigenschaft eigenschaftWert in obj.Eigenschaften)
                                                        {
                                                            string eigenschaftWertString = string.Empty;
                                                            try
                                                            {
                                                                eigenschaftWertString = eigenschaftWert.Wert.Wert;
                                                            }
                                                            catch
                                                            {
                                                            }

                                                            optionName.InnerText = eigenschaftWertString.Cut(30, Points.None);
                                                            sTitle = optionName.InnerText;
                                                            ++optionCount;
                                                            if (eigenschaftWertString.HasContent())
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Each property becomes a nameValueList with CDATA
                                                        // name and value, both cut to 30 characters. It is
                                                        // also added to sTitle as "Name: Wert", with a space
                                                        // between entries. Example: Color red and Size M
                                                        // give "Color: red Size: M" when sTitle starts
                                                        // empty.
                                                        foreach (WertEigenschaft eigenschaftWert in obj.Eigenschaften)
                                                        {
                                                            try
                                                            {
                                                                XmlElement nameValueList = this.basisContainer.CreateElement("nameValueList");
                                                                XmlElement name = this.basisContainer.CreateElement("name");
                                                                XmlElement value = this.basisContainer.CreateElement("value");

                                                                try
                                                                {
                                                                    XmlNode nameElement = this.basisContainer.CreateCDataSection(eigenschaftWert.Name.Cut(30, Points.None));
                                                                    name.AppendChild(nameElement);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.ReleaseVerbose(ex);
                                                                }

                                                                try
                                                                {
                                                                    XmlNode valueData = this.basisContainer.CreateCDataSection(eigenschaftWert.Wert.ToString().Cut(30, Points.None));
                                                                    value.AppendChild(valueData);
                                                                    try
                                                                    {
                                                                        // Each distinct value is collected once across all
                                                                        // variants. The image step uses this list to decide
                                                                        // which variant images belong to the listing.
                                                                        if (!vakoValues.Contains((eigenschaftWert.Wert.ToString())))
                                                                        {
                                                                            vakoValues.Add((eigenschaftWert.Wert.ToString()));
                                                                        }
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        Log.Warning(ex, shop);
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.ReleaseVerbose(ex);
                                                                }

                                                                try
                                                                {
                                                                    nameValueList.AppendChild(name);
                                                                    nameValueList.AppendChild(value);
                                                                    optionDetails.AppendChild(nameValueList);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.ReleaseVerbose(ex);
                                                                }

                                                                try
                                                                {
                                                                    sTitle = sTitle + $"{(sTitle.HasContent(false) ? " " : "")}{eigenschaftWert.Name}: {eigenschaftWert.Wert}";
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.ReleaseVerbose(ex);
                                                                }

                                                                ++optionCount;
                                                                ++variantCount;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.ReleaseVerbose(ex);
                                                            }
                                                        }

                                                        try
                                                        {
                                                            // The variant's own mpn and ean are always written,
                                                            // as empty text when missing. Each later variant
                                                            // that has an ean, isbn or mpn overwrites sean,
                                                            // sisbn or smpn.
                                                            mpnOption.InnerText = (obj.Mpn ?? "").Trim();
                                                            eanOption.InnerText = (obj.Ean ?? "").Trim();

                                                            if (obj.Ean.HasContent())
                                                            {
                                                                sean = obj.Ean.Trim();
                                                            }
                                                            if (obj.Isbn.HasContent())
                                                            {
                                                                sisbn = obj.Isbn;
                                                            }
                                                            if (obj.Mpn.HasContent())
                                                            {
                                                                smpn = obj.Mpn;
                                                            }


                                                            // Variant base-price units use the same mapping as
                                                            // the article's. The first mapped unit goes into
                                                            // packagingUnit only when the article had no unit of
                                                            // its own.
                                                            if (obj.Grundpreis != null)
                                                            {
                                                                string val = string.Empty;
                                                                double multiplier = 1;

                                                                switch (obj.Grundpreis.Unit)
                                                                {
                                                                    case Unit.Gramm:
                                                                        val = "g";
                                                                        break;
                                                                    case Unit.KiloGramm:
                                                                        val = "kg";
                                                                        break;
                                                                    case Unit.KubikMeter:
                                                                        val = "cqm";
                                                                        break;
                                                                    case Unit.Liter:
                                                                        val = "l";
                                                                        break;
                                                                    case Unit.KiloMeter:
                                                                        val = "m";
                                                                        multiplier = 1000;
                                                                        break;
                                                                    case Unit.Meter:
                                                                        val = "m";
                                                                        break;
                                                                    case Unit.Milliliter:
                                                                        val = "ml";
                                                                        break;
                                                                    case Unit.MilliMeter:
                                                                        val = "m";
                                                                        multiplier = 0.001;
                                                                        break;
                                                                    case Unit.QuadratMeter:
                                                                        val = "qm";
                                                                        break;
                                                                    case Unit.ZentiMeter:
                                                                        val = "m";
                                                                        multiplier = 0.01;
                                                                        break;
                                                                    case Unit.Stück:
                                                                        val = "Stk";
                                                                        break;
                                                                }

                                                                if (val.HasContent())
                                                                {
                                                                    optionPackagingSize = this.basisContainer.CreateElement("PackagingSize");
                                                                    optionPackagingSize.InnerText = (obj.Grundpreis.Volume * multiplier).ShrinkDecimalToString(3);
                                                                    packagingSz = optionPackagingSize.InnerText;
                                                                    if (!packagingSet && !packagingUnitSet)
                                                                    {
                                                                        packagingUnit.InnerText = val;
                                                                        packagingUnitSet = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.ReleaseVerbose(ex);
                                                        }
                                                    }

                                                    // The same reduced-price rule as for the article:
                                                    // the reduced price is used when it is positive and
                                                    // more than 0.01 below the normal price.
                                                    optionPrice.InnerText = pp.ToString("0.00");

                                                    if (pr > 0 && pr < pp - 0.01M)
                                                    {
                                                        optionPrice.InnerText = pr.ToString("0.00");
                                                    }

                                                    try
                                                    {
                                                        optionQuantity.InnerText = lg.ToString("0");
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.ReleaseVerbose(ex);
                                                    }

                                                    try
                                                    {
                                                        // Removes Artikel.RawPrefix from the variant's
                                                        // ShopId and cuts it to 20 characters. If what
                                                        // remains is empty or contains neither VakoPrefix
                                                        // nor VariantPrefix, GenerateShopId(false) supplies
                                                        // a new id. The result is stored back on the variant
                                                        // and sent as optionItemNumber.
                                                        obj.ShopId = obj.ShopId.Replace(Artikel.RawPrefix, string.Empty).Cut(20, Points.None);
                                                        if (!obj.ShopId.HasContent() || (!obj.ShopId.Contains(VakoArtikel.VakoPrefix) && !obj.ShopId.Contains(VakoArtikel.VariantPrefix)))
                                                        {
                                                            obj.ShopId = obj.GenerateShopId(false);
                                                        }

                                                        optionItemNumber.InnerText = obj.ShopId;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.ReleaseVerbose(ex);
                                                    }

                                                    ExceptionUtils.DoCatched(() => productOption.AppendChild(optionPrice), false);
                                                    ExceptionUtils.DoCatched(() => productOption.AppendChild(optionQuantity), false);
                                                    ExceptionUtils.DoCatched(() => productOption.AppendChild(optionItemNumber), false);

                                                    try
                                                    {
                                                        // The simple layout sends only optionName. The
                                                        // name/value layout sends mpn, ean, optionDetails
                                                        // and, when a unit was mapped, PackagingSize.
                                                        if (article.EigenschaftenNamen.Count == 1 && hoodShopSettings.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts)
                                                        {
                                                            productOption.AppendChild(optionName);
                                                        }
                                                        else
                                                        {
                                                            productOption.AppendChild(mpnOption);
                                                            productOption.AppendChild(eanOption);
                                                            productOption.AppendChild(optionDetails);
                                                            if (optionPackagingSize != null)
                                                            {
                                                                productOption.AppendChild(optionPackagingSize);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.ReleaseVerbose(ex);
                                                    }

                                                    try
                                                    {
                                                        productOptions.AppendChild(productOption);
                                                        // In ShopProducts mode each option added raises the
                                                        // image limit by one, leaving room for one more
                                                        // picture per listed variant.
                                                        if (hoodShopSettings.ShopMode == HoodShopSettings.ShopModeEnum.ShopProducts)
                                                        {
                                                            ++maxVarCount;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.ReleaseVerbose(ex);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.ReleaseVerbose(ex);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.ReleaseVerbose(ex);
                                    }
                                }

                                // Entered when productOptions has exactly one child, when exactly
                                // one property value was written, or when the simple single-name
                                // layout applies. The listing is rewritten as a single variant
                                // only if exactly one productOption exists. productOptions itself
                                // is appended only when there are two or more.
                                if (productOptions.ChildNodes.Count == 1 || variantCount == 1 || (article.EigenschaftenNamen.Count == 1 && hoodShopSettings.ShopMode != HoodShopSettings.ShopModeEnum.ShopProducts))
                                {
                                    XmlNodeList varList = productOptions.GetElementsByTagName("productOption");
                                    if (varList.Count == 1)
                                    {
                                        auctionName = null;
                                        auctionName = this.basisContainer.CreateElement("auctionName");
                                        auctionNameCData = null;
                                        // The name becomes the article name plus the variant
                                        // title, cut to 75 characters. Example: "Shirt" with title
                                        // "Size: M" gives "Shirt - Size: M".
                                        auctionNameCData = this.basisContainer.CreateCDataSection((article.Name + " - " + sTitle).Cut(75));
                                        auctionName.AppendChild(auctionNameCData);

                                        description = null;
                                        description = this.basisContainer.CreateElement("description");
                                        // A notice naming the only available variant is placed in
                                        // front of the existing body. The 63989-character limit is
                                        // applied again because the notice makes the body longer.
                                        body = "\r\n<hr color='red' width='100%' />\r\n<b><font size='+2' face='Helvetica'>ACHTUNG</font></b>\r\n<br /><br />\r\n<font face='Helvetica'>Aktuell ist dieser Artikel nur in<br /><br />\r\n<b>" + sTitle + "</b><br /><br />\r\n\r\nerh&auml;ltlich.</font><br /><br>\r\n<font size='-1' face='Helvetica'><i>F&uuml;r andere Ausf&uuml;hrungen wenden Sie sich bitte an unseren Kundendienst.</i></font>\r\n<hr color='red' width='100%' /><br /><br />" + body;
                                        if (body.Length > 63989)
                                        {
                                            body = body.Substring(0, 63988);
                                        }
                                        descriptionCData = null;
                                        descriptionCData = this.basisContainer.CreateCDataSection(body);
                                        description.AppendChild(descriptionCData);

                                        // Identifiers collected from the variants replace the
                                        // article's ean, isbn and mpn elements. A 12-digit ean
                                        // gets a leading zero, as for the article.
                                        if (sean.HasContent())
                                        {
                                            ean = null;
                                            ean = this.basisContainer.CreateElement("ean");
                                            if (sean.Length == 12)
                                            {
                                                sean = "0" + sean;
                                            }

                                            ean.InnerText = sean.Trim();
                                        }

                                        if (sisbn.HasContent())
                                        {
                                            isbn = null;
                                            isbn = this.basisContainer.CreateElement("isbn");
                                            isbn.InnerText = sisbn;
                                        }

                                        if (smpn.HasContent())
                                        {
                                            mpn = null;
                                            mpn = this.basisContainer.CreateElement("mpn");
                                            mpn.InnerText = smpn;
                                        }

                                        if (packagingSz.HasContent())
                                        {
                                            packagingSize = null;
                                            packagingSize = this.basisContainer.CreateElement("packagingSize");
                                            packagingSize.InnerText = packagingSz;
                                        }

                                        // Price and stock of the last variant that passed the
                                        // stock filter replace the article's values, but only when
                                        // they are positive. singleItemPriceUVP holds that
                                        // variant's PreisReduziert, which wins under the usual
                                        // 0.01 rule.
                                        if (singleItemPrice > 0)
                                        {
                                            priceBuyNow = null;
                                            priceBuyNow = this.basisContainer.CreateElement("priceBuyNow");
                                            priceBuyNow.InnerText = singleItemPrice.ToString("0.00");

                                            if (singleItemPriceUVP > 0 && singleItemPriceUVP < singleItemPrice - 0.01M)
                                            {
                                                priceBuyNow.InnerText = singleItemPriceUVP.ToString("0.00");
                                            }
                                        }

                                        if (singleItemLagerbestand > 0)
                                        {
                                            quantity = null;
                                            quantity = this.basisContainer.CreateElement("quantity");
                                            XmlElement singleItemQuantityElement = quantity;
                                            singleItemQuantityElement.InnerText = Math.Floor(singleItemLagerbestand).ToString("0");
                                        }

                                        // variantSet makes the image step below use only the
                                        // images of this variant (matched by vakoHash), together
                                        // with the article's own images.
                                        variantSet = true;
                                    }
                                    else
                                    {
                                        Log.ReleaseVerbose("no (or multiple) productoption found");
                                    }

                                    // With two or more options the full productOptions list is
                                    // sent. Otherwise it is omitted and only logged.
                                    if (varList.Count > 1)
                                    {
                                        auction.AppendChild(productOptions);
                                    }
                                    else
                                    {
                                        Log.ReleaseVerbose("NOT append child, because options count <= 1");
                                    }
                                }
                                else
                                {
                                    // In the name/value layout with several values, productOptions
                                    // is appended only when at least two distinct titles were
                                    // listed and at least two property values were written.
                                    if (alreadyUsed.Count >= 2 && optionCount >= 2)
                                    {
                                        auction.AppendChild(productOptions);
                                    }
                                    else
                                    {
                                        Log.ReleaseVerbose("NOT append child, because vakowerte.count < 2 || echteWerteCount < 2");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.ReleaseVerbose(ex);
                            }
                        }

                        // packagingSize needs one of the two flags and a non-empty size.
                        // packagingUnit is appended only when the article itself set it.
                        if ((packagingSet | packagingUnitSet) && packagingSize.InnerText.HasContent())
                        {
                            auction.AppendChild(packagingSize);
                        }
                        if (packagingSet && packagingUnit.InnerText.HasContent())
                        {
                            auction.AppendChild(packagingUnit);
                        }

                        // These are appended after the variant step, so any single-variant
                        // replacements made above are the versions that get sent.
                        auction.AppendChild(auctionName);
                        auction.AppendChild(description);
         
                        auction.AppendChild(priceBuyNow);
                        auction.AppendChild(quantity);

                        try
                        {
                            // The untertitel attribute is checked again before the subtitle built
                            // earlier is appended.
                            if (auctionNameSubTitle != null && article.FunktionsAttribute != null)
                            {
                                if (article.FunktionsAttribute.ContainsKey("untertitel") && article.FunktionsAttribute["untertitel"].HasContent())
                                {
                                    auction.AppendChild(auctionNameSubTitle);
                                }
                            }
                        }
                        catch
                        {
                        }

                        auction.AppendChild(itemNumber);
                        auction.AppendChild(itemNumberUniqueFlag);
                        if (article.Ean.HasContent())
                        {
                            auction.AppendChild(ean);
                        }

                        if (article.Isbn.HasContent())
                        {
                            auction.AppendChild(isbn);
                        }

                        if (article.Mpn.HasContent())
                        {
                            auction.AppendChild(mpn);
                        }

                        // The manufacturer is always sent, either as the cleaned name or as the
                        // unknown-manufacturer constant.
                        auction.AppendChild(manufacturer);
                        auction.AppendChild(deliveryDaysOnStockFrom);
                        auction.AppendChild(deliveryDaysOnStockTo);
                        auction.AppendChild(deliveryDaysNotOnStockFrom);
                        auction.AppendChild(deliveryDaysNotOnStockTo);

                        if (article.Fsk >= 0)
                        {
                            auction.AppendChild(fsk);
                        }

                        if (article.Usk >= 0)
                        {
                            auction.AppendChild(usk);
                        }

                        // Weight is appended only when it is positive, formatted with three
                        // decimals.
                        if (article.ArtikelGewicht > 0)
                        {
                            if ((article.ArtikelGewicht).ToString().HasContent())
                            {
                                auction.AppendChild(weight);
                            }
                        }

                        // Attributes and then Merkmale are matched by title, ignoring case and
                        // surrounding spaces, against the connector's known keys. A free key
                        // becomes an element named after the key, with its value cut to 30. A key
                        // with fixed values is sent only when the value matches one of them, using
                        // the allowed value's spelling. Anything unmatched goes into
                        // productProperties.
                        List<ArtikelAttribut> notHandledAttributes = new List<ArtikelAttribut>();
                        try
                        {
                            if (connector != null && article.ArtikelAttribute != null)
                            {
                                foreach (ArtikelAttribut attribut in article.ArtikelAttribute)
                                {
                                    try
                                    {
                                        if (attribut.Wert.HasContent())
                                        {
                                            if (connector.keysWithoutDefinedValues.Any(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                            {
                                                XmlElement toAdd = this.basisContainer.CreateElement(connector.keysWithoutDefinedValues.First(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())));
                                                toAdd.InnerText = attribut.Wert.Cut(30, Points.Append);
                                                // SelectSingleNode with the bare name finds an
                                                // existing child of auction with that name, so an
                                                // element already written, whether a fixed one or an
                                                // earlier attribute, is not sent a second time.
                                                if (auction.SelectSingleNode(toAdd.LocalName) == null)
                                                {
                                                    auction.AppendChild(toAdd);
                                                }
                                            }
                                            else if (connector.keysWithDefinedValues.Any(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                            {
                                                KeyValuePair<string, List<string>> keyVal = connector.keysWithDefinedValues.First(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim()));
                                                // Example: if a key allows "Cotton", an attribute
                                                // value " cotton " matches, and "Cotton" is sent.
                                                if (keyVal.Value.Any(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim())))
                                                {
                                                    XmlElement toAdd = this.basisContainer.CreateElement(keyVal.Key);
                                                    toAdd.InnerText = keyVal.Value.First(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim()));
                                                    if (auction.SelectSingleNode(toAdd.LocalName) == null)
                                                    {
                                                        auction.AppendChild(toAdd);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Unmatched attributes are kept once per exact
                                                // title, so a later entry whose title was already
                                                // collected is dropped.
                                                if (attribut.Titel.HasContent() && attribut.Wert.HasContent() && !notHandledAttributes.Any(attr => attr.Titel.Equals(attribut.Titel)))
                                                {
                                                    notHandledAttributes.Add(attribut);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex, shop);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, shop);
                        }

                        try
                        {
                            if (connector != null && article.ArtikelMerkmale != null)
                            {
                                // Uses the same matching as for the attributes. Because attributes
                                // run first, they win when both supply the same element or title.
                                foreach (ArtikelAttribut attribut in article.ArtikelMerkmale)
                                {
                                    try
                                    {
                                        if (attribut.Wert.HasContent())
                                        {
                                            if (connector.keysWithoutDefinedValues.Any(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                            {
                                                XmlElement toAdd = this.basisContainer.CreateElement(connector.keysWithoutDefinedValues.First(dev => dev.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())));
                                                toAdd.InnerText = attribut.Wert.Cut(30, Points.Append);
                                                if (auction.SelectSingleNode(toAdd.LocalName) == null)
                                                {
                                                    auction.AppendChild(toAdd);
                                                }
                                            }
                                            else if (connector.keysWithDefinedValues.Any(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim())))
                                            {
                                                KeyValuePair<string, List<string>> keyVal = connector.keysWithDefinedValues.First(dev => dev.Key.ToLower().Trim().Equals(attribut.Titel.ToLower().Trim()));
                                                if (keyVal.Value.Any(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim())))
                                                {
                                                    XmlElement toAdd = this.basisContainer.CreateElement(keyVal.Key);
                                                    toAdd.InnerText = keyVal.Value.First(val => val.ToLower().Trim().Equals(attribut.Wert.ToLower().Trim()));
                                                    if (auction.SelectSingleNode(toAdd.LocalName) == null)
                                                    {
                                                        auction.AppendChild(toAdd);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (attribut.Titel.HasContent() && attribut.Wert.HasContent() && !notHandledAttributes.Any(attr => attr.Titel.Equals(attribut.Titel)))
                                                {
                                                    notHandledAttributes.Add(attribut);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex, shop);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, shop);
                        }

                        try
                        {
                            if (notHandledAttributes != null && notHandledAttributes.Count > 0)
                            {
                                // Unmatched pairs are sent under productProperties with CDATA name
                                // and value, without the 30-character cut used for known keys. The
                                // element is omitted when there are no such pairs.
                                XmlElement productProperties = this.basisContainer.CreateElement("productProperties");
                                foreach (ArtikelAttribut attribut in notHandledAttributes)
                                {
                                    try
                                    {
                                        XmlElement nameValueList = this.basisContainer.CreateElement("nameValueList");
                                        XmlElement name = this.basisContainer.CreateElement("name");
                                        XmlElement value = this.basisContainer.CreateElement("value");

                                        XmlNode nameCData = this.basisContainer.CreateCDataSection(attribut.Titel);
                                        name.AppendChild(nameCData);

                                        XmlNode valueCData = this.basisContainer.CreateCDataSection(attribut.Wert);
                                        value.AppendChild(valueCData);
                                
                                        nameValueList.AppendChild(name);
                                        nameValueList.AppendChild(value);
                                        productProperties.AppendChild(nameValueList);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex, shop);
                                    }
                                }

                                auction.AppendChild(productProperties);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, shop);
                        }

                        // uploaded holds the hash of every image URL already placed, so the same
                        // picture is not sent twice. imgCount is compared with maxVarCount and
                        // with a hard limit of 100.
                        XmlElement images = this.basisContainer.CreateElement("images");
                        int imgCount = 0;
                        List<string> uploaded = new List<string>();

                        // The per-article image limit never exceeds 100.
                        if (maxVarCount > 100)
                        {
                            maxVarCount = 100;
                        }

                        foreach (ArtikelBild b in article.ArtikelBilder)
                        {
                            // Only article images whose source is neither wkbv1 nor wkbv2, and
                            // which JtlConnector.HasImage accepts for this article, are
                            // considered. The loop stops once the limit is reached.
                            if (b.Source != ArtikelBildSource.wkbv1 && b.Source != ArtikelBildSource.wkbv2 && JtlConnector.HasImage(this.Wawi, shop, article, b))
                            {
                                if (imgCount >= maxVarCount)
                                {
                                    break;
                                }

                                // The identity used for de-duplication is the image's Hash, else
                                // an MD5 of its URL, else an MD5 of its WawiId as text.
                                string imghash = b.Hash;
                                if (!imghash.HasContent() && b.Url.HasContent())
                                {
                                    imghash = HashUtils.CalculateMd5Hash(b.Url);
                                }

                                if (!imghash.HasContent())
                                {
                                    imghash = HashUtils.CalculateMd5Hash(b.WawiId.ToString());
                                }

                                // Images without a URL are skipped here. A duplicate by hash is
                                // skipped with an info log before it is counted.
                                if (b.Url.HasContent())
                                {
                                    XmlElement imageURL = this.basisContainer.CreateElement("imageURL");
                                    imageURL.InnerText = b.Url;

                                    if (imghash.HasContent() && uploaded.Contains(imghash))
                                    {
                                        Log.Info("Bild was already uploaded.");
                                        continue;
                                    }
                                    if (imgCount < 100)
                                    {
                                        images.AppendChild(imageURL);
                                        imgCount++;
                                    }
                                    try
                                    {
                                        if (imghash.HasContent() && !uploaded.Contains(imghash))
                                        {
                                            uploaded.Add(imghash);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex, shop);
                                    }
                                }
                            }
                        }

                        bool mainUsed = false;
                        ArtikelBild mainPic = null;
                        // Variant images follow the article's images. When the listing was reduced
                        // to one variant (variantSet with a vakoHash), only the variant matching
                        // vakoHash is used. The article images gathered so far are set aside, that
                        // variant's images are added, and the set-aside images are appended after
                        // them.
                        if (article.VakoArtikel != null)
                        {
                            foreach (VakoArtikel b in article.VakoArtikel)
                            {
                                List<XmlNode> imgs = new List<XmlNode>();
                                if (variantSet && vakoHash.HasContent())
                                {
                                    if (!vakoHash.Equals(b.VakoHash))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        foreach (XmlNode n in images.ChildNodes)
                                        {
                                            imgs.Add(n);
                                        }
                                        images = null;
                                        images = this.basisContainer.CreateElement("images");
                                    }
                                }
                                foreach (ArtikelBild c in b.ArtikelBilder)
                                {
                                    // Only variant images whose source is not JtlWawi and which
                                    // have a Beschreibung are used. In the multi-option layout,
                                    // that description is what links an image to property values.
                                    if (c.Source != ArtikelBildSource.JtlWawi && c.Beschreibung.HasContent())
                                    {
                                        if (imgCount >= maxVarCount)
                                        {
                                            break;
                                        }
                                        string imghash = c.Hash;

                                        // Single-variant case: the matching variant's images are
                                        // added as plain imageURL entries, de-duplicated by the
                                        // same hash rule as the article images.
                                        if (variantSet)
                                        {
                                            if (!imghash.HasContent() && c.Url.HasContent())
                                            {
                                                imghash = HashUtils.CalculateMd5Hash(c.Url);
                                            }

                                            if (!imghash.HasContent())
                                            {
                                                imghash = HashUtils.CalculateMd5Hash(c.WawiId.ToString());
                                            }

                                            if (c.Url.HasContent())
                                            {
                                                XmlElement imageURL = this.basisContainer.CreateElement("imageURL");
                                                imageURL.InnerText = c.Url;

                                                if (imghash.HasContent() && uploaded.Contains(imghash))
                                                {
                                                    Log.Info("Bild was already uploaded.");
                                                    continue;
                                                }
                                                if (imgCount < 100)
                                                {
                                                    images.AppendChild(imageURL);
                                                    imgCount++;
                                                }
                                                try
                                                {
                                                    if (imghash.HasContent() && !uploaded.Contains(imghash))
                                                    {
                                                        uploaded.Add(imghash);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Warning(ex, shop);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Multi-option case: an image belongs to the variant
                                            // only when, for every property of the variant, at
                                            // least one space-separated word of its value appears
                                            // in the image's Beschreibung, ignoring case. Example:
                                            // the value "dark blue" matches a description that
                                            // contains "Blue".
                                            bool cont = true;
                                            foreach (WertEigenschaft eig in b.Eigenschaften)
                                            {
                                                try
                                                {
                                                    bool hasValue = false;
                                                    foreach (string split in eig.Wert.ToString().Split(' '))
                                                    {
                                                        try
                                                        {
                                                            if (c.Beschreibung.ToLower().Contains(split.ToLower().Trim()))
                                                            {
                                                                hasValue = true;
                                                                break;
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.Warning(ex, shop);
                                                        }
                                                    }

                                                    if (!hasValue)
                                                    {
                                                        cont = false;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Warning(ex, shop);
                                                }
                                            }

                                            if (cont)
                                            {
                                                if (!imghash.HasContent() && c.Url.HasContent())
                                                {
                                                    imghash = HashUtils.CalculateMd5Hash(c.Url);
                                                }

                                                if (!imghash.HasContent())
                                                {
                                                    imghash = HashUtils.CalculateMd5Hash(c.WawiId.ToString());
                                                }


                                                // The first matching variant image is remembered as
                                                // mainPic. It is used below when the article has no
                                                // images of its own.
                                                if (mainPic == null)
                                                {
                                                    mainPic = c;
                                                }
                                                mainUsed = true;
                                                // An image with data but no URL gets an
                                                // ArtikelBildUploadTask created with the licence
                                                // key, and its OnCreate is called at once. The URL
                                                // check that follows runs after that call.
                                                if (!c.Url.HasContent() && c.Image != null)
                                                {
                                                    new ArtikelBildUploadTask(c, licencekey).OnCreate();
                                                }

                                                if (c.Url.HasContent())
                                                {
                                                    if (imghash.HasContent() && uploaded.Contains(imghash))
                                                    {
                                                        Log.Info("Bild was already uploaded.");
                                                        continue;
                                                    }
                                                    try
                                                    {
                                                        // A matching image is sent as an image element that
                                                        // carries its URL together with the variant's
                                                        // properties as optionDetails name/value pairs.
                                                        XmlElement image = this.basisContainer.CreateElement("image");
                                                        XmlElement imageURL = this.basisContainer.CreateElement("imageURL");
                                                        imageURL.InnerText = c.Url;
                                                        try { if (imghash.HasContent() && !uploaded.Contains(imghash)) { uploaded.Add(imghash); } } catch { }

                                                        image.AppendChild(imageURL);

                                                        XmlElement optionDetails = this.basisContainer.CreateElement("optionDetails");
                                                        List<string> imgValues = new List<string>();
                                                        foreach (WertEigenschaft eigs in b.Eigenschaften)
                                                        {
                                                            XmlElement nameValueList = this.basisContainer.CreateElement("nameValueList");
                                                            XmlElement name = this.basisContainer.CreateElement("name");
                                                            XmlElement value = this.basisContainer.CreateElement("value");

                                                            XmlNode nameCData = this.basisContainer.CreateCDataSection(eigs.Name);
                                                            name.AppendChild(nameCData);

                                                            XmlNode valueCData = this.basisContainer.CreateCDataSection(eigs.Wert.ToString());
                                                            value.AppendChild(valueCData);

                                                            try
                                                            {
                                                                if (!imgValues.Contains((eigs.Wert.ToString())))
                                                                {
                                                                    imgValues.Add((eigs.Wert.ToString()));
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.Warning(ex, shop);
                                                            }

                                                            nameValueList.AppendChild(name);
                                                            nameValueList.AppendChild(value);
                                                            optionDetails.AppendChild(nameValueList);
                                                        }

                                                        image.AppendChild(optionDetails);

                                                        if (imgCount < 100)
                                                        {
                                                            // When both the request's variant values and this
                                                            // image's values are known, the image is appended
                                                            // only if some variant value contains one of the
                                                            // image's values as a substring. Otherwise it is
                                                            // appended unconditionally. Either way the total
                                                            // stays within 100. Example: variant value
                                                            // "red/blue" contains image value "red".
                                                            if (vakoValues.Count > 0 && imgValues.Count > 0)
                                                            {
                                                                bool found = false;
                                                                foreach (string s in imgValues)
                                                                {
                                                                    if (found)
                                                                    {
                                                                        break;
                                                                    }

                                                                    foreach (string vakoval in vakoValues)
                                                                    {
                                                                        if (vakoval.Contains(s))
                                                                        {
                                                                            images.AppendChild(image);
                                                                            imgCount++;
                                                                            found = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                images.AppendChild(image);
                                                                imgCount++;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex, shop);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // The article images that were set aside are appended after the
                                // single variant's own images, still within the limit of 100.
                                if (variantSet && vakoHash.HasContent() && vakoHash.Equals(b.VakoHash))
                                {
                                    foreach (XmlNode nodeA in imgs)
                                    {
                                        if (imgCount < 100)
                                        {
                                            images.AppendChild(nodeA);
                                            imgCount++;
                                        }
                                    }
                                }
                            }
                        }

                        // When the article has no images of its own, the first matching variant
                        // image is also added as a plain imageURL.
                        if (article.ArtikelBilder.Count == 0)
                        {
                            if (mainUsed && mainPic.Url.HasContent())
                            {
                                XmlElement imageURL = this.basisContainer.CreateElement("imageURL");
                                imageURL.InnerText = mainPic.Url;
                                if (imgCount < 100)
                                {
                                    images.AppendChild(imageURL);
                                    imgCount++;
                                }
                            }
                        }

                        // The images element is appended even when it has no children.
                        auction.AppendChild(images);

                        // Payment options are written as option elements in a fixed order, each
                        // only when its flag, resolved above from shop settings and function
                        // attributes, is on.
                        XmlElement payOptions = this.basisContainer.CreateElement("payOptions");

                        XmlElement wireTransfer = this.basisContainer.CreateElement("option");

                        if (this.usewireTransfer)
                        {
                            wireTransfer.InnerText = "wireTransfer";
                        }

                        XmlElement cashOnDelivery = this.basisContainer.CreateElement("option");

                        if (this.usecashOnDelivery)
                        {
                            cashOnDelivery.InnerText = "cashOnDelivery";
                        }

                        XmlElement cash = this.basisContainer.CreateElement("option");

                        if (this.usecash)
                        {
                            cash.InnerText = "cash";
                        }

                        XmlElement escrow = this.basisContainer.CreateElement("option");

                        if (this.useescrow)
                        {
                            escrow.InnerText = "escrow";
                        }

                        XmlElement seeDescription = this.basisContainer.CreateElement("option");

                        if (this.useseeDescription)
                        {
                            seeDescription.InnerText = "seeDescription";
                        }

                        XmlElement clickAndBuy = this.basisContainer.CreateElement("option");

                        if (this.useclickAndBuy)
                        {
                            clickAndBuy.InnerText = "clickAndBuy";
                        }

                        XmlElement payPal = this.basisContainer.CreateElement("option");

                        if (this.usepayPal)
                        {
                            payPal.InnerText = "payPal";
                        }

                        XmlElement moneyBookers = this.basisContainer.CreateElement("option");

                        if (this.usemoneyBookers)
                        {
                            moneyBookers.InnerText = "moneyBookers";
                        }

                        XmlElement moneyBookersEscrow = this.basisContainer.CreateElement("option");

                        if (this.usemoneyBookersEscrow)
                        {
                            moneyBookersEscrow.InnerText = "moneyBookersEscrow";
                        }

                        XmlElement invoice = this.basisContainer.CreateElement("option");

                        if (this.useinvoice)
                        {
                            invoice.InnerText = "invoice";
                        }
                        XmlElement billsafe = this.basisContainer.CreateElement("option");

                        if (this.useBillSAFE)
                        {
                            billsafe.InnerText = "BillSAFE";
                        }
                        XmlElement sofortueberweisung = this.basisContainer.CreateElement("option");

                        if (this.useSofortueberweisung)
                        {
                            sofortueberweisung.InnerText = "Sofortueberweisung";
                        }

                        if (this.usewireTransfer)
                        {
                            payOptions.AppendChild(wireTransfer);
                        }

                        if (this.usecashOnDelivery)
                        {
                            payOptions.AppendChild(cashOnDelivery);
                        }

                        if (this.useescrow)
                        {
                            payOptions.AppendChild(escrow);
                        }

                        if (this.useseeDescription)
                        {
                            payOptions.AppendChild(seeDescription);
                        }

                        if (this.useclickAndBuy)
                        {
                            payOptions.AppendChild(clickAndBuy);
                        }

                        if (this.usepayPal)
                        {
                            payOptions.AppendChild(payPal);
                        }

                        if (this.usemoneyBookers)
                        {
                            payOptions.AppendChild(moneyBookers);
                        }

                        if (this.usemoneyBookersEscrow)
                        {
                            payOptions.AppendChild(moneyBookersEscrow);
                        }

                        if (this.useinvoice)
                        {
                            payOptions.AppendChild(invoice);
                        }

                        if (this.useBillSAFE)
                        {
                            payOptions.AppendChild(billsafe);
                        }

                        if (this.useSofortueberweisung)
                        {
                            payOptions.AppendChild(sofortueberweisung);
                        }

                        auction.AppendChild(payOptions);

                        XmlElement shipmethods = this.basisContainer.CreateElement("shipmethods");

                        // Every shipping group except pickup_nat becomes a shipmethod named by its
                        // key, with its cost formatted to two decimals. addCount counts the
                        // shipmethods written.
                        int addCount = 0;

                        foreach (KeyValuePair<string, double> obj in shpGrps)
                        {
                            if (!obj.Key.Equals("pickup_nat"))
                            {
                                ++addCount;
                                XmlElement shipmethod = this.basisContainer.CreateElement("shipmethod");
                                shipmethod.SetAttributeNode(this.basisContainer.CreateAttribute("name"));
                                shipmethod.SetAttribute("name", obj.Key);
                                XmlElement shipValue = this.basisContainer.CreateElement("value");

                                if (obj.Key.Equals("pickup_nat"))
                                {
                                    shipValue.InnerText = "yes";
                                }
                                else
                                {
                                    shipValue.InnerText = obj.Value.ToString("0.00");
                                }

                                shipmethod.AppendChild(shipValue);
                                shipmethods.AppendChild(shipmethod);
                            }
                        }

                        // When pickup_nat was the only group, the article's own VersandkostenGroup
                        // is written as stored, without free-shipping zeroing. In this fallback
                        // pickup_nat is sent with the value "yes".
                        if (addCount == 0)
                        {
                            foreach (KeyValuePair<string, double> obj in settings.VersandkostenGroup)
                            {
                                XmlElement shipmethod = this.basisContainer.CreateElement("shipmethod");
                                shipmethod.SetAttributeNode(this.basisContainer.CreateAttribute("name"));
                                shipmethod.SetAttribute("name", obj.Key);
                                XmlElement shipValue = this.basisContainer.CreateElement("value");

                                if (obj.Key.Equals("pickup_nat"))
                                {
                                    shipValue.InnerText = "yes";
                                }
                                else
                                {
                                    shipValue.InnerText = obj.Value.ToString("0.00");
                                }

                                shipmethod.AppendChild(shipValue);
                                shipmethods.AppendChild(shipmethod);
                            }
                        }

                        // The groups stored under pseudo id -1 are written on the same condition,
                        // in the same way.
                        if (addCount == 0)
                        {
                            Artikel inst = new Artikel();
                            inst.WawiId = -1;
                            foreach (KeyValuePair<string, double> obj in SettingsConnector.LoadSettings(this.unicorn, shop, inst).VersandkostenGroup)
                            {
                                XmlElement shipmethod = this.basisContainer.CreateElement("shipmethod");
                                shipmethod.SetAttributeNode(this.basisContainer.CreateAttribute("name"));
                                shipmethod.SetAttribute("name", obj.Key);
                                XmlElement shipValue = this.basisContainer.CreateElement("value");

                                if (obj.Key.Equals("pickup_nat"))
                                {
                                    shipValue.InnerText = "yes";
                                }
                                else
                                {
                                    shipValue.InnerText = obj.Value.ToString("0.00");
                                }

                                shipmethod.AppendChild(shipValue);
                                shipmethods.AppendChild(shipmethod);
                            }
                        }

                        auction.AppendChild(shipmethods);

                        // referenceID is appended last, after the shipping methods.
                        auction.AppendChild(referenceID);

                        auctions.AppendChild(auction);
                        // AuctionsCount is inherited and counts the auctions actually placed in
                        // this request. Skipped and failed articles are not counted.
                        AuctionsCount++;
                    }
                    catch (ItemException e)
                    {
                        // Item-level exceptions leave ToXml and abort building the whole request
                        // instead of being logged like other failures.
                        throw e;
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Could not create request", shop);
                        Log.Warning(ex, shop);
                    }
                }
            }

            // The auctions list is attached even when no article produced an auction.
            apiContainer.AppendChild(auctions);

            this.basisContainer.AppendChild(apiContainer);

            return this.basisContainer;
        }

        /// <summary>
        /// Reports every task still queued as successful with its article's ShopId, then empties
        /// the queue. A failing callback, or a task without an item, is skipped so that the
        /// remaining tasks are still reported.
        /// </summary>
        protected override void SetSuccess()
        {
            try
            {
                foreach (ResultTask<Artikel> artikelTask in this.artikelList)
                {
                    try
                    {
                        Artikel article = artikelTask.Item;
                        artikelTask.OnSuccess.Invoke(article.ShopId);
                    }
                    catch
                    {
                    }
                }

                this.artikelList.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The parse response.
        /// </summary>
        /// <param name="responseFromServer">
        /// The response from server.
        /// </param>
        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            // confirmation maps a WawiId to the listing id from auctionID, and errors maps a
            // WawiId to the failure message. A later entry for the same id overwrites an earlier
            // one.
            Dictionary<long, long> confirmation = new Dictionary<long, long>();
            Dictionary<long, string> errors = new Dictionary<long, string>();
            try
            {
                // Each /response/auction node is handled according to its status. A node missing
                // status, referenceID, auctionID or message throws, and the outer catch then stops
                // reading the remaining nodes while keeping what was already gathered.
                foreach (XmlNode node in responseFromServer.SelectNodes("/response/auction"))
                {
                    if (node.SelectSingleNode("status").InnerText.Equals("success"))
                    {
                        string artikelWawiId = node.SelectSingleNode("referenceID").InnerText;
                        string artikelOnlineId = node.SelectSingleNode("auctionID").InnerText;

                        try
                        {
                            // A non-numeric id is logged, and that node is ignored.
                            long artId = long.Parse(artikelWawiId);
                            long articleOnlineId = long.Parse(artikelOnlineId);
                            confirmation[artId] = articleOnlineId;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("Could not parse success", shop);
                            Log.Warning(ex, shop);
                        }
                    }

                    if (node.SelectSingleNode("status").InnerText.Equals("failed"))
                    {
                        string artikelWawiId = node.SelectSingleNode("referenceID").InnerText;
                        string error = node.SelectSingleNode("message").InnerText;

                        try
                        {
                            long artId = long.Parse(artikelWawiId);
                            errors[artId] = error;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("Could not parse problems", shop);
                            Log.Warning(ex, shop);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Could not parse response", shop);
                Log.Warning(ex, shop);
            }

            // Logs the ids of both outcomes before the tasks are answered.
            Log.Verbose("Confirmations: ({0})", confirmation.Keys.ToList().Implode());
            Log.Verbose("Errors: ({0})", errors.Keys.ToList().Implode());

            // Each queued task is answered through its article's WawiId: success with the listing
            // id, otherwise an error, otherwise only a warning that leaves the task unanswered.
            foreach (ResultTask<Artikel> artikelTask in this.artikelList)
            {
                Artikel article = artikelTask.Item;
                if (confirmation.ContainsKey(article.WawiId))
                {
                    artikelTask.OnSuccess.Invoke(confirmation[artikelTask.Item.WawiId].ToString());
                }
                else if (errors.ContainsKey(article.WawiId))
                {
                    // A null message becomes "Could not insert item", so the task always gets some
                    // error text.
                    string error = errors[artikelTask.Item.WawiId] ?? "Could not insert item";

                    try
                    {
                        // An "itemnumber already exists" failure that names the existing listing
                        // is treated as success with that id. Example: "itemNumber already exists
                        // (auctionID: 12345)" takes the text after "auctionID:" up to ")", parses
                        // " 12345" to 12345 and reports success with "12345".
                        if (error.HasContent() && error.ToLower().Contains("itemnumber already exists") && error.ToLower().Contains("auctionid:"))
                        {
                            string errorAddon = error.Substring(error.IndexOf("auctionID:") + 10);
                            if (errorAddon.HasContent() && errorAddon.Contains(")"))
                            {
                                errorAddon = errorAddon.Substring(0, errorAddon.IndexOf(")"));
                                int addonResult = -1;
                                int.TryParse(errorAddon, out addonResult);
                                if (addonResult > 0)
                                {
                                    artikelTask.OnSuccess.Invoke(addonResult.ToString());
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, shop);
                    }

                    // Every other failure reaches the task as a single ItemError built from the
                    // message.
                    artikelTask.OnError.Invoke(new ItemError(error, false).ToList());
                }
                else
                {
                    Log.Warning("Neither confirmations nor errors contained {0}", shop, article);
                }
            }

            // The queue is emptied after answering, so a later SetSuccess or OnError on this
            // instance reports nothing.
            this.artikelList.Clear();
        }

        /// <summary>
        /// Turns one request-wide error text into item errors for every queued task. Known phrases
        /// map to fixed ItemError values. A text containing "|" is split into one ItemError per
        /// part, and anything else becomes a single ItemError. The queue is not cleared here.
        /// </summary>
        protected override void OnError(string error, string query)
        {
            foreach (ResultTask<Artikel> artikelTask in this.artikelList)
            {
                // The checks run in order and the first match decides. A message containing both
                // "No auctions found in Request" and a "|" is reported only as
                // NoProductsInRequest.
                if (error.Contains("No auctions found in Request"))
                {
                    artikelTask.OnError.Invoke(ItemError.Sonstiges.Kommunikation.NoProductsInRequest.ToList());
                    continue;
                }

                // Several message phrases are treated as the listing no longer existing and
                // reported as ArticleNotFound.
                if (error.Contains("wurde bereits gelöscht") || error.Contains("wurde nicht gefunden") || error.Contains("exestiert nicht") || error.Contains("#xf6;scht"))
                {
                    artikelTask.OnError.Invoke(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                    continue;
                }

                // This phrase is reported as ShopIdIsInvalid.
                if (error.Contains("auctionID not numeric"))
                {
                    artikelTask.OnError.Invoke(ItemError.Artikel.Allgemeines.ShopIdIsInvalid.ToList());
                    continue;
                }

                // Example: "a|b|c" gives each task three ItemErrors, "a", "b" and "c". If building
                // them fails, the whole text is sent as one error instead.
                if (error.Contains("|"))
                {
                    try
                    {
                        List<ItemError> errors = new List<ItemError>();
                        foreach (string errorPart in error.Split('|'))
                        {
                            errors.Add(new ItemError(errorPart, false));
                        }

                        artikelTask.OnError.Invoke(errors);
                        continue;
                    }
                    catch
                    {
                        artikelTask.OnError.Invoke(new ItemError(error, false).ToList());
                        continue;
                    }
                }

                // Any other text reaches each task unchanged as a single ItemError.
                artikelTask.OnError.Invoke(new ItemError(error, false).ToList());
            }
        }
        #endregion
    }
}
