/*
 * Maps the tKategorieAttribute table and turns a category's attribute rows into a lookup for one
 * marketplace. GetAttributes narrows rows in SQL by category and name prefix, then filters again
 * in memory by splitting each name into prefix, marketplace and attribute segments.
 */
namespace Draderel.Wawi.JTL.Table
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Draderel.Common.Database;
    using Draderel.Common.Interface;
    using Draderel.Utils;

    public sealed class TKategorieAttribute : WawiTable
    {
        public TKategorieAttribute()
            : base(typeof(Columns))
        {
        }

        #region Abstract Stuff

        public override string TableName { get { return "tKategorieAttribute"; } }

        public enum Columns
        {
            ID,

            Kategorie,

            Name,

            Value
        }

        public int Kategorie { get { return this.GetInt32((int)Columns.Kategorie); } set { this[(int)Columns.Kategorie] = value; } }

        public string Name { get { return (string)this[(int)Columns.Name]; } set { this[(int)Columns.Name] = value; } }

        public string Value { get { return (string)this[(int)Columns.Value]; } set { this[(int)Columns.Value] = value; } }

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kKategorieAttribute");
            this.RegisterColumn((int)Columns.Kategorie, "kKategorie");
            this.RegisterColumn((int)Columns.Name, "cName");
            this.RegisterColumn((int)Columns.Value, "cValue");
        }

        #endregion

        /// <summary>
        /// Get the Attributes of a Category
        /// </summary>
        /// <param name="wawi">DatabaseConnectore pointing to JTL-Wawi </param>
        /// <param name="marketplace">The Marketplace to get the Attribtues for</param>
        /// <param name="tKategorie">The Category to get the Attributes for</param>
        /// <returns>A Dictionary containing all Attributes, the keys are in the format "marketplace:attrName"</returns>
        public static Dictionary<String, String> GetAttributes(DatabaseConnector wawi, Marketplaces marketplace, TKategorie2 tKategorie)
        {
            // The key is only the attribute segment, not the marketplace; when several rows give
            // the same key, the last one read wins.
            Dictionary<String, String> retval = new Dictionary<string, string>();

            // The grouped LIKE conditions keep names starting with unicorn or draderel; the
            // "unicorn 2" prefix also passes the first pattern, and exact prefixes are checked
            // below.
            List<TKategorieAttribute> all = wawi.Select<TKategorieAttribute>().Where(Columns.Kategorie, tKategorie.Id).Where("AND (", Columns.Name, "LIKE", "unicorn%").Where("OR", Columns.Name, "LIKE", "draderel%", ")").Execute();


            if (all != null)
            {
                foreach (var tArtikelAttribut in all)
                {
                    if (tArtikelAttribut.Name.HasContent())
                    {
                        // Empty segments are dropped, so "unicorn||M|Color" still splits into
                        // three parts.
                        string[] parts = tArtikelAttribut.Name.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        // Names with fewer or more than three non-empty segments are ignored.
                        if (parts.Length == 3)
                        {
                            // Accepted prefixes, after trim and lowercasing, are "unicorn",
                            // "draderel" and "unicorn 2".
                            if (parts[0].Trim().ToLower().Equals("unicorn") || parts[0].Trim().ToLower().Equals("draderel") || parts[0].Trim().ToLower().Equals("unicorn 2"))
                            {
                                // Compares the middle segment with the marketplace enum's
                                // ToString(), both lowercased, the segment also trimmed.
                                if (parts[1].Trim().ToLower().Equals(marketplace.ToString().ToLower()))
                                {
                                    String name = parts[2].Trim().ToLower();
                                    // The value is trimmed and lowercased too: "Unicorn | M |
                                    // Color" with value " Red " gives key "color" and value "red"
                                    // when the marketplace prints as M.
                                    String value = tArtikelAttribut.Value.Trim().ToLower();

                                    retval[name] = value;
                                }
                            }
                        }
                    }
                }
            }

            return retval;
        }
    }
}
