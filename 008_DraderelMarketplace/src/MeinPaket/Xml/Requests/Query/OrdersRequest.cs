/*
 * Builds the single orders element of an order query, choosing which order id, date range and
 * status filter the request carries.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Query
{
  public class OrdersRequest : IContentElement
  {
    public bool GetEmail { get; set; }

    public Bestellung Bestellung { get; set; }

    public string OrderId { get; set; }

    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public bool GetAll { get; set; }
    
    public List<System.Xml.XmlNode> CreateContentNodes(System.Xml.XmlDocument document, DatabaseConnector unicorn, UShop shop)
    {
      List<System.Xml.XmlNode> nodeList = new List<System.Xml.XmlNode>();
      
      var orders = document.CreateElement("orders");
      // A set Bestellung wins over OrderId, so its ShopId is sent and OrderId is ignored; with
      // neither, no orderId element is written.
      if (Bestellung != null)
      {
        XmlUtils.AddSimpleElement(orders, document, "orderId", Bestellung.ShopId, false);
      }
      else if (!string.IsNullOrEmpty(OrderId))
      {
        XmlUtils.AddSimpleElement(orders, document, "orderId", OrderId, false);
      }
      if (From.HasValue)
      {
        XmlUtils.AddSimpleElement(orders, document, "dateFrom", $"{From:yyyy-MM-ddTHH:mm:ss}", false);
        // dateTo is only written inside the From branch, so a To without a From is dropped.
        if (To.HasValue)
        {
          XmlUtils.AddSimpleElement(orders, document, "dateTo", $"{To:yyyy-MM-ddTHH:mm:ss}", false);
        }
      }
      // Always written: GetAll true asks for all orders, false for open ones only.
      XmlUtils.AddSimpleElement(orders, document, "orderStatus", GetAll ? "All" : "Open", false);

      nodeList.Add(orders);

      return nodeList;
    }
  }

}
