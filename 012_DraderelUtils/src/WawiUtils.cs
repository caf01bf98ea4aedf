using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Draderel.Utils
{
    public static class WawiUtils
    {
        private const string obfuscatePass = "OBFUSCATION_PASSWORD_PLACEHOLDER";
        private const string obfuscateSalt = "OBFUSCATION_SALT_PLACEHOLDER";

        /// <summary>
        /// Registry entries are tried before fixed folders, 32-bit view first; the first hit wins
        /// and null means nothing was found.
        /// </summary>
        private static string FindInstallLocation()
        {
            string installLocation = FindUninstallSubkey("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            if (installLocation.HasContent())
            {
                return installLocation;
            }
            installLocation = FindUninstallSubkey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            if (installLocation.HasContent())
            {
                return installLocation;
            }
            // Fallback drive paths are checked in order C, D, E, F, G, with the x86 folder before
            // the plain one on each drive.
            installLocation = "C:\\Program Files (x86)\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "C:\\Program Files\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "D:\\Program Files (x86)\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "D:\\Program Files\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "E:\\Program Files (x86)\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "E:\\Program Files\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "F:\\Program Files (x86)\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "F:\\Program Files\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "G:\\Program Files (x86)\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            installLocation = "G:\\Program Files\\JTL-Software\\";
            if (Directory.Exists(installLocation))
            {
                return installLocation;
            }
            return null;
        }

        /// <summary>
        /// Returns the InstallLocation of the first uninstall subkey whose DisplayName is exactly
        /// "JTL-Wawi", or null when the base key is missing or no subkey matches.
        /// </summary>
        private static string FindUninstallSubkey(string baseKey)
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(baseKey);
            if (registryKey == null)
            {
                return null;
            }
            return 
                registryKey.GetSubKeyNames().Select(new Func<string, RegistryKey>(registryKey.OpenSubKey))
                .Where(
                    delegate (RegistryKey oSubKey)
                    {
                        return "JTL-Wawi" == (string)oSubKey.GetValue("DisplayName");
                    }
                ).Select(
                    delegate (RegistryKey oSubKey)
                    {
                        // Convert.ToString turns a missing value into an empty string, which the
                        // caller treats like null through HasContent.
                        return Convert.ToString(oSubKey.GetValue("InstallLocation"));
                    }
                ).FirstOrDefault();
        }

        /// <summary>
        /// Any failure while probing or normalising the path yields null rather than an exception.
        /// </summary>
        public static string GetInstallDirectory()
        {
            try
            {
                string installLocation = FindInstallLocation();
                return (installLocation == null ? null : Path.GetFullPath(installLocation));
            }
            catch
            {
                return null;
            }
        }

        public static string DeObfuscate(string cObfuscatedText)
        {
            if (!cObfuscatedText.HasContent())
            {
                return cObfuscatedText;
            }

            try
            {
                Rfc2898DeriveBytes rfc2898DeriveByte = new Rfc2898DeriveBytes(obfuscatePass, Encoding.UTF8.GetBytes(obfuscateSalt));
                Aes aes = Aes.Create();
                // Key must be taken before IV: both come from one derived stream, so the first 32
                // bytes are the key and the next 16 the IV.
                aes.Key = rfc2898DeriveByte.GetBytes(32);
                aes.IV = rfc2898DeriveByte.GetBytes(16);
                using (ICryptoTransform cryptoTransform = aes.CreateDecryptor())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                        {
                            byte[] cipherBytes = StringToByteArray(cObfuscatedText);
                            cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                            // Without the final flush the last block and its padding stay
                            // unprocessed and the output is cut short.
                            cryptoStream.FlushFinalBlock();
                            return Encoding.UTF8.GetString(memoryStream.ToArray());
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypts UTF-8 text and returns uppercase hex with no separators, e.g. bytes 0A FF
        /// become "0AFF". Null or empty input is returned unchanged.
        /// </summary>
        public static string Obfuscate(string cPlainText)
        {
            Rfc2898DeriveBytes rfc2898DeriveByte = new Rfc2898DeriveBytes(obfuscatePass, Encoding.UTF8.GetBytes(obfuscateSalt));
            if (!cPlainText.HasContent())
            {
                return cPlainText;
            }
            Aes aes = Aes.Create();
            aes.Key = rfc2898DeriveByte.GetBytes(32);
            aes.IV = rfc2898DeriveByte.GetBytes(16);
            try
            {
                using (ICryptoTransform cryptoTransform = aes.CreateEncryptor())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(cPlainText);
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            cryptoStream.FlushFinalBlock();
                            return BitConverter.ToString(memoryStream.ToArray()).Replace("-", string.Empty);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Two hex characters per byte, so "0AFF" gives two bytes; odd lengths are rejected before
        /// any parsing.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                throw new ArgumentException("");
            }

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < (hex.Length >> 1); ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Handles digits and uppercase A–F only: '7' gives 7, 'B' gives 11.
        /// </summary>
        private static int GetHexVal(char hex)
        {
            int val = (int)hex;
            return val - (val < 58 ? 48 : 55);
        }
    }
}
