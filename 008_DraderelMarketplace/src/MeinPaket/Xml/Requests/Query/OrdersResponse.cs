/*
 * Parses an order query reply into Bestellung objects and cancellation records. Parse loads the
 * XML, binds the prefixes default and common to the two schema namespaces, and treats every child
 * of the root as one order. For each order it reads prices and delivery method, builds the address
 * objects through GetAnschrift, and asks GetStorno whether the consignment was cancelled. Each
 * order entry becomes an Artikel that is matched against the database via UVariant or UArtikel.
 * Results accumulate in the two lists, which start empty in the constructor and are not cleared
 * between calls.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Query
{
  public class OrdersResponse : IXmlResponse
  {
    public List<Bestellung> Bestellungen { get; private set; }

    public List<Storno> Stornos { get; private set; }

    public string Xml { get; private set; }

    public OrdersResponse()
    {
      Bestellungen = new List<Bestellung>();
      Stornos = new List<Storno>();
    }

    public void Parse(DatabaseConnector unicorn, UShop shop, string xml)
    {
      // Stored before LoadXml, so Xml is set even when the text fails to parse.
      Xml = xml;
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xml);

      var xmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);
      xmlNamespaceManager.AddNamespace("default", "http://www.meinpaket.de/xsd/dietmar/1.0/orders");
      xmlNamespaceManager.AddNamespace("common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");
      
      XmlElement rootNode = doc.DocumentElement;
      if (rootNode != null)
      {
        // Every child node of the root is read as an order, without checking its element name.
        foreach (XmlNode node in rootNode.ChildNodes)
        {
          Bestellung bestellung = new Bestellung
          {
            ShopId = XmlUtils.GetString(node, "default:orderId", xmlNamespaceManager),
            Gesamtkosten = (decimal)XmlUtils.GetFloat(node, "default:totalPrice", xmlNamespaceManager),
            Versandkosten = (decimal)XmlUtils.GetFloat(node, "default:totalDeliveryCosts", xmlNamespaceManager),
            VersandDienstleister = XmlUtils.GetString(node, "default:deliveryMethod", xmlNamespaceManager),
            Lieferanschrift = GetAnschrift<Anschrift>(node, xmlNamespaceManager),
            Kunde = GetAnschrift<Kunde>(node, xmlNamespaceManager)
          };

          // A cancelled order is still added to Bestellungen below, so it appears in both lists.
          var storno = GetStorno(node, xmlNamespaceManager, bestellung);
          if (storno != null)
          {
            Stornos.Add(storno);
          }

          var orderEntryNodes = node.SelectNodes("default:orderEntry", xmlNamespaceManager);
          if (orderEntryNodes != null)
          {
            foreach (XmlNode orderEntryNode in orderEntryNodes)
            {
              var shopId = XmlUtils.GetString(orderEntryNode, "common:productId", xmlNamespaceManager);
              // Entries without a productId are skipped entirely and not added to the order.
              if (shopId != null)
              {
                Artikel artikel = new Artikel
                {
                  ShopId = shopId,
                  Hersteller = new Hersteller
                  {
                    Name = XmlUtils.GetString(orderEntryNode, "common:manufacturerName", xmlNamespaceManager),
                    WawiId = XmlUtils.GetInt(orderEntryNode, "common:manufacturerPN", xmlNamespaceManager)
                  },
                  Ean = XmlUtils.GetString(orderEntryNode, "common:ean", xmlNamespaceManager),
                  Name = XmlUtils.GetString(orderEntryNode, "default:name", xmlNamespaceManager),
                  Menge = XmlUtils.GetInt(orderEntryNode, "default:quantity", xmlNamespaceManager),
                  Preis = (decimal)XmlUtils.GetFloat(orderEntryNode, "default:basePrice", xmlNamespaceManager),
                  GesamtPreis = (decimal)XmlUtils.GetFloat(orderEntryNode, "default:totalPrice", xmlNamespaceManager)
                };

                // The entry is first tried as a variant: if UpdateFromShopIdAndParent returns
                // true, the variant is attached to the article; otherwise the article itself is
                // updated from its ShopId. Each entry therefore costs at least one database
                // lookup.
                VakoArtikel vako = new VakoArtikel(artikel)
                {
                  ShopId = artikel.ShopId
                };

                if (UVariant.UpdateFromShopIdAndParent(unicorn, shop, vako))
                {
                  artikel.VakoArtikel.Add(vako);
                }
                else
                {
                  UArtikel.UpdateFromShopId(unicorn, shop, artikel);
                }

                bestellung.Artikel.Add(artikel);
              }
            }
          }
          this.Bestellungen.Add(bestellung);
        }
      }
    }

    /// <summary>
    /// Reads salutation, names and address of the order's deliveryAddress into a new T, and returns
    /// null when that node is absent. T must derive from Anschrift and have a parameterless
    /// constructor.
    /// </summary>
    private static T GetAnschrift<T>(XmlNode order, XmlNamespaceManager xmlNamespaceManager) 
      where T : Common.Interface.Anschrift, new()
    {
      T result = null;
      XmlNode deliveryAddressNode = order.SelectSingleNode("default:deliveryAddress", xmlNamespaceManager);
      if (deliveryAddressNode != null)
      {
        result = new T
        {
          Anrede = XmlUtils.GetString(deliveryAddressNode, "default:salutation", xmlNamespaceManager),
          Vorname = XmlUtils.GetString(deliveryAddressNode, "default:firstName", xmlNamespaceManager),
          Nachname = XmlUtils.GetString(deliveryAddressNode, "default:lastName", xmlNamespaceManager)
        };
        result.Adresse = new Adresse
        {
          Straße = XmlUtils.GetString(deliveryAddressNode, "default:street", xmlNamespaceManager),
          Hausnummer = XmlUtils.GetString(deliveryAddressNode, "default:houseNumber", xmlNamespaceManager),
          PLZ = XmlUtils.GetString(deliveryAddressNode, "default:zipCode", xmlNamespaceManager),
          Ort = XmlUtils.GetString(deliveryAddressNode, "default:city", xmlNamespaceManager),
          Land = Land.GetLand(XmlUtils.GetString(deliveryAddressNode, "default:country", xmlNamespaceManager) ?? string.Empty)
        };
      }
      return result;
    }

    /// <summary>
    /// Returns a Storno only when the consignment status reads CANCELED after upper-casing, so
    /// canceled or Canceled match too. Otherwise it returns null, including when there is no
    /// consignment node or the status is empty.
    /// </summary>
    private static Storno GetStorno(XmlNode order, XmlNamespaceManager xmlNamespaceManager, Bestellung bestellung)
    {
      Storno storno = null;
      XmlNode consignmentNode = order.SelectSingleNode("default:consignment", xmlNamespaceManager);
      if (consignmentNode != null)
      {
        var consignmentStatus = XmlUtils.GetString(consignmentNode, "default:consignmentStatus", xmlNamespaceManager);
        if (consignmentStatus.HasContent(false) && Equals(consignmentStatus.ToUpper(), "CANCELED"))
        {
          storno = new Storno(bestellung, StornoReason.Version);
        }
      }
      return storno;
    }
  }
}
