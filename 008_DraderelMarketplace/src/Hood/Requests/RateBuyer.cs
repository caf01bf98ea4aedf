/*
 * Sends a positive rating with a free-text comment for one order, then reports the outcome to that
 * order's task. ToXml reads the order's ShopId and the Feedback property, so Feedback must be set
 * before the request is built. ParseResponse signals success with null, and OnError passes the raw
 * error text as a single ItemError.
 */
using System.Xml;
using Draderel.Common;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    class RateBuyer : HoodRequest
    {
        public override string FunctionName => "rateBuyer";
        public string Feedback { get; set; }

        readonly ResultTask<Bestellung> task;
        internal RateBuyer(ResultTask<Bestellung> task)
        {
            this.task = task;
        }

        protected override XmlDocument ToXml(Common.Database.Unicorn.UShop shop)
        {
            var requestContent = CreateApiContainer();
            // When either value lacks content, only the API header is sent, with no orders
            // element.
            if (task.Item.ShopId.HasContent() && Feedback.HasContent())
            {
                var ordersElement = basisContainer.CreateElement("orders");
                var orderElement = basisContainer.CreateElement("order");

                var orderIdElement = basisContainer.CreateElement("orderID");
                orderIdElement.InnerText = task.Item.ShopId;
                orderElement.AppendChild(orderIdElement);

                var ratingElement = basisContainer.CreateElement("rating");
                // The rating value is fixed; only the comment text varies between requests.
                ratingElement.InnerText = "positiv";
                orderElement.AppendChild(ratingElement);

                var feedbackElement = basisContainer.CreateElement("ratingText");
                // CDATA keeps characters such as < and & in the feedback text from being read as
                // markup.
                var feedbackCDATA = basisContainer.CreateCDataSection(Feedback);
                feedbackElement.AppendChild(feedbackCDATA);
                orderElement.AppendChild(feedbackElement);

                ordersElement.AppendChild(orderElement);
                requestContent.AppendChild(ordersElement);
            }

            basisContainer.AppendChild(requestContent);
            return basisContainer;
        }
        protected override void SetSuccess() { }
        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            if (task != null) task.OnSuccess(null);
        }
        protected override void OnError(string error, string query)
        {
            if (task != null) task.OnError((new ItemError(error)).ToList());
        }
    }
}
