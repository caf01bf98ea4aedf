/*
 * Maps rows of tArtikelShop, which link an article key to a shop key and carry two flag columns,
 * and lists the shops an article is assigned to. GetShops selects the link rows for one article
 * whose DelInet is 'N' or whose Inet is 'Y'. It then looks up each row's shop through TShop and
 * returns that shop's key and name.
 */
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TArtikelShop : WawiTable
    {
        /// <summary>
        /// Ordinals must stay in step with the indices passed to RegisterColumn; there is no ID
        /// member because HasId is false.
        /// </summary>
        public enum Columns
        {
            Artikel = 0,
            Shop,
            Inet,
            DelInet
        }

        public TArtikelShop() : base(typeof (Columns))
        {
        }

        public override bool HasId => false;
        public override string TableName => "tArtikelShop";

        public long Artikel
        {
            get
            {
                return GetInt64((int) Columns.Artikel);
            }
            set
            {
                this[(int) Columns.Artikel] = value;
            }
        }

        public long Shop
        {
            get
            {
                return GetInt64((int) Columns.Shop);
            }
            set
            {
                this[(int) Columns.Shop] = value;
            }
        }

        public string Inet
        {
            get
            {
                return this[(int) Columns.Inet];
            }
            set
            {
                this[(int) Columns.Inet] = value;
            }
        }

        public string DelInet
        {
            get
            {
                return this[(int) Columns.DelInet];
            }
            set
            {
                this[(int) Columns.DelInet] = value;
            }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Artikel,"kArtikel");
            RegisterColumn((int) Columns.Shop,"kShop");
            RegisterColumn((int) Columns.Inet,"cInet");
            RegisterColumn((int) Columns.DelInet,"cDelInet");
        }

        public static List<WawiShop> GetShops(DatabaseConnector wawi, Artikel artikel)
        {
            List<WawiShop> shops = new List<WawiShop>();
            
            // The two WhereRaw fragments together form one parenthesised condition, (DelInet = 'N'
            // OR Inet = 'Y'), which is ANDed with the article filter. Opening the parenthesis in
            // the first fragment and closing it in the second keeps the OR from escaping the
            // article match.
            foreach (TArtikelShop artikelShop in wawi.Select<TArtikelShop>().Where(Columns.Artikel, artikel.WawiId).WhereRaw("AND (", Columns.DelInet, " = 'N'").WhereRaw("OR", Columns.Inet, " = 'Y')").Execute())
            {
                // One TShop query runs per link row. A link whose shop row is not found adds
                // nothing, and two link rows for the same shop add that shop twice.
                TShop shop = wawi.Select<TShop>().Where(TShop.Columns.ID, artikelShop.Shop).ExecuteFirst();

                if (shop != null)
                {
                    shops.Add(new WawiShop() { WawiId = artikelShop.Shop, Name = shop.Name });
                }
            }

            return shops;
        }
    }
}
