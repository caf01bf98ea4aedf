namespace Draderel.Marketplace.CDiscount
{
    /// <summary>
    /// The delivery modes an offer can carry; DeliveryInfo reads the two prices of each from the
    /// article attributes Delivery&lt;Mode&gt;Main and Delivery&lt;Mode&gt;Additional.
    /// </summary>
    public enum DeliveryModes
    {
        Standard,
        Registered,
        Tracked,
        Comfort,
        Eco,
        Usual,
        Express,
        SoColissimo,
        MondialRelay,
        RelaisColis,
    }
}
