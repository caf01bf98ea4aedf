namespace Draderel.Common.Upload
{
    /// <summary>
    /// One EAN with its marketplace and portal category as it is uploaded in a batch; the lower-case
    /// names are the keys the portal service reads.
    /// </summary>
    public class PortalUploadBatchEntity
    {
        public string ean { get; set; }

        public string marketplace { get; set; }

        public string portalkategorie { get; set; }
    }
}
