/*
 * Maps the tkategorie table to a row type and builds the connector's Kategorie objects from it.
 * Each public static method first compares the database version from TVersion with
 * JtlConnector.MinVersion and hands lower versions to TKategorie2. Otherwise rows come from the
 * VKategorieStruktur view when shopSettings.UseKategorieSort is set, and from tkategorie itself
 * when it is not. CreateKategorieFlat turns rows into Kategorie objects with names, attributes,
 * position and active flag, and CreateKategorie adds the parent chain and a count of active direct
 * children. The wawi connector supplies the table data, and the unicorn connector supplies
 * per-shop settings that are applied to each built category.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;
using Draderel.Wawi.JTL.Views;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TKategorie : WawiTable
    {
        #region Columns

        /// <summary>
        /// Indexes of the row's values. RegisterColumns maps each one to its database column name,
        /// so a new entry needs a matching RegisterColumn call.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            OberKategorie = 1,
            UnicornSort = 2,
            Aktiv = 3,
        }

        #endregion

        public TKategorie() : base(typeof(Columns)) { }

        public override string TableName { get { return "tkategorie"; } }

        /// <summary>
        /// Id of the parent category. A value of 0 marks a top-level category, which is what
        /// GetRootKategorien and the top-level branch of CountSubcategories query for.
        /// </summary>
        public int OberKategorie
        {
            get { return GetInt32((int)Columns.OberKategorie); }
            set { this[(int)Columns.OberKategorie] = value; }
        }

        /// <summary>
        /// Sort value read from nSort. CreateKategorieFlat uses it as the position only when it is
        /// above 0.
        /// </summary>
        public int UnicornSort
        {
            get { return GetInt32((int)Columns.UnicornSort); }
            set { this[(int)Columns.UnicornSort] = value; }
        }

        /// <summary>
        /// Raw flag text. Only the exact value "Y" counts as active, both in CreateKategorieFlat
        /// and in the Count queries.
        /// </summary>
        public string Aktiv
        {
            get { return (string)this[(int)Columns.Aktiv]; }
            set { this[(int)Columns.Aktiv] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKategorie");
            RegisterColumn((int)Columns.OberKategorie, "kOberKategorie");
            RegisterColumn((int)Columns.UnicornSort, "nSort");
            RegisterColumn((int)Columns.Aktiv, "cAktiv");
        }

        #region static ((DatabaseConnector wawiDB))

        /// <summary>
        /// Wraps the given category in a root node and fills it with its whole descendant tree via
        /// AddChildren. The passed category itself is not reloaded.
        /// </summary>
        public static Node<Kategorie> GetChildrenTree(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Kategorie kategorie, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.GetChildrenTree(wawi, unicorn, shop, kategorie);
            }
            return AddChildren(wawi, unicorn, shop, new Node<Kategorie>(kategorie), shopSettings);
        }

        /// <summary>
        /// Works depth-first: each direct child of node.Value.WawiId is built flat (no parent
        /// chain, no child count), attached, then filled by a recursive call. The call returns once
        /// every branch reaches a category with no children. Each level repeats the version query,
        /// and inactive children are included because no Aktiv filter is applied. The recursion
        /// relies on the parent links forming a tree.
        /// </summary>
        public static Node<Kategorie> AddChildren(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Node<Kategorie> node, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.AddChildren(wawi, unicorn, shop, node);
            }
            List<TKategorie> children = new List<TKategorie>();
            // Both branches yield TKategorie rows. The view rows are converted by ToTKategorie so
            // the loop below does not depend on the source.
            if (shopSettings.UseKategorieSort)
                wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.OberKategorie, node.Value.WawiId).Execute().ForEach((VKategorieStruktur vKat) =>
                {
                    children.Add(vKat.ToTKategorie());
                });
            else
                children = wawi.Select<TKategorie>().Where(Columns.OberKategorie, node.Value.WawiId).Execute();
            foreach (TKategorie child in children)
            {
                Node<Kategorie> subnode = new Node<Kategorie>(child.CreateKategorieFlat(wawi, unicorn, shop, shopSettings));
                node.Children.Add(subnode);
                AddChildren(wawi, unicorn, shop, subnode, shopSettings);
            }
            return node;
        }

        /// <summary>
        /// Returns the direct children of kategorie as flat Kategorie objects, active or not, in
        /// the order the query returns them. The list is empty when there are none.
        /// </summary>
        public static List<Kategorie> GetChildren(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Kategorie kategorie, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.GetChildren(wawi, unicorn, shop, kategorie);
            }
            if (shopSettings.UseKategorieSort)
            {
                List<TKategorie> childList = new List<TKategorie>();
                wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.OberKategorie, kategorie.WawiId).Execute().ForEach((VKategorieStruktur vKat) =>
                {
                    childList.Add(vKat.ToTKategorie());
                });
                return childList.Map((tKategorie) => tKategorie.CreateKategorieFlat(wawi, unicorn, shop, shopSettings));
            }
            return wawi.Select<TKategorie>().Where(Columns.OberKategorie, kategorie.WawiId).Execute().Map((tKategorie) => tKategorie.CreateKategorieFlat(wawi, unicorn, shop, shopSettings));
        }

        /// <summary>
        /// Top-level categories are those whose parent id is 0. They are built flat, as in
        /// GetChildren.
        /// </summary>
        public static List<Kategorie> GetRootKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.GetRootKategorien(wawi, unicorn, shop);
            }
            if (shopSettings.UseKategorieSort)
            {
                List<TKategorie> children = new List<TKategorie>();
                wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.OberKategorie, 0).Execute().ForEach((VKategorieStruktur vKat) =>
                {
                    children.Add(vKat.ToTKategorie());
                });
                return children.Map((tKategorie) => tKategorie.CreateKategorieFlat(wawi, unicorn, shop, shopSettings));
            }
            return wawi.Select<TKategorie>().Where(Columns.OberKategorie, 0).Execute().Map((tKategorie) => tKategorie.CreateKategorieFlat(wawi, unicorn, shop, shopSettings));
        }

        /// <summary>
        /// Runs one TArtikel lookup per link row. Links whose article row does not exist are
        /// skipped, and each result carries only its WawiId.
        /// </summary>
        public static List<Artikel> GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Kategorie kategorie)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.GetArtikel(wawi, unicorn, shop, kategorie);
            }
            List<Artikel> artikel = new List<Artikel>();
            foreach (TKategorieartikel tArtikel in wawi.Select<TKategorieartikel>().Where(TKategorieartikel.Columns.Kategorie, kategorie.WawiId).Execute())
            {
                TArtikel metaA = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, tArtikel.Artikel).ExecuteFirst();
                if (metaA != null)
                    artikel.Add(new Artikel() { WawiId = metaA.Id });
            }
            return artikel;
        }

        /// <summary>
        /// Copies the categories linked to parent onto artikel, building each one with
        /// CreateKategorie. A category already present is skipped by id: if artikel holds category
        /// 5 and parent links 5 and 7, only 7 is added.
        /// </summary>
        public static void AddKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, UShop shop, Artikel parent, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                TKategorie2.AddKategorien(wawi, unicorn, artikel, shop, parent);
                return;
            }
            foreach (TKategorieartikel kategorieARtikel in wawi.Select<TKategorieartikel>().Where(TKategorieartikel.Columns.Artikel, parent.WawiId).Execute())
            {
                TKategorie tKategorie = null;
                if (shopSettings.UseKategorieSort)
                {
                    // When no view row matches, calling ToTKategorie on the result throws. The
                    // empty catch turns that, or any query failure, into a null row that the check
                    // below skips.
                    try { tKategorie = wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.ID, kategorieARtikel.Kategorie).ExecuteFirst().ToTKategorie(); }
                    catch { }
                }
                else
                    tKategorie = wawi.Select<TKategorie>().Where(Columns.ID, kategorieARtikel.Kategorie).ExecuteFirst();
                if (tKategorie != null && artikel.Kategorien.All(k => k.WawiId != tKategorie.Id))
                {
                    Kategorie kategorie = tKategorie.CreateKategorie(wawi, unicorn, shop, shopSettings);
                    artikel.Kategorien.Add(kategorie);
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but reads artikel's own category links. Repeated calls add
        /// no duplicates because of the id check.
        /// </summary>
        public static void AddKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, UShop shop, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                TKategorie2.AddKategorien(wawi, unicorn, artikel, shop);
                return;
            }
            foreach (TKategorieartikel kategorieARtikel in wawi.Select<TKategorieartikel>().Where(TKategorieartikel.Columns.Artikel, artikel.WawiId).Execute())
            {
                TKategorie tKategorie = null;
                if (shopSettings.UseKategorieSort)
                {
                    try { tKategorie = wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.ID, kategorieARtikel.Kategorie).ExecuteFirst().ToTKategorie(); }
                    catch { }
                }
                else
                    tKategorie = wawi.Select<TKategorie>().Where(Columns.ID, kategorieARtikel.Kategorie).ExecuteFirst();
                if (tKategorie != null && artikel.Kategorien.All(k => k.WawiId != tKategorie.Id))
                {
                    Kategorie kategorie = tKategorie.CreateKategorie(wawi, unicorn, shop, shopSettings);
                    artikel.Kategorien.Add(kategorie);
                }
            }
        }

        /// <summary>
        /// Returns the parent of category wawiId, not the category itself, with its OberKategorie
        /// filled by recursion up to the top. Example: with 3 under 2 under 1 and 1 at the top,
        /// LoadOberkat(3) builds 2 and sets its parent to LoadOberkat(2), which builds 1 with
        /// parent LoadOberkat(1) = null. The result is 2 -&gt; 1. Returns null when wawiId is not
        /// found, when its parent is 0, or when its parent row is missing, in which case a warning
        /// is logged.
        /// </summary>
        public static Kategorie LoadOberkat(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, long wawiId, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.LoadOberkat(wawi, unicorn, shop, wawiId);
            }
            TKategorie tKategorie = null;
            if (shopSettings.UseKategorieSort)
            {
                try { tKategorie = wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.ID, wawiId).ExecuteFirst().ToTKategorie(); } catch { }
            }
            else
                tKategorie = wawi.Select<TKategorie>().Where(Columns.ID, wawiId).ExecuteFirst();

            if (tKategorie != null)
            {
                if (tKategorie.OberKategorie > 0)
                {
                    TKategorie oberKat = null;
                    if (shopSettings.UseKategorieSort)
                    {
                        try { oberKat = wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.ID, tKategorie.OberKategorie).ExecuteFirst().ToTKategorie(); }
                        catch { }
                    }
                    else
                        oberKat = wawi.Select<TKategorie>().Where(Columns.ID, tKategorie.OberKategorie).ExecuteFirst();
                    if (oberKat == null)
                        Log.Warning(string.Format("Oberkategorie {0} for Kategorie {1} does not exist", tKategorie.OberKategorie, tKategorie.Id));
                    else
                    {
                        Kategorie kategorie = oberKat.CreateKategorie(wawi, unicorn, shop, shopSettings);
                        // Replaces the parent chain that CreateKategorie already set with one
                        // built through this static method.
                        kategorie.OberKategorie = LoadOberkat(wawi, unicorn, shop, kategorie.WawiId, shopSettings);
                        return kategorie;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds this row's parent with CreateKategorie, which calls this method on the parent in
        /// turn. That builds the whole chain up to a category with parent 0. A missing parent row
        /// logs a warning and ends the chain with null.
        /// </summary>
        private Kategorie LoadOberkat(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            if (OberKategorie > 0)
            {
                TKategorie oberKat = null;
                if (shopSettings.UseKategorieSort)
                {
                    try { oberKat = wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.ID, OberKategorie).ExecuteFirst().ToTKategorie(); }
                    catch { }
                }
                else
                    oberKat = wawi.Select<TKategorie>().Where(Columns.ID, OberKategorie).ExecuteFirst();
                if (oberKat == null)
                    Log.Warning(string.Format("Oberkategorie {0} for Kategorie {1} does not exist", OberKategorie, Id));
                else
                    return oberKat.CreateKategorie(wawi, unicorn, shop, shopSettings);
            }
            return null;
        }

        /// <summary>
        /// Full build: the flat values, the parent chain, and SubCategoryCount from
        /// CountOnlySubcategories, which counts only active direct children.
        /// </summary>
        public Kategorie CreateKategorie(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            Kategorie kategorie = CreateKategorieFlat(wawi, unicorn, shop, shopSettings);
            kategorie.OberKategorie = LoadOberkat(wawi, unicorn, shop, shopSettings);
            kategorie.SubCategoryCount = CountOnlySubcategories(wawi, shop, kategorie, shopSettings);
            return kategorie;
        }

        /// <summary>
        /// A category with no OberKategorie is treated as the top level. Its SubCategories become
        /// the list of root categories rather than the result of a query for its own children.
        /// </summary>
        public static void LoadSubcategories(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Kategorie kategorie, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                TKategorie2.LoadSubcategories(wawi, unicorn, shop, kategorie);
                return;
            }
            kategorie.SubCategories = (kategorie.OberKategorie == null) ? GetRootKategorien(wawi, unicorn, shop, shopSettings) : GetChildren(wawi, unicorn, shop, kategorie, shopSettings);
        }

        /// <summary>
        /// Reads nSort from the structure view for this row. Returns -1 when no row matches or when
        /// the query throws, and the throw is logged.
        /// </summary>
        private int GetSort(DatabaseConnector wawi)
        {
            try
            {
                VKategorieStruktur vKategorie = wawi.Select<VKategorieStruktur>().Where(VKategorieStruktur.Columns.ID, Id).ExecuteFirst();
                if (vKategorie != null)
                    return vKategorie.UnicornSort;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return -1;
        }

        /// <summary>
        /// Builds a Kategorie without parent or child count. Position falls back to Id when nSort
        /// is not positive: nSort 0 with Id 42 gives 42, and nSort 3 gives 3. Text comes from the
        /// first TKategorieSprache row for this id, with no language filter. When no such row
        /// exists, the text fields stay unset.
        /// </summary>
        private Kategorie CreateKategorieFlat(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            Marketplaces marketplace = shop.Marketplace;
            Kategorie kategorie = new Kategorie(TKategorieAttribut.GetAttributes(wawi, marketplace, this)) { WawiId = Id, KategoriePosition = UnicornSort > 0 ? UnicornSort : (int)Id };
            TKategorieSprache tKategorieSprache = wawi.Select<TKategorieSprache>().Where(TKategorieSprache.Columns.Kategorie, Id).ExecuteFirst();
            if (tKategorieSprache != null)
            {
                kategorie.MultiName.ValueWawi = tKategorieSprache.Name;
                kategorie.MultiBeschreibung.ValueWawi = tKategorieSprache.Beschreibung;
                // A failure while copying the meta fields is logged, and name and description stay
                // in place.
                try
                {
                    if (!shopSettings.NoMeta)
                    {
                        kategorie.MultiMetaTitle.ValueWawi = tKategorieSprache.TitleTag;
                        kategorie.MultiMetaKeywords.ValueWawi = tKategorieSprache.MetaKeywords;
                        kategorie.MultiMetaDesc.ValueWawi = tKategorieSprache.MetaDescription;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }

            // Null, or any text other than "Y", gives false.
            kategorie.MultiAktiv.ValueWawi = (Aktiv != null && Aktiv == "Y");
            // Per-shop settings from the unicorn database are applied after the Wawi values are
            // set.
            SettingsConnector.LoadSettings(unicorn, shop, kategorie).Apply(kategorie);
            return kategorie;
        }

        /// <summary>
        /// Counts active children. A category without OberKategorie counts as the top level, so the
        /// result is the number of active root categories (parent 0). Only the building of the view
        /// query sits in the try: if that throws, action stays null and the result is 0. Errors
        /// from ExecuteInt64 propagate.
        /// </summary>
        public static long CountSubcategories(DatabaseConnector wawi, UShop shop, Kategorie kategorie, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.CountSubcategories(wawi, kategorie);
            }
            if (kategorie.OberKategorie == null)
            {
                AggregateAction action = null;
                if (shopSettings.UseKategorieSort)
                {
                    try
                    {
                        action = wawi.AggregateFunction<VKategorieStruktur>().Count(VKategorieStruktur.Columns.ID).Where(VKategorieStruktur.Columns.OberKategorie, 0).Where(VKategorieStruktur.Columns.Aktiv, "Y");
                    }
                    catch { }
                }
                else
                    action = wawi.AggregateFunction<TKategorie>().Count(Columns.ID).Where(Columns.OberKategorie, 0).Where(Columns.Aktiv, "Y");
                return action?.ExecuteInt64() ?? 0;
            }
            else
            {
                AggregateAction action = null;
                if (shopSettings.UseKategorieSort)
                {
                    try
                    {
                        action = wawi.AggregateFunction<VKategorieStruktur>().Count(VKategorieStruktur.Columns.ID).Where(VKategorieStruktur.Columns.OberKategorie, kategorie.WawiId).Where(VKategorieStruktur.Columns.Aktiv, "Y");
                    }
                    catch { }
                }
                else
                    action = wawi.AggregateFunction<TKategorie>().Count(Columns.ID).Where(Columns.OberKategorie, kategorie.WawiId).Where(Columns.Aktiv, "Y");
                return action?.ExecuteInt64() ?? 0;
            }
        }

        /// <summary>
        /// Works like CountSubcategories but has no top-level case. Past the version check, it
        /// counts active categories whose parent is kategorie.WawiId, even when kategorie has no
        /// OberKategorie.
        /// </summary>
        public static long CountOnlySubcategories(DatabaseConnector wawi, UShop shop, Kategorie kategorie, ShopSettings shopSettings)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return TKategorie2.CountOnlySubcategories(wawi, kategorie);
            }
            AggregateAction action = null;
            if (shopSettings.UseKategorieSort)
            {
                try
                {
                    action = wawi.AggregateFunction<VKategorieStruktur>().Count(VKategorieStruktur.Columns.ID).Where(VKategorieStruktur.Columns.OberKategorie, kategorie.WawiId).Where(VKategorieStruktur.Columns.Aktiv, "Y");
                }
                catch { }
            }
            else
                action = wawi.AggregateFunction<TKategorie>().Count(Columns.ID).Where(Columns.OberKategorie, kategorie.WawiId).Where(Columns.Aktiv, "Y");
            return action?.ExecuteInt64() ?? 0;
        }

        /// <summary>
        /// Ids of 0 or below return false without a query. Otherwise the check reads tkategorie
        /// directly.
        /// </summary>
        public static bool Exists(DatabaseConnector wawi, long kategorieId)
        {
            if (kategorieId <= 0)
                return false;
            return wawi.Select<TKategorie>().Where(Columns.ID, kategorieId).ExecuteFirst() != null;
        }

        #endregion
    }
}
