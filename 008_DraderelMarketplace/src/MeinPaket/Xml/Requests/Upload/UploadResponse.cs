/*
 * Parses an upload reply into confirmed ids and errors, then reports them back to the tasks of the
 * request that was sent. Parse fills Confirmations and Errors, which are empty after construction
 * and not cleared between calls, and GetId extracts the id of each entry. The ProcessResults
 * overloads must run after Parse. Each looks up tasks whose Item.ShopId equals a confirmed or
 * failed id and calls OnSuccess or OnError on them.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Upload
{
  public class UploadResponse : IXmlResponse
  {
    public List<string> Confirmations { get; private set; }

    public List<UploadError> Errors { get; private set; }

    public string Xml { get; private set; }

    public UploadResponse()
    {
      Confirmations = new List<string>();
      Errors = new List<UploadError>();
    }

    public void Parse(DatabaseConnector unicorn, UShop shop, string xml)
    {
      // Stored before LoadXml, so Xml holds the reply even when parsing throws.
      Xml = xml;
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xml);

      XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);
      xmlNamespaceManager.AddNamespace("default", "http://www.meinpaket.de/xsd/dietmar/1.0/products");
      xmlNamespaceManager.AddNamespace("common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");

      XmlElement rootNode = doc.DocumentElement;
      if (rootNode != null)
      {
        // Only direct confirmation and error children of the root are read; entries from which
        // GetId gets no id are dropped.
        XmlNodeList confirmations = rootNode.SelectNodes("default:confirmation", xmlNamespaceManager);
        if (confirmations != null)
        {
          foreach (XmlNode node in confirmations)
          {
            string shopId = GetId(node, xmlNamespaceManager);
            if (shopId != null)
            {
              this.Confirmations.Add(shopId);
            }
          }
        }

        XmlNodeList errors = rootNode.SelectNodes("default:error", xmlNamespaceManager);
        if (errors != null)
        {
          foreach (XmlNode node in errors)
          {
            string id = GetId(node, xmlNamespaceManager);
            if (id != null)
            {
              UploadError error = new UploadError
              {
                Id = id,
                Code = XmlUtils.GetString(node, "default:errorCode", xmlNamespaceManager),
                Message = XmlUtils.GetString(node, "default:errorMessage", xmlNamespaceManager)
              };
              this.Errors.Add(error);
            }
          }
        }
      }
    }

    /// <summary>
    /// Tries category, then productOffer or productDeletion, then productDescription or
    /// productDeletion, returning the first non-null id; an entry with none of these yields null.
    /// </summary>
    protected string GetId(XmlNode node, XmlNamespaceManager xmlNamespaceManager)
    {
      return GetCategoryId(node, xmlNamespaceManager)
             ?? GetProductId(node, xmlNamespaceManager)
             ?? GetProductOfferId(node, xmlNamespaceManager);
    }

    /// <summary>
    /// Returns the code attribute of a category or categoryDeletion child, the category element
    /// taking precedence.
    /// </summary>
    public static string GetCategoryId(XmlNode node, XmlNamespaceManager xmlNamespaceManager)
    {
      XmlNode categoryNode = node.SelectSingleNode("default:category", xmlNamespaceManager)
                             ?? node.SelectSingleNode("default:categoryDeletion", xmlNamespaceManager);
      if (categoryNode != null)
      {
        return XmlUtils.GetAttributeValue(categoryNode, "code");
      }
      return null;
    }

    /// <summary>
    /// Reads common:productId from a productOffer child, falling back to productDeletion.
    /// </summary>
    public static string GetProductId(XmlNode node, XmlNamespaceManager xmlNamespaceManager)
    {
      XmlNode productNode = node.SelectSingleNode("default:productOffer", xmlNamespaceManager)
                            ?? node.SelectSingleNode("default:productDeletion", xmlNamespaceManager);
      if (productNode != null)
      {
        return XmlUtils.GetString(productNode, "common:productId", xmlNamespaceManager);
      }
      return null;
    }

    /// <summary>
    /// Reads common:productId from a productDescription child, falling back to productDeletion;
    /// GetId only reaches this when both earlier lookups returned null.
    /// </summary>
    public static string GetProductOfferId(XmlNode node, XmlNamespaceManager xmlNamespaceManager)
    {
      XmlNode productOfferNode = node.SelectSingleNode("default:productDescription", xmlNamespaceManager)
                                 ?? node.SelectSingleNode("default:productDeletion", xmlNamespaceManager);
      if (productOfferNode != null)
      {
        return XmlUtils.GetString(productOfferNode, "common:productId", xmlNamespaceManager);

      }
      return null;
    }

    /// <summary>
    /// Confirmations and errors in the reply are both mapped to the category tasks.
    /// </summary>
    public void ProcessResults(CategoriesRequest request)
    {
      foreach (string shopId in Confirmations)
      {
        // List.Find returns only the first matching task, so when ShopIds repeat, later tasks are
        // never reported.
        ResultTask<Kategorie> artikelTask = request.Kategorien.Find(artikelTask1 => Equals(artikelTask1.Item.ShopId, shopId));
        if (artikelTask != null)
        {
          artikelTask.OnSuccess(null);
        }
      }

      foreach (var error in Errors)
      {
        ResultTask<Kategorie> artikelTask = request.Kategorien.Find(artikelTask1 => Equals(artikelTask1.Item.ShopId, error.Id));
        if (artikelTask != null)
        {
          // The error text is the id, a colon and the message, e.g. 4711: invalid EAN.
          artikelTask.OnError(new ItemError(error.Id + ": " + error.Message, false).ToList());
        }
      }
    }

    /// <summary>
    /// Same matching for article tasks: confirmed ids get OnSuccess with null, failed ids get an
    /// ItemError with id and message, and ids with no matching task are ignored.
    /// </summary>
    public void ProcessResults(ProductRequest request)
    {
      foreach (string shopId in Confirmations)
      {
        ResultTask<Artikel> artikelTask = request.Artikel.Find(artikelTask1 => Equals(artikelTask1.Item.ShopId, shopId));
        if (artikelTask != null)
        {
          artikelTask.OnSuccess(null);
        }
      }

      foreach (var error in Errors)
      {
        ResultTask<Artikel> artikelTask = request.Artikel.Find(artikelTask1 => Equals(artikelTask1.Item.ShopId, error.Id));
        if (artikelTask != null)
        {
          artikelTask.OnError(new ItemError(error.Id + ": " + error.Message, false).ToList());
        }
      }

    }

    /// <summary>
    /// Each confirmed id is looked up among the category tasks and, separately, among the article
    /// tasks, so an id present in both lists marks both; the Errors list is not read here.
    /// </summary>
    public void ProcessResults(DeletionsRequest request)
    {
      foreach (string shopId in Confirmations)
      {
        ResultTask<Kategorie> artikelTask = request.Kategorien.Find(artikelTask1 => Equals(artikelTask1.Item.ShopId, shopId));
        if (artikelTask != null)
        {
          artikelTask.OnSuccess(null);
        }
      }

      foreach (string shopId in Confirmations)
      {
        ResultTask<Artikel> artikelTask = request.Artikel.Find(artikelTask1 => Equals(artikelTask1.Item.ShopId, shopId));
        if (artikelTask != null)
        {
          artikelTask.OnSuccess(null);
        }
      }
    }
  }
}
