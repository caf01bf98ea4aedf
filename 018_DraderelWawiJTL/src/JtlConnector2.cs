/*
 * Reads articles, variants, categories, delivery-time names and image links from the JTL wawi
 * database and combines them with shop records read through the unicorn connector. Most article
 * methods take both connectors. The list of articles to process comes from unicorn (UArtikel,
 * UVariant). Each one is then looked up in the wawi TArtikel2 table, refreshed from it, and handed
 * to the onArtikel, onInactiveArtikel or onError callbacks. The paging search builds a single
 * TArtikel2 query from the paging, split and text filters and turns each row into an article
 * through a supplied factory. Expected per-article failures are logged and reported instead of
 * ending the loop, while ThreadInterruptedException is always rethrown.
 */
namespace Draderel.Wawi.JTL
{
    using System;
    using System.Collections.Generic;

    using Draderel.Common;
    using Draderel.Common.Database;
    using Draderel.Common.Database.Unicorn;
    using Draderel.Common.Enums;
    using Draderel.Common.Logging;
    using Draderel.Common.Settings;

    using Draderel.Common.Interface;
    using Draderel.Common.Utils;
    using Draderel.Utils;

    public partial class JtlConnector2 : JtlConnector
    {
        /// <summary>
        /// The shop goes to the base class and is read back as Shop, which scopes the unicorn
        /// lookups and settings loads below.
        /// </summary>
        public JtlConnector2(UShop shop) : base(shop)
        {
        }

        /// <summary>
        /// Static check that a wawi category row exists whose ID equals the category's WawiKatId.
        /// It reads the NewTable.TKategorie mapping, unlike the count methods below, which use
        /// Table.TKategorie2.
        /// </summary>
        public static bool CategoryExists(DatabaseConnector wawi, UKategorie kategorie)
        {
            // Starts false and is set only if the query inside the delegate completes, so a failed
            // query leaves the answer false.
            bool exists = false;
            ExceptionUtils.DoCatched(delegate {
                exists = wawi.Select<NewTable.TKategorie>().
                Where(NewTable.TKategorie.Columns.ID, kategorie.WawiKatId).ExecuteFirst() != null;
            });
            return exists;
        }

