/*
 * Wraps the per-article settings stored in SettingsBase as typed properties. Booleans and integers
 * are stored as text, and money amounts as whole hundredths. Load fills an instance from
 * UEinstellungenArtikel.GetMappings, either on a passed DatabaseConnector or inside
 * DatabaseConnector.DoWith. Apply copies Aktiv, PortalId and PortalName onto an Artikel, and Set
 * reads the same three values back from one. Update is Load followed by the caller's setter on the
 * loaded instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Common.Settings
{
    public class ArtikelSettings : SettingsBase
    {
        /// <summary>
        /// Builds a separate instance from GetMappingsCopy, so changing the copy's settings or
        /// mappings does not touch this one, unlike To&lt;T&gt;, which shares them.
        /// </summary>
        public ArtikelSettings GetCopy()
        {
            var settings = new ArtikelSettings();
            settings.SetData(GetMappingsCopy());
            return settings;
        }

        /// <summary>
        /// Three-state flag: passing null as the default lets the getter return null when the key
        /// is unset, instead of false.
        /// </summary>
        public bool? Aktiv
        {
            get
            {
                return GetBoolSetting("Aktiv", null);
            }
            set
            {
                SetSetting("Aktiv", value);
            }
        }

        public string PortalId
        {
            get
            {
                return GetSetting("PortalId");
            }
            set
            {
                SetSetting("PortalId", value);
            }
        }

        public string PortalName
        {
            get
            {
                return GetSetting("PortalName");
            }
            set
            {
                SetSetting("PortalName", value);
            }
        }

        /// <summary>
        /// Zero and negative values are written as null instead of a number. The getter falls back
        /// to 0 through GetIntSetting.
        /// </summary>
        public long MaxMenge
        {
            get
            {
                return GetIntSetting("MaxMenge");
            }
            set
            {
                if (value > 0)
                {
                    SetSetting("MaxMenge", value);
                }
                else
                {
                    SetSetting("MaxMenge", null);
                }
            }
        }

        public bool FeatureBoldTitle
        {
            get
            {
                return GetBoolSetting("FeatureBoldTitle");
            }
            set
            {
                SetSetting("FeatureBoldTitle", value);
            }
        }

        public bool FeatureBackGroundColor
        {
            get
            {
                return GetBoolSetting("FeatureBackGroundColor");
            }
            set
            {
                SetSetting("FeatureBackGroundColor", value);
            }
        }

        public bool FeatureGallery
        {
            get
            {
                return GetBoolSetting("FeatureGallery");
            }
            set
            {
                SetSetting("FeatureGallery", value);
            }
        }

        public bool FeatureCategory
        {
            get
            {
                return GetBoolSetting("FeatureCategory");
            }
            set
            {
                SetSetting("FeatureCategory", value);
            }
        }

        public bool FeatureHomePage
        {
            get
            {
                return GetBoolSetting("FeatureHomePage");
            }
            set
            {
                SetSetting("FeatureHomePage", value);
            }
        }

        public bool FeatureHomePageImage
        {
            get
            {
                return GetBoolSetting("FeatureHomePageImage");
            }
            set
            {
                SetSetting("FeatureHomePageImage", value);
            }
        }

        public bool FeatureXxlImage
        {
            get
            {
                return GetBoolSetting("FeatureXxlImage");
            }
            set
            {
                SetSetting("FeatureXxlImage", value);
            }
        }

        public Dictionary<string, string> VersandkostenArtikel
        {
            get
            {
                return GetMapping("VersandkostenArtikel");
            }
            set
            {
                SetMapping("VersandkostenArtikel", value);
            }
        }

        /// <summary>
        /// Amounts are stored as whole hundredths and read back through GetSdMapping, which divides
        /// by 100: 4.90 is written as 490 and read as 4.9.
        /// </summary>
        public Dictionary<string, double> VersandkostenGroup
        {
            get
            {
                return GetSdMapping("VersandkostenGroup");
            }
            set
            {
                // A null or empty dictionary is ignored, so the stored mapping is kept. This
                // setter cannot clear it.
                if (value != null && value.Count > 0)
                {
                    // Convert.ToInt32 rounds to the nearest integer, so 1.005 becomes 100 or 101
                    // depending on its binary form. Amounts above about 21.47 million overflow and
                    // throw.
                    var settingValue = value.ToDictionary(original => original.Key, original => Convert.ToInt32((double)original.Value * 100));
                    SetMapping("VersandkostenGroup", settingValue);
                }

            }
        }

        public bool RicardoCumulativeShipping
        {
            get
            {
                return GetBoolSetting("RicardoCumulativeShipping");
            }
            set
            {
                SetSetting("RicardoCumulativeShipping", value);
            }
        }

        public long RicardoDeliveryId
        {
            get
            {
                // Falls back to 10 when the key is missing or unreadable.
                return GetIntSetting("RicardoDeliveryId", 10);
            }
            set
            {
                SetSetting("RicardoDeliveryId", value);
            }
        }

        /// <summary>
        /// Stored and read in the same hundredths format as VersandkostenGroup, with the same rule
        /// that null or empty input leaves the stored mapping unchanged.
        /// </summary>
        public Dictionary<string, double> ShippingCostFreeLimit
        {
            get
            {
                return GetSdMapping("ShippingCostFreeLimit");
            }
            set
            {
                if (value != null && value.Count > 0)
                {
                    var settingValue = value.ToDictionary(original => original.Key, original => Convert.ToInt32((double)original.Value * 100));
                    SetMapping("ShippingCostFreeLimit", settingValue);
                }

            }
        }

        public Dictionary<string, double> ShippingCostMaximums
        {
            get
            {
                return GetSdMapping("ShippingCostMaximums");
            }
            set
            {
                if (value != null && value.Count > 0)
                {
                    var settingValue = value.ToDictionary(original => original.Key, original => Convert.ToInt32((double)original.Value * 100));
                    SetMapping("ShippingCostMaximums", settingValue);
                }

            }
        }

        /// <summary>
        /// Goes through the double branch of SetSetting, so it is written as hundredths. The
        /// default 999999.99 is used when the key is unset.
        /// </summary>
        public double ShippingCostFree
        {
            get
            {
                return GetDoubleSetting("ShippingCostFree", 999999.99);
            }
            set
            {
                SetSetting("ShippingCostFree", value);
            }
        }

        /// <summary>
        /// Writes the three values into the article's ValueUser fields. Only an explicit false sets
        /// InactiveReason; null leaves it as it is.
        /// </summary>
        public void Apply(Artikel artikel)
        {
            artikel.MultiAktiv.ValueUser = this.Aktiv;
            artikel.MultiPortalId.ValueUser = this.PortalId;
            artikel.MultiPortalName.ValueUser = this.PortalName;

            if (this.Aktiv == false)
            {
                artikel.InactiveReason = "ArtikelSettings";
            }
        }

        /// <summary>
        /// Reverse of Apply: takes the same three ValueUser values from the article into this
        /// instance.
        /// </summary>
        public void Set(Artikel artikel)
        {
            this.Aktiv = artikel.MultiAktiv.ValueUser;
            this.PortalId = artikel.MultiPortalId.ValueUser;
            this.PortalName = artikel.MultiPortalName.ValueUser;
        }

        /// <summary>
        /// Runs the connector overload inside DatabaseConnector.DoWith with a new UnicornLogin and
        /// returns what that overload returns.
        /// </summary>
        public static ArtikelSettings Load(UShop shop, Artikel artikel)
        {
            return DatabaseConnector.DoWith((unicorn) => {
                return Load(unicorn, shop, artikel);
            }, new UnicornLogin());
        }

        public static ArtikelSettings Load(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = new ArtikelSettings();

            // The loaded outer dictionary becomes this object's mappings, and its "Settings" entry
            // becomes the flat settings.
            settings.SetData(UEinstellungenArtikel.GetMappings(unicorn, shop, artikel));

            return settings;
        }

        /// <summary>
        /// Loads the current settings for shop and article, lets the setter change them, and
        /// returns that same instance.
        /// </summary>
        public static ArtikelSettings Update(UShop shop, string user, Artikel artikel, Action<ArtikelSettings> setter)
        {
            var settings = Load(shop, artikel);

            setter.Invoke(settings);

            return settings;
        }

        public static ArtikelSettings Update(DatabaseConnector unicorn, UShop shop, string user, Artikel artikel, Action<ArtikelSettings> setter)
        {
            var settings = Load(unicorn, shop, artikel);

            setter.Invoke(settings);

            return settings;
        }
    }
}
