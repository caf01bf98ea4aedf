using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Log = Draderel.Common.Logging.Log;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Image of an article on one platform (tArtikelbildPlattform); the picture itself is the
    /// tBild row named by Bild.
    /// </summary>
    public sealed class TArtikelbildPlattform : WawiTable
    {
        public enum Columns
        {
            Id, Artikel, Bild, Plattform, Shop, Nr, Inet
        }

        public TArtikelbildPlattform() : base(typeof(Columns)) {}

        public override string TableName => "tArtikelbildPlattform";

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }
        public int Bild {
            get => GetInt32((int) Columns.Bild);
            set => this[(int) Columns.Bild] = value;
        }
        public int Plattform {
            get => GetInt32((int) Columns.Plattform);
            set => this[(int) Columns.Plattform] = value;
        }
        public int Shop {
            get => GetInt32((int) Columns.Shop);
            set => this[(int) Columns.Shop] = value;
        }
        public int Nr {
            get => GetInt32((int) Columns.Nr);
            set => this[(int) Columns.Nr] = value;
        }
        public byte Inet {
            get => GetByte((int) Columns.Inet);
            set => this[(int) Columns.Inet] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Id, "kArtikelbildPlattform");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Bild, "kBild");
            RegisterColumn((int) Columns.Plattform, "kPlattform");
            RegisterColumn((int) Columns.Shop, "kShop");
            RegisterColumn((int) Columns.Nr, "nNr");
            RegisterColumn((int) Columns.Inet, "nInet");
        }

        /// <summary>
        /// Adds the images the article has on the platform, in the order of nNr, to ArtikelBilder
        /// the way TEigenschaftWertPict.AddImages does; an image without a tBild row is skipped.
        /// </summary>
        public static void AddImages(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, ArtikelBase artikel, int plattform)
        {
            if (artikel.ArtikelBilder == null)
            {
                artikel.ArtikelBilder = new List<ArtikelBild>();
            }
            var now = DateTime.Now;
            var bilder = wawi.Select<TArtikelbildPlattform>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Plattform, plattform)
                .OrderBy(Columns.Nr)
                .Execute();
            foreach (var bild in bilder)
            {
                var bildData = wawi.Select<TBild>().Where(TBild.Columns.Id, bild.Bild).ExecuteFirst();
                if (bildData == null)
                    continue;

                var newBild = new ArtikelBild
                {
                    WawiId = bild.Id,
                    ArtikelWawiId = artikel.WawiId,
                    Sort = bild.Nr,
                    TimeStamp = now,
                    AutoVisible = true,
                    Size = bildData.Dateigroesse,
                    Hash = bildData.Hash,
                    LastChange = bildData.Aenderung,
                    Source = artikel is VakoArtikel ? ArtikelBildSource.VakoArtikel : ArtikelBildSource.Artikel
                };
                try
                {
                    newBild.Url = UStorage.GetUrl(unicorn, bildData.Hash);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
                artikel.ArtikelBilder.Add(newBild);
            }
        }

        /// <summary>
        /// Marks every image of the platform that is not yet online as uploaded (nInet = 1).
        /// </summary>
        public static void SetUploadCompleted(DatabaseConnector wawi, int plattform)
        {
            foreach (var bild in wawi.Select<TArtikelbildPlattform>().Where(Columns.Plattform, plattform).Where(Columns.Inet, 0).Execute())
            {
                bild.Inet = 1;
                wawi.Update(bild).Execute();
            }
        }
    }
}
