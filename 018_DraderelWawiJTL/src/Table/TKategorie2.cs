/*
 * Maps rows of the tkategorie table and builds Common.Interface.Kategorie objects and category
 * trees from them. CreateKategorieFlat is the single place a row becomes a Kategorie: it fills the
 * Wawi values and marketplace attributes, then applies shop settings from the unicorn connector.
 * CreateKategorie adds the parent and an active-subcategory count on top of that, while the tree,
 * child and root helpers stay flat. Parent links run through OberKategorie, where 0 marks a root
 * category, and most helpers issue one query per row they visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKategorie2 : WawiTable
    {
        public TKategorie2()
            : base(typeof (Columns))
        {
        }

        #region Abstract Stuff

        public override string TableName
        {
            get { return "tkategorie"; }
        }

        public enum Columns
        {
            ID,
            Name,
            Beschreibung,
            OberKategorie,
            Inet,
            Aktiv,
            DelInet,
            Sort,
            Seo
        }

        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }

            set { this[(int) Columns.Name] = value; }
        }

        public string Beschreibung
        {
            get { return (string) this[(int) Columns.Beschreibung]; }

            set { this[(int) Columns.Beschreibung] = value; }
        }

        /// <summary>
        /// Holds the parent's kKategorie; 0 marks a root category in GetRootKategorien and
        /// CountSubcategories.
        /// </summary>
        public long OberKategorie
        {
            get { return GetInt64((int) Columns.OberKategorie); }

            set { this[(int) Columns.OberKategorie] = value; }
        }

        public string Inet
        {
            get { return (string) this[(int) Columns.Inet]; }

            set { this[(int) Columns.Inet] = value; }
        }

        /// <summary>
        /// Stored as a string; CreateKategorieFlat and the count queries treat only "Y" as active.
        /// </summary>
        public string Aktiv
        {
            get { return (string) this[(int) Columns.Aktiv]; }

            set { this[(int) Columns.Aktiv] = value; }
        }

        public string DelInet
        {
            get { return (string) this[(int) Columns.DelInet]; }

            set { this[(int) Columns.DelInet] = value; }
        }

        public int Sort
        {
            get { return GetInt32((int) Columns.Sort); }

            set { this[(int) Columns.Sort] = value; }
        }

        public string Seo
        {
            get { return (string) this[(int) Columns.Seo]; }

            set { this[(int) Columns.Seo] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kKategorie");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int) Columns.OberKategorie, "kOberKategorie");
            RegisterColumn((int) Columns.Inet, "cInet");
            RegisterColumn((int) Columns.Aktiv, "cAktiv");
            RegisterColumn((int) Columns.DelInet, "cDelInet");
            RegisterColumn((int) Columns.Sort, "nSort");
            RegisterColumn((int) Columns.Seo, "cSeo");
        }

        #endregion

        /// <summary>
        /// Wraps the given Kategorie in a root node and fills the whole subtree beneath it through
        /// AddChildren.
        /// </summary>
        public static Node<Kategorie> GetChildrenTree(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            Kategorie kategorie)
        {
            return AddChildren(wawi, unicorn, shop, new Node<Kategorie>(kategorie));
        }


        /// <summary>
        /// Depth-first: each child row is built flat, attached to node, then expanded by a
        /// recursive call, costing one query per visited node. There is no depth limit or visited
        /// set, so the OberKategorie links must not form a cycle. Returns the same node it was
        /// given.
        /// </summary>
        public static Node<Kategorie> AddChildren(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Node<Kategorie> node)
        {
            List<TKategorie2> tkategorien =
                wawi.Select<TKategorie2>().Where(Columns.OberKategorie, node.Value.WawiId).Execute();

            foreach (var tKategorie2 in tkategorien)
            {
                Node<Kategorie> tempNode = new Node<Kategorie>(tKategorie2.CreateKategorieFlat(wawi, unicorn, shop));
                node.Children.Add(tempNode);
                AddChildren(wawi, unicorn, shop, tempNode);
            }

            return node;
        }

        /// <summary>
        /// Returns only direct children, built flat, so their OberKategorie and SubCategoryCount
        /// stay unset.
        /// </summary>
        public static List<Kategorie> GetChildren(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            Kategorie kategorie)
        {
            return wawi.Select<TKategorie2>().Where(Columns.OberKategorie, kategorie.WawiId).Execute()
                .Map(tKategorie => tKategorie.CreateKategorieFlat(wawi, unicorn, shop));
        }

        /// <summary>
        /// Root categories are those whose OberKategorie is 0; inactive ones are included because
        /// Aktiv is not filtered here.
        /// </summary>
        public static List<Kategorie> GetRootKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop)
        {
            return wawi.Select<TKategorie2>().Where(Columns.OberKategorie, 0).Execute()
                .Map(tKategorie => tKategorie.CreateKategorieFlat(wawi, unicorn, shop));
        }

        /// <summary>
        /// Follows each tkategorieartikel link to NewTable.TArtikel with one query per link; links
        /// whose article row is missing are skipped, and each result carries only its WawiId.
        /// </summary>
        public static List<Artikel> GetArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            Kategorie kategorie)
        {
            List<Artikel> artikel = new List<Artikel>();
            List<TKategorieartikel> artkat =
                wawi.Select<TKategorieartikel>().Where(TKategorieartikel.Columns.Kategorie, kategorie.WawiId).Execute();
            foreach (var tKategorieartikel in artkat)
            {
                NewTable.TArtikel tArtikel = wawi.Select<NewTable.TArtikel>().Where(NewTable.TArtikel.Columns.ID, tKategorieartikel.Artikel).ExecuteFirst();
                if (tArtikel != null)
                {
                    artikel.Add(new Artikel
                    {
                        WawiId = tArtikel.Id
                    });
                }                        
            }
            return artikel;
        }

        /// <summary>
        /// Reads the category links of parent but adds the categories to artikel, skipping any
        /// whose WawiId artikel already holds; added categories are full CreateKategorie results
        /// with parent chain and count.
        /// </summary>
        public static void AddKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, UShop shop,
            Artikel parent)
        {
            var katArt =
                wawi.Select<TKategorieartikel>()
                    .Where(TKategorieartikel.Columns.Artikel, parent.WawiId)
                    .Execute();

            foreach (var kat in katArt)
            {
                var tKategorie = wawi.Select<TKategorie2>().Where(Columns.ID, kat.Kategorie).ExecuteFirst();

                if (tKategorie != null &&
                    artikel.Kategorien.All(k => k.WawiId != tKategorie.Id))
                {
                    var kategorie = tKategorie.CreateKategorie(wawi, unicorn, shop);

                    artikel.Kategorien.Add(kategorie);
                }
            }
        }
        /// <summary>
        /// Same as the overload above, but reads artikel's own category links.
        /// </summary>
        public static void AddKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, UShop shop)
        {
            var katArt =
                wawi.Select<TKategorieartikel>()
                    .Where(TKategorieartikel.Columns.Artikel, artikel.WawiId)
                    .Execute();

            foreach (var kat in katArt)
            {
                var tKategorie = wawi.Select<TKategorie2>().Where(Columns.ID, kat.Kategorie).ExecuteFirst();

                if (tKategorie != null &&
                    artikel.Kategorien.All(k => k.WawiId != tKategorie.Id))
                {
                    var kategorie = tKategorie.CreateKategorie(wawi, unicorn, shop);

                    artikel.Kategorien.Add(kategorie);
                }
            }
        }

        /// <summary>
        /// Returns the parent of the category with the given WawiId, or null when that category is
        /// missing, is a root (OberKategorie 0 or less) or its parent row is missing; only the last
        /// case logs a warning.
        /// </summary>
        public static Kategorie LoadOberkat(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            var tkat = wawi.Select<TKategorie2>().Where(Columns.ID, wawiId).ExecuteFirst();
            if (tkat != null && tkat.OberKategorie > 0)
            {
                var tOberKat = wawi.Select<TKategorie2>().Where(Columns.ID, tkat.OberKategorie).ExecuteFirst();
                if (tOberKat != null)
                {
                    return tOberKat.CreateKategorie(wawi, unicorn, shop);
                }
                Log.Warning(String.Format("Oberkategorie {0} for Kategorie {1} does not exist", tkat.OberKategorie, tkat.Id));
            }
            return null;
        }

        /// <summary>
        /// Instance form of the lookup above; because it calls CreateKategorie on the parent,
        /// building one category builds every ancestor up to the root. Example: category 5 under 3
        /// under 0 yields 5 with OberKategorie 3, whose own OberKategorie is null.
        /// </summary>
        private Kategorie LoadOberkat(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop)
        {
            if (OberKategorie > 0)
            {
                var tkat = wawi.Select<TKategorie2>().Where(Columns.ID, OberKategorie).ExecuteFirst();
                if (tkat != null)
                {
                    return tkat.CreateKategorie(wawi, unicorn, shop);
                }
                Log.Warning(String.Format("Oberkategorie {0} for Kategorie {1} does not exist", OberKategorie, Id));
            }
            return null;
        } 

        public Kategorie CreateKategorie(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop)
        {
            Kategorie kategorie = CreateKategorieFlat(wawi, unicorn, shop);
            kategorie.OberKategorie = LoadOberkat(wawi, unicorn, shop);
            // Counts active direct children by this category's WawiId, root categories included.
            kategorie.SubCategoryCount = CountOnlySubcategories(wawi, kategorie);

            return kategorie;
        }

        /// <summary>
        /// A Kategorie with no OberKategorie gets the list of all root categories rather than a
        /// query on its own WawiId; any other gets its direct children. Both lists are built flat.
        /// </summary>
        public static void LoadSubcategories(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Kategorie kategorie)
        {
            if (kategorie.OberKategorie == null)
            {
                kategorie.SubCategories = GetRootKategorien(wawi, unicorn, shop);
            }
            else
            {
                kategorie.SubCategories = GetChildren(wawi, unicorn, shop, kategorie);
            }
        }

        private Kategorie CreateKategorieFlat(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop)
        {
            Marketplaces mp = shop.Marketplace;
            // Attributes come from TKategorieAttribute for the shop's marketplace.
            // KategoriePosition uses Sort when positive, else the Id cast to int: Sort 7 gives 7,
            // Sort 0 with Id 42 gives 42.
            var kategorie =
                new Kategorie(TKategorieAttribute.GetAttributes(wawi, mp, this))
                {
                    WawiId = Id,
                    KategoriePosition = Sort > 0 ? Sort : (int) Id
                };

            kategorie.MultiName.ValueWawi = Name;
            kategorie.MultiBeschreibung.ValueWawi = Beschreibung;
            // Seo is written into MultiMetaTitle.
            kategorie.MultiMetaTitle.ValueWawi = Seo;
            // Only the exact string "Y" counts as active; null, "N" or "y" give false.
            kategorie.MultiAktiv.ValueWawi = Aktiv != null && Aktiv == "Y";

            // The settings loaded for this shop and category are applied after the Wawi values are
            // set, so Apply sees them already filled.
            var language = unicorn.LoadSettings(shop, kategorie);

            language.Apply(kategorie);

            return kategorie;
        }

        /// <summary>
        /// For a Kategorie without OberKategorie it counts active root categories; otherwise it
        /// counts active children of its WawiId, as CountOnlySubcategories does.
        /// </summary>
        public static long CountSubcategories(DatabaseConnector wawi, Kategorie kategorie)
        {
            if (kategorie.OberKategorie == null)
            {
                return wawi.AggregateFunction<TKategorie2>(0)
                    .Count(Columns.ID)
                    .Where(Columns.OberKategorie, 0)
                    .Where(Columns.Aktiv, "Y")
                    .ExecuteInt64();
            }


            return wawi.AggregateFunction<TKategorie2>(0)
                .Count(Columns.ID)
                .Where(Columns.OberKategorie, kategorie.WawiId)
                .Where(Columns.Aktiv, "Y")
                .ExecuteInt64();
        }

        public static long CountOnlySubcategories(DatabaseConnector wawi, Kategorie kategorie)
        {
            return wawi.AggregateFunction<TKategorie2>(0)
                .Count(Columns.ID)
                .Where(Columns.OberKategorie, kategorie.WawiId)
                .Where(Columns.Aktiv, "Y")
                .ExecuteInt64();
        }
    }
}
