namespace Draderel.Marketplace
{
    /// <summary>
    /// Which upload an UploadMap or an upload request carries: new articles, changed articles,
    /// price and stock only, or deletions.
    /// </summary>
    public enum UploadType
    {
        Add,
        Set,
        SetQuick,
        Del,
    }
}
