/*
 * Maps rows of the tversandart shipping-method table to typed properties and turns a row into a
 * Versandart. It also picks a shipping method for an order and resolves a carrier object for a
 * row. GetDefaultShipping tries GetPrioShipping first when the order has a priority above zero.
 * Both add up the order weight, find the destination country and match weight tiers from
 * ShopSettings. They fall back to a saved id and then to ever looser database queries, and write
 * any id found that way back to the settings through the unicorn connector. GetLogistiker caches
 * the carrier it resolves in an instance field.
 */
using System;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Exchange.Logistiker;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Each property reads and writes one slot of the base row by the integer value of its Columns
    /// member. RegisterColumns binds that same index to the database column name.
    /// </summary>
    public sealed class TVersandart : WawiTable, ITransformable<Versandart>
    {
        /// <summary>
        /// The numeric order of these members must match the indexes passed to RegisterColumn. ID
        /// is 0 and Versanddienstleister is 31, which covers all 32 registered columns.
        /// </summary>
        public enum Columns
        {
            ID,

            Name,

            Price,

            Aktiv,

            Inet,

            ZahlungsInfo,

            MwSt,

            DruckText,

            VKFreiAB,

            AuftragsText,

            ZusatzGewicht,

            EigeneVersandart,

            MainVersandart,

            VerwiegePflicht,

            TrackingIDEingabePflicht,

            Express,

            TrackingIDRegex,

            TrackingIDVon,

            TrackingIDBis,

            Prioritaet,

            EtikettenDrucken,

            EtikettenStartRueckfrage,

            EtikettenFormular,

            VersandMailSenden,

            VersandSchnittstelle,

            TrackingUrlTemplate,

            AmazonCarrierCode,

            EbayCarrierCode,

            VersanddatenExportVorlage,

            VersanddatenImportVorlage,

            AmazonPrime,

            Versanddienstleister,
            /// <summary>
            /// kVersandart is an alias with the same value as ID (0). A member added after it
            /// without an explicit value would get 1 and collide with Name, so new columns must go
            /// before this alias or get explicit values.
            /// </summary>
            kVersandart = ID
        }

        /// <summary>
        /// The Columns enum type is passed to the base class, which builds the row's slots from it.
        /// </summary>
        public TVersandart() : base(typeof(Columns))
        {
        }

        public override string TableName => "tversandart";

        public string Name
        {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }

        public decimal Price
        {
            get => GetDecimal((int) Columns.Price);
            set => this[(int) Columns.Price] = value;
        }

        public bool Aktiv
        {
            // Aktiv is read from a string column, which is why the selection queries below filter
            // it with "Y". The flags read by DecodeIntBool are filtered with "1" instead.
            get => DecodeStringBool((int) Columns.Aktiv);
            set => this[(int) Columns.Aktiv] = value;
        }

        public string Inet
        {
            get => (string) this[(int) Columns.Inet];
            set => this[(int) Columns.Inet] = value;
        }

        public string ZahlungsInfo
        {
            get => (string) this[(int) Columns.ZahlungsInfo];
            set => this[(int) Columns.ZahlungsInfo] = value;
        }

        public decimal MwSt
        {
            get => GetDecimal((int) Columns.MwSt);
            set => this[(int) Columns.MwSt] = value;
        }

        public string DruckText
        {
            get => (string) this[(int) Columns.DruckText];
            set => this[(int) Columns.DruckText] = value;
        }

        public decimal VKFreiAB
        {
            get => GetDecimal((int) Columns.VKFreiAB);
            set => this[(int) Columns.VKFreiAB] = value;
        }

        public string AuftragsText
        {
            get => (string) this[(int) Columns.AuftragsText];
            set => this[(int) Columns.AuftragsText] = value;
        }

        public decimal ZusatzGewicht
        {
            get => GetDecimal((int) Columns.ZusatzGewicht);
            set => this[(int) Columns.ZusatzGewicht] = value;
        }

        public bool EigeneVersandart
        {
            // EigeneVersandart is an integer flag. The fallback queries match it against "1".
            get => DecodeIntBool((int) Columns.EigeneVersandart);
            set => this[(int) Columns.EigeneVersandart] = value;
        }

        public int MainVersandart
        {
            get => GetInt32((int) Columns.MainVersandart);
            set => this[(int) Columns.MainVersandart] = value;
        }

        public bool VerwiegePflicht
        {
            get => DecodeIntBool((int) Columns.VerwiegePflicht);
            set => this[(int) Columns.VerwiegePflicht] = value;
        }

        public byte TrackingIDEingabePflicht
        {
            get => GetByte((int) Columns.TrackingIDEingabePflicht);
            set => this[(int) Columns.TrackingIDEingabePflicht] = value;
        }

        public bool Express
        {
            get => DecodeIntBool((int) Columns.Express);
            set => this[(int) Columns.Express] = value;
        }

        public string TrackingIDRegex
        {
            get => (string) this[(int) Columns.TrackingIDRegex];
            set => this[(int) Columns.TrackingIDRegex] = value;
        }

        public byte TrackingIDVon
        {
            get => GetByte((int) Columns.TrackingIDVon);
            set => this[(int) Columns.TrackingIDVon] = value;
        }

        public byte TrackingIDBis
        {
            get => GetByte((int) Columns.TrackingIDBis);
            set => this[(int) Columns.TrackingIDBis] = value;
        }

        public int Prioritaet
        {
            get => GetInt32((int) Columns.Prioritaet);
            set => this[(int) Columns.Prioritaet] = value;
        }

        public byte EtikettenDrucken
        {
            get => GetByte((int) Columns.EtikettenDrucken);
            set => this[(int) Columns.EtikettenDrucken] = value;
        }

        public byte EtikettenStartRueckfrage
        {
            get => GetByte((int) Columns.EtikettenStartRueckfrage);
            set => this[(int) Columns.EtikettenStartRueckfrage] = value;
        }

        public int EtikettenFormular
        {
            get => GetInt32((int) Columns.EtikettenFormular);
            set => this[(int) Columns.EtikettenFormular] = value;
        }

        public byte VersandMailSenden
        {
            get => GetByte((int) Columns.VersandMailSenden);
            set => this[(int) Columns.VersandMailSenden] = value;
        }

        public byte VersandSchnittstelle
        {
            get => GetByte((int) Columns.VersandSchnittstelle);
            set => this[(int) Columns.VersandSchnittstelle] = value;
        }

        public string TrackingUrlTemplate
        {
            get => (string) this[(int) Columns.TrackingUrlTemplate];
            set => this[(int) Columns.TrackingUrlTemplate] = value;
        }
        public string AmazonCarrierCode
        {
            get => (string)this[(int)Columns.AmazonCarrierCode];
            set => this[(int)Columns.AmazonCarrierCode] = value;
        }
        public string EbayCarrierCode
        {
            get => (string)this[(int)Columns.EbayCarrierCode];
            set => this[(int)Columns.EbayCarrierCode] = value;
        }
        public int VersanddatenExportVorlage
        {
            get => GetInt32((int)Columns.VersanddatenExportVorlage);
            set => this[(int)Columns.VersanddatenExportVorlage] = value;
        }

        public int VersanddatenImportVorlage
        {
            get => GetInt32((int)Columns.VersanddatenImportVorlage);
            set => this[(int)Columns.VersanddatenImportVorlage] = value;
        }

        public bool AmazonPrime
        {
            get => DecodeIntBool((int)Columns.AmazonPrime);
            set => this[(int)Columns.AmazonPrime] = value;
        }

        public int? Versanddienstleister
        {
            // The cast keeps a null column value as null. GetLogistiker(int?) treats null as no
            // known carrier.
            get => (int?)this[(int)Columns.Versanddienstleister];
            set => this[(int)Columns.Versanddienstleister] = value;
        }

        protected override void RegisterColumns()
        {
            // Indexes here must stay in step with the Columns enum. The column for index 0 is what
            // Where(Columns.ID, id) filters on in the selection methods.
            RegisterColumn(0, "kVersandArt");
            RegisterColumn(1, "cName");
            RegisterColumn(2, "fPrice");
            RegisterColumn(3, "cAktiv");
            RegisterColumn(4, "cInet");
            RegisterColumn(5, "cZahlungsInfo");
            RegisterColumn(6, "fMwSt");
            RegisterColumn(7, "cDruckText");
            RegisterColumn(8, "fVKFreiAB");
            RegisterColumn(9, "cAuftragsText");
            RegisterColumn(10, "fZusatzGewicht");
            RegisterColumn(11, "nEigeneVersandart");
            RegisterColumn(12, "kMainVersandart");
            RegisterColumn(13, "nVerwiegePflicht");
            RegisterColumn(14, "nTrackingIDEingabePflicht");
            RegisterColumn(15, "nExpress");
            RegisterColumn(16, "cTrackingIDRegex");
            RegisterColumn(17, "nTrackingIDVon");
            RegisterColumn(18, "nTrackingIDBis");
            RegisterColumn(19, "nPrioritaet");
            RegisterColumn(20, "nEtikettenDrucken");
            RegisterColumn(21, "nEtikettenStartRueckfrage");
            RegisterColumn(22, "kEtikettenFormular");
            RegisterColumn(23, "nVersandMailSenden");
            RegisterColumn(24, "nVersandSchnittstelle");
            RegisterColumn(25, "cTrackingUrlTemplate");
            RegisterColumn(26, "cAmazonCarrierCode");
            RegisterColumn(27, "cEbayCarrierCode");
            RegisterColumn(28, "kVersanddatenExportVorlage");
            RegisterColumn(29, "kVersanddatenImportVorlage");
            RegisterColumn(30, "nAmazonPrime");
            RegisterColumn(31, "nVersanddienstleister");
        }

        /// <summary>
        /// Copies Id and five of the mapped properties into a new Versandart. All the other
        /// columns, such as price, carrier codes and tracking settings, are left out.
        /// </summary>
        public Versandart Convert()
        {
            var versandart = new Versandart
            {
                WawiId = Id,
                Name = Name,
                EigeneVersandart = EigeneVersandart,
                MainVersandart = MainVersandart,
                Aktiv = Aktiv,
                Priorität = Prioritaet
            };
            return versandart;
        }

        /// <summary>
        /// Used only by GetDefaultShipping, for orders with a priority above zero. It mirrors that
        /// method but reads the PremiumShipping settings and requires Prioritaet &gt; 0 in every
        /// query. Any exception ends in a logged warning and a null result, so the caller can fall
        /// back to the normal selection.
        /// </summary>
        private static TVersandart GetPrioShipping(DatabaseConnector wawi, Bestellung bestellung,
           ShopSettings shopSettings, DatabaseConnector unicorn, UShop shop)
        {
            try
            {
                TVersandart result = null;
                var id = 0L;

                var totalWeight = 0.0;
                try
                {
                    // Weight per line is Menge times VersandGewicht, or times ArtikelGewicht when
                    // VersandGewicht is not positive. For example, 2 units with VersandGewicht 0
                    // and ArtikelGewicht 1.5, plus 1 unit with VersandGewicht 3, give 3.0 + 3.0 =
                    // 6.0. An exception stops the loop and keeps the partial sum.
                    foreach (var artikel in bestellung.Artikel)
                    {
                        totalWeight += System.Convert.ToDouble(artikel.Menge) * (artikel.VersandGewicht > 0
                            ? artikel.VersandGewicht
                            : artikel.ArtikelGewicht);
                    }
                }
                catch (Exception x)
                {
                    Log.Warning(x);
                }

                var country = Land.DE;
                try
                {
                    // The delivery address country wins when it is fully present. Otherwise the
                    // customer's address is used. If reading either throws, the country stays DE.
                    if (bestellung.Lieferanschrift != null &&
                        bestellung.Lieferanschrift.Adresse != null &&
                        bestellung.Lieferanschrift.Adresse.Land != null)
                        country = bestellung.Lieferanschrift.Adresse.Land;
                    else
                        country = bestellung.Kunde.Adresse.Land;
                }
                catch (Exception x)
                {
                    Log.Warning(x);
                }

                // These hold five weight limits and five shipping-method ids for the chosen
                // region. All ids start at 0, meaning "not configured".
                var dUpTo = 0.0;
                var dUpTo1 = 0.0;
                var dUpTo2 = 0.0;
                var dUpTo3 = 0.0;
                var dUpTo4 = 0.0;
                var d1 = 0L;
                var d2 = 0L;
                var d3 = 0L;
                var d4 = 0L;
                var d5 = 0L;

                var locationLoaded = false;
                // DE, AU and CH are matched by ISO code before the EU flag is checked. This way
                // Germany and Austria get their own settings rather than the EU ones. Each branch
                // runs only if no earlier one has loaded.
                if (!locationLoaded && country.Iso2.Equals(Land.DE.Iso2))
                {
                    dUpTo = shopSettings.PremiumShippingDe1UpTo;
                    dUpTo1 = shopSettings.PremiumShippingDe2UpTo;
                    dUpTo2 = shopSettings.PremiumShippingDe3UpTo;
                    dUpTo3 = shopSettings.PremiumShippingDe4UpTo;
                    dUpTo4 = shopSettings.PremiumShippingDe5UpTo;
                    d1 = shopSettings.PremiumShippingDe1;
                    d2 = shopSettings.PremiumShippingDe2;
                    d3 = shopSettings.PremiumShippingDe3;
                    d4 = shopSettings.PremiumShippingDe4;
                    d5 = shopSettings.PremiumShippingDe5;
                    locationLoaded = true;
                }

                if (!locationLoaded && country.Iso2.Equals(Land.AU.Iso2))
                {
                    dUpTo = shopSettings.PremiumShippingAu1UpTo;
                    dUpTo1 = shopSettings.PremiumShippingAu2UpTo;
                    dUpTo2 = shopSettings.PremiumShippingAu3UpTo;
                    dUpTo3 = shopSettings.PremiumShippingAu4UpTo;
                    dUpTo4 = shopSettings.PremiumShippingAu5UpTo;
                    d1 = shopSettings.PremiumShippingAu1;
                    d2 = shopSettings.PremiumShippingAu2;
                    d3 = shopSettings.PremiumShippingAu3;
                    d4 = shopSettings.PremiumShippingAu4;
                    d5 = shopSettings.PremiumShippingAu5;
                    locationLoaded = true;
                }

                if (!locationLoaded && country.Iso2.Equals(Land.CH.Iso2))
                {
                    dUpTo = shopSettings.PremiumShippingCh1UpTo;
                    dUpTo1 = shopSettings.PremiumShippingCh2UpTo;
                    dUpTo2 = shopSettings.PremiumShippingCh3UpTo;
                    dUpTo3 = shopSettings.PremiumShippingCh4UpTo;
                    dUpTo4 = shopSettings.PremiumShippingCh5UpTo;
                    d1 = shopSettings.PremiumShippingCh1;
                    d2 = shopSettings.PremiumShippingCh2;
                    d3 = shopSettings.PremiumShippingCh3;
                    d4 = shopSettings.PremiumShippingCh4;
                    d5 = shopSettings.PremiumShippingCh5;
                    locationLoaded = true;
                }

                if (!locationLoaded && country.Eu)
                {
                    dUpTo = shopSettings.PremiumShippingEu1UpTo;
                    dUpTo1 = shopSettings.PremiumShippingEu2UpTo;
                    dUpTo2 = shopSettings.PremiumShippingEu3UpTo;
                    dUpTo3 = shopSettings.PremiumShippingEu4UpTo;
                    dUpTo4 = shopSettings.PremiumShippingEu5UpTo;
                    d1 = shopSettings.PremiumShippingEu1;
                    d2 = shopSettings.PremiumShippingEu2;
                    d3 = shopSettings.PremiumShippingEu3;
                    d4 = shopSettings.PremiumShippingEu4;
                    d5 = shopSettings.PremiumShippingEu5;
                    locationLoaded = true;
                }
                // Every country not matched above and not flagged EU falls into the Wo settings.
                // Because the last two branches cover both values of Eu, one region's tiers are
                // always loaded here.
                if (!locationLoaded && !country.Eu)
                {
                    dUpTo = shopSettings.PremiumShippingWo1UpTo;
                    dUpTo1 = shopSettings.PremiumShippingWo2UpTo;
                    dUpTo2 = shopSettings.PremiumShippingWo3UpTo;
                    dUpTo3 = shopSettings.PremiumShippingWo4UpTo;
                    dUpTo4 = shopSettings.PremiumShippingWo5UpTo;
                    d1 = shopSettings.PremiumShippingWo1;
                    d2 = shopSettings.PremiumShippingWo2;
                    d3 = shopSettings.PremiumShippingWo3;
                    d4 = shopSettings.PremiumShippingWo4;
                    d5 = shopSettings.PremiumShippingWo5;
                    locationLoaded = true;
                }

                if (locationLoaded)
                {
                    // Tiers are tried in order 1 to 5, and the first one with a non-zero id and a
                    // limit at or above the weight wins. For example, with limits 2, 5, 10 and ids
                    // 11, 0, 13, a weight of 6 skips tier 1 (6 > 2) and tier 2 (id 0), and picks
                    // 13. The limits are not sorted, so order matters more than size.
                    if (id == 0 && d1 > 0 && totalWeight <= dUpTo)
                        id = d1;
                    if (id == 0 && d2 > 0 && totalWeight <= dUpTo1)
                        id = d2;
                    if (id == 0 && d3 > 0 && totalWeight <= dUpTo2)
                        id = d3;
                    if (id == 0 && d4 > 0 && totalWeight <= dUpTo3)
                        id = d4;
                    if (id == 0 && d5 > 0 && totalWeight <= dUpTo4)
                        id = d5;
                }

                // A weight above every configured limit, or no configured ids, falls back to the
                // single saved PremiumShipping id.
                if (id == 0)
                    id = shopSettings.PremiumShipping;

                // reselected is set only when the saved id is also 0. It marks that the id now
                // comes from a database search and should be stored for later calls.
                var reselected = false;
                if (id == 0)
                {
                    reselected = true;
                    try
                    {
                        // Strictest search: active, own method, main id 0, priority above zero, a
                        // tracking URL template and an Amazon or eBay carrier code. The "AND ("
                        // and "OR ... )" fragments group the two carrier-code tests together.
                        // ExecuteFirst returns the first match, and a failed query is only logged.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .Where(Columns.MainVersandart, "0")
                            .WhereRaw("AND", Columns.Prioritaet, "> 0")
                            .WhereRaw("AND", Columns.TrackingUrlTemplate, "is not null")
                            .WhereRaw("AND (", Columns.AmazonCarrierCode, "is not null")
                            .WhereRaw("OR", Columns.EbayCarrierCode, "is not null)")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Second try: same as above but no longer requires a tracking URL
                        // template.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .Where(Columns.MainVersandart, "0")
                            .WhereRaw("AND", Columns.Prioritaet, "> 0")
                            .WhereRaw("AND (", Columns.AmazonCarrierCode, "is not null")
                            .WhereRaw("OR", Columns.EbayCarrierCode, "is not null)")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Third try: drops the carrier-code requirement.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .Where(Columns.MainVersandart, "0")
                            .WhereRaw("AND", Columns.Prioritaet, "> 0")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Fourth try: also allows rows whose MainVersandart is not 0.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .WhereRaw("AND", Columns.Prioritaet, "> 0")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Fifth try: any active row with a priority above zero.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .WhereRaw("AND", Columns.Prioritaet, "> 0")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Last try: any row with a priority above zero, whether active or not.
                        result = wawi.Select<TVersandart>()
                            .WhereRaw("AND", Columns.Prioritaet, "> 0")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }

                // Runs only after a database search. Since PremiumShipping was 0 to reach it, the
                // settings are saved only when a search actually found a non-zero id. That id then
                // becomes the saved fallback for the next order.
                if (reselected && id != shopSettings.PremiumShipping)
                {
                    shopSettings.PremiumShipping = id;
                    SettingsConnector.SaveSettings(unicorn, "Core", shop, shopSettings, true);
                }

                // The row is reloaded by id with the priority filter again. A tier or saved id
                // that points to a row with priority 0, or to no row, gives no usable result, and
                // GetDefaultShipping then carries on with its own selection.
                return wawi.Select<TVersandart>().Where(Columns.ID, id).WhereRaw("AND", Columns.Prioritaet, "> 0").ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the shipping-method row for an order, or null if any step outside the inner try
        /// blocks throws. The steps are: priority shipping if applicable, then weight tier, then
        /// the saved DefaultShipping id, then progressively looser queries, and finally a lookup of
        /// the chosen id. The weight, country and tier logic is a separate copy of that in
        /// GetPrioShipping, so a change to one does not reach the other.
        /// </summary>
        public static TVersandart GetDefaultShipping(DatabaseConnector wawi, Bestellung bestellung,
            ShopSettings shopSettings, DatabaseConnector unicorn, UShop shop)
        {
            try
            {
                TVersandart result = null;
                // Orders with priority 0 or less skip the premium path. A null result or an
                // exception from it also falls through to the default rules below.
                if (bestellung.Priorität > 0)
                {
                    try
                    {
                        result = GetPrioShipping(wawi, bestellung, shopSettings, unicorn, shop);
                        if (result != null)
                            return result;
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }
                }

                var id = 0L;

                // Same weight sum as in GetPrioShipping: Menge times VersandGewicht, or
                // ArtikelGewicht when VersandGewicht is not positive. A failure keeps the partial
                // sum.
                var totalWeight = 0.0;
                try
                {
                    foreach (var artikel in bestellung.Artikel)
                    {
                        totalWeight += System.Convert.ToDouble(artikel.Menge) * (artikel.VersandGewicht > 0
                            ? artikel.VersandGewicht
                            : artikel.ArtikelGewicht);
                    }
                }
                catch (Exception x)
                {
                    Log.Warning(x);
                }

                var country = Land.DE;
                try
                {
                    // Delivery address country first, then the customer's address. DE remains if
                    // both reads fail.
                    if (bestellung.Lieferanschrift != null &&
                        bestellung.Lieferanschrift.Adresse != null &&
                        bestellung.Lieferanschrift.Adresse.Land != null)
                        country = bestellung.Lieferanschrift.Adresse.Land;
                    else
                        country = bestellung.Kunde.Adresse.Land;
                }
                catch (Exception x)
                {
                    Log.Warning(x);
                }

                var dUpTo = 0.0;
                var dUpTo1 = 0.0;
                var dUpTo2 = 0.0;
                var dUpTo3 = 0.0;
                var dUpTo4 = 0.0;
                var d1 = 0L;
                var d2 = 0L;
                var d3 = 0L;
                var d4 = 0L;
                var d5 = 0L;

                var locationLoaded = false;
                // The region order is DE, AU and CH by ISO code, then EU, then everything else,
                // reading the DefaultShipping settings instead of the premium ones.
                if (!locationLoaded && country.Iso2.Equals(Land.DE.Iso2))
                {
                    dUpTo = shopSettings.DefaultShippingDe1UpTo;
                    dUpTo1 = shopSettings.DefaultShippingDe2UpTo;
                    dUpTo2 = shopSettings.DefaultShippingDe3UpTo;
                    dUpTo3 = shopSettings.DefaultShippingDe4UpTo;
                    dUpTo4 = shopSettings.DefaultShippingDe5UpTo;
                    d1 = shopSettings.DefaultShippingDe1;
                    d2 = shopSettings.DefaultShippingDe2;
                    d3 = shopSettings.DefaultShippingDe3;
                    d4 = shopSettings.DefaultShippingDe4;
                    d5 = shopSettings.DefaultShippingDe5;
                    locationLoaded = true;
                }

                if (!locationLoaded && country.Iso2.Equals(Land.AU.Iso2))
                {
                    dUpTo = shopSettings.DefaultShippingAu1UpTo;
                    dUpTo1 = shopSettings.DefaultShippingAu2UpTo;
                    dUpTo2 = shopSettings.DefaultShippingAu3UpTo;
                    dUpTo3 = shopSettings.DefaultShippingAu4UpTo;
                    dUpTo4 = shopSettings.DefaultShippingAu5UpTo;
                    d1 = shopSettings.DefaultShippingAu1;
                    d2 = shopSettings.DefaultShippingAu2;
                    d3 = shopSettings.DefaultShippingAu3;
                    d4 = shopSettings.DefaultShippingAu4;
                    d5 = shopSettings.DefaultShippingAu5;
                    locationLoaded = true;
                }

                if (!locationLoaded && country.Iso2.Equals(Land.CH.Iso2))
                {
                    dUpTo = shopSettings.DefaultShippingCh1UpTo;
                    dUpTo1 = shopSettings.DefaultShippingCh2UpTo;
                    dUpTo2 = shopSettings.DefaultShippingCh3UpTo;
                    dUpTo3 = shopSettings.DefaultShippingCh4UpTo;
                    dUpTo4 = shopSettings.DefaultShippingCh5UpTo;
                    d1 = shopSettings.DefaultShippingCh1;
                    d2 = shopSettings.DefaultShippingCh2;
                    d3 = shopSettings.DefaultShippingCh3;
                    d4 = shopSettings.DefaultShippingCh4;
                    d5 = shopSettings.DefaultShippingCh5;
                    locationLoaded = true;
                }

                if (!locationLoaded && country.Eu)
                {
                    dUpTo = shopSettings.DefaultShippingEu1UpTo;
                    dUpTo1 = shopSettings.DefaultShippingEu2UpTo;
                    dUpTo2 = shopSettings.DefaultShippingEu3UpTo;
                    dUpTo3 = shopSettings.DefaultShippingEu4UpTo;
                    dUpTo4 = shopSettings.DefaultShippingEu5UpTo;
                    d1 = shopSettings.DefaultShippingEu1;
                    d2 = shopSettings.DefaultShippingEu2;
                    d3 = shopSettings.DefaultShippingEu3;
                    d4 = shopSettings.DefaultShippingEu4;
                    d5 = shopSettings.DefaultShippingEu5;
                    locationLoaded = true;
                }
                if (!locationLoaded && !country.Eu)
                {
                    dUpTo = shopSettings.DefaultShippingWo1UpTo;
                    dUpTo1 = shopSettings.DefaultShippingWo2UpTo;
                    dUpTo2 = shopSettings.DefaultShippingWo3UpTo;
                    dUpTo3 = shopSettings.DefaultShippingWo4UpTo;
                    dUpTo4 = shopSettings.DefaultShippingWo5UpTo;
                    d1 = shopSettings.DefaultShippingWo1;
                    d2 = shopSettings.DefaultShippingWo2;
                    d3 = shopSettings.DefaultShippingWo3;
                    d4 = shopSettings.DefaultShippingWo4;
                    d5 = shopSettings.DefaultShippingWo5;
                    locationLoaded = true;
                }

                if (locationLoaded)
                {
                    // The first tier in order 1 to 5 with a non-zero id and a weight at or below
                    // its limit decides. For example, weight 0.5 with tier 1 limit 1 and id 7
                    // picks 7 without looking at later tiers.
                    if (id == 0 && d1 > 0 && totalWeight <= dUpTo)
                        id = d1;
                    if (id == 0 && d2 > 0 && totalWeight <= dUpTo1)
                        id = d2;
                    if (id == 0 && d3 > 0 && totalWeight <= dUpTo2)
                        id = d3;
                    if (id == 0 && d4 > 0 && totalWeight <= dUpTo3)
                        id = d4;
                    if (id == 0 && d5 > 0 && totalWeight <= dUpTo4)
                        id = d5;
                }

                // When no tier matches, the saved DefaultShipping id is used. Only when that is
                // also 0 does the database search below start.
                if (id == 0)
                    id = shopSettings.DefaultShipping;

                var reselected = false;
                if (id == 0)
                {
                    reselected = true;
                    try
                    {
                        // Strictest search without a priority filter: active, own method, main id
                        // 0, tracking URL template and an Amazon or eBay carrier code.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .Where(Columns.MainVersandart, "0")
                            .WhereRaw("AND", Columns.TrackingUrlTemplate, "is not null")
                            .WhereRaw("AND (", Columns.AmazonCarrierCode, "is not null")
                            .WhereRaw("OR", Columns.EbayCarrierCode, "is not null)")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Drops the tracking URL template requirement.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .Where(Columns.MainVersandart, "0")
                            .WhereRaw("AND (", Columns.AmazonCarrierCode, "is not null")
                            .WhereRaw("OR", Columns.EbayCarrierCode, "is not null)")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Drops the carrier-code requirement.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .Where(Columns.MainVersandart, "0")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Also allows rows whose MainVersandart is not 0.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .Where(Columns.EigeneVersandart, "1")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Any active row.
                        result = wawi.Select<TVersandart>()
                            .Where(Columns.Aktiv, "Y")
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }
                if (id == 0)
                {
                    try
                    {
                        // Any row at all, as the final fallback.
                        result = wawi.Select<TVersandart>()
                            .ExecuteFirst();
                    }
                    catch (Exception x)
                    {
                        Log.Warning(x);
                    }

                    if (result != null)
                        id = result.Id;
                }

                // Because DefaultShipping was 0 to get here, this saves only a non-zero id found
                // by the searches. Later orders then skip the searches.
                if (reselected && id != shopSettings.DefaultShipping)
                {
                    shopSettings.DefaultShipping = id;
                    SettingsConnector.SaveSettings(unicorn, "Core", shop, shopSettings, true);
                }

                // Final lookup by the chosen id with no other filter. This lookup also covers the
                // tier and saved-id paths, which never checked whether the row exists.
                return wawi.Select<TVersandart>().Where(Columns.ID, id).ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e);
                return null;
            }
        }

        /// <summary>
        /// Carrier resolved by GetLogistiker(UShop) for this row, reused on later calls. It is only
        /// set on a successful lookup, so a miss is retried every time.
        /// </summary>
        private ILogistiker logistiker;

        /// <summary>
        /// Resolves the carrier in a fixed order: the Amazon carrier code, then the eBay code, then
        /// the numeric Versanddienstleister value, then the tracking URL template, and finally the
        /// method name. The first hit is cached and returned. Null means none of them matched.
        /// </summary>
        public ILogistiker GetLogistiker(UShop uShop)
        {
            // A cached carrier is reused only if it has a name with content. Otherwise the lookup
            // runs again.
            if (logistiker != null && logistiker.Name.HasContent(false))
            {
                return logistiker;
            }

            // The marketplace carrier codes are tried before the numeric provider column.
            var dienst = LogistikerUtils.GetLogistiker(uShop, this.AmazonCarrierCode) ??
                         LogistikerUtils.GetLogistiker(uShop, this.EbayCarrierCode);

            if (dienst != null)
            {
                logistiker = dienst;
                return logistiker;
            }

            // The int? argument makes this call resolve to the static overload below.
            if (this.Versanddienstleister != null)
            {
                dienst = GetLogistiker(this.Versanddienstleister);
            }

            if (dienst != null)
            {
                logistiker = dienst;
                return logistiker;
            }

            // The tracking URL template and the free-text name are the last sources tried.
            dienst = LogistikerUtils.GetLogistiker(uShop, this.TrackingUrlTemplate) ??
                     LogistikerUtils.GetLogistiker(uShop, this.Name);

            if (dienst == null)
            {
                return null;
            }

            logistiker = dienst;
            return logistiker;
        }

        /// <summary>
        /// Maps the numeric provider value to a new carrier instance on each call.
        /// </summary>
        public static ILogistiker GetLogistiker(int? versanddienstleister)
        {
            // A null or negative value means no carrier.
            if (versanddienstleister == null || versanddienstleister < 0)
            {
                return null;
            }

            switch (versanddienstleister)
            {
                // Both 0 and 1 give DHL. 2 gives DPD, 3 Hermes and 4 DeutschePost. Any higher
                // value returns null.
                case 0:
                case 1:
                    return new DHL();
                case 2:
                    return new DPD();
                case 3:
                    return new Hermes();
                case 4:
                    return new DeutschePost();
                default:
                    return null;
            }
        }
    }
}
