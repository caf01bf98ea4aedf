/*
 * Maps the tKategorieAttribut table, whose rows link a category to an attribute and a shop, and
 * turns a category's links into a handle-to-value map. GetAttributes follows each link through
 * TAttribut, then takes the first TAttributSprache row for the attribute name. It reads the text
 * value from the first TKategorieAttributSprache row of that link. CreateKategorieFlat in
 * TKategorie passes the resulting map into each new Kategorie.
 */
using System;
using System.Collections.Generic;

using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TKategorieAttribut : WawiTable
    {
        #region Columns

        public enum Columns
        {
            KategorieAttribut = 0,
            Kategorie = 1,
            Attribut = 2,
            Shop = 3
        }

        #endregion
        public TKategorieAttribut() : base(typeof(Columns)) { }

        public override string TableName { get { return "tKategorieAttribut"; } }

        public int KategorieAttribut
        {
            get { return GetInt32((int)Columns.KategorieAttribut); }
            set { this[(int)Columns.KategorieAttribut] = value; }
        }

        public int Kategorie
        {
            get { return GetInt32((int)Columns.Kategorie); }
            set { this[(int)Columns.Kategorie] = value; }
        }

        public int Attribut
        {
            get { return GetInt32((int)Columns.Attribut); }
            set { this[(int)Columns.Attribut] = value; }
        }

        public int Shop
        {
            get { return GetInt32((int)Columns.Shop); }
            set { this[(int)Columns.Shop] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.KategorieAttribut, "kKategorieAttribut");
            RegisterColumn((int)Columns.Kategorie, "kKategorie");
            RegisterColumn((int)Columns.Attribut, "kAttribut");
            RegisterColumn((int)Columns.Shop, "kShop");
        }

        #region static ((DatabaseConnector wawiDB))

        /// <summary>
        /// Collects marketplace-specific attributes as a handle-to-value map. Only attributes whose
        /// name reads "prefix|marketplace|handle", with the prefix "unicorn", "draderel" or "unicorn
        /// 2" and the marketplace matching the shop's, are taken. Empty map when none match.
        /// </summary>
        public static Dictionary<string, string> GetAttributes(DatabaseConnector wawi, Marketplaces marketplace, TKategorie tKategorie)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            // Filters only by category. The Shop column is not part of the query, so links of
            // every shop are read.
            List<TKategorieAttribut> tKategorieAttributes = wawi.Select<TKategorieAttribut>().Where(Columns.Kategorie, tKategorie.Id).Execute();
            if (tKategorieAttributes != null)
                foreach (TKategorieAttribut tKategorieAttribut in tKategorieAttributes)
                {
                    TAttribut tAttribut = wawi.Select<TAttribut>().Where(TAttribut.Columns.Id, tKategorieAttribut.Attribut).ExecuteFirst();
                    if (tAttribut != null)
                    {
                        TAttributSprache tAttributSprache = wawi.Select<TAttributSprache>().Where(TAttributSprache.Columns.Attribut, tAttribut.Id).ExecuteFirst();
                        // A quick substring test on "unicorn" or "draderel" comes before the
                        // stricter split.
                        if (tAttributSprache != null && tAttributSprache.Name != null && (tAttributSprache.Name.ToLower().Contains("unicorn") || tAttributSprache.Name.ToLower().Contains("draderel")))
                        {
                            TKategorieAttributSprache tKategorieAttributSprache = wawi.Select<TKategorieAttributSprache>().Where(TKategorieAttributSprache.Columns.KategorieAttribut, tKategorieAttribut.Id).ExecuteFirst();
                            if (tKategorieAttributSprache != null)
                            {
                                // Empty parts are dropped, so "unicorn||m|size" still yields three
                                // parts. A name with more or fewer parts is ignored.
                                string[] splitAttributSprache = tAttributSprache.Name.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                if (splitAttributSprache.Length == 3)
                                {
                                    if (splitAttributSprache[0].Trim().ToLower().Equals("unicorn") || splitAttributSprache[0].Trim().ToLower().Equals("draderel") || splitAttributSprache[0].Trim().ToLower().Equals("unicorn 2"))
                                    {
                                        // The marketplace part is trimmed and compared with the
                                        // enum's name in lower case.
                                        if (splitAttributSprache[1].Trim().ToLower().Equals(marketplace.ToString().ToLower()))
                                        {
                                            // Handle and value are trimmed and lowercased, and a
                                            // null value becomes an empty string. Example: name
                                            // "Draderel | m | Size" with value " Red ", for a
                                            // marketplace whose name lowercases to "m", gives
                                            // attributes["size"] = "red". A later link with the
                                            // same handle overwrites an earlier one.
                                            string handle = splitAttributSprache[2].Trim().ToLower();
                                            string value = (tKategorieAttributSprache.WertVarchar ?? string.Empty).Trim().ToLower();
                                            attributes[handle] = value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            return attributes;
        }

        #endregion
    }
}
