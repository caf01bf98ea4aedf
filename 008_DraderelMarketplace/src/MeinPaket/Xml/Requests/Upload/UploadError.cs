/*
 * A plain holder of an upload error's id, code and message text.
 */
namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Upload
{
    public class UploadError
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
