/*
 * Builds the "auctionStatus" request for the article in StatusArtikel by sending its ShopId as the
 * auctionID inside an auctions element; the server's reply is not read.
 */
using System;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using System.Xml;

namespace Draderel.Marketplace.Hood.Requests
{
    class AuctionStatus : HoodRequest
    {
        /// <summary>
        /// This must be set before ToXml runs, because ToXml reads its ShopId without a null check.
        /// </summary>
        private Artikel statusArtikel;

        public Artikel StatusArtikel
        {
            get { return statusArtikel; }
            set { statusArtikel = value; }
        }      


        public override string FunctionName
        {
            get
            {
                return "auctionStatus";
            }
        }

        protected override XmlDocument ToXml(UShop shop)
        {
            XmlElement apiContainer = this.CreateApiContainer();
            XmlElement auctions = this.basisContainer.CreateElement("auctions");
            // With an empty ShopId, the auctions element is still sent, only without an auctionID
            // child.
            if(statusArtikel.ShopId != String.Empty)
            {
                XmlElement artikelIdContainer = this.basisContainer.CreateElement("auctionID");
                artikelIdContainer.InnerText = statusArtikel.ShopId;
                auctions.AppendChild(artikelIdContainer);
            }
            apiContainer.AppendChild(auctions);
            this.basisContainer.AppendChild(apiContainer);
            return this.basisContainer;
        }

        protected override void SetSuccess()
        {
        }

        /// <summary>
        /// The response is ignored, so no status data from the server reaches StatusArtikel or this
        /// object.
        /// </summary>
        protected override void ParseResponse(System.Xml.XmlDocument responseFromServer)
        {
            
        }

        protected override void OnError(string error, string query)
        {
        }
    }
}
