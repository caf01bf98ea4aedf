using System.IO;
using System.Runtime.Serialization;

namespace Draderel.Utils
{
    /// <summary>
    /// A class to hold debugging utility functions.
    /// </summary>
    public static class DebugUtils
    {
        /// <summary>
        /// Serialize an object to a string.
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <param name="objectToSerialize">The object to serialize.</param>
        public static string SerializeObject<T>(T objectToSerialize)
        {
            using (var memoryStream = new MemoryStream())
            {
                // T, not the runtime type, picks the contract, so a derived instance passed as its
                // base type needs that type to be known to the serializer.
                var dataContractSerializer = new DataContractSerializer(typeof(T));

                dataContractSerializer.WriteObject(memoryStream, objectToSerialize);

                // Rewinds past the bytes just written so the reader starts at the beginning.
                memoryStream.Seek(0, SeekOrigin.Begin);

                // Disposing the reader also closes the memory stream; the outer using then
                // disposes it again, which a MemoryStream allows.
                using (var streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            } 
        }
    }
}
