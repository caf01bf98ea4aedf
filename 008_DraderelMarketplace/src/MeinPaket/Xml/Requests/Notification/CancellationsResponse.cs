/*
 * Reads the answer to a cancellation notification and passes the outcome back to the queued tasks.
 * Parse collects the consignment ids of confirmed cancellations and, for rejected ones, an error
 * with code and message. ProcessResults then signals success to the matching tasks of the request
 * that was sent. Parse has to run first, since ProcessResults only walks the collected
 * confirmations.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Notification
{
    public class CancellationsResponse : IXmlResponse
    {
        public List<String> Confirmations { get; private set; }

        public List<CancellationError> Errors { get; private set; }

        public String Xml { get; private set; }

        public CancellationsResponse()
        {
            Confirmations = new List<string>();
            Errors = new List<CancellationError>();
        }

        /// <summary>
        /// Xml is set before LoadXml, so the raw text is kept even if parsing throws. Both
        /// namespaces are bound to prefixes because XPath needs a prefix to match namespaced
        /// elements.
        /// </summary>
        public void Parse(DatabaseConnector unicorn, UShop shop, String xml)
        {
            Xml = xml;

            var document = new XmlDocument();
            document.LoadXml(xml);
            var nsManager = new XmlNamespaceManager(document.NameTable);
            nsManager.AddNamespace("default", "http://www.meinpaket.de/xsd/dietmar/1.0/orders");
            nsManager.AddNamespace("common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");

            var docElement = document.DocumentElement;
            if (docElement != null)
            {
                // A confirmation counts only when it contains a cancellation with a consignmentId;
                // any other confirmation is skipped without notice.
                var confirmationNodes = docElement.SelectNodes("default:confirmation", nsManager);
                if (confirmationNodes != null)
                {
                    foreach (var node in confirmationNodes)
                    {
                        var cancellationNode = ((XmlNode) node).SelectSingleNode("default:cancellation", nsManager);
                        if (cancellationNode != null)
                        {
                            var consignment = XmlUtils.GetString(cancellationNode,"default:consignmentId",  nsManager);
                            if (consignment != null)
                            {
                                Confirmations.Add(consignment);
                            }
                        }
                    }
                }

                // The error code and message are read from the error element itself, while the id
                // comes from its nested cancellation element; errors without that id are dropped.
                var errorList = docElement.SelectNodes("default:error", nsManager);
                if (errorList != null)
                {
                    foreach (XmlNode node in errorList)
                    {
                        var cancellationNode = node.SelectSingleNode("default:cancellation", nsManager);
                        if (cancellationNode != null)
                        {
                            var consignment = XmlUtils.GetString(cancellationNode, "default:consignmentId", nsManager);
                            if (consignment != null)
                            {
                                var error = new CancellationError
                                {
                                    Consignment = consignment,
                                    Code = XmlUtils.GetString(node,"default:errorCode", nsManager),
                                    Message = XmlUtils.GetString(node,"default:errorMessage", nsManager)
                                };
                                Errors.Add(error);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only confirmations are acted on: tasks named in Errors or absent from the answer get no
        /// call here.
        /// </summary>
        public void ProcessResults(CancellationsRequest request)
        {
            foreach (var shopId in Confirmations)
            {
                // Find returns the first task whose order ShopId equals the id, which is the value
                // the request sent as consignmentId. An id with no match is ignored, and a
                // repeated id calls OnSuccess again on the same task.
                var task = request.Stornos.Find(stornoTask => Equals(stornoTask.Item.Bestellung.ShopId, shopId));
                task?.OnSuccess(null);
            }
        }
    }
}
