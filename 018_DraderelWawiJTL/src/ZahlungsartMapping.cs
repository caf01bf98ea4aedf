namespace Draderel.Wawi.JTL
{
    /// <summary>
    /// Values of ShopSettings.Zahlungsart: 0 writes the payment name only, 1 prefixes it with the
    /// marketplace (JtlConnector.AddBestellung.cs compares the same numbers).
    /// </summary>
    public enum ZahlungsartMapping
    {
        MarktplatzOnly = 0,
        MarktplatzAndZahlungsart = 1
    }
}
