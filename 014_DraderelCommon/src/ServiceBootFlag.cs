namespace Draderel.Common
{
    /// <summary>
    /// Service controller start types
    /// </summary>
    public enum ServiceBootFlag
    {
        /// <summary>
        /// The values are passed as numeric start types. Start is 0, so it is also the default
        /// value of the enum.
        /// </summary>
        Start = 0x00000000,
        SystemStart = 0x00000001,
        AutoStart = 0x00000002,
        DemandStart = 0x00000003,
        Disabled = 0x00000004
    }
}
