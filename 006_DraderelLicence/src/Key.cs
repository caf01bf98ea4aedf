/*
 * Static client for a licence server reached through Gateway.send, using string dictionaries for
 * both requests and answers. getTrial and getStartup register a new account and return its licence
 * key and customer number. validate sends a licence key plus whatever version and update details
 * can be read, and returns the server's raw answer. Every other method takes that answer and reads
 * one field from it, so validate must be called first and its result passed along. No state is
 * kept between calls, and a missing answer field is logged and rethrown as
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Draderel.Common;
using Draderel.Common.Utils;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Database;
using System.Linq;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Licence
{
    public static class Key
    {
        /// <summary>
        /// Builds a random string from a 52-character alphabet that leaves out i, k, l, o, their
        /// capitals, 0 and 1, drawing each character from a cryptographic generator.
        /// </summary>
        private static string CreatePassword(int length)
        {
            const string valid = "abcdefghjmnpqrstuvwxyzABCDEFGHJMNPQRSTUVWXYZ23456789";
            StringBuilder builder = new StringBuilder();
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                // Post-decrement runs the body exactly length times; a length of zero or less
                // yields an empty string.
                while (0 < length--)
                {
                    random.GetBytes(buffer);
                    // Four random bytes become an unsigned integer, reduced modulo the alphabet
                    // length; e.g. 100 % 52 = 48, and index 48 is '6', since indices 0–21 are
                    // lower case, 22–43 upper case and 44–51 the digits 2 to 9.
                    builder.Append(valid[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)valid.Length)]);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Registers a trial account by sending the contact details with action "getTrial", and
        /// returns a two-element list: the licence key first, then the customer number.
        /// </summary>
        public static List<string> getTrial(string Firma, string Titel, string Vorname, string Nachname, string Geschlecht, string EMail, string Strasse, string Hausnummer, string PLZ, string Ort, string Land)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("action", "getTrial");
            dic.Add("firma", Firma);
            dic.Add("titel", Titel);
            dic.Add("vorname", Vorname);
            dic.Add("nachname", Nachname);
            // Only the exact, case-sensitive string "männlich" maps to "M"; every other value,
            // including an empty one, maps to "W", and a null Geschlecht throws before anything is
            // sent.
            dic.Add("geschlecht", (Geschlecht.Equals("männlich") ? "M" : "W"));
            dic.Add("email", EMail);
            // A fresh eight-character password is generated for each registration and sent to the
            // server, but it is not returned to the caller.
            dic.Add("passwort", CreatePassword(8));
            dic.Add("strasse", Strasse);
            dic.Add("hausnummer", Hausnummer);
            dic.Add("plz", PLZ);
            dic.Add("ort", Ort);
            dic.Add("land", Land);

            Dictionary<string, string> answer = Gateway.send(dic);

            string cLicenceKey;
            string kKdNr;
            // Both fields must be present; if either is missing, the indexer throws and the catch
            // block decides which exception the caller sees.
            try
            {
                cLicenceKey = answer["cLicenceKey"];
                kKdNr = answer["kKdNr"];
            }
            catch
            {
                // A "fehler" value of exactly "email" becomes an ArgumentException, so callers can
                // tell an already-registered address apart from any other malformed answer, which
                // becomes InvalidOperationException.
                if (answer.ContainsKey("fehler"))
                    if (answer["fehler"].Equals("email"))
                    {
                        Log.Error("An account with this email already exists");
                        throw new ArgumentException("An account with this email already exists");
                    }

                Log.Error("Licenceserver send invalid answer (on trial)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on trial)");
            }

            // Callers rely on this order: index 0 holds the licence key and index 1 the customer
            // number.
            List<string> resultList = new List<string>();
            resultList.Add(cLicenceKey);
            resultList.Add(kKdNr);
            return resultList;
        }

        /// <summary>
        /// Same request, answer handling and result layout as getTrial, but sent with action
        /// "getStartup" and with error messages naming startup.
        /// </summary>
        public static List<string> getStartup(string Firma, string Titel, string Vorname, string Nachname, string Geschlecht, string EMail, string Strasse, string Hausnummer, string PLZ, string Ort, string Land)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("action", "getStartup");
            dic.Add("firma", Firma);
            dic.Add("titel", Titel);
            dic.Add("vorname", Vorname);
            dic.Add("nachname", Nachname);
            dic.Add("geschlecht", (Geschlecht.Equals("männlich") ? "M" : "W"));
            dic.Add("email", EMail);
            dic.Add("passwort", CreatePassword(8));
            dic.Add("strasse", Strasse);
            dic.Add("hausnummer", Hausnummer);
            dic.Add("plz", PLZ);
            dic.Add("ort", Ort);
            dic.Add("land", Land);

            Dictionary<string, string> answer = Gateway.send(dic);

            string cLicenceKey;
            string kKdNr;
            try
            {
                cLicenceKey = answer["cLicenceKey"];
                kKdNr = answer["kKdNr"];
            }
            catch
            {
                if (answer.ContainsKey("fehler"))
                    if (answer["fehler"].Equals("email"))
                    {
                        Log.Error("An account with this email already exists");
                        throw new ArgumentException("An account with this email already exists");
                    }

                Log.Error("Licenceserver send invalid answer (on startup)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on startup)");
            }

            List<string> resultList = new List<string>();
            resultList.Add(cLicenceKey);
            resultList.Add(kKdNr);
            return resultList;
        }

        /// <summary>
        /// Asks the server to check a licence key and returns its answer unchanged; the readers
        /// below interpret it. The key and action are always sent, while the version and update
        /// fields are optional extras.
        /// </summary>
        public static Dictionary<string, string> validate(string key)
        {
            Dictionary<string, string> sendData = new Dictionary<string, string>();
            Dictionary<string, string> receivedData = new Dictionary<string, string>();

            sendData.Add("action", "validate");
            sendData.Add("cLicenceKey", key);

            // Failures while collecting the optional fields, including a failed database
            // connection, are only logged as warnings, so the request still goes out with whatever
            // fields were added before the failure.
            try
            {
                ExceptionUtils.DoCatched(() =>
                {
                    // Each optional field is added in its own DoCatched call, so one unreadable
                    // value does not stop the later ones from being tried.
                    sendData.Add("cUnicornVersion", VersionUtils.Standardversion.ToString());
                }, false, Log.LogLevel.Warning);

                // The update and version details come from settings loaded through a database
                // connection; if LoadSettings returns null, only the key, action and possibly the
                // Unicorn version are sent.
                DatabaseConnector.DoWith((unicorn) =>
                {
                    ApplicationSettings appSettings = unicorn.LoadSettings();
                    if (appSettings != null)
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            sendData.Add("cWawiVersion", appSettings.HighestWawiVersion.ToString());
                        }, false, Log.LogLevel.Warning);
                        ExceptionUtils.DoCatched(() =>
                        {
                            sendData.Add("kLastUpdateServer", appSettings.LastUpdateServer.ToString());
                        }, false, Log.LogLevel.Warning);
                        ExceptionUtils.DoCatched(() =>
                        {
                            // Both update timestamps are sent as Unix time strings produced by
                            // TimeUtils.DateTimeToUnix.
                            sendData.Add("dLastUpdateSearch", TimeUtils.DateTimeToUnix(appSettings.LastUpdateSearch).ToString());
                        }, false, Log.LogLevel.Warning);
                        ExceptionUtils.DoCatched(() =>
                        {
                            sendData.Add("dLastUpdateInstall", TimeUtils.DateTimeToUnix(appSettings.LastUpdateInstall).ToString());
                        }, false, Log.LogLevel.Warning);
                    }
                }, new UnicornLogin());
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // Any exception from the send itself is logged and replaced with
            // InvalidOperationException, so callers never receive a partial answer.
            try
            {
                receivedData = Gateway.send(sendData);
            }
            catch(Exception ex)
            {
                Log.Warning(ex);
                Log.Error("Licenceserver send invalid answer (on validate)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on validate)");
            }

            return receivedData;
        }

        /// <summary>
        /// Maps the answer to "Voll", "Startup" or "Trial"; both flags are read even when the first
        /// matches, so a missing key always throws.
        /// </summary>
        public static string state(Dictionary<string, string> receivedData)
        {
            string returnState = "Voll";
            try
            {
                if (receivedData["startup"] == "Y")
                    returnState = "Startup";

                // Trial is checked last and so wins: startup "Y" with trial "Y" gives "Trial",
                // while startup "Y" with trial "N" gives "Startup".
                if (receivedData["trial"] == "Y")
                    returnState = "Trial";
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on state)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on state)");
            }
            return returnState;
        }

        /// <summary>
        /// True only when both "success" and "active" are exactly "Y"; the comparison is
        /// case-sensitive, so "y" counts as false.
        /// </summary>
        public static bool active(Dictionary<string, string> receivedData)
        {
            bool isActive = false;
            try
            {
                // "active" is only read once success is "Y", so an answer with success "N" and no
                // "active" key returns false without throwing.
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["active"] == "Y")
                    {
                        isActive = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on active)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on active)");
            }
            return isActive;
        }

        /// <summary>
        /// Only "success" is required; any value other than exactly "Y" gives false, and a missing
        /// key throws.
        /// </summary>
        public static bool success(Dictionary<string, string> receivedData)
        {
            bool isSuccess = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    isSuccess = true;
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on success)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on success)");
            }
            return isSuccess;
        }

        /// <summary>
        /// Follows the same gated pattern as active: "brandfree" is only read, and only needs to
        /// exist, when success is "Y".
        /// </summary>
        public static bool brandfree(Dictionary<string, string> receivedData)
        {
            bool isBrandfree = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["brandfree"] == "Y")
                    {
                        isBrandfree = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on brandfree)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on brandfree)");
            }
            return isBrandfree;
        }

        /// <summary>
        /// Gated like active on "success" being "Y", then checks the "textspinning" flag.
        /// </summary>
        public static bool textSpinning(Dictionary<string, string> receivedData)
        {
            bool isTextSpinning = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["textspinning"] == "Y")
                    {
                        isTextSpinning = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on textspinning)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on textspinning)");
            }
            return isTextSpinning;
        }

        /// <summary>
        /// The "kombasserial" key must exist; when its value has no content according to
        /// HasContent, the fixed pattern below is returned instead of an empty string.
        /// </summary>
        public static string getkomBASSerial(Dictionary<string, string> receivedData)
        {
            string serial = String.Empty;
            try
            {
                serial = receivedData["kombasserial"];
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on kombasserial)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on kombasserial)");
            }
            if (!serial.HasContent())
                return "0000-0000-00000000-00000000-00000000-00000000";
            return serial;
        }

        /// <summary>
        /// Returns the raw "firma" value unchanged; only a missing key is treated as an error, not
        /// an empty or null value.
        /// </summary>
        public static string getFirma(Dictionary<string, string> receivedData)
        {
            string firma = String.Empty;
            try
            {
                firma = receivedData["firma"];
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on firma)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on firma)");
            }
            return firma;
        }

        /// <summary>
        /// Returns the raw "inhaber" value; a missing key throws after logging.
        /// </summary>
        public static string getInhaber(Dictionary<string, string> receivedData)
        {
            string inhaber = String.Empty;
            try
            {
                inhaber = receivedData["inhaber"];
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on inhaber)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on inhaber)");
            }
            return inhaber;
        }

        /// <summary>
        /// Returns the raw "email" value; a missing key throws after logging.
        /// </summary>
        public static string getEMail(Dictionary<string, string> receivedData)
        {
            string email = String.Empty;
            try
            {
                email = receivedData["email"];
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on email)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on email)");
            }
            return email;
        }

        /// <summary>
        /// Returns the raw "kdnr" value; a missing key throws after logging.
        /// </summary>
        public static string getKdNr(Dictionary<string, string> receivedData)
        {
            string kdnr = String.Empty;
            try
            {
                kdnr = receivedData["kdnr"];
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on kdnr)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on kdnr)");
            }
            return kdnr;
        }

        /// <summary>
        /// Gated like active: "katalogdaten" is only read when success is "Y", otherwise the result
        /// is false.
        /// </summary>
        public static bool katalogdaten(Dictionary<string, string> receivedData)
        {
            bool katalogdaten = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["katalogdaten"] == "Y")
                    {
                        katalogdaten = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on katalogdaten)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on katalogdaten)");
            }
            return katalogdaten;
        }

        /// <summary>
        /// Gated like active: "eanverwaltung" is only read when success is "Y", otherwise the
        /// result is false.
        /// </summary>
        public static bool eanverwaltung(Dictionary<string, string> receivedData)
        {
            bool eanverwaltung = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["eanverwaltung"] == "Y")
                    {
                        eanverwaltung = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on eanverwaltung)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on eanverwaltung)");
            }
            return eanverwaltung;
        }

        /// <summary>
        /// Gated like active: "benachrichtigung" is only read when success is "Y", otherwise the
        /// result is false.
        /// </summary>
        public static bool benachrichtigung(Dictionary<string, string> receivedData)
        {
            bool benachrichtigung = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["benachrichtigung"] == "Y")
                    {
                        benachrichtigung = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on benachrichtigung)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on benachrichtigung)");
            }
            return benachrichtigung;
        }

        /// <summary>
        /// Gated like active: "preisanpassung" is only read when success is "Y", otherwise the
        /// result is false.
        /// </summary>
        public static bool preisanpassung(Dictionary<string, string> receivedData)
        {
            bool preisanpassung = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["preisanpassung"] == "Y")
                    {
                        preisanpassung = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on preisanpassung)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on preisanpassung)");

            }
            return preisanpassung;
        }

        /// <summary>
        /// Not gated on "success": the "inactivereason" key must be present in every answer passed
        /// here, or this throws.
        /// </summary>
        public static string getInactiveReason(Dictionary<string, string> receivedData)
        {
            string reason = String.Empty;
            try
            {
                reason = receivedData["inactivereason"];
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on inactivereason)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on inactivereason)");
            }
            return reason;
        }

        /// <summary>
        /// Gated like active: "multishop" is only read when success is "Y", otherwise the result is
        /// false.
        /// </summary>
        public static bool multishop(Dictionary<string, string> receivedData)
        {
            bool multishop = false;
            try
            {
                if (receivedData["success"] == "Y")
                {
                    if (receivedData["multishop"] == "Y")
                    {
                        multishop = true;
                    }
                }
            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on multishop)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on multishop)");

            }
            return multishop;
        }

        /// <summary>
        /// Returns the "marketplace" value, renaming two specific values; a missing key, or a null
        /// value that fails on Trim, ends up as InvalidOperationException.
        /// </summary>
        public static string getMarketPlace(Dictionary<string, string> receivedData)
        {
            string marketplace = String.Empty;
            try
            {
                marketplace = receivedData["marketplace"];
                // The match trims and lowercases first, so padded or upper-case forms of either
                // literal are renamed too; any other value is returned exactly as received,
                // including its padding.
                if (marketplace.Trim().ToLower().Equals("allyouneed"))
                    marketplace = "MeinPaket";
                if (marketplace.Trim().ToLower().Equals("real"))
                    marketplace = "Hitmeister";

            }
            catch
            {
                Log.Error("Licenceserver send invalid answer (on marketplace)");
                throw new InvalidOperationException("Licenceserver send invalid answer (on marketplace)");

            }
            return marketplace;
        }
    }
}
