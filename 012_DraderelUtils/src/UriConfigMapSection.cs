/*
 * Reads a configuration section named "Uris" whose child elements each carry a name, uri, port and
 * protocol, and exposes them as a typed sequence. The section is loaded once, when the class is
 * first used, and Config is null when the section is missing or has a different type. Entries are
 * keyed by their name attribute.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Draderel.Utils
{
        public class UriConfigMapSection : ConfigurationSection
        {
            /// <summary>
            /// The as-cast gives null instead of throwing on a type mismatch. Because the section
            /// is read only once, changes to the configuration after loading are not seen.
            /// </summary>
            private static UriConfigMapSection config = ConfigurationManager.GetSection("Uris") as UriConfigMapSection;

            public static UriConfigMapSection Config
            {
                get { return config; }
            }

            /// <summary>
            /// An empty property name with IsDefaultCollection lets the entries sit directly inside
            /// the section element as add elements, with no wrapping collection element.
            /// </summary>
            [ConfigurationProperty("", IsRequired = true, IsDefaultCollection = true)]
            private UriConfigMapConfigElements Settings
            {
                get { return (UriConfigMapConfigElements)base[""]; }
                set { base[""] = value; }
            }

            /// <summary>
            /// Casts the entries to their element type; the sequence is enumerated lazily each time
            /// it is read.
            /// </summary>
            public IEnumerable<UriConfigMapConfigElement> SettingsList
            {
                get
                {
                    return Settings.Cast<UriConfigMapConfigElement>();
                }
            }
        }

        public sealed class UriConfigMapConfigElements : ConfigurationElementCollection
        {
            protected override ConfigurationElement CreateNewElement()
            {
                return new UriConfigMapConfigElement();
            }

            /// <summary>
            /// The name becomes the key the collection uses to identify entries for its add, remove
            /// and clear handling.
            /// </summary>
            protected override object GetElementKey(ConfigurationElement element)
            {
                return ((UriConfigMapConfigElement)element).Name;
            }
        }

        public sealed class UriConfigMapConfigElement : ConfigurationElement
        {
            [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
            public string Name
            {
                get { return (string)base["name"]; }
                set { base["name"] = value; }
            }

            [ConfigurationProperty("uri", IsRequired = true)]
            public string Uri
            {
                get { return (string)base["uri"]; }
                set { base["uri"] = value; }
            }

            /// <summary>
            /// The port is kept as text; nothing here checks that it is numeric.
            /// </summary>
            [ConfigurationProperty("port", IsRequired = true)]
            public string Port
            {
                get { return (string)base["port"]; }
                set { base["port"] = value; }
            }

            [ConfigurationProperty("protocol", IsRequired = true)]
            public string Protocol
            {
                get { return (string)base["protocol"]; }
                set { base["protocol"] = value; }
            }
        }
    }
