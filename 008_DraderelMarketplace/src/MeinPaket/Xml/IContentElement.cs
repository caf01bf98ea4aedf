using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.MeinPaket.Xml
{
    /// <summary>
    /// A part of a request body: Request.CreateXml appends its nodes after the header, in order.
    /// </summary>
    public interface IContentElement
    {
        List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop);
    }
}
