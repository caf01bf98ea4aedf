/*
 * Adds the catalog structure query to a download request as a single catalogstructure element
 * whose text is the fixed value shop, the same for every shop passed in.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Marketplace.MeinPaket.Comunication;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Download
{
    public class Catalogstructure : IContentElement
    {
        public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
        {
            var nodes =new List<XmlNode>();

            var categoryElement =  document.CreateElement("catalogstructure");
            categoryElement.AppendChild(document.CreateTextNode("shop"));

            nodes.Add(categoryElement);

            return nodes;
        }
    }
}
