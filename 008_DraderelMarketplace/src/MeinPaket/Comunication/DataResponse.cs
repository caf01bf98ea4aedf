/*
 * Reads the quota answer from the data endpoint. XmlSerializer fills a list of restricted services
 * from the quotaData element, and the lookup methods turn one named service into a remaining
 * count, or null when none is known.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Draderel.Common.Exceptions;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlRoot(ElementName = "dataResponse", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/data")]
    public class DataResponse
    {
        [XmlArray(ElementName = "quotaData")]
        public List<RestrictedService> RestrictedServices { get; set; }

        public int? GetUploadQuota()
        {
            return GetQuota("productUpload");
        }

        /// <summary>
        /// Returns the first usable count of the first matching service and prefers the
        /// single-request value. A matching entry with both values negative is skipped, and the
        /// search goes on. Example: single -1 and concurrent 3 give 3; no match or no list gives
        /// null.
        /// </summary>
        public int? GetQuota(string key)
        {
            if (RestrictedServices != null)
            {
                foreach (RestrictedService service in RestrictedServices)
                {
                    if (Equals(service.Name, key))
                    {
                        if (service.AvailableSingleRequest >= 0)
                        {
                            return service.AvailableSingleRequest;
                        }
                        else if (service.AvailableConcurrentRequest >= 0)
                        {
                            return service.AvailableConcurrentRequest;
                        }
                    }
                }
            }

            return null;
        }
    }

    [XmlType(TypeName = "restrictedService")]
    public class RestrictedService
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "availableSingleRequest")]
        public int AvailableSingleRequest { get; set; }
        [XmlAttribute(AttributeName = "availableConcurrentRequest")]
        public int AvailableConcurrentRequest { get; set; }

        /// <summary>
        /// Attributes missing from the XML keep -1, which GetQuota reads as no value.
        /// </summary>
        public RestrictedService()
        {
            AvailableSingleRequest = -1;
            AvailableConcurrentRequest = -1;
        }
    }
}
