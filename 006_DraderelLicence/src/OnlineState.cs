namespace Draderel.Licence
{
    /// <summary>
    /// OfflineOrProxy is 0 and thus the default; members run 0 to 2 in declaration order.
    /// </summary>
    public enum OnlineState
    {
        OfflineOrProxy,
        Firewall,
        Online
    }
}
