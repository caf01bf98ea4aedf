/*
 * Defines the abstract base for marketplace connectors, which sits between the caller and a
 * subclass's marketplace calls for articles, variants, images, categories, attributes,
 * cross-selling and orders. OnCreate must run first: it connects the local unicorn database, reads
 * the licence, loads the application, marketplace and shop settings, and opens the wawi database
 * that image loading reads from. Most public operations come in pairs. A non-virtual method with a
 * doubled letter (AdddArtikel, SettVako, DeleteeKategorie) runs local checks, loads and sorts
 * images and starts image uploads. It then calls the virtual method with the plain name, which
 * subclasses override. Raw error lists from those overrides are passed through the private
 * HandleError, so subclasses can translate marketplace error codes in MapError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Marketplace.Enums;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;
using Artikel = Draderel.Common.Artikel;

namespace Draderel.Marketplace
{
    /// <summary>
    /// Subclasses supply the marketplace calls by overriding the virtual Add/Set/Delete methods and
    /// the three Assert lists; the base methods mostly do nothing or report success.
    /// </summary>
    public abstract class MarketplaceConnector : ILifecycle, IDisposable
    {
        /// <summary>
        /// Local database connection created with the object. OnCreate connects it, every local
        /// record lookup (UArtikel, UVariant, UKategorie, UBestellung, settings) uses it, and
        /// OnDestroy disconnects it.
        /// </summary>
        protected readonly DatabaseConnector unicorn = new DatabaseConnector();

        public UShop Shop { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// A HashSet, so adding a feature twice has no effect. AddFeature and Supports read and
        /// write this set through the public property.
        /// </summary>
        private readonly HashSet<Features> supportedFeatures = new HashSet<Features>();
        public HashSet<Features> SupportedFeatures { get { return supportedFeatures; } }


        /// <summary>
        /// Set in OnCreate from the licence database and passed to every ArtikelBildUploadTask
        /// started by the image steps.
        /// </summary>
        protected string licenceKey;
        protected bool isBrandfree;
        /// <summary>
        /// rd is loaded in OnCreate from the shop's Marketplace value; re is loaded for the Shop
        /// and is the settings object that Purge saves back with a new LastPurged.
        /// </summary>
        protected MarketplaceSettings rd;
        protected ShopSettings re;
        protected ApplicationSettings appSettings;
        /// <summary>
        /// Created and connected in OnCreate with re.JtlAccess, so re must be loaded before it.
        /// Image loading and sorting read from this connection.
        /// </summary>
        protected DatabaseConnector wawi;

        /// <summary>
        /// These three lists have private setters, so only the constructor and Dispose replace
        /// them; subclasses change the defaults by editing the lists in place.
        /// </summary>
        public List<Sprache> SupportedLanguages { get; private set; }
        public List<Waehrung> SupportedWaehrungen { get; private set; }
        public List<Zahlungsart> SupportedZahlungsarten { get; private set; }

        /// <summary>
        /// Categories whose AddKategorie call is still open. AdddKategorie also uses this list as
        /// its lock object, so one WawiKatId cannot be sent twice at the same time.
        /// </summary>
        public List<UKategorie> uKategorieList = new List<UKategorie>();

        /// <summary>
        /// Read only by Purge. KategorienArtikelKategorien adds a category pass before the article
        /// pass.
        /// </summary>
        public PurgeOrder purgeOrder { get; set; }

        /// <summary>
        /// Public and shared. CheckUploadedArticleCount sets it from the local store, and
        /// AdddArtikel raises it to MaxArticleOnMarketplace when the marketplace reports that its
        /// article limit is reached.
        /// </summary>
        public long UploadedArticleCount;

        /// <summary>
        /// Stores the shop and name, records the given features, and sets defaults that subclasses
        /// may change: German only, euro only, and every value of the Zahlungsart enum.
        /// </summary>
        protected MarketplaceConnector(UShop shop, string name, params Features[] supportedFeatures)
        {
            Shop = shop;
            Name = name;

            // The params array may be empty; the connector then supports no features until
            // AddFeature is called.
            foreach (Features feature in supportedFeatures)
                AddFeature(feature);

            // default
            SupportedLanguages = new List<Sprache>
            {
                Sprache.Deutsch
            };

            SupportedWaehrungen = new List<Waehrung>
            {
                Waehrung.EURO
            };

            SupportedZahlungsarten = new List<Zahlungsart>();
            // Enum.GetValues returns every declared Zahlungsart, so all payment methods are
            // supported unless a subclass removes some.
            foreach (Zahlungsart zahlungsarten in Enum.GetValues(typeof(Zahlungsart)))
                SupportedZahlungsarten.Add(zahlungsarten);
        }

        /// <summary>
        /// Protected, so only subclasses widen the feature set after construction.
        /// </summary>
        protected void AddFeature(Features feature)
        {
            SupportedFeatures.Add(feature);
        }

        /// <summary>
        /// Many branches below depend on this check, among them image upload and emulated variants.
        /// </summary>
        public bool Supports(Features feature)
        {
            return SupportedFeatures.Contains(feature);
        }

        /// <summary>
        /// Behinhaltet das Feature mindestens 1 in der Liste
        /// </summary>
        /// <param name="features"></param>
        /// <returns></returns>
        public bool SupportsSome(params Features[] features)
        {
            // Returns on the first supported feature; an empty argument list returns false.
            foreach (Features feature in features)
            {
                if (Supports(feature))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Subclasses return the field rules that articles, base fields and categories must meet
        /// for this marketplace.
        /// </summary>
        public abstract List<ArtikelBaseFields> AssertBase();
        public abstract List<ArtikelFields> AssertArtikel();
        public abstract List<KategorieFields> AssertKategorien();

        /// <summary>
        /// Gives a portal id to an article that has none before its rules are checked. The default
        /// takes it from the article's categories, active or not; null when none carries one.
        /// </summary>
        public virtual string CreateShopId(Artikel artikel)
        {
            // FindPortalId on Artikel does the actual search.
            return artikel.FindPortalId();
        }

        /// <summary>
        /// Orders fetched from the marketplace; each subclass decides how and when they are read.
        /// </summary>
        public abstract List<Bestellung> Bestellungen { get; }




        /// <summary>
        /// The order matters. unicorn must be connected before the settings loads, and re must be
        /// loaded before wawi can connect with re.JtlAccess. DoWith runs the lambda against a
        /// connection opened with LicenceLogin.
        /// </summary>
        public virtual void OnCreate()
        {
            // reuse unicorn everywhere and check licence
            unicorn.Connect(new UnicornLogin(), false);

            // check licence
            DatabaseConnector.DoWith(licence =>
            {
                // Both values come from the same licence connection; licenceKey goes into image
                // uploads.
                licenceKey = Lic.GetLicence(licence);
                isBrandfree = Lic.IsBrandfree(licence);
            }, new LicenceLogin());

            // Three loads from the same unicorn connection: application-wide settings, settings
            // for the shop's marketplace, and settings for the shop itself.
            appSettings = SettingsConnector.LoadSettings(unicorn);
            rd = SettingsConnector.LoadSettings(unicorn, Shop.Marketplace);
            re = SettingsConnector.LoadSettings(unicorn, Shop, false);

            // A second DatabaseConnector, kept apart from unicorn and used by every picture load
            // and sort.
            wawi = new DatabaseConnector();
            wawi.Connect(re.JtlAccess, false);
        }

        /// <summary>
        /// Only unicorn is disconnected here; overrides should call the base method to keep that.
        /// </summary>
        public virtual void OnDestroy()
        {
            unicorn.Disconnect();
        }

        /// <summary>
        /// Drops references to the name, shop, licence key, settings and the language and currency
        /// lists. It does not touch the database connections.
        /// </summary>
        public void Dispose()
        {
            licenceKey = null;
            Shop = null;
            Name = null;
            appSettings = null;
            rd = null;
            SupportedLanguages = null;
            SupportedWaehrungen = null;
        }

        /// <summary>
        /// Hook that subclasses override to send batched work. The purge passes call it after each
        /// single delete.
        /// </summary>
        public virtual void Flush()
        {
        }

        public virtual void OnArtikelFinished()
        {
        }

        public virtual void Finish()
        {
        }

        /// <summary>
        /// With purgeOrder KategorienArtikelKategorien the order is categories, articles,
        /// categories; any other value gives articles, then categories. The shop settings are saved
        /// with the current time afterwards.
        /// </summary>
        public virtual void Purge()
        {
            if (purgeOrder == PurgeOrder.KategorienArtikelKategorien)
                PurgeKategorien();

            // Articles are removed before the final category pass, so categories are no longer in
            // use by articles when that pass deletes them.
            PurgeArtikel();
            PurgeKategorien();

            // DateTime.Now is local time. The settings are saved under the key
            // "marketplaceConnector" for this Shop.
            re.LastPurged = DateTime.Now;
            SettingsConnector.SaveSettings(unicorn, "marketplaceConnector", Shop, re, false);
        }

        /// <summary>
        /// Each category reported by GetKategorie with reverse set to true goes through
        /// DeleteeKategorie with empty callbacks, and Flush runs after each one. Any exception ends
        /// the pass without being reported.
        /// </summary>
        public virtual void PurgeKategorien()
        {
            try
            {
                // Going through DeleteeKategorie means suppressed categories are skipped, and
                // errors still go through HandleError before they reach the empty callback.
                GetKategorie(kategorie => { DeleteeKategorie(kategorie, s => { }, s => { }); Flush(); }, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like PurgeKategorien for articles: GetArtikel with reverse set to true, then
        /// DeleteeArtikel and Flush for each, and exceptions are dropped.
        /// </summary>
        public virtual void PurgeArtikel()
        {
            try
            {
                GetArtikel(artikel => { DeleteeArtikel(artikel, s => { }, s => { }); Flush(); }, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both tag lists are built new on each read and are empty by default; subclasses return
        /// their marketplace's tag rules.
        /// </summary>
        public virtual List<String> DisallowedTags
        {
            get { return new List<string>(); }
        }

        public virtual List<String> OnlyAllowedTags
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Defaults to Germany; subclasses for other markets override it.
        /// </summary>
        public virtual Land SteuerRelevantesLand
        {
            get { return Common.Interface.Land.DE; }
        }

        /// <summary>
        /// long.MaxValue means no article limit unless a subclass sets one. AdddArtikel copies this
        /// value into UploadedArticleCount when the limit error comes back.
        /// </summary>
        public virtual long MaxArticleOnMarketplace
        {
            get { return long.MaxValue; }
        }

        public virtual int MaxPicturesOnMarketplace
        {
            get { return 10; }
        }

        public virtual int SuppressMinutes
        {
            get { return 60; }
        }

        /// <summary>
        /// The three HandleError overloads for article, variant and category return true by
        /// default; subclasses override them to react to a specific error code.
        /// </summary>
        public virtual bool HandleError(Artikel artikel, long errorCode)
        {
            return true;
        }

        public virtual bool HandleError(VakoArtikel vako, long errorCode)
        {
            return true;
        }

        public virtual bool HandleError(Kategorie kategorie, long errorCode)
        {
            return true;
        }

        /// <summary>
        /// Counts what the local store records as uploaded for this shop, stores it in the public
        /// field and returns it. This replaces a value that AdddArtikel set after a limit error.
        /// </summary>
        public virtual long CheckUploadedArticleCount()
        {
            UploadedArticleCount = UArtikel.GetCountUploaded(unicorn, Shop);
            return UploadedArticleCount;
        }

        /// <summary>
        /// Default mapping keeps the code. Subclasses override it to turn marketplace codes below
        /// 10000 into shared ItemError codes. HandleError uses only the Code of the result, so any
        /// message or type set here is discarded.
        /// </summary>
        public virtual ItemError MapError(string method, string message, int code, dynamic param1, dynamic param2)
        {
            return new ItemError(code, message, false);
        }

        /// <summary>
        /// Builds a new list from the raw errors: codes of 10000 and above are kept as they are,
        /// lower codes are sent through MapError. A null input gives an empty list, so callbacks
        /// never receive null from here.
        /// </summary>
        private List<ItemError> HandleError(string method, List<ItemError> rawErrorList)
        {
            List<ItemError> errorList = new List<ItemError>();

            if (rawErrorList != null)
            {
                foreach (ItemError error in rawErrorList)
                {
                    try
                    {
                        // Example: code 10500 is added unchanged. Code 42 goes to MapError; with
                        // the default mapping the result is again code 42 with the original
                        // message and type.
                        if (error.Code >= 10000)
                        {
                            errorList.Add(error);
                        }
                        else
                        {
                            ItemError mappedError = MapError(method, error.Message, (int)error.Code, error.Param1, error.Param2);
                            // If MapError returns null, the original code is kept. The message and
                            // Type always come from the raw error.
                            errorList.Add(new ItemError(mappedError != null ? mappedError.Code : error.Code, error.Message, error.Type, false));
                        }
                    }
                    catch (Exception eex)
                    {
                        // An error whose mapping throws is logged at verbose level and left out of
                        // the result, so the returned list can be shorter than the input.
                        Log.Verbose(eex);
                    }
                }
            }

            return errorList;
        }


        /// <summary>
        /// Adds an article in order: suppression check, one-time picture load and sort, upload of
        /// images that have data but no URL, then AddArtikel. A suppressed article is refused
        /// before anything is loaded or sent.
        /// </summary>
        public void AdddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if(UArtikel.IsSuppressed(unicorn, Shop, artikel))
            {
                onError.Invoke(ItemError.Artikel.Allgemeines.ArticleWasSuppressed.ToList());
                return;
            }

            // PicturesLoaded keeps the same Artikel object from loading twice. Sett, Vako and Bild
            // methods repeat this block, and whichever runs first does the loading.
            if (!artikel.PicturesLoaded)
            {
                // Loads image data for the article's own images and then for each variant's
                // images. Every level (list, variant, single image) is wrapped in its own
                // ExceptionUtils.DoCatched call. Each variant's PicturesLoaded is set once its
                // images have been tried.
                ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel.PicturesLoaded = true; }));

                // Sorting runs only when the application setting SortImages is on, and it replaces
                // the ArtikelBilder lists with the results of SortImages.
                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel.ArtikelBilder, vakoArtikel)); }));
                }

                artikel.PicturesLoaded = true;
            }

            // Only images that have loaded data (Image) but no URL get an upload task. The task
            // gets the licence key and is started with OnCreate before the article is sent.
            if (Supports(Features.ImageUpload))
            {
                artikel.ArtikelBilder.Where(b => b.Image != null && !b.Url.HasContent()).ToList().ForEach(b => new ArtikelBildUploadTask(b, licenceKey).OnCreate());
            }

            // The named onError argument wraps the caller's callback, so the caller only sees
            // errors that have passed through HandleError.
            AddArtikel(artikel, onSuccess, onError: rawErrorList =>
            {
                var errorList = HandleError("AddArtikel", rawErrorList);
                // After mapping, a limit error sets UploadedArticleCount to
                // MaxArticleOnMarketplace, so the count shows the marketplace as full. The caller
                // still receives the whole error list.
                if (errorList.Any(error => error.Code == ItemError.Artikel.Allgemeines.ArticleLimitReached.Code))
                {
                    UploadedArticleCount = MaxArticleOnMarketplace;
                }

                onError.Invoke(errorList);
            });
        }
        /// <summary>
        /// Empty by default; a subclass that adds articles overrides it and reports through the
        /// callbacks.
        /// </summary>
        public virtual void AddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError) {}



        /// <summary>
        /// Updates an article. Before any picture work it checks the price and whether the article
        /// is active for this shop. If either check fails, the article is deleted on the
        /// marketplace, and on success its local UArtikel and UVariant records are removed as well.
        /// </summary>
        public void SettArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // This calls the virtual DeleteArtikel directly, so the suppression check and error
            // mapping of DeleteeArtikel are skipped. Marketplace errors are replaced by the single
            // error PriceMustBeGreater0.
            if (!artikel.HasPrice)
            {
                Log.Verbose("Artikel {0} has no price, delete artikel now!", artikel);
                DeleteArtikel(artikel, suc =>
                {
                    // The variant delete is wrapped on its own, so the article record is removed
                    // even if the variant delete throws.
                    UArtikel.Delete(unicorn, Shop, artikel);
                    ExceptionUtils.DoCatched(() => UVariant.Delete(unicorn, Shop, artikel));
                },
                rawErrorList =>
                {
                    onError.Invoke(ItemError.Artikel.Preise.PriceMustBeGreater0.ToList());
                });
                return;
            }
            
            // Applies only when the setting ShopInsteadOfTrigger is above 0 and the article has a
            // Shops list. Example: setting 3 and shops with WawiId 1 and 2 means none matches, so
            // the article is deleted. An empty Shops list also deletes, because All returns true
            // for an empty list.
            if (artikel.Shops != null && re.ShopInsteadOfTrigger > 0 && artikel.Shops.All(artikelshop => artikelshop.WawiId != re.ShopInsteadOfTrigger))
            {
                Log.Verbose("Artikel {0} is not active for this shop, delete artikel now!", artikel);
                DeleteArtikel(artikel, suc =>
                {
                    UArtikel.Delete(unicorn, Shop, artikel);
                    ExceptionUtils.DoCatched(() => UVariant.Delete(unicorn, Shop, artikel));
                },
                rawErrorList =>
                {
                    onError.Invoke(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                });
                return;
            }

            // Same one-time picture load and sort as in AdddArtikel.
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel.PicturesLoaded = true; }));

                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel.ArtikelBilder, vakoArtikel)); }));
                }

                artikel.PicturesLoaded = true;
            }

            // Same upload start for article images without a URL as in AdddArtikel.
            if (Supports(Features.ImageUpload))
            {
                artikel.ArtikelBilder.Where(b => b.Image != null && !b.Url.HasContent()).ToList().ForEach(b => new ArtikelBildUploadTask(b, licenceKey).OnCreate());
            }

            // Errors from SetArtikel are mapped under the method name "SetArtikel".
            SetArtikel(artikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetArtikel", rawErrorList)));
        }
        /// <summary>
        /// Empty by default. The base GetArtikel(Artikel) also calls this method.
        /// </summary>
        public virtual void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError) {}


        /// <summary>
        /// Uses the same price and shop checks, picture loading and uploads as SettArtikel, then
        /// calls SetArtikelQuick, whose errors are mapped under "SetArtikelQuick".
        /// </summary>
        public void SettArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // Same delete-on-missing-price path as in SettArtikel.
            if (!artikel.HasPrice)
            {
                Log.Verbose("Artikel {0} has no price, delete artikel now!", artikel);
                DeleteArtikel(artikel, suc =>
                {
                    UArtikel.Delete(unicorn, Shop, artikel);
                    ExceptionUtils.DoCatched(() => UVariant.Delete(unicorn, Shop, artikel));
                },
                rawErrorList =>
                {
                    onError.Invoke(ItemError.Artikel.Preise.PriceMustBeGreater0.ToList());
                });
                return;
            }
            
            // Same shop check as in SettArtikel; an article not listed for re.ShopInsteadOfTrigger
            // is deleted.
            if (artikel.Shops != null && re.ShopInsteadOfTrigger > 0 && artikel.Shops.All(artikelshop => artikelshop.WawiId != re.ShopInsteadOfTrigger))
            {
                Log.Verbose("Artikel {0} is not active for this shop, delete artikel now!", artikel);
                DeleteArtikel(artikel, suc =>
                {
                    UArtikel.Delete(unicorn, Shop, artikel);
                    ExceptionUtils.DoCatched(() => UVariant.Delete(unicorn, Shop, artikel));
                },
                rawErrorList =>
                {
                    onError.Invoke(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                });
                return;
            }

            // Same one-time picture load and sort as in AdddArtikel.
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel.PicturesLoaded = true; }));

                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel.ArtikelBilder, vakoArtikel)); }));
                }

                artikel.PicturesLoaded = true;
            }

            if (Supports(Features.ImageUpload))
            {
                artikel.ArtikelBilder.Where(b => b.Image != null && !b.Url.HasContent()).ToList().ForEach(b => new ArtikelBildUploadTask(b, licenceKey).OnCreate());
            }

            // The article's pictures are flagged as loaded by now, so the default SetArtikelQuick
            // skips its own load.
            SetArtikelQuick(artikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetArtikelQuick", rawErrorList)));
        }

        /// <summary>
        /// Default quick update: it loads pictures if needed, logging a warning on failure, updates
        /// the local category records from the article's wawi ids, and then runs the full
        /// SettArtikel. Subclasses override it with a lighter call.
        /// </summary>
        public virtual void SetArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // This block has a try/catch around the DoCatched calls, and an exception is logged as
            // a warning for the shop.
            if (!artikel.PicturesLoaded)
            {
                try
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel.PicturesLoaded = true; }));

                    if (appSettings.SortImages)
                    {
                        ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                        ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel.ArtikelBilder, vakoArtikel)); }));
                    }

                    artikel.PicturesLoaded = true;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }

            // Keeps the local category records in line with the article before the update is sent.
            UKategorie.UpdateFromWawiId(unicorn, Shop, artikel);

            // SettArtikel runs the price and shop checks again. Its errors are already mapped when
            // they reach onError, which SettArtikelQuick then maps again under "SetArtikelQuick".
            SettArtikel(artikel, onSuccess, onError);
        }


        /// <summary>
        /// Default reports no articles. Purge relies on overrides to list the articles to delete.
        /// </summary>
        public virtual void GetArtikel(Action<Artikel> onArtikel, bool reverse)
        {
        }

        /// <summary>
        /// Returns the article if SetArtikel reports success, and null otherwise. success is only
        /// read after SetArtikel returns, so a callback that runs later leaves the result at null.
        /// </summary>
        public virtual Artikel GetArtikel(Artikel artikel)
        {
            bool success = false;

            // SetArtikel is empty by default and calls neither callback, so the base version
            // returns null.
            SetArtikel(artikel, onSuccess => { success = true; }, onError => { success = false; });

            if (!success) return null;

            return artikel;
        }

        /// <summary>
        /// Refuses suppressed articles with ArticleWasSuppressed, otherwise calls DeleteArtikel
        /// with mapped errors. The purge and the emulated-variant delete go through this method.
        /// </summary>
        public void DeleteeArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if (UArtikel.IsSuppressed(unicorn, Shop, artikel))
            {
                onError.Invoke(ItemError.Artikel.Allgemeines.ArticleWasSuppressed.ToList());
                return;
            }

            DeleteArtikel(artikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("DeleteArtikel", rawErrorList)));
        }
        /// <summary>
        /// Empty by default. SettArtikel and SettArtikelQuick also call it directly to remove
        /// articles without a price or not active for the shop.
        /// </summary>
        public virtual void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError) {}
        
        /// <summary>
        /// The cross-selling, attribute and later wrappers only pass the call to the virtual method
        /// and map errors under its name; they do no local checks.
        /// </summary>
        public void AdddCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            AddCrossselling(artikel, crossArtikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("AddCrossselling", rawErrorList)));
        }
        public virtual void AddCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void DeleteeCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            DeleteCrossselling(artikel, crossArtikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("DeleteCrossselling", rawErrorList)));
        }
        public virtual void DeleteCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void AdddArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            AddArtikelAttribut(artikel, artikelAttribut, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("AddArtikelAttribut", rawErrorList)));
        }
        public virtual void AddArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void SettArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetArtikelAttribut(artikel, artikelAttribut, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetArtikelAttribut", rawErrorList)));
        }

        public virtual void SetArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void DeleteeArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            DeleteArtikelAttribut(artikel, artikelAttribut, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("DeleteArtikelAttribut", rawErrorList)));
        }
        public virtual void DeleteArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError) {}
        

        /// <summary>
        /// Adds a variant. If the local store says the add is no longer needed, it returns without
        /// calling either callback. A suppressed variant gets VariantWasSuppressed. Otherwise the
        /// parent's pictures are loaded, the variant's images are uploaded, and the variant is sent
        /// either as its own article or through AddVako.
        /// </summary>
        public void AdddVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // On this early return neither onSuccess nor onError is called, so callers must not
            // wait for a callback.
            if (UVariant.ActionNotNeededAnymore(unicorn, Shop, vakoArtikel, ActionValue.Add))
            {
                Log.ReleaseVerbose("AdddVako not needet anymore");
                return;
            }

            // The suppression check here uses UVariant for the variant, not UArtikel.
            if(UVariant.IsSuppressed(unicorn, Shop, vakoArtikel))
            {
                onError.Invoke(ItemError.Artikel.Varianten.VariantWasSuppressed.ToList());
                return;
            }

            // The lambda variable is vakoArtikel2 because vakoArtikel is already the parameter
            // name. The block loads the parent article's pictures and those of all its variants.
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel2 => { ExceptionUtils.DoCatched(() => vakoArtikel2.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel2.PicturesLoaded = true; }));

                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel2 => { ExceptionUtils.DoCatched(() => vakoArtikel2.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel2.ArtikelBilder, vakoArtikel2)); }));
                }

                artikel.PicturesLoaded = true;
            }

            // Upload tasks start only for this variant's images, not for the parent's.
            if (Supports(Features.ImageUpload))
            {
                vakoArtikel.ArtikelBilder.Where(b => b.Image != null && !b.Url.HasContent()).ToList().ForEach(b => new ArtikelBildUploadTask(b, licenceKey).OnCreate());
            }

            // With ForceEmulatedVakos set, the variant is added as a normal article, and the
            // name-appending step of AddVako is not run on this path.
            if (re.ForceEmulatedVakos)
            {
                UKategorie.UpdateFromWawiId(unicorn, Shop, artikel);
                // AdddArtikel does its own suppression check against UArtikel and its own error
                // mapping.
                AdddArtikel(vakoArtikel, onSuccess, onError);
            }
            else
            {
                // If a default AddVako in turn calls AdddArtikel, errors are mapped under
                // "AddArtikel" and then again under "AddVako"; codes below 10000 pass through
                // MapError twice.
                AddVako(artikel, vakoArtikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("AddVako", rawErrorList)));
            }
        }

        /// <summary>
        /// Default for marketplaces without native variants: if emulated variants are supported, or
        /// emulated updates are supported and forced in the settings, the variant is sent as its
        /// own article. Otherwise it reports success with an empty string and sends nothing.
        /// </summary>
        public virtual void AddVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // The second condition needs both the EmulatedVakoUpdates feature and the
            // ForceEmulatedVakos setting.
            if ((Supports(Features.EmulatedVako))
                || ((Supports(Features.EmulatedVakoUpdates)) && re.ForceEmulatedVakos))
            {
                UKategorie.UpdateFromWawiId(unicorn, Shop, artikel);
                // The name is changed on the variant object itself, so calling this twice on the
                // same object appends the properties twice.
                if (re.AppendEmulatedVakoNames)
                {
                    // Builds "Name - part, part", where each part is the property name, plus ": "
                    // and the value when Wert is not null. Example: name Shirt with Farbe=Rot and
                    // Groesse without a value gives "Shirt - Farbe: Rot, Groesse".
                    vakoArtikel.Name = $"{vakoArtikel.Name} - {vakoArtikel.Eigenschaften.Map(eigenschaft => eigenschaft.Name + (eigenschaft.Wert != null ? ": " + eigenschaft.Wert.Wert : string.Empty)).Implode(", ")}";
                }
                AdddArtikel(vakoArtikel, onSuccess, onError);
            }
            else
            {
                // Success with string.Empty tells the caller the variant is done even though
                // nothing was sent.
                onSuccess(string.Empty);
            }
        }

        /// <summary>
        /// Updates a variant. Unlike AdddVako it has no "not needed anymore" check and no
        /// suppression check. Pictures are loaded and uploaded as in AdddVako, then the variant
        /// goes to SettArtikel when ForceEmulatedVakos is set, or to SetVako otherwise.
        /// </summary>
        public void SettVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // Same parent and variant picture load and sort as in AdddVako.
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel2 => { ExceptionUtils.DoCatched(() => vakoArtikel2.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel2.PicturesLoaded = true; }));

                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel2 => { ExceptionUtils.DoCatched(() => vakoArtikel2.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel2.ArtikelBilder, vakoArtikel2)); }));
                }

                artikel.PicturesLoaded = true;
            }

            if (Supports(Features.ImageUpload))
            {
                vakoArtikel.ArtikelBilder.Where(b => b.Image != null && !b.Url.HasContent()).ToList().ForEach(b => new ArtikelBildUploadTask(b, licenceKey).OnCreate());
            }

            // On the forced path the variant passes through SettArtikel's price and shop checks,
            // so it can be deleted there.
            if (re.ForceEmulatedVakos)
            {
                UKategorie.UpdateFromWawiId(unicorn, Shop, artikel);
                SettArtikel(vakoArtikel, onSuccess, onError);
            }
            else
            {
                // Errors from SetVako are mapped under "SetVako".
                SetVako(artikel, vakoArtikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetVako", rawErrorList)));
            }
        }

        /// <summary>
        /// Works like AddVako but updates: same feature and setting test, same name appending, then
        /// SettArtikel. Otherwise it reports success without sending anything.
        /// </summary>
        public virtual void SetVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if ((Supports(Features.EmulatedVako))
                || ((Supports(Features.EmulatedVakoUpdates)) && re.ForceEmulatedVakos))
            {
                UKategorie.UpdateFromWawiId(unicorn, Shop, artikel);
                if (re.AppendEmulatedVakoNames)
                {
                    vakoArtikel.Name = $"{vakoArtikel.Name} - {vakoArtikel.Eigenschaften.Map(eigenschaft => eigenschaft.Name + (eigenschaft.Wert != null ? ": " + eigenschaft.Wert.Wert : string.Empty)).Implode(", ")}";
                }
                SettArtikel(vakoArtikel, onSuccess, onError);
            }
            else
            {
                onSuccess(string.Empty);
            }
        }

        /// <summary>
        /// Deletes a variant after the same "not needed anymore" and suppression checks as
        /// AdddVako. No picture work is done. With ForceEmulatedVakos set, the variant is deleted
        /// as an article.
        /// </summary>
        public void DeleteeVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // As in AdddVako, this early return calls no callback.
            if (UVariant.ActionNotNeededAnymore(unicorn, Shop, vakoArtikel, ActionValue.Del))
            {
                Log.ReleaseVerbose("DeleteeVako not needet anymore");
                return;
            }

            if (UVariant.IsSuppressed(unicorn, Shop, vakoArtikel))
            {
                onError.Invoke(ItemError.Artikel.Varianten.VariantWasSuppressed.ToList());
                return;
            }

            // DeleteeArtikel then also checks suppression in UArtikel for the variant.
            if (re.ForceEmulatedVakos)
            {
                DeleteeArtikel(vakoArtikel, onSuccess, onError);
            }
            else
            {
                DeleteVako(artikel, vakoArtikel, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("DeleteVako", rawErrorList)));
            }
        }

        /// <summary>
        /// Default deletes an emulated variant as an article under the same feature and setting
        /// test as AddVako. Otherwise it reports success and does nothing.
        /// </summary>
        public virtual void DeleteVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if ((Supports(Features.EmulatedVako))
                || ((Supports(Features.EmulatedVakoUpdates)) && re.ForceEmulatedVakos))
            {
                DeleteeArtikel(vakoArtikel, onSuccess, onError);
            }
            else
            {
                onSuccess(string.Empty);
            }
        }
        
        /// <summary>
        /// Loads and uploads the article's pictures as AdddArtikel does, then calls AddArtikelBild
        /// with mapped errors. The article itself is not sent.
        /// </summary>
        public void AdddArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel.PicturesLoaded = true; }));

                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel.ArtikelBilder, vakoArtikel)); }));
                }

                artikel.PicturesLoaded = true;
            }

            if (Supports(Features.ImageUpload))
            {
                artikel.ArtikelBilder.Where(b => b.Image != null && !b.Url.HasContent()).ToList().ForEach(b => new ArtikelBildUploadTask(b, licenceKey).OnCreate());
            }

            // The image passed as artikelBild is handed on as given; the upload step above only
            // covers the article's own image list.
            AddArtikelBild(artikel, artikelBild, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("AddArtikelBild", rawErrorList)));
        }
        public virtual void AddArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError) {}


        /// <summary>
        /// Same picture preparation as AdddArtikelBild, followed by SetArtikelBild with errors
        /// mapped under "SetArtikelBild".
        /// </summary>
        public void SettArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() => artikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); }));
                ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder.ForEach(b => { ExceptionUtils.DoCatched(()=> TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.ImageUpload), re.RemoveTransparency)); })); vakoArtikel.PicturesLoaded = true; }));

                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() => artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, artikel.ArtikelBilder, artikel));
                    ExceptionUtils.DoCatched(() => artikel.VakoArtikel.ForEach(vakoArtikel => { ExceptionUtils.DoCatched(() => vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, this.re, vakoArtikel.ArtikelBilder, vakoArtikel)); }));
                }

                artikel.PicturesLoaded = true;
            }

            if (Supports(Features.ImageUpload))
            {
                artikel.ArtikelBilder.Where(b => b.Image != null && !b.Url.HasContent()).ToList().ForEach(b => new ArtikelBildUploadTask(b, licenceKey).OnCreate());
            }

            SetArtikelBild(artikel, artikelBild, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetArtikelBild", rawErrorList)));
        }
        public virtual void SetArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        /// <summary>
        /// Deletes an image and treats several mapped error codes as success. Any error list that
        /// contains one of the listed codes, or contains PictureNotFound, ends in onSuccess(null).
        /// Other lists go to onError.
        /// </summary>
        public void DeleteeArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // The success callback of DeleteArtikelBild is passed straight through; only the error
            // path is rewritten.
            DeleteArtikelBild(artikel, artikelBild, onSuccess, onError: rawErrorList =>
            {
                List<ItemError> errors = HandleError("DeleteArtikelBild", rawErrorList);

                // Empty branches stop the chain for the listed codes and fall through to
                // onSuccess. The last test sends the errors on only when none of them is
                // PictureNotFound.
                if (errors.Any(error => error.Code == ItemError.Sonstiges.Kommunikation.ParameterHasInvalidValue.Code)) {}
                else if (errors.Any(error => error.Code == ItemError.Artikel.Bilder.PictureCouldntBeStored.Code)) {}
                else if (errors.Any(error => error.Code == ItemError.Artikel.Bilder.PictureCouldntBeLoadedFromUrl.Code)) {}
                else if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ArticleNotFound.Code)) {}
                else if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ShopIdIsInvalid.Code)) {}
                else if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ShopIdIsMissing.Code)) {}
                else if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ShopIdNotFound.Code)) {}
                else if (errors.Any(error => error.Code == ItemError.Artikel.Bilder.PictureNotFound.Code) == false)
                {
                    // An empty mapped list also reaches this line, because Any on an empty list is
                    // false. The caller then gets onError with no entries.
                    onError.Invoke(errors);
                    return;
                }

                // An image that is already missing, or an article or shop id that cannot be
                // resolved, counts as a completed delete.
                onSuccess.Invoke(null);
            });
        }

        public virtual void DeleteArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void AdddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            AddVakoBild(artikel, vakoArtikel, artikelBild, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("AddVakoBild", rawErrorList)));
        }
        public virtual void AddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError) {}


        public void SettVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetVakoBild(artikel, vakoArtikel, artikelBild, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetVakoBild", rawErrorList)));
        }
        public virtual void SetVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void DeleteeVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            DeleteVakoBild(artikel, vakoArtikel, artikelBild, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("DeleteVakoBild", rawErrorList)));
        }
        public virtual void DeleteVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError) {}
        


        /// <summary>
        /// Adds a category at most once at a time per WawiKatId. An inactive category is marked as
        /// a local success without being sent. An eligible one is marked in progress and added to
        /// uKategorieList under the lock, and is then sent outside the lock. Everything else gets
        /// CategoryTryLaterAgain.
        /// </summary>
        public void AdddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // GetOrCreate runs before the lock, so a local record exists even for categories that
            // are refused below.
            var uKategorie = UKategorie.GetOrCreate(unicorn, Shop, kategorie);
            bool add = false;
            // The decision and the list change happen together under the lock, so two callers
            // cannot both pass the WawiKatId check for the same category.
            lock (uKategorieList)
            {
                if (!kategorie.Aktiv)
                {
                    UKategorie.Success(unicorn, Shop, kategorie);
                    // die kategorie wird nicht mit active aus dem shop geladen, deshalb muss sie nicht hinzugefuegt werden...
                    onSuccess.Invoke(null);
                    return;
                }
                // A category is sent only if no earlier error refused it for good (Marketplaced after a
                // marketplace assert, Asserted after an own assert), it is not suppressed and
                // not already in progress. Any other case returns CategoryTryLaterAgain.
                if (uKategorie.Status != StatusValue.Marketplaced
                    && uKategorie.Status != StatusValue.Asserted
                    && !UKategorie.IsSuppressed(unicorn, Shop, kategorie)
                    && uKategorieList.All(k => k.WawiKatId != uKategorie.WawiKatId))
                {
                    // The status becomes InProgress before the marketplace call. A later call for
                    // the same category then fails the status or list test and gets
                    // CategoryTryLaterAgain.
                    UKategorie.InProgress(unicorn, Shop, kategorie);
                    uKategorieList.Add(uKategorie);
                    add = true;
                }
            }
            // The marketplace call runs outside the lock, so other categories are not blocked
            // while it waits.
            if (add)
            {
                // The success callback is passed unchanged. Only on error is the entry taken off
                // uKategorieList, so after a success it stays there while this connector lives.
                AddddKategorie(kategorie, onSuccess, katErrors =>
                {
                    try
                    {
                        // Runs outside the lock, and any exception from Remove is logged as a
                        // warning; the caller still receives the errors.
                        uKategorieList.Remove(uKategorie);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }
                    onError.Invoke(katErrors);
                });
            }
            else
            {
                // Called without Invoke, which works the same for a delegate.
                onError(ItemError.Kategorien.CategoryTryLaterAgain.ToList());
            }
        }

        /// <summary>
        /// Public but unchecked: it maps errors under "AddKategorie" without the active, status or
        /// in-progress checks of AdddKategorie.
        /// </summary>
        public void AddddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            AddKategorie(kategorie, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("AddKategorie", rawErrorList)));
        }
        public virtual void AddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {}


        /// <summary>
        /// Passes the category update straight through with mapped errors. Unlike AdddKategorie it
        /// has no status check or lock.
        /// </summary>
        public void SettKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetKategorie(kategorie, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetKategorie", rawErrorList)));
        }
        public virtual void SetKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        /// <summary>
        /// Default reports no categories. PurgeKategorien relies on overrides to list the
        /// categories to delete.
        /// </summary>
        public virtual void GetKategorie(Action<Kategorie> onKategorie, bool reverse)
        {
        }

        /// <summary>
        /// Default finds nothing and returns null.
        /// </summary>
        public virtual Kategorie GetKategorie(Kategorie kategorie)
        {
            return null;
        }

        /// <summary>
        /// Refuses suppressed categories with CategoryWasSuppressed, otherwise deletes with mapped
        /// errors. PurgeKategorien calls this for each category.
        /// </summary>
        public void DeleteeKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if (UKategorie.IsSuppressed(unicorn, Shop, kategorie))
            {
                onError.Invoke(ItemError.Kategorien.CategoryWasSuppressed.ToList());
                return;
            }

            DeleteKategorie(kategorie, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("DeleteKategorie", rawErrorList)));
        }
        public virtual void DeleteKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {}


        /// <summary>
        /// Links an article to a category. There are no local checks, only error mapping under
        /// "AddKategorieLink"; the delete wrapper below does the same.
        /// </summary>
        public void AdddKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            AddKategorieLink(artikel, kategorie, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("AddKategorieLink", rawErrorList)));
        }
        public virtual void AddKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void DeleteeKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            DeleteKategorieLink(artikel, kategorie, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("DeleteKategorieLink", rawErrorList)));
        }
        public virtual void DeleteKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {}




        /// <summary>
        /// Order wrappers: shipping, payment, cancellation and feedback are passed to the virtual
        /// methods, and errors are mapped under each method's name.
        /// </summary>
        public void SettVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            SetVersendet(info, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetVersendet", rawErrorList)));
        }
        public virtual void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError) {}

        public void SettBezahlt(BestellungsInfo info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetBezahlt(info, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetBezahlt", rawErrorList)));
        }
        public virtual void SetBezahlt(BestellungsInfo info, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        /// <summary>
        /// days is not used in the default, which returns an empty list.
        /// </summary>
        public virtual List<Storno> GetStorno(int days)
        {
            return new List<Storno>();
        }

        public void SettStorno(Storno info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetStorno(info, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetStorno", rawErrorList)));
        }
        public virtual void SetStorno(Storno info, Action<string> onSuccess, Action<List<ItemError>> onError) {}

        public void SettFeedback(Bestellung bestellung, string feedback, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetFeedback(bestellung, feedback, onSuccess, onError: rawErrorList => onError.Invoke(HandleError("SetFeedback", rawErrorList)));
        }
        /// <summary>
        /// Marketplaces without feedback report success with null, so callers do not wait for a
        /// callback.
        /// </summary>
        public virtual void SetFeedback(Bestellung bestellung, string feedback, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            onSuccess(null);
        }

        /// <summary>
        /// Sends an order confirmation only once per order. The local order is looked up first by
        /// wawi id and then by shop id. If it is already confirmed, the request reports success
        /// without calling the marketplace.
        /// </summary>
        public void SettAuftragsbestätigung(BestellungsInfo info, Action<Bestellung> onSuccess, Action<List<ItemError>> onError)
        {
            // The second lookup runs only when the first returns null, because of the ?? operator.
            var bestellung = UBestellung.GetByWawiId(unicorn, Shop, info.Bestellung) ?? UBestellung.GetByShopId(unicorn, Shop, info.Bestellung);

            if(bestellung != null)
            {
                // Errors from SetAuftragsbestätigung reach the caller without passing through
                // HandleError.
                if (!bestellung.OrderConfirmation)
                {
                    SetAuftragsbestätigung(info, onSuccess, onError);
                }
                else
                {
                    // Reports success with the order object from the request, not the local
                    // record.
                    onSuccess.Invoke(info.Bestellung);
                }
            }
            else
            {
                // This error is built here, with the flag set to true, and is not mapped.
                onError.Invoke(new ItemError("UBestellung not found", true).ToList());
            }
        }
        /// <summary>
        /// Empty by default, so the base class calls neither callback for an unconfirmed order.
        /// </summary>
        public virtual void SetAuftragsbestätigung(BestellungsInfo info, Action<Bestellung> onSuccess, Action<List<ItemError>> onError) {}

        /// <summary>
        /// Has no wrapper with a doubled letter, so errors reach the caller unmapped.
        /// </summary>
        public virtual void SetInLogistics(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError) {}

        public virtual void CheckStatus() {}

        /// <summary>
        /// A new list of the strings "1" to "5" is built on each read; subclasses replace it with
        /// their own shipping classes.
        /// </summary>
        public virtual List<string> VersandKlassen
        {
            get
            {
                return new List<string>()
                {
                    "1",
                    "2",
                    "3",
                    "4",
                    "5",
                };
            }
        }

        /// <summary>
        /// Both overloads accept any credentials by default; subclasses check against their
        /// marketplace.
        /// </summary>
        public virtual bool ValidateCredentials(ShopSettings shopSettings)
        {
            return true;
        }

        public virtual bool ValidateCredentials(dynamic param1, dynamic param2 = null, dynamic param3 = null, dynamic param4 = null)
        {
            return true;
        }

        /// <summary>
        /// Default confirmation method is LagerbestandVerfuegbar; subclasses override it per
        /// marketplace.
        /// </summary>
        public virtual OrderBestätigung OrderBestätigungsMethode
        {
            get { return OrderBestätigung.LagerbestandVerfuegbar; }
        }
    }
}
