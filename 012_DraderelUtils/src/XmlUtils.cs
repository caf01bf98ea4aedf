using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Draderel.Utils
{
    /// <summary>
    /// Allgemeine Hilfsmethoden für XML Verarbeitung
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// Collects direct child element texts of the element named node into a dictionary,
        /// returning on its end tag or on any Until match. With search set, elements are skipped
        /// until node is found. Returns null if no child was read.
        /// </summary>
        public static Dictionary<string, string> ReadUntil(XmlReader xml, string node, bool search, params Until[] untils)
        {
            Dictionary<string, string> result = null;
            bool advanced = false;
            while (advanced || xml.Read())
            {
                advanced = false;
                foreach (Until until in untils)
                {
                    if (xml.NodeType == until.Type && xml.Name.Equals(until.Name))
                    {
                        return result;
                    }
                }

                if (!search)
                {
                    if (xml.NodeType == XmlNodeType.EndElement && xml.Name.Equals(node))
                    {
                        return result;
                    }

                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        if (result == null)
                        {
                            result = new Dictionary<string, string>();
                        }
                        // ReadElementString advances past the element, and a repeated name
                        // overwrites the earlier value.
                        result[xml.Name] = xml.ReadElementString();
                        advanced = true;
                    }
                }
                else if (xml.NodeType == XmlNodeType.Element && xml.Name.Equals(node))
                {
                    search = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Appends a text element only when the converted value has content, so empty strings are
        /// never written even when allowEmptyValues is set.
        /// </summary>
        public static void AddSimpleElement(this XmlNode node, XmlDocument document, string name, object value, bool allowEmptyValues = false)
        {
            if (allowEmptyValues || value != null)
            {
                string cValue = TextUtils.ToString(value);

                if (cValue.HasContent())
                {
                    XmlElement e = document.CreateElement(name);
                    e.AppendChild(document.CreateTextNode(cValue));
                    node.AppendChild(e);
                }
            }
        }

        public static void AddSimpleElement(this XmlNode node, XmlDocument document, string name, string prefix, string xmlNamespace, object value, bool allowEmptyValues = false)
        {
            if (allowEmptyValues || value != null)
            {
                string cValue = TextUtils.ToString(value);

                if (cValue.HasContent())
                {
                    XmlElement e = document.CreateElement(prefix, name, xmlNamespace);
                    e.AppendChild(document.CreateTextNode(cValue));
                    node.AppendChild(e);
                }
            }
        }

        public static void AddAttributeElement(this XmlNode node, XmlDocument document, string name, string attributeName, object value, bool allowEmptyValues = false)
        {
            if (allowEmptyValues || value != null)
            {
                string cValue = TextUtils.ToString(value);

                if (cValue.HasContent())
                {
                    XmlElement e = document.CreateElement(name);
                    e.SetAttribute(attributeName, cValue);
                    node.AppendChild(e);
                }
            }
        }

        /// <summary>
        /// Values that are missing or fail to parse give 0.
        /// </summary>
        public static int GetInt(this XmlNode node, string name, XmlNamespaceManager xmlNamespaceManager)
        {
            return TextUtils.CatchParseErrors<int>(GetString(node, name, xmlNamespaceManager), int.Parse, 0);
        }

        public static float GetFloat(this XmlNode node, string name, XmlNamespaceManager xmlNamespaceManager)
        {
            return TextUtils.CatchParseErrors<float>(GetString(node, name, xmlNamespaceManager), delegate (string value)
            {
                // Parsed with en-US rules so that '.' is always read as the decimal point,
                // whatever the machine culture.
                return float.Parse(value, CultureInfo.CreateSpecificCulture("en-us"));
            }, 0f);
        }

        public static string GetString(this XmlNode node, string name)
        {
            XmlNode single = node.SelectSingleNode(name);
            if (single == null)
            {
                return null;
            }
            return single.InnerText;
        }

        public static string GetString(this XmlNode node, string name, XmlNamespaceManager xmlNamespaceManager)
        {
            XmlNode single = node.SelectSingleNode(name, xmlNamespaceManager);
            if (single == null)
            {
                return null;
            }
            return single.InnerText;
        }

        public static string GetAttributeValue(this XmlNode node, string name)
        {
            XmlAttributeCollection attributes = node.Attributes;
            if (attributes != null)
            {
                XmlAttribute xmlAttribute = attributes[name];
                if (xmlAttribute != null)
                {
                    return xmlAttribute.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// The stream is rewound so the reader starts at the beginning of the serialized output.
        /// </summary>
        public static string Serialize(object o)
        {
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            MemoryStream memoryStream = new MemoryStream();
            serializer.Serialize(memoryStream, o);
            memoryStream.Position = 0;
            return new StreamReader(memoryStream).ReadToEnd();
        }

        /// <summary>
        /// Returns null when the deserialized object is not a T.
        /// </summary>
        public static T Deserialize<T>(string xml) where T : class
        {
            MemoryStream memoryStream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(memoryStream);
            streamWriter.Write(xml);
            streamWriter.Flush();
            memoryStream.Position = 0;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return serializer.Deserialize(memoryStream) as T;
        }
    }
}
