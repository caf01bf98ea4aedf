/*
 * Serializable exception that carries a message and, optionally, the inner exception that caused
 * it.
 */
using System;

namespace Draderel.Common.Exceptions {
    [Serializable]
    public class ImageException :Exception {        
        public ImageException(string message) : base(message) { }
        public ImageException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
