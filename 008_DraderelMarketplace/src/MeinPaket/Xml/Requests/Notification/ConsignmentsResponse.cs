/*
 * Reads the answer to a consignment notification and reports confirmed shipments back to their
 * tasks. Parse gathers the consignment ids from confirmation elements and, from error elements, an
 * error record with id, code and message. ProcessResults then finds, for each confirmed id, the
 * task owning a delivery note with that WawiId and calls its OnSuccess. Parse must run before
 * ProcessResults, and Errors is left for the caller to inspect.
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
    /// <summary>
    /// One rejected consignment: the id from the nested consignment element, plus the error code
    /// and message read from the error element.
    /// </summary>
    public class ConsignmentError
    {
        public String Consignment { get; set; }
        public String Code { get; set; }
        public String Message { get; set; }


    }

    public class ConsignmentsResponse : IXmlResponse
    {
        public List<String> Confirmations { get; private set; }

        public List<ConsignmentError> Errors { get; private set; }

        public String Xml { get; private set; }

        public ConsignmentsResponse()
        {
            Confirmations = new List<string>();
            Errors = new List<ConsignmentError>();
        }

        /// <summary>
        /// The raw text is stored before LoadXml so it survives a parse failure. The orders
        /// namespace is bound to the prefix default because XPath cannot match an unprefixed
        /// default namespace.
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
                var confirmationNodes = docElement.SelectNodes("default:confirmation", nsManager);
                if (confirmationNodes != null)
                {
                    foreach (var node in confirmationNodes)
                    {
                        // Only confirmations holding a consignment with a consignmentId are
                        // collected; anything else is skipped.
                        var cancellationNode = ((XmlNode) node).SelectSingleNode("default:consignment", nsManager);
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

                // Errors lacking a consignment id are dropped, so Errors can hold fewer entries
                // than the answer has error elements.
                var errorList = docElement.SelectNodes("default:error", nsManager);
                if (errorList != null)
                {
                    foreach (XmlNode node in errorList)
                    {
                        var cancellationNode = node.SelectSingleNode("default:consignment", nsManager);
                        if (cancellationNode != null)
                        {
                            var consignment = XmlUtils.GetString(cancellationNode, "default:consignmentId", nsManager);
                            if (consignment != null)
                            {
                                var error = new ConsignmentError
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
        /// Calls OnSuccess once for the first task with a delivery note whose WawiId equals each
        /// confirmed id, as the request sends it as consignmentId. Ids without a matching task are
        /// ignored.
        /// </summary>
        public void ProcessResults(ConsignmentsRequest request)
        {
            foreach (var consignmentId in Confirmations)
            {
                // WawiId is turned into text to compare it with the string id, in the form the
                // request wrote it. Example: a note with WawiId 4711 matches the confirmation
                // 4711. An order with two confirmed notes is found twice, so its task gets
                // OnSuccess twice.
                var task = request.BestellVersandInfos.Find(versandTask => versandTask.Item.LieferscheinVersandInfos.Exists(lieferschein => Equals(lieferschein.WawiId.ToString(), consignmentId)));
                task?.OnSuccess(null);
            }
        }
    }
}
