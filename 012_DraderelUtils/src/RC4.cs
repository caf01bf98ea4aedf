/*
 * Encrypts and decrypts text with an RC4-style keystream built from the MD5 hex digest of the
 * given key. GetPermVector builds a 256-entry permutation from that digest once, caches it and
 * hands each call a fresh copy, so every Encrypt and Decrypt starts from the same state. Encrypt
 * XORs each character with the keystream and writes the codes as decimal numbers joined by '|';
 * Decrypt parses them back and applies the same XOR, which undoes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Draderel.Utils
{
    #region RC4

    /// <summary>
    /// This class implements the RC4 encryption algorithm.
    /// </summary>
    public class RC4
    {
        /// <summary>
        /// Lowercase hex MD5 of the constructor key, 32 characters, or empty when that key was
        /// null.
        /// </summary>
        readonly string key = string.Empty;

        /// <summary>
        /// Keyed by the MD5 of key, which never changes after construction, so this holds at most
        /// one entry.
        /// </summary>
        readonly Dictionary <string, Dictionary <int, int>> permVectors = new Dictionary <string, Dictionary <int, int>>();

        /// <summary>
        /// Key based constructor.
        /// </summary>
        public RC4(string key)
        {
            this.key = Md5(key);
        }

        /// <summary>
        /// Encrypts the specified text.
        /// </summary>
        public string Encrypt(string text)
        {
            var permVector = GetPermVector();
            var length = text.Length;

            var i = 0;
            var j = 0;
            var chars = text.ToCharArray();

            for (var a = 0; a < length; a++)
            {
                i = (i + 1) % 256;
                j = (j + permVector[i]) % 256;

                Swap(ref permVector, i, j);

                var value = (int)chars[a];
                // Keystream values are 0-255, so only the low eight bits of each character change.
                value = permVector[(permVector[i] + permVector[j]) % 256] ^ value;

                chars[a] = (char)value;
            }

            var result = string.Empty;

            foreach (var c in chars)
            {
                // Each code gets a trailing '|', trimmed below; empty text gives an empty string.
                result += ((int)c) + "|";
            }

            if (result.Length > 0 && result[result.Length - 1] == '|')
            {
                result = result.Substring(0, result.Length - 1);
            }

            return result;
        }

        /// <summary>
        /// Decrypts the specified text.
        /// </summary>
        public string Decrypt(string inputText)
        {
            // Empty entries are dropped, so empty input decrypts to an empty string; a non-numeric
            // entry makes Convert.ToInt32 throw FormatException.
            string[] bytes = inputText.Split(new [] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var text = string.Empty;
            foreach (var str in bytes)
            {
                string ch = Convert.ToInt32(str).ToString();
                text += (char)Convert.ToInt32(ch);
            }

            var permVector = GetPermVector();
            var length = text.Length;

            var i = 0;
            var j = 0;
            var chars = text.ToCharArray();

            for (var a = 0; a < length; a++)
            {
                i = (i + 1) % 256;
                j = (j + permVector[i]) % 256;

                // The same swaps on a fresh copy repeat Encrypt's keystream, so the XOR restores
                // each character.
                Swap(ref permVector, i, j);

                int value = chars[a];
                value = permVector[(permVector[i] + permVector[j]) % 256] ^ value;

                chars[a] = (char)value;
            }

            var result = string.Empty;

            foreach (var ch in chars)
            {
                result += ch.ToString();
            }

            return result;
        }

        static void Swap(ref Dictionary <int, int> dictionary, int index1, int index2)
        {
            var value = dictionary[index1];
            dictionary[index1] = dictionary[index2];
            dictionary[index2] = value;
        }

        private Dictionary <int, int> GetPermVector()
        {
            var localKey = Md5(key);
            if (!permVectors.ContainsKey(localKey))
            {
                var permVector = new Dictionary <int, int>();

                for (int index = 0; index < 256; index++)
                {
                    permVector.Add(index, index);
                }

                int num = 0;
                // An empty key, from a null constructor key, makes the modulo below throw
                // DivideByZeroException.
                var length = key.Length;

                for (var index = 0; index < 255; index++)
                {
                    int ch = key[(index % length)];
                    num = (num + permVector[index] + ch) % 256;

                    Swap(ref permVector, index, num);
                }

                permVectors[localKey] = permVector;
            }

            // A copy, because Encrypt and Decrypt swap entries as they go and would otherwise
            // change the next call's starting state.
            return new Dictionary <int, int>(permVectors[localKey]);
        }

        private static string Md5(string input)
        {
            if (input == null)
            {
                return string.Empty;
            }

            MD5 md5 = MD5.Create();
            // ASCII encoding turns non-ASCII characters into '?', so keys differing only there
            // hash the same.
            byte[] bytes = ASCIIEncoding.ASCII.GetBytes(input);
            Byte[] hash = md5.ComputeHash(bytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
    #endregion
}
