/*
 * Carries one log entry from Logger to a LogProvider. Only the seven properties from Id to Message
 * are written to JSON by Newtonsoft.Json; the marketplace and shop context and Source are marked
 * JsonIgnore.
 */
using Newtonsoft.Json;

namespace Draderel.Common.Logging
{
    public class LogMessage
    {
        public int Id { get; set; }
        public System.DateTime TimeStamp { get; set; }
        public Log.LogLevel Level { get; set; }
        public string Class { get; set; }
        public string Method { get; set; }
        public string Thread { get; set; }
        public string Message { get; set; }

        [JsonIgnore]
        public long MarketplaceId { get; set; }
        [JsonIgnore]
        public long ShopId { get; set; }
        [JsonIgnore]
        public string ShopName { get; set; }

        /// <summary>
        /// LogProvider.Handle compares this with itself and skips a message whose Source is that
        /// provider, so a provider's own logger does not feed back into it.
        /// </summary>
        [JsonIgnore]
        public object Source { get; set; }

        public LogMessage()
        {
        }

        public LogMessage(int id, System.DateTime timeStamp, Log.LogLevel level, string clazz, string method, string thread, string message, object source)
        {
            Id = id;
            TimeStamp = timeStamp;
            Level = level;
            Class = clazz;
            Method = method;
            Thread = thread;
            Message = message;
            Source = source;
        }

        /// <summary>
        /// Leaves Id at 0 and widens the int marketplace and shop ids to long. Logger builds every
        /// entry through this constructor.
        /// </summary>
        public LogMessage(System.DateTime timeStamp, Log.LogLevel level, string clazz, string method, string thread, string message, object source, int marketplaceId, int shopId, string shopName)
        {
            TimeStamp = timeStamp;
            Level = level;
            Class = clazz;
            Method = method;
            Thread = thread;
            Message = message;
            Source = source;
            MarketplaceId = marketplaceId;
            ShopId = shopId;
            ShopName = shopName;
        }
    }
}
