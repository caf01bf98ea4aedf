/*
 * Lists nineteen cancellation reasons with mixed English and German names. LowStock is 0 and so
 * the default, not Undefined (9) or Other (17), so an unset value reads as LowStock.
 */
namespace Draderel.Common.Interface
{
    public enum StornoReason
    {
        LowStock,
        CancelledByCustomer,
        PaymentRefused,
        LitigationSuspicion,
        FraudSuspicion,
        RefusedBySeller,
        NoShipment,
        NonPickedUpByCustomer,
        AutomaticCancellation,
        Undefined,
        NotActive,
        Duplicate,
        FehlendenArtikel,
        BestellabbruchTechnischerGrundShopExtension,
        Version,
        OrderCanceled,
        NichtAufUnsereNachfrageGeantwortet,
        Other,
        InsufficientFunds,
    }
}
