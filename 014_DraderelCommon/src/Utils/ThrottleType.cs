namespace Draderel.Common.Utils
{
    /// <summary>
    /// What the resource check asks the services to do. Nothing means no throttling; the
    /// name is stored as text in the settings, so each value has one name.
    /// </summary>
    public enum ThrottleType
    {
        Nothing,
        ShutdownCore,
        BothIncrease,
        BothDecrease,
        RamIncrease,
        RamDecrease,
        CpuIncrease,
        CpuDecrease
    }
}
