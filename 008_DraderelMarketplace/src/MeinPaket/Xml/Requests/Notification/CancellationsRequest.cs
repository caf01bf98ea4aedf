/*
 * Builds the cancellations block of an order notification request from queued cancellation tasks.
 * Each task's storno becomes one cancellation element for its order, with one entry per ordered
 * article giving product id, quantity, a fixed reason and the storno remark. The tasks stay in
 * Stornos so that CancellationsResponse.ProcessResults can report the confirmed ones back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Notification
{
    public class CancellationsRequest : IContentElement
    {
        private const string CommonPrefix = "common";
        private const string CommonUrl = "http://www.meinpaket.de/xsd/dietmar/1.0/common";

        public List<ResultTask<Storno>> Stornos { get; private set; }

        public CancellationsRequest()
        {
            Stornos = new List<ResultTask<Storno>>();
        }

        public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
        {
            var nodes = new List<XmlNode>();

            // The wrapper is returned even when Stornos is empty, and is then sent with no
            // cancellation children.
            var itemElement =document.CreateElement( "cancellations");
            nodes.Add(itemElement);

            foreach (var task in Stornos)
            {
                var storno = task.Item;

                var cancellationElement = document.CreateElement("cancellation");

                // Both ids carry the order's ShopId; CancellationsResponse matches the returned
                // consignmentId against this same value.
                XmlUtils.AddSimpleElement(cancellationElement, document, "orderId", storno.Bestellung.ShopId);
                XmlUtils.AddSimpleElement(cancellationElement, document, "consignmentId", storno.Bestellung.ShopId);

                foreach (var artikel in storno.Bestellung.Artikel)
                {
                    String marketArtikelId;
                    // An article with exactly one VakoArtikel entry is reported under that entry's
                    // ShopId. With none or several, the article's own ShopId is used. Example: two
                    // entries give artikel.ShopId.
                    if (artikel.VakoArtikel.Count == 1)
                    {
                        marketArtikelId = artikel.VakoArtikel[0].ShopId;
                    }
                    else
                    {
                        marketArtikelId = artikel.ShopId;
                    }

                    XmlElement cancellationEntryElement = document.CreateElement("cancellationEntry");
                    // Only productId is written in the common namespace, with the common prefix.
                    XmlUtils.AddSimpleElement(cancellationEntryElement, document, "productId", CancellationsRequest.CommonPrefix, CancellationsRequest.CommonUrl, marketArtikelId);
                    XmlUtils.AddSimpleElement(cancellationEntryElement, document, "quantity", artikel.Menge);
                    XmlUtils.AddSimpleElement(cancellationEntryElement, document, "reason", "DealerRequest");
                    XmlUtils.AddSimpleElement(cancellationEntryElement, document, "comment", storno.Bemerkung);

                    cancellationElement.AppendChild(cancellationEntryElement);
                }
                itemElement.AppendChild(cancellationElement);
            }

            return nodes;
        }
    }
}
