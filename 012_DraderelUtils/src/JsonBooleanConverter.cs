/*
 * Newtonsoft.Json converter used for reading only. String or bool targets are filled by passing
 * the raw token value to DecodeBool(false).
 */
using System;
using Draderel.Utils;

namespace Draderel.Utils
{
    public class JsonBooleanConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// False makes the serializer write values itself, so WriteJson is never reached through
        /// it.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            return reader.Value.DecodeBool(false);
        }

        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(string) || objectType == typeof(bool)) return true;
            return false;
        }
    }
}
