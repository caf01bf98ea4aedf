/*
 * Holds the deserialized answer to a status query, a single getRequestStatusResponse with request
 * id and status. Both values are exposed through getters that return null when that element is
 * absent.
 */
using System;
using System.Xml.Serialization;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlRoot(ElementName = "asynchronousStatusResponse", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/asynchronous")]
    public class AsyncStatusResponse
    {
        [XmlElement(ElementName = "getRequestStatusResponse")]
        public RequestStatusResponse RequestStatus { get; set; }


        public String GetRequestId()
        {
            if (RequestStatus == null)
            {
                return null;
            }

            return RequestStatus.RequestId;
        }

        public string GetRequestStatus()
        {
            if (RequestStatus == null)
            {
                return null;
            }
            return RequestStatus.Status;
        }
    }

    public class RequestStatusResponse
    {
        [XmlElement(ElementName = "requestId")]
        public string RequestId { get; set; }

        [XmlElement(ElementName = "status")]
        public string Status { get; set; }
    }

}
