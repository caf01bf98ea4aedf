using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Enums;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Article image of the old schema (tArtikelBild) without the image bytes, which
    /// TArtikelBildContent loads by the same id.
    /// </summary>
    public sealed class TArtikelBild : WawiTable
    {
        public enum Columns
        {
            ID, Artikel, Nr, Size, Mod, MainArtikelBild
        }

        public TArtikelBild() : base(typeof(Columns)) {}

        public override string TableName => "tArtikelBild";

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }
        public byte Nr {
            get => GetByte((int) Columns.Nr);
            set => this[(int) Columns.Nr] = value;
        }
        public int Size {
            get => GetInt32((int) Columns.Size);
            set => this[(int) Columns.Size] = value;
        }
        public DateTime? Mod {
            get => this[(int) Columns.Mod] as DateTime?;
            set => this[(int) Columns.Mod] = value;
        }
        public int MainArtikelBild {
            get => GetInt32((int) Columns.MainArtikelBild);
            set => this[(int) Columns.MainArtikelBild] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kArtikelBild");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Nr, "nNr");
            RegisterColumn((int) Columns.Size, "nSize");
            RegisterColumn((int) Columns.Mod, "dMod");
            RegisterColumn((int) Columns.MainArtikelBild, "kMainArtikelBild");
        }

        /// <summary>
        /// Adds the images of the article or variant in the order of nNr to ArtikelBilder, without
        /// their bytes (TArtikelBildContent.LoadImageData loads them by WawiId).
        /// </summary>
        public static void AddImages(DatabaseConnector unicorn, DatabaseConnector wawi, ArtikelBase artikel)
        {
            if (artikel.ArtikelBilder == null)
            {
                artikel.ArtikelBilder = new List<ArtikelBild>();
            }
            var now = DateTime.Now;
            foreach (var bild in wawi.Select<TArtikelBild>().Where(Columns.Artikel, artikel.WawiId).OrderBy(Columns.Nr).Execute())
            {
                artikel.ArtikelBilder.Add(new ArtikelBild
                {
                    WawiId = bild.Id,
                    ArtikelWawiId = artikel.WawiId,
                    Sort = bild.Nr,
                    Size = bild.Size,
                    TimeStamp = now,
                    AutoVisible = true,
                    LastChange = bild.Mod,
                    Source = artikel is VakoArtikel ? ArtikelBildSource.VakoArtikel : ArtikelBildSource.Artikel
                });
            }
        }
    }
}
