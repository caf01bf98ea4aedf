/*
 * Sends the seller's decision on an order (accept, ship or refuse) to the marketplace API as a
 * single ValidateOrder, and reports the outcome through callbacks instead of a return value. The
 * optional parameters carry context: param1 is the tracking number, param2 the tracking URL, and
 * param3 is a BestellVersandInfo or a Storno, depending on the requested state. When a refusal is
 * rejected, the code queries the order's current state through GetOrderState. If the order is
 * already cancelled, this counts as success; if the error is a state-coherence error, the request
 * is resent as a shipment refusal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CDiscountAPI;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Marketplace.CDiscount;

namespace Draderel.Marketplace.Cdiscount {
    public class CdiscountOrders {
        public const OrderStateEnum DefaultOrderState = OrderStateEnum.AcceptedBySeller;
        public const AcceptationStateEnum DefaultAcceptationState = AcceptationStateEnum.AcceptedBySeller;

        /// <summary>
        /// Each outcome ends in onSuccess or onError, except for a null order, which only logs and
        /// returns without calling either callback.
        /// </summary>
        public static void CreateConfirmation(DatabaseConnector unicorn, UShop shop, MarketplaceAPIServiceClient client,
            HeaderMessage header, Bestellung bestellung, OrderStateEnum? orderState, Action<Bestellung> onSuccess,
            Action<List<ItemError>> onError, object param1 = null, object param2 = null, object param3 = null) {
            var isMissingItem = false;

            if (bestellung == null) {
                Log.Warning("Bestellung was 'null'. This should never happen!");
                return;
            }

            var orderLines = new List<ValidateOrderLine>();

            object p = null;
            var artikel = bestellung.Artikel;
            // For a shipment, only the articles of the first delivery-note entry are confirmed,
            // not the whole order.
            if (param3 != null && orderState == OrderStateEnum.Shipped) {
                p = (BestellVersandInfo)param3;
                artikel = ((BestellVersandInfo) p).LieferscheinVersandInfos[0].Artikel;
            }

            if (param3 != null && orderState == OrderStateEnum.AcceptedBySeller) {
                p = (BestellVersandInfo)param3;
                artikel = ((BestellVersandInfo)p).Bestellung.Artikel;
            }

            if (param3 != null && (orderState == OrderStateEnum.RefusedBySeller || orderState == OrderStateEnum.ShipmentRefusedBySeller)) {
                p = (Storno) param3;
                // A Storno whose reason is a missing article switches the whole request to the
                // cancellation-pending path below.
                isMissingItem = ((Storno) p).Reason == StornoReason.FehlendenArtikel;
                artikel = ((Storno)p).Bestellung.Artikel;
            }


            // If the chosen list is empty, articles are loaded from the database by shop id and
            // appended to that same list object. The list may be the order's own Artikel or one
            // taken from param3. A database failure is only logged, and an empty line list is then
            // sent.
            if (artikel.Count == 0) {
                try {
                    var bestellungFromDb = UBestellung.GetByShopId(unicorn, shop, bestellung);
                    if (bestellungFromDb != null) {
                        var bestellungInterface = bestellungFromDb.ToBestellung(unicorn);
                        artikel.AddRange(bestellungInterface.Artikel);
                    }
                }
                catch (Exception e) {
                    Log.Warning(e);
                }
            }

            foreach (var artikelInterface in artikel) {
                var line = new ValidateOrderLine {
                    ProductCondition = CdiscountConverters.ConvertProductCondition(artikelInterface.Condition),
                    SellerProductId = artikelInterface.ShopId
                };
                if (isMissingItem) {
                    // A missing-item cancellation is sent at order level as Shipped, with every
                    // line marked CancellationRequestPending.
                    orderState = OrderStateEnum.Shipped;
                    line.AcceptationState = AcceptationStateEnum.CancellationRequestPending;
                }
                else {
                    switch (orderState)
                    {
                        // A customer cancellation leaves AcceptationState unset on the line.
                        case OrderStateEnum.CancelledByCustomer:
                            break;
                        case OrderStateEnum.RefusedBySeller:
                            line.AcceptationState = AcceptationStateEnum.RefusedBySeller;
                            break;
                        case OrderStateEnum.ShipmentRefusedBySeller:
                            line.AcceptationState = AcceptationStateEnum.ShipmentRefusedBySeller;
                            break;
                        case OrderStateEnum.Shipped:
                            line.AcceptationState = AcceptationStateEnum.ShippedBySeller;
                            break;
                        // A null orderState also lands here, so its lines are marked
                        // AcceptedBySeller.
                        default:
                            line.AcceptationState = AcceptationStateEnum.AcceptedBySeller;
                            break;
                    }
                }
                orderLines.Add(line);
            }

            // A partial shipment (Complete false) keeps its lines as ShippedBySeller but reports
            // the order itself as AcceptedBySeller. A Storno in p fails the type check and is
            // unaffected.
            if (p != null && orderState == OrderStateEnum.Shipped && p.GetType() == typeof(BestellVersandInfo) &&
                !((BestellVersandInfo) p).Complete)
                orderState = OrderStateEnum.AcceptedBySeller;

            var validateOrder = new ValidateOrder {
                CarrierName = bestellung.VersandDienstleister,
                OrderNumber = bestellung.ShopId,
                OrderLineList = orderLines.ToArray(),
                TrackingNumber = param1 != null ? param1.ToString() : null,
                TrackingUrl = param2 != null ? param2.ToString() : null
            };
            // With a null state, OrderState is left at the message's own value and is not
            // overwritten.
            if (orderState != null)
                validateOrder.OrderState = orderState.Value;

            try {
                var res = client.ValidateOrderList(header,
                    new ValidateOrderListMessage { OrderList = new[] { validateOrder } });
                // Success is judged only by an empty ErrorMessage.
                if (string.IsNullOrEmpty(res.ErrorMessage))
                    onSuccess.Invoke(bestellung);
                else {
                    if (orderState == OrderStateEnum.RefusedBySeller) {
                        // A refusal rejected for an order that is already cancelled or being
                        // cancelled counts as done.
                        if (IsAlreadyCancelled(bestellung, client, header)) {
                            onSuccess.Invoke(bestellung);
                            return;
                        }
                        foreach (var validateOrderResult in res.ValidateOrderResults) {
                            //Erstinmalige bestätigung existiert noch nicht und muss nachgeholt werden
                            if (validateOrderResult.Errors.ToList().Any(e => e.ErrorType == ErrorTypeEnum.OrderStateIncoherent)) {
                                // The retry uses ShipmentRefusedBySeller, so this branch cannot
                                // recurse a second time. It uses a fresh client, drops the
                                // tracking values and keeps param3.
                                CreateConfirmation(unicorn, shop, new MarketplaceAPIServiceClient(), header, bestellung,
                                    OrderStateEnum.ShipmentRefusedBySeller, onSuccess, onError, null, null, param3);
                                return;
                            }

                            foreach (var validateOrderLineResult in validateOrderResult.ValidateOrderLineResults) {
                                if (validateOrderLineResult.Errors.ToList().Any(e => e.ErrorType == ErrorTypeEnum.OrderLineIncoherentState)) {
                                    CreateConfirmation(unicorn, shop, new MarketplaceAPIServiceClient(), header,
                                        bestellung, OrderStateEnum.ShipmentRefusedBySeller, onSuccess, onError, 
                                        null, null, param3);
                                    return;
                                }
                            }

                        }
                    }

                    // The log collects every line-level message, but onError receives only the
                    // top-level ErrorMessage.
                    var error = new StringBuilder();

                    error.Append(res.ErrorMessage + Environment.NewLine);

                    foreach (var validateOrderResult in res.ValidateOrderResults) {
                        foreach (var validateOrderLineResult in validateOrderResult.ValidateOrderLineResults) {
                            foreach (var lineError in validateOrderLineResult.Errors) {
                                error.Append(lineError.Message + Environment.NewLine);
                            }
                        }
                    }
                    Log.Warning(error.ToString().TrimEnd());
                    onError.Invoke(new ItemError(res.ErrorMessage).ToList());
                }
            }
            catch (Exception e) {
                Log.Warning(e.Message);
                onError.Invoke(new ItemError(e.Message).ToList());
            }

        }

        /// <summary>
        /// Treats refused, automatically cancelled, being-cancelled and customer-cancelled orders
        /// as already cancelled. A null state from a failed lookup gives false.
        /// </summary>
        private static bool IsAlreadyCancelled(Bestellung bestellung, MarketplaceAPIServiceClient client, HeaderMessage header)
        {
            var state = GetOrderState(bestellung, client, header);
            if (state == OrderStateEnum.RefusedBySeller ||
                state == OrderStateEnum.AutomaticCancellation ||
                state == OrderStateEnum.BeingCancelled ||
                state == OrderStateEnum.CancelledByCustomer)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queries the order list filtered by this order's shop id and takes the first result. It
        /// returns null when the call reports failure or finds nothing.
        /// </summary>
        private static OrderStateEnum? GetOrderState(Bestellung bestellung, MarketplaceAPIServiceClient client, HeaderMessage header)
        {
            var filter = new OrderFilter
            {
                OrderReferenceList = new[]
                {
                    bestellung.ShopId
                }
            };
            var orderList = client.GetOrderList(header, filter);
            if (orderList.OperationSuccess && orderList.OrderList.Length > 0)
                return orderList.OrderList[0].OrderState;
            return null;
        }
    }
}
