namespace Draderel.Common.Utils
{
    /// <summary>
    /// What the resource check asks the services to do. Nothing (also spelt None, Normal, NONE by
    /// the services) means no throttling.
    /// </summary>
    public enum ThrottleType
    {
        Nothing,
        None = Nothing,
        Normal = Nothing,
        NONE = Nothing,
        ShutdownCore,
        BothIncrease,
        BothDecrease,
        RamIncrease,
        RamDecrease,
        CpuIncrease,
        CpuDecrease
    }
}
