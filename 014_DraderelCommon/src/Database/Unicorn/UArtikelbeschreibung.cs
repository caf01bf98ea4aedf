/*
 * Keeps one rewritten description per article and shop, keyed by WawiArtId and ShopId. Its purpose
 * is to let a rewritten text be reused while the source text stays the same. Save stores the MD5
 * hash of the article's current description together with the replaced and spinned texts. Load
 * finds the same row through Get, recomputes the hash and swaps in the stored spinned text only
 * when the hashes match. The Columns enum order must match the indexes passed to RegisterColumn.
 */
using System;
using System.Data;
using System.Linq;
using Draderel.Common.Enums;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public sealed class UArtikelbeschreibung : UnicornTable
    {
        #region Enums

        public enum Columns
        {
            ID,

            WawiArtId,
            ShopId,

            OriginalHash,
            Replaced,
            Spinned,
        }

        #endregion

        #region Management

        /// <summary>
        /// Returns false when a stored rewrite was applied to artikel.Beschreibung. Returns true
        /// when there is no row or the description changed since the last Save, which tells the
        /// caller a new rewrite is needed.
        /// </summary>
        public static bool Load(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var uBeschreibung = Get(unicorn, shop, artikel);

            if (uBeschreibung != null)
            {
                var originalHash = HashUtils.CalculateMd5Hash(artikel.Beschreibung);

                // Example: if the description was edited after Save, its hash differs from
                // OriginalHash, so the description is left as is and true is returned.
                if (originalHash.Equals(uBeschreibung.OriginalHash))
                {
                    artikel.Beschreibung = uBeschreibung.Spinned;

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A row that already exists for this article and shop is updated with the current hash
        /// and texts; otherwise a new row is created with them.
        /// </summary>
        public static void Save(DatabaseConnector unicorn, UShop shop, Artikel artikel, string replaced, string spinned)
        {
            var uBeschreibung = Get(unicorn, shop, artikel);

            if (uBeschreibung == null)
            {
                uBeschreibung = new UArtikelbeschreibung
                {
                    WawiArtId = artikel.WawiId,
                    ShopId = shop.Id,

                    OriginalHash = HashUtils.CalculateMd5Hash(artikel.Beschreibung),
                    Replaced = replaced,
                    Spinned = spinned,
                };
            }
            else
            {
                uBeschreibung.OriginalHash = HashUtils.CalculateMd5Hash(artikel.Beschreibung);
                uBeschreibung.Replaced = replaced;
                uBeschreibung.Spinned = spinned;
            }

            unicorn.Save(uBeschreibung);
        }

        private static UArtikelbeschreibung Get(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            // Matches on both article and shop, so the same article gets a separate row per shop;
            // a null result means no row exists.
            var uBeschreibung =
                unicorn.Select<UArtikelbeschreibung>()
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .ExecuteFirst();

            return uBeschreibung;
        }

        #endregion

        public UArtikelbeschreibung() : base(typeof(UArtikelbeschreibung.Columns)) { }

        public override string TableName => "tArtikelbeschreibung";

        #region Columns

        /// <summary>
        /// These properties are private and mostly write-only; only OriginalHash and Spinned are
        /// read back, by Load.
        /// </summary>
        long WawiArtId { set { this[(int)Columns.WawiArtId]             = value; } }
        long ShopId { set { this[(int)Columns.ShopId]                   = value; } }

        string OriginalHash { get { return (string)this[(int)Columns.OriginalHash]; } set { this[(int)Columns.OriginalHash] = value; } }
        string Replaced { set { this[(int)Columns.Replaced]             = value; } }
        string Spinned { get { return (string)this[(int)Columns.Spinned]; } set { this[(int)Columns.Spinned] = value; } }

        #endregion

        /// <summary>
        /// Indexes 0 to 5 follow the Columns enum order: ID, WawiArtId, ShopId, OriginalHash,
        /// Replaced, Spinned.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kId");
            RegisterColumn(1, "kWawiArtId");
            RegisterColumn(2, "kShopId");
            RegisterColumn(3, "cOriginalHash");
            RegisterColumn(4, "cReplaced");
            RegisterColumn(5, "cSpinned");
        }
    }
}
