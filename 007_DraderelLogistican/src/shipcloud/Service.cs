/*
 * Shipping speeds, serialised to JSON as their member names, e.g. "one_day".
 */
using Newtonsoft.Json;

namespace Draderel.Logistican.shipcloud
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Service
    {
        standard,
        returns,
        one_day,
        one_day_early
    }
}
