/*
 * Collects the pictures linked to a property value and attaches them to the converted
 * Eigenschaftswert as ArtikelBild entries. AddImages reads every tEigenschaftWertPict row for the
 * value's WawiId. For each row it loads the picture record from TBild for size, hash and change
 * time, and the first TArtikelbildPlattform row for the same picture for its id. Rows missing
 * either record are skipped. The rest get a URL from storage by hash and are appended to
 * eigenschaftswert.ArtikelBilder.
 */
using System;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Log = Draderel.Common.Logging.Log;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TEigenschaftWertPict : WawiTable
    {
        public TEigenschaftWertPict() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tEigenschaftWertPict"; }
        }

        public int EigenschaftWert
        {
            get { return GetInt32((int) Columns.EigenschaftWert); }
            set { this[(int) Columns.EigenschaftWert] = value; }
        }
        
        public int Bild
        {
            get { return GetInt32((int) Columns.Bild); }
            set { this[(int) Columns.Bild] = value; }
        }
        
        public byte Inet
        {
            get { return GetByte((int) Columns.Inet); }
            set { this[(int) Columns.Inet] = value; }
        }
        
        public int Plattform
        {
            get { return GetInt32((int) Columns.Plattform); }
            set { this[(int) Columns.Plattform] = value; }
        }
        
        public int Shop
        {
            get { return GetInt32((int) Columns.Shop); }
            set { this[(int) Columns.Shop] = value; }
        }
        
        public enum Columns
        {
            /// <summary>
            /// Unlike the two language tables, this class does not override HasId and registers its
            /// own id column kEigenschaftWertPict at index 0.
            /// </summary>
            ID = 0,
            EigenschaftWert = 1,
            Bild = 2,
            Inet = 3,
            Plattform = 4,
            Shop = 5
        }

        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kEigenschaftWertPict");
            RegisterColumn(1, "kEigenschaftWert");
            RegisterColumn(2, "kBild");
            RegisterColumn(3, "nInet");
            RegisterColumn(4, "kPlattform");
            RegisterColumn(5, "kShop");
        }

        public static void AddImages(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, EigenschaftBase eigenschaftBase, Eigenschaftswert eigenschaftswert)
        {
            // Taken once before the loop, so every image added in one call carries the same
            // TimeStamp.
            var now = DateTime.Now;
            var bilder = wawi.Select<TEigenschaftWertPict>()
                .Where(Columns.EigenschaftWert, eigenschaftswert.WawiId)
                .Execute();

            foreach (var bild in bilder)
            {
                var bildData = wawi.Select<TBild>()
                    .Where(TBild.Columns.Id, bild.Bild)
                    .ExecuteFirst();

                if (bildData == null)
                    continue;

                // Only the first platform row for this picture is used; its Id becomes the WawiId
                // of the resulting ArtikelBild.
                var artikelBild = wawi.Select<TArtikelbildPlattform>()
                    .Where(TArtikelbildPlattform.Columns.Bild, bild.Bild)
                    .ExecuteFirst();

                if (artikelBild == null)
                    continue;

                // Beschreibung joins property name and value, so a name "Farbe" and a value "Rot"
                // give "Farbe: Rot"; LastCheck takes the link row's TimeStamp, while Size and Hash
                // come from TBild.
                var newBild = new ArtikelBild
                {
                    WawiId = artikelBild.Id,
                    Beschreibung = $"{eigenschaftBase.Name}: {eigenschaftswert.Wert}",
                    TimeStamp = now,
                    AutoVisible = true,
                    LastCheck = bild.TimeStamp,
                    Size = bildData.Dateigroesse,
                    Source = Common.Enums.ArtikelBildSource.JtlWawi,
                    Hash = bildData.Hash
                };

                try
                {
                    // A failed URL lookup is only logged, and the image is still added with Url
                    // left unset.
                    newBild.Url = UStorage.GetUrl(unicorn, bildData.Hash);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                newBild.LastChange = bildData.Aenderung;

                // Entries are appended, so calling this twice for the same value adds the same
                // pictures again.
                eigenschaftswert.ArtikelBilder.Add(newBild);
            }
        }
    }
}
