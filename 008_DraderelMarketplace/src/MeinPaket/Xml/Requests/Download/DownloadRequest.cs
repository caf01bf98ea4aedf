/*
 * Supplies the root element for product download requests. The override creates downloadRequest
 * with the products namespace as default and the common namespace bound to the common prefix, for
 * content elements such as the catalog structure query.
 */
using System.Xml;
using Draderel.Common.Exceptions;
using Draderel.Marketplace.MeinPaket.Comunication;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Download
{
    public class DownloadRequest : Request
    {
        public DownloadRequest(Header header) : base(header)
        {
        }

        protected override XmlNode CreateRequestNode(XmlDocument document)
        {
            XmlElement requestNode = document.CreateElement("downloadRequest");

            requestNode.SetAttribute("xmlns", "http://www.meinpaket.de/xsd/dietmar/1.0/products");
            requestNode.SetAttribute("xmlns:common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");
            return requestNode;
        }
    }
}
