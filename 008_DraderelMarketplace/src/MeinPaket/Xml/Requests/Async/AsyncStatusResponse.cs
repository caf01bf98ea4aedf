/*
 * Parses the answer to a status request with XmlDocument and XPath. It keeps the raw text and
 * pulls the request id and status from the getRequestStatusResponse element.
 */
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Utils;
using System;
using System.Text;
using System.Xml;
using Draderel.Common.Exceptions;
using Draderel.Marketplace.MeinPaket.Comunication;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Async
{
    public class AsyncStatusResponse : IXmlResponse
    {
        public String RequestId { get; set; }

        public string Status { get; set; }
        public string Xml { get; private set; }

        public void Parse(DatabaseConnector unicorn, UShop shop, String xml)
        {
            // Stored before parsing, so the raw answer stays available even when LoadXml throws on
            // malformed text.
            Xml = xml;

            var document = new XmlDocument();
            document.LoadXml(xml);
            var nsManager = new XmlNamespaceManager(document.NameTable);
            // XPath 1.0 cannot match default-namespace elements without a prefix, so the namespace
            // is bound to the prefix default for the queries below.
            nsManager.AddNamespace("default", "http://www.meinpaket.de/xsd/dietmar/1.0/asynchronous");

            var docElement = document.DocumentElement;
            if (docElement != null)
            {
                var getRequestStatusResponse = docElement.SelectSingleNode("default:getRequestStatusResponse", nsManager);
                RequestId = XmlUtils.GetString(getRequestStatusResponse,"default:requestId", nsManager);
                Status = XmlUtils.GetString(getRequestStatusResponse,"default:status", nsManager);
            }
        }
    }
}
