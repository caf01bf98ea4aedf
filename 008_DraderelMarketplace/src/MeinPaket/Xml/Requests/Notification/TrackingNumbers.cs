/*
 * Builds the trackingNumbers block of an order notification from queued shipping tasks. Every
 * shipping info of every delivery note yields one trackingNumber element carrying its tracking
 * number, all collected under a single wrapper element.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Notification
{
    public class TrackingNumbers : IContentElement
    {
        public List<ResultTask<BestellVersandInfo>> BestellVersandInfos { get; private set; }

        public TrackingNumbers()
        {
            BestellVersandInfos = new List<ResultTask<BestellVersandInfo>>();
        }

        public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
        {
            var nodes = new List<XmlNode>();

            var itemElement =document.CreateElement( "trackingNumbers");
            nodes.Add(itemElement);

            // The three nested loops flatten tasks, notes and shipping infos. Example: one task
            // with two notes holding one and two shipping infos gives three trackingNumber
            // elements; an empty task list leaves the wrapper empty.
            foreach (var task in BestellVersandInfos)
            {
                foreach (var lieferscheinInfo in task.Item.LieferscheinVersandInfos)
                {
                    foreach (var matchingVersandInfo in lieferscheinInfo.VersandInfos)
                    {
                        var trackingNumberElement = document.CreateElement("trackingNumber");
                        XmlUtils.AddSimpleElement(trackingNumberElement, document, "consignmentId", "consignmentId ???");
                        XmlUtils.AddSimpleElement(trackingNumberElement, document, "trackingId", matchingVersandInfo.TrackingNummer);
                        itemElement.AppendChild(trackingNumberElement);
                    }
                }
            }

            return nodes;
        }
    }
}
