using System;
using System.IO;
using System.Xml.Serialization;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;

namespace Draderel.Marketplace.DaWanda
{
    /// <summary>
    /// Answer of one seller API call: the body (or an error text) and whether the call succeeded.
    /// The connector may rewrite the body before converting it.
    /// </summary>
    class RequestResult
    {
        public string Message { get; set; }
        public bool Success { get; private set; }

        public RequestResult(string msg, bool success)
        {
            this.Message = msg;
            this.Success = success;
        }

        /// <summary>
        /// Reads the body as the XML of T; a body that is not T is logged and gives null.
        /// </summary>
        public T Convert<T>(UShop shop) where T : class
        {
            try
            {
                using (var reader = new StringReader(Message ?? string.Empty))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, shop);
                return null;
            }
        }
    }
}
