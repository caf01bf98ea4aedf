/*
 * Builds the XML body for the "auctionList" call, which asks for one page of up to 1000 auctions
 * at a time, and keeps the server's reply unprocessed. The caller sets Page and the filters, ToXml
 * adds the elements to the inherited basisContainer, and ParseResponse stores the reply in
 * ResponseAuctions.
 */
using Draderel.Common.Database.Unicorn;
using System.Xml;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    class AuctionList : HoodRequest
    {
        private XmlDocument responseAuctions;

        public override string FunctionName
        {
            get
            {
                return "auctionList";
            }
        }

        /// <summary>
        /// Page size, sent as groupSize and used to compute startAt.
        /// </summary>
        private const int perPage = 1000;

        /// <summary>
        /// Zero-based page index, while startAt is 1-based: Page 0 requests items 1 to 1000, and
        /// Page 2 starts at 2001.
        /// </summary>
        public int Page
        {
            get;
            set;
        }

        public string AuctionStatus
        {
            get;
            set;
        }

        public string ListMode
        {
            get;
            set;
        }

        public string AuctionId
        {
            get;
            set;
        }

        public string ItemNumber
        {
            get;
            set;
        }

        public XmlDocument ResponseAuctions
        {
            get { return responseAuctions; }
            set { responseAuctions = value; }
        }

        /// <summary>
        /// ListMode stays "itemData" unless ToXml switches it to "extended" for an AuctionId or
        /// ItemNumber lookup.
        /// </summary>
        public AuctionList()
        {
            this.ListMode = "itemData";
        }

        protected override System.Xml.XmlDocument ToXml(UShop shop)
        {
            // A lookup by AuctionId or ItemNumber overwrites ListMode and AuctionStatus on this
            // object, so the caller's values are lost for this and any later call.
            if (TextUtils.HasContent(AuctionId, false) || TextUtils.HasContent(ItemNumber, false))
            {
                this.ListMode = "extended";
                this.AuctionStatus = "shopInventory";
            }

            XmlElement apiContainer = CreateApiContainer();
            XmlElement auctionStatus = this.basisContainer.CreateElement("auctionStatus");
            auctionStatus.InnerText = this.AuctionStatus;

            XmlElement listMode = this.basisContainer.CreateElement("listMode");
            listMode.InnerText = ListMode;

            XmlElement startContainer = this.basisContainer.CreateElement("startAt");
            startContainer.InnerText = (Page * perPage + 1).ToString();

            XmlElement sizeContainer = this.basisContainer.CreateElement("groupSize");
            sizeContainer.InnerText = perPage.ToString();

            // Both optional elements are always created but only appended below when their value
            // has content, so an unused filter is left out rather than sent as an empty tag.
            XmlElement auctionIdContainer = this.basisContainer.CreateElement("auctionID");
            if (TextUtils.HasContent(AuctionId, false))
            {
                auctionIdContainer.InnerText = AuctionId;
            }

            XmlElement itemNumber = this.basisContainer.CreateElement("itemNumber");
            if (TextUtils.HasContent(ItemNumber, false))
            {
                itemNumber.InnerText = ItemNumber;
            }

            // Children are appended in a fixed order: auctionStatus, listMode, startAt, groupSize,
            // then the optional filters.
            apiContainer.AppendChild(auctionStatus);
            apiContainer.AppendChild(listMode);
            apiContainer.AppendChild(startContainer);
            apiContainer.AppendChild(sizeContainer);
            if (TextUtils.HasContent(AuctionId, false))
            {
                apiContainer.AppendChild(auctionIdContainer);
            }
            if (TextUtils.HasContent(ItemNumber, false))
            {
                apiContainer.AppendChild(itemNumber);
            }
            this.basisContainer.AppendChild(apiContainer);
            return this.basisContainer;
        }

        protected override void SetSuccess()
        {
        }

        /// <summary>
        /// The reply is stored as-is, so readers of ResponseAuctions must extract the auctions
        /// themselves.
        /// </summary>
        protected override void ParseResponse(System.Xml.XmlDocument responseFromServer)
        {
            this.responseAuctions = responseFromServer;
        }

        protected override void OnError(string error, string query)
        {
        }
    }
}
