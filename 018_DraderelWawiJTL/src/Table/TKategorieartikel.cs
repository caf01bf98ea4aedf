/*
 * Maps the tkategorieartikel link table between articles and categories, and resolves a category's
 * linked articles into UArtikel records. GetAllFromKatId reads the links through a Wawi connector
 * obtained via DoWithWawi, then looks up each article through the unicorn connector.
 */
using Draderel.Utils;
using Draderel.Common;
using Draderel.Common.Interface;
using System.Collections.Generic;
using System.Linq;
using System;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKategorieartikel : WawiTable
    {
        public TKategorieartikel() : base(typeof (Columns))
        {
            
        }

        #region Abstract Stuff

        public override string TableName { get { return "tkategorieartikel"; } }

        public enum Columns { ID, Artikel, Kategorie }

        public long Artikel
        {
            get
            {
                return GetInt64((int) Columns.Artikel);
            }
            set
            {
                this[(int)Columns.Artikel] = value;
            }
        }

        public long Kategorie
        {
            get
            {
                return GetInt64((int) Columns.Kategorie);
            }
            set
            {
                this[(int)Columns.Kategorie] = value;
            }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKategorieArtikel");
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.Kategorie, "kKategorie");
        }

        #endregion

        public static List<UArtikel> GetAllFromKatId(DatabaseConnector unicorn, Kategorie kategorie, UShop shop)
        {
            List<UArtikel> uartikel = new List<UArtikel>();
            List<TKategorieartikel> tkata = new List<TKategorieartikel>();
            // The query runs inside the callback and writes the captured tkata; if it throws, the
            // warning is logged and the empty list is kept, so the method returns an empty result
            // instead of failing.
            try
            {
                DatabaseConnector.DoWithWawi(unicorn, shop, delegate(DatabaseConnector wawi)
                {
                     tkata = wawi.Select<TKategorieartikel>().Where(TKategorieartikel.Columns.Kategorie, kategorie.WawiId).Execute();
                });
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
            foreach (TKategorieartikel katart in tkata)
            {
                try
                {
                    // Looks up by a new Artikel carrying only the WawiId from the link.
                    UArtikel ua = UArtikel.GetFromWawiId(unicorn, shop,
                        new Artikel { WawiId = katart.Artikel });

                    // Null results are skipped and duplicates by WawiArtId are dropped, keeping
                    // the first; the check scans the whole list each time.
                    if (ua != null && uartikel.All(uA => uA.WawiArtId != ua.WawiArtId))
                    {
                        uartikel.Add(ua);
                    }
                }
                catch (Exception e)
                {
                    // A failing lookup is logged and only that link is skipped; the loop
                    // continues.
                    Log.Warning(e);
                }
            }
            return uartikel;
        }
    }
}
