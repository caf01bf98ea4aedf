/*
 * Reads, edits and saves per-marketplace settings kept as named groups of key/value strings in
 * SettingsBase. Load fetches the groups for one marketplace through a DatabaseConnector and hands
 * them to SetData. The three typed properties read and write individual groups by name. Update
 * chains Load, a caller-supplied setter and SaveSettings. ToXML turns the same group data into
 * text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Common.Settings
{
    public class MarketplaceSettings : SettingsBase
    {
        /// <summary>
        /// Builds a new instance from GetMappingsCopy rather than handing over this instance's data
        /// through SetData.
        /// </summary>
        public MarketplaceSettings GetCopy()
        {
            var settings = new MarketplaceSettings();
            settings.SetData(GetMappingsCopy());
            return settings;
        }

        /// <summary>
        /// Maps a long key to a string under the group name "VersandKlassenMapping". The setter
        /// does nothing when IsAllowed() returns false, so a refused write raises no error.
        /// </summary>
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

        /// <summary>
        /// Follows the same pattern with long values, read through GetIiMapping, and the setter is
        /// guarded by IsAllowed() in the same way.
        /// </summary>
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


        /// <summary>
        /// The stored groups and their key/value pairs as XML under the given root element name.
        /// </summary>
        public string ToXML(string rootName)
        {
            var root = new XElement(rootName);
            // Null data or a null group produces only the empty root element or an empty Group
            // element.
            foreach (var group in GetData() ?? new Dictionary<string, Dictionary<string, string>>())
            {
                var groupElement = new XElement("Group", new XAttribute("Name", group.Key));
                foreach (var setting in group.Value ?? new Dictionary<string, string>())
                {
                    // A null value is written as empty text. For example, group "A" holding
                    // "k"→"v" under root "R" becomes a Group element named "A" with one Setting
                    // whose Key is "k" and whose text is "v".
                    groupElement.Add(new XElement("Setting", new XAttribute("Key", setting.Key), setting.Value ?? string.Empty));
                }
                root.Add(groupElement);
            }
            return root.ToString();
        }

        /// <summary>
        /// Opens its own connection with a new UnicornLogin and delegates to the overload below.
        /// </summary>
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

        /// <summary>
        /// Loading and saving use two separate DoWith calls, so they do not share one connection.
        /// The setter changes the loaded instance before it is saved, and that same instance is
        /// returned.
        /// </summary>
        public static MarketplaceSettings Update(Marketplaces marketplace, string user, Action<MarketplaceSettings> setter)
        {
            var settings = Load(marketplace);

            setter.Invoke(settings);
            DatabaseConnector.DoWith(unicorn => unicorn.SaveSettings(user, marketplace, settings), new UnicornLogin());

            return settings;
        }

        /// <summary>
        /// Uses the given connector for both the load and the save.
        /// </summary>
        public static MarketplaceSettings Update(DatabaseConnector unicorn, Marketplaces marketplace, string user, Action<MarketplaceSettings> setter)
        {
            var settings = Load(unicorn, marketplace);

            setter.Invoke(settings);
            unicorn.SaveSettings(user, marketplace, settings);

            return settings;
        }
    }
}
