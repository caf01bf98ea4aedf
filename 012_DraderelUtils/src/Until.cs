using System.Xml;

namespace Draderel.Utils
{
    /// <summary>
    /// Stop condition for XmlUtils.ReadUntil: a node type paired with a node name.
    /// </summary>
    public class Until
    {
        public XmlNodeType Type { get; private set; }

        public string Name { get; private set; }

        public Until(XmlNodeType type, string name)
        {
            Type = type;
            Name = name;
        }
    }
}
