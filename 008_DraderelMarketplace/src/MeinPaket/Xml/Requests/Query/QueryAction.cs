/*
 * Creates the queryRequest root element for order queries, declaring the orders schema as the
 * default namespace and binding the common prefix; the Header goes to the base Request.
 */
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Query
{
  public class QueryAction : Request
  {
    public QueryAction(Header header) : base(header)
    {
    }

    protected override XmlNode CreateRequestNode(XmlDocument document)
    {
      XmlElement queryRequest = document.CreateElement("queryRequest");
      queryRequest.SetAttribute("xmlns", "http://www.meinpaket.de/xsd/dietmar/1.0/orders");
      queryRequest.SetAttribute("xmlns:common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");
      return queryRequest;
    }
  }
}
