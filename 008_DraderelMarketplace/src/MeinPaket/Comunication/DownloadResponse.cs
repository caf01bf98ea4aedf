/*
 * Receives the product download answer and converts it. Offers and categories parsed by
 * XmlSerializer are mapped to the shop's common article and category types, and a missing list
 * gives an empty one rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlRoot(ElementName = "downloadResponse", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/products")]
    public class DownloadResponse
    {
        [XmlArray(ElementName = "productOffers")]
        public List<ProductOffer> ProductOffers { get; set; }

        /// <summary>
        /// With no array wrapper, each category element sits directly under the root, unlike the
        /// offers inside the productOffers wrapper above.
        /// </summary>
        [XmlElement(ElementName = "category")]
        public List<Category> Categories { get; set; }

        public List<Common.Artikel> GetArtikel()
        {
            if (ProductOffers != null)
            {
                return ProductOffers.Map<ProductOffer, Common.Artikel>((art) => art.ToArtikel());
            }
            else
            {
                return new List<Common.Artikel>();
            }
        }

        public List<Common.Interface.Kategorie> GetKategorien()
        {
            if (Categories != null)
            {
                return Categories.Map<Category, Common.Interface.Kategorie>((cat) => cat.ToKategorie());
            }
            else
            {
                return new List<Common.Interface.Kategorie>();
            }
        }

    }
}
