namespace Draderel.Licence
{
    /// <summary>
    /// OfflineOrProxy is 0 and thus the default; members run 0 to 2 in declaration order;
    /// Offline, PingBlocked and Free are the same states under the names 013 uses.
    /// </summary>
    public enum OnlineState
    {
        OfflineOrProxy,
        Firewall,
        Online,
        Offline = OfflineOrProxy,
        PingBlocked = Firewall,
        Free = Online
    }
}
