using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Link of an article to a characteristic value (tArtikelMerkmal); the table has no own id.
    /// </summary>
    public sealed class TArtikelMerkmal : WawiTable
    {
        public enum Columns
        {
            Artikel, Merkmal, MerkmalWert
        }

        public TArtikelMerkmal() : base(typeof(Columns)) {}

        public override string TableName => "tArtikelMerkmal";

        public override bool HasId => false;

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }
        public int Merkmal {
            get => GetInt32((int) Columns.Merkmal);
            set => this[(int) Columns.Merkmal] = value;
        }
        public int MerkmalWert {
            get => GetInt32((int) Columns.MerkmalWert);
            set => this[(int) Columns.MerkmalWert] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Merkmal, "kMerkmal");
            RegisterColumn((int) Columns.MerkmalWert, "kMerkmalWert");
        }

        /// <summary>
        /// Adds each characteristic of the article with its value in the shop language (or the
        /// standard language) to ArtikelMerkmale; one without a name or a translated value is left out.
        /// </summary>
        public static void AddMerkmale(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            if (artikel.ArtikelMerkmale == null)
            {
                artikel.ArtikelMerkmale = new List<ArtikelAttribut>();
            }
            foreach (var tArtikelMerkmal in wawi.Select<TArtikelMerkmal>().Where(Columns.Artikel, artikel.WawiId).Execute())
            {
                var tMerkmal = wawi.Select<TMerkmal>().Where(TMerkmal.Columns.ID, tArtikelMerkmal.Merkmal).ExecuteFirst();
                var wert = TMerkmalWertSprache.GetLanguage(wawi, unicorn, shop, tArtikelMerkmal);
                if (tMerkmal == null || wert == null)
                {
                    continue;
                }
                var merkmal = tMerkmal.Convert();
                merkmal.Wert = wert.Wert;
                artikel.ArtikelMerkmale.Add(merkmal);
            }
        }
    }
}
