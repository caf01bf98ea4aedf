namespace Draderel.Common.Interface
{
    /// <summary>
    /// Pending action for a synced item, ordered from None to Inactive.
    /// </summary>
    public enum ActionValue
    {
        None,
        Add,
        Mod,
        ModQuick,
        ModQuickPrio,
        Del,
        Inactive
    }

    /// <summary>
    /// Error kind for a synced item. None is 0.
    /// </summary>
    public enum ErrorValue
    {
        None,
        Invalid,
        NotSupported,
        UploadError,
        MarketplaceError,
        MarketplaceAssert,
        AssertError
    }

    /// <summary>
    /// Processing status. Invalid is 0 and therefore the default.
    /// </summary>
    public enum StatusValue
    {
        Invalid,
        Scheduled,
        Asserted,
        Marketplaced,
        InProgress,
        Uploaded,
    }

    /// <summary>
    /// Where a value originates.
    /// </summary>
    public enum ValueSource
    {
        Wawi,
        Attribut,
        Filter,
        User,
        Final
    }

}
