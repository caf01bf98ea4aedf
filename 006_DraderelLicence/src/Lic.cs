/*
 * Keeps the program's licence state in one database row, protected by an MD5 checksum, and answers
 * feature and customer queries from that row. GetTrial, GetStartup, CheckFullLicence and Validate
 * fill the row from licence-server answers obtained through the Key class, and each of them stores
 * a matching checksum afterwards. Validate rejects the row before anything else if that checksum
 * no longer matches. Reads go through GetULicence, which shares one cached row object for up to a
 * minute, and then through static value fields paired with "Checked" flags, which RemoveCheckings
 * clears so the next getter decrypts fresh values. A failure counter kept in the row counts failed
 * server contacts, and at 32 the row is marked inactive; the class also adds branding text to
 * descriptions and shortens the beta marketplace list from a local exception file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Licence
{
    /// <summary>
    /// All state lives in static fields, so every caller in the process shares one row cache and
    /// one set of flags, whichever DatabaseConnector it passes. For reads, the connector only
    /// matters when GetULicence has to refill its cache.
    /// </summary>
    public static class Lic
    {
        /// <summary>
        /// Salt placed both before and after the joined fields in every checksum computed in this
        /// class. Changing it makes every stored checksum mismatch, so the next Validate call logs
        /// manipulation and returns false.
        /// </summary>
        private const string PruefsummeAdd = "1a1b8ef4f24e5343d45c3aa1c59f11e0";

        /// <summary>
        /// Marketplaces kept hidden during beta. SuppressedBetaMarketplaces starts from this list
        /// and removes the entries granted by a valid exception file.
        /// </summary>
        private static List<Marketplaces> suppressedBetaMarketplaces = new List<Marketplaces>
        {
            Marketplaces.Amazon,
            Marketplaces.AmazonAT,
            Marketplaces.DaWanda,
            Marketplaces.Fruugo,
            Marketplaces.Magento,
            Marketplaces.MeinPaket,
            Marketplaces.Hitmeister,
            Marketplaces.OfferUp,
            Marketplaces.CDiscount,
            Marketplaces.ManoManoDEProDesign,
            Marketplaces.ManoManoESProDesign,
            Marketplaces.ManoManoESProfi,
            Marketplaces.ManoManoFRProDesign,
            Marketplaces.ManoManoFRProfi,
            Marketplaces.ManoManoIT,
            Marketplaces.ManoManoITProfi,
            Marketplaces.ManoManouk,
            Marketplaces.Otto,
            Marketplaces.Toofspot,
            Marketplaces.Gamebase_DE,
            Marketplaces.Gamebase_NL,
            Marketplaces.Gamebase_BE,
            Marketplaces.Gamebase_FR,
            Marketplaces.Gamebase_AT,
            Marketplaces.Gamebase_CH,
            Marketplaces.Gamebase_IT,
            Marketplaces.Gamebase_ES,
            Marketplaces.Sanitino_NL,
            Marketplaces.Sanitino_BE,
            Marketplaces.Bike_Parts24,
            Marketplaces.Amazon_IT,
            Marketplaces.Amazon_AU,
            Marketplaces.Amazon_IN
        };

        /// <summary>
        /// Cached feature flags. Each is only current while its matching ...Checked flag below is
        /// true; otherwise the getter decrypts the value from the row again.
        /// </summary>
        private static bool isBrandfree = false;
        private static bool isMultishop = false;
        private static bool isTextSpinning = false;
        private static bool isKatalogdaten = false;
        private static bool isEanVerwaltung = false;
        private static bool isBenachrichtigung = false;
        private static bool isPreisanpassung = false;
        /// <summary>
        /// Placeholder serial in the same grouped format that GetTrial and GetStartup store. It is
        /// replaced by the first GetKomBasSerial call or by a successful Validate.
        /// </summary>
        private static string getKomBasSerial = "0000-0000-00000000-00000000-00000000-00000000";

        /// <summary>
        /// Placeholder customer values. A getter always overwrites its field from the row before
        /// returning it for the first time, and Validate overwrites them from a server answer.
        /// </summary>
        private static string getKdNr = "2000";
        private static string getFirma = "Musterfirma";
        private static string getInhaber = "Max Mustermann";
        private static string getEMail = "m.mustermann@musterfirma.de";

        /// <summary>
        /// Decrypted inactive reason. It is cached like the other values and returned as a plain
        /// string, with no "Y"/"N" test.
        /// </summary>
        private static string getInactiveReason = "";
        /// <summary>
        /// Public and settable from outside. RemoveCheckings does not reset these two.
        /// </summary>
        public static bool isKomBASChecked = false;
        public static bool iskomBAS = false;
        private static bool isActive = false;
        private static bool isTrial = false;
        private static bool isStartup = false;
        /// <summary>
        /// Marketplaces.Null is also the fallback passed to the parser when the stored marketplace
        /// name can't be turned into an enum member.
        /// </summary>
        private static Marketplaces getMarketPlace = Marketplaces.Null;
        /// <summary>
        /// The cache starts with a lifetime 24 hours in the past, so the first GetULicence call
        /// always queries the database.
        /// </summary>
        private static readonly ULicenceCache uLicenceCache = new ULicenceCache
        {
            LifeTime = DateTime.Now.AddHours(-24)
        };

        /// <summary>
        /// One flag for each cached value above, 17 in all. True means the static value is used as
        /// it is; false makes the getter decrypt from the row. RemoveCheckings sets all 17 back to
        /// false.
        /// </summary>
        private static bool isBrandfreeChecked = false;
        private static bool isMultishopChecked = false;
        private static bool isTextSpinningChecked = false;
        private static bool isKatalogdatenChecked = false;
        private static bool isEanVerwaltungChecked = false;
        private static bool isBenachrichtigungChecked = false;
        private static bool isPreisanpassungChecked = false;
        private static bool getInactiveReasonChecked = false;
        private static bool getKomBasSerialChecked = false;
        private static bool getKdNrChecked = false;
        private static bool getFirmaChecked = false;
        private static bool getInhaberChecked = false;
        private static bool getEMailChecked = false;
        private static bool isTrialChecked = false;
        private static bool isStartupChecked = false;
        private static bool getMarketPlaceChecked = false;
        private static bool isActiveChecked = false;

        /// <summary>
        /// Branding HTML that PrepareCommentHtml appends, with one entry for each supported Sprache
        /// value. A language missing from this dictionary gets no branding and raises no exception.
        /// The dictionary is public and mutable, so other code can add or replace entries.
        /// </summary>
        public static Dictionary<Sprache, string> BrandingHtmlLanguages = new Dictionary<Sprache, string>
        {
            {
                Sprache.Deutsch,
                "<div align='center'><a href='https://www.connector.example' target='_blank' border='0' style='text-decoration:none;'><img src='https://storage.example/files/image/misc/draderelsmall.png' border='0' width='150' height='47' title='Dieses Angebot wurde erstellt mit unicorn 2 - ein connector für alles: www.connector.example' alt='Dieses Angebot wurde erstellt mit unicorn 2 - ein connector für alles: www.connector.example'></a></div>"
            },
            {
                Sprache.Englisch,
                "<div align='center'><a href='https://www.connector.example' target='_blank' border='0' style='text-decoration:none;'><img src='https://storage.example/files/image/misc/draderelsmall.png' border='0' width='150' height='47' title='This offer was created by unicorn 2. one connector for everything: www.connector.example' alt='This offer was created by unicorn 2. one connector for everything: www.connector.example'></a></div>"
            },
            {
                Sprache.Franzoesisch,
                "<div align='center'><a href='https://www.connector.example' target='_blank' border='0' style='text-decoration:none;'><img src='https://storage.example/files/image/misc/draderelsmall.png' border='0' width='150' height='47' title='Cette offre a été créée avec unicorn 2 - un connecteur pour tout: www.connector.example' alt='Cette offre a été créée avec unicorn 2 - un connecteur pour tout: www.connector.example'></a></div>"
            },
            {
                Sprache.Spanisch,
                "<div align='center'><a href='https://www.connector.example' target='_blank' border='0' style='text-decoration:none;'><img src='https://storage.example/files/image/misc/draderelsmall.png' border='0' width='150' height='47' title='Esta oferta fue creada con unicorn 2 - un conector para todo: www.connector.example' alt='Esta oferta fue creada con unicorn 2 - un conector para todo: www.connector.example'></a></div>"
            },
            {
                Sprache.Italienisch,
                "<div align='center'><a href='https://www.connector.example' target='_blank' border='0' style='text-decoration:none;'><img src='https://storage.example/files/image/misc/draderelsmall.png' border='0' width='150' height='47' title='Questa offerta è stata creata con unicorn 2 - un connettore per tutto: www.connector.example' alt='Questa offerta è stata creata con unicorn 2 - un connettore per tutto: www.connector.example'></a></div>"
            },
            {
                Sprache.Niederlaendisch,
                "<div align='center'><a href='https://www.connector.example' target='_blank' border='0' style='text-decoration:none;'><img src='https://storage.example/files/image/misc/draderelsmall.png' border='0' width='150' height='47' title='Deze aanbieding is gemaakt met eenhoorn 2 - een connector voor alles: www.connector.example' alt='Deze aanbieding is gemaakt met eenhoorn 2 - een connector voor alles: www.connector.example'></a></div>"
            },
            {
                Sprache.Polnisch,
                "<div align='center'><a href='https://www.connector.example' target='_blank' border='0' style='text-decoration:none;'><img src='https://storage.example/files/image/misc/draderelsmall.png' border='0' width='150' height='47' title='Oferta została stworzona z jednorożcem 2 - złączem na wszystko: www.connector.example' alt='Oferta została stworzona z jednorożcem 2 - złączem na wszystko: www.connector.example'></a></div>"
            }
        };

        /// <summary>
        /// Plain-text counterpart used by PrepareCommentPlain. It has the same languages and the
        /// same wording as the HTML titles.
        /// </summary>
        public static Dictionary<Sprache, string> BrandingPlainLanguages = new Dictionary<Sprache, string>
        {
            {Sprache.Deutsch, "Dieses Angebot wurde erstellt mit unicorn 2 - ein connector für alles: www.connector.example"},
            {Sprache.Englisch, "This offer was created by unicorn 2. one connector for everything: www.connector.example"},
            {Sprache.Franzoesisch, "Cette offre a été créée avec unicorn 2 - un connecteur pour tout: www.connector.example"},
            {Sprache.Spanisch, "Esta oferta fue creada con unicorn 2 - un conector para todo: www.connector.example"},
            {Sprache.Italienisch, "Questa offerta è stata creata con unicorn 2 - un connettore per tutto: www.connector.example"},
            {Sprache.Niederlaendisch, "Deze aanbieding is gemaakt met eenhoorn 2 - een connector voor alles: www.connector.example"},
            {Sprache.Polnisch, "Oferta została stworzona z jednorożcem 2 - złączem na wszystko: www.connector.example"}
        };

        /// <summary>
        /// Returns the marketplaces that stay hidden for the given licence key. It starts from the
        /// static list. If an exception file exists for the key and its ValidTo lies in the future,
        /// every marketplace the file allows is removed. Any failure on the way, such as bad JSON,
        /// a decrypt error or a short encrypted key, is swallowed and the list is returned as it
        /// stands.
        /// </summary>
        public static List<Marketplaces> SuppressedBetaMarketplaces(string licKey)
        {
            var suppressedMarks = suppressedBetaMarketplaces;

            try
            {
                // The file name is eight characters of the encrypted key, taken from position 4,
                // plus ".lic", in the environment directory. Example: an encrypted key
                // "abcdEFGHIJKLmn" gives "EFGHIJKL.lic". An encrypted key shorter than 12
                // characters makes Substring throw, and the empty catch below absorbs it.
                var lizfilepth = Path.Combine(UnicornEnvironment.EnvironmentPath, $"{Crypter.Encrypt(licKey).Substring(4, 8)}.lic");
                if (File.Exists(lizfilepth))
                {
                    var json = File.ReadAllText(lizfilepth);

                    if (json.HasContent())
                    {
                        // The file holds encrypted JSON, so it is decrypted before being
                        // deserialised into AusnahmeLizenz. An empty file or an empty decryption
                        // result skips this step.
                        var jsonDentcrypt = Crypter.Decrypt(json);
                        if (jsonDentcrypt.HasContent())
                        {
                            var lizenz = Newtonsoft.Json.JsonConvert.DeserializeObject<AusnahmeLizenz>(jsonDentcrypt);

                            // A null or expired exception grants nothing, and the list is returned
                            // unchanged.
                            if (lizenz != null && lizenz.ValidTo > DateTime.Now)
                            {
                                // Marketplaces that are not in the list are skipped, so duplicates
                                // or unknown entries in AllowedMarketplaces change nothing.
                                foreach (var allowedMarketplace in lizenz.AllowedMarketplaces)
                                {
                                    if (suppressedMarks.Contains(allowedMarketplace))
                                        suppressedMarks.Remove(allowedMarketplace);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return suppressedMarks;
        }

        /// <summary>
        /// Reports whether the network seems reachable by pinging four hosts one after another,
        /// with a 500 ms timeout each.
        /// </summary>
        private static bool IsOnline()
        {
            var ping = new Ping();
            try
            {
                // The && chain short-circuits, so pinging stops at the first host that answers.
                // The result is false only when all four return a non-success status; in that
                // worst case the waits add up to about 2 seconds.
                if (ping.Send("google.de", 500).Status != IPStatus.Success
                    && ping.Send("licence-server-1.example", 500).Status != IPStatus.Success
                    && ping.Send("licence-server-2.example", 500).Status != IPStatus.Success
                    && ping.Send("licence-server-3.example", 500).Status != IPStatus.Success)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Ping.Send throws on problems such as failed name resolution, instead of
                // returning a status. That case is logged as a warning and then falls through to
                // return true, so the caller still goes on to contact the licence server.
                Log.Warning("Es scheint als ob Sie offline sind, oder die Verbindung blockiert wird, oder benötigte DNS Einträge fehlen. Bitte besuchen Sie http://help.example/firewall für weitere Hilfe");
                Log.Warning(ex);
            }
            // Reached when any host answered or when pinging threw.
            return true;
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, truncated to an int. This is the value
        /// stored, encrypted, in LastValidate.
        /// </summary>
        private static int GetTimestamp()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// True when at least 840 seconds (14 minutes) have passed since the stored LastValidate.
        /// Example: with a stored value of 1000000, a current time of 1000839 gives false and
        /// 1000840 gives true. LastValidate must decrypt to an integer string, because
        /// Convert.ToInt32 throws on anything else.
        /// </summary>
        private static bool HaveToCheck(DatabaseConnector licence)
        {
            return Convert.ToInt32(Crypter.Decrypt(GetULicence(licence).LastValidate)) + 840 <= GetTimestamp();
        }

        /// <summary>
        /// Stores the current timestamp, encrypted, in LastValidate. LastValidate is part of the
        /// checksum, so both callers follow this with SetPruefsumme; without it the next Validate
        /// would see a mismatch.
        /// </summary>
        private static void SetLastValidate(DatabaseConnector licence)
        {
            var LastValidate = Crypter.Encrypt(GetTimestamp().ToString());

            var ULicence = GetULicence(licence);
            ULicence.LastValidate = LastValidate;

            licence.Update(ULicence).Execute();
        }

        /// <summary>
        /// Recomputes the MD5 checksum over the stored, encoded field values and writes it back.
        /// GetULicence hands out the shared cached object, so the hash includes any changes a
        /// caller made to that object just before this call.
        /// </summary>
        private static void SetPruefsumme(DatabaseConnector licence)
        {
            var ULicence = GetULicence(licence);
            var LicenceKey = ULicence.LicenceKey;
            var KdNr = ULicence.KdNr;
            var Inhaber = ULicence.Inhaber;
            var Firma = ULicence.Firma;
            var EMail = ULicence.EMail;
            var Active = ULicence.Active;
            var Trial = ULicence.Trial;
            var Startup = ULicence.Startup;
            var Marktplace = ULicence.Marktplace;
            var Brandfree = ULicence.Brandfree;
            var Multishop = ULicence.Multishop;
            var TextSpinning = ULicence.TextSpinning;
            var komBASSerial = ULicence.komBASSerial;
            var Katalogdaten = ULicence.Katalogdaten;
            var EANVerwaltung = ULicence.EANVerwaltung;
            var Benachrichtigung = ULicence.Benachrichtigung;
            var Preisanpassung = ULicence.Preisanpassung;
            var InactiveReason = ULicence.InactiveReason;
            var LastValidate = ULicence.LastValidate;
            var SyncFailure = ULicence.SyncFailure;

            // The field order and the salt at both ends must match CheckPruefsumme, GetTrial and
            // GetStartup exactly. Adding a field, reordering, or changing how a field is stored in
            // only one place makes every later Validate fail.
            var Pruefsumme = HashUtils.CalculateMd5Hash(PruefsummeAdd + LicenceKey + KdNr + Inhaber + Firma + EMail + Active + Trial + Startup + Marktplace + Brandfree + Multishop + TextSpinning + komBASSerial + Katalogdaten + EANVerwaltung + Benachrichtigung + Preisanpassung + InactiveReason + LastValidate + SyncFailure + PruefsummeAdd);

            ULicence.Pruefsumme = Pruefsumme;
            licence.Update(ULicence).Execute();
        }

        /// <summary>
        /// Recomputes the checksum from the row as cached and compares it with the stored
        /// Pruefsumme using ordinal string equality. Editing any hashed column directly, without a
        /// matching checksum, makes this return false.
        /// </summary>
        private static bool CheckPruefsumme(DatabaseConnector licence)
        {
            var ULicence = GetULicence(licence);
            var LicenceKey = ULicence.LicenceKey;
            var KdNr = ULicence.KdNr;
            var Inhaber = ULicence.Inhaber;
            var Firma = ULicence.Firma;
            var EMail = ULicence.EMail;
            var Active = ULicence.Active;
            var Trial = ULicence.Trial;
            var Startup = ULicence.Startup;
            var Marktplace = ULicence.Marktplace;
            var Brandfree = ULicence.Brandfree;
            var Multishop = ULicence.Multishop;
            var TextSpinning = ULicence.TextSpinning;
            var komBASSerial = ULicence.komBASSerial;
            var Katalogdaten = ULicence.Katalogdaten;
            var EANVerwaltung = ULicence.EANVerwaltung;
            var Benachrichtigung = ULicence.Benachrichtigung;
            var Preisanpassung = ULicence.Preisanpassung;
            var InactiveReason = ULicence.InactiveReason;
            var LastValidate = ULicence.LastValidate;
            var SyncFailure = ULicence.SyncFailure;
            var Pruefsumme = ULicence.Pruefsumme;

            var PruefsummeVerify = HashUtils.CalculateMd5Hash(PruefsummeAdd + LicenceKey + KdNr + Inhaber + Firma + EMail + Active + Trial + Startup + Marktplace + Brandfree + Multishop + TextSpinning + komBASSerial + Katalogdaten + EANVerwaltung + Benachrichtigung + Preisanpassung + InactiveReason + LastValidate + SyncFailure + PruefsummeAdd);
            return (Pruefsumme == PruefsummeVerify);
        }

        /// <summary>
        /// Registers a trial account with the licence server and writes a fresh licence row for it.
        /// Returns false without any request when IsOnline reports offline, and false when the
        /// request or the write fails with anything other than ArgumentException. On success the
        /// row holds the new key and customer number, fixed flag constants, a zero failure counter,
        /// the current timestamp and a matching checksum.
        /// </summary>
        public static bool GetTrial(DatabaseConnector licence, string Firma, string Titel, string Vorname, string Nachname, string Geschlecht, string EMail, string Strasse, string Hausnummer, string PLZ, string Ort, string Land)
        {
            var ret = false;
            if (IsOnline())
            {
                try
                {
                    // The returned array supplies the licence key at index 0 and the customer
                    // number at index 1.
                    var result = Key.getTrial(Firma, Titel, Vorname, Nachname, Geschlecht, EMail, Strasse, Hausnummer, PLZ, Ort, Land);
                    var ULicence = GetULicence(licence);

                    ULicence.LicenceKey = Crypter.Encrypt(result[0]);
                    // Fixed stored values for the flags: Active, Trial and Multishop get one
                    // constant, and Startup and the other feature flags get another. The getters
                    // pass these through Crypter.Decrypt and compare the result with "Y".
                    ULicence.Active = "9075fc338c1a0eb0e60dd04237f39b15";

                    ULicence.KdNr = Crypter.Encrypt(result[1]);
                    ULicence.Firma = Crypter.Encrypt(Firma);
                    // The holder name joins title, first name and last name with single spaces, so
                    // an empty title leaves a leading space.
                    ULicence.Inhaber = Crypter.Encrypt($"{Titel} {Vorname} {Nachname}");
                    ULicence.EMail = Crypter.Encrypt(EMail);

                    ULicence.Trial = "9075fc338c1a0eb0e60dd04237f39b15";
                    ULicence.Startup = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Marktplace = "6a45a20e0f6f4bc60806e2908094cbd2";
                    ULicence.Brandfree = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Multishop = "9075fc338c1a0eb0e60dd04237f39b15";
                    ULicence.TextSpinning = "c0ae2ea9f1e84767007fa5abc057212b";
                    // The placeholder serial is encrypted like a server-provided one, so
                    // GetKomBasSerial decrypts both the same way.
                    ULicence.komBASSerial = Crypter.Encrypt("0000-0000-00000000-00000000-00000000-00000000");
                    ULicence.Katalogdaten = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.EANVerwaltung = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Benachrichtigung = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Preisanpassung = "c0ae2ea9f1e84767007fa5abc057212b";

                    // The empty reason and the counter "0" are stored encrypted because the code
                    // that reads them decrypts first, and for the counter then parses an integer.
                    ULicence.InactiveReason = Crypter.Encrypt("");
                    ULicence.SyncFailure = Crypter.Encrypt("0");

                    // Stamping LastValidate now means any Validate within the next 840 seconds
                    // skips the server.
                    var LastValidate = Crypter.Encrypt(GetTimestamp().ToString());
                    ULicence.LastValidate = LastValidate;

                    // Same field order and salt as SetPruefsumme, computed inline on the object
                    // before the single Update, so the row is written once together with a
                    // matching checksum.
                    var Pruefsumme = HashUtils.CalculateMd5Hash(PruefsummeAdd + ULicence.LicenceKey + ULicence.KdNr + ULicence.Inhaber + ULicence.Firma + ULicence.EMail + ULicence.Active + ULicence.Trial + ULicence.Startup + ULicence.Marktplace + ULicence.Brandfree + ULicence.Multishop + ULicence.TextSpinning + ULicence.komBASSerial + ULicence.Katalogdaten + ULicence.EANVerwaltung + ULicence.Benachrichtigung + ULicence.Preisanpassung + ULicence.InactiveReason + ULicence.LastValidate + ULicence.SyncFailure + PruefsummeAdd);
                    ULicence.Pruefsumme = Pruefsumme;

                    // Update writes the same object that GetULicence caches, so later reads within
                    // the minute see these values without a database query.
                    licence.Update(ULicence).Execute();

                    ret = true;
                    // Primes the in-memory trial flag so IsTrial answers true without decrypting
                    // the row.
                    isTrial = true;
                    isTrialChecked = true;
                }
                catch (ArgumentException)
                {
                    // An ArgumentException from Key.getTrial is replaced by a new one with this
                    // message; the original exception is not attached.
                    throw new ArgumentException("An account with this email already exists");
                }
                catch (Exception ex)
                {
                    // Any other failure is only logged, and the method returns false.
                    Log.Error(ex);
                }
            }
            return ret;
        }

        /// <summary>
        /// Same flow as GetTrial, but it registers a startup account through Key.getStartup. The
        /// stored flags differ: Trial and Startup swap constants, and Katalogdaten and
        /// Preisanpassung get the constant that Active gets, where GetTrial gives them the other
        /// one.
        /// </summary>
        public static bool GetStartup(DatabaseConnector licence, string Firma, string Titel, string Vorname, string Nachname, string Geschlecht, string EMail, string Strasse, string Hausnummer, string PLZ, string Ort, string Land)
        {
            var ret = false;
            if (IsOnline())
            {
                try
                {
                    var result = Key.getStartup(Firma, Titel, Vorname, Nachname, Geschlecht, EMail, Strasse, Hausnummer, PLZ, Ort, Land);
                    var ULicence = GetULicence(licence);

                    ULicence.LicenceKey = Crypter.Encrypt(result[0]);
                    ULicence.Active = "9075fc338c1a0eb0e60dd04237f39b15";

                    ULicence.KdNr = Crypter.Encrypt(result[1]);
                    ULicence.Firma = Crypter.Encrypt(Firma);
                    ULicence.Inhaber = Crypter.Encrypt($"{Titel} {Vorname} {Nachname}");
                    ULicence.EMail = Crypter.Encrypt(EMail);

                    ULicence.Trial = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Startup = "9075fc338c1a0eb0e60dd04237f39b15";
                    ULicence.Marktplace = "6a45a20e0f6f4bc60806e2908094cbd2";
                    ULicence.Brandfree = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Multishop = "9075fc338c1a0eb0e60dd04237f39b15";
                    ULicence.TextSpinning = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.komBASSerial = Crypter.Encrypt("0000-0000-00000000-00000000-00000000-00000000");
                    ULicence.Katalogdaten = "9075fc338c1a0eb0e60dd04237f39b15";
                    ULicence.EANVerwaltung = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Benachrichtigung = "c0ae2ea9f1e84767007fa5abc057212b";
                    ULicence.Preisanpassung = "9075fc338c1a0eb0e60dd04237f39b15";

                    ULicence.InactiveReason = Crypter.Encrypt("");
                    ULicence.SyncFailure = Crypter.Encrypt("0");

                    var LastValidate = Crypter.Encrypt(GetTimestamp().ToString());
                    ULicence.LastValidate = LastValidate;

                    var Pruefsumme = HashUtils.CalculateMd5Hash(PruefsummeAdd + ULicence.LicenceKey + ULicence.KdNr + ULicence.Inhaber + ULicence.Firma + ULicence.EMail + ULicence.Active + ULicence.Trial + ULicence.Startup + ULicence.Marktplace + ULicence.Brandfree + ULicence.Multishop + ULicence.TextSpinning + ULicence.komBASSerial + ULicence.Katalogdaten + ULicence.EANVerwaltung + ULicence.Benachrichtigung + ULicence.Preisanpassung + ULicence.InactiveReason + ULicence.LastValidate + ULicence.SyncFailure + PruefsummeAdd);
                    ULicence.Pruefsumme = Pruefsumme;

                    licence.Update(ULicence).Execute();

                    ret = true;
                    // Primes the in-memory startup flag so IsStartup answers true without reading
                    // the row.
                    isStartup = true;
                    isStartupChecked = true;
                }
                catch (ArgumentException)
                {
                    // Same rethrow as in GetTrial: the caller sees only this message, not the
                    // original exception.
                    throw new ArgumentException("An account with this email already exists");
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            return ret;
        }

        /// <summary>
        /// True when the database behind the given connector holds at most 100 articles whose
        /// kVaterArtikel is not 0. Example: 100 such articles give true and 101 give false.
        /// </summary>
        private static bool CheckStartup(DatabaseConnector wawi)
        {
            bool ret = false;

            // The query runs against the connector passed as wawi, not against the licence
            // database used elsewhere in this class.
            long count = wawi.AggregateFunction<TArtikel>()
                .Count(TArtikel.Columns.cArtNr)
                .Where(TArtikel.Columns.kVaterArtikel, "!=", 0)
                .ExecuteInt64();

            if (count <= 100)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Checks a licence key against the server. On a successful answer it writes every licence
        /// field from that answer into the row, then refreshes LastValidate and the checksum and
        /// clears the cached values. A missing or unsuccessful answer, or an exception, increments
        /// the stored failure counter instead. Returns false when the server reports the key
        /// inactive or when the counter reaches 32.
        /// </summary>
        public static bool CheckFullLicence(DatabaseConnector licence, string cLicenceKey)
        {
            Log.Verbose("Check full licence");

            var ret = true;

            var uLicence = GetULicence(licence);

            var kSyncFailure = 0;

            // The stored counter is decrypted inside DoCatched. kSyncFailure keeps 0 unless the
            // lambda completes, and a null SyncFailure column counts as "0".
            ExceptionUtils.DoCatched(
                () =>
                {
                    kSyncFailure = Convert.ToInt32(Crypter.Decrypt(uLicence.SyncFailure ?? Crypter.Encrypt("0")));
                }, false);

            try
            {
                Dictionary<string, string> key = null;

                try
                {
                    // A throw from Key.validate is logged and leaves key null, which leads to the
                    // failure path below rather than the outer catch.
                    key = Key.validate(cLicenceKey);
                }
                catch (Exception e)
                {
                    Log.Error("Exception on Key.validate in check full licence:");
                    Log.Error(e);
                }

                // The success path needs both a dictionary and Key.success. The return at the end
                // of this block skips the failure counting and the threshold checks.
                if ((key != null) && Key.success(key))
                {
                    // ret starts true, and on this path only the server's active flag can turn it
                    // false.
                    if (!Key.active(key)) ret = false;

                    // If Key.getMarketPlace throws, an empty string is stored as the marketplace.
                    string sMarketplace = string.Empty;

                    try
                    {
                        sMarketplace = Key.getMarketPlace(key);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Exception on Key.getMarketPlace in check full licence:");
                        Log.Error(e);
                    }

                    Log.Verbose("Successfully checked full licence");

                    uLicence.Trial = Crypter.Encrypt(Key.state(key).Equals("Trial") ? "Y" : "N");
                    uLicence.Startup = Crypter.Encrypt(Key.state(key).Equals("Startup") ? "Y" : "N");

                    // The key exactly as passed in is stored, encrypted, so Validate later sends
                    // this same key to the server.
                    uLicence.LicenceKey = Crypter.Encrypt(cLicenceKey);
                    uLicence.Active = Crypter.Encrypt(ret ? "Y" : "N");

                    uLicence.KdNr = Crypter.Encrypt(Key.getKdNr(key));
                    uLicence.Firma = Crypter.Encrypt(Key.getFirma(key));
                    uLicence.Inhaber = Crypter.Encrypt(Key.getInhaber(key));
                    uLicence.EMail = Crypter.Encrypt(Key.getEMail(key));

                    uLicence.Trial = Crypter.Encrypt("N");
                    uLicence.Startup = Crypter.Encrypt("N");
                    uLicence.Marktplace = Crypter.Encrypt(sMarketplace);
                    uLicence.Brandfree = Crypter.Encrypt(Key.brandfree(key) ? "Y" : "N");
                    uLicence.Multishop = Crypter.Encrypt(Key.multishop(key) ? "Y" : "N");
                    uLicence.TextSpinning = Crypter.Encrypt(Key.textSpinning(key) ? "Y" : "N");
                    uLicence.komBASSerial = Crypter.Encrypt(Key.getkomBASSerial(key));
                    uLicence.Katalogdaten = Crypter.Encrypt(Key.katalogdaten(key) ? "Y" : "N");
                    uLicence.EANVerwaltung = Crypter.Encrypt(Key.eanverwaltung(key) ? "Y" : "N");
                    uLicence.Benachrichtigung = Crypter.Encrypt(Key.benachrichtigung(key) ? "Y" : "N");
                    uLicence.Preisanpassung = Crypter.Encrypt(Key.preisanpassung(key) ? "Y" : "N");
                    uLicence.InactiveReason = Crypter.Encrypt(Key.getInactiveReason(key));
                    // A successful check resets the failure counter both in the row and in the
                    // local variable.
                    uLicence.SyncFailure = Crypter.Encrypt("0");

                    kSyncFailure = 0;

                    try
                    {
                        licence.Update(uLicence).Execute();
                    }
                    catch (Exception)
                    {
                        // On any update failure this adds a nullable cInactiveReason VARCHAR(255)
                        // column to the licence table and retries the update once. Errors in
                        // either step are only logged and don't stop the method.
                        var query = string.Empty;
                        try
                        {
                            query = $"ALTER TABLE {uLicence.TableName} ADD {"cInactiveReason VARCHAR(255) NULL"}";
                            licence.Execute(query);
                        }
                        catch (Exception e)
                        {
                            Log.Error("Exception on alter licence table with inactive reason in check full licence:");
                            Log.Error($"Query: {query}");
                            Log.Error(e);
                        }

                        try
                        {
                            licence.Update(uLicence).Execute();
                        }
                        catch (Exception e)
                        {
                            Log.Error("Exception on licence.Update in check full licence:");
                            Log.Error(e);
                        }
                    }

                    // LastValidate and the checksum are written in separate steps after the field
                    // update. SetPruefsumme comes second because LastValidate is part of the hash.
                    try
                    {
                        SetLastValidate(licence);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Exception on SetLastValidate in check full licence:");
                        Log.Error(e);
                    }

                    try
                    {
                        SetPruefsumme(licence);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Exception on SetPruefsumme in check full licence:");
                        Log.Error(e);
                    }

                    try
                    {
                        // Clears the Checked flags so the getters pick up the new values. The
                        // cached row is the same object changed above, so it needs no reload.
                        RemoveCheckings();
                    }
                    catch (Exception e)
                    {
                        Log.Error("Exception on RemoveCheckings in check full licence:");
                        Log.Error(e);
                    }

                    return ret;
                }

                // Reached when the answer is missing or not successful. The counter is
                // incremented, set on the cached object and included in the new checksum.
                Log.Error("Key is not valid.");

                uLicence.SyncFailure = Crypter.Encrypt((++kSyncFailure).ToString());
                licence.Update(uLicence);
                SetPruefsumme(licence);

                RemoveCheckings();
            }
            catch (Exception ex)
            {
                // Any exception not handled by the inner try blocks lands here and counts as one
                // more failure.
                Log.Error(ex);
                Log.Error("Licenceserver send invalid answer (on check full licence)");

                uLicence.SyncFailure = Crypter.Encrypt((++kSyncFailure).ToString());
                licence.Update(uLicence);
                SetPruefsumme(licence);

                RemoveCheckings();
            }

            // At 32 failures the row's Active is overwritten with a fixed constant and rehashed,
            // and ret becomes false. Example: a stored count of 31 plus one more failure gives 32
            // and deactivates the row.
            if (kSyncFailure >= 32)
            {
                ret = false;
                uLicence.Active = "c0ae2ea9f1e84767007fa5abc057212b";
                licence.Update(uLicence).Execute();
                SetPruefsumme(licence);
            }

            if (kSyncFailure >= 32)
            {
                Log.Error("All licenceservers are offline (or got errors) for at least 2 hours.");
                Log.Error("draderel will now be deactivated.");
            }

            return ret;
        }

        /// <summary>
        /// Resets all 17 Checked flags so each getter decrypts its value from the row on next use.
        /// The cached values stay in place until the getter overwrites them.
        /// </summary>
        private static void RemoveCheckings()
        {
            isBrandfreeChecked = false;
            isMultishopChecked = false;
            isTextSpinningChecked = false;
            isKatalogdatenChecked = false;
            isEanVerwaltungChecked = false;
            isBenachrichtigungChecked = false;
            isPreisanpassungChecked = false;
            getInactiveReasonChecked = false;
            getKomBasSerialChecked = false;
            getKdNrChecked = false;
            getFirmaChecked = false;
            getInhaberChecked = false;
            getEMailChecked = false;
            isTrialChecked = false;
            isStartupChecked = false;
            getMarketPlaceChecked = false;
            isActiveChecked = false;
        }

        /// <summary>
        /// Periodic licence check. It returns false at once if the row's checksum doesn't match.
        /// Within 840 seconds of the last validation it returns the stored Active flag without
        /// contacting the server. Otherwise it asks the server if the network seems reachable,
        /// stores the answer or increments the failure counter, deactivates at 32 failures, stamps
        /// LastValidate, rehashes and clears the cached flags.
        /// </summary>
        public static bool Validate(DatabaseConnector licence)
        {
            Log.Verbose("Validate licence");

            var ret = false;
            // On a mismatch LastValidate is not touched and nothing is rewritten, so every later
            // call fails here as well until the row is rewritten with a matching checksum, for
            // example by CheckFullLicence.
            if (!CheckPruefsumme(licence))
            {
                Log.Error("LICENCE DB was manipulated.");
                Log.Error("draderel will now be deactivated.");
                RemoveCheckings();
                return false;
            }

            // These defaults are replaced on the success path before being copied into the row.
            // The other paths never store them.
            var Active = "N";
            var KdNr = "c0ae2ea9f1e84767007fa5abc057212b";

            var KdNrPlain = "2000";

            var Firma = Crypter.Encrypt("Musterfirma");
            var InhaberPlain = "Max Mustermann";
            var Inhaber = Crypter.Encrypt(InhaberPlain);
            var EMail = Crypter.Encrypt("m.mustermann@musterfirma.de");

            var Brandfree = "N";
            var Brandfreehash = "c0ae2ea9f1e84767007fa5abc057212b";
            var Multishop = "N";
            var Multishophash = "c0ae2ea9f1e84767007fa5abc057212b";
            var TextSpinning = "N";
            var TextSpinningHash = "c0ae2ea9f1e84767007fa5abc057212b";
            var Katalogdaten = "N";
            var KatalogdatenHash = "c0ae2ea9f1e84767007fa5abc057212b";
            var EANVerwaltung = "N";
            var EANVerwaltungHash = "c0ae2ea9f1e84767007fa5abc057212b";
            var Benachrichtigung = "N";
            var BenachrichtigungHash = "c0ae2ea9f1e84767007fa5abc057212b";
            var Preisanpassung = "N";
            var PreisanpassungHash = "c0ae2ea9f1e84767007fa5abc057212b";
            var komBASSerial = Crypter.Encrypt("0000-0000-00000000-00000000-00000000-00000000");
            var Marktplace = "All";
            var MarktplaceHash = "6a45a20e0f6f4bc60806e2908094cbd2";

            var Startupplace = "N";
            var StartupplaceHash = "c0ae2ea9f1e84767007fa5abc057212b";
            var Trialplace = "N";
            var TrialplaceHash = "c0ae2ea9f1e84767007fa5abc057212b";

            var InactiveReasonPlain = "";
            var InactiveReason = Crypter.Encrypt("");

            var kSyncFailure = 0;
            var SyncFailure = string.Empty;

            var LicenceKey = string.Empty;

            var uLicence = GetULicence(licence);

            // The decrypted stored Active is what the early return below reports. On the server
            // path it is replaced by the server's answer.
            Active = Crypter.Decrypt(uLicence.Active);

            // As in CheckFullLicence, the counter stays 0 unless decrypting and parsing the stored
            // value succeeds.
            ExceptionUtils.DoCatched(
                () =>
                {
                    kSyncFailure = Convert.ToInt32(Crypter.Decrypt(uLicence.SyncFailure ?? Crypter.Encrypt("0")));
                }, false);

            // The decrypted key is what Key.validate receives below.
            LicenceKey = Crypter.Decrypt(uLicence.LicenceKey);

            // A recent validation means no network access and no write. The Checked flags are
            // still cleared before returning.
            if (!HaveToCheck(licence))
            {
                Log.Verbose("No need to validate licence");
                RemoveCheckings();
                return Active == "Y";
            }

            // When offline, only the failure counter changes. LastValidate is still stamped
            // further down, so the next attempt waits another 840 seconds.
            if (!IsOnline())
            {
                Log.Verbose("Licence server seems to be offline");

                SyncFailure = Crypter.Encrypt((++kSyncFailure).ToString());
                uLicence.SyncFailure = SyncFailure;
                licence.Update(uLicence);
                SetPruefsumme(licence);
            }
            else
            {
                var result = new Dictionary<string, string>();

                try
                {
                    if (result != null)
                    {
                        result = Key.validate(LicenceKey);

                        if (Key.success(result))
                        {
                            Log.Verbose("Successfully validated licence");

                            // The server decides whether the licence is active. ret becomes true
                            // only for "Y".
                            Active = Key.active(result) ? "Y" : "N";
                            if (Active == "Y")
                                ret = true;

                            // Each feature flag gets a plain "Y" or "N" for the row and also
                            // primes its static value and Checked flag. RemoveCheckings at the end
                            // clears those flags again, so later getters read the stored row.
                            if (Key.brandfree(result))
                            {
                                Brandfree = "Y";
                                isBrandfree = true;
                                isBrandfreeChecked = true;
                            }
                            else
                            {
                                Brandfree = "N";
                                isBrandfree = false;
                                isBrandfreeChecked = true;
                            }

                            if (Key.multishop(result))
                            {
                                Multishop = "Y";
                                isMultishop = true;
                                isMultishopChecked = true;
                            }
                            else
                            {
                                Multishop = "N";
                                isMultishop = false;
                                isMultishopChecked = true;
                            }

                            if (Key.textSpinning(result))
                            {
                                TextSpinning = "Y";
                                isTextSpinning = true;
                                isTextSpinningChecked = true;
                            }
                            else
                            {
                                TextSpinning = "N";
                                isTextSpinning = false;
                                isTextSpinningChecked = true;
                            }

                            if (Key.katalogdaten(result))
                            {
                                Katalogdaten = "Y";
                                isKatalogdaten = true;
                                isKatalogdatenChecked = true;
                            }
                            else
                            {
                                Katalogdaten = "N";
                                isKatalogdaten = false;
                                isKatalogdatenChecked = true;
                            }

                            if (Key.eanverwaltung(result))
                            {
                                EANVerwaltung = "Y";
                                isEanVerwaltung = true;
                                isEanVerwaltungChecked = true;
                            }
                            else
                            {
                                EANVerwaltung = "N";
                                isEanVerwaltung = false;
                                isEanVerwaltungChecked = true;
                            }

                            if (Key.benachrichtigung(result))
                            {
                                Benachrichtigung = "Y";
                                isBenachrichtigung = true;
                                isBenachrichtigungChecked = true;
                            }
                            else
                            {
                                Benachrichtigung = "N";
                                isBenachrichtigung = false;
                                isBenachrichtigungChecked = true;
                            }

                            if (Key.preisanpassung(result))
                            {
                                Preisanpassung = "Y";
                                isPreisanpassung = true;
                                isPreisanpassungChecked = true;
                            }
                            else
                            {
                                Preisanpassung = "N";
                                isPreisanpassung = false;
                                isPreisanpassungChecked = true;
                            }

                            // The serial and customer data arrive as plain strings. They are
                            // cached here and encrypted further down before storing.
                            var komBASSerialPlain = Key.getkomBASSerial(result);
                            getKomBasSerial = komBASSerialPlain;
                            getKomBasSerialChecked = true;
                            KdNrPlain = Key.getKdNr(result);
                            getKdNr = KdNrPlain;
                            getKdNrChecked = true;
                            getFirma = Key.getFirma(result);
                            getFirmaChecked = true;
                            InhaberPlain = Key.getInhaber(result);
                            getInhaber = InhaberPlain;
                            getInhaberChecked = true;
                            var EMailPlain = Key.getEMail(result);
                            getEMail = EMailPlain;
                            getEMailChecked = true;
                            var MarktplacePlain = Key.getMarketPlace(result);
                            // The raw server string is parsed here without the two name mappings
                            // that GetMarketplace applies, and the row stores this raw string. The
                            // Checked flag is cleared at the end, so later callers get the mapped
                            // value from the row.
                            getMarketPlace = (Marketplaces)TextUtils.CatchParseErrors(MarktplacePlain, name => Enum.Parse(typeof(Marketplaces), name), Marketplaces.Null);
                            getMarketPlaceChecked = true;

                            InactiveReasonPlain = Key.getInactiveReason(result);
                            getInactiveReason = InactiveReasonPlain;
                            getInactiveReasonChecked = true;

                            // Trial and Startup follow the state string. Any state other than
                            // these two leaves both "N".
                            var state = Key.state(result);
                            if (state == "Trial")
                            {
                                Trialplace = "Y";
                                isTrial = true;
                                isTrialChecked = true;
                            }
                            else
                            {
                                isTrial = false;
                                isTrialChecked = true;
                            }

                            if (state == "Startup")
                            {
                                Startupplace = "Y";
                                isStartup = true;
                                isStartupChecked = true;
                            }
                            else
                            {
                                isStartup = false;
                                isStartupChecked = true;
                            }

                            // From here the locals switch from plain text to encrypted form, which
                            // is what the getters decrypt.
                            Active = Crypter.Encrypt(Active);
                            KdNr = Crypter.Encrypt(KdNrPlain);
                            Firma = Crypter.Encrypt(getFirma);
                            Inhaber = Crypter.Encrypt(InhaberPlain);
                            EMail = Crypter.Encrypt(EMailPlain);
                            Brandfreehash = Crypter.Encrypt(Brandfree);
                            Multishophash = Crypter.Encrypt(Multishop);
                            TextSpinningHash = Crypter.Encrypt(TextSpinning);
                            komBASSerial = Crypter.Encrypt(komBASSerialPlain);
                            KatalogdatenHash = Crypter.Encrypt(Katalogdaten);
                            EANVerwaltungHash = Crypter.Encrypt(EANVerwaltung);
                            BenachrichtigungHash = Crypter.Encrypt(Benachrichtigung);
                            PreisanpassungHash = Crypter.Encrypt(Preisanpassung);

                            InactiveReason = Crypter.Encrypt(InactiveReasonPlain);

                            MarktplaceHash = Crypter.Encrypt(MarktplacePlain);

                            Trialplace = Crypter.Encrypt(Trialplace);
                            Startupplace = Crypter.Encrypt(Startupplace);

                            // LicenceKey, LastValidate and SyncFailure are left as they are in
                            // this block.
                            uLicence.Active = Active;
                            uLicence.KdNr = KdNr;
                            uLicence.Firma = Firma;
                            uLicence.Inhaber = Inhaber;
                            uLicence.EMail = EMail;
                            uLicence.Trial = Trialplace;
                            uLicence.Startup = Startupplace;
                            uLicence.Marktplace = MarktplaceHash;
                            uLicence.Brandfree = Brandfreehash;
                            uLicence.Multishop = Multishophash;
                            uLicence.TextSpinning = TextSpinningHash;
                            uLicence.komBASSerial = komBASSerial;
                            uLicence.Katalogdaten = KatalogdatenHash;
                            uLicence.EANVerwaltung = EANVerwaltungHash;
                            uLicence.Benachrichtigung = BenachrichtigungHash;
                            uLicence.Preisanpassung = PreisanpassungHash;
                            uLicence.InactiveReason = InactiveReason;

                            licence.Update(uLicence).Execute();
                            // The checksum is written right after the update, so the row is
                            // consistent again before the threshold and timestamp steps.
                            SetPruefsumme(licence);
                        }
                        else
                        {
                            // An unsuccessful answer counts as one failure, the same as being
                            // offline.
                            ret = false;

                            SyncFailure = Crypter.Encrypt((++kSyncFailure).ToString());
                            uLicence.SyncFailure = SyncFailure;
                            licence.Update(uLicence).Execute();
                            SetPruefsumme(licence);

                            Log.Error("Key is not valid.");
                        }
                    }
                    else
                    {
                        ret = false;

                        SyncFailure = Crypter.Encrypt((++kSyncFailure).ToString());
                        uLicence.SyncFailure = SyncFailure;
                        licence.Update(uLicence).Execute();
                        SetPruefsumme(licence);

                        Log.Error("Key is not valid.");
                    }
                }
                catch
                {
                    // Any exception from Key.validate or the Key accessors counts as one failure.
                    // It is not logged.
                    SyncFailure = Crypter.Encrypt((++kSyncFailure).ToString());
                    uLicence.SyncFailure = SyncFailure;
                    licence.Update(uLicence).Execute();
                    SetPruefsumme(licence);
                }
            }

            // Same threshold as in CheckFullLicence: at 32 the row's Active is replaced with the
            // fixed constant and rehashed, and the method returns false.
            if (kSyncFailure >= 32)
            {
                ret = false;
                uLicence.Active = "c0ae2ea9f1e84767007fa5abc057212b";
                licence.Update(uLicence).Execute();
                SetPruefsumme(licence);
            }

            if (kSyncFailure >= 32)
            {
                Log.Error("All licenceservers are offline (or got errors) for at least 2 hours.");
                Log.Error("draderel will now be deactivated.");
            }

            // Stamped after every outcome on the server path, success or failure, then rehashed
            // because LastValidate is part of the checksum.
            SetLastValidate(licence);
            SetPruefsumme(licence);

            // Also clears the Checked flags set above from the server answer.
            RemoveCheckings();
            return ret;
        }

        /// <summary>
        /// Decrypts Brandfree from the row on first use or after RemoveCheckings, then serves the
        /// static value; the getters below follow the same pattern. Only the exact decrypted string
        /// "Y" counts as true.
        /// </summary>
        public static bool IsBrandfree(DatabaseConnector licence)
        {
            if (!isBrandfreeChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).Brandfree);
                isBrandfreeChecked = true;
                isBrandfree = result == "Y";
            }
            return isBrandfree;
        }

        public static bool IsMultishop(DatabaseConnector licence)
        {
            if (!isMultishopChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).Multishop);
                isMultishopChecked = true;
                isMultishop = result == "Y";
            }
            return isMultishop;
        }

        public static bool IsTextSpinning(DatabaseConnector licence)
        {
            if (!isTextSpinningChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).TextSpinning);
                isTextSpinningChecked = true;
                isTextSpinning = result == "Y";
            }
            return isTextSpinning;
        }

        public static bool IsKatalogdaten(DatabaseConnector licence)
        {
            if (!isKatalogdatenChecked)
            {
                var result = GetULicence(licence);
                isKatalogdatenChecked = true;
                isKatalogdaten = Crypter.Decrypt(result.Katalogdaten) == "Y";
            }
            return isKatalogdaten;
        }

        public static bool IsEanVerwaltung(DatabaseConnector licence)
        {
            if (!isEanVerwaltungChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).EANVerwaltung);
                isEanVerwaltungChecked = true;
                isEanVerwaltung = result == "Y";
            }
            return isEanVerwaltung;
        }

        public static bool IsBenachrichtigung(DatabaseConnector licence)
        {
            if (!isBenachrichtigungChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).Benachrichtigung);
                isBenachrichtigungChecked = true;
                isBenachrichtigung = result == "Y";
            }
            return isBenachrichtigung;
        }

        public static bool IsPreisanpassung(DatabaseConnector licence)
        {
            if (!isPreisanpassungChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).Preisanpassung);
                isPreisanpassungChecked = true;
                isPreisanpassung = result == "Y";
            }
            return isPreisanpassung;
        }

        /// <summary>
        /// Returns the decrypted reason string unchanged, and an empty string when none was given.
        /// </summary>
        public static string GetInactiveReason(DatabaseConnector licence)
        {
            if (!getInactiveReasonChecked)
            {
                getInactiveReason = Crypter.Decrypt(GetULicence(licence).InactiveReason);
                getInactiveReasonChecked = true;
            }

            return getInactiveReason;
        }

        public static bool IsTrial(DatabaseConnector licence)
        {
            if (!isTrialChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).Trial);
                isTrialChecked = true;
                isTrial = result == "Y";
            }
            return isTrial;
        }

        public static bool IsStartup(DatabaseConnector licence)
        {
            if (!isStartupChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).Startup);
                isStartupChecked = true;
                isStartup = result == "Y";
            }
            return isStartup;
        }

        /// <summary>
        /// Turns the stored marketplace name into the enum value and caches it like the flags.
        /// </summary>
        public static Marketplaces GetMarketplace(DatabaseConnector licence)
        {
            if (!getMarketPlaceChecked)
            {
                var ULicence = GetULicence(licence);

                var value = Crypter.Decrypt(ULicence.Marktplace);

                // Two stored names are replaced by the enum member names shown before parsing.
                // They are compared after trimming and lower-casing, so case and surrounding
                // spaces don't matter for these two.
                if (value.Trim().ToLower().Equals("allyouneed"))
                    value = "MeinPaket";
                if (value.Trim().ToLower().Equals("real"))
                    value = "Hitmeister";

                // Enum.Parse without an ignoreCase argument is case-sensitive, so other names must
                // match the member's casing exactly. Marketplaces.Null is passed as the fallback
                // for values the parser rejects.
                getMarketPlace = (Marketplaces)TextUtils.CatchParseErrors(value, name => Enum.Parse(typeof(Marketplaces), name), Marketplaces.Null);
                getMarketPlaceChecked = true;
            }
            return getMarketPlace;
        }

        public static string GetKomBasSerial(DatabaseConnector licence)
        {
            if (!getKomBasSerialChecked)
            {
                var komBASSerialHash = GetULicence(licence).komBASSerial;
                getKomBasSerial = Crypter.Decrypt(komBASSerialHash);
                getKomBasSerialChecked = true;
            }
            return getKomBasSerial;
        }

        public static string GetKdNr(DatabaseConnector licence)
        {
            if (!getKdNrChecked)
            {
                getKdNr = Crypter.Decrypt(GetULicence(licence).KdNr);
                getKdNrChecked = true;
            }
            return getKdNr;
        }

        public static string GetFirma(DatabaseConnector licence)
        {
            if (!getFirmaChecked)
            {
                getFirma = Crypter.Decrypt(GetULicence(licence).Firma);
                getFirmaChecked = true;
            }
            return getFirma;
        }

        public static string GetInhaber(DatabaseConnector licence)
        {
            if (!getInhaberChecked)
            {
                getInhaber = Crypter.Decrypt(GetULicence(licence).Inhaber);
                getInhaberChecked = true;
            }
            return getInhaber;
        }

        public static string GetEMail(DatabaseConnector licence)
        {
            if (!getEMailChecked)
            {
                getEMail = Crypter.Decrypt(GetULicence(licence).EMail);
                getEMailChecked = true;
            }
            return getEMail;
        }

        public static bool IsActive(DatabaseConnector licence)
        {
            if (!isActiveChecked)
            {
                var result = Crypter.Decrypt(GetULicence(licence).Active);
                isActiveChecked = true;
                isActive = result == "Y";
            }
            return isActive;
        }

        /// <summary>
        /// Not cached beyond the row cache: the key is decrypted on every call.
        /// </summary>
        public static string GetLicence(DatabaseConnector licence)
        {
            return Crypter.Decrypt(GetULicence(licence).LicenceKey);
        }

        /// <summary>
        /// Returns the shared cached row object and reloads it from the licence table when it is
        /// missing or older than a minute. Every method here changes and updates this same
        /// instance, which is why SetPruefsumme hashes values a caller set just before.
        /// </summary>
        private static ULicence GetULicence(DatabaseConnector licence)
        {
            // The lock makes sure only one thread checks and refills the cache at a time.
            lock (uLicenceCache)
            {
                if (uLicenceCache.LifeTime > DateTime.Now && uLicenceCache.ULicence != null)
                {
                    return uLicenceCache.ULicence;
                }

                // Only the first row the select returns is used as the licence row.
                uLicenceCache.ULicence = licence.Select<ULicence>().ExecuteFirst();
                // Example: a reload at time t serves the same object until t plus 60 seconds, then
                // the next call queries again.
                uLicenceCache.LifeTime = DateTime.Now.AddMinutes(1);
            }
            return uLicenceCache.ULicence;
        }

        /// <summary>
        /// Appends the HTML branding after two line breaks unless the licence is brandfree or the
        /// language has no entry. Example: "Tisch" for Deutsch becomes "Tisch&lt;br /&gt;&lt;br
        /// /&gt;" followed by the German div.
        /// </summary>
        public static string PrepareCommentHtml(DatabaseConnector licence, string description, Sprache language)
        {
            if (IsBrandfree(licence)) return description;
            if (!BrandingHtmlLanguages.ContainsKey(language)) return description;

            return $"{description}<br /><br />{BrandingHtmlLanguages[language]}";
        }

        /// <summary>
        /// Plain variant that joins the description and the branding text with " - ". Brandfree
        /// licences and missing languages return the description unchanged.
        /// </summary>
        public static string PrepareCommentPlain(DatabaseConnector licence, string description, Sprache language)
        {
            if (IsBrandfree(licence)) return description;
            if (!BrandingPlainLanguages.ContainsKey(language)) return description;

            return $"{description} - {BrandingPlainLanguages[language]}";
        }
    }
}
