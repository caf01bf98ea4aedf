/*
 * Produces the content of an asynchronous status request: one getRequestStatus element that holds
 * the request id to look up and whether only the status is wanted.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Async
{
    public class AsyncStatusRequest : IContentElement
    {
        public bool OnlyStatus { get; set; }

        public string StatusId { get; set; }

        public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
        {
            var nodes= new List<XmlNode>();
            var getRequestStatusElement = document.CreateElement("getRequestStatus");
            
            XmlUtils.AddSimpleElement(getRequestStatusElement, document, "requestId", StatusId);
            // Writes the lowercase xs:boolean forms; bool.ToString would give True or False.
            XmlUtils.AddSimpleElement(getRequestStatusElement, document, "onlyStatus", OnlyStatus ? "true" : "false");

            nodes.Add(getRequestStatusElement);

            return nodes;
        }
    }
}
