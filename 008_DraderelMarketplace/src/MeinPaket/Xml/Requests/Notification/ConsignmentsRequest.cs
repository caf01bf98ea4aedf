/*
 * Builds the consignments block of an order notification request from queued shipping tasks. Every
 * delivery note of every task becomes one consignment element with the order id, the note's WawiId
 * as consignment id, an optional tracking id and one entry per shipped article. The tasks remain
 * in BestellVersandInfos for ConsignmentsResponse.ProcessResults, which matches confirmations back
 * by that WawiId.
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
    public class ConsignmentsRequest :IContentElement
    {
        private const string CommonPrefix = "common";
        private const string CommonUrl = "http://www.meinpaket.de/xsd/dietmar/1.0/common";

        public List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> BestellVersandInfos { get; private set; }

        public ConsignmentsRequest()
        {
            BestellVersandInfos = new List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>>();
        }

        public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
        {
            var nodes = new List<XmlNode>();

            // The wrapper is returned even with no tasks, and is then sent empty.
            var itemElement =document.CreateElement( "consignments");
            nodes.Add(itemElement);

            foreach (var task in BestellVersandInfos)
            {
                var orderInfo = task.Item;
                // One consignment per delivery note: an order shipped in two notes yields two
                // consignment elements with the same orderId.
                foreach (var info in orderInfo.LieferscheinVersandInfos)
                {
                    var versandInfo = info.GetSomeVersandInfo(info);

                    var consignmentElement = document.CreateElement("consignment");

                    XmlUtils.AddSimpleElement(consignmentElement, document, "orderId", orderInfo.Bestellung.ShopId);
                    XmlUtils.AddSimpleElement(consignmentElement, document, "consignmentId", info.WawiId);
                    // trackingId is left out when no shipping info is returned for the note.
                    if (versandInfo != null)
                    {
                        XmlUtils.AddSimpleElement(consignmentElement, document, "trackingId", versandInfo.TrackingNummer);
                    }

                    foreach (Artikel artikel in info.Artikel)
                    {
                        XmlElement consignmentEntryElement = document.CreateElement("consignmentEntry");
                        // The note's articles are sent by their own ShopId, without the
                        // VakoArtikel substitution used for cancellations.
                        XmlUtils.AddSimpleElement(consignmentEntryElement, document, "productId", ConsignmentsRequest.CommonPrefix, ConsignmentsRequest.CommonUrl, artikel.ShopId);
                        XmlUtils.AddSimpleElement(consignmentEntryElement, document, "quantity", artikel.Menge);

                        consignmentElement.AppendChild(consignmentEntryElement);
                    }

                    itemElement.AppendChild(consignmentElement);
                }
            }

            return nodes;
        }
    }
}
