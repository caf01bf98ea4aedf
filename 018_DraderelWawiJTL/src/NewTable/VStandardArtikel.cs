/*
 * Maps article rows of the vStandardArtikel view to typed properties and decides whether an
 * article's stock should be used. Flag columns are stored as strings and converted through
 * DecodeStringBool and EncodeStringBool. The other properties read the base indexer at their
 * Columns position. UseLagerbestand queries the view by the article's WawiId and combines two of
 * those flags.
 */
using System;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.NewTable
{
    public class VStandardArtikel : WawiTable
    {
        public VStandardArtikel() : base(typeof(Columns))
        {
        }

        public override string TableName => "vStandardArtikel";

        /// <summary>
        /// kArtikel
        /// </summary>
        public long Artikel
        {
            get => GetInt64((int)Columns.Artikel); 
            set => this[(int)Columns.Artikel] = value;
        }

        /// <summary>
        /// cArtNr
        /// </summary>
        public string ArtNr
        {
            // This is a plain cast, so a null stored value comes back as null, and a stored value
            // of any type other than string throws InvalidCastException.
            get => (string)this[(int)Columns.ArtNr];
            set => this[(int)Columns.ArtNr] = value;
        }

        /// <summary>
        /// cName
        /// </summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }

        /// <summary>
        /// cAktiv
        /// </summary>
        public bool Aktiv
        {
            // The column holds a string flag, so reads go through DecodeStringBool and writes
            // through EncodeStringBool, like LagerAktiv below.
            get => DecodeStringBool((int)Columns.Aktiv);
            set => EncodeStringBool((int)Columns.Aktiv, value);
        }

        /// <summary>
        /// dErscheinungsdatum
        /// </summary>
        public DateTime? Erscheinungsdatum
        {
            // Casting the boxed value to DateTime? yields null for a null entry and the date for a
            // boxed DateTime.
            get => (DateTime?)this[(int)Columns.Erscheinungsdatum];
            set => this[(int)Columns.Erscheinungsdatum] = value;
        }

        /// <summary>
        /// kVaterArtikel
        /// </summary>
        public int VaterArtikel
        {
            get => GetInt32((int)Columns.VaterArtikel);
            set => this[(int)Columns.VaterArtikel] = value;
        }

        public bool LagerAktiv
        {
            get => DecodeStringBool((int)Columns.LagerAktiv);
            set => EncodeStringBool((int)Columns.LagerAktiv, value);
        }

        /// <summary>
        /// Together with LagerAktiv, this flag decides UseLagerbestand, and a true value here turns
        /// stock use off.
        /// </summary>
        public bool LagerKleinerNull
        {
            get => DecodeStringBool((int)Columns.LagerKleinerNull);
            set => EncodeStringBool((int)Columns.LagerKleinerNull, value);
        }

        /// <summary>
        /// Registration follows the Columns enum, and each index must match the one used by its
        /// property accessor.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.ArtNr, "cArtNr");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Aktiv, "cAktiv");
            RegisterColumn((int)Columns.Erscheinungsdatum, "dErscheinungsdatum");
            RegisterColumn((int)Columns.VaterArtikel, "kVaterArtikel");
            RegisterColumn((int)Columns.LagerAktiv, "cLagerAktiv");
            RegisterColumn((int)Columns.LagerKleinerNull, "cLagerKleinerNull");
        }

        /// <summary>
        /// Returns true only when a row exists, LagerAktiv is true and LagerKleinerNull is false.
        /// For example, LagerAktiv true with LagerKleinerNull true yields false, as does an article
        /// with no row in the view.
        /// </summary>
        public static bool UseLagerbestand(DatabaseConnector wawi, Artikel artikel)
        {
            var entry = wawi.Select<VStandardArtikel>()
                .Where(Columns.Artikel, artikel.WawiId)
                .ExecuteFirst();

            return entry != null && entry.LagerAktiv && !entry.LagerKleinerNull;
        }

        public enum Columns
        {
            Artikel,
            ArtNr,
            Name,
            Aktiv,
            Erscheinungsdatum,
            VaterArtikel,
            LagerAktiv,
            LagerKleinerNull,
        }
    }
}
