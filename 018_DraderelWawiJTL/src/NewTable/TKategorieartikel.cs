/*
 * Maps the tkategorieartikel link table, with one row per article-category pair and both ids read
 * as 64-bit values. TKategorie queries it by Artikel to collect an article's categories and by
 * Kategorie to list a category's articles.
 */
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TKategorieartikel : WawiTable
    {
        #region Columns

        public enum Columns
        {
            /// <summary>
            /// ID has no property here but is still registered, as kKategorieArtikel.
            /// </summary>
            ID = 0,
            Artikel = 1,
            Kategorie = 2,
        }

        #endregion

        public TKategorieartikel() : base(typeof(Columns)) { }

        public override string TableName { get { return "tkategorieartikel"; } }

        public long Artikel
        {
            get { return GetInt64((int)Columns.Artikel); }
            set { this[(int)Columns.Artikel] = value; }
        }

        public long Kategorie
        {
            get { return GetInt64((int)Columns.Kategorie); }
            set { this[(int)Columns.Kategorie] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKategorieArtikel");
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.Kategorie, "kKategorie");
        }
    }
}
