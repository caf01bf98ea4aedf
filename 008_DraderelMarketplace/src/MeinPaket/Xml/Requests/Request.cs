/*
 * Base for MeinPaket XML requests. A subclass supplies only the root element. CreateXml builds a
 * new document each time, adds the XML declaration, then puts the header first and the nodes of
 * each content element in list order under the root. It stores the serialized text in Xml and
 * returns it.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests
{
    public abstract class Request
    {
        private readonly Header header;

        public List<IContentElement> ContentElements { get; private set; }

        /// <summary>
        /// Null until CreateXml has run, and each later call overwrites it.
        /// </summary>
        public string Xml { get; private set; }

        protected Request(Header header)
        {
            this.header = header;

            this.ContentElements = new List<IContentElement>();
        }

	    public string CreateXml( DatabaseConnector unicorn, UShop shop)
	    {
            var document = new XmlDocument();

            // create metadata
            var metadata = document.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            document.AppendChild(metadata);

            // create and add document root
            var requestRootNode = this.CreateRequestNode(document);
            requestRootNode.AppendChild(header.CreateXmlNode(document));

            foreach (var contentElement in ContentElements)
            {
                foreach (var xmlNode in contentElement.CreateContentNodes(document, unicorn, shop))
                {
                    requestRootNode.AppendChild(xmlNode);
                }
            }

            // The root is attached after it is filled. A document may hold only this one element,
            // and it must come after the declaration.
            document.AppendChild(requestRootNode);

            this.Xml = document.OuterXml;
            return this.Xml;
        }

        protected abstract XmlNode CreateRequestNode(XmlDocument document);
    }
}
