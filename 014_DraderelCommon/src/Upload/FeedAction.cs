namespace Draderel.Common.Upload
{
    /// <summary>
    /// Explicit values from 0 to 4 keep the numbers stable.
    /// </summary>
    public enum FeedAction
    {
        Add = AddEditFile, // each alias stands before its member so that ToString (Mono) keeps the member name
        AddEditFile = 0,
        Delete = DeleteFile,
        DeleteFile = 1,
        SetName = SetFeedName,
        SetFeedName = 2,
        SetHeader = 3,
        FeedInfo = 4,
    };
}
