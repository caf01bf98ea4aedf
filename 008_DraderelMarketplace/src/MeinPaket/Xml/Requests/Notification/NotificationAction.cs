/*
 * Supplies the root element for order notification requests. The override creates
 * notificationRequest with the orders namespace as default and common bound to its prefix, the
 * same namespaces the cancellation and consignment responses query.
 */
using System.Xml;
using Draderel.Common.Exceptions;
using Draderel.Marketplace.MeinPaket.Comunication;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Notification
{
    public class NotificationAction : Request
    {
        public NotificationAction(Header header) : base(header)
        {
        }

        protected override XmlNode CreateRequestNode(XmlDocument document)
        {
            XmlElement requestNode = document.CreateElement("notificationRequest");

            requestNode.SetAttribute("xmlns", "http://www.meinpaket.de/xsd/dietmar/1.0/orders");
            requestNode.SetAttribute("xmlns:common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");

            return requestNode;
        }

    }
}