        /// <summary>
        /// Decides whether the image with artikelBild.WawiId belongs to the article. Four checks
        /// run in order and the method returns on the first COUNT above zero. The image can be a
        /// direct image of the article, a main image for it, a picture of a property value of the
        /// article itself when it is a variant, or a picture of a property value of any of its
        /// child variants. Each check is a separate database query.
        /// </summary>
        public static bool HasImage(
            DatabaseConnector wawi,
            UShop shop,
            Artikel artikel,
            ArtikelBild artikelBild)
        {
            // First check: a TArtikelBild row whose ID is the image and whose article is this
            // article.
            if(wawi.AggregateFunction<Table.TArtikelBild>(0).
                Where(Table.TArtikelBild.Columns.Artikel, artikel.WawiId).
                Where(Table.TArtikelBild.Columns.ID, artikelBild.WawiId).
                Count(Table.TArtikelBild.Columns.ID).ExecuteInt64() > 0)
                return true;
            // Second check: a row for this article whose MainArtikelBild column points at the
            // image id, so an image referenced as main image counts as present.
            if(wawi.AggregateFunction<Table.TArtikelBild>(0).
                Where(Table.TArtikelBild.Columns.Artikel, artikel.WawiId).
                Where(Table.TArtikelBild.Columns.MainArtikelBild, artikelBild.WawiId).
                Count(Table.TArtikelBild.Columns.ID).ExecuteInt64() > 0)
                return true;

            // Only a variant article carries its own Eigenschaften. For a plain Artikel this block
            // is skipped.
            if(artikel as VakoArtikel != null)
            {
            foreach(WertEigenschaft eigenschaft in((VakoArtikel)artikel).Eigenschaften)
            {
                    // Values with a null Wert are skipped before querying, since their WawiId is
                    // needed for the filter.
                    if(eigenschaft.Wert != null && wawi.AggregateFunction<Table.TEigenschaftWertPict>(0).
                        Where(Table.TEigenschaftWertPict.Columns.EigenschaftWert, eigenschaft.Wert.WawiId).
                        Where(Table.TEigenschaftWertPict.Columns.ID, artikelBild.WawiId).
                        Count(Table.TEigenschaftWertPict.Columns.ID).ExecuteInt64() > 0)
                return true;
            }
            }
            // Also searches the child variants' property-value pictures. With an empty VakoArtikel
            // list the method falls through to false.
            foreach(VakoArtikel vako in artikel.VakoArtikel)
            {
                    foreach(WertEigenschaft eigenschaft in vako.Eigenschaften)
                {
                        if(eigenschaft.Wert != null && wawi.AggregateFunction<Table.TEigenschaftWertPict>(0).
                        Where(Table.TEigenschaftWertPict.Columns.EigenschaftWert, eigenschaft.Wert.WawiId).
                        Where(Table.TEigenschaftWertPict.Columns.ID, artikelBild.WawiId).
                        Count(Table.TEigenschaftWertPict.Columns.ID).ExecuteInt64() > 0)
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Counts every TArtikel2 row whose VaterArtikel column is 0, regardless of Aktiv, so only
        /// rows without a parent reference are counted.
        /// </summary>
        public override long GetArtikelCount(DatabaseConnector wawi)
        {
            long count = wawi.AggregateFunction<Table.TArtikel2>(0)
                .Count(Table.TArtikel2.Columns.ID)
                .Where(Table.TArtikel2.Columns.VaterArtikel, 0).ExecuteInt64();
            return count;
        }

        /// <summary>
        /// Loads all rows of table type D and converts each with Convert. A row whose conversion
        /// throws ArgumentException is dropped. Any other exception ends the call without a result.
        /// </summary>
        public override List<I> Get<D, I>(DatabaseConnector wawi)
        {
            List<I> list = new List<I>();
            IList<D> l = wawi.Select<D>().Execute();
            foreach(D artikel in l)
            {
                try
                {
                    list.Add(artikel.Convert());
                }
                catch(ArgumentException e) { }
            }
            return list;
        }

        /// <summary>
        /// Returns the delivery-status names for one language. The shop's configured language is
        /// used when its WawiId is above 0, otherwise the wawi standard language.
        /// </summary>
        public override List<string> GetLieferzeit(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, Shop, false);
            // A WawiId of 0 or below in the settings means no usable language is set, so the
            // standard language from TSpracheUsed is taken instead.
            Sprache sprache = shopSettings.Language.WawiId > 0 ? shopSettings.Language : Table.TSpracheUsed.GetStandard(wawi);

            List<string> lieferzeitList = new List<string>();
            // If neither source yields a language, the empty list is returned.
            if(sprache != null)
            {
                IList<Table.TLieferStatus> l = wawi.Select<Table.TLieferStatus>().
                    Where(Table.TLieferStatus.Columns.Sprache, sprache.WawiId).Execute();
                foreach(Table.TLieferStatus lieferzeit in l)
                {
                    try
                    {
                        lieferzeitList.Add(lieferzeit.Name);
                    }
                    catch(ArgumentException e) { }
                }
            }
            return lieferzeitList;
        }

        #region ARTIKEL

        /// <summary>
        /// Streams every active top-level article (Aktiv 'Y', VaterArtikel 0) to onArtikel.
        /// CreateArtikel builds the article. A null result is skipped without a report.
        /// NotSupportedException and ArgumentException, from creation or from onArtikel, are logged
        /// with the ArtNr and passed to onError, and the loop continues. Other exceptions end the
        /// loop.
        /// </summary>
        public override void GetAllActiveArtikel(DatabaseConnector wawi, DatabaseConnector unicorn,
            List<Sprache> supportedLanguages, List<Features> supportedFeatures, Action<Artikel> onArtikel,
            Action<Exception> onError, int maxPictures, Land steuerRelevantesLand)
        {
            IList<Table.TArtikel2> wArtikel = wawi.Select<Table.TArtikel2>().
                Where(Table.TArtikel2.Columns.Aktiv, 'Y').
                Where(Table.TArtikel2.Columns.VaterArtikel, "=", 0).Execute();
            foreach(Table.TArtikel2 artikel in wArtikel)
            {
                try
                {
                    Artikel a = artikel.CreateArtikel(wawi, unicorn, Shop, supportedLanguages, supportedFeatures);
                    if(a != null)
                        onArtikel(a);
                }
                catch(NotSupportedException message)
                {
                    Log.Warning("Artikel (" + artikel.ArtNr + ") not supported: " + message.Message);
                        onError(message);
                }
                catch(ArgumentException ex)
                {
                    Log.Warning("Artikel (" + artikel.ArtNr + ") not valid: " + ex.Message);
                        onError(ex);
                }
            }
        }

        /// <summary>
        /// Refreshes the shop's stored articles from the wawi and routes each one. With
        /// ActionValue.Del the article goes straight to onArtikel without a wawi lookup. Otherwise
        /// its TArtikel2 row is read and merged by UpdateArtikel. An active row is sent to
        /// onArtikel, and an inactive or missing one to onInactiveArtikel. A customArtikel limits
        /// the run to that article. If it is absent, split and objectAction select the unicorn
        /// records.
        /// </summary>
        public override void GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages,
            List<Features> supportedFeatures, bool filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, Action<Artikel> onArtikel, Action<Artikel> onInactiveArtikel,
            Action<Exception> onError, int maxPictures, Land steuerRelevantesLand)
        {
            Log.Verbose("GetArtikel()");

            List<Artikel> uArtikel = null;
            if(customArtikel == null)
            {
                uArtikel = UArtikel.GetAll(unicorn, Shop, false, split, objectAction);
            }
            else
            {
                uArtikel = UArtikel.GetSpecific(unicorn, Shop, false, customArtikel);
            }
            if(uArtikel != null)
                foreach(Artikel artikel in uArtikel)
                {
                    // Deletions need no wawi data, since the row may already be gone, so the
                    // unicorn record is passed on as it is.
                    if(objectAction == ActionValue.Del)
                    {
                        try
                        {
                            onArtikel(artikel);
                        }
                        catch(System.Threading.ThreadInterruptedException ex)
                        {
                            throw;
                        }
                        catch(Exception ex)
                        {
                            Log.Warning(ex);
                            onError(ex);
                        }
                    }
                    else
                    {
                        SelectAction<Table.TArtikel2> selectAction = wawi.Select<Table.TArtikel2>().
                        Where(Table.TArtikel2.Columns.ID, artikel.WawiId);
                        
                        // For Mod, Add and ModQuick the row is fetched even when inactive, so the
                        // activity check can happen after the update. For any other action only
                        // active rows match, and an inactive article comes back null and takes the
                        // else branch.
                        if(objectAction != ActionValue.Mod && objectAction != ActionValue.Add && objectAction != ActionValue.ModQuick)
                        {
                            selectAction.Where(Table.TArtikel2.Columns.Aktiv, 'Y');
                        }

                        Table.TArtikel2 wArtikel = selectAction.ExecuteFirst();

                        if(wArtikel != null)
                        {
                            try
                            {
                                wArtikel.UpdateArtikel(wawi, unicorn, Shop, supportedLanguages, artikel, supportedFeatures);
                                // Example: action Mod with Aktiv false gives the row,
                                // UpdateArtikel still merges it, then onInactiveArtikel is called
                                // and onArtikel is skipped through continue.
                                if(objectAction == ActionValue.Mod || objectAction == ActionValue.Add || objectAction == ActionValue.ModQuick)
                                {
                                    if(!wArtikel.Aktiv)
                                    {
                                        onInactiveArtikel(artikel);
                                        continue;
                                    }
                                }
                                // This inner catch takes callback exceptions first. A
                                // NotSupportedException thrown by onArtikel therefore goes to
                                // onError, not to the UArtikel.Error records below.
                                try
                                {
                                    onArtikel(artikel);
                                }
                                catch(System.Threading.ThreadInterruptedException ex)
                                {
                                    throw;
                                }
                                catch(Exception ex)
                                {
                                    Log.Warning(ex);
                                    onError(ex);
                                }
                            }
                            catch(NotSupportedException message)
                            {
                                Log.Warning("Artikel (" + wArtikel.ArtNr + ") not supported: " + message.Message);
                                UArtikel.Error(
                                    unicorn,
                                    Shop,
                                    new Artikel() { WawiId = wArtikel.Id },
                                    ErrorValue.NotSupported,
                                    message.Message,
                                    new List<long>() { -1 },
                                    false);
                            }
                            catch(ArgumentException ex)
                            {
                                Log.Warning("Artikel (" + wArtikel.ArtNr + ") not valid: " + ex.Message);
                                UArtikel.Error(
                                    unicorn,
                                    Shop,
                                    new Artikel() { WawiId = wArtikel.Id },
                                    ErrorValue.Invalid,
                                    ex.Message,
                                    new List<long>() { -1 },
                                    false);
                            }
                        } else
                        {
                            // No matching row, whether deleted in the wawi or inactive for
                            // non-modifying actions, is reported as inactive through the same
                            // guarded callback pattern.
                            try
                            {
                                onInactiveArtikel(artikel);
                            }
                            catch(System.Threading.ThreadInterruptedException ex)
                            {
                                throw;
                            }
                            catch(Exception ex)
                            {
                                Log.Warning(ex);
                                onError(ex);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Variant version of the article refresh. Records come from UVariant and are matched to
        /// the wawi row of their Parent. The parent is refreshed with UpdateArtikel and the variant
        /// itself with UpdateChild. Routing by action and by Aktiv, the callback guards and the
        /// error recording follow the same rules as for plain articles.
        /// </summary>
        public override void GetVakoArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, List<Sprache> supportedLanguages,
            List<Features> supportedFeatures, bool filterUnreleased, ModuloSplit split, ActionValue objectAction, Artikel customArtikel, Action<VakoArtikel> onArtikel, Action<VakoArtikel> onInactiveArtikel,
            Action<Exception> onError, int maxPictures, Land steuerRelevantesLand, bool checkAddActionNeeded)
        {
            Log.Verbose("GetVakoArtikel()");
            // Shop settings are loaded once per call and passed to every UpdateChild in the loop.
            ShopSettings settings = SettingsConnector.LoadSettings(unicorn, Shop, false);
            List<VakoArtikel> uEigenschaft = null;
            if(customArtikel == null)
            {
                uEigenschaft = UVariant.GetAll(unicorn, Shop, split, objectAction);
            }
            else
            {
                uEigenschaft = UVariant.GetSpecific(unicorn, Shop, customArtikel);
            }
            if(uEigenschaft != null)
                foreach(VakoArtikel vakoArtikel in uEigenschaft)
                {
                    if(objectAction == ActionValue.Del)
                    {
                        try
                        {
                            onArtikel(vakoArtikel);
                        }
                        catch(System.Threading.ThreadInterruptedException ex)
                        {
                            throw;
                        }
                        catch(Exception ex)
                        {
                            Log.Warning(ex);
                            onError(ex);
                        }
                    }
                    else
                    {
                        // The lookup uses vakoArtikel.Parent.WawiId, so activity and existence are
                        // decided by the parent row, not by the variant.
                        SelectAction<Table.TArtikel2> selectAction = wawi.Select<Table.TArtikel2>().
                        Where(Table.TArtikel2.Columns.ID, vakoArtikel.Parent.WawiId);
                        
                        if(objectAction != ActionValue.Mod && objectAction != ActionValue.Add && objectAction != ActionValue.ModQuick)
                        {
                            selectAction.Where(Table.TArtikel2.Columns.Aktiv, 'Y');
                        }

                        Table.TArtikel2 wArtikel = selectAction.ExecuteFirst();

                        if(wArtikel != null)
                        {
                            try
                            {
                                // The parent must be refreshed before UpdateChild, which receives
                                // the same Parent object together with a fresh empty dictionary
                                // for each variant.
                                wArtikel.UpdateArtikel(wawi, unicorn, Shop, supportedLanguages, vakoArtikel.Parent, supportedFeatures);
                                
                                wArtikel.UpdateChild(wawi, unicorn, Shop, supportedLanguages, new Dictionary<long, Artikel>(), vakoArtikel.Parent, vakoArtikel, supportedFeatures, settings);

                                // The parent's Aktiv flag decides this. An inactive parent sends
                                // the variant to onInactiveArtikel.
                                if(objectAction == ActionValue.Mod || objectAction == ActionValue.Add || objectAction == ActionValue.ModQuick)
                                {
                                    if(!wArtikel.Aktiv)
                                    {
                                        onInactiveArtikel(vakoArtikel);
                                        continue;
                                    }
                                }
                                try
                                {
                                    onArtikel(vakoArtikel);
                                }
                                catch(System.Threading.ThreadInterruptedException ex)
                                {
                                    throw;
                                }
                                catch(Exception ex)
                                {
                                    Log.Warning(ex);
                                    onError(ex);
                                }
                            }
                            catch(NotSupportedException message)
                            {
                                Log.Warning("Artikel (" + wArtikel.ArtNr + ") not supported: " + message.Message);
                                UArtikel.Error(
                                    unicorn,
                                    Shop,
                                    new Artikel() { WawiId = wArtikel.Id },
                                    ErrorValue.NotSupported,
                                    message.Message,
                                    new List<long>() { -1 },
                                    false);
                            }
                            catch(ArgumentException ex)
                            {
                                Log.Warning("Artikel (" + wArtikel.ArtNr + ") not valid: " + ex.Message);
                                UArtikel.Error(
                                    unicorn,
                                    Shop,
                                    new Artikel() { WawiId = wArtikel.Id },
                                    ErrorValue.Invalid,
                                    ex.Message,
                                    new List<long>() { -1 },
                                    false);
                            }
                        }
                        else
                        {
                            // A missing or, for non-modifying actions, inactive parent row sends
                            // the variant to onInactiveArtikel.
                            try
                            {
                                onInactiveArtikel(vakoArtikel);
                            }
                            catch(System.Threading.ThreadInterruptedException ex)
                            {
                                throw;
                            }
                            catch(Exception ex)
                            {
                                Log.Warning(ex);
                                onError(ex);
                            }
                        }
                    }

                }
        }

        #region GETXARTIKEL
        /// <summary>
        /// Paged search for article search results with a fixed set of four languages. It never
        /// filters by release date or split and uses CreateMinimumArtikel as the factory.
        /// </summary>
        public override Paging<Artikel> GetMinimumArtikel(DatabaseConnector wawi, DatabaseConnector unicorn,
            Paging<Artikel> paging, string query, Action<Artikel> onArtikel, int maxCount, Land steuerRelevantesLand, List<Features> supportedFeatures)
        {
            List<Sprache> supportedLanguages = new List<Sprache>() { Sprache.Deutsch, Sprache.Englisch, Sprache.Franzoesisch, Sprache.Spanisch };

            return this.GetArtikel(wawi, unicorn, supportedLanguages, supportedFeatures, false, null, paging, query, onArtikel, maxCount, Table.TArtikel2.CreateMinimumArtikel);
        }

        /// <summary>
        /// Builds one page of articles. Normally it selects active top-level TArtikel2 rows with ID
        /// above paging.MaximumId, ordered by ID, optionally filtered by release date, modulo split
        /// and a name or ArtNr text match. Each row goes through the factory, and paging.GetNext
        /// receives the built articles. When query equals the error-articles marker string, it
        /// instead reloads every wawi id that unicorn has marked as erroneous.
        /// </summary>
        private Paging<Artikel> GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn,
            List<Sprache> supportedLanguages, List<Features> supportedFeatures, bool filterUnreleased, ModuloSplit split, Paging<Artikel> paging, string query, Action<Artikel> onArtikel, int maxCount, Func<DatabaseConnector, DatabaseConnector, UShop, Table.TArtikel2, List<Sprache>, List<Features>, int, Artikel> createArtikel)
        {
            List<Artikel> newArticles = new List<Artikel>();

            List<long> added = new List<long>();
            bool error = false;
            // Marker mode. Ids of articles and variants in error are merged without duplicates. A
            // failure reading either list is only logged, so the other list is still used.
            if(TextUtils.HasContent(query) && query.Equals(
                "$#_DRADEREL_PLACEHOLDER_4_ERROR_ARTICLES_#$"))
            {
                error = true;
                try
                {
                    foreach(Common.Database.Unicorn.UArtikel artikel in
                        Common.Database.Unicorn.UArtikel.GetAllErrorFromWawiId(unicorn, Shop, null))
                    {
                        if(!added.Contains(artikel.WawiArtId))
                            added.Add(artikel.WawiArtId);
                    }
                }
                catch(Exception e)
                {
                    Log.Warning(e);
                }
                try
                {
                    foreach(Common.Database.Unicorn.UVariant uVariant in
                        Common.Database.Unicorn.UVariant.GetAllErrorFromWawiId(unicorn, Shop, null))
                    {
                        if(!added.Contains(uVariant.WawiArtId))
                            added.Add(uVariant.WawiArtId);
                    }
                }
                catch(Exception e)
                {
                    Log.Warning(e);
                }
            }
            
            // maxCount goes to Select. Only IDs greater than paging.MaximumId qualify, and
            // ordering by ID below lets each page follow on from the previous one.
            SelectAction<Table.TArtikel2> sqlQuery = wawi.Select<Table.TArtikel2>().
                Select(maxCount).
                Where(Table.TArtikel2.Columns.ID, ">", paging.MaximumId).
                Where(Table.TArtikel2.Columns.Aktiv, 'Y').
                Where(Table.TArtikel2.Columns.VaterArtikel, "=", 0);
            // The parenthesised clause keeps rows released up to now or with no release date at
            // all.
            if(filterUnreleased)
                sqlQuery.
                    Where("AND (", Table.TArtikel2.Columns.Erscheinungsdatum, "<=", DateTime.Now).
                    WhereRaw("OR", Table.TArtikel2.Columns.Erscheinungsdatum, "is null)");
            // The format gives "ID % Modulo = Id". Example: Modulo 4 and Id 1 keep IDs 1, 5, 9 and
            // so on, so several workers with Ids 0 to 3 cover all rows without overlap.
            if(split != null)
                sqlQuery.Where(Table.TArtikel2.Columns.ID, string.Format(
                    "% {0} =", split.Modulo), split.Id);

            // Text search matches the query anywhere in Name or ArtNr. Single quotes are doubled
            // before the text is placed in the LIKE pattern, and the marker string is excluded
            // here.
            if(TextUtils.HasContent(query) &&
                !(query.Equals("$#_DRADEREL_PLACEHOLDER_4_ERROR_ARTICLES_#$")))
                sqlQuery.
                    WhereRaw("AND (", Table.TArtikel2.Columns.Name, string.Format("LIKE '%{0}%'",
                    query.Replace("'", "''"))).
                    WhereRaw("OR", Table.TArtikel2.Columns.ArtNr, string.Format("LIKE '%{0}%')",
                    query.Replace("'", "''")));
            if(!error)
            {
                IList<Table.TArtikel2> list = sqlQuery.OrderBy(Table.TArtikel2.Columns.ID).Execute();
                foreach(Table.TArtikel2 artikel in list)
                {
                    foreach(Artikel newArticle in GetArtikel(wawi, unicorn, artikel, supportedLanguages, supportedFeatures, onArtikel, createArtikel))
                    {
                        try
                        {
                            newArticles.Add(newArticle);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            else
            {
                // Each erroneous id is loaded on its own. An id with no wawi row is skipped, and
                // any failure for one id is swallowed so the rest are still processed.
                foreach(long Id in added)
                {
                    try
                    {
                        Table.TArtikel2 artikel = wawi.Select<Table.TArtikel2>().
                        Where(Table.TArtikel2.Columns.ID, "=", Id).ExecuteFirst();
                        if(artikel != null)
                        {
                            foreach(Artikel newArticle in GetArtikel(wawi, unicorn, artikel, supportedLanguages, supportedFeatures, onArtikel, createArtikel))
                            {
                                try
                                {
                                    newArticles.Add(newArticle);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                // In marker mode the articles reach the caller only through onArtikel. The
                // returned paging carries an empty result list and is not advanced through
                // GetNext.
                paging.Results = new List<Artikel>();
                return paging;
            }
            return paging.GetNext(newArticles);
        }

        /// <summary>
        /// Builds one article from a row with the factory, using 99 as the last argument. On
        /// success it calls onArtikel, then adds the article to the returned list. The result holds
        /// one article or none. NotSupportedException and ArgumentException, from the factory or
        /// from onArtikel, are logged with the ArtNr. In that case the article is left out, and
        /// onError is not called.
        /// </summary>
        private List<Artikel> GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, Table.TArtikel2 tArtikel, List<Sprache> supportedLanguages,
            List<Features> supportedFeatures, Action<Artikel> onArtikel, Func<DatabaseConnector, DatabaseConnector, UShop, Table.TArtikel2, List<Sprache>, List<Features>, int, Artikel> createArtikel)
        {
            List<Artikel> newArticles = new List<Artikel>();
            try
            {
                Artikel newArticle = createArtikel(wawi, unicorn, Shop, tArtikel, supportedLanguages, supportedFeatures, 99);
                if(newArticle != null)
                {
                    onArtikel(newArticle);
                    newArticles.Add(newArticle);
                    Log.Info("Read artikel " + newArticle.Name + " from wawi");
                }
            }
            catch(NotSupportedException exM)
            {
                Log.Warning("Artikel (" + tArtikel.ArtNr + ") not supported: " + exM.Message);
            }
            catch(ArgumentException ex)
            {
                Log.Warning("Artikel (" + tArtikel.ArtNr + ") not valid: " + ex.Message);
            }
            return newArticles;
        }

        #endregion
        #region GETVAKO

        /// <summary>
        /// Delegates directly to the static TArtikel2.LoadVakos with this connector's Shop and the
        /// given settings. steuerRelevantesLand is not passed on.
        /// </summary>
        public override void LoadVakos(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, List<Features> supportedFeatures, Action<VakoArtikel> onVako, Common.Settings.ShopSettings shopSettings, Land steuerRelevantesLand)
        {
            Draderel.Wawi.JTL.Table.TArtikel2.LoadVakos(wawi, unicorn, Shop, artikel, onVako, supportedFeatures, shopSettings);
        }

        #endregion

        /// <summary>
        /// Returns the articles whose WawiId no longer has any TArtikel2 row, which means the ones
        /// deleted in the wawi. Each article costs one query. An empty input gives an empty list.
        /// </summary>
        public override List<Artikel> FilterDeletedArtikel(DatabaseConnector wawi, List<Artikel> artikelList)
        {
            List<Artikel> list = new List<Artikel>();
            foreach(Artikel artikel in artikelList)
            {
                if(wawi.Select<Table.TArtikel2>().
                    Where(Table.TArtikel2.Columns.ID, artikel.WawiId).
                    ExecuteFirst() == null)
                    list.Add(artikel);
            }
            return list;
        }

        #endregion

        #region KATEGORIE

        /// <summary>
        /// Counts only active categories (Aktiv 'Y'), at every level of the tree.
        /// </summary>
        public override long GetKategorieCount(DatabaseConnector wawi)
        {
            long count = wawi.AggregateFunction<Table.TKategorie2>(0).
                Count(Table.TKategorie2.Columns.ID).
                Where(Table.TKategorie2.Columns.Aktiv, 'Y').ExecuteInt64();
            return count;
        }

        /// <summary>
        /// Counts active categories whose OberKategorie is the parent's WawiId, which covers direct
        /// children only and not deeper descendants.
        /// </summary>
        public override long GetChildrenCount(DatabaseConnector wawi, Kategorie parentKategorie)
        {
            long count = wawi.AggregateFunction<Table.TKategorie2>(0).
                Count(Table.TKategorie2.Columns.ID).
                Where(Table.TKategorie2.Columns.Aktiv, 'Y').
                Where(Table.TKategorie2.Columns.OberKategorie, parentKategorie.WawiId).ExecuteInt64();
            return count;
        }

        #endregion
    }
}
