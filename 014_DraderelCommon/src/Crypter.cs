/*
 * Encrypts strings with Rijndael in CBC mode with PKCS7 padding, using one key and IV held in
 * static fields, and carries the ciphertext as lowercase hex text. Encrypt turns UTF-8 text into
 * cipher bytes and passes them to Encode. Decrypt reverses this through Decode and a UTF-8 reader
 * over the decrypting stream. Input without content passes through both methods unchanged, and
 * Decrypt also returns input that is not valid hex as it is.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Draderel.Utils;

namespace Draderel.Common {

    public static class Crypter {

        /// <summary>
        /// Key size and block size in bits are derived from these strings' character counts, so
        /// each must have a length Rijndael accepts. Changing either string makes text encrypted
        /// earlier unreadable.
        /// </summary>
        private static string key = "CHANGE_ME_KEY_16";
        private static string iv = "CHANGE_ME_IV__16";

        public static string Encrypt(string text) {
            if (!TextUtils.HasContent(text)) { return text; }
            string result;
            SymmetricAlgorithm algorithm = null;
            ICryptoTransform transform = null;
            MemoryStream ms = null;
            CryptoStream cs = null;
            try {
                algorithm = new RijndaelManaged {
                    KeySize = key.Length * 8,
                    BlockSize = iv.Length * 8,
                    Key = Encoding.ASCII.GetBytes(key),
                    IV = Encoding.ASCII.GetBytes(iv),
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
                transform = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV);
                ms = new MemoryStream();
                cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
                var data = Encoding.UTF8.GetBytes(text);
                cs.Write(data, 0, data.Length);
                cs.Flush();
                // FlushFinalBlock writes the padded last block, so reading the memory stream
                // before this call would lose the tail of the ciphertext.
                cs.FlushFinalBlock();
                result = Encode(ms.ToArray());
            } finally {
                if (cs != null) cs.Dispose();
                if (ms != null) ms.Dispose();
                if (transform != null) transform.Dispose();
                if (algorithm != null) algorithm.Clear();
            }
            return result;
        }

        public static string Decrypt(string text) {
            if (!TextUtils.HasContent(text)) { return text; }
            string plain;
            byte[] buffer;
            try {
                buffer = Decode(text);
            } catch (ArgumentException) {
                return text;
            }
            SymmetricAlgorithm algorithm = null;
            ICryptoTransform transform = null;
            MemoryStream ms = null;
            CryptoStream cs = null;
            StreamReader sr = null;
            try {
                algorithm = new RijndaelManaged {
                    KeySize = key.Length * 8,
                    BlockSize = iv.Length * 8,
                    Key = Encoding.ASCII.GetBytes(key),
                    IV = Encoding.ASCII.GetBytes(iv),
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
                transform = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);
                ms = new MemoryStream(buffer);
                cs = new CryptoStream(ms, transform, CryptoStreamMode.Read);
                sr = new StreamReader(cs, Encoding.UTF8);
                plain = sr.ReadToEnd();
            } finally {
                // Each disposal is wrapped so that a failure while closing does not replace the
                // result or an exception already being thrown.
                if (sr != null) { try { sr.Dispose(); } catch { } }
                if (cs != null) { try { cs.Dispose(); } catch { } }
                if (ms != null) { try { ms.Dispose(); } catch { } }
                if (transform != null) { try { transform.Dispose(); } catch { } }
                if (algorithm != null) { try { algorithm.Clear(); } catch { } }
            }
            return plain;
        }

        private static string Encode(byte[] data) {
            StringWriter writer = new StringWriter();
            // Writes two lowercase hex digits per byte, so 0x0A becomes "0a" and the output is
            // twice as long as the byte count.
            for (int i = 0; i < data.Length; i++) { writer.Write("{0:x2}", data[i]); }
            return writer.ToString();
        }

        private static byte[] Decode(string data) {
            // Reads one byte from each pair of characters, so "0a1f" gives 0x0A, 0x1F. With an odd
            // length the last character is dropped.
            int length = data.Length / 2;
            byte[] buffer = new byte[length];
            try {
                for (int i = 0; i < length; i++) {
                    int index = i * 2;
                    buffer[i] = byte.Parse(data.Substring(index, 2), System.Globalization.NumberStyles.HexNumber);
                }
                return buffer;
            } catch {
                throw new ArgumentException();
            }
        }
    }
}
