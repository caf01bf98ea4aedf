/*
 * Holds one shop's configuration as typed properties over the key/value store inherited from
 * SettingsBase. Nearly every property reads under a string key through GetBoolSetting, GetSetting,
 * GetIntSetting, GetDoubleSetting, GetEnumSetting, GetDateTimeSettings or GetListSetting, and
 * writes back through SetSetting, SetListSetting or SetMapping. Most setters first ask IsAllowed()
 * and quietly drop the write when it answers false; the timestamps, counters, payment flags and
 * list settings are written without that check. Instances are filled through SetData, either from
 * the database by the static Load and Update methods or from another instance's mappings in
 * GetCopy. A few properties cache derived objects or tie keys together, so the order of writes and
 * the lifetime of an instance matter.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Settings.Access;
using Draderel.Utils;

#endregion

namespace Draderel.Common.Settings
{
    /// <summary>
    /// Holds no storage of its own apart from ShopName and three private cache properties. Every
    /// other value lives in the inherited store under the exact key string written in its accessor,
    /// so renaming a property is harmless but changing a key string points the property at a
    /// different entry.
    /// </summary>
    public class ShopSettings : SettingsBase
    {
        /// <summary>
        /// Builds a second instance by passing GetMappingsCopy() to a new object's SetData.
        /// ShopName and the three caches are not carried over: the copy starts with a null ShopName
        /// and rebuilds JtlAccess, Access and JTLWorkflowAssemblyPath on its first read of each.
        /// </summary>
        public ShopSettings GetCopy()
        {
            var output = new ShopSettings();
            output.SetData(GetMappingsCopy());

            return output;
        }

        public bool RemoveTransparency
        {
            // Passes true as the fallback argument, unlike most flags here, which pass none. The
            // setter skips the IsAllowed() check, so this flag can change where the guarded
            // settings below refuse.
            get { return GetBoolSetting("RemoveTransparency", true); }
            set { SetSetting("RemoveTransparency", value); }
        }

        public bool SyncKategorien
        {
            get { return GetBoolSetting("SyncKategorien"); }
            set
            {
                // This guard recurs in most setters of the class. When IsAllowed() answers false,
                // the assignment returns without storing anything and without an error, so the
                // caller can't tell that the write was dropped. If that matters, read the property
                // back after assigning it.
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("SyncKategorien", value);
            }
        }

        public bool SyncArtikel
        {
            get { return GetBoolSetting("SyncArtikel"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("SyncArtikel", value);
            }
        }

        public bool SyncBestellungen
        {
            get { return GetBoolSetting("SyncBestellungen"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("SyncBestellungen", value);
            }
        }

        public bool UseMarketplaceOrderId
        {
            get { return GetBoolSetting("UseMarketplaceOrderId"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseMarketplaceOrderId", value);
            }
        }

        public UseMarketplaceOrderIdStrategyEnum UseMarketplaceOrderIdStrategy
        {
            // GetEnumSetting gets no fallback argument, so an unset key reads as whatever
            // GetEnumSetting yields on its own. The setter hands the enum value itself to
            // SetSetting, the same way every enum property in this class is stored.
            get { return GetEnumSetting<UseMarketplaceOrderIdStrategyEnum>("UseMarketplaceOrderIdStrategy"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseMarketplaceOrderIdStrategy", value);
            }
        }

        public bool UseMarketplaceCustomerId
        {
            // Passes true as the fallback, while its neighbour UseMarketplaceOrderId passes none,
            // so an unset store gives the two flags opposite values.
            get { return GetBoolSetting("UseMarketplaceCustomerId", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseMarketplaceCustomerId", value);
            }
        }

        public bool NoHtml
        {
            get { return GetBoolSetting("NoHtml"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoHtml", value);
            }
        }

        public bool ShopAktiv
        {
            get { return GetBoolSetting("ShopAktiv"); }
            // Written without the IsAllowed() check, unlike the Sync* and marketplace flags above
            // it.
            set { SetSetting("ShopAktiv", value); }
        }

        /// <summary>
        /// A plain auto-property held only on this instance and never sent to the store. GetCopy,
        /// Load and Update don't fill it, so it stays null until a caller assigns it, and it is
        /// lost whenever settings are reloaded or copied.
        /// </summary>
        public string ShopName { get; set; }

        public BestellungArtEnum BestellungArt
        {
            // Read through GetEnumSetting with no fallback. Its members are in BestellungArtEnum,
            // nested further down in this class.
            get { return GetEnumSetting<BestellungArtEnum>("BestellungArt"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BestellungArt", value);
            }
        }

        public bool TextSpinning
        {
            get { return GetBoolSetting("TextSpinning"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("TextSpinning", value);
            }
        }

        public bool Katalogdaten
        {
            get { return false; }
            set { SetSetting("Katalogdaten", value); }
        }

        public bool PortalWizard
        {
            get { return GetBoolSetting("PortalWizard"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PortalWizard", value);
            }
        }

        /// <summary>
        /// From here to PaymentSofortueberweisung, each Payment* flag passes no fallback and writes
        /// without IsAllowed(). In this run only PayPalEmail has a guarded setter.
        /// </summary>
        public bool PaymentCreditCard
        {
            get { return GetBoolSetting("PaymentCreditCard"); }
            set { SetSetting("PaymentCreditCard", value); }
        }

        public bool PaymentWireTransfer
        {
            get { return GetBoolSetting("PaymentWireTransfer"); }
            set { SetSetting("PaymentWireTransfer", value); }
        }

        public bool PaymentCashOnDelivery
        {
            get { return GetBoolSetting("PaymentCashOnDelivery"); }
            set { SetSetting("PaymentCashOnDelivery", value); }
        }

        public bool PaymentCash
        {
            get { return GetBoolSetting("PaymentCash"); }
            set { SetSetting("PaymentCash", value); }
        }

        public bool PaymentEscrow
        {
            get { return GetBoolSetting("PaymentEscrow"); }
            set { SetSetting("PaymentEscrow", value); }
        }

        public bool PaymentSeeDescription
        {
            get { return GetBoolSetting("PaymentSeeDescription"); }
            set { SetSetting("PaymentSeeDescription", value); }
        }

        public bool PaymentClickAndBuy
        {
            get { return GetBoolSetting("PaymentClickAndBuy"); }
            set { SetSetting("PaymentClickAndBuy", value); }
        }

        public bool PaymentPayPal
        {
            get { return GetBoolSetting("PaymentPayPal"); }
            set { SetSetting("PaymentPayPal", value); }
        }

        /// <summary>
        /// A plain string setting with no fallback and without the extra flag that the
        /// credential-style keys below pass. Its setter is guarded, unlike the Payment* flags
        /// around it.
        /// </summary>
        public string PayPalEmail
        {
            get { return GetSetting("PayPalEmail"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PayPalEmail", value);
            }
        }

        public bool PaymentMoneyBookers
        {
            get { return GetBoolSetting("PaymentMoneyBookers"); }
            set { SetSetting("PaymentMoneyBookers", value); }
        }

        public bool PaymentMoneyBookersEscrow
        {
            get { return GetBoolSetting("PaymentMoneyBookersEscrow"); }
            set { SetSetting("PaymentMoneyBookersEscrow", value); }
        }

        public bool PaymentInvoice
        {
            get { return GetBoolSetting("PaymentInvoice"); }
            set { SetSetting("PaymentInvoice", value); }
        }

        public bool PaymentBillSafe
        {
            get { return GetBoolSetting("PaymentBillSafe"); }
            set { SetSetting("PaymentBillSafe", value); }
        }

        public bool PaymentSofortueberweisung
        {
            get { return GetBoolSetting("PaymentSofortueberweisung"); }
            set { SetSetting("PaymentSofortueberweisung", value); }
        }

        public bool GoogelTranslatorActive
        {
            get { return GetBoolSetting("GoogelTranslatorActive"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("GoogelTranslatorActive", value);
            }
        }

        public string GoogelTranslatorKey
        {
            // Both the read and the write pass an extra true argument. IcecatFullUsername,
            // IcecatFullPassword, BenachrichtigungEMailMailLogin and BenachrichtigungEMailMailPass
            // use the same pairing, and each key passes the flag on both its get and its set. Keep
            // the two sides matched when adding a key of this kind.
            get { return GetSetting("GoogelTranslatorKey", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("GoogelTranslatorKey", value, true);
            }
        }

        /// <summary>
        /// DeepLAutomaticActive depends on this flag in two ways: its getter ANDs with it, and its
        /// setter can switch it on.
        /// </summary>
        public bool DeepLActive
        {
            get
            {
                return GetBoolSetting("DeepLActive");
            }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DeepLActive", value);
            }
        }

        public bool DeepLAutomaticActive
        {
            // Reads true only when DeepLActive and the stored DeepLAutomaticActive key are both
            // true. Example: with DeepLActive false and the stored key true, the property reads
            // false, even though true is what was stored.
            get { return DeepLActive && GetBoolSetting("DeepLAutomaticActive"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                // Turning the automatic mode on first switches DeepLActive on through that
                // property's own guarded setter, so that the AND in the getter can become true.
                // Turning it off leaves DeepLActive as it was, so only the automatic part is
                // disabled.
                if (value)
                {
                    DeepLActive = value;
                }

                SetSetting("DeepLAutomaticActive", value);
            }
        }

        public DateTime DeepLSuppressedUntil
        {
            // The fallback is computed on every read. An unset key therefore yields a moment one
            // month before the current time, not a fixed value, and two reads of an unset key a
            // second apart return different values.
            get { return GetDateTimeSettings("DeepLSuppressedUntil", DateTime.Now.AddMonths(-1)); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DeepLSuppressedUntil", value);
            }
        }

        public bool EanVerwaltungActive
        {
            get { return GetBoolSetting("EanVerwaltungActive"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("EanVerwaltungActive", value);
            }
        }

        // ReSharper disable once InconsistentNaming
        public string IcecatFullUsername
        {
            // This username and the password below use the same extra true argument on both read
            // and write as GoogelTranslatorKey.
            get { return GetSetting("IcecatFullUsername", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("IcecatFullUsername", value, true);
            }
        }

        // ReSharper disable once InconsistentNaming
        public string IcecatFullPassword
        {
            // Stored with the same extra true argument as IcecatFullUsername. The two keys are
            // independent, so setting one never touches the other.
            get { return GetSetting("IcecatFullPassword", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("IcecatFullPassword", value, true);
            }
        }

        // ReSharper disable once InconsistentNaming
        public string IcecatPreferedLanguage
        {
            get { return GetSetting("IcecatPreferedLanguage"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("IcecatPreferedLanguage", value);
            }
        }

        /// <summary>
        /// The single stored interval behind IcecatUpdateIntervall, OpenEanUpdateIntervall,
        /// CodecheckUpdateIntervall and UnicornEanUpdateIntervall. None of the four has a key of
        /// its own, so changing this value changes all four at once. It is kept as a string, so
        /// parsing is left to its readers.
        /// </summary>
        public string KatalogdatenUpdateIntervall
        {
            get { return GetSetting("KatalogdatenUpdateIntervall"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("KatalogdatenUpdateIntervall", value);
            }
        }

        public string IcecatUpdateIntervall
        {
            // A read-only alias of KatalogdatenUpdateIntervall with no setter. Assign the shared
            // property to change it.
            get { return KatalogdatenUpdateIntervall; }
        }

        /// <summary>
        /// Each source keeps its own last-check key (IcecatLastCheck, OpenEanLastCheck,
        /// CodecheckLastCheck, UnicornEanLastCheck) even though they share one interval. All four
        /// are strings written without IsAllowed(), so the text format belongs to the callers.
        /// </summary>
        public string IcecatLastCheck
        {
            get { return GetSetting("IcecatLastCheck"); }
            set { SetSetting("IcecatLastCheck", value); }
        }

        public string OpenEanUpdateIntervall
        {
            // The same shared interval as IcecatUpdateIntervall. There is no separate OpenEan key.
            get { return KatalogdatenUpdateIntervall; }
        }

        public string CodecheckUpdateIntervall
        {
            // The same shared interval again. A Codecheck-specific value can't be stored through
            // this class.
            get { return KatalogdatenUpdateIntervall; }
        }

        public string OpenEanLastCheck
        {
            get { return GetSetting("OpenEanLastCheck"); }
            set { SetSetting("OpenEanLastCheck", value); }
        }

        public string CodecheckLastCheck
        {
            get { return GetSetting("CodecheckLastCheck"); }
            set { SetSetting("CodecheckLastCheck", value); }
        }

        /// <summary>
        /// An unguarded string setting. Unlike the *LastCheck keys, it has no interval alias next
        /// to it.
        /// </summary>
        public string EanPortalLastUpload
        {
            get { return GetSetting("EanPortalLastUpload"); }
            set { SetSetting("EanPortalLastUpload", value); }
        }

        public string UnicornEanUpdateIntervall
        {
            // The fourth alias of KatalogdatenUpdateIntervall. It pairs with the separate
            // UnicornEanLastCheck key below.
            get { return KatalogdatenUpdateIntervall; }
        }

        public string UnicornEanLastCheck
        {
            get { return GetSetting("UnicornEanLastCheck"); }
            set { SetSetting("UnicornEanLastCheck", value); }
        }

        public bool BenachrichtigungActive
        {
            get { return GetBoolSetting("BenachrichtigungActive"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                // Switching the flag on stamps BenachrichtigungActiveSince with the current time
                // before the flag itself is stored. Switching it off leaves the stamp as it is, so
                // the stamp records the latest switch-on even while the flag is off. Assigning
                // true again while the flag is already true moves the stamp forward to the new
                // time.
                if (value)
                {
                    BenachrichtigungActiveSince = DateTime.Now;
                }

                SetSetting("BenachrichtigungActive", value);
            }
        }

        public DateTime BenachrichtigungActiveSince
        {
            // An unset stamp reads as one month before the moment of the read, recomputed on each
            // read. It only becomes fixed once BenachrichtigungActive is switched on or this
            // property is assigned.
            get { return GetDateTimeSettings("BenachrichtigungActiveSince", DateTime.Now.AddMonths(-1)); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungActiveSince", value);
            }
        }

        /// <summary>
        /// Chooses the SMS channel. The sender and API key it goes with are the two string settings
        /// that follow, each under its own guard.
        /// </summary>
        public bool BenachrichtigungUseSms
        {
            get
            {
                return GetBoolSetting("BenachrichtigungUseSms");
            }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungUseSms", value);
            }
        }

        // ReSharper disable once InconsistentNaming
        public string BenachrichtigungSmsAbsender
        {
            get { return GetSetting("BenachrichtigungSmsAbsender"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungSmsAbsender", value);
            }
        }

        public string SMSTradeApiKey
        {
            get { return GetSetting("SMSTradeApiKey"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("SMSTradeApiKey", value);
            }
        }

        /// <summary>
        /// Unlike the other Benachrichtigung settings around it, this flag's setter has no
        /// IsAllowed() check.
        /// </summary>
        public bool BenachrichtigungUseEMail
        {
            get { return GetBoolSetting("BenachrichtigungUseEMail"); }
            set { SetSetting("BenachrichtigungUseEMail", value); }
        }

        public string BenachrichtigungEMailMessagePlain
        {
            get { return GetSetting("BenachrichtigungEMailMessagePlain"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailMessagePlain", value);
            }
        }

        public string BenachrichtigungEMailMessageHtml
        {
            get { return GetSetting("BenachrichtigungEMailMessageHtml"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailMessageHtml", value);
            }
        }
        /// <summary>
        /// Stored separately from the plain and HTML message texts above. Both texts persist
        /// whatever this flag says, and switching the flag never clears either of them.
        /// </summary>
        public bool BenachrichtigungEMailUseHtml
        {
            get { return GetBoolSetting("BenachrichtigungEMailUseHtml"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailUseHtml", value);
            }
        }

        public string BenachrichtigungEMailMessageSubject
        {
            get { return GetSetting("BenachrichtigungEMailMessageSubject"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailMessageSubject", value);
            }
        }

        public string BenachrichtigungEMailFrom
        {
            get { return GetSetting("BenachrichtigungEMailFrom"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailFrom", value);
            }
        }

        public string BenachrichtigungEMailMailServer
        {
            get { return GetSetting("BenachrichtigungEMailMailServer"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailMailServer", value);
            }
        }

        public long BenachrichtigungEMailMailPort
        {
            // Read through GetIntSetting with no fallback and exposed as long. No range check is
            // done here, so any long value goes straight to SetSetting.
            get { return GetIntSetting("BenachrichtigungEMailMailPort"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailMailPort", value);
            }
        }

        public string BenachrichtigungEMailMailLogin
        {
            // Login and password both pass the extra true argument on read and write, like
            // GoogelTranslatorKey. The server, port and sender keys above them don't.
            get { return GetSetting("BenachrichtigungEMailMailLogin", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailMailLogin", value, true);
            }
        }

        public string BenachrichtigungEMailMailPass
        {
            get { return GetSetting("BenachrichtigungEMailMailPass", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BenachrichtigungEMailMailPass", value, true);
            }
        }

        public bool AdressvalidiererActive
        {
            get { return GetBoolSetting("AdressvalidiererActive"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("AdressvalidiererActive", value);
            }
        }

        /// <summary>
        /// This flag's setter is guarded, while its companion CurrencyConverterLastActualisation
        /// below is written freely.
        /// </summary>
        public bool CurrencyConverterActive
        {
            get { return GetBoolSetting("CurrencyConverterActive"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("CurrencyConverterActive", value);
            }
        }

        /// <summary>
        /// An unguarded string. Its text format is decided by whoever writes it.
        /// </summary>
        public string CurrencyConverterLastActualisation
        {
            get { return GetSetting("CurrencyConverterLastActualisation"); }
            set { SetSetting("CurrencyConverterLastActualisation", value); }
        }

        public bool UsePlayground
        {
            get { return GetBoolSetting("UsePlayground"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UsePlayground", value);
            }
        }

        public bool SearchNewArtikel
        {
            // Passes true as the fallback and writes without IsAllowed(). Its partner timestamp
            // LastSearchNewArtikel is further down.
            get { return GetBoolSetting("SearchNewArtikel", true); }
            set { SetSetting("SearchNewArtikel", value); }
        }

        public long BestellungZeitraum
        {
            // Passes 31 as the fallback, so an unset key reads as 31 and not as whatever
            // GetIntSetting returns without one.
            get { return GetIntSetting("BestellungZeitraum", 31); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("BestellungZeitraum", value);
            }
        }

        public long ShopPriorität
        {
            // The key string contains a non-ASCII letter and is matched exactly as written. A
            // spelling without the umlaut would name a different key.
            get { return GetIntSetting("ShopPriorität"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("ShopPriorität", value);
            }
        }

        public long LanguageId
        {
            // Also written by the Language setter, which stores LanguageId and LanguageName
            // together under a single IsAllowed() check.
            get { return GetIntSetting("LanguageId"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LanguageId", value);
            }
        }

        public string LanguageName
        {
            get { return GetSetting("LanguageName"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LanguageName", value);
            }
        }

        public string CrosssellingTitle
        {
            get { return GetSetting("CrosssellingTitle"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("CrosssellingTitle", value);
            }
        }

        public string FallbackPortalId
        {
            get { return GetSetting("FallbackPortalId"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("FallbackPortalId", value);
            }
        }

        public long ArtikelSyncCooldown
        {
            get { return GetIntSetting("ArtikelSyncCooldown"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("ArtikelSyncCooldown", value);
            }
        }

        /// <summary>
        /// The three weight flags use different fallbacks. ShowWeight and SetWeightMinimum100Gramm
        /// pass true, while ClearWeight passes none, so on an unset store the first and third read
        /// true.
        /// </summary>
        public bool LogisticanShowWeight
        {
            get { return GetBoolSetting("LogisticanShowWeight", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanShowWeight", value);
            }
        }

        public bool LogisticanClearWeight
        {
            get { return GetBoolSetting("LogisticanClearWeight"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanClearWeight", value);
            }
        }

        public bool LogisticanSetWeightMinimum100Gramm
        {
            get { return GetBoolSetting("LogisticanSetWeightMinimum100Gramm", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanSetWeightMinimum100Gramm", value);
            }
        }

        public long WawiUser
        {
            get { return GetIntSetting("WawiUser"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("WawiUser", value);
            }
        }

        public long RootKategorie
        {
            // Written without IsAllowed(), unlike the Kundengruppe and user ids around it.
            get { return GetIntSetting("RootKategorie"); }
            set { SetSetting("RootKategorie", value); }
        }

        public long PreisAusKundengruppe
        {
            // Passes -1 as the fallback rather than 0, as NeukundenKundengruppe and
            // ShopInsteadOfTrigger also do. An unset key (-1) can therefore be told apart from a
            // stored 0.
            get { return GetIntSetting("PreisAusKundengruppe", -1); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PreisAusKundengruppe", value);
            }
        }

        public long OrderColor
        {
            get { return GetIntSetting("OrderColor", 16776960); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("OrderColor", value);
            }
        }

        public long MaximumStock
        {
            get { return GetIntSetting("MaximumStock", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("MaximumStock", value);
            }
        }

        public long NoStockPolicyDefaultStock
        {
            // Passes 10 as the fallback, so an unset key reads as 10. MaximumStock above passes 0
            // explicitly.
            get { return GetIntSetting("NoStockPolicyDefaultStock", 10); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoStockPolicyDefaultStock", value);
            }
        }

        public long NeukundenKundengruppe
        {
            get { return GetIntSetting("NeukundenKundengruppe", -1); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NeukundenKundengruppe", value);
            }
        }

        public LogisticanPickupEnum LogisticanPickup
        {
            // Read through GetEnumSetting with no fallback. The weekday flags that follow are
            // separate keys, and nothing here ties them to the chosen LogisticanPickupEnum value.
            get { return GetEnumSetting<LogisticanPickupEnum>("LogisticanPickup"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanPickup", value);
            }
        }

        /// <summary>
        /// Six weekday flags follow, Monday through Saturday, each under its own guarded key with
        /// no fallback. No Sunday key exists in this class.
        /// </summary>
        public bool LogisticanPickupNextMonday
        {
            get { return GetBoolSetting("LogisticanPickupNextMonday"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanPickupNextMonday", value);
            }
        }

        public bool LogisticanPickupNextTuesday
        {
            get { return GetBoolSetting("LogisticanPickupNextTuesday"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanPickupNextTuesday", value);
            }
        }

        public bool LogisticanPickupNextWednesday
        {
            get { return GetBoolSetting("LogisticanPickupNextWednesday"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanPickupNextWednesday", value);
            }
        }

        public bool LogisticanPickupNextThursday
        {
            get { return GetBoolSetting("LogisticanPickupNextThursday"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanPickupNextThursday", value);
            }
        }

        public bool LogisticanPickupNextFriday
        {
            get { return GetBoolSetting("LogisticanPickupNextFriday"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanPickupNextFriday", value);
            }
        }

        public bool LogisticanPickupNextSaturday
        {
            get { return GetBoolSetting("LogisticanPickupNextSaturday"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanPickupNextSaturday", value);
            }
        }

        public List<long> LogisticanAllowedVersandart
        {
            // Cast<long>() unboxes each stored element, so every element must be a boxed long: a
            // boxed int or a string throws InvalidCastException on read. Each read returns a new
            // List, so adding to it changes nothing stored until the whole list is assigned back.
            get { return GetListSetting("LogisticanAllowedVersandart").Cast<long>().ToList(); }
            // A null value throws ArgumentNullException from Cast before anything is stored. This
            // setter and the three list setters after it skip IsAllowed().
            set { SetListSetting("LogisticanAllowedVersandart", value.Cast<object>().ToList()); }
        }

        public List<string> LogisticanAllowedLogistiker
        {
            // Each stored element must be a string or null, or Cast<string>() throws on read. The
            // returned list is a fresh copy of the element references.
            get { return GetListSetting("LogisticanAllowedLogistiker").Cast<string>().ToList(); }
            set { SetListSetting("LogisticanAllowedLogistiker", value.Cast<object>().ToList()); }
        }

        public List<Interface.Paket> LogisticanParcel
        {
            // The elements must be Interface.Paket instances. As with the other list settings,
            // edit a read copy and assign it back.
            get { return GetListSetting("LogisticanParcel").Cast<Interface.Paket>().ToList(); }
            set { SetListSetting("LogisticanParcel", value.Cast<object>().ToList()); }
        }

        public List<Interface.Sprache> DisallowedLanguages
        {
            // The elements are cast to Interface.Sprache, the same type the Language property
            // builds, but the two are stored under unrelated keys.
            get { return GetListSetting("DisallowedLanguages").Cast<Interface.Sprache>().ToList(); }
            set { SetListSetting("DisallowedLanguages", value.Cast<object>().ToList()); }
        }

        public bool LogisticanUseDefaultPrinter
        {
            // Passes false explicitly, and both this flag and LogisticanPrinter below write
            // without IsAllowed().
            get { return GetBoolSetting("LogisticanUseDefaultPrinter", false); }
            set { SetSetting("LogisticanUseDefaultPrinter", value); }
        }

        public string LogisticanPrinter
        {
            get { return GetSetting("LogisticanPrinter"); }
            set { SetSetting("LogisticanPrinter", value); }
        }

        /// <summary>
        /// Guarded, unlike the two printer settings just above it.
        /// </summary>
        public bool LogisticanConsiderWorkstation
        {
            get { return GetBoolSetting("LogisticanConsiderWorkstation"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LogisticanConsiderWorkstation", value);
            }
        }

        public DateTime ApiQuotaCooldown
        {
            // No fallback is passed, so an unset key reads as whatever GetDateTimeSettings returns
            // without one. ApiQuotaRestore below reads and writes this same key.
            get { return GetDateTimeSettings("ApiQuotaCooldown"); }
            set { SetSetting("ApiQuotaCooldown", value); }
        }

        public DateTime? ApiQuotaRestore
        {
            // A nullable view of the ApiQuotaCooldown key, not a key of its own. Assigning either
            // property overwrites the other, and assigning null here passes null to SetSetting
            // under that shared key.
            get { return GetDateTimeSettingsNullable("ApiQuotaCooldown"); }
            set { SetSetting("ApiQuotaCooldown", value); }
        }

        public long ApiUploadRequestCount
        {
            // The request count and the free quota below both fall back to 0 and write without
            // IsAllowed(). This class never compares them.
            get { return GetIntSetting("ApiUploadRequestCount", 0); }
            set { SetSetting("ApiUploadRequestCount", value); }
        }

        public long ApiUploadRequestFreeQuota
        {
            get { return GetIntSetting("ApiUploadRequestFreeQuota", 0); }
            set { SetSetting("ApiUploadRequestFreeQuota", value); }
        }

        public bool UseZahlungsartFromMarketplace
        {
            // Passes true as the fallback and is guarded. ZahlungsartNichtAendern and Zahlungsart
            // further down are separate keys.
            get { return GetBoolSetting("UseZahlungsartFromMarketplace", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseZahlungsartFromMarketplace", value);
            }
        }

        public DateTime LastUpdateSync
        {
            // An unset value reads as six months before the moment of the read, recomputed each
            // time. This stamp and the other Last* stamps below are written without IsAllowed().
            get { return GetDateTimeSettings("LastUpdateSync", DateTime.Now.AddMonths(-6)); }
            set { SetSetting("LastUpdateSync", value); }
        }

        public DateTime LastGetOrderSync
        {
            // Shares the six-month fallback with LastUpdateSync but lives under its own key, so
            // the two stamps advance independently.
            get { return GetDateTimeSettings("LastGetOrderSync", DateTime.Now.AddMonths(-6)); }
            set { SetSetting("LastGetOrderSync", value); }
        }

        public DateTime LastSearchNewArtikel
        {
            // Falls back to seven days before the read, a much shorter window than the sync stamps
            // above.
            get { return GetDateTimeSettings("LastSearchNewArtikel", DateTime.Now.AddDays(-7)); }
            set { SetSetting("LastSearchNewArtikel", value); }
        }

        public DateTime LastPurged
        {
            // Falls back to five days before the read, recomputed each time like the other stamps.
            get { return GetDateTimeSettings("LastPurged", DateTime.Now.AddDays(-5)); }
            set { SetSetting("LastPurged", value); }
        }

        public DateTime Created
        {
            // Guarded, unlike the Last* stamps. An unset value reads as one month before the read,
            // so an unset Created drifts forward with the clock.
            get { return GetDateTimeSettings("Created", DateTime.Now.AddMonths(-1)); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("Created", value);
            }
        }

        public bool DetectGhosts
        {
            // Passes false explicitly and writes without IsAllowed().
            get { return GetBoolSetting("DetectGhosts", false); }
            set { SetSetting("DetectGhosts", value); }
        }

        public bool ForceEmulatedVakos
        {
            // The RemoveShopFromFather setter reads this flag, and can only store true while this
            // reads true.
            get { return GetBoolSetting("ForceEmulatedVakos", false); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("ForceEmulatedVakos", value);
            }
        }

        public bool UseUpcInsteadEan
        {
            get { return GetBoolSetting("UseUpcInsteadEan"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseUpcInsteadEan", value);
            }
        }

        /// <summary>
        /// Only an on/off flag. The feedback details live in the separate Feedback mapping that
        /// FeedbackSettings reads.
        /// </summary>
        public bool FeedbackEnabled
        {
            get { return GetBoolSetting("FeedbackEnabled"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("FeedbackEnabled", value);
            }
        }

        /// <summary>
        /// Builds a new FeedbackSettings from the Feedback mapping on every read and keeps no
        /// reference to it. Unlike JtlAccess and Access it is not cached, and there is no setter.
        /// </summary>
        public FeedbackSettings FeedbackSettings
        {
            get
            {
                var feedbackSettings = new FeedbackSettings();
                feedbackSettings.SetData(GetMapping("Feedback"));

                return feedbackSettings;
            }
        }

        public Dictionary<string, string> VakoNameMapping
        {
            // Returns GetMapping's result for this key directly, with no setter in this class.
            // Whether edits to the returned dictionary reach the store depends on GetMapping.
            get { return GetMapping("VakoNameMapping"); }
        }

        public bool AppendEmulatedVakoNames
        {
            get { return GetBoolSetting("AppendEmulatedVakoNames"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("AppendEmulatedVakoNames", value);
            }
        }

        public bool ForceSerial
        {
            get { return GetBoolSetting("ForceSerial"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("ForceSerial", value);
            }
        }

        /// <summary>
        /// Like VakoNameMapping, this is read-only here and handed out straight from GetMapping.
        /// </summary>
        public Dictionary<string, string> AttributMapping
        {
            get { return GetMapping("AttributMapping"); }
        }

        public bool InheritAttributeToParent
        {
            // Passes true as the fallback, while the neighbouring Vako flags pass false or none.
            // NoVakoChildListingDescAdd below also passes true.
            get { return GetBoolSetting("InheritAttributeToParent", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("InheritAttributeToParent", value);
            }
        }

        public bool NoVakoChildListing
        {
            get { return GetBoolSetting("NoVakoChildListing", false); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoVakoChildListing", value);
            }
        }

        public bool NoVakoChildListingDescAdd
        {
            get { return GetBoolSetting("NoVakoChildListingDescAdd", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoVakoChildListingDescAdd", value);
            }
        }

        /// <summary>
        /// An unguarded number stored next to the guarded tier table that follows. The table has
        /// five numbered tiers for each of De, Au, Ch, Eu and Wo, and each tier pairs an *UpTo
        /// double with a long.
        /// </summary>
        public long DefaultShipping
        {
            get { return GetIntSetting("DefaultShipping", 0); }
            set { SetSetting("DefaultShipping", value); }
        }

        public double DefaultShippingDe1UpTo
        {
            // The UpTo values go through GetDoubleSetting with no fallback, while each paired long
            // passes an explicit 0. A pair shares its tier number in the key, for example
            // DefaultShippingDe1UpTo with DefaultShippingDe1.
            get { return GetDoubleSetting("DefaultShippingDe1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe1UpTo", value);
            }
        }

        public long DefaultShippingDe1
        {
            get { return GetIntSetting("DefaultShippingDe1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe1", value);
            }
        }

        public double DefaultShippingDe2UpTo
        {
            get { return GetDoubleSetting("DefaultShippingDe2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe2UpTo", value);
            }
        }

        public long DefaultShippingDe2
        {
            get { return GetIntSetting("DefaultShippingDe2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe2", value);
            }
        }

        public double DefaultShippingDe3UpTo
        {
            get { return GetDoubleSetting("DefaultShippingDe3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe3UpTo", value);
            }
        }

        public long DefaultShippingDe3
        {
            get { return GetIntSetting("DefaultShippingDe3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe3", value);
            }
        }

        public double DefaultShippingDe4UpTo
        {
            get { return GetDoubleSetting("DefaultShippingDe4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe4UpTo", value);
            }
        }

        public long DefaultShippingDe4
        {
            get { return GetIntSetting("DefaultShippingDe4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe4", value);
            }
        }

        /// <summary>
        /// Tier 5 closes the De run. Nothing in this class checks that the UpTo values rise from
        /// tier 1 to tier 5, so their order is up to whoever writes them.
        /// </summary>
        public double DefaultShippingDe5UpTo
        {
            get { return GetDoubleSetting("DefaultShippingDe5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe5UpTo", value);
            }
        }

        public long DefaultShippingDe5
        {
            get { return GetIntSetting("DefaultShippingDe5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingDe5", value);
            }
        }

        /// <summary>
        /// The Au run repeats the De layout under keys with Au in place of De: five guarded pairs,
        /// the doubles with no fallback and the longs with 0.
        /// </summary>
        public double DefaultShippingAu1UpTo
        {
            get { return GetDoubleSetting("DefaultShippingAu1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu1UpTo", value);
            }
        }

        public long DefaultShippingAu1
        {
            get { return GetIntSetting("DefaultShippingAu1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu1", value);
            }
        }

        public double DefaultShippingAu2UpTo
        {
            get { return GetDoubleSetting("DefaultShippingAu2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu2UpTo", value);
            }
        }

        public long DefaultShippingAu2
        {
            get { return GetIntSetting("DefaultShippingAu2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu2", value);
            }
        }

        public double DefaultShippingAu3UpTo
        {
            get { return GetDoubleSetting("DefaultShippingAu3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu3UpTo", value);
            }
        }

        public long DefaultShippingAu3
        {
            get { return GetIntSetting("DefaultShippingAu3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu3", value);
            }
        }

        public double DefaultShippingAu4UpTo
        {
            get { return GetDoubleSetting("DefaultShippingAu4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu4UpTo", value);
            }
        }

        public long DefaultShippingAu4
        {
            get { return GetIntSetting("DefaultShippingAu4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu4", value);
            }
        }

        public double DefaultShippingAu5UpTo
        {
            get { return GetDoubleSetting("DefaultShippingAu5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu5UpTo", value);
            }
        }

        public long DefaultShippingAu5
        {
            get { return GetIntSetting("DefaultShippingAu5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingAu5", value);
            }
        }

        /// <summary>
        /// The Ch run uses the same five-pair layout. Each key is separate, so copying De values to
        /// Ch means assigning all ten properties.
        /// </summary>
        public double DefaultShippingCh1UpTo
        {
            get { return GetDoubleSetting("DefaultShippingCh1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh1UpTo", value);
            }
        }

        public long DefaultShippingCh1
        {
            get { return GetIntSetting("DefaultShippingCh1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh1", value);
            }
        }

        public double DefaultShippingCh2UpTo
        {
            get { return GetDoubleSetting("DefaultShippingCh2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh2UpTo", value);
            }
        }

        public long DefaultShippingCh2
        {
            get { return GetIntSetting("DefaultShippingCh2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh2", value);
            }
        }

        public double DefaultShippingCh3UpTo
        {
            get { return GetDoubleSetting("DefaultShippingCh3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh3UpTo", value);
            }
        }

        public long DefaultShippingCh3
        {
            get { return GetIntSetting("DefaultShippingCh3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh3", value);
            }
        }

        public double DefaultShippingCh4UpTo
        {
            get { return GetDoubleSetting("DefaultShippingCh4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh4UpTo", value);
            }
        }

        public long DefaultShippingCh4
        {
            get { return GetIntSetting("DefaultShippingCh4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh4", value);
            }
        }

        public double DefaultShippingCh5UpTo
        {
            get { return GetDoubleSetting("DefaultShippingCh5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh5UpTo", value);
            }
        }

        public long DefaultShippingCh5
        {
            get { return GetIntSetting("DefaultShippingCh5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingCh5", value);
            }
        }

        /// <summary>
        /// The Eu run, again five guarded UpTo/value pairs that follow the same fallback rule.
        /// </summary>
        public double DefaultShippingEu1UpTo
        {
            get { return GetDoubleSetting("DefaultShippingEu1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu1UpTo", value);
            }
        }

        public long DefaultShippingEu1
        {
            get { return GetIntSetting("DefaultShippingEu1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu1", value);
            }
        }

        public double DefaultShippingEu2UpTo
        {
            get { return GetDoubleSetting("DefaultShippingEu2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu2UpTo", value);
            }
        }

        public long DefaultShippingEu2
        {
            get { return GetIntSetting("DefaultShippingEu2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu2", value);
            }
        }

        public double DefaultShippingEu3UpTo
        {
            get { return GetDoubleSetting("DefaultShippingEu3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu3UpTo", value);
            }
        }

        public long DefaultShippingEu3
        {
            get { return GetIntSetting("DefaultShippingEu3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu3", value);
            }
        }

        public double DefaultShippingEu4UpTo
        {
            get { return GetDoubleSetting("DefaultShippingEu4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu4UpTo", value);
            }
        }

        public long DefaultShippingEu4
        {
            get { return GetIntSetting("DefaultShippingEu4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu4", value);
            }
        }

        public double DefaultShippingEu5UpTo
        {
            get { return GetDoubleSetting("DefaultShippingEu5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu5UpTo", value);
            }
        }

        public long DefaultShippingEu5
        {
            get { return GetIntSetting("DefaultShippingEu5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingEu5", value);
            }
        }

        /// <summary>
        /// The Wo run is the last region of the default table. After it, PremiumShipping starts an
        /// independent table.
        /// </summary>
        public double DefaultShippingWo1UpTo
        {
            get { return GetDoubleSetting("DefaultShippingWo1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo1UpTo", value);
            }
        }

        public long DefaultShippingWo1
        {
            get { return GetIntSetting("DefaultShippingWo1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo1", value);
            }
        }

        public double DefaultShippingWo2UpTo
        {
            get { return GetDoubleSetting("DefaultShippingWo2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo2UpTo", value);
            }
        }

        public long DefaultShippingWo2
        {
            get { return GetIntSetting("DefaultShippingWo2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo2", value);
            }
        }

        public double DefaultShippingWo3UpTo
        {
            get { return GetDoubleSetting("DefaultShippingWo3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo3UpTo", value);
            }
        }

        public long DefaultShippingWo3
        {
            get { return GetIntSetting("DefaultShippingWo3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo3", value);
            }
        }

        public double DefaultShippingWo4UpTo
        {
            get { return GetDoubleSetting("DefaultShippingWo4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo4UpTo", value);
            }
        }

        public long DefaultShippingWo4
        {
            get { return GetIntSetting("DefaultShippingWo4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo4", value);
            }
        }

        public double DefaultShippingWo5UpTo
        {
            get { return GetDoubleSetting("DefaultShippingWo5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo5UpTo", value);
            }
        }

        public long DefaultShippingWo5
        {
            get { return GetIntSetting("DefaultShippingWo5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DefaultShippingWo5", value);
            }
        }

        /// <summary>
        /// The premium counterpart of DefaultShipping: an unguarded header value followed by the
        /// same five-tier layout per region, with keys prefixed PremiumShipping instead of
        /// DefaultShipping. The two tables share no keys.
        /// </summary>
        public long PremiumShipping
        {
            get { return GetIntSetting("PremiumShipping", 0); }
            set { SetSetting("PremiumShipping", value); }
        }

        /// <summary>
        /// Like DefaultShippingDe1UpTo, this reads as a double with no fallback, while its paired
        /// long passes 0.
        /// </summary>
        public double PremiumShippingDe1UpTo
        {
            get { return GetDoubleSetting("PremiumShippingDe1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe1UpTo", value);
            }
        }

        public long PremiumShippingDe1
        {
            get { return GetIntSetting("PremiumShippingDe1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe1", value);
            }
        }

        public double PremiumShippingDe2UpTo
        {
            get { return GetDoubleSetting("PremiumShippingDe2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe2UpTo", value);
            }
        }

        public long PremiumShippingDe2
        {
            get { return GetIntSetting("PremiumShippingDe2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe2", value);
            }
        }

        public double PremiumShippingDe3UpTo
        {
            get { return GetDoubleSetting("PremiumShippingDe3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe3UpTo", value);
            }
        }

        public long PremiumShippingDe3
        {
            get { return GetIntSetting("PremiumShippingDe3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe3", value);
            }
        }

        public double PremiumShippingDe4UpTo
        {
            get { return GetDoubleSetting("PremiumShippingDe4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe4UpTo", value);
            }
        }

        public long PremiumShippingDe4
        {
            get { return GetIntSetting("PremiumShippingDe4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe4", value);
            }
        }

        public double PremiumShippingDe5UpTo
        {
            get { return GetDoubleSetting("PremiumShippingDe5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe5UpTo", value);
            }
        }

        public long PremiumShippingDe5
        {
            get { return GetIntSetting("PremiumShippingDe5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingDe5", value);
            }
        }

        /// <summary>
        /// The Au premium tiers, laid out like the Au default tiers but under their own keys.
        /// </summary>
        public double PremiumShippingAu1UpTo
        {
            get { return GetDoubleSetting("PremiumShippingAu1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu1UpTo", value);
            }
        }

        public long PremiumShippingAu1
        {
            get { return GetIntSetting("PremiumShippingAu1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu1", value);
            }
        }

        public double PremiumShippingAu2UpTo
        {
            get { return GetDoubleSetting("PremiumShippingAu2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu2UpTo", value);
            }
        }

        public long PremiumShippingAu2
        {
            get { return GetIntSetting("PremiumShippingAu2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu2", value);
            }
        }

        public double PremiumShippingAu3UpTo
        {
            get { return GetDoubleSetting("PremiumShippingAu3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu3UpTo", value);
            }
        }

        public long PremiumShippingAu3
        {
            get { return GetIntSetting("PremiumShippingAu3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu3", value);
            }
        }

        public double PremiumShippingAu4UpTo
        {
            get { return GetDoubleSetting("PremiumShippingAu4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu4UpTo", value);
            }
        }

        public long PremiumShippingAu4
        {
            get { return GetIntSetting("PremiumShippingAu4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu4", value);
            }
        }

        public double PremiumShippingAu5UpTo
        {
            get { return GetDoubleSetting("PremiumShippingAu5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu5UpTo", value);
            }
        }

        public long PremiumShippingAu5
        {
            get { return GetIntSetting("PremiumShippingAu5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingAu5", value);
            }
        }

        /// <summary>
        /// The Ch premium tiers, five guarded pairs.
        /// </summary>
        public double PremiumShippingCh1UpTo
        {
            get { return GetDoubleSetting("PremiumShippingCh1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh1UpTo", value);
            }
        }

        public long PremiumShippingCh1
        {
            get { return GetIntSetting("PremiumShippingCh1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh1", value);
            }
        }

        public double PremiumShippingCh2UpTo
        {
            get { return GetDoubleSetting("PremiumShippingCh2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh2UpTo", value);
            }
        }

        public long PremiumShippingCh2
        {
            get { return GetIntSetting("PremiumShippingCh2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh2", value);
            }
        }

        public double PremiumShippingCh3UpTo
        {
            get { return GetDoubleSetting("PremiumShippingCh3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh3UpTo", value);
            }
        }

        public long PremiumShippingCh3
        {
            get { return GetIntSetting("PremiumShippingCh3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh3", value);
            }
        }

        public double PremiumShippingCh4UpTo
        {
            get { return GetDoubleSetting("PremiumShippingCh4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh4UpTo", value);
            }
        }

        public long PremiumShippingCh4
        {
            get { return GetIntSetting("PremiumShippingCh4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh4", value);
            }
        }

        public double PremiumShippingCh5UpTo
        {
            get { return GetDoubleSetting("PremiumShippingCh5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh5UpTo", value);
            }
        }

        public long PremiumShippingCh5
        {
            get { return GetIntSetting("PremiumShippingCh5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingCh5", value);
            }
        }

        /// <summary>
        /// The Eu premium tiers, independent of DefaultShippingEu*.
        /// </summary>
        public double PremiumShippingEu1UpTo
        {
            get { return GetDoubleSetting("PremiumShippingEu1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu1UpTo", value);
            }
        }

        public long PremiumShippingEu1
        {
            get { return GetIntSetting("PremiumShippingEu1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu1", value);
            }
        }

        public double PremiumShippingEu2UpTo
        {
            get { return GetDoubleSetting("PremiumShippingEu2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu2UpTo", value);
            }
        }

        public long PremiumShippingEu2
        {
            get { return GetIntSetting("PremiumShippingEu2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu2", value);
            }
        }

        public double PremiumShippingEu3UpTo
        {
            get { return GetDoubleSetting("PremiumShippingEu3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu3UpTo", value);
            }
        }

        public long PremiumShippingEu3
        {
            get { return GetIntSetting("PremiumShippingEu3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu3", value);
            }
        }

        public double PremiumShippingEu4UpTo
        {
            get { return GetDoubleSetting("PremiumShippingEu4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu4UpTo", value);
            }
        }

        public long PremiumShippingEu4
        {
            get { return GetIntSetting("PremiumShippingEu4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu4", value);
            }
        }

        public double PremiumShippingEu5UpTo
        {
            get { return GetDoubleSetting("PremiumShippingEu5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu5UpTo", value);
            }
        }

        public long PremiumShippingEu5
        {
            get { return GetIntSetting("PremiumShippingEu5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingEu5", value);
            }
        }

        /// <summary>
        /// The Wo premium tiers end the premium table.
        /// </summary>
        public double PremiumShippingWo1UpTo
        {
            get { return GetDoubleSetting("PremiumShippingWo1UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo1UpTo", value);
            }
        }

        public long PremiumShippingWo1
        {
            get { return GetIntSetting("PremiumShippingWo1", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo1", value);
            }
        }

        public double PremiumShippingWo2UpTo
        {
            get { return GetDoubleSetting("PremiumShippingWo2UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo2UpTo", value);
            }
        }

        public long PremiumShippingWo2
        {
            get { return GetIntSetting("PremiumShippingWo2", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo2", value);
            }
        }

        public double PremiumShippingWo3UpTo
        {
            get { return GetDoubleSetting("PremiumShippingWo3UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo3UpTo", value);
            }
        }

        public long PremiumShippingWo3
        {
            get { return GetIntSetting("PremiumShippingWo3", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo3", value);
            }
        }

        public double PremiumShippingWo4UpTo
        {
            get { return GetDoubleSetting("PremiumShippingWo4UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo4UpTo", value);
            }
        }

        public long PremiumShippingWo4
        {
            get { return GetIntSetting("PremiumShippingWo4", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo4", value);
            }
        }

        public double PremiumShippingWo5UpTo
        {
            get { return GetDoubleSetting("PremiumShippingWo5UpTo"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo5UpTo", value);
            }
        }

        public long PremiumShippingWo5
        {
            get { return GetIntSetting("PremiumShippingWo5", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("PremiumShippingWo5", value);
            }
        }

        public bool ZahlungUebernehmen
        {
            // Passes true as the fallback and is guarded. It is stored separately from Zahlungsart
            // just below, which falls back to 0.
            get { return GetBoolSetting("ZahlungUebernehmen", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("ZahlungUebernehmen", value);
            }
        }

        public long Zahlungsart
        {
            get { return GetIntSetting("Zahlungsart", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("Zahlungsart", value);
            }
        }

        public double DifferenceLimit
        {
            // A double with no fallback, so an unset key reads as whatever GetDoubleSetting
            // returns without one.
            get { return GetDoubleSetting("DifferenceLimit"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DifferenceLimit", value);
            }
        }

        /// <summary>
        /// Holds the lazily built JTLAccess for this instance. Null means it has not been built
        /// yet.
        /// </summary>
        private JTLAccess jtlAccessCache { get; set; }
        public JTLAccess JtlAccess
        {
            get
            {
                // Once built, the same object is returned on every later read. Nothing in this
                // class resets it, so it lives as long as this instance, and a fresh view needs a
                // fresh ShopSettings, for example from Load or GetCopy.
                if (jtlAccessCache != null)
                {
                    return jtlAccessCache;
                }
                // Built from the mapping stored under the JtlAccess key and filled through its own
                // SetData.
                var settings = new JTLAccess();
                settings.SetData(GetMapping("JtlAccess"));

                jtlAccessCache = settings;
                return jtlAccessCache;
            }
        }

        private MarketAccess marketAccessCache { get; set; }
        /// <summary>
        /// Caches lazily in the same way as JtlAccess, but builds from the ShopAccess mapping, not
        /// from a key named Access.
        /// </summary>
        public MarketAccess Access
        {
            get
            {
                if (marketAccessCache != null)
                {
                    return marketAccessCache;
                }

                var settings = new MarketAccess();
                settings.SetData(GetMapping("ShopAccess"));

                marketAccessCache = settings;
                return marketAccessCache;
            }
        }

        public Sprache Language
        {
            get
            {
                // Builds a new Sprache from LanguageId and LanguageName on each read, so changing
                // the returned object stores nothing. Assign a Sprache back to persist it.
                return new Sprache
                {
                    WawiId = this.LanguageId,
                    Name = this.LanguageName
                };
            }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                // Writes both keys directly rather than through the LanguageId and LanguageName
                // setters, so IsAllowed() is asked once for the pair. A null value throws
                // NullReferenceException at value.WawiId after the guard passes, before either key
                // is written.
                SetSetting("LanguageId", value.WawiId);
                SetSetting("LanguageName", value.Name);
            }
        }

        /// <summary>
        /// From here down to CredentialFailureShopWasActiveBefore, the failure counters and the
        /// *ShopWasActiveBefore flags all write without IsAllowed(). The counters fall back to 0
        /// and the flags to true.
        /// </summary>
        public long APIWawiVersionFailureCount
        {
            get { return GetIntSetting("APIWawiVersionFailureCount", 0); }
            set { SetSetting("APIWawiVersionFailureCount", value); }
        }

        public bool APIVersionFailureShopWasActiveBefore
        {
            get { return GetBoolSetting("APIVersionFailureShopWasActiveBefore", true); }
            set { SetSetting("APIVersionFailureShopWasActiveBefore", value); }
        }

        public long WawiVersionFailureCount
        {
            get { return GetIntSetting("WawiVersionFailureCount", 0); }
            set { SetSetting("WawiVersionFailureCount", value); }
        }

        public bool VersionFailureShopWasActiveBefore
        {
            get { return GetBoolSetting("VersionFailureShopWasActiveBefore", true); }
            set { SetSetting("VersionFailureShopWasActiveBefore", value); }
        }

        /// <summary>
        /// The market and Wawi credential failures are counted under two separate keys but share
        /// the single CredentialFailureShopWasActiveBefore flag below.
        /// </summary>
        public long MarketCredentialFailureCount
        {
            get { return GetIntSetting("MarketCredentialFailureCount", 0); }
            set { SetSetting("MarketCredentialFailureCount", value); }
        }

        public long WawiCredentialFailureCount
        {
            get { return GetIntSetting("WawiCredentialFailureCount", 0); }
            set { SetSetting("WawiCredentialFailureCount", value); }
        }

        public bool CredentialFailureShopWasActiveBefore
        {
            get { return GetBoolSetting("CredentialFailureShopWasActiveBefore", true); }
            set { SetSetting("CredentialFailureShopWasActiveBefore", value); }
        }

        /// <summary>
        /// Whether the core service checks this shop's Wawi and marketplace credentials on its
        /// timer. An unset value reads as true.
        /// </summary>
        public bool CheckCredentials
        {
            get { return GetBoolSetting("CheckCredentials", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("CheckCredentials", value);
            }
        }

        /// <summary>
        /// Whether the core service checks this shop's Wawi version on its timer. An unset value
        /// reads as true.
        /// </summary>
        public bool WawiUpdateAktiv
        {
            get { return GetBoolSetting("WawiUpdateAktiv", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("WawiUpdateAktiv", value);
            }
        }

        /// <summary>
        /// Nested in ShopSettings, so outside code names it
        /// ShopSettings.UseMarketplaceOrderIdStrategyEnum. With no explicit values,
        /// AttachToInternal is 0, the enum's default. Inserting a member anywhere but the end
        /// renumbers every member after it.
        /// </summary>
        public enum UseMarketplaceOrderIdStrategyEnum
        {
            AttachToInternal,
            AttachToExternal,
            Anfang,
            AppendToId,
            AppendToEnd,
        }

        /// <summary>
        /// Members are implicitly numbered in declaration order, so Pending is 0 and
        /// default(BestellungArtEnum). The mixed-case names are used exactly as declared.
        /// </summary>
        public enum BestellungArtEnum
        {
            Pending,
            Editable,
            Angenommen,
            Alle,
            BESTELLADRESSE,
        }

        /// <summary>
        /// Used by the VarkombiBildReihenfolge property far below. VaterKind is member 0 and
        /// therefore the enum's default.
        /// </summary>
        public enum VarkombiBildReihenfolgeEnum
        {
            VaterKind,
            KindVater,
        }

        /// <summary>
        /// NextDay is member 0 and the default value. The weekday flags above are separate keys
        /// that this enum does not drive.
        /// </summary>
        public enum LogisticanPickupEnum
        {
            NextDay,
            None,
            Today,
            NextButOneDay,
            NextSpedificDay,
        }

        public TimeSpan[][][] OrderTimeSpans
        {
            // Parses the stored text as JSON into a new three-level jagged TimeSpan array on every
            // read, passing string.Empty as the fallback text for a missing key. Malformed text
            // makes JsonConvert throw here, and editing the returned array stores nothing until it
            // is assigned back.
            get { return Newtonsoft.Json.JsonConvert.DeserializeObject<TimeSpan[][][]>(GetSetting("OrderTimeSpans", string.Empty)); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                // Serialises the whole array to JSON text before storing it, so all three TimeSpan
                // properties live in the store as strings.
                SetSetting("OrderTimeSpans", Newtonsoft.Json.JsonConvert.SerializeObject(value));
            }
        }

        public TimeSpan[][][] QuickTimeSpans
        {
            // Uses the same JSON round trip as OrderTimeSpans, under its own key.
            get { return Newtonsoft.Json.JsonConvert.DeserializeObject<TimeSpan[][][]>(GetSetting("QuickTimeSpans", string.Empty)); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("QuickTimeSpans", Newtonsoft.Json.JsonConvert.SerializeObject(value));
            }
        }

        public TimeSpan[][][] LazyTimeSpans
        {
            // A third independent JSON-backed array. Its read and write behave exactly like
            // OrderTimeSpans.
            get { return Newtonsoft.Json.JsonConvert.DeserializeObject<TimeSpan[][][]>(GetSetting("LazyTimeSpans", string.Empty)); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LazyTimeSpans", Newtonsoft.Json.JsonConvert.SerializeObject(value));
            }
        }

        public List<Interface.ZahlungsartEinstellung> ZahlungsartEinstellungen
        {
            // Reads the list with the same Cast as the Logistican lists, so each element must be
            // an Interface.ZahlungsartEinstellung. Unlike those lists, this setter is guarded by
            // IsAllowed().
            get { return GetListSetting("ZahlungsartEinstellungen").Cast<Interface.ZahlungsartEinstellung>().ToList(); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetListSetting("ZahlungsartEinstellungen", value.Cast<object>().ToList());
            }
        }

        /// <summary>
        /// This value, ShopInsteadOfTrigger and OrderAsShop all write without IsAllowed(). Only
        /// ShopInsteadOfTrigger falls back to -1; the other two fall back to 0.
        /// </summary>
        public long ArticleDetailsFromShop
        {
            get { return GetIntSetting("ArticleDetailsFromShop", 0); }
            set { SetSetting("ArticleDetailsFromShop", value); }
        }

        public long ShopInsteadOfTrigger
        {
            get { return GetIntSetting("ShopInsteadOfTrigger", -1); }
            set { SetSetting("ShopInsteadOfTrigger", value); }
        }

        public long OrderAsShop
        {
            get { return GetIntSetting("OrderAsShop", 0); }
            set { SetSetting("OrderAsShop", value); }
        }

        public bool DebitorActive
        {
            get { return GetBoolSetting("DebitorActive"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorActive", value);
            }
        }

        /// <summary>
        /// A long with fallback 0. DebitorSammelkontenMethod below is a separate key with the same
        /// fallback.
        /// </summary>
        public long DebitorMethod
        {
            get { return GetIntSetting("DebitorMethod", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorMethod", value);
            }
        }

        public long DebitorSammelkontenMethod
        {
            get { return GetIntSetting("DebitorSammelkontenMethod", 0); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenMethod", value);
            }
        }

        /// <summary>
        /// A single string setting. The lettered keys that follow are separate entries, and nothing
        /// here relates them to this one.
        /// </summary>
        public string DebitorFestesSammelkonto
        {
            get { return GetSetting("DebitorFestesSammelkonto"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorFestesSammelkonto", value);
            }
        }

        /// <summary>
        /// One string key per letter suffix, _A through _Z, plus a final _Other: 27 keys, each
        /// guarded and with no fallback. Which key applies to a given case is decided outside this
        /// class.
        /// </summary>
        public string DebitorSammelkontenNachname_A
        {
            get { return GetSetting("DebitorSammelkontenNachname_A"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_A", value);
            }
        }

        public string DebitorSammelkontenNachname_B
        {
            get { return GetSetting("DebitorSammelkontenNachname_B"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_B", value);
            }
        }

        public string DebitorSammelkontenNachname_C
        {
            get { return GetSetting("DebitorSammelkontenNachname_C"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_C", value);
            }
        }

        public string DebitorSammelkontenNachname_D
        {
            get { return GetSetting("DebitorSammelkontenNachname_D"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_D", value);
            }
        }

        public string DebitorSammelkontenNachname_E
        {
            get { return GetSetting("DebitorSammelkontenNachname_E"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_E", value);
            }
        }

        public string DebitorSammelkontenNachname_F
        {
            get { return GetSetting("DebitorSammelkontenNachname_F"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_F", value);
            }
        }

        public string DebitorSammelkontenNachname_G
        {
            get { return GetSetting("DebitorSammelkontenNachname_G"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_G", value);
            }
        }

        public string DebitorSammelkontenNachname_H
        {
            get { return GetSetting("DebitorSammelkontenNachname_H"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_H", value);
            }
        }

        public string DebitorSammelkontenNachname_I
        {
            get { return GetSetting("DebitorSammelkontenNachname_I"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_I", value);
            }
        }

        public string DebitorSammelkontenNachname_J
        {
            get { return GetSetting("DebitorSammelkontenNachname_J"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_J", value);
            }
        }

        public string DebitorSammelkontenNachname_K
        {
            get { return GetSetting("DebitorSammelkontenNachname_K"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_K", value);
            }
        }

        public string DebitorSammelkontenNachname_L
        {
            get { return GetSetting("DebitorSammelkontenNachname_L"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_L", value);
            }
        }

        public string DebitorSammelkontenNachname_M
        {
            get { return GetSetting("DebitorSammelkontenNachname_M"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_M", value);
            }
        }

        public string DebitorSammelkontenNachname_N
        {
            get { return GetSetting("DebitorSammelkontenNachname_N"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_N", value);
            }
        }

        public string DebitorSammelkontenNachname_O
        {
            get { return GetSetting("DebitorSammelkontenNachname_O"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_O", value);
            }
        }

        public string DebitorSammelkontenNachname_P
        {
            get { return GetSetting("DebitorSammelkontenNachname_P"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_P", value);
            }
        }

        public string DebitorSammelkontenNachname_Q
        {
            get { return GetSetting("DebitorSammelkontenNachname_Q"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_Q", value);
            }
        }

        public string DebitorSammelkontenNachname_R
        {
            get { return GetSetting("DebitorSammelkontenNachname_R"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_R", value);
            }
        }

        public string DebitorSammelkontenNachname_S
        {
            get { return GetSetting("DebitorSammelkontenNachname_S"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_S", value);
            }
        }

        public string DebitorSammelkontenNachname_T
        {
            get { return GetSetting("DebitorSammelkontenNachname_T"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_T", value);
            }
        }

        public string DebitorSammelkontenNachname_U
        {
            get { return GetSetting("DebitorSammelkontenNachname_U"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_U", value);
            }
        }

        public string DebitorSammelkontenNachname_V
        {
            get { return GetSetting("DebitorSammelkontenNachname_V"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_V", value);
            }
        }

        public string DebitorSammelkontenNachname_W
        {
            get { return GetSetting("DebitorSammelkontenNachname_W"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_W", value);
            }
        }

        public string DebitorSammelkontenNachname_X
        {
            get { return GetSetting("DebitorSammelkontenNachname_X"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_X", value);
            }
        }

        public string DebitorSammelkontenNachname_Y
        {
            get { return GetSetting("DebitorSammelkontenNachname_Y"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_Y", value);
            }
        }

        public string DebitorSammelkontenNachname_Z
        {
            get { return GetSetting("DebitorSammelkontenNachname_Z"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_Z", value);
            }
        }

        /// <summary>
        /// Completes the lettered set. It is stored and guarded exactly like _A to _Z.
        /// </summary>
        public string DebitorSammelkontenNachname_Other
        {
            get { return GetSetting("DebitorSammelkontenNachname_Other"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DebitorSammelkontenNachname_Other", value);
            }
        }

        public Dictionary<string, string> DebitorSammelkontenZahlungsarten
        {
            // Read and written as a whole mapping through GetMapping and SetMapping, and the
            // setter has no IsAllowed() guard, unlike the lettered keys above.
            get { return GetMapping("DebitorSammelkontenZahlungsarten"); }
            set { SetMapping("DebitorSammelkontenZahlungsarten", value); }
        }

        public VarkombiBildReihenfolgeEnum VarkombiBildReihenfolge
        {
            // Read through GetEnumSetting with no fallback. The members are in
            // VarkombiBildReihenfolgeEnum above.
            get { return GetEnumSetting<VarkombiBildReihenfolgeEnum>("VarkombiBildReihenfolge"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("VarkombiBildReihenfolge", value);
            }
        }

        /// <summary>
        /// Disabled is member 0 and the enum's default. Its members are numbered in declaration
        /// order.
        /// </summary>
        public enum CompleteUpdateIntervallEnum
        {
            Disabled,
            Weekly,
            Monthly,
            Quarterly,
        }

        public CompleteUpdateIntervallEnum CompleteUpdateIntervall
        {
            get { return GetEnumSetting<CompleteUpdateIntervallEnum>("CompleteUpdateIntervall"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("CompleteUpdateIntervall", value);
            }
        }

        public DateTime? NextCompleteUpdate
        {
            // Nullable and unguarded, unlike CompleteUpdateIntervall above. It is stored
            // independently, and nothing here derives it from the interval.
            get { return GetDateTimeSettingsNullable("NextCompleteUpdate"); }
            set { SetSetting("NextCompleteUpdate", value); }
        }

        /// <summary>
        /// None is member 0 and the default. Inserting a member before UnternehmenKindimShop
        /// renumbers the members after the insertion point.
        /// </summary>
        public enum KonfigartikelModeEnum
        {
            None,
            OnlyFather,
            AsVariants,
            NotSupported,
            UnternehmenKindimShop,
        }

        public KonfigartikelModeEnum KonfigartikelMode
        {
            get { return GetEnumSetting<KonfigartikelModeEnum>("KonfigartikelMode"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("KonfigartikelMode", value);
            }
        }

        public bool UseJTLWorkflow
        {
            // Passes false explicitly. JTLWorkflowAssemblyPath below is stored whether or not this
            // flag is on.
            get { return GetBoolSetting("UseJTLWorkflow", false); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseJTLWorkflow", value);
            }
        }
        /// <summary>
        /// The per-instance cache for JTLWorkflowAssemblyPath. Null means the store has not been
        /// read yet, while any non-null value, even an empty string, counts as loaded and is not
        /// read again.
        /// </summary>
        private string local_JTLWorkflowAssemblyPath { get; set; }
        public string JTLWorkflowAssemblyPath
        {
            get
            {
                // On the first read, loads the stored path with string.Empty as the fallback. If
                // HasContent() rejects the result, it falls back to
                // WawiUtils.GetInstallDirectory(), and to string.Empty if that returns null. The
                // fallback is only cached, never written to the store.
                if (local_JTLWorkflowAssemblyPath == null)
                {
                    local_JTLWorkflowAssemblyPath = GetSetting("JTLWorkflowAssemblyPath", string.Empty);
                    if (!local_JTLWorkflowAssemblyPath.HasContent())
                    {
                        local_JTLWorkflowAssemblyPath = WawiUtils.GetInstallDirectory() ?? string.Empty;
                    }
                }

                return local_JTLWorkflowAssemblyPath;
            }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                // Updates the cache before the store, so this instance sees the new path at once.
                // Assigning null clears the cache, so the next read goes through the
                // load-and-fallback path again.
                local_JTLWorkflowAssemblyPath = value;
                SetSetting("JTLWorkflowAssemblyPath", value);
            }
        }

        public bool ZahlungsartNichtAendern
        {
            get { return GetBoolSetting("ZahlungsartNichtAendern"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("ZahlungsartNichtAendern", value);
            }
        }

        public long DeliveryTimeShopAddition
        {
            // A long with no fallback. Unlike the stock settings above, it has no explicit 0.
            get { return GetIntSetting("DeliveryTimeShopAddition"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DeliveryTimeShopAddition", value);
            }
        }

        public bool AutoStornoOnStockout
        {
            get { return GetBoolSetting("AutoStornoOnStockout"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("AutoStornoOnStockout", value);
            }
        }

        public bool UseKategorieSort
        {
            get { return GetBoolSetting("UseKategorieSort"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseKategorieSort", value);
            }
        }

        public bool FindUrlInDesc
        {
            // Passes true as the fallback. LoadMerkmale below does too, while
            // UseBestellHinweisInsteadOfAnmerkung passes false.
            get { return GetBoolSetting("FindUrlInDesc", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("FindUrlInDesc", value);
            }
        }

        public bool UseBestellHinweisInsteadOfAnmerkung
        {
            get { return GetBoolSetting("UseBestellHinweisInsteadOfAnmerkung", false); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("UseBestellHinweisInsteadOfAnmerkung", value);
            }
        }

        public bool LoadMerkmale
        {
            get { return GetBoolSetting("LoadMerkmale", true); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("LoadMerkmale", value);
            }
        }

        /// <summary>
        /// From NoEan through NoAbnahmeintervall, the No* flags are all guarded and pass no
        /// fallback.
        /// </summary>
        public bool NoEan
        {
            get { return GetBoolSetting("NoEan"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoEan", value);
            }
        }

        public bool NoHan
        {
            get { return GetBoolSetting("NoHan"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoHan", value);
            }
        }

        public bool NoHersteller
        {
            get { return GetBoolSetting("NoHersteller"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoHersteller", value);
            }
        }

        public bool NoErscheinungsdatum
        {
            get { return GetBoolSetting("NoErscheinungsdatum"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoErscheinungsdatum", value);
            }
        }

        public bool NoIsbn
        {
            get { return GetBoolSetting("NoIsbn"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoIsbn", value);
            }
        }

        public bool NoUpc
        {
            get { return GetBoolSetting("NoUpc"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoUpc", value);
            }
        }

        public bool NoTaric
        {
            get { return GetBoolSetting("NoTaric"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoTaric", value);
            }
        }

        public bool NoHerkunftsland
        {
            get { return GetBoolSetting("NoHerkunftsland"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoHerkunftsland", value);
            }
        }

        public bool NoUvp
        {
            get { return GetBoolSetting("NoUvp"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoUvp", value);
            }
        }

        public bool NoMeta
        {
            get { return GetBoolSetting("NoMeta"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoMeta", value);
            }
        }

        public bool NoAbnahmeintervall
        {
            get { return GetBoolSetting("NoAbnahmeintervall"); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("NoAbnahmeintervall", value);
            }
        }

        public bool RemoveShopFromFather
        {
            get { return GetBoolSetting("RemoveShopFromFather", false); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                // Stores value && ForceEmulatedVakos, reading ForceEmulatedVakos at assignment
                // time. With ForceEmulatedVakos false, assigning true stores false. When both
                // change, set ForceEmulatedVakos first. Switching ForceEmulatedVakos off later
                // does not clear a true that is already stored.
                SetSetting("RemoveShopFromFather", value && ForceEmulatedVakos);
            }
        }

        public bool DontSendStorno
        {
            get { return GetBoolSetting("DontSendStorno", false); }
            set
            {
                if (!IsAllowed())
                {
                    return;
                }

                SetSetting("DontSendStorno", value);
            }
        }

        public bool FeedNameUploaded
        {
            // This flag and HeaderHash below are the only settings near the end that write without
            // IsAllowed().
            get { return GetBoolSetting("FeedNameUploaded", false); }
            set
            {
                SetSetting("FeedNameUploaded", value);
            }
        }

        public string HeaderHash
        {
            // Passes string.Empty as its fallback and stores whatever string it is given.
            get { return GetSetting("HeaderHash", string.Empty); }
            set
            {
                SetSetting("HeaderHash", value);
            }
        }

        /// <summary>
        /// Opens a connection of its own through DatabaseConnector.DoWith with a new UnicornLogin
        /// and passes the connector to the overload below. The settings are read inside that call,
        /// and the returned instance outlives it.
        /// </summary>
        public static ShopSettings Load(UShop shop)
        {
            return DatabaseConnector.DoWith(unicorn => Load(unicorn, shop), new UnicornLogin());
        }

        /// <summary>
        /// Reads this shop's mappings through UEinstellungenShop.GetMappings, with false as its
        /// third argument, and passes them to a new instance's SetData. Use this overload to reuse
        /// a connector the caller already has open.
        /// </summary>
        public static ShopSettings Load(DatabaseConnector unicorn, UShop shop)
        {
            var output = new ShopSettings();
            output.SetData(UEinstellungenShop.GetMappings(unicorn, shop, false));

            return output;
        }

        /// <summary>
        /// Loads a fresh instance over its own connection, then runs setter on it, so the setter's
        /// writes pass through the same IsAllowed() guards as any other caller's. The loaded
        /// instance is returned. A null setter throws NullReferenceException after the load has
        /// already run.
        /// </summary>
        public static ShopSettings Update(UShop shop, string user, Action<ShopSettings> setter)
        {
            var output = Load(shop);
            setter(output);

            return output;
        }

        /// <summary>
        /// Works like the overload above, but reads through the caller's connector instead of
        /// opening its own.
        /// </summary>
        public static ShopSettings Update(DatabaseConnector unicorn, UShop shop, string user, Action<ShopSettings> setter)
        {
            var output = Load(unicorn, shop);
            setter(output);

            return output;
        }
    }
}
