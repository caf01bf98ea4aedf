/*
 * Reads the tHintergrundDienst table, a row of int-encoded switches plus the interval nSek. Every
 * property is read-only and decodes its column with GetInt32 or DecodeIntBool. The table has no ID
 * column, so the enum starts at Sek = 0. IsEnabled is the entry point: it checks the database
 * version through TVersion and either hands off to the older Table.THintergrundDienst or reads
 * Aktiv from the first row of this table.
 */
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class THintergrundDienst : WawiTable
    {
        public THintergrundDienst() : base(typeof(Columns))
        { }

        public override string TableName
        {
            get { return "tHintergrundDienst"; }
        }

        /// <summary>
        /// No key column exists here: RegisterColumns binds no ID, and slot 0 is nSek.
        /// </summary>
        public override bool HasId
        {
            get { return false; }
        }

        public int Sek
        {
            // Only a getter is provided; this class never writes the row back.
            get { return GetInt32((int)Columns.Sek); }
        }

        public bool KeinShop
        {
            // Every flag in this class is an n-prefixed column decoded with DecodeIntBool.
            get { return DecodeIntBool((int)Columns.KeinShop); }
        }

        public bool KundenUpdate
        {
            get { return DecodeIntBool((int)Columns.KundenUpdate); }
        }

        public bool Aktiv
        {
            get { return DecodeIntBool((int)Columns.Aktiv); }
        }

        public bool ReDrucken
        {
            get { return DecodeIntBool((int)Columns.ReDrucken); }
        }

        public bool WebshopAuftrag
        {
            get { return DecodeIntBool((int)Columns.WebshopAuftrag); }
        }

        public bool KeinEbay
        {
            get { return DecodeIntBool((int)Columns.KeinEbay); }
        }

        public bool EbaySmall
        {
            get { return DecodeIntBool((int)Columns.EbaySmall); }
        }

        public bool EbayAuftrag
        {
            get { return DecodeIntBool((int)Columns.EbayAuftrag); }
        }

        public bool KeinAmazon
        {
            get { return DecodeIntBool((int)Columns.KeinAmazon); }
        }

        public bool AmazonAuftrag
        {
            get { return DecodeIntBool((int)Columns.AmazonAuftrag); }
        }

        public bool EbayBestand
        {
            get { return DecodeIntBool((int)Columns.EbayBestand); }
        }

        public bool Waehrung
        {
            get { return DecodeIntBool((int)Columns.Waehrung); }
        }

        public bool Repricer
        {
            get { return DecodeIntBool((int)Columns.Repricer); }
        }

        public bool RetourenErstellen
        {
            get { return DecodeIntBool((int)Columns.RetourenErstellen); }
        }

        public bool UpdateBilderBeschreibung
        {
            get { return DecodeIntBool((int)Columns.UpdateBilderBeschreibung); }
        }

        public bool KeinFulfillment
        {
            get { return DecodeIntBool((int)Columns.KeinFulfillment); }
        }

        public bool KeinZahlungsabgleich
        {
            get { return DecodeIntBool((int)Columns.KeinZahlungsabgleich); }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Sek, "nSek");
            RegisterColumn((int)Columns.KeinShop, "nKeinShop");
            // The database name is spelled nKundenupdate with a lower-case u, unlike the property
            // KundenUpdate.
            RegisterColumn((int)Columns.KundenUpdate, "nKundenupdate");
            RegisterColumn((int)Columns.Aktiv, "nAktiv");
            RegisterColumn((int)Columns.ReDrucken, "nReDrucken");
            RegisterColumn((int)Columns.WebshopAuftrag, "nWebshopAuftrag");
            RegisterColumn((int)Columns.KeinEbay, "nKeinEbay");
            RegisterColumn((int)Columns.EbaySmall, "nEbaySmall");
            RegisterColumn((int)Columns.EbayAuftrag, "nEbayAuftrag");
            RegisterColumn((int)Columns.KeinAmazon, "nKeinAmazon");
            RegisterColumn((int)Columns.AmazonAuftrag, "nAmazonAuftrag");
            RegisterColumn((int)Columns.EbayBestand, "nEbayBestand");
            RegisterColumn((int)Columns.Waehrung, "nWaehrung");
            RegisterColumn((int)Columns.Repricer, "nRepricer");
            RegisterColumn((int)Columns.RetourenErstellen, "nRetourenErstellen");
            RegisterColumn((int)Columns.UpdateBilderBeschreibung, "nUpdateBilderBeschreibung");
            RegisterColumn((int)Columns.KeinFulfillment, "nKeinFulfillment");
            RegisterColumn((int)Columns.KeinZahlungsabgleich, "nKeinZahlungsabgleich");
        }


        /// <summary>
        /// Decides by database version. When TVersion.GetVersion is below JtlConnector.MinVersion,
        /// it delegates to the same-named class in Draderel.Wawi.JTL.Table, which works with the
        /// older schema. Otherwise it reads this table.
        /// </summary>
        public static bool IsEnabled(DatabaseConnector wawi, UShop shop)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return Draderel.Wawi.JTL.Table.THintergrundDienst.IsEnabled(wawi);
            }

            // Selects without a filter and takes the first row. If there is no row at all, the
            // result is false, so an empty table means disabled.
            THintergrundDienst hgDienst = wawi.Select<THintergrundDienst>().ExecuteFirst();
            return hgDienst != null ? hgDienst.Aktiv : false;
        }

        /// <summary>
        /// Members run in the same order as the RegisterColumn calls, from Sek = 0 to
        /// KeinZahlungsabgleich = 17.
        /// </summary>
        public enum Columns
        {
            Sek = 0,
            KeinShop,
            KundenUpdate,
            Aktiv,
            ReDrucken,
            WebshopAuftrag,
            KeinEbay,
            EbaySmall,
            EbayAuftrag,
            KeinAmazon,
            AmazonAuftrag,
            EbayBestand,
            Waehrung,
            Repricer,
            RetourenErstellen,
            UpdateBilderBeschreibung,
            KeinFulfillment,
            KeinZahlungsabgleich,
        }
    }
}
