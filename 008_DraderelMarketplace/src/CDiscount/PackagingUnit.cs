namespace Draderel.Marketplace.CDiscount
{
    /// <summary>
    /// The packaging units CdiscountConverters.ConvertToPackagingUnitString turns into the unit text
    /// of a unit price; the numbers are the values stored for them.
    /// </summary>
    public enum PackagingUnit
    {
        None,
        Liter,
        Kilo,
        SquareMetres,
        CubicMetres,
    }
}
