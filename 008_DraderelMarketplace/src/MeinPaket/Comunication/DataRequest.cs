/*
 * Describes the quota query sent to the data endpoint. XmlSerializer writes a dataRequest root
 * that holds the common-namespace header and an empty quotaRequest element, which is only written
 * once it has been set.
 */
using Draderel.Common.Settings.Access;
using System.Xml.Serialization;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlRoot(ElementName = "dataRequest", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/data")]
    public class DataRequest
    {
        [XmlElement(ElementName = "header", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public Header Header { get; set; }
        [XmlElement(ElementName = "quotaRequest")]
        public QuotaRequest QuotaRequest { get; set; }
    }

    public class QuotaRequest
    {
    }

}
