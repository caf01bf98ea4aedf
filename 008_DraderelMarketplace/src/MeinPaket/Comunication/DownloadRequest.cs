/*
 * Models the product download request for XmlSerializer: a products-namespace root with the common
 * header and either an empty getProductOffers query or a catalogstructure value. The constructor
 * chosen decides which of the two is written, since null members are left out.
 */
using System.Xml.Serialization;
using Draderel.Common.Database;
using Draderel.Common.Settings.Access;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlRoot(ElementName = "downloadRequest", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/products")]
    public class DownloadRequest
    {
        /// <summary>
        /// Parameterless form for XmlSerializer; Header stays null here.
        /// </summary>
        public DownloadRequest()
        {
            ProductOfferQuery = new ProductOfferQuery();
        }

        public DownloadRequest(MeinPaketAccess access)
        {
            Header = new Header(access);
            ProductOfferQuery = new ProductOfferQuery();
        }

        /// <summary>
        /// Leaves ProductOfferQuery null, so only catalogstructure is written; the other
        /// constructors leave Catalogstructure null instead.
        /// </summary>
        public DownloadRequest(MeinPaketAccess access, string catalogstructure)
        {
            Header = new Header(access);
            Catalogstructure = catalogstructure;
        }

        [XmlElement(ElementName = "header", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public Header Header { get; set; }

        [XmlElement(ElementName = "getProductOffers")]
        public ProductOfferQuery ProductOfferQuery { get; set; }

        [XmlElement(ElementName = "catalogstructure")]
        public string Catalogstructure { get; set; }
    }

    public class ProductOfferQuery
    {
    }
}
