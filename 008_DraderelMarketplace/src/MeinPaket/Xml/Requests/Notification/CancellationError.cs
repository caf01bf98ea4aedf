/*
 * Holds one cancellation error: the consignment, its code and message.
 */
namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Notification
{
  public class CancellationError
  {
    public string Consignment { get; set; }

    public string Code { get; set; }

    public string Message { get; set; }
  }
}
