using System;
using System.Collections.Generic;
using System.Xml;

namespace Draderel.Utils
{
    /// <summary>
    /// Tree built from XML in which each node holds at most one of a text value, a list or a child
    /// map; Type reports the first one set.
    /// </summary>
    public class XmlResult
    {
        string value;
        List<XmlResult> array;
        Dictionary<string, XmlResult> dictionary;

        public ResultType Type
        {
            get
            {
                if (value != null)
                {
                    return ResultType.Value;
                }
                if (array != null)
                {
                    return ResultType.Array;
                }
                if (dictionary != null)
                {
                    return ResultType.Dictionary;
                }

                return ResultType.Empty;
            }
        }

        private XmlResult(string value)
        {
            this.value = value;
        }

        private XmlResult(ResultType type)
        {
            switch (type)
            {
                case ResultType.Dictionary:
                    dictionary = new Dictionary<string, XmlResult>();
                    break;
                case ResultType.Array:
                    array = new List<XmlResult>();
                    break;
            }
        }

        /// <summary>
        /// A second child under the same name becomes a list, so repeated elements read as arrays
        /// and single ones as plain entries.
        /// </summary>
        public void Add(string name, XmlResult result)
        {
            switch (Type)
            {
                case ResultType.Empty:
                    // An existing empty or value node is kept as the first list item so that
                    // nothing already stored is lost.
                    array = new List<XmlResult>
                    {
                        new XmlResult(ResultType.Empty),
                        result
                    };
                    break;
                case ResultType.Value:
                    array = new List<XmlResult>
                    {
                        new XmlResult(value),
                        result
                    };
                    value = null;
                    break;
                case ResultType.Array:
                    array.Add(result);
                    break;
                case ResultType.Dictionary:
                    if (dictionary.ContainsKey(name))
                    {
                        XmlResult existing = dictionary[name];
                        // Only a dictionary entry gets wrapped in a new list; any other entry has
                        // the new result added to itself, which turns it into a list.
                        if (existing.Type == ResultType.Dictionary)
                        {
                            XmlResult list = new XmlResult(ResultType.Array);
                            list.Add(name, existing);
                            list.Add(name, result);
                            dictionary[name] = list;
                        }
                        else
                        {
                            existing.Add(name, result);
                        }
                    }
                    else
                    {
                        dictionary[name] = result;
                    }
                    break;
                default:
                    break;
            }
        }

        public override string ToString()
        {
            switch (Type)
            {
                case ResultType.Empty:
                    return "Empty (XmlResult)";
                case ResultType.Value:
                    return value + " (XmlResult)";
                case ResultType.Array:
                    return "Array[" + array.Count + "] (XmlResult)";
                case ResultType.Dictionary:
                    return "Dictionary[" + dictionary.Count + "] (XmlResult)";
            }
            return "Unexpected type " + Type + " (XmlResult)";
        }

        public int Count
        {
            get
            {
                if (Type != ResultType.Array)
                {
                    throw new InvalidOperationException("Result is not an Array");
                }
                return array.Count;
            }
        }

        public XmlResult this[int i]
        {
            get
            {
                if (Type != ResultType.Array)
                {
                    throw new InvalidOperationException("Result is not an Array");
                }
                return array[i];
            }
        }

        public Dictionary<string, XmlResult>.KeyCollection Keys
        {
            get
            {
                if (Type != ResultType.Dictionary)
                {
                    throw new InvalidOperationException("Result is not a Dictionary");
                }
                return dictionary.Keys;
            }
        }

        public bool Contains(string key)
        {
            if (Type != ResultType.Dictionary)
            {
                throw new InvalidOperationException("Result is not a Dictionary");
            }
            return dictionary.ContainsKey(key);
        }

        public XmlResult this[string i]
        {
            get
            {
                if (Type != ResultType.Dictionary)
                {
                    throw new InvalidOperationException("Result is not a Dictionary");
                }
                return dictionary[i];
            }
        }

        /// <summary>
        /// Empty results convert to null instead of throwing, unlike the explicit conversions
        /// below.
        /// </summary>
        public static implicit operator string(XmlResult result)
        {
            switch (result.Type)
            {
                case ResultType.Value:
                case ResultType.Empty:
                    return result.value;
                default:
                    throw new InvalidOperationException("Result is not a Value");
            }
        }

        public static explicit operator bool(XmlResult result)
        {
            if (result.Type != ResultType.Value)
            {
                throw new InvalidOperationException("Result is not a Value");
            }

            if (result.value == null)
            {
                throw new InvalidCastException("Cannot cast null to bool");
            }

            // Comparison ignores case and surrounding spaces and also accepts the German words for
            // true and false.
            switch (result.value.Trim().ToLower())
            {
                case "false":
                case "0":
                case "n":
                case "no":
                case "falsch":
                    return false;
                case "true":
                case "1":
                case "y":
                case "yes":
                case "wahr":
                    return true;
                default:
                    throw new FormatException("Cannot parse " + result.value + " to bool");
            }
        }

        public static explicit operator long(XmlResult result)
        {
            if (result.Type != ResultType.Value)
            {
                throw new InvalidOperationException("Result is not a Value");
            }

            if (result.value == null)
            {
                throw new InvalidCastException("Cannot cast null to bool");
            }

            // Parsing follows the current culture, so decimal and grouping separators depend on
            // the machine.
            return long.Parse(result.value);
        }

        public static explicit operator double(XmlResult result)
        {
            if (result.Type != ResultType.Value)
            {
                throw new InvalidOperationException("Result is not a Value");
            }

            if (result.value == null)
            {
                throw new InvalidCastException("Cannot cast null to bool");
            }

            return double.Parse(result.value);
        }

        /// <summary>
        /// Call with the reader on the start element; an empty element gives Empty, text content
        /// gives a Value, and child elements give a Dictionary.
        /// </summary>
        public static XmlResult Create(XmlReader xml)
        {
            if ((xml.NodeType == XmlNodeType.Element) && xml.IsEmptyElement)
            {
                return new XmlResult(ResultType.Empty);
            }

            XmlResult result = new XmlResult(ResultType.Dictionary);

            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        result.Add(xml.Name, XmlResult.Create(xml));
                        break;
                    case XmlNodeType.CDATA:
                    case XmlNodeType.Text:
                        // ReadString leaves the reader on the end tag, so the method returns here
                        // rather than reading past the parent's end.
                        result.value = xml.ReadString();
                        return result;
                    case XmlNodeType.EndElement:
                        if (result.dictionary.Count == 0)
                        {
                            result.dictionary = null;
                        }
                        return result;
                    default:
                        break;
                }
            }

            return result;
        }
    }
}
