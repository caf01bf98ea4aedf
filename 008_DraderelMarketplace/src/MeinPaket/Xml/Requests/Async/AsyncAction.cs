/*
 * Supplies the root element for asynchronous status requests built as an XmlDocument. It overrides
 * the Request base to create asynchronousStatusRequest, declaring the asynchronous namespace as
 * default and the common namespace under the common prefix.
 */
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Async
{
    public class AsyncAction : Request
    {
        public AsyncAction(Header header) : base(header)
        {
        }

        protected override XmlNode CreateRequestNode(XmlDocument document)
        {
            XmlElement requestNode = document.CreateElement("asynchronousStatusRequest");

            requestNode.SetAttribute("xmlns", "http://www.meinpaket.de/xsd/dietmar/1.0/asynchronous");
            requestNode.SetAttribute("xmlns:common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");

            return requestNode;
        }
    }
}
