/*
 * Builds one XML upload request for the marketplace and later matches the marketplace's response
 * back to the work items that produced it. Callers pass articles, variants (each paired with its
 * parent article) and categories to the Add and Delete overloads. Each overload records the
 * caller's ResultTask objects in a private list and appends the matching serialized entries:
 * descriptions, offers, per-group shipping prices, categories or deletions. After the request is
 * sent, Handle walks the response's confirmations and errors, finds each task by comparing the
 * item's ShopId with the returned ProductId or Code, and calls OnSuccess or OnError on it. For
 * failed entries that meet the retry conditions, Handle resubmits the single item through the
 * connector, using the upload type given at construction. The private task lists are the state
 * that building and handling share, so Handle can only resolve tasks that were added to this same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Draderel.Utils;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    /// <summary>
    /// The root element is in the products namespace, while the header element below sets the
    /// common namespace explicitly; the array properties set no namespace of their own.
    /// </summary>
    [XmlRoot(ElementName = "uploadRequest", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/products")]
    public class UploadRequest : IRequest<UploadResponse>
    {
        /// <summary>
        /// Because this field is static, XmlSerializer leaves it out of the XML; it is a plain
        /// shared value that any code can read or change.
        /// </summary>
        public static int MAXIMUMIMAGECOUNT = 99;

        /// <summary>
        /// Built from the access data in the full constructor; with the parameterless constructor
        /// it stays null until it is set or deserialized.
        /// </summary>
        [XmlElement(ElementName = "header", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public Header Header { get; set; }

        /// <summary>
        /// Created lazily by both Add overloads for articles and variants. It stays null when only
        /// categories or deletions are added, and XmlSerializer then omits the element.
        /// </summary>
        [XmlArray(ElementName = "descriptions")]
        public List<ProductDescription> ProductDescriptions { get; set; }

        /// <summary>
        /// Holds one offer for each article or variant that reaches the offer step. Handle finds a
        /// confirmed or failed offer's task by matching its ProductId against the recorded items'
        /// ShopId.
        /// </summary>
        [XmlArray(ElementName = "offers")]
        public List<ProductOffer> ProductOffers { get; set; }

        /// <summary>
        /// Set only by the full constructor and never serialized because it is private. Handle
        /// reads it solely to choose which connector call resubmits a failed item.
        /// </summary>
        private readonly UploadType type;

        /// <summary>
        /// Holds one entry per shipping-cost group for each offer, so an article with three groups
        /// adds three prices that all reference the same offer object.
        /// </summary>
        [XmlArray(ElementName = "internationalPrices")]
        public List<InternationalPrice> InternationalPrices { get; set; }

        /// <summary>
        /// Filled only by the category Add overload, with one Category for each task.
        /// </summary>
        [XmlArray(ElementName = "categories")]
        public List<Category> Categories { get; set; }

        /// <summary>
        /// A single element that collects both product and category deletions. The Delete overloads
        /// create it, and its inner lists, on first use.
        /// </summary>
        [XmlElement(ElementName = "deletions")]
        public Deletions Deletions { get; set; }

        /// <summary>
        /// Article tasks from the article Add overload. They are recorded before any entry is
        /// built, so a task whose description was rejected is still found here by Handle.
        /// </summary>
        private readonly List<ResultTask<Artikel>> addArtikelTaskList = new List<ResultTask<Artikel>>();
        /// <summary>
        /// Article deletion tasks; Handle searches them for ProductDeletion confirmations and
        /// errors.
        /// </summary>
        private readonly List<ResultTask<Artikel>> delArtikelTaskList = new List<ResultTask<Artikel>>();

        /// <summary>
        /// Each variant task is paired with its parent article, because a retry calls AddVako,
        /// SetVako or DeleteVako with that parent and the stock update on failure pushes the
        /// parent.
        /// </summary>
        private readonly List<Tuple<Artikel, ResultTask<VakoArtikel>>> addVakoTaskList = new List<Tuple<Artikel, ResultTask<VakoArtikel>>>();
        /// <summary>
        /// Variant deletion tasks with their parents, used the same way as the add list when a
        /// ProductDeletion answer arrives.
        /// </summary>
        private readonly List<Tuple<Artikel, ResultTask<VakoArtikel>>> delVakoTaskList = new List<Tuple<Artikel, ResultTask<VakoArtikel>>>();

        /// <summary>
        /// Category tasks from the category Add overload; Handle matches each item's ShopId against
        /// the returned Category Code.
        /// </summary>
        private readonly List<ResultTask<Kategorie>> addKategorieTaskList = new List<ResultTask<Kategorie>>();
        /// <summary>
        /// Category deletion tasks, matched against the Code of a returned CategoryDeletion.
        /// </summary>
        private readonly List<ResultTask<Kategorie>> delKategorieTaskList = new List<ResultTask<Kategorie>>();

        /// <summary>
        /// Optional. When it is null, errors are wrapped in a plain ItemError instead of being
        /// mapped, and Handle neither retries nor sends the zero-stock quick update.
        /// </summary>
        private MeinPaketConnector connector;
        private MarketplaceSettings marketplaceSettings;
        /// <summary>
        /// When false, Handle reports each error straight to the task instead of resubmitting the
        /// item through the connector.
        /// </summary>
        private bool retry;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// deserializing. An instance built this way has no connector, no settings, retry false and
        /// the upload type's default value.
        /// </summary>
        public UploadRequest()
        {
        }

        /// <summary>
        /// The marketplace settings supply the shipping-group fallbacks used while building offers.
        /// Leaving out the connector disables both the error mapping and all connector calls in
        /// Handle.
        /// </summary>
        public UploadRequest(MeinPaketAccess access, UploadType type, MarketplaceSettings marketplaceSettings, MeinPaketConnector connector = null, bool retry = true)
        {
            Header = new Header(access);
            this.type = type;
            this.connector = connector;
            this.marketplaceSettings = marketplaceSettings;
            this.retry = retry;
        }

        /// <summary>
        /// Decides from the recorded tasks, not from the XML lists. An article whose description
        /// was skipped for lacking a name still makes this true, because its task was recorded
        /// before the name check ran.
        /// </summary>
        public bool HasContent()
        {
            if ((addArtikelTaskList != null && addArtikelTaskList.Count > 0))
                return true;
            if ((delArtikelTaskList != null && delArtikelTaskList.Count > 0))
                return true;

            if ((addVakoTaskList != null && addVakoTaskList.Count > 0))
                return true;
            if ((delVakoTaskList != null && delVakoTaskList.Count > 0))
                return true;

            if ((addKategorieTaskList != null && addKategorieTaskList.Count > 0))
                return true;
            if ((delKategorieTaskList != null && delKategorieTaskList.Count > 0))
                return true;

            // Reached only when all six task lists are empty, for example on a fresh instance or
            // one created by the parameterless constructor.
            return false;
        }


        /// <summary>
        /// For each article, builds a description (unless quick is set), an offer and its shipping
        /// prices. A failure for one article is logged and does not stop the others.
        /// </summary>
        public void Add(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<ResultTask<Artikel>> artikelList, Dictionary<long, string> versandKlassenMapping, bool quick = false)
        {
            // A null mapping becomes an empty dictionary, so ProductOffer always receives a
            // non-null dictionary.
            if (versandKlassenMapping == null)
                versandKlassenMapping = new Dictionary<long, string>();

            // Recording happens before the loop, so Handle can find every task in artikelList even
            // if a later step skips it. A null artikelList makes AddRange throw
            // ArgumentNullException before anything is built.
            addArtikelTaskList.AddRange(artikelList);

            // These lists are created only when missing, so repeated calls append to the same
            // request rather than replacing earlier entries.
            if (ProductDescriptions == null)
                ProductDescriptions = new List<ProductDescription>();
            if (ProductOffers == null)
                ProductOffers = new List<ProductOffer>();
            if (InternationalPrices == null)
                InternationalPrices = new List<InternationalPrice>();

            foreach (var task in artikelList)
            {
                try
                {
                    Artikel artikel = task.Item;

                    // The ShopId key is the article number followed by the WawiId in parentheses.
                    // Article number "A100" with WawiId 42 gives "A100 (42)", and a null number
                    // gives " (42)".
                    string s = (artikel.ArtikelNummer??"") + " (" + artikel.WawiId + ")";
                    // After trimming, the only rejected key is "(-1)", which results from a null
                    // or empty article number together with WawiId -1. In that case the article
                    // keeps its existing ShopId.
                    if (!s.Trim().Equals("(-1)"))
                        artikel.ShopId = (artikel.ArtikelNummer??"") + " (" + artikel.WawiId + ")";

                    // Quick mode builds no descriptions at all; offers and shipping prices are
                    // still built for every article.
                    if (!quick)
                    {
                        try
                        {
                            ProductDescription desc = new ProductDescription(wawi, shop, artikel);

                            // An article without a name fails its task here, and the continue
                            // skips the offer as well, so the request contains nothing for it.
                            if (!desc.Name.HasContent())
                            {
                                task.OnError(ItemError.Artikel.Allgemeines.ArticleHasNoName.ToList());
                                continue;
                            }
                            ProductDescriptions.Add(desc);
                        }
                        catch (Exception ex)
                        {
                            // A description that throws is only logged. The code then falls
                            // through to AddOffer, so the article can still be uploaded with an
                            // offer but without a description.
                            Log.Warning("Problems an adding product description to upload request", shop);
                            Log.Warning(ex, shop);
                        }
                    }

                    try
                    {
                        // Offer and price building has its own catch, so a failing settings load
                        // for one article does not abort the loop over the other articles.
                        AddOffer(unicorn, shop, versandKlassenMapping, artikel);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Problems an adding offer description to upload request", shop);
                        Log.Warning(ex, shop);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the two inner blocks, such as a null item when the
                    // key is built. The task stays recorded but gets no callback from this method.
                    Log.Warning("Problems an adding task to upload request", shop);
                    Log.Warning(ex, shop);
                }
            }
        }

        /// <summary>
        /// Adds the article's offer and then one InternationalPrice per shipping-cost group. The
        /// groups come from the article's own settings or, when it has none, from the settings
        /// stored for a global group.
        /// </summary>
        private void AddOffer(DatabaseConnector unicorn, UShop shop, Dictionary<long, string> versandKlassenMapping, Artikel artikel)
        {
            ProductOffer offer = new ProductOffer(artikel, versandKlassenMapping);

            // The offer is added before any settings are loaded, so if loading throws, the offer
            // stays in the request without shipping prices.
            ProductOffers.Add(offer);

            // Settings for a variant are loaded through its parent, so all variants of one parent
            // share the same shipping groups and limits.
            ArtikelSettings settings = SettingsConnector.LoadSettings(unicorn, shop, (artikel is VakoArtikel) ? artikel.Parent : artikel);


            // All three dictionaries are keyed by the same group key: the shipping cost, the price
            // from which shipping is free, and the maximum shipping cost.
            Dictionary<string, double> versandkostenGroup = settings.VersandkostenGroup;
            Dictionary<string, double> shippingCostFleeLimit = settings.ShippingCostFreeLimit;
            Dictionary<string, double> shippingCostMaximums = settings.ShippingCostMaximums;

            // Missing dictionaries become empty ones, so the ContainsKey checks in the loop below
            // never run on null.
            if (versandkostenGroup == null)
                versandkostenGroup = new Dictionary<string, double>();
            if (shippingCostFleeLimit == null)
                shippingCostFleeLimit = new Dictionary<string, double>();
            if (shippingCostMaximums == null)
                shippingCostMaximums = new Dictionary<string, double>();

            // The fallback runs only when the article has no groups of its own. The free limits
            // and maximums are then replaced too, even if they were set on the article.
            if (versandkostenGroup.Count == 0)
            {
                // The group key is the first value found along this chain: the function attribute
                // "versandgruppe", then "versandkostengruppe", then the shipping-class-to-cost
                // mapping for the article's VersandKlasse, then the shipping-class mapping, and
                // finally "6".
                string versandkostenGroupKey = artikel.FunktionsAttribute.Get("versandgruppe", artikel.FunktionsAttribute.Get("versandkostengruppe",
                    marketplaceSettings.VersandKlassenVersandkostenMapping.Get(artikel.VersandKlasse,
                    marketplaceSettings.VersandKlassenMapping.Get(artikel.VersandKlasse, "6"))));

                // If the key does not parse as an integer, globalGruppe stays -1. A key of "6"
                // gives gruppeId 6 and globalGruppe -6.
                int gruppeId = 0;
                int globalGruppe = -1;
                if (versandkostenGroupKey != null && int.TryParse(versandkostenGroupKey, out gruppeId))
                    globalGruppe = -gruppeId;


                // Global group settings are loaded for a throwaway Artikel whose only set value is
                // the negated group number as its WawiId.
                ArtikelSettings settingsGrp = SettingsConnector.LoadSettings(unicorn, shop, new Artikel() { WawiId = globalGruppe });
                versandkostenGroup = settingsGrp.VersandkostenGroup;
                shippingCostFleeLimit = settingsGrp.ShippingCostFreeLimit;
                shippingCostMaximums = settingsGrp.ShippingCostMaximums;
            }


            // Every group key yields exactly one price entry, and an empty group dictionary yields
            // none, leaving the offer without international prices.
            foreach (KeyValuePair<string, double> gruppe in versandkostenGroup)
            {
                double costs = gruppe.Value;

                double maximaleVersandkosten = 0;
                // Groups without a free limit keep their configured cost unchanged.
                if (shippingCostFleeLimit.ContainsKey(gruppe.Key))
                {
                    double shippingCostFreeLimit = shippingCostFleeLimit[gruppe.Key];

                    // Shipping becomes free when the final price reaches the limit, with
                    // near-equal values counting as reached. For example, with a price of 49.90, a
                    // limit of 49.90 and a cost of 4.90, costs becomes 0.
                    if ((double)artikel.FinalPreis > shippingCostFreeLimit || MathUtils.IsApproximatelyEqual((double)artikel.FinalPreis, shippingCostFreeLimit))
                    {
                        costs = 0;
                    }
                }

                // When no maximum is configured for the group, the value sent is 0.
                if (shippingCostMaximums.ContainsKey(gruppe.Key))
                {
                    maximaleVersandkosten = shippingCostMaximums[gruppe.Key];
                }

                if (InternationalPrices == null)
                    InternationalPrices = new List<InternationalPrice>();
                // Each price references the offer just added, so it belongs to this article and
                // this group key.
                InternationalPrices.Add(new InternationalPrice(offer, gruppe.Key, costs, maximaleVersandkosten, shop));
            }
        }

        /// <summary>
        /// Queues a product deletion for each article task. Nothing is checked or filtered, so
        /// every task in the list adds one deletion entry.
        /// </summary>
        public void Delete(List<ResultTask<Artikel>> artikelList)
        {
            // Recorded first, so Handle can report success or failure for every deletion queued
            // below.
            delArtikelTaskList.AddRange(artikelList);

            // Existing deletions are kept, so product and category deletions from separate calls
            // end up in one Deletions element.
            if (Deletions == null)
                Deletions = new Deletions();

            if (Deletions.ProductDeletion == null)
                Deletions.ProductDeletion = new List<ProductDeletion>();

            foreach (var task in artikelList)
            {
                ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) added to Deletions.ProductDeletion", task.Item.Name, task.Item.WawiId));
                // Unlike Add, this overload does not compute ShopId. Each item must already carry
                // the ShopId that Handle will compare with the returned ProductId.
                Deletions.ProductDeletion.Add(new ProductDeletion(task.Item));
            }
        }

        /// <summary>
        /// For each variant of one parent, builds a description (unless quick is set), an offer and
        /// its shipping prices. Shipping settings and the free-limit price are taken from the
        /// parent.
        /// </summary>
        public void Add(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, List<ResultTask<VakoArtikel>> vakoList, Dictionary<long, string> versandKlassenMapping, bool quick = false)
        {
            // A null list becomes empty, so the method records nothing and adds only the empty XML
            // lists.
            if (vakoList == null)
                vakoList = new List<ResultTask<VakoArtikel>>();

            // Every variant task is stored together with the parent, because Handle needs the
            // parent for retries and for the zero-stock update.
            addVakoTaskList.AddRange(vakoList.Map(task => new Tuple<Artikel, ResultTask<VakoArtikel>>(artikel, task)));

            if (ProductDescriptions == null)
                ProductDescriptions = new List<ProductDescription>();
            if (ProductOffers == null)
                ProductOffers = new List<ProductOffer>();

            // Marks the variant that becomes the fixed product of the variant group. The flag is
            // cleared only at the end of a loop pass, so a pass that hits continue keeps it set
            // for the next variant.
            bool first = true;
            foreach (ResultTask<VakoArtikel> task in vakoList)
            {
                VakoArtikel vako = task.Item;
                // The variant's ShopId is always overwritten, with no "(-1)" guard. Number "V1"
                // with WawiId 7 gives "V1 (7)".
                vako.ShopId = (vako.ArtikelNummer??"") + " (" + vako.WawiId + ")";

                // In quick mode no descriptions are built and first is only cleared; offers and
                // shipping prices are still built.
                if (!quick)
                {
                    try
                    {
                        ProductDescription desc = new ProductDescription(wawi, shop, artikel, vako);
                        // Only the first successfully described variant is marked as the fixed
                        // product and gets the parent's name in place of its own.
                        if (first)
                        {
                            desc.VariantGroupInfo.UseAsFixedProduct = true;

                            // Starts from the parent's name and removes every occurrence of each
                            // internal prefix, in this order, then trims the result.
                            desc.Name = artikel.Name;
                            desc.Name = desc.Name.Replace(VakoArtikel.VariantPrefix, string.Empty);
                            desc.Name = desc.Name.Replace(VakoArtikel.VakoPrefix, string.Empty);
                            desc.Name = desc.Name.Replace(Artikel.ArticlePrefix, string.Empty);
                            desc.Name = desc.Name.Replace(Artikel.EmulatedPrefix, string.Empty);
                            desc.Name = desc.Name.Replace(Artikel.EmulatedVakoChilds, string.Empty);
                            desc.Name = desc.Name.Replace(Artikel.RawPrefix, string.Empty);
                            desc.Name = desc.Name.Trim();
                        }

                        // Applies to every variant, including the first after its renaming. A
                        // variant with no name fails its task, and the continue skips its offer
                        // and prices.
                        if (!desc.Name.HasContent())
                        {
                            task.OnError(ItemError.Artikel.Allgemeines.ArticleHasNoName.ToList());
                            continue;
                        }

                        // A variant whose condition is not new gets its condition text in front of
                        // the name; condition text "X" and name "Shirt" give "X: Shirt".
                        if (vako.Condition != Common.Enums.Condition.neu)
                        {
                            desc.Name = string.Format("{0}: {1}", vako.ConditionText, desc.Name);
                        }

                        ProductDescriptions.Add(desc);
                    }
                    catch (Exception ex)
                    {
                        // A failed description is only logged, and the variant still gets its
                        // offer below. The first flag is still cleared for it, so the next variant
                        // does not become the fixed product.
                        Log.Warning("Problems an adding product description to upload request", shop);
                        Log.Warning(ex, shop);
                    }
                }
                // This step is outside any try block. An exception here or in the settings load
                // leaves the method, and the remaining variants get no offer.
                ProductOffer offer = new ProductOffer(vako, versandKlassenMapping);
                ProductOffers.Add(offer);


                // Settings come from the parent rather than the variant, so every variant of this
                // parent gets the same shipping groups.
                ArtikelSettings settings = SettingsConnector.LoadSettings(unicorn, shop, artikel);
                Dictionary<string, double> versandkostenGroup = settings.VersandkostenGroup;
                Dictionary<string, double> shippingCostFleeLimit = settings.ShippingCostFreeLimit;
                Dictionary<string, double> shippingCostMaximums = settings.ShippingCostMaximums;

                if (versandkostenGroup == null)
                    versandkostenGroup = new Dictionary<string, double>();
                if (shippingCostFleeLimit == null)
                    shippingCostFleeLimit = new Dictionary<string, double>();
                if (shippingCostMaximums == null)
                    shippingCostMaximums = new Dictionary<string, double>();

                // Same fallback chain as in AddOffer, read from the parent's function attributes
                // and shipping class.
                if (versandkostenGroup.Count == 0)
                {
                    string versandkostenGroupKey = artikel.FunktionsAttribute.Get("versandgruppe", artikel.FunktionsAttribute.Get("versandkostengruppe",
                        marketplaceSettings.VersandKlassenVersandkostenMapping.Get(artikel.VersandKlasse,
                        marketplaceSettings.VersandKlassenMapping.Get(artikel.VersandKlasse, "6"))));

                    int gruppeId = 0;
                    int globalGruppe = -1;
                    if (versandkostenGroupKey != null && int.TryParse(versandkostenGroupKey, out gruppeId))
                        globalGruppe = -gruppeId;


                    ArtikelSettings settingsGrp = SettingsConnector.LoadSettings(unicorn, shop, new Artikel() { WawiId = globalGruppe });
                    // Each global-group dictionary falls back to empty when missing, so the loop
                    // below always has non-null dictionaries.
                    versandkostenGroup = settingsGrp.VersandkostenGroup ?? new Dictionary<string, double>();
                    shippingCostFleeLimit = settingsGrp.ShippingCostFreeLimit ?? new Dictionary<string, double>();
                    shippingCostMaximums = settingsGrp.ShippingCostMaximums ?? new Dictionary<string, double>();
                }


                // Adds one price per group for this variant's offer, so n variants and g groups
                // add n times g entries.
                foreach (KeyValuePair<string, double> gruppe in versandkostenGroup)
                {
                    double costs = gruppe.Value;

                    double maximaleVersandkosten = 0;
                    if (shippingCostFleeLimit.ContainsKey(gruppe.Key))
                    {
                        double shippingCostFreeLimit = shippingCostFleeLimit[gruppe.Key];

                        // The free limit is compared with the parent's final price, not the
                        // variant's, so every variant of one parent gets the same shipping costs.
                        if ((double)artikel.FinalPreis > shippingCostFreeLimit || MathUtils.IsApproximatelyEqual((double)artikel.FinalPreis, shippingCostFreeLimit))
                        {
                            costs = 0;
                        }
                    }

                    if (shippingCostMaximums.ContainsKey(gruppe.Key))
                    {
                        maximaleVersandkosten = shippingCostMaximums[gruppe.Key];
                    }


                    if (InternationalPrices == null)
                        InternationalPrices = new List<InternationalPrice>();
                    InternationalPrices.Add(new InternationalPrice(offer, gruppe.Key, costs, maximaleVersandkosten, shop));
                }

                // Cleared after every pass that reaches this line, so only the first such variant
                // keeps the fixed-product marking.
                first = false;
            }
        }

        /// <summary>
        /// Queues a product deletion for each variant and records the task with its parent.
        /// </summary>
        public void Delete(Artikel artikel, List<ResultTask<VakoArtikel>> vakoList)
        {
            // Recording before building lets Handle find each variant task when the deletion's
            // ProductId comes back.
            delVakoTaskList.AddRange(vakoList.Map(task => new Tuple<Artikel, ResultTask<VakoArtikel>>(artikel, task)));

            if (Deletions == null)
                Deletions = new Deletions();

            if (Deletions.ProductDeletion == null)
                Deletions.ProductDeletion = new List<ProductDeletion>();

            // As with articles, each variant's ShopId must already be set, because it is not
            // computed here.
            foreach (ResultTask<VakoArtikel> task in vakoList)
            {
                Deletions.ProductDeletion.Add(new ProductDeletion(task.Item));
            }
        }

        /// <summary>
        /// Adds one Category per task. Handle matches a confirmed or failed category by comparing
        /// its Code with the task item's ShopId.
        /// </summary>
        public void Add(List<ResultTask<Kategorie>> kategorieList)
        {
            // Recorded before building, so every category in the list can be resolved by Handle.
            addKategorieTaskList.AddRange(kategorieList);

            if (Categories == null)
                Categories = new List<Category>();

            foreach (ResultTask<Kategorie> task in kategorieList)
            {
                Categories.Add(new Category(task.Item));
            }
        }

        /// <summary>
        /// Queues one category deletion per task in the shared Deletions element; any product
        /// deletions added earlier are kept.
        /// </summary>
        public void Delete(List<ResultTask<Kategorie>> kategorieList)
        {
            delKategorieTaskList.AddRange(kategorieList);

            if (Deletions == null)
                Deletions = new Deletions();

            if (Deletions.CategoryDeletions == null)
                Deletions.CategoryDeletions = new List<CategoryDeletion>();

            foreach (ResultTask<Kategorie> task in kategorieList)
            {
                Deletions.CategoryDeletions.Add(new CategoryDeletion(task.Item));
            }
        }

        /// <summary>
        /// Resolves the recorded tasks from the response. Confirmations lead to OnSuccess. Errors
        /// lead to OnError, or to a single-item resubmission through the connector when retry is
        /// on.
        /// </summary>
        public void Handle(UploadResponse response, UShop shop)
        {
            // A response without confirmations skips straight to the error handling.
            if (response.Confirmations != null)
            {
                // One confirmation can carry several parts, and each part is checked
                // independently, so one answer can confirm an offer and a deletion together.
                foreach (UploadConfirmation answer in response.Confirmations)
                {
                    if (answer.ProductOffer != null)
                    {
                        ProductOffer artikelOffer = answer.ProductOffer;
                        // List.Find returns only the first task whose ShopId equals the ProductId.
                        // object.Equals also treats two nulls as equal, so a null ShopId matches a
                        // null ProductId.
                        ResultTask<Artikel> artikelTask = addArtikelTaskList.Find(task => object.Equals(task.Item.ShopId, artikelOffer.ProductId));
                        if (artikelTask != null)
                        {
                            artikelTask.OnSuccess(null);
                        }

                        // The same ProductId is also looked up among the variants, so an article
                        // and a variant with the same ShopId would both be confirmed.
                        Tuple<Artikel, ResultTask<VakoArtikel>> vakoTask = addVakoTaskList.Find(tuple => object.Equals(tuple.Item2.Item.ShopId, artikelOffer.ProductId));
                        if (vakoTask != null)
                        {
                            vakoTask.Item2.OnSuccess(null);
                        }
                    }

                    if (answer.Category != null)
                    {
                        Category category = answer.Category;
                        // Categories are matched by Code against the category item's ShopId.
                        ResultTask<Kategorie> kategorieTask = addKategorieTaskList.Find(task => object.Equals(task.Item.ShopId, category.Code));
                        if (kategorieTask != null)
                        {
                            kategorieTask.OnSuccess(null);
                        }
                    }

                    if (answer.ProductDeletion != null)
                    {
                        ProductDeletion deletion = answer.ProductDeletion;
                        // A successful deletion is looked up first among article deletions and
                        // then among variant deletions.
                        ResultTask<Artikel> artikelTask = delArtikelTaskList.Find(task => object.Equals(task.Item.ShopId, deletion.ProductId));
                        if (artikelTask != null)
                        {
                            ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) erfolgreich gelöscht", artikelTask.Item.Name, artikelTask.Item.WawiId));
                            artikelTask.OnSuccess(null);
                        }
                        else
                        {
                            // This log is written whenever no article matches, including every
                            // successful variant deletion, because the variant lookup follows.
                            ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("ProductDeletion hat geklappt, aber konnte Artikel nicht in delArtikelTaskList finden"));
                        }
                        // Runs even when an article matched, so an identical ShopId in both
                        // deletion lists resolves both tasks.
                        Tuple<Artikel, ResultTask<VakoArtikel>> vakoTask = delVakoTaskList.Find(tuple => object.Equals(tuple.Item2.Item.ShopId, deletion.ProductId));
                        if (vakoTask != null)
                        {
                            ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Vako {0} (kArtikel: {1}) erfolgreich gelöscht", vakoTask.Item2.Item.Name, vakoTask.Item2.Item.WawiId));
                            vakoTask.Item2.OnSuccess(null);
                        }
                        else
                        {
                            ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("ProductDeletion hat geklappt, aber konnte Artikel nicht in delVakoTaskList finden"));
                        }
                    }

                    if (answer.CategoryDeletion != null)
                    {
                        CategoryDeletion deletion = answer.CategoryDeletion;
                        // Category deletions are matched by Code, in the same way as category
                        // additions.
                        ResultTask<Kategorie> kategorieTask = delKategorieTaskList.Find(task => object.Equals(task.Item.ShopId, deletion.Code));
                        if (kategorieTask != null)
                        {
                            kategorieTask.OnSuccess(null);
                        }
                    }
                }

            }

            // Errors are handled after all confirmations, so a task that appears in both gets
            // OnSuccess first and then OnError or a retry.
            if (response.Errors != null)
            {
                foreach (UploadError error in response.Errors)
                {
                    // Combines code and message. Code "E1" with message "bad" gives "E1: bad", and
                    // this text is what the resulting ItemError carries.
                    string errorString = error.ErrorCode + ": " + error.ErrorMessage;
                    // With a connector, the error text and id are mapped into item errors; without
                    // one, a single ItemError is built from the id and text.
                    List<ItemError> errors = connector != null ? connector.MapError("unknown", errorString, error.ErrorId).ToList() : new ItemError(error.ErrorId, errorString, false).ToList();

                    // A rejected description is matched against both article and variant add tasks
                    // by its ProductId.
                    if (error.ProductDescription != null)
                    {
                        ProductDescription artikelOffer = error.ProductDescription;
                        ResultTask<Artikel> artikelTask = addArtikelTaskList.Find(task => object.Equals(task.Item.ShopId, artikelOffer.ProductId));
                        Tuple<Artikel, ResultTask<VakoArtikel>> vakoTask = addVakoTaskList.Find(tuple => object.Equals(tuple.Item2.Item.ShopId, artikelOffer.ProductId));

                        if (artikelTask != null)
                        {
                            // An article is retried only when retry is on, a connector exists and
                            // its ShopId is non-empty and contains RawPrefix. Otherwise its task
                            // fails with the mapped errors.
                            if (!retry || connector == null || !artikelTask.Item.ShopId.HasContent() || !artikelTask.Item.ShopId.Contains(Artikel.RawPrefix))
                            {
                                artikelTask.OnError(errors);
                            }
                            else
                            {
                                // The connector call is chosen by the constructor's type; when the
                                // type matches none of the four handled values, the task gets no
                                // callback here.
                                if (type == UploadType.Add)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        // RawPrefix is removed from the ShopId before the
                                        // resubmission, so the item no longer meets the RawPrefix
                                        // retry condition.
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        // The new task wraps the same item and the original
                                        // callbacks, so the resubmission's outcome reaches the
                                        // caller's task directly.
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        // A retry that throws fails its task with the exception,
                                        // so the task still gets an outcome.
                                        connector.AddArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                // Same resubmission as above, through SetArtikel, with the
                                // original callbacks kept.
                                if (type == UploadType.Set)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.SetArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                // Resubmits through SetArtikelQuick, keeping the original
                                // callbacks.
                                if (type == UploadType.SetQuick)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.SetArtikelQuick(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                // Resubmits through DeleteArtikel with the prefix-free ShopId.
                                if (type == UploadType.Del)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.DeleteArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                            }
                        }

                        // Variants are retried whenever retry is on and a connector exists. Their
                        // ShopId is not checked for RawPrefix, and when it is absent the Replace
                        // below leaves it unchanged.
                        if (vakoTask != null)
                        {
                            if (!retry || connector == null)
                            {
                                vakoTask.Item2.OnError(errors);
                            }
                            else
                            {
                                if (type == UploadType.Add)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        // A retried variant reports through its own task's
                                        // callbacks.
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.AddVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                // Resubmits the variant through SetVako together with its parent.
                                if (type == UploadType.Set)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.SetVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.SetQuick)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.SetVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                // Resubmits the variant's deletion through DeleteVako together
                                // with its parent.
                                if (type == UploadType.Del)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.DeleteVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                            }
                        }
                    }

                    // A rejected offer is handled like a rejected description, except that a task
                    // that is not retried first gets the zero-stock quick update.
                    if (error.ProductOffer != null)
                    {
                        ProductOffer artikelOffer = error.ProductOffer;
                        ResultTask<Artikel> artikelTask = addArtikelTaskList.Find(task => object.Equals(task.Item.ShopId, artikelOffer.ProductId));
                        Tuple<Artikel, ResultTask<VakoArtikel>> vakoTask = addVakoTaskList.Find(tuple => object.Equals(tuple.Item2.Item.ShopId, artikelOffer.ProductId));

                        if (artikelTask != null && artikelTask != null)
                        {
                            // Same retry condition as for a rejected description.
                            if (!retry || connector == null || !artikelTask.Item.ShopId.HasContent() || !artikelTask.Item.ShopId.Contains(Artikel.RawPrefix))
                            {
                                // Before the error is reported, the item's stock is set to 0 and
                                // its final price to 9999.99, and the item is pushed through
                                // SetArtikelQuick. Any exception is swallowed, so the task still
                                // reaches OnError below.
                                if (connector != null)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.LagerbestandWawi = 0;
                                        artikelTask.Item.FinalPreis = 9999.99m;
                                        // The quick update uses no-op callbacks, so its own result
                                        // never reaches the caller's task, which only gets the
                                        // OnError that follows.
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, suc => { }, err => { }));
                                        connector.SetArtikelQuick(tsk, false);
                                    }
                                    catch { }
                                }
                                // Reported whether or not the quick update ran or succeeded.
                                artikelTask.OnError(errors);
                            }
                            else
                            {
                                // The retry branches match those for a rejected description: the
                                // prefix is stripped and the item is resubmitted with its original
                                // callbacks, using the constructor's type.
                                if (type == UploadType.Add)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.AddArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Set)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.SetArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.SetQuick)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.SetArtikelQuick(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Del)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.DeleteArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                            }
                        }

                        if (vakoTask != null)
                        {
                            if (!retry || connector == null)
                            {
                                // Both parent and variant get stock 0 and price 9999.99, but only
                                // the parent is pushed through SetArtikelQuick, again with no-op
                                // callbacks and any exception swallowed.
                                if (connector != null)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        vakoTask.Item1.LagerbestandWawi = 0;
                                        vakoTask.Item1.FinalPreis = 9999.99m;
                                        vakoTask.Item2.Item.LagerbestandWawi = 0;
                                        vakoTask.Item2.Item.FinalPreis = 9999.99m;
                                        tsk.Add(new ResultTask<Artikel>(vakoTask.Item1, suc => { }, err => { }));
                                        connector.SetArtikelQuick(tsk, false);
                                    }
                                    catch { }
                                }
                                // The variant's task receives the mapped errors after the quick
                                // update attempt.
                                vakoTask.Item2.OnError(errors);
                            }
                            else
                            {
                                // Variant retries use the parent together with a task that keeps
                                // the variant's own callbacks, as for rejected descriptions.
                                if (type == UploadType.Add)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.AddVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Set)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.SetVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.SetQuick)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.SetVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Del)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.DeleteVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                            }
                        }
                    }

                    // Category errors are never retried; the first matching task receives the
                    // mapped errors.
                    if (error.Category != null)
                    {
                        Category category = error.Category;
                        ResultTask<Kategorie> kategorieTask = addKategorieTaskList.Find(task => object.Equals(task.Item.ShopId, category.Code));
                        if (kategorieTask != null)
                        {
                            kategorieTask.OnError(errors);
                        }
                    }

                    // A failed deletion is looked up in both deletion lists and logged with the
                    // item's name and WawiId before it is resolved.
                    if (error.ProductDeletion != null)
                    {
                        ExceptionUtils.DoCatched(() => Log.Warning("ProductDeletion hatte Fehler", shop));
                        ProductDeletion deletion = error.ProductDeletion;
                        ResultTask<Artikel> artikelTask = delArtikelTaskList.Find(task => object.Equals(task.Item.ShopId, deletion.ProductId));
                        Tuple<Artikel, ResultTask<VakoArtikel>> vakoTask = delVakoTaskList.Find(tuple => object.Equals(tuple.Item2.Item.ShopId, deletion.ProductId));
                        if (artikelTask != null)
                        {
                            ExceptionUtils.DoCatched(() => Log.Warning("ProductDeletion hatte Fehler bei Artikel {0} (kArtikel: {1})", artikelTask.Item.Name, artikelTask.Item.WawiId, shop));
                            ExceptionUtils.DoCatched(() => Log.Warning(error.ErrorCode, shop));

                            // Same retry condition as for additions. When it does not hold, the
                            // error code decides between a not-found result and a plain failure.
                            if (!retry || connector == null || !artikelTask.Item.ShopId.HasContent() || !artikelTask.Item.ShopId.Contains(Artikel.RawPrefix))
                            {
                                // An error code containing PRODUCT_NOT_FOUND replaces the mapped
                                // errors with the single ArticleNotFound error, and no quick
                                // update is sent.
                                if (TextUtils.Contains(error.ErrorCode, "PRODUCT_NOT_FOUND"))
                                {
                                    artikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                                }
                                else
                                {
                                    // When the connector's mapping already yields ArticleNotFound,
                                    // the task also gets only that error, without a quick update.
                                    if (errors != null && errors.Any(err => err.Equals(ItemError.Artikel.Allgemeines.ArticleNotFound)))
                                    {
                                        artikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                                    }
                                    else
                                    {
                                        // In all other cases the article gets stock 0 and price
                                        // 9999.99 through a quick update with no-op callbacks
                                        // before it fails with the mapped errors.
                                        if (connector != null)
                                        {
                                            try
                                            {
                                                List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                                artikelTask.Item.LagerbestandWawi = 0;
                                                artikelTask.Item.FinalPreis = 9999.99m;
                                                tsk.Add(new ResultTask<Artikel>(artikelTask.Item, suc => { }, err => { }));
                                                connector.SetArtikelQuick(tsk, false);
                                            }
                                            catch { }
                                        }
                                        artikelTask.OnError(errors);
                                    }
                                }
                            }
                            else
                            {
                                // The resubmission depends only on the type given at construction,
                                // the same choice as for description and offer errors, not on the
                                // fact that this entry was a deletion.
                                if (type == UploadType.Add)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.AddArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Set)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.SetArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.SetQuick)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.SetArtikelQuick(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Del)
                                {
                                    try
                                    {
                                        List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                        artikelTask.Item.ShopId = artikelTask.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                                        connector.DeleteArtikel(tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        artikelTask.OnError(new ItemError(ex).ToList());
                                    }
                                }
                            }
                        }

                        // Variant deletion errors follow the article rules, but the retry
                        // condition ignores the ShopId.
                        if (vakoTask != null)
                        {
                            ExceptionUtils.DoCatched(() => Log.Warning("ProductDeletion hatte Fehler bei VakoArtikel {0} (kArtikel: {1})", vakoTask.Item2.Item.Name, vakoTask.Item2.Item.WawiId, shop));
                            ExceptionUtils.DoCatched(() => Log.Warning(error.ErrorCode, shop));

                            if (!retry || connector == null)
                            {
                                // A PRODUCT_NOT_FOUND code reports the variant as not found and
                                // skips the quick update.
                                if (TextUtils.Contains(error.ErrorCode, "PRODUCT_NOT_FOUND"))
                                {
                                    vakoTask.Item2.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                                }
                                else
                                {
                                    if (errors != null && errors.Any(err => err.Equals(ItemError.Artikel.Allgemeines.ArticleNotFound)))
                                    {
                                        vakoTask.Item2.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                                    }
                                    else
                                    {
                                        // As with additions, the stock and price of parent and
                                        // variant are changed, and only the parent is pushed
                                        // before the variant's task fails.
                                        if (connector != null)
                                        {
                                            try
                                            {
                                                List<ResultTask<Artikel>> tsk = new List<ResultTask<Artikel>>();
                                                vakoTask.Item1.LagerbestandWawi = 0;
                                                vakoTask.Item1.FinalPreis = 9999.99m;
                                                vakoTask.Item2.Item.LagerbestandWawi = 0;
                                                vakoTask.Item2.Item.FinalPreis = 9999.99m;
                                                tsk.Add(new ResultTask<Artikel>(vakoTask.Item1, suc => { }, err => { }));
                                                connector.SetArtikelQuick(tsk, false);
                                            }
                                            catch { }
                                        }
                                        vakoTask.Item2.OnError(errors);
                                    }
                                }
                            }
                            else
                            {
                                // Variant deletion retries use the constructor's type and pass the
                                // parent along with the variant task.
                                if (type == UploadType.Add)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.AddVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Set)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.SetVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.SetQuick)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.SetVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                                if (type == UploadType.Del)
                                {
                                    try
                                    {
                                        List<ResultTask<VakoArtikel>> tsk = new List<ResultTask<VakoArtikel>>();
                                        vakoTask.Item2.Item.ShopId = vakoTask.Item2.Item.ShopId.Replace(Artikel.RawPrefix, string.Empty);
                                        tsk.Add(new ResultTask<VakoArtikel>(vakoTask.Item2.Item, vakoTask.Item2.OnSuccess, vakoTask.Item2.OnError));
                                        connector.DeleteVako(vakoTask.Item1, tsk, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        vakoTask.Item2.OnError(new ItemError(ex).ToList());
                                    }
                                }
                            }
                        }
                    }

                    // Failed category deletions are never retried; the error code decides which
                    // error the task receives.
                    if (error.CategoryDeletion != null)
                    {
                        CategoryDeletion deletion = error.CategoryDeletion;
                        ResultTask<Kategorie> kategorieTask = delKategorieTaskList.Find(task => object.Equals(task.Item.ShopId, deletion.Code));
                        if (kategorieTask != null)
                        {
                            // An error code containing SHOP_CATEGORY_NOT_FOUND is reported as the
                            // single CategoryNotFound error instead of the mapped errors.
                            if (TextUtils.Contains(error.ErrorCode, "SHOP_CATEGORY_NOT_FOUND"))
                            {
                                kategorieTask.OnError(ItemError.Kategorien.CategoryNotFound.ToList());
                            }
                            else
                            {
                                // Any other error code fails the task with the mapped errors.
                                kategorieTask.OnError(errors);
                            }
                        }
                    }
                }
            }
        }
    }
}
