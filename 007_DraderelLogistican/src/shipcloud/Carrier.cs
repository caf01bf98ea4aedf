/*
 * Carriers known to shipcloud, serialised to JSON as their member names, e.g. "dhl".
 */
using Newtonsoft.Json;

namespace Draderel.Logistican.shipcloud
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]

    public enum Carrier
    {
        dhl,
        ups,
        dpd,
        hermes,
        gls,
        fedex,
        iloxx
    }
}
