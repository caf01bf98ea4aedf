/*
 * Keeps, for each shop, the article number under which each article is sent, stored in tMapping.
 * GetMapping reads that number. GetOrCreateMapping returns a stored number, or else picks a number
 * that is new within the shop (adding "_2", "_3" and so on if needed) and saves it. Purge and
 * DeleteMapping remove rows. A variant whose own WawiId is negative is read, stored and deleted
 * under its parent's WawiId when the parent's is positive, so variants share their parent's row.
 */
#pragma warning disable 1591

namespace Draderel.Common.Database.Unicorn
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Interface;

    using Utils;
    using Draderel.Utils;

    public sealed class UMapping : UnicornTable
    {
        public enum Columns
        {
            ID,

            ArtId,

            ArtNr,

            ShopId
        }

        public UMapping() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tMapping";
            }
        }

        /// <summary>
        /// Write-only; it is set only through the object initializer in GetOrCreateMapping.
        /// </summary>
        private int ArtId
        {
            set
            {
                this[(int) Columns.ArtId] = value;
            }
        }

        private string ArtNr
        {
            get
            {
                return (string) this[(int) Columns.ArtNr];
            }

            set
            {
                this[(int) Columns.ArtNr] = value;
            }
        }

        private long ShopId
        {
            set
            {
                this[(int) Columns.ShopId] = value;
            }
        }

        /// <summary>
        /// Pairs each Columns index with its tMapping column name; the properties above read and
        /// write through the same indexes.
        /// </summary>
        protected override void RegisterColumns()
        {
            this.RegisterColumn((int) Columns.ID, "kId");
            this.RegisterColumn((int) Columns.ArtId, "kArtId");
            this.RegisterColumn((int) Columns.ArtNr, "cArtNr");
            this.RegisterColumn((int) Columns.ShopId, "kShopId");
        }

        public static string GetMapping(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            UMapping mapping = null;
            // Variant rule: the article's own id is negative and its parent's id is positive, so
            // the parent's row is used.
            if (artikel.WawiId < 0 && artikel.Parent != null && artikel.Parent.WawiId > 0)
            {
                mapping = unicorn.Select<UMapping>().Where(Columns.ShopId, shop.Id).Where(Columns.ArtId, artikel.Parent.WawiId).ExecuteFirst();
            }
            else
            {
                mapping = unicorn.Select<UMapping>().Where(Columns.ShopId, shop.Id).Where(Columns.ArtId, artikel.WawiId).ExecuteFirst();
            }
            if (mapping == null)
            {
                // Without a stored row the article's own number is returned, so callers always get
                // a number to send.
                return artikel.ArtikelNummer;
            }
            return mapping.ArtNr;
        }

        /// <summary>
        /// Gets or creates the mapping as below and records the given status on the article's own
        /// row, so the row shows the state the article is in while its mapped number is sent.
        /// </summary>
        public static string GetOrCreateMapping(DatabaseConnector unicorn, UShop shop, Artikel artikel, StatusValue status, int checkUniquenessAfterPosition = 240)
        {
            var mapping = GetOrCreateMapping(unicorn, shop, artikel, checkUniquenessAfterPosition);
            // Runs after the mapping call even when that call returned an empty string for an
            // article without a number; the last argument names this method as the caller.
            UArtikel.Update(unicorn, shop, artikel, uArtikel => uArtikel.Status = status, $"{nameof(UMapping)}.{nameof(GetOrCreateMapping)}");
            return mapping;
        }

        public static string GetOrCreateMapping(DatabaseConnector unicorn, UShop shop, Artikel artikel, int checkUniquenessAfterPosition = 240)
        {
            if (!artikel.ArtikelNummer.HasContent())
            {
                return string.Empty;
            }
            // Temporary suffix, so that GetMapping's fallback, which returns ArtikelNummer itself,
            // cannot look like a stored mapping. Both paths below remove it before the number is
            // used again.
            artikel.ArtikelNummer += "unitester";

            // prüfen, ob der artikel mit diesem Shop bereits einen gemappten Identifier hat
            var mapping = GetMapping(unicorn, shop, artikel);
            // Taken only for a positive WawiId whose lookup found a real stored row, recognised by
            // differing from the suffixed number. Articles with a WawiId of zero or below,
            // variants included, always go on to create a new row.
            if (artikel.WawiId > 0 && mapping.HasContent() && !mapping.Equals(artikel.ArtikelNummer))
            {
                artikel.ArtikelNummer = artikel.ArtikelNummer.Replace("unitester", string.Empty);
                return mapping;
            }
            artikel.ArtikelNummer = artikel.ArtikelNummer.Replace("unitester", string.Empty);

            // ansonsten einen neuen erstellen
            var counter = 2;
            var checkName = artikel.ArtikelNummer;
            // Keeps 8 characters of the limit free as room for the "_" + counter suffix. With the
            // default 240, numbers longer than 232 characters are passed through Cut(232).
            checkUniquenessAfterPosition -= 8;
            if (checkName.Length > checkUniquenessAfterPosition)
            {
                checkName = checkName.Cut(checkUniquenessAfterPosition);
            }
            var baseName = checkName;
            // Uniqueness is checked per shop only, so other shops may hold the same number.
            // Example: with "ABC" and "ABC_2" taken in this shop, the loop ends at "ABC_3".
            while (unicorn.Select<UMapping>().Where(Columns.ArtNr, checkName).Where(Columns.ShopId, shop.Id).ExecuteFirst() != null)
            {
                checkName = baseName + "_" + counter++;
            }
            var artId = artikel.WawiId;
            // Same variant rule as in GetMapping, so a later lookup finds this row under the
            // parent's id.
            if (artikel.WawiId < 0 && artikel.Parent != null && artikel.Parent.WawiId > 0)
            {
                artId = artikel.Parent.WawiId;
            }
            var map = new UMapping
            {
                ArtId = (int) artId,
                ArtNr = checkName,
                ShopId = shop.Id
            };
            unicorn.Save(map);
            return checkName;
        }

        /// <summary>
        /// Removes every mapping row of the given shop.
        /// </summary>
        public static void Purge(DatabaseConnector unicorn, UShop shop)
        {
            unicorn.Delete<UMapping>().Where(Columns.ShopId, shop.Id).Execute();
        }

        /// <summary>
        /// Removes every row for the article's id, or its parent's under the variant rule, in this
        /// shop.
        /// </summary>
        public static void DeleteMapping(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var artId = artikel.WawiId;
            if (artikel.WawiId < 0 && artikel.Parent != null && artikel.Parent.WawiId > 0)
            {
                artId = artikel.Parent.WawiId;
            }
            unicorn.Delete<UMapping>().Where(Columns.ArtId, artId).Where(Columns.ShopId, shop.Id).Execute();
        }

        /// <summary>
        /// Same as the overload above, for a VakoArtikel.
        /// </summary>
        public static void DeleteMapping(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var artId = vakoArtikel.WawiId;
            if (vakoArtikel.WawiId < 0 && vakoArtikel.Parent != null && vakoArtikel.Parent.WawiId > 0)
            {
                artId = vakoArtikel.Parent.WawiId;
            }
            unicorn.Delete<UMapping>().Where(Columns.ArtId, artId).Where(Columns.ShopId, shop.Id).Execute();
        }
    }
}
