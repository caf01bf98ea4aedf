/*
 * Serialises a list of article tasks into product upload content. CreateContentNodes returns two
 * sibling elements, descriptions then offers. For every article it appends one productDescription
 * to the first and one productOffer to the second, both keyed by the article's ShopId. Text fields
 * go through Cut before writing, and MapSteuer turns the tax rate into the tax group name the
 * offer carries.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Upload
{
  public class ProductRequest : IContentElement
  {
    private const string CommonPrefix = "common";

    private const string CommonUrl = "http://www.meinpaket.de/xsd/dietmar/1.0/common";

    /// <summary>
    /// Tasks to upload; only each Item is read here, and UploadResponse.ProcessResults later
    /// matches the reply back to these tasks by ShopId.
    /// </summary>
    public List<ResultTask<Artikel>> Artikel { get; private set; }

    public ProductRequest()
    {
      Artikel = new List<ResultTask<Artikel>>();
    }

    public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
    {
      List<XmlNode> result = new List<XmlNode>();

      XmlElement descriptions = document.CreateElement("descriptions");
      // Binds the common prefix on the descriptions element, where elements written with
      // CommonPrefix and CommonUrl are placed.
      descriptions.SetAttribute("xmlns:common", CommonUrl);
      result.Add(descriptions);

      XmlElement offers = document.CreateElement("offers");
      result.Add(offers);

      foreach (ResultTask<Artikel> articleTask in Artikel)
      {
        var article = articleTask.Item;

        XmlElement productDescription = document.CreateElement("productDescription");
        XmlUtils.AddSimpleElement(productDescription, document, "productId", CommonPrefix, CommonUrl, article.ShopId, false);
        XmlUtils.AddSimpleElement(productDescription, document, "ean", CommonPrefix, CommonUrl, article.Ean, false);
        // Manufacturer name and part number are written as a pair, only when Hersteller exists and
        // both Mpn and its name have content.
        if (article.Hersteller != null && article.Mpn.HasContent(false) && article.Hersteller.Name.HasContent(false))
        {
          XmlUtils.AddSimpleElement(productDescription, document, "manufacturerName", CommonPrefix, CommonUrl, article.Hersteller.Name.Cut(100, Points.Drei, true), false);
          XmlUtils.AddSimpleElement(productDescription, document, "manufacturerPN", CommonPrefix, CommonUrl, article.Mpn, false);
        }
        XmlUtils.AddSimpleElement(productDescription, document, "name", article.Name.Cut(100, Points.Drei, true), false);
        // Three cases: with a short text, it and Beschreibung go out as short and long
        // description; with only Beschreibung, that becomes the short one; with neither,
        // Constants.BeschreibungFolgt is sent.
        if (article.KurzBeschreibung.HasContent(false))
        {
          XmlUtils.AddSimpleElement(productDescription, document, "shortDescription", article.KurzBeschreibung.Cut(200, Points.Drei, true), false);
          XmlUtils.AddSimpleElement(productDescription, document, "longDescription", article.Beschreibung.Cut(400, Points.Drei, true), false);
        } 
        else if (article.Beschreibung.HasContent(false))
        {
          XmlUtils.AddSimpleElement(productDescription, document, "shortDescription", article.Beschreibung.Cut(200, Points.Drei, true), false);
        }
        else
        {
          XmlUtils.AddSimpleElement(productDescription, document, "shortDescription", Constants.BeschreibungFolgt, false);
        }
        foreach (var bild in article.ArtikelBilder)
        {
          // Images without a Url are skipped.
          if (bild.Url != null)
          {
            var image = document.CreateElement("image");
            XmlUtils.AddSimpleElement(image, document, "url", bild.Url, false);
            XmlUtils.AddSimpleElement(image, document, "caption", bild.Beschreibung, false);
            productDescription.AppendChild(image);
          }
        }

        XmlUtils.AddAttributeElement(productDescription, document, "marketplaceCategory", "code", article.PortalId, false);
        // Takes the first category's ShopId, so every article needs at least one entry in
        // Kategorien or this index throws.
        XmlUtils.AddAttributeElement(productDescription, document, "shopCategory", "code", article.Kategorien[0].ShopId, false);

        foreach (var attr in article.ArtikelAttribute)
        {
          var attribute = document.CreateElement("attribute");
          attribute.SetAttribute("code", attr.ShopId);

          XmlUtils.AddSimpleElement(attribute, document, "name", attr.Titel.Cut(100, Points.Drei, true), false);
          XmlUtils.AddSimpleElement(attribute, document, "value", attr.Wert.Cut(100, Points.Drei, true), false);
          productDescription.AppendChild(attribute);
        }

        descriptions.AppendChild(productDescription);


        XmlElement productOffer = document.CreateElement("productOffer");
        XmlUtils.AddSimpleElement(productOffer, document, "productId", CommonPrefix, CommonUrl, article.ShopId, false);  
        // Two decimals with any comma turned into a dot, e.g. 12.5 becomes 12.50 even under a
        // culture that writes 12,50.
        XmlUtils.AddSimpleElement(productOffer, document, "price", $"{article.Preis:0.00}".Replace(',', '.'), false);
        XmlUtils.AddSimpleElement(productOffer, document, "taxGroup", MapSteuer(article.MwSt), false);
        // Stock is rounded down to a whole number, e.g. 3.7 gives 3.
        XmlUtils.AddSimpleElement(productOffer, document, "availability", (long)System.Math.Floor(article.Lagerbestand), false);
        var lieferzeit = article.Lieferzeit;
        // Delivery time is capped at 29 before GreaterZero, e.g. 35 becomes 29.
        XmlUtils.AddSimpleElement(productOffer, document, "deliverytime", (lieferzeit <= 29 ? lieferzeit : 29).GreaterZero(), false);

        offers.AppendChild(productOffer);
      }

      return result;
    }

    /// <summary>
    /// NoMwSt maps to Free, MwSt7 to Reduced, and every other rate to Standard.
    /// </summary>
    private static string MapSteuer(Steuer steuer)
    {
      if (steuer == Steuer.NoMwSt)
      {
        return "Free";
      }
      if (steuer == Steuer.MwSt7)
      {
        return "Reduced";
      }
      return "Standard";
    }
  }
}
