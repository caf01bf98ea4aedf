/*
 * Builds an asynchronous status query for XmlSerializer. After creating it with access data for
 * the header, callers add one entry per request id, and each entry becomes a getRequestStatus
 * element with the id and an onlyStatus flag.
 */
using Draderel.Common.Settings.Access;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlRoot(ElementName = "asynchronousStatusRequest", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/asynchronous")]
    public class AsyncStatusRequest
    {
        public AsyncStatusRequest()
        {
        }

        public AsyncStatusRequest(MeinPaketAccess access)
        {
            Header = new Header(access);
        }

        /// <summary>
        /// Creates the list on first use, so a request with no added ids writes no getRequestStatus
        /// elements; an id added twice is sent twice.
        /// </summary>
        public void Add(string requestId, bool onlyStatus)
        {
            if (GetRequestStatuses == null)
            {
                GetRequestStatuses = new List<RequestStatusQuery>();
            }
            GetRequestStatuses.Add(new RequestStatusQuery()
            {
                RequestId = requestId,
                OnlyStatus = onlyStatus
            });

        }

        [XmlElement(ElementName = "header", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public Header Header { get; set; }

        [XmlElement(ElementName = "getRequestStatus")]
        public List<RequestStatusQuery> GetRequestStatuses { get; set; }
    }

    public class RequestStatusQuery
    {
        [XmlElement(ElementName = "requestId")]
        public string RequestId { get; set; }

        [XmlElement(ElementName = "onlyStatus")]

        public bool OnlyStatus { get; set; }
    }

}
