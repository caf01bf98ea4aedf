namespace Draderel.Wawi.JTL
{
    /// <summary>
    /// Marks a connector between the Wawi and the marketplaces; JtlConnector is the only one.
    /// </summary>
    public interface IConnector
    {
    }
}
