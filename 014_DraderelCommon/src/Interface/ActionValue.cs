namespace Draderel.Common.Interface
{
    /// <summary>
    /// Pending action for a synced item, ordered from None to Inactive; the names after Inactive are
    /// those other parts use. Names are stored as text, so each member has its own value.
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
        Added,
        Update,
        insert,
        update,
        UpdateProduct,
        InitialSync,
        ResyncProduct,
        Undefined,
        partUpdate,
        none,
        CheckAgainst,
        delete,
        NONE,
        UPDATE,
        Set,
        Save,
        Inactiavting_And_Deleting,
        Deleting,
        del,
        add,
        QueueUpdate,
        ReSchedule,
        ForceNewProduct,
        ArtikelBestellung,
        Sold,
        UpdateHighPriority,
        UpdateNoop,
        Artikel,
        ArtikelUpdatePreis,
        ArtikelUpdateBestand,
        ArtikelUpdateMindestbestand,
        ArtikelUpdateMerkmale,
        ArtikelUpdateAktiv,
        Changed,
        AddVako,
        DeleteVako,
        Insert,
        FatalError,
        High,
        Middle,
        LazyTask,
        LazyTaskForeign,
        NewProduct,
        change,
        InsertHighPriority,
        InsertLowPriority,
        SYNC_QUICK_PRIO,
        SYNC_QUICK,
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
        BinaryFromAssert,
        Error,
        Unsupported,
        notSupported,
        notValid,
        Assert,
        InvalidData,
        DeleteError,
        Artikel_nicht_gefunden_bei_Attributen,
        ErrorCodeStatus,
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
        Done,
        Dirty,
        None,
        Pending,
        Active,
        Transfered,
        Error,
        OnHold,
        OnShop,
        Success,
        Open,
        Ignored,
        afterContentRequest,
        FailedDone,
        AktiveModifiziert,
        Disallowed,
        Unclassified,
        Processing,
        Pending_QueuedForMarketplace,
        SendToMarketplace,
        Status_Added_Querverkauf,
        Status_Not_Added_Querverkauf,
        ExportEnabled,
        Vaporized,
        UnicornError,
        MarketplaceError,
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
