/*
 * Reference to an existing shipment by the id the API returned.
 */
namespace Draderel.Logistican.shipcloud
{
    public class Shipment
    {
        public string id { get; set; }
    }
}
