/*
 * Produces hash strings from strings and from whole objects. String inputs go through MD5 and come
 * back as hex text. Object inputs are serialized to indented JSON with Newtonsoft.Json, hashed
 * with the chosen HashAlgorithm and returned as Base64. CalculateUnicornHash exists in both forms:
 * the string overload uses MD5 with hyphenated hex, and the object overload uses SHA1 through
 * GetHash and computeHash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Draderel.Utils
{
    public static class HashUtils
    {
        /// <summary>
        /// Values are joined with no separator, so ("ab", "c") and ("a", "bc") hash the same. The
        /// output is BitConverter's uppercase hex with hyphens; bytes 0x0A 0x1B would read "0A-1B".
        /// </summary>
        public static string CalculateUnicornHash(params string[] values)
        {
            var stringBuilder = new StringBuilder();
            foreach (var value in values)
            {
                stringBuilder.Append(value);
            }
            var key = Encoding.Default.GetBytes(stringBuilder.ToString());
            var hashAlgorithm = MD5.Create();
            return BitConverter.ToString(hashAlgorithm.ComputeHash(key));
        }

        /// <summary>
        /// Despite the shared name, this overload hashes the object's JSON with SHA1 and returns
        /// Base64, not hyphenated hex.
        /// </summary>
        public static string CalculateUnicornHash(this object obj)
        {
            return GetSHA1Hash(obj);
        }

        public static string CalculateMd5Hash(params string[] values)
        {
            return CalculateMd5Hash(values.Implode());
        }

        /// <summary>
        /// Returns the 32-character lowercase hex form of the MD5 digest of the UTF-8 bytes; a null
        /// input throws from GetBytes.
        /// </summary>
        public static string CalculateMd5Hash(this string input)
        {
            // step 1, calculate MD5 hash from input
            var md5 = MD5.Create();
            var inputBytes = Encoding.UTF8.GetBytes(input);
            var hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            var sb = new StringBuilder();
            for (var i = 0; i < hash.Length; ++i)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        ///     http://stackoverflow.com/questions/733023/how-to-compute-hash-value-for-a-c-sharp-object
        ///     https://msdn.microsoft.com/en-us/library/system.security.cryptography.hashalgorithm.aspx
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static string GetHash<T>(this object instance) where T : HashAlgorithm, new()
        {
            // A fresh algorithm instance is made on each call, so no hashing state is shared
            // between calls.
            T cryptoServiceProvider = Activator.CreateInstance<T>();
            return computeHash(instance, cryptoServiceProvider);
        }

        /// <summary>
        ///     http://stackoverflow.com/questions/733023/how-to-compute-hash-value-for-a-c-sharp-object
        ///     https://msdn.microsoft.com/en-us/library/system.security.cryptography.keyedhashalgorithm.aspx
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetKeyedHash<T>(this object instance, byte[] key) where T : KeyedHashAlgorithm, new()
        {
            var cryptoServiceProvider = Activator.CreateInstance<T>();
            // The key has to be set before computeHash runs, since the keyed algorithm uses it
            // while hashing.
            cryptoServiceProvider.Key = key;

            return computeHash(instance, cryptoServiceProvider);
        }

        /// <summary>
        ///     http://stackoverflow.com/questions/733023/how-to-compute-hash-value-for-a-c-sharp-object
        ///     https://msdn.microsoft.com/en-us/library/system.security.cryptography.sha1.aspx
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private static string GetSHA1Hash(this object instance)
        {
            return instance.GetHash<SHA1CryptoServiceProvider>();
        }

        /// <summary>
        ///     http://stackoverflow.com/questions/733023/how-to-compute-hash-value-for-a-c-sharp-object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="cryptoServiceProvider"></param>
        /// <returns></returns>
        private static string computeHash<T>(object instance, T cryptoServiceProvider) where T : HashAlgorithm, new()
        {
            // If serialization throws, data stays empty, so every object that fails to serialize
            // gets the same hash.
            var data = string.Empty;

            try
            {
                // The hash covers this exact JSON text, including the indentation and the "$id"
                // markers that PreserveReferencesHandling.Objects adds. Changing any of these
                // settings changes every hash produced.
                data = JsonConvert.SerializeObject(instance, Formatting.Indented, new JsonSerializerSettings
                {
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
            }
            catch
            {
                // ignored
            }

            // The StreamWriter encodes the JSON as UTF-8 without a byte order mark. Flush is
            // needed before ToArray, or the bytes would still sit in the writer's buffer.
            using (var memoryStream = new MemoryStream())
            using (var streamWriter = new StreamWriter(memoryStream))
            {
                streamWriter.Write(data);
                streamWriter.Flush();

                memoryStream.Position = 0;

                cryptoServiceProvider.ComputeHash(memoryStream.ToArray());
                // Hash holds the digest of the last ComputeHash call; a 20-byte SHA1 digest gives
                // 28 Base64 characters.
                return Convert.ToBase64String(cryptoServiceProvider.Hash);
            }
        }
    }
}
