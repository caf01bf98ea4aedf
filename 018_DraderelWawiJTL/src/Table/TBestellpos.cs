/*
 * Exposes a row of tbestellpos as typed properties over the inherited WawiTable storage. Each
 * value lives at the index of its Columns member, and RegisterColumns ties those indices to
 * database names such as kBestellPos and tBestellung_kBestellung. Getters read numbers through
 * typed helpers (GetInt64, GetSingle, GetDecimal, GetInt32, GetByte) and strings through a direct
 * cast; setters write back through the indexer. The row key is registered under Columns.ID, and
 * Bestellung_kBestellung uses the column named after TBestellung's kBestellung key.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TBestellpos : WawiTable
    {
        /// <summary>
        /// Member order fixes the indices: ID is 0, Artikel_kArtikel 1, and so on up to Sort at 21.
        /// A new column needs a member here, a matching RegisterColumn call and a property that
        /// uses the same member.
        /// </summary>
        public enum Columns
        {
            ID,
            Artikel_kArtikel,
            Bestellung_kBestellung,
            VKPreis,
            MwSt,
            Anzahl,
            Rabatt,
            String,
            VKNetto,
            ArtNr,
            Type,
            Hinweis,
            HatUpload,
            Unique,
            Konfigitem,
            Dropshipping,
            EKNetto,
            OrderItemId,
            ItemID,
            TransactionID,
            AmazonBestellungPos,
            Sort,
            /// <summary>
            /// kBestellPos shares index 0 with ID, and kBestellung shares index 2 with
            /// Bestellung_kBestellung. As aliases they add no column and just give a second name
            /// for the same slot.
            /// </summary>
            kBestellPos = ID, kBestellung = Bestellung_kBestellung
        }

        /// <summary>
        /// The base constructor receives the Columns type, the same enum that RegisterColumns and
        /// every property index with.
        /// </summary>
        public TBestellpos() : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "tbestellpos"; }
        }

        public long Artikel_kArtikel
        {
            get { return this.GetInt64((int) Columns.Artikel_kArtikel); }
            set { this[(int) Columns.Artikel_kArtikel] = value; }
        }

        public long Bestellung_kBestellung
        {
            get { return this.GetInt64((int) Columns.Bestellung_kBestellung); }
            set { this[(int) Columns.Bestellung_kBestellung] = value; }
        }

        public float VKPreis
        {
            get { return this.GetSingle((int) Columns.VKPreis); }
            set { this[(int) Columns.VKPreis] = value; }
        }

        public float MwSt
        {
            get { return this.GetSingle((int) Columns.MwSt); }
            set { this[(int) Columns.MwSt] = value; }
        }

        /// <summary>
        /// Quantity is a decimal here, read with GetDecimal, while TBestellStueckliste stores its
        /// quantity as a float. Code that combines the two has to convert between them.
        /// </summary>
        public decimal Anzahl
        {
            get { return this.GetDecimal((int) Columns.Anzahl); }
            set { this[(int) Columns.Anzahl] = value; }
        }

        public float Rabatt
        {
            get { return this.GetSingle((int) Columns.Rabatt); }
            set { this[(int) Columns.Rabatt] = value; }
        }

        /// <summary>
        /// String columns are cast straight from the indexer rather than read through a typed
        /// helper like the numeric ones.
        /// </summary>
        public string String
        {
            get { return (string) this[(int) Columns.String]; }
            set { this[(int) Columns.String] = value; }
        }

        public float VKNetto
        {
            get { return this.GetSingle((int) Columns.VKNetto); }
            set { this[(int) Columns.VKNetto] = value; }
        }

        public string ArtNr
        {
            get { return (string) this[(int) Columns.ArtNr]; }
            set { this[(int) Columns.ArtNr] = value; }
        }

        /// <summary>
        /// Type is an int here, from the nType column, unlike TBestellung.Type, which is a string
        /// column.
        /// </summary>
        public int Type
        {
            get { return this.GetInt32((int) Columns.Type); }
            set { this[(int) Columns.Type] = value; }
        }

        public string Hinweis
        {
            get { return (string) this[(int) Columns.Hinweis]; }
            set { this[(int) Columns.Hinweis] = value; }
        }

        public int HatUpload
        {
            get { return this.GetInt32((int) Columns.HatUpload); }
            set { this[(int) Columns.HatUpload] = value; }
        }

        public string Unique
        {
            get { return (string) this[(int) Columns.Unique]; }
            set { this[(int) Columns.Unique] = value; }
        }

        /// <summary>
        /// Konfigitem is a long key from kKonfigitem, read like the other k-prefixed keys through
        /// GetInt64.
        /// </summary>
        public long Konfigitem
        {
            get { return this.GetInt64((int) Columns.Konfigitem); }
            set { this[(int) Columns.Konfigitem] = value; }
        }

        /// <summary>
        /// Dropshipping is kept as a byte from the nDropshipping column, not converted to a bool.
        /// </summary>
        public byte Dropshipping
        {
            get { return this.GetByte((int) Columns.Dropshipping); }
            set { this[(int) Columns.Dropshipping] = value; }
        }

        public float EKNetto
        {
            get { return this.GetSingle((int) Columns.EKNetto); }
            set { this[(int) Columns.EKNetto] = value; }
        }

        /// <summary>
        /// OrderItemId, ItemID and TransactionID are plain strings with no conversion on read or
        /// write.
        /// </summary>
        public string OrderItemId
        {
            get { return (string) this[(int) Columns.OrderItemId]; }
            set { this[(int) Columns.OrderItemId] = value; }
        }

        public string ItemID
        {
            get { return (string) this[(int)Columns.ItemID]; }
            set { this[(int)Columns.ItemID] = value; }
        }

        public string TransactionID
        {
            get { return (string) this[(int)Columns.TransactionID]; }
            set { this[(int)Columns.TransactionID] = value; }
        }

        /// <summary>
        /// AmazonBestellungPos is an int key from kAmazonBestellungPos, unlike the long article and
        /// order keys above.
        /// </summary>
        public int AmazonBestellungPos
        {
            get { return this.GetInt32((int)Columns.AmazonBestellungPos); }
            set { this[(int)Columns.AmazonBestellungPos] = value; }
        }

        public int Sort
        {
            get { return this.GetInt32((int)Columns.Sort); }
            set { this[(int)Columns.Sort] = value; }
        }


        /// <summary>
        /// Registers each of the 22 non-alias members exactly once. The database names carry their
        /// table prefixes, so Artikel_kArtikel maps to tArtikel_kArtikel and ID maps to
        /// kBestellPos.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kBestellPos");
            RegisterColumn((int) Columns.Artikel_kArtikel, "tArtikel_kArtikel");
            RegisterColumn((int) Columns.Bestellung_kBestellung, "tBestellung_kBestellung");
            RegisterColumn((int) Columns.VKPreis, "fVKPreis");
            RegisterColumn((int) Columns.MwSt, "fMwSt");
            RegisterColumn((int) Columns.Anzahl, "nAnzahl");
            RegisterColumn((int) Columns.Rabatt, "fRabatt");
            RegisterColumn((int) Columns.String, "cString");
            RegisterColumn((int) Columns.VKNetto, "fVKNetto");
            RegisterColumn((int) Columns.ArtNr, "cArtNr");
            RegisterColumn((int) Columns.Type, "nType");
            RegisterColumn((int) Columns.Hinweis, "cHinweis");
            RegisterColumn((int) Columns.HatUpload, "nHatUpload");
            RegisterColumn((int) Columns.Unique, "cUnique");
            RegisterColumn((int) Columns.Konfigitem, "kKonfigitem");
            RegisterColumn((int) Columns.Dropshipping, "nDropshipping");
            RegisterColumn((int) Columns.EKNetto, "fEKNetto");
            RegisterColumn((int) Columns.OrderItemId, "cOrderItemId");
            RegisterColumn((int) Columns.ItemID, "cItemID");
            RegisterColumn((int) Columns.TransactionID, "cTransactionID");
            RegisterColumn((int) Columns.AmazonBestellungPos, "kAmazonBestellungPos");
            RegisterColumn((int) Columns.Sort, "nSort");
        }
    }
}
