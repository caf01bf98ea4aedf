/*
 * Five feed actions with fixed values 0 to 4; AddEditFile is the default.
 */
namespace Draderel.Common.Upload
{
    public enum FeedAction
    {
        AddEditFile = 0,
        DeleteFile = 1,
        SetFeedName = 2,
        SetHeader = 3,
        FeedInfo = 4,
    };
}
