/*
 * Resolves the shipping prices of one delivery mode for an item. The constructor passes the mode
 * and the item's attribute list to GetPricing. GetPricing maps the mode to an outgoing mode name
 * and to two attribute titles, one for the main price and one for the additional price, and reads
 * each title through GetAttribute. A price of -1 means the value could not be read: either parsing
 * failed, or a lookup threw and the constructor fell back.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Logging;

#endregion

namespace Draderel.Marketplace.CDiscount
{
    public class DeliveryInfo
    {
        public DeliveryModes Mode { get; set; }

        /// <summary>
        /// Holds the name chosen in GetPricing, which is not always the enum name. It stays null
        /// when the constructor falls back after an exception.
        /// </summary>
        public string ModeString { get; set; }

        /// <summary>
        /// Price read from the mode's "...Main" attribute, or -1 when that attribute is absent or
        /// unparsable.
        /// </summary>
        public decimal Main { get; set; }

        /// <summary>
        /// Price read from the mode's "...Additional" attribute, with the same -1 convention as
        /// Main.
        /// </summary>
        public decimal Additional { get; set; }

        public DeliveryInfo(DeliveryModes mode, List<ArtikelAttribut> artikelAttribute)
        {
            Mode = mode;
            try
            {
                decimal main;
                decimal additional;
                string modeString;
                // The results go through locals because properties cannot be passed as out
                // arguments. Since the properties are assigned only after GetPricing returns, a
                // throw inside it leaves all three unset here.
                GetPricing(artikelAttribute, Mode, out main, out additional, out modeString);
                Main = main;
                ModeString = modeString;
                Additional = additional;
            }
            catch (Exception e)
            {
                // Any exception from the lookup lands here, most likely from First when no
                // attribute carries the wanted title. Both prices are then marked -1, so one
                // missing title also discards a price that was already read.
                Log.Verbose($"CdiscountArtikel attribute missing: {Mode}: {e.Message}");
                Main = -1;
                Additional = -1;
            }
        }

        /// <summary>
        /// Each case sets all three out values, which the compiler requires before return. For
        /// example, Usual reads DeliveryUsualMain and DeliveryUsualAdditional but reports its mode
        /// as BigParcelStandard.
        /// </summary>
        private void GetPricing(List<ArtikelAttribut> artikelAttribute, DeliveryModes mode, out decimal main, out decimal additional, out string modeString)
        {
            string attributeString;
            switch (mode)
            {
                case DeliveryModes.Registered:
                    modeString = "Registered";
                    attributeString = "DeliveryRegisteredMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryRegisteredAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.Tracked:
                    modeString = "Tracked";
                    attributeString = "DeliveryTrackedMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryTrackedAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.Comfort:
                    modeString = "BigParcelComfort";
                    attributeString = "DeliveryComfortMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryComfortAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.Eco:
                    modeString = "BigParcelEco";
                    attributeString = "DeliveryEcoMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryEcoAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.Usual:
                    modeString = "BigParcelStandard";
                    attributeString = "DeliveryUsualMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryUsualAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.Express:
                    modeString = "Express";
                    attributeString = "DeliveryExpressMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryExpressAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.SoColissimo:
                    modeString = "SoColissimo";
                    attributeString = "DeliverySoColissimoMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliverySoColissimoAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.MondialRelay:
                    modeString = "MondialRelay";
                    attributeString = "DeliveryMondialRelayMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryMondialRelayAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                case DeliveryModes.RelaisColis:
                    modeString = "RelaisColis";
                    attributeString = "DeliveryRelaisColisMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryRelaisColisAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
                // Any mode not listed above falls back to the Standard attribute titles and name.
                default:
                    modeString = "Standard";
                    attributeString = "DeliveryStandardMain";
                    main = GetAttribute(artikelAttribute, attributeString);
                    attributeString = "DeliveryStandardAdditional";
                    additional = GetAttribute(artikelAttribute, attributeString);
                    break;
            }
        }

        /// <summary>
        /// The second parameter is an attribute title, not a mode name.
        /// </summary>
        private decimal GetAttribute(List<ArtikelAttribut> artikelAttribute, string modeString)
        {
            decimal tmp;
            // First throws InvalidOperationException when no title matches, and that exception
            // reaches the constructor's catch. The match uses string.Equals, which is
            // case-sensitive and ordinal. TryParse uses the current culture, so whether "4,99" or
            // "4.99" parses depends on it.
            if (!decimal.TryParse(artikelAttribute.First(attribut => attribut.Titel.Equals(modeString)).Wert, out tmp))
            {
                // An unparsable value such as "abc" yields -1 instead of throwing, which matches
                // the constructor's fallback marker.
                tmp = -1;
            }

            return tmp;
        }
    }
}
