using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Draderel.Utils;

namespace Draderel.Marketplace.CDiscount
{
    public partial class CdiscountProducts
    {
        private static readonly XNamespace xamlNs = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml");

        /// <summary>
        /// Content of Product.EanList: one ProductEan element for the article's EAN, none without one.
        /// </summary>
        private static List<XElement> GetEanList(CdiscountArtikel artikel)
        {
            var eans = new List<XElement>();
            if (artikel.Ean.HasContent())
                eans.Add(new XElement("ProductEan", new XAttribute("Ean", artikel.Ean.Trim())));
            return eans;
        }

        /// <summary>
        /// Content of Product.ModelProperties: one x:String per Merkmal with content, keyed by its
        /// title.
        /// </summary>
        private static List<XElement> GetModelProperties(CdiscountArtikel artikel)
        {
            return (artikel.ArtikelMerkmale ?? new List<Common.ArtikelAttribut>())
                .Where(merkmal => merkmal.Titel.HasContent() && merkmal.Wert.HasContent())
                .Select(merkmal => new XElement(xamlNs + "String", new XAttribute(xamlNs + "Key", merkmal.Titel), merkmal.Wert))
                .ToList();
        }

        /// <summary>
        /// Content of Product.Pictures: one ProductImage per image URL, in the article's order.
        /// </summary>
        private static List<XElement> GetPictures(CdiscountArtikel artikel)
        {
            return (artikel.ArtikelBilder ?? new List<Common.ArtikelBild>())
                .Where(bild => bild.Url.HasContent())
                .Select(bild => new XElement("ProductImage", new XAttribute("Uri", bild.Url)))
                .ToList();
        }
    }
}
