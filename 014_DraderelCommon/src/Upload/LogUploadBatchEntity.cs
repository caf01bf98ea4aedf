namespace Draderel.Common.Upload
{
    /// <summary>
    /// One log entry as it is uploaded in a batch; built by ULog.ToLogUploadBatchEntity.
    /// </summary>
    public class LogUploadBatchEntity
    {
        public int ShopId { get; set; }

        public int LogType { get; set; }

        public int Marketplace { get; set; }

        public string Message { get; set; }

        public string ShopName { get; set; }

        /// <summary>
        /// Time of the entry as text, yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public string Occurred { get; set; }
    }
}
