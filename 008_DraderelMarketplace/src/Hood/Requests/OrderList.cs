/*
 * Sends an "orderList" request that selects orders either by a single order ID or, when none is
 * set, by a start date, and keeps the server's response document unparsed in ResponseOrder for the
 * caller.
 */
using System.Xml;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    internal class OrderList : HoodRequest
    {
        private string date_from;
        private string order_id;
        private XmlDocument responseOrder;


        public override string FunctionName
        {
            get { return "orderList"; }
        }

        public string DateFrom
        {
            get { return date_from; }
            set { date_from = value; }
        }

        public string OrderId
        {
            get { return order_id; }
            set { order_id = value; }
        }

        public XmlDocument ResponseOrder
        {
            get { return responseOrder; }
            set { responseOrder = value; }
        }

        protected override XmlDocument ToXml(UShop shop)
        {
            var data = CreateApiContainer();

            // An order ID takes priority: the date range is sent only when OrderId has no content,
            // and the two are never sent together.
            if (!TextUtils.HasContent(order_id))
            {
                var dateRange = basisContainer.CreateElement("dateRange");

                // Only a start date is sent inside the dateRange node; DateFrom is passed through
                // unformatted.
                var startDateNode = basisContainer.CreateElement("startDate");
                startDateNode.InnerText = date_from;


                dateRange.AppendChild(startDateNode);

                data.AppendChild(dateRange);
            }
            else
            {
                var orderIDnode = basisContainer.CreateElement("orderID");

                orderIDnode.InnerText = order_id;

                data.AppendChild(orderIDnode);
            }

            basisContainer.AppendChild(data);
            return basisContainer;
        }

        protected override void SetSuccess()
        {
        }

        protected override void ParseResponse(XmlDocument responseFromServer)
        { 
           // The raw response document is stored as is; callers read ResponseOrder after the
           // request completes.
           responseOrder = responseFromServer;
        }

        protected override void OnError(string error, string query)
        {
        }
    }
}
