/*
 * Reads stock figures per article from vLagerbestandEx and offers two static queries on them.
 * Unlike the other tables, it has no ID column: Artikel is index 0 and is what both queries filter
 * on. The three private getters expose only the figures those queries need. GetLagerbestand
 * returns the available quantity, and GetLokalerBestand returns own stock minus the reserved
 * quantity. Both return 0 when the article has no row.
 */
using System;
using Draderel.Common;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public class VLagerbestandEx : WawiTable
    {
        /// <summary>
        /// Lagerbestand, VerfuegbarGesperrt, Zulauf, AufEinkaufsliste and Lieferdatum are
        /// registered but have no getter in this class.
        /// </summary>
        public enum Columns : int
        {
            Artikel,
            Lagerbestand,
            Verfuegbar,
            Reserviert,
            VerfuegbarGesperrt,
            Zulauf,
            AufEinkaufsliste,
            Lieferdatum,
            EigenerBestand,
        }

        public VLagerbestandEx()
            : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "vLagerbestandEx"; }
        }

        /// <summary>
        /// These getters are private and read-only, so only the static methods of this class read
        /// the values.
        /// </summary>
        private decimal Verfuegbar
        {
            get { return GetDecimal((int)Columns.Verfuegbar); }
        }

        private decimal Reserviert
        {
            get { return GetDecimal((int)Columns.Reserviert); }
        }

        private decimal EigenerBestand
        {
            get { return GetDecimal((int)Columns.EigenerBestand); }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.Lagerbestand , "fLagerbestand");
            RegisterColumn((int)Columns.Verfuegbar, "fVerfuegbar");
            RegisterColumn((int)Columns.Reserviert, "fReserviert");
            RegisterColumn((int)Columns.VerfuegbarGesperrt, "fVerfuegbarGesperrt");
            RegisterColumn((int)Columns.Zulauf, "fZulauf");
            RegisterColumn((int)Columns.AufEinkaufsliste, "fAufEinkaufsliste");
            RegisterColumn((int)Columns.Lieferdatum, "dLieferdatum");
            RegisterColumn((int)Columns.EigenerBestand, "fEigenerBestand");
        }

        /// <summary>
        /// Gibt den Lagerbestand des aktuell übergebenen Artikels zurück
        /// </summary>
        /// <param name="wawi">Datenbankschnittstelle</param>
        /// <param name="artikel">Referenz auf den Artikel</param>
        /// <returns>Anzahl des Artikels auf Lager</returns>
        public static System.Decimal GetLagerbestand(DatabaseConnector wawi, Artikel artikel)
        {
            // Filters by the article's WawiId. A null artikel throws a NullReferenceException when
            // WawiId is read.
            VLagerbestandEx lager = wawi.Select<VLagerbestandEx>().Where(Columns.Artikel, artikel.WawiId).ExecuteFirst();
            if (lager == null)
            {
                // No row for the article is reported as 0, the same as an article with nothing
                // available.
                return 0;
            }
            return lager.Verfuegbar;
        }

        /// <summary>
        /// Gibt den Lagerbestand des aktuell übergebenen Artikels - Bestellungen des Mandaten zurück
        /// </summary>
        /// <param name="wawi">Datenbankschnittstelle</param>
        /// <param name="artikel">Referenz auf den Artikel</param>
        /// <returns>Anzahl des Artikels auf Lager</returns>
        public static System.Decimal GetLokalerBestand(DatabaseConnector wawi, Artikel artikel)
        {
            VLagerbestandEx lager = wawi.Select<VLagerbestandEx>().Where(Columns.Artikel, artikel.WawiId).ExecuteFirst();
            if (lager != null)
            {
                // Reserved quantity is subtracted from own stock: 10 - 3 gives 7. With more
                // reserved than owned, such as 2 - 5, the result is -3, since nothing clamps it.
                return lager.EigenerBestand - lager.Reserviert;
            }
            return 0;
        }
    }
}
