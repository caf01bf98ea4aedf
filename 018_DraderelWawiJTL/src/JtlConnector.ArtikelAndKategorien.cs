/*
 * Reads articles and categories from the wawi database and turns them into shop objects, using the
 * unicorn connector for shop settings and error records. Article reading is paged by the highest
 * id already seen. A filtered view query selects active ids that have no parent article, and each
 * id is re-read as a full TArtikel row. A caller-supplied factory then builds each Artikel, which
 * is also handed to a callback. Category reading loads active category rows into an id-keyed map,
 * and NewKategorie and LoadOberkategorie then recurse through parent ids, sharing one dictionary
 * so no category is built twice.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Views;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector
    {
        #region Artikel

        /// <summary>
        /// Returns one page of articles. It builds a view query from the paging position, split,
        /// release filter, search text and shop restriction, converts each hit through the
        /// single-article overload, and passes the collected list to paging.GetNext. A fixed marker
        /// value in query switches to a mode that loads only articles with recorded errors.
        /// </summary>
        private Paging<Artikel> GetArtikel(
            DatabaseConnector wawi,
            DatabaseConnector unicorn,
            List<Sprache> supportedLanguages,
            List<Features> supportedFeatures,
            bool filterUnreleased,
            ModuloSplit split,
            Paging<Artikel> paging,
            string query,
            Action<Artikel> onArtikel,
            int maxCount,
            Land steuerRelevantesLand,
            Func<DatabaseConnector, DatabaseConnector, UShop, TArtikel, List<Sprache>, List<Features>, int, Land, Artikel>
                createArtikel
        )
        {
            List<Artikel> artikelList = new List<Artikel>();

            // Holds the wawi article ids collected in error mode; it stays empty otherwise.
            List<long> artikelError = new List<long>();
            bool onlyErrorArticles = false;
            // The marker is compared by exact string equality, so any other text is treated as a
            // normal search term further down.
            if (TextUtils.HasContent(query) && query.Equals("$#_DRADEREL_PLACEHOLDER_4_ERROR_ARTICLES_#$"))
            {
                onlyErrorArticles = true;

                //Fehlerhafte Artikel direkt holen
                try
                {
                    // Each error record contributes its WawiArtId once, because duplicates are
                    // skipped. A failure here is only logged, so the id list may be partial.
                    foreach (UArtikel uArtikel in UArtikel.GetAllErrorFromWawiId(unicorn, Shop))
                    {
                        if (!artikelError.Contains(uArtikel.WawiArtId))
                        {
                            artikelError.Add(uArtikel.WawiArtId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }

                //Fehlerhafte Variants direkt holen
                try
                {
                    // A faulty variant contributes its WawiArtId, so the whole article containing
                    // that variant is reloaded.
                    foreach (UVariant uVariant in UVariant.GetAllErrorFromWawiId(unicorn, Shop))
                    {
                        if (!artikelError.Contains(uVariant.WawiArtId))
                        {
                            artikelError.Add(uVariant.WawiArtId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }

            // A value of -1 means no shop restriction. Only a setting of zero or more replaces it,
            // and a settings load failure leaves it at -1.
            long shopInsteadOfTrigger = -1;
            try
            {
                ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, Shop);
                if (shopSettings != null && shopSettings.ShopInsteadOfTrigger >= 0)
                {
                    shopInsteadOfTrigger = shopSettings.ShopInsteadOfTrigger;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // The condition Artikel > paging.MaximumId gives keyset paging. For example, with
            // MaximumId 500 and maxCount 100, up to 100 active articles with ids above 500 and
            // VaterArtikel 0 are read.
            SelectAction<VStandardArtikel> artikelQuery = wawi.Select<VStandardArtikel>()
                                                        .Select(maxCount)
                                                        .Where(VStandardArtikel.Columns.Artikel, ">", paging.MaximumId)
                                                        .Where(VStandardArtikel.Columns.Aktiv, 'Y')
                                                        .Where(VStandardArtikel.Columns.VaterArtikel, "=", 0);
            if (filterUnreleased)
            {
                // The parentheses make the date test one OR group, so an article passes when its
                // release date is not in the future or when it has no date at all.
                artikelQuery.Where("AND (", VStandardArtikel.Columns.Erscheinungsdatum, "<=", DateTime.Now)
                      .WhereRaw("OR", VStandardArtikel.Columns.Erscheinungsdatum, "is null)");
            }

            if (split != null)
            {
                // Restricts the ids to one residue class. With Modulo 4 and Id 1, only ids 1, 5, 9
                // and so on are read, which lets several callers share the articles without
                // overlap.
                artikelQuery.Where(VStandardArtikel.Columns.Artikel, $"% {split.Modulo} =", split.Id);
            }

            // The marker query is excluded here so that it is never used as a LIKE pattern.
            if (TextUtils.HasContent(query) && !query.Equals("$#_DRADEREL_PLACEHOLDER_4_ERROR_ARTICLES_#$"))
            {
                // Matches the text anywhere in the name or the article number. For example, query
                // "abc" becomes the pattern %abc%.
                string likePattern = $"%{query}%";
                artikelQuery.Where("AND (", VStandardArtikel.Columns.Name, "LIKE", likePattern)
                      .Where("OR", VStandardArtikel.Columns.ArtNr, "LIKE", likePattern)
                      .WhereRaw(") AND", VStandardArtikel.Columns.VaterArtikel, "= 0");
            }

            if (shopInsteadOfTrigger >= 0)
            {
                try
                {
                    // Keeps only articles that have a tArtikelShop row for the configured shop id.
                    artikelQuery.WhereRaw("AND", VStandardArtikel.Columns.Artikel, $"IN (SELECT kArtikel from tArtikelShop where kShop = {shopInsteadOfTrigger})");
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }

            if (!onlyErrorArticles)
            {
                //Paging Results aus der WaWi holen
                try
                {
                    // Ordering by id matches the > MaximumId condition, so each page continues in
                    // the same order that the id filter walks.
                    List<VStandardArtikel> results = artikelQuery.OrderBy(VStandardArtikel.Columns.Artikel).Execute();
                    if (results != null && results.Count > 0)
                    {
                        List<TArtikel> tartikelList = new List<TArtikel>();
                        foreach (VStandardArtikel tartikel in results)
                        {
                            // The view row supplies only the id. The full TArtikel row is fetched
                            // separately, and ids whose row is not found are skipped.
                            TArtikel tArt = wawi.Select<TArtikel>()
                                                .Where(TArtikel.Columns.ID, tartikel.Artikel)
                                                .ExecuteFirst();
                            if (tArt != null)
                            {
                                tartikelList.Add(tArt);
                            }
                        }

                        foreach (TArtikel tartikel in tartikelList)
                        {
                            // Each TArtikel yields zero or one Artikel; a null result from the
                            // factory or a rejected article yields none.
                            foreach (Artikel artikel in GetArtikel(wawi, unicorn, tartikel, supportedLanguages,
                                                                   supportedFeatures,
                                                                   onArtikel, steuerRelevantesLand, createArtikel))
                            {
                                try
                                {
                                    artikelList.Add(artikel);
                                }
                                catch
                                {
                                    //ignored
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception anywhere in this block stops converting the remaining rows, but
                    // the articles collected so far are still handed to GetNext.
                    Log.Warning(ex);
                }
            }
            else
            {
                //nur fehlerhafte Artikel direkt holen
                foreach (long aError in artikelError)
                {
                    // In this branch the view query built above is not executed, so paging, split,
                    // release, search and shop filters do not apply. Each collected id is read
                    // directly, and a failure for one id skips only that id.
                    try
                    {
                        TArtikel tArt = wawi.Select<TArtikel>()
                                            .Where(TArtikel.Columns.ID, "=", aError)
                                            .ExecuteFirst();
                        if (tArt != null)
                        {
                            foreach (Artikel artikel in GetArtikel(wawi, unicorn, tArt, supportedLanguages, supportedFeatures,
                                                                   onArtikel, steuerRelevantesLand, createArtikel))
                            {
                                try
                                {
                                    artikelList.Add(artikel);
                                }
                                catch
                                {
                                    //ignored
                                }
                            }
                        }
                    }
                    catch
                    {
                        //ignored
                    }
                }

                // Results are set to an empty list and GetNext is not called. The articles built
                // in error mode therefore reach the caller only through onArtikel, and the paging
                // position does not advance.
                paging.Results = new List<Artikel>();
                return paging;
            }

            return paging.GetNext(artikelList);
        }

        /// <summary>
        /// Converts one TArtikel through the factory, passing the connector's Shop and the constant
        /// 99. On success the callback runs before the article is added to the returned list.
        /// NotSupportedException and ArgumentException are logged with the article number and give
        /// an empty list, while other exceptions reach the caller.
        /// </summary>
        private List<Artikel> GetArtikel(DatabaseConnector wawi,
                                         DatabaseConnector unicorn,
                                         TArtikel tArtikel,
                                         List<Sprache> supportedLanguages,
                                         List<Features> supportedFeatures,
                                         Action<Artikel> onArtikel,
                                         Land steuerRelevantesLand,
                                         Func<DatabaseConnector, DatabaseConnector, UShop, TArtikel, List<Sprache>,
                                             List<Features>, int, Land, Artikel> createArtikel)
        {
            List<Artikel> artikelList = new List<Artikel>();

            try
            {
                Artikel artikel = createArtikel(wawi, unicorn, Shop, tArtikel, supportedLanguages,
                                                supportedFeatures, 99, steuerRelevantesLand);
                if (artikel != null)
                {
                    onArtikel(artikel);
                    artikelList.Add(artikel);
                    Log.Info($"Read artikel {artikel.Name} from wawi");
                }
            }
            catch (NotSupportedException ex)
            {
                Log.Warning($"Artikel ({tArtikel.ArtNr}) not supported: {ex.Message}");
            }
            catch (ArgumentException ex)
            {
                Log.Warning($"Artikel ({tArtikel.ArtNr}) not valid: {ex.Message}");
            }

            return artikelList;
        }

        /// <summary>
        /// Delegates entirely to TArtikel.LoadVakos, supplying the connector's Shop.
        /// </summary>
        public virtual void LoadVakos(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel,
                                      List<Features> supportedFeatures, Action<VakoArtikel> onVako,
                                      ShopSettings shopSettings, Land steuerRelevantesLand)
        {
            TArtikel.LoadVakos(wawi, unicorn, Shop, artikel, onVako, supportedFeatures, shopSettings, steuerRelevantesLand);
        }

        /// <summary>
        /// Returns the articles whose WawiId no longer has any TArtikel row. The active flag is not
        /// checked, so an inactive article still counts as present. One query runs per article, and
        /// an empty input gives an empty result.
        /// </summary>
        public virtual List<Artikel> FilterDeletedArtikel(DatabaseConnector wawi, List<Artikel> artikelList)
        {
            List<Artikel> delArtikelList = new List<Artikel>();

            foreach (Artikel artikel in artikelList)
            {
                // Nur Artikel in die Liste aufnehmen, die in der WaWi nicht mehr vorhanden sind
                TArtikel deletedArtikel = wawi.Select<TArtikel>()
                                              .Where(TArtikel.Columns.ID, artikel.WawiId)
                                              .ExecuteFirst();
                if (deletedArtikel == null)
                {
                    delArtikelList.Add(artikel);
                }
            }

            return delArtikelList;
        }

        #endregion

        #region Kategories

        /// <summary>
        /// Counts only categories whose Aktiv flag is Y.
        /// </summary>
        public virtual long GetKategorieCount(DatabaseConnector wawi)
        {
            return wawi.AggregateFunction<VKategorieStruktur>(0)
                       .Count(VKategorieStruktur.Columns.ID)
                       .Where(VKategorieStruktur.Columns.Aktiv, 'Y')
                       .ExecuteInt64();
        }

        /// <summary>
        /// Counts the active direct children of the given category by its WawiId; grandchildren are
        /// not included.
        /// </summary>
        public virtual long GetChildrenCount(DatabaseConnector wawi, Kategorie parentKategorie)
        {
            return wawi.AggregateFunction<VKategorieStruktur>(0)
                       .Count(VKategorieStruktur.Columns.ID)
                       .Where(VKategorieStruktur.Columns.Aktiv, 'Y')
                       .Where(VKategorieStruktur.Columns.OberKategorie, parentKategorie.WawiId)
                       .ExecuteInt64();
        }

        /// <summary>
        /// Loads the active direct children of parentKategorie in UnicornSort order. NewKategorie
        /// is called with recursive set to false, so parent links are not resolved through
        /// LoadOberkategorie and no ancestors are added to the list.
        /// </summary>
        public virtual List<Kategorie> GetChildrenKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Kategorie parentKategorie, Action<long> onProcessed, ShopSettings shopSettings)
        {
            List<Kategorie> kategorieList = new List<Kategorie>();
            Log.Info("Start loading categories from wawi db for shop {0}", Shop.Name);
            List<Kategorie> kategorien = kategorieList;

            List<TKategorie> tKategorienList = new List<TKategorie>();

            try
            {
                wawi.Select<VKategorieStruktur>()
                    .Where(VKategorieStruktur.Columns.Aktiv, 'Y')
                    .Where(VKategorieStruktur.Columns.OberKategorie, parentKategorie.WawiId)
                    .OrderBy(VKategorieStruktur.Columns.UnicornSort)
                    .Execute()
                    .ForEach(vKategorieStruktur => { tKategorienList.Add(vKategorieStruktur.ToTKategorie()); });
            }
            catch
            {
                // The same query is run a second time after any failure of the first; if this
                // attempt also throws, the exception reaches the caller.
                wawi.Select<VKategorieStruktur>()
                    .Where(VKategorieStruktur.Columns.Aktiv, 'Y')
                    .Where(VKategorieStruktur.Columns.OberKategorie, parentKategorie.WawiId)
                    .OrderBy(VKategorieStruktur.Columns.UnicornSort)
                    .Execute()
                    .ForEach(vKategorieStruktur => { tKategorienList.Add(vKategorieStruktur.ToTKategorie()); });
            }

            Log.Info("Got {0} categories from wawi db for shop {1}, start process categories", tKategorienList.Count, Shop.Name);

            // Indexes the rows by id so parent lookups need no further queries. If an id occurs
            // twice, the later row wins.
            Dictionary<long, TKategorie> tkategorie = new Dictionary<long, TKategorie>();
            foreach (TKategorie tKategorie in tKategorienList)
            {
                tkategorie[tKategorie.Id] = tKategorie;
            }

            Dictionary<long, Kategorie> kategorieDict = new Dictionary<long, Kategorie>();

            long count = 0;
            foreach (TKategorie tKategorie in tKategorienList)
            {
                Log.Info("Processing Category {0} for shop {1}", tKategorie.Id, Shop.Name);
                try
                {
                    NewKategorie(wawi, unicorn, tKategorie, tkategorie, kategorieDict, kategorien, Shop, false, shopSettings);
                    // The counter advances only for categories processed without an
                    // ArgumentException, so the reported number can be lower than the row count.
                    onProcessed(++count);
                }
                catch (ArgumentException)
                {
                    //Das selbe Kategorie geladen
                }
            }

            return kategorieList;
        }

        public virtual List<Kategorie> GetKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Action<long> onProcessed, ShopSettings shopSettings)
        {
            List<Kategorie> kategorieList = new List<Kategorie>();
            Log.Info("Start loading categories from wawi db for shop {0}", Shop.Name);
            List<Kategorie> kategorien = kategorieList;

            List<TKategorie> tKategorienList = new List<TKategorie>();

            // Loads every active category in no particular order. The recursive parent resolution
            // below makes the row order irrelevant.
            wawi.Select<VKategorieStruktur>()
                .Where(VKategorieStruktur.Columns.Aktiv, 'Y')
                .Execute()
                .ForEach(vKategorieStruktur => { tKategorienList.Add(vKategorieStruktur.ToTKategorie()); });

            Log.Info("Got {0} categories from wawi db for shop {1}, start process categories", tKategorienList.Count, Shop.Name);

            Dictionary<long, TKategorie> tkategorie = new Dictionary<long, TKategorie>();
            foreach (TKategorie tKategorie in tKategorienList)
            {
                tkategorie[tKategorie.Id] = tKategorie;
            }

            Dictionary<long, Kategorie> kategorieDict = new Dictionary<long, Kategorie>();

            long count = 0;
            foreach (TKategorie tKategorie in tKategorienList)
            {
                Log.Info("Processing Category {0} for shop {1}", tKategorie.Id, Shop.Name);
                try
                {
                    // Here recursive is true, so each category's whole parent chain is built and
                    // linked. A category whose chain reaches a parent missing from the map is
                    // skipped through the ArgumentException catch.
                    NewKategorie(wawi, unicorn, tKategorie, tkategorie, kategorieDict, kategorien, Shop, true, shopSettings);
                    onProcessed(++count);
                }
                catch (ArgumentException)
                {
                    //Das selbe Kategorie geladen
                }
            }

            return kategorieList;
        }
        #endregion
        #region Exists

        /// <summary>
        /// An article exists only if its row is present and still active.
        /// </summary>
        public virtual bool Exists(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            return wawi.Select<TArtikel>()
                       .Where(TArtikel.Columns.Aktiv, 'Y')
                       .Where(TArtikel.Columns.ID, artikel.WawiId)
                       .ExecuteFirst() != null;
        }

        /// <summary>
        /// As for articles, the category row must be present and have Aktiv Y.
        /// </summary>
        public virtual bool Exists(DatabaseConnector wawi, DatabaseConnector unicorn, Kategorie kategorie)
        {
            return wawi.Select<TKategorie>()
                       .Where(TKategorie.Columns.Aktiv, 'Y')
                       .Where(TKategorie.Columns.ID, kategorie.WawiId)
                       .ExecuteFirst() != null;
        }

        /// <summary>
        /// Attributes have no active check; any row with the id counts.
        /// </summary>
        public virtual bool Exists(DatabaseConnector wawi, DatabaseConnector unicorn, ArtikelAttribut attribut)
        {
            return wawi.Select<TAttribut>()
                       .Where(TAttribut.Columns.Id, attribut.WawiId)
                       .ExecuteFirst() != null;
        }

        #endregion

        /// <summary>
        /// Builds one Kategorie unless its id is already in the shared dictionary, which happens
        /// when it was built earlier as some other category's parent.
        /// </summary>
        private void NewKategorie(DatabaseConnector wawi,
                                  DatabaseConnector unicorn,
                                  TKategorie tKategorie,
                                  Dictionary<long, TKategorie> tKategorien,
                                  Dictionary<long, Kategorie> kategorien,
                                  List<Kategorie> kategorieList,
                                  UShop shop,
                                  bool recursive,
                                  ShopSettings shopSettings)
        {
            if (kategorien.ContainsKey(tKategorie.Id))
            {
                return;
            }

            Kategorie kategorie = tKategorie.CreateKategorie(wawi, unicorn, shop, shopSettings);
            // A positive UnicornSort is used as the position; otherwise the id is used. For
            // example, UnicornSort 0 and Id 42 give position 42. Convert.ToInt32 throws an
            // OverflowException for ids outside the int range.
            kategorie.KategoriePosition = tKategorie.UnicornSort > 0
                ? tKategorie.UnicornSort
                : Convert.ToInt32(tKategorie.Id);
            // The entry is stored before recursing, so a parent chain that loops back to this id
            // stops at the ContainsKey check instead of recursing without end.
            kategorien[tKategorie.Id] = kategorie;
            if (recursive)
            {
                try
                {
                    LoadOberkategorie(wawi, unicorn, tKategorie, tKategorien, kategorien, kategorieList, shop, kategorie,
                                      shopSettings);
                }
                catch (ArgumentException)
                {
                    // Removing the entry before rethrowing lets each caller up the chain remove
                    // its own entry as well, so a failed chain leaves no half-built categories in
                    // the dictionary.
                    kategorien.Remove(tKategorie.Id);
                    throw;
                }
            }

            // The add happens after the recursion, so a parent always appears in kategorieList
            // before its children. If the parent lookup throws, the category is removed from the
            // dictionary and is never added to the list.
            kategorieList.Add(kategorie);
        }

        /// <summary>
        /// Links the category to its parent object, building the parent first when it is not yet in
        /// the dictionary.
        /// </summary>
        private void LoadOberkategorie(DatabaseConnector wawi,
                                       DatabaseConnector unicorn,
                                       TKategorie tKategorie,
                                       Dictionary<long, TKategorie> tKategorien,
                                       Dictionary<long, Kategorie> kategorien,
                                       List<Kategorie> kategorieList,
                                       UShop shop,
                                       Kategorie kategorie,
                                       ShopSettings shopSettings)
        {
            long oberKategorieId = tKategorie.OberKategorie;
            // An OberKategorie of zero or less marks a root category, which gets no parent link.
            if (oberKategorieId > 0)
            {
                // The id map holds only active rows, so a parent id that is absent means the
                // parent is inactive or missing. The resulting ArgumentException makes
                // NewKategorie drop this category.
                if (!tKategorien.ContainsKey(oberKategorieId))
                {
                    throw new ArgumentException("Inactive Oberkategorie");
                }

                if (!kategorien.ContainsKey(oberKategorieId))
                {
                    // Recursion climbs toward the root. Each ancestor is added to the list once
                    // its own ancestors succeed.
                    NewKategorie(wawi, unicorn, tKategorien[oberKategorieId], tKategorien, kategorien, kategorieList,
                                 shop, true, shopSettings);
                }

                // After the recursion the parent id is guaranteed to be in the dictionary, either
                // built just now or found earlier, so the indexer cannot fail here.
                kategorie.OberKategorie = kategorien[oberKategorieId];
            }
        }
    }
}
