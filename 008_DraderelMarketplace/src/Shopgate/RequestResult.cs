/*
 * Carries a message and a success flag, which only the constructor sets in this class.
 */
using System;

namespace Draderel.Marketplace.Shopgate
{
    class RequestResult
    {
        public String Message { get; private set; }
        public bool Success { get; private set; }

        /// <summary>
        /// The message is stored as given, even when null or empty.
        /// </summary>
        public RequestResult(string msg, bool success){
            this.Message = msg;
            this.Success = success;
        }
    }
}
