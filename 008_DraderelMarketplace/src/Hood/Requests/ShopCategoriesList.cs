/*
 * Sends a "shopCategoriesList" request asking for XML output and keeps the server's response
 * document unparsed in ResponseCategories for the caller.
 */
using System.Xml;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    internal class ShopCategoriesList : HoodRequest
    {
        private XmlDocument responseCategories;

        public override string FunctionName
        {
            get { return "shopCategoriesList"; }
        }

        public XmlDocument ResponseCategories
        {
            get { return responseCategories; }
            set { responseCategories = value; }
        }

        protected override XmlDocument ToXml(UShop shop)
        {
            var data = CreateApiContainer();

            // The only parameter sent is format, set to "xml".
            var prodCatIDNode = basisContainer.CreateElement("format");
            prodCatIDNode.InnerText = "xml";

            data.AppendChild(prodCatIDNode);

            basisContainer.AppendChild(data);
            return basisContainer;
        }

        protected override void SetSuccess()
        {
        }

        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            // The whole response is stored; callers read ResponseCategories once the request
            // completes.
            responseCategories = responseFromServer;
        }

        protected override void OnError(string error, string query)
        {
        }
    }
}
