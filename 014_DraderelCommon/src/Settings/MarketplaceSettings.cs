using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Common.Settings
{
    public class MarketplaceSettings : SettingsBase
    {
        public MarketplaceSettings GetCopy()
        {
            var settings = new MarketplaceSettings();
            settings.SetData(GetMappingsCopy());
            return settings;
        }

        public Dictionary<long, string> VersandKlassenMapping
        {
            get
            {
                return GetIsMapping("VersandKlassenMapping");
            }
            set
            {
                if (!IsAllowed()) { return; }
                SetMapping("VersandKlassenMapping", value);
            }
        }

        public Dictionary<long, long> VersandKlassenLieferzeitAddMapping
        {
            get
            {
                return GetIiMapping("VersandKlassenLieferzeitAddMapping");
            }
            set
            {
                if (!IsAllowed()) { return; }
                SetMapping("VersandKlassenLieferzeitAddMapping", value);
            }
        }

        public Dictionary<long, string> VersandKlassenVersandkostenMapping
        {
            get
            {
                return GetIsMapping("VersandKlassenVersandkostenMapping");
            }
            set
            {
                if (!IsAllowed()) { return; }
                SetMapping("VersandKlassenVersandkostenMapping", value);
            }
        }


        public static MarketplaceSettings Load(Marketplaces marketplace)
        {
            return DatabaseConnector.DoWith((unicorn) =>
            {
                return Load(unicorn, marketplace);
            }, new UnicornLogin());
        }

        public static MarketplaceSettings Load(DatabaseConnector unicorn, Marketplaces marketplace)
        {
            var settings = new MarketplaceSettings();

            settings.SetData(UEinstellungenMarketplace.GetMappings(unicorn, marketplace, false));

            return settings;
        }

        public static MarketplaceSettings Update(Marketplaces marketplace, string user, Action<MarketplaceSettings> setter)
        {
            var settings = Load(marketplace);

            setter.Invoke(settings);

            return settings;
        }

        public static MarketplaceSettings Update(DatabaseConnector unicorn, Marketplaces marketplace, string user, Action<MarketplaceSettings> setter)
        {
            var settings = Load(unicorn, marketplace);

            setter.Invoke(settings);

            return settings;
        }
    }
}
