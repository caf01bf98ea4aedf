/*
 * Maps a Cdiscount order onto the local order model. ConvertCDiscountOrderToBestellung is the
 * entry point and calls the line-item, voucher, customer, address and state converters to fill one
 * Bestellung. The line-item converter also writes each order line to the database through UVariant
 * or UArtikel, so building an order has side effects beyond the returned object. The customer and
 * delivery conversions share the same street splitting and county handling, but only the customer
 * version labels each extra address field. The remaining methods are plain enum lookups that fall
 * back to an empty string or a default value.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Draderel.Common;
using Draderel.Utils;

namespace Draderel.Marketplace.CDiscount
{
    using Common.Database;
    using Common.Database.Unicorn;
    using Common.Enums;
    using Common.Interface;
    using Common.Logging;
    using Common.Settings;

    /// <summary>
    /// From Cdiscount to Unicorn (Artikel, Kunde, etc.).
    /// </summary>
    internal class CdiscountConverters
    {
        /// <summary>
        /// Several local conditions collapse onto one Cdiscount value: wieNeu and OVP both give
        /// LikeNew, and gut, Gebrauchsspuren and guterZustand all give GoodState. Any condition not
        /// listed yields None.
        /// </summary>
        public static CDiscountAPI.ProductConditionEnum ConvertProductCondition(Condition condition)
        {
            switch (condition)
            {
                case Condition.neu: return CDiscountAPI.ProductConditionEnum.New;
                case Condition.wieNeu:
                case Condition.OVP: return CDiscountAPI.ProductConditionEnum.LikeNew;
                case Condition.sehrGut: return CDiscountAPI.ProductConditionEnum.VeryGoodState;
                case Condition.gut:
                case Condition.Gebrauchsspuren:
                case Condition.guterZustand: return CDiscountAPI.ProductConditionEnum.GoodState;
                case Condition.akzeptabel: return CDiscountAPI.ProductConditionEnum.AverageState;
                case Condition.überholt: return CDiscountAPI.ProductConditionEnum.Refurbished;
                default: return CDiscountAPI.ProductConditionEnum.None;
            }
        }

        /// <summary>
        /// Cdiscount -> Unicorn Order conversion
        /// </summary>
        public static Bestellung ConvertCDiscountOrderToBestellung(CDiscountAPI.Order order, ShopSettings shopSettings, DatabaseConnector unicorn, UShop shop)
        {
            // The initializer runs in order, so Artikel is converted first and its database
            // updates are already done if the customer conversion later rethrows. A null
            // VoucherList gives an empty list rather than null. Currency is always euro and
            // payment type always Cdiscount.
            var bestellung = new Bestellung
            {
                Artikel = ConvertCDiscountOrderToArtikelList(order, shopSettings, unicorn, shop),
                Bestelldatum = order.CreationDate,
                BestellStatus = ConvertOrderState(order.OrderState),
                Gesamtkosten = order.ValidatedTotalAmount,
                Gutscheine = order.VoucherList == null ? new List<Gutschein>() : ConvertVouchers(order.VoucherList),
                Händlerbemerkung = "",
                IsExterneRechnung = false,
                Kunde = ConvertCDiscountCustomerToKunde(order.BillingAddress, order.Customer),
                Kundenbemerkung = "",
                Lieferanschrift = ConvertAddress(order.ShippingAddress, order.Customer),
                Send = false,
                Versandkosten = order.ValidatedTotalShippingCharges,
                Waehrung = Waehrung.EURO,
                ShopId = order.OrderNumber,
                Shop = shop.Convert(),
                Zahlungsart = Zahlungsart.Cdiscount
            };
            // Bezahlt is derived after BestellStatus is set. Only states that map to Storniert
            // count as unpaid, so Problem and the InBearbeitung fallback count as paid. For
            // example, PaymentRefused gives Storniert and false, while Shipped gives Abgeschlossen
            // and true.
            bestellung.Bezahlt = (bestellung.BestellStatus != Status.Storniert);
            return bestellung;
        }

        /// <summary>
        /// Cdiscount -> Unicorn Kunde conversion
        /// </summary>
        public static Kunde ConvertCDiscountCustomerToKunde(CDiscountAPI.Address address, CDiscountAPI.Customer customer)
        {
            #region split address

            // The split runs outside the try below, so its exceptions are not logged there. If the
            // split is null or lacks a key, the whole street stays in Straße and Hausnummer is
            // empty.
            var trennung = AddressUtils.trenneStrasseHausnummer(address.Street);

            #endregion

            var kunde = new Kunde();

            // Any exception while mapping the customer is logged and passed on to the caller,
            // so no order is built with an empty customer.
            try
            {
                // The email comes from EncryptedEmail as delivered, and a null country defaults to
                // "FR". A county of "N/A" becomes empty. Only non-empty extra fields get a label.
                // For example, Building "B" plus Instructions "ring" give the pieces "Building:
                // B;" and "Instructions: ring;". Implode joins the pieces with spaces and Cut
                // limits the note to 255.
                kunde = new Kunde
                {
                    MarktplatzKundennummer = customer.CustomerId,
                    Nachname = customer.LastName,
                    Vorname = customer.FirstName,
                    Email = customer.EncryptedEmail,
                    Telefon = customer.Phone,
                    Mobil = customer.MobilePhone,
                    Firma = address.CompanyName,
                    Adresse = new Adresse
                    {
                        Straße = trennung != null 
                            ? (trennung.ContainsKey("Straße") 
                                ? trennung["Straße"] 
                                : address.Street) 
                            : address.Street,
                        Hausnummer = trennung != null 
                            ? (trennung.ContainsKey("Hausnummer") 
                                ? trennung["Hausnummer"] 
                                : "") 
                            : "",
                        PLZ = address.ZipCode,
                        Ort = address.City,
                        Land = Land.GetLandFromIso(address.Country ?? "FR"),
                        Bundesland = (!address.County.Equals("N/A")) ? address.County : "",
                        Anmerkung = new List<string>
                        {
                            TextUtils.HasContent(address.Address1) ? $"Address1: {address.Address1};" : string.Empty,
                            TextUtils.HasContent(address.Address2) ? $"Address2: {address.Address2};" : string.Empty,
                            TextUtils.HasContent(address.RelayId) ? $"RelayId: {address.RelayId};" : string.Empty,
                            TextUtils.HasContent(address.Building) ? $"Building: {address.Building};" : string.Empty,
                            TextUtils.HasContent(address.ApartmentNumber) ? $"ApartmentNumber: {address.ApartmentNumber};" : string.Empty,
                            TextUtils.HasContent(address.PlaceName) ? $"PlaceName: {address.PlaceName};" : string.Empty,
                            TextUtils.HasContent(address.Instructions) ? $"Instructions: {address.Instructions};" : string.Empty,
                        }.Implode(" ").Cut(255, Points.MIDDLE, true)
                    }
                };
            }
            catch (Exception e)
            {
                Log.Warning(e);
                // A bare throw rethrows the same exception with its original stack trace after it
                // has been logged.
                throw;
            }

            // This line is reached only when the initializer succeeded, so the empty Kunde created
            // before the try is always replaced before it is returned.
            return kunde;
        }

        /// <summary>
        /// Cdiscount -> Unicorn Artikel conversion
        /// </summary>
        public static List<Artikel> ConvertCDiscountOrderToArtikelList(
            CDiscountAPI.Order order, 
            ShopSettings shopSettings,
            DatabaseConnector unicorn,
            UShop shop)
        {
            var artikel = new List<Artikel>();
            {
                // Each order line gives one Artikel, kept in line order. ShopId comes only from
                // SellerProductId. ArtikelNummer falls back from SellerProductId to ProductId to
                // Sku, so ShopId can be null while ArtikelNummer is not.
                foreach (var line in order.OrderLineList)
                {
                    // A quantity of zero or below is forced to 1, which keeps the divisor for
                    // Preis at least 1. This writes back to the order line object itself. For
                    // example, PurchasePrice 30 with Quantity 3 gives Preis 10 and GesamtPreis 30.
                    // With Quantity 0 it gives Preis 30 and Menge 1.
                    if (line.Quantity <= 1)
                    {
                        line.Quantity = 1;
                    }

                    // product
                    Artikel product = new Artikel
                    {
                        ShopId = line.SellerProductId,
                        ArtikelNummer = line.SellerProductId ?? line.ProductId ?? line.Sku,
                        Name = line.Name,
                        Preis = line.PurchasePrice / line.Quantity,
                        Menge = line.Quantity,
                        GesamtPreis = line.PurchasePrice
                    };
                
                    // vako artikel
                    VakoArtikel vakoArtikel = null;
                    // A variant is built only when the line has a parent SKU. It wraps the
                    // product, carries the product's ShopId and uses the shop's
                    // InheritAttributeToParent setting.
                    if (line.SkuParent != null)
                    {
                        vakoArtikel = new VakoArtikel(product, shopSettings.InheritAttributeToParent)
                        {
                            ShopId = product.ShopId
                        };
                    }

                    // update unicorn database
                    try
                    {
                        // The variant update runs first. If it returns true, the variant is
                        // attached to the product. If it returns false, or there is no variant,
                        // the product is updated by shop id instead. Short-circuiting skips the
                        // variant call when vakoArtikel is null.
                        if (vakoArtikel != null && UVariant.UpdateFromShopIdAndParent(unicorn, shop, vakoArtikel))
                        {
                            product.VakoArtikel.Add(vakoArtikel);
                        }
                        else
                        {
                            UArtikel.UpdateFromShopId(unicorn, shop, product);
                        }
                    }
                    catch (Exception e)
                    {
                        // Database failures are only logged. The product is still added below, so
                        // one failing line does not drop it from the order.
                        Log.Warning(e);
                    }

                    artikel.Add(product);
                }
            }

            return artikel;
        }

        /// <summary>
        /// WaitingForSellerAcceptation maps to Inventur. The fraud and litigation-suspicion blocks
        /// map to Storniert, while the other blocked states map to Problem.
        /// </summary>
        public static Status ConvertOrderState(CDiscountAPI.OrderStateEnum? state)
        {
            if (state != null)
            {
                switch (state)
                {
                    case CDiscountAPI.OrderStateEnum.CancelledByCustomer:
                    case CDiscountAPI.OrderStateEnum.RefusedBySeller:
                    case CDiscountAPI.OrderStateEnum.AutomaticCancellation:
                    case CDiscountAPI.OrderStateEnum.PaymentRefused:
                    case CDiscountAPI.OrderStateEnum.ShipmentRefusedBySeller:
                    case CDiscountAPI.OrderStateEnum.RefusedNoShipment:
                    case CDiscountAPI.OrderStateEnum.NonPickedUpByCustomer:
                    case CDiscountAPI.OrderStateEnum.BlockedRepeatedLitigationSuspicion:
                    case CDiscountAPI.OrderStateEnum.BlockedFraudSuspicion:
                    case CDiscountAPI.OrderStateEnum.BlockedRepeatedLitigationSuspicionConfirmation:
                    case CDiscountAPI.OrderStateEnum.BlockedFraudSuspicionConfirmation:
                    case CDiscountAPI.OrderStateEnum.BeingCancelled: 
                        return Status.Storniert;
                    case CDiscountAPI.OrderStateEnum.AcceptedBySeller:
                    case CDiscountAPI.OrderStateEnum.PaymentInProgress:
                    case CDiscountAPI.OrderStateEnum.WaitingForShipmentAcceptation:
                    case CDiscountAPI.OrderStateEnum.ValidatedFianet: 
                        return Status.InBearbeitung;
                    case CDiscountAPI.OrderStateEnum.WaitingForSellerAcceptation:
                        return Status.Inventur;
                    case CDiscountAPI.OrderStateEnum.Shipped:
                    case CDiscountAPI.OrderStateEnum.AvailableOnStore:
                    case CDiscountAPI.OrderStateEnum.PickedUp:
                        return Status.Abgeschlossen;
                    case CDiscountAPI.OrderStateEnum.BlockedWaitingForTreatment:
                    case CDiscountAPI.OrderStateEnum.BlockedWaitingForProof:
                    case CDiscountAPI.OrderStateEnum.BlockedAutomaticCds:
                    case CDiscountAPI.OrderStateEnum.BeingValidatedFianet:
                    case CDiscountAPI.OrderStateEnum.BlockedMarketplaceService: 
                        return Status.Problem;
                }
            }
            // A null state, or any state the switch does not list, falls back to InBearbeitung.
            // Through the order conversion it therefore counts as paid.
            return Status.InBearbeitung;
        }

        
        /// <summary>
        /// converts custom package unit enum values to string
        /// </summary>
        public string ConvertToPackagingUnitString(int value)
        {
            // Unlike the other converters, this is an instance method. The int is cast to
            // PackagingUnit without a range check. Undefined values such as -1 reach the default
            // branch and give an empty string, the same as None.
            switch ((PackagingUnit)value)
            {
                case PackagingUnit.Liter:
                    return "Liter";
                case PackagingUnit.Kilo:
                    return "Kilo";
                case PackagingUnit.SquareMetres:
                    return "m²";
                case PackagingUnit.CubicMetres:
                    return "m³";
                case PackagingUnit.None:
                default:
                    return "";
            }
        }

        /// <summary>
        /// Convert vouchers in Unicorn understanden voucher
        /// </summary>
        internal static List<Gutschein> ConvertVouchers(CDiscountAPI.Voucher[] voucherList)
        {
            var result = new List<Gutschein>();
            // Each voucher gives one Gutschein with empty Code and GutscheinNummer, and Rabatt
            // taken from the refund amount. Bemerkung joins the motive text, " (CreateDate)" when
            // a date is present and " by: Source" when a source is present. For example, a
            // ClientClaim voucher with only a source gives "Kundenwunsch by: " followed by that
            // source.
            foreach (var v in voucherList)
            {
                Gutschein gut = new Gutschein
                {
                    Code = "",
                    Rabatt = v.RefundInformation.Amount,
                    Bemerkung = $"{ConvertMotive(v.RefundInformation.MotiveId)}" + 
                                $"{(v.CreateDate.HasValue ? $" ({v.CreateDate})" : string.Empty)}" + 
                                $"{(v.Source.HasValue ? $" by: {v.Source}" : string.Empty)}",
                    GutscheinNummer = ""
                };
                result.Add(gut);
            }
            return result;
        }

        private static string ConvertMotive(int motiveId)
        {
            // The motive id is cast to RefundMotive. Unknown ids give an empty string, so
            // Bemerkung then starts with the date or source part.
            switch ((CDiscountAPI.RefundMotive)motiveId)
            {
                case CDiscountAPI.RefundMotive.ClientCancellation: return "Stornierung durch Kunde";
                case CDiscountAPI.RefundMotive.ClientClaim: return "Kundenwunsch";
                case CDiscountAPI.RefundMotive.ClientRetraction: return "Widerruf durch Kunde";
                case CDiscountAPI.RefundMotive.NoClientWithDrawal: return "Kein Widerruf durch Kunde";
                case CDiscountAPI.RefundMotive.ProductStockUnavailable: return "Zu geringer Lagerbestand";
                case CDiscountAPI.RefundMotive.VendorInitiatedRefund: return "Rückzahlung durch Verkäufer";
                case CDiscountAPI.RefundMotive.VendorRejection: return "Ablehnung durch Verkäufer";
                case CDiscountAPI.RefundMotive.VendorRejectionAndClientCancellation: return "Ablehnung durch Verkäufer und Stornierung durch Kunde";
            }
            return "";
        }

        /// <summary>
        /// The delivery-address version has no try/catch around it. It fills an Anschrift whose
        /// Anrede comes from the customer's civility and whose email is EncryptedEmail.
        /// </summary>
        internal static Anschrift ConvertAddress(CDiscountAPI.Address address, CDiscountAPI.Customer customer)
        {
            var trennung = AddressUtils.trenneStrasseHausnummer(address.Street);
            Anschrift a = new Anschrift
            {
                Adresse = new Adresse(),
                Firma = address.CompanyName,
                Telefon = customer.Phone,
                Anrede = ConvertCivility(customer.Civility),
                Email = customer.EncryptedEmail
            };
            // The street split uses the same fallbacks as the customer conversion: a missing split
            // or key keeps the whole street and leaves Hausnummer empty.
            a.Adresse.Straße = trennung != null 
                ? (trennung.ContainsKey("Straße") 
                    ? trennung["Straße"] 
                    : address.Street) 
                : address.Street;
            a.Adresse.Hausnummer = trennung != null 
                ? (trennung.ContainsKey("Hausnummer") 
                    ? trennung["Hausnummer"] 
                    : "") 
                : "";
            a.Adresse.PLZ = address.ZipCode;
            a.Adresse.Ort = address.City;
            a.Adresse.Land = Land.GetLandFromIso(address.Country ?? "FR");
            a.Adresse.Bundesland = (!address.County.Equals("N/A"))
                ? address.County
                : "";
            // Unlike the customer conversion, the raw field values go to Implode unlabelled and
            // unfiltered, including null or empty ones. Cut then limits the result to 255.
            a.Adresse.Anmerkung = new List<string> { address.Address1, 
                address.Address2,
                address.RelayId,
                address.Building,
                address.ApartmentNumber,
                address.PlaceName,
                address.Instructions
             }.Implode(" ").Cut(255, Points.MIDDLE, true);
            return a;
        }

        /// <summary>
        /// A null civility, or any value not listed in the switch, gives an empty Anrede.
        /// </summary>
        private static string ConvertCivility(CDiscountAPI.Civility? civility)
        {
            if (civility != null)
            {
                switch (civility)
                {
                    case CDiscountAPI.Civility.DR: return "Dr.";
                    case CDiscountAPI.Civility.MISS: return "Miss";
                    case CDiscountAPI.Civility.MR: return "Mr.";
                    case CDiscountAPI.Civility.MRS: return "Mrs.";
                    case CDiscountAPI.Civility.PHD: return "Ph.D.";
                    case CDiscountAPI.Civility.PR: return "Prof.";
                }
            }
            return "";
        }
    }
}
