namespace Draderel.Common.Interface
{
    /// <summary>
    /// Pending action for a synced item, ordered from None to Inactive; the names after Inactive are
    /// those other parts use. insert, update, delete and change (none when empty) are the statuses
    /// the Wawi change cache records; UArtikel.CheckAction reads insert and update
    /// as Mod, delete as Del and change as ModQuick.
    /// Set and Save mark a success without a further action. Names are stored as text, so each
    /// member has its own value.
    /// </summary>
    public enum ActionValue
    {
        None,
        Add,
        Mod,
        ModQuick,
        ModQuickPrio,
        Del,
        Inactive,
        Delete,
        insert,
        update,
        none,
        delete,
        Set,
        Save,
        ArtikelUpdatePreis,
        ArtikelUpdateBestand,
        ArtikelUpdateMindestbestand,
        ArtikelUpdateMerkmale,
        ArtikelUpdateAktiv,
        change,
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
        AssertError,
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
        Expired,
        Ignored,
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
