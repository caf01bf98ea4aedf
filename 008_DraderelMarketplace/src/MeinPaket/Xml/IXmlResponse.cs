using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.MeinPaket.Xml
{
    /// <summary>
    /// An answer of the marketplace read from the XML text it returned.
    /// </summary>
    public interface IXmlResponse
    {
        void Parse(DatabaseConnector unicorn, UShop shop, string xml);
    }
}
