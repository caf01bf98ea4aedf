/*
 * Maps tversandart shipping method rows to typed properties, converts a row into the exchange type
 * Versandart, and picks a default shipping method for an order. GetDefaultShipping sums the
 * order's weight and picks a country group (DE, AU, CH, EU or the rest) from the delivery or
 * customer address. It reads that group's five weight tiers from ShopSettings, takes the first
 * tier that fits, falls back to ShopSettings.DefaultShipping, and finally loads the chosen row by
 * its key. Failures while summing the weight or reading the address are logged and that step's
 * result so far is kept; any other failure yields null.
 */
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TVersandart : WawiTable, ITransformable<Versandart>
    {
        /// <summary>
        /// Id and kVersandart are aliases with the same value as ID, so all three name ordinal 0;
        /// only ID is registered.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            Name,
            Price,
            Aktiv,
            Inet,
            ZahlungsInfo,
            MwSt,
            DruckText,
            VKFreiAB,
            AuftragsText,
            Logistik,
            ZusatzGewicht,
            EigeneVersandart,
            MainVersandart,
            VerwiegePflicht,
            VersandVorlage,
            AdressExportVorlage,
            TrackingIDEingabePflicht,
            Express,
            TrackingIDRegex,
            TrackingIDVon,
            TrackingIDBis,
            VersandMailNichtSenden,
            Id = ID, kVersandart = ID
        }


        public TVersandart() : base(typeof (Columns))
        {
        }

        public override string TableName => "tversandart";

        /// <summary>
        /// Nullable key; Convert turns a null ID into WawiId 0.
        /// </summary>
        public long? ID
        {
            get
            {
                return this[(int) Columns.ID];
            }
            set
            {
                this[(int) Columns.ID] = value;
            }
        }

        public string Name
        {
            get
            {
                return this[(int) Columns.Name];
            }
            set
            {
                this[(int) Columns.Name] = value;
            }
        }

        public decimal? Price
        {
            get
            {
                return this[(int) Columns.Price];
            }
            set
            {
                this[(int) Columns.Price] = value;
            }
        }

        /// <summary>
        /// Aktiv comes from the string column cAktiv and is turned into bool by DecodeStringBool,
        /// while EigeneVersandart, VerwiegePflicht and Express use DecodeIntBool on their n
        /// columns. The setters of all four hand the bool to the indexer unchanged.
        /// </summary>
        public bool Aktiv
        {
            get
            {
                return DecodeStringBool((int) Columns.Aktiv);
            }
            set
            {
                this[(int) Columns.Aktiv] = value;
            }
        }

        public string Inet
        {
            get
            {
                return this[(int) Columns.Inet];
            }
            set
            {
                this[(int) Columns.Inet] = value;
            }
        }

        public string ZahlungsInfo
        {
            get
            {
                return this[(int) Columns.ZahlungsInfo];
            }
            set
            {
                this[(int) Columns.ZahlungsInfo] = value;
            }
        }

        public float? MwSt
        {
            get
            {
                return this[(int) Columns.MwSt];
            }
            set
            {
                this[(int) Columns.MwSt] = value;
            }
        }

        public string DruckText
        {
            get
            {
                return this[(int) Columns.DruckText];
            }
            set
            {
                this[(int) Columns.DruckText] = value;
            }
        }

        public decimal? VKFreiAB
        {
            get
            {
                return this[(int) Columns.VKFreiAB];
            }
            set
            {
                this[(int) Columns.VKFreiAB] = value;
            }
        }

        public string AuftragsText
        {
            get
            {
                return this[(int) Columns.AuftragsText];
            }
            set
            {
                this[(int) Columns.AuftragsText] = value;
            }
        }

        public int? Logistik
        {
            get
            {
                return this[(int) Columns.Logistik];
            }
            set
            {
                this[(int) Columns.Logistik] = value;
            }
        }

        public float? ZusatzGewicht
        {
            get
            {
                return this[(int) Columns.ZusatzGewicht];
            }
            set
            {
                this[(int) Columns.ZusatzGewicht] = value;
            }
        }

        public bool EigeneVersandart
        {
            get
            {
                return DecodeIntBool((int) Columns.EigeneVersandart);
            }
            set
            {
                this[(int) Columns.EigeneVersandart] = value;
            }
        }

        public int? MainVersandart
        {
            get
            {
                return this[(int) Columns.MainVersandart];
            }
            set
            {
                this[(int) Columns.MainVersandart] = value;
            }
        }

        public bool VerwiegePflicht
        {
            get
            {
                return DecodeIntBool((int) Columns.VerwiegePflicht);
            }
            set
            {
                this[(int) Columns.VerwiegePflicht] = value;
            }
        }

        public int? VersandVorlage
        {
            get
            {
                return this[(int) Columns.VersandVorlage];
            }
            set
            {
                this[(int) Columns.VersandVorlage] = value;
            }
        }

        public int? AdressExportVorlage
        {
            get
            {
                return this[(int) Columns.AdressExportVorlage];
            }
            set
            {
                this[(int) Columns.AdressExportVorlage] = value;
            }
        }

        /// <summary>
        /// TrackingIDEingabePflicht, TrackingIDVon, TrackingIDBis and VersandMailNichtSenden are n
        /// columns exposed as nullable byte rather than decoded to bool.
        /// </summary>
        public byte? TrackingIDEingabePflicht
        {
            get
            {
                return this[(int) Columns.TrackingIDEingabePflicht];
            }
            set
            {
                this[(int) Columns.TrackingIDEingabePflicht] = value;
            }
        }

        public bool Express
        {
            get
            {
                return DecodeIntBool((int) Columns.Express);
            }
            set
            {
                this[(int) Columns.Express] = value;
            }
        }

        public string TrackingIDRegex
        {
            get
            {
                return this[(int) Columns.TrackingIDRegex];
            }
            set
            {
                this[(int) Columns.TrackingIDRegex] = value;
            }
        }

        public byte? TrackingIDVon
        {
            get
            {
                return this[(int) Columns.TrackingIDVon];
            }
            set
            {
                this[(int) Columns.TrackingIDVon] = value;
            }
        }

        public byte? TrackingIDBis
        {
            get
            {
                return this[(int) Columns.TrackingIDBis];
            }
            set
            {
                this[(int) Columns.TrackingIDBis] = value;
            }
        }

        public byte? VersandMailNichtSenden
        {
            get
            {
                return this[(int) Columns.VersandMailNichtSenden];
            }
            set
            {
                this[(int) Columns.VersandMailNichtSenden] = value;
            }
        }

        /// <summary>
        /// The database key column is kVersandArt with a capital A, while the enum alias is spelled
        /// kVersandart; only the registered name reaches the database.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID,"kVersandArt");
            RegisterColumn((int) Columns.Name,"cName");
            RegisterColumn((int) Columns.Price,"fPrice");
            RegisterColumn((int) Columns.Aktiv,"cAktiv");
            RegisterColumn((int) Columns.Inet,"cInet");
            RegisterColumn((int) Columns.ZahlungsInfo,"cZahlungsInfo");
            RegisterColumn((int) Columns.MwSt,"fMwSt");
            RegisterColumn((int) Columns.DruckText,"cDruckText");
            RegisterColumn((int) Columns.VKFreiAB,"fVKFreiAB");
            RegisterColumn((int) Columns.AuftragsText,"cAuftragsText");
            RegisterColumn((int) Columns.Logistik,"kLogistik");
            RegisterColumn((int) Columns.ZusatzGewicht,"fZusatzGewicht");
            RegisterColumn((int) Columns.EigeneVersandart,"nEigeneVersandart");
            RegisterColumn((int) Columns.MainVersandart,"kMainVersandart");
            RegisterColumn((int) Columns.VerwiegePflicht,"nVerwiegePflicht");
            RegisterColumn((int) Columns.VersandVorlage,"kVersandVorlage");
            RegisterColumn((int) Columns.AdressExportVorlage,"kAdressExportVorlage");
            RegisterColumn((int) Columns.TrackingIDEingabePflicht,"nTrackingIDEingabePflicht");
            RegisterColumn((int) Columns.Express,"nExpress");
            RegisterColumn((int) Columns.TrackingIDRegex,"cTrackingIDRegex");
            RegisterColumn((int) Columns.TrackingIDVon,"nTrackingIDVon");
            RegisterColumn((int) Columns.TrackingIDBis,"nTrackingIDBis");
            RegisterColumn((int) Columns.VersandMailNichtSenden,"nVersandMailNichtSenden");
        }

        /// <summary>
        /// Copies the key, Name, EigeneVersandart, MainVersandart and Aktiv. Price, tax and
        /// tracking columns are not carried over, and Priorität is 0 for every converted row.
        /// </summary>
        public Versandart Convert()
        {
            Versandart wawiVersandart = new Versandart();
            // System.Convert must be written out because inside this class the name Convert refers
            // to this method. The nullable ID is boxed into the object overload, which maps null
            // to 0.
            wawiVersandart.WawiId = System.Convert.ToInt64(ID);
            wawiVersandart.Name = Name;
            wawiVersandart.EigeneVersandart = EigeneVersandart;
            // A null MainVersandart becomes 0.
            wawiVersandart.MainVersandart = MainVersandart ?? 0;
            wawiVersandart.Aktiv = Aktiv;
            wawiVersandart.Priorität = 0;
            return wawiVersandart;
        }

        public static TVersandart GetDefaultShipping(DatabaseConnector wawi, Bestellung bestellung, ShopSettings shopSettings)
        {
            try
            {
                long shippingId = 0;
                // gewicht is in whatever unit the article weight fields use; the tier limits in
                // ShopSettings are compared against it directly.
                double gewicht = 0;
                Land shippingLand = Land.DE;

                try
                {
                    // Each line's weight is Menge times VersandGewicht, or times ArtikelGewicht
                    // when VersandGewicht is not positive. Example: Menge 2 with VersandGewicht 0
                    // and ArtikelGewicht 1.5 gives 3.0; adding Menge 1 with VersandGewicht 0.8
                    // gives 3.8. An exception mid-loop keeps the sum reached so far.
                    foreach (Artikel artikel in bestellung.Artikel)
                    {
                        gewicht += System.Convert.ToDouble(artikel.Menge) * (artikel.VersandGewicht > 0 ? artikel.VersandGewicht : artikel.ArtikelGewicht);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Warning(ex);
                }

                try
                {
                    // The delivery country wins when the delivery address and its country are set;
                    // otherwise the customer's address country is used. If reading it throws, the
                    // default Land.DE stays. If the customer country is null, shippingLand becomes
                    // null, the Iso2 check below throws, and the outer catch returns null.
                    if (bestellung.Lieferanschrift != null && bestellung.Lieferanschrift.Adresse != null && bestellung.Lieferanschrift.Adresse.Land != null)
                    {
                        shippingLand = bestellung.Lieferanschrift.Adresse.Land;
                    }
                    else
                    {
                        shippingLand = bestellung.Kunde.Adresse.Land;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Warning(ex);
                }

                // The five limits and five shipping keys of the chosen country group; they all
                // stay 0 unless a group matches.
                double kg1upto = 0;
                double kg2upto = 0;
                double kg3upto = 0;
                double kg4upto = 0;
                double kg5upto = 0;

                long shipping1facnr = 0;
                long shipping2facnr = 0;
                long shipping3facnr = 0;
                long shipping4facnr = 0;
                long shipping5facnr = 0;

                bool found = false;

                // Groups are tried in this order, and found stops later matches, so DE, AU and CH
                // take their own tiers even if their Land marks them as EU. The last two
                // conditions cover Eu true and Eu false, so exactly one group always matches.
                if (!found && shippingLand.Iso2.Equals(Land.DE.Iso2))
                {
                    kg1upto = shopSettings.DefaultShippingDe1UpTo;
                    kg2upto = shopSettings.DefaultShippingDe2UpTo;
                    kg3upto = shopSettings.DefaultShippingDe3UpTo;
                    kg4upto = shopSettings.DefaultShippingDe4UpTo;
                    kg5upto = shopSettings.DefaultShippingDe5UpTo;

                    shipping1facnr = shopSettings.DefaultShippingDe1;
                    shipping2facnr = shopSettings.DefaultShippingDe2;
                    shipping3facnr = shopSettings.DefaultShippingDe3;
                    shipping4facnr = shopSettings.DefaultShippingDe4;
                    shipping5facnr = shopSettings.DefaultShippingDe5;

                    found = true;
                }

                if (!found && shippingLand.Iso2.Equals(Land.AU.Iso2))
                {
                    kg1upto = shopSettings.DefaultShippingAu1UpTo;
                    kg2upto = shopSettings.DefaultShippingAu2UpTo;
                    kg3upto = shopSettings.DefaultShippingAu3UpTo;
                    kg4upto = shopSettings.DefaultShippingAu4UpTo;
                    kg5upto = shopSettings.DefaultShippingAu5UpTo;

                    shipping1facnr = shopSettings.DefaultShippingAu1;
                    shipping2facnr = shopSettings.DefaultShippingAu2;
                    shipping3facnr = shopSettings.DefaultShippingAu3;
                    shipping4facnr = shopSettings.DefaultShippingAu4;
                    shipping5facnr = shopSettings.DefaultShippingAu5;

                    found = true;
                }

                if (!found && shippingLand.Iso2.Equals(Land.CH.Iso2))
                {
                    kg1upto = shopSettings.DefaultShippingCh1UpTo;
                    kg2upto = shopSettings.DefaultShippingCh2UpTo;
                    kg3upto = shopSettings.DefaultShippingCh3UpTo;
                    kg4upto = shopSettings.DefaultShippingCh4UpTo;
                    kg5upto = shopSettings.DefaultShippingCh5UpTo;

                    shipping1facnr = shopSettings.DefaultShippingCh1;
                    shipping2facnr = shopSettings.DefaultShippingCh2;
                    shipping3facnr = shopSettings.DefaultShippingCh3;
                    shipping4facnr = shopSettings.DefaultShippingCh4;
                    shipping5facnr = shopSettings.DefaultShippingCh5;

                    found = true;
                }

                if (!found && shippingLand.Eu)
                {
                    kg1upto = shopSettings.DefaultShippingEu1UpTo;
                    kg2upto = shopSettings.DefaultShippingEu2UpTo;
                    kg3upto = shopSettings.DefaultShippingEu3UpTo;
                    kg4upto = shopSettings.DefaultShippingEu4UpTo;
                    kg5upto = shopSettings.DefaultShippingEu5UpTo;

                    shipping1facnr = shopSettings.DefaultShippingEu1;
                    shipping2facnr = shopSettings.DefaultShippingEu2;
                    shipping3facnr = shopSettings.DefaultShippingEu3;
                    shipping4facnr = shopSettings.DefaultShippingEu4;
                    shipping5facnr = shopSettings.DefaultShippingEu5;

                    found = true;
                }

                if (!found && !shippingLand.Eu)
                {
                    kg1upto = shopSettings.DefaultShippingWo1UpTo;
                    kg2upto = shopSettings.DefaultShippingWo2UpTo;
                    kg3upto = shopSettings.DefaultShippingWo3UpTo;
                    kg4upto = shopSettings.DefaultShippingWo4UpTo;
                    kg5upto = shopSettings.DefaultShippingWo5UpTo;

                    shipping1facnr = shopSettings.DefaultShippingWo1;
                    shipping2facnr = shopSettings.DefaultShippingWo2;
                    shipping3facnr = shopSettings.DefaultShippingWo3;
                    shipping4facnr = shopSettings.DefaultShippingWo4;
                    shipping5facnr = shopSettings.DefaultShippingWo5;

                    found = true;
                }

                if (found)
                {
                    // Tiers are tried from 1 to 5, and the first one with a key above 0 and
                    // gewicht not above its limit wins; the shippingId == 0 test stops later tiers
                    // from overwriting it. Tiers are not sorted, so a larger limit in an earlier
                    // tier wins. Example: limits 2, 5 and 10 with keys 11, 12 and 13 and gewicht
                    // 3.8: tier 1 fails (3.8 > 2) and tier 2 gives 12. A tier with key 0 is
                    // skipped however high its limit.
                    if (shippingId == 0 && shipping1facnr > 0 && gewicht <= kg1upto)
                    {
                        shippingId = shipping1facnr;
                    }

                    if (shippingId == 0 && shipping2facnr > 0 && gewicht <= kg2upto)
                    {
                        shippingId = shipping2facnr;
                    }

                    if (shippingId == 0 && shipping3facnr > 0 && gewicht <= kg3upto)
                    {
                        shippingId = shipping3facnr;
                    }

                    if (shippingId == 0 && shipping4facnr > 0 && gewicht <= kg4upto)
                    {
                        shippingId = shipping4facnr;
                    }

                    if (shippingId == 0 && shipping5facnr > 0 && gewicht <= kg5upto)
                    {
                        shippingId = shipping5facnr;
                    }
                }

                // If no tier fits, for example gewicht 12 with the limits above, the shop-wide
                // DefaultShipping is used. If that is also 0, null is returned without a query.
                if (shippingId == 0)
                {
                    shippingId = shopSettings.DefaultShipping;
                }

                if (shippingId == 0)
                {
                    return null;
                }

                // The key is matched against kVersandArt alone; Aktiv and the other columns are
                // not filtered.
                return wawi.Select<TVersandart>().Where(Columns.ID, shippingId).ExecuteFirst();
            }
            catch (System.Exception ex)
            {
                // Exceptions from the group and tier lookup or from the query, such as one caused
                // by a null shopSettings, are logged as a warning and turn into null, so callers
                // get either a row or null.
                Log.Warning(ex);
                return null;
            }
        }
    }
}
