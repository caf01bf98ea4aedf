/*
 * Builds the request body for the auctionValidate function: an API container holding one empty
 * auctions element, placed into the inherited basisContainer document, which ToXml returns.
 */
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.Hood.Requests
{
  class AuctionValidate : HoodRequest
  {
    public override string FunctionName => "auctionValidate";

    protected override XmlDocument ToXml(UShop shop)
    {
      // XML-Container erzeugen
      XmlElement xmlContainer = CreateApiContainer();

      // XML-Fragment für Auktionen erzeugen
      XmlElement itemContainer = basisContainer.CreateElement("auctions");
      // Nothing is added inside auctions, so the request carries only the container and this empty
      // element.
      xmlContainer.AppendChild(itemContainer);

      // ToXml returns the shared basisContainer document itself, with the container as its
      // content, rather than a new document.
      basisContainer.AppendChild(xmlContainer);

      return basisContainer;
    }

    protected override void SetSuccess()
    {
    }

    protected override void ParseResponse(XmlDocument responseFromServer)
    {
    }

    protected override void OnError(string error, string query)
    {
    }
  }
}
