/*
 * Creates the uploadRequest root element for product uploads, declaring the products schema as the
 * default namespace and binding the common prefix; the Header goes to the base Request.
 */
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Upload
{
  public class UploadAction : Request
  {
    public UploadAction(Header header) : base(header)
    {
    }

    protected override XmlNode CreateRequestNode(XmlDocument document)
    {
      XmlElement queryRequest = document.CreateElement("uploadRequest");
      queryRequest.SetAttribute("xmlns", "http://www.meinpaket.de/xsd/dietmar/1.0/products");
      queryRequest.SetAttribute("xmlns:common", "http://www.meinpaket.de/xsd/dietmar/1.0/common");
      return queryRequest;
    }
  }
}
