/*
 * Builds the Hood API request that sets one order's status after a payment, shipment or
 * cancellation. Each internal constructor stores the task for its event, sets the matching flag
 * and copies the order's shop id. The shipment constructor also picks a tracking number and
 * carrier name. ToXml folds the flags into a single statusAction value and adds tracking data only
 * for completed orders. ParseResponse and OnError then report the outcome to whichever task the
 * constructor stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    class UpdateOrderStatus : HoodRequest
    {
        /// <summary>
        /// Only the task passed to the constructor is set; the other two stay null, which is why
        /// ParseResponse and OnError check each one before using it.
        /// </summary>
        private readonly ResultTask<BestellungsInfo> bezahltTask;
        private readonly ResultTask<BestellVersandInfo, VersandInfo, List<Draderel.Common.Exceptions.ItemError>> versendetTask;
        private readonly ResultTask<Storno> stornoTask;

        private bool bezahlt;
        private bool versendet;
        private bool storniert;

        private string order_id;
        private string trackingCode;
        private string carrier;
        public override string FunctionName
        {
            get { return "updateOrderStatus"; }
        }
        public string OrderId
        {
            get { return this.order_id; }
            set { this.order_id = value; }
        }
        public bool Bezahlt
        {
            get { return this.bezahlt; }
            set { this.bezahlt = value; }
        }
        public bool Versendet
        {
            get { return this.versendet; }
            set { this.versendet = value; }
        }
        public bool Storniert
        {
            get { return this.storniert; }
            set { this.storniert = value; }
        }
        public string TrackingCode
        {
            get { return this.trackingCode; }
            set { this.trackingCode = value; }
        }
        public string Carrier
        {
            get { return this.carrier; }
            set { this.carrier = value; }
        }

        /// <summary>
        /// Carrier names written into the carrier element; a carrier missing from this map gets no
        /// carrier element at all.
        /// </summary>
        private static readonly Dictionary<VersandDienstleister, string> allowedLogistiker = new Dictionary<VersandDienstleister, string>()
        {
            {VersandDienstleister.Dhl, "DHL"},  
            {VersandDienstleister.Hermes,  "Hermes"},
            {VersandDienstleister.Ups,  "UPS"},
            {VersandDienstleister.Dpd,  "DPD"},
            {VersandDienstleister.Gls,  "GLS"},
            {VersandDienstleister.Dp,  "Deutsche Post"},
            {VersandDienstleister.Fedex,  "FedEx"},
            {VersandDienstleister.Iloxx,  "iloxx"},
            {VersandDienstleister.Tnt,  "TNT"},
        };

        internal UpdateOrderStatus(ResultTask<BestellungsInfo> task)
        {
            this.bezahltTask = task;

            this.Bezahlt = true;
            this.OrderId = task.Item.Bestellung.ShopId;
        }
        /// <summary>
        /// Walks the delivery notes in order and uses the first shipping entry with a non-empty
        /// tracking number; the found flag makes every later entry be skipped, so with tracking
        /// numbers "A" on the first note and "B" on the second, only "A" is sent.
        /// </summary>
        internal UpdateOrderStatus(ResultTask<BestellVersandInfo, VersandInfo, List<Draderel.Common.Exceptions.ItemError>> task, UShop shop)
        {
            this.versendetTask = task;

            this.Versendet = true;
            this.OrderId = task.Item.Bestellung.ShopId;

            bool found = false;

            foreach (var lieferscheinVersandInfo in task.Item.LieferscheinVersandInfos)
            {
                // Delivery notes whose VersandInfos is null are skipped instead of throwing.
                if (!found && lieferscheinVersandInfo.VersandInfos != null)
                {
                    foreach (var versandInfo in lieferscheinVersandInfo.VersandInfos)
                    {
                        if (!found && versandInfo.TrackingNummer.HasContent())
                        {
                            try
                            {
                                this.TrackingCode = versandInfo.TrackingNummer;
                                // found is set before the carrier mapping, so if the mapping
                                // throws, the warning is logged, the tracking code is kept,
                                // Carrier stays null and no later entry is tried.
                                found = true;

                                var mapped = versandInfo.TryMapVersandDienstleister();
                                if (allowedLogistiker.ContainsKey(mapped))
                                {
                                    this.Carrier = allowedLogistiker[mapped];
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, shop);
                            }
                        }
                    }
                }
            }


        }
        internal UpdateOrderStatus(ResultTask<Storno> task)
        {
            this.stornoTask = task;

            this.Storniert = true;
            this.OrderId = task.Item.Bestellung.ShopId;
        }

        /// <summary>
        /// If no order id is set, the result holds only the empty API container, with no orders
        /// element.
        /// </summary>
        protected override XmlDocument ToXml(UShop shop)
        {
            var @params = this.CreateApiContainer();

            if (this.order_id.HasContent())
            {
                var @order = this.basisContainer.CreateElement("orders");
                var @order_i = this.basisContainer.CreateElement("order");

                var @order_id = this.basisContainer.CreateElement("orderID");
                var @status = this.basisContainer.CreateElement("statusAction");
                var @send_email = this.basisContainer.CreateElement("sendEmail");
                var @message = this.basisContainer.CreateElement("messageText");

                // Cancellation wins over shipment, and shipment wins over payment. With Bezahlt
                // and Versendet both true, the versendet step clears bezahlt and the status
                // becomes "completed". These writes change the fields for good, so a second call
                // sees the cleared flags.
                if (this.storniert)
                    this.bezahlt = false;
                if (this.storniert)
                    this.versendet = false;

                if (this.versendet)
                    this.bezahlt = false;
                if (this.versendet)
                    this.storniert = false;

                if (this.bezahlt)
                    this.versendet = false;
                if (this.bezahlt)
                    storniert = false;

                // When all three flags end up false, for example on a cancellation, the status is
                // "cancelationPending"; a paid order gives "payed" and a shipped one gives
                // "completed".
                var status_text = this.bezahlt ? "payed" : (this.versendet ? "completed" : "cancelationPending");

                @order_id.InnerText = this.order_id;
                @status.InnerText = status_text;
                // The customer e-mail is always requested, and the message text is always sent
                // empty.
                @send_email.InnerText = "yes";
                @message.InnerText = "";

                @order_i.AppendChild(@order_id);
                @order_i.AppendChild(@status);
                @order_i.AppendChild(@send_email);
                @order_i.AppendChild(@message);

                @order.AppendChild(@order_i);

                try
                {
                    // Tracking is added only for completed orders that have a tracking code, and
                    // the carrier only when a tracking code is present as well. An exception here
                    // is logged, and the order element built so far is still appended below.
                    if (status_text.Equals("completed") && this.TrackingCode.HasContent())
                    {
                        var @tracking = this.basisContainer.CreateElement("trackingCode");
                        @tracking.InnerText = this.TrackingCode;
                        @order_i.AppendChild(@tracking);

                        if (this.Carrier.HasContent())
                        {
                            var @carrier = this.basisContainer.CreateElement("carrier");
                            @carrier.InnerText = this.Carrier;
                            @order_i.AppendChild(@carrier);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, shop);
                }

                @params.AppendChild(@order);
            }

            this.basisContainer.AppendChild(@params);
            return this.basisContainer;
        }

      

        protected override void SetSuccess()
        {
        }

        /// <summary>
        /// The response body is not read; any response that reaches this method counts as success
        /// for the stored task, which gets a null result.
        /// </summary>
        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            if (this.bezahltTask != null)
                this.bezahltTask.OnSuccess(null);
            if (this.versendetTask != null)
                this.versendetTask.OnSuccess(null);
            if (this.stornoTask != null)
                this.stornoTask.OnSuccess(null);
        }

        /// <summary>
        /// The error text is wrapped in an ItemError list and passed to the stored task; the query
        /// argument is not used.
        /// </summary>
        protected override void OnError(string error, string query)
        {
            if (this.bezahltTask != null)
                this.bezahltTask.OnError(new Draderel.Common.Exceptions.ItemError(error, false).ToList());
            if (this.versendetTask != null)
                this.versendetTask.OnError(new Draderel.Common.Exceptions.ItemError(error, false).ToList());
            if (this.stornoTask != null)
                this.stornoTask.OnError(new Draderel.Common.Exceptions.ItemError(error, false).ToList());
        }
    }
}
