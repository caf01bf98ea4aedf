/*
 * Loads a shop's Ricardo settings from the database and exposes the access credentials, token key
 * and expiration dates as properties backed by the access object. A caller first obtains a
 * temporary credential from the security service, then passes it to GenerateToken to exchange it
 * for a token credential. GenerateToken stores the new key, token expiration and session duration,
 * then persists the settings through UpdateSessionExpiration. Load must run first, because every
 * property, Save() and each service call relies on fields it sets. Caught service errors are
 * logged and turned into null results.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Marketplace.Ricardo;

namespace Draderel.Marketplace.Ricardo
{
    public class RicardoHelper
    {
        private RicardoShopSettings settings;
        private RicardoAccess access;
        private DatabaseConnector unicorn;
        private UShop shop;
        private ServiceHelper serviceHelper;

        public void Load(DatabaseConnector unicorn, UShop shop)
        {
            // The settings are read for the given shop and converted, and access is taken from
            // them, so every property below depends on this line having run.
            settings = SettingsConnector.LoadSettings(unicorn, shop).To<RicardoShopSettings>();
            access = settings.Access.To<RicardoAccess>();

            this.unicorn = unicorn;
            this.shop = shop;

            // The service helper gets the token key stored at Load time; a key produced later by
            // GenerateToken is not passed to this helper.
            serviceHelper = new ServiceHelper
            {
                TokenKey = TokenKey.ToString()
            };
        }

        public void Save(DatabaseConnector unicorn, UShop shop)
        {
            // Both Save overloads store the settings under the class name as key; this one uses
            // the connection and shop passed in rather than those kept by Load.
            SettingsConnector.SaveSettings(unicorn, typeof(RicardoHelper).Name, shop, settings);
        }

        public void Save()
        {
            // Uses the connection and shop remembered by Load, so before Load it passes null
            // fields.
            SettingsConnector.SaveSettings(unicorn, typeof(RicardoHelper).Name, shop, settings);
        }

        #region properties

        public Guid TokenKey
        {
            get
            {
                return access.TokenKey;
            }
        }
        public string Username
        {
            get
            {
                return access.Username;
            }
            set
            {
                access.Username = value;
            }
        }

        public string Password
        {
            get
            {
                return access.Password;
            }
            set
            {
                access.Password = value;
            }
        }

        public DateTime SessionExpirationDate
        {
            get
            {
                return access.SessionExpirationDate;
            }
            set
            {
                access.SessionExpirationDate = value;
            }
        }

        public DateTime TokenExpirationDate
        {
            get
            {
                return access.TokenExpirationDate;
            }
            set
            {
                access.TokenExpirationDate = value;
            }
        }

        /// <summary>
        /// The value is converted to short in both directions; Convert.ToInt16 throws
        /// OverflowException for values outside -32768 to 32767.
        /// </summary>
        public short SessionDuration
        {
            get
            {
                return Convert.ToInt16(access.SessionDuration);
            }
            set
            {
                access.SessionDuration = Convert.ToInt16(value);
            }
        }

        #endregion

        #region methods

        public bool IsSessionExpired()
        {
            return false;
        }

        public bool IsTokenExpired()
        {
            // The stored date is compared against local time from DateTime.Now.
            return TokenExpirationDate < DateTime.Now;
        }

        /// <summary>
        /// Requests a temporary credential with an empty parameter; exceptions are logged and not
        /// rethrown, so a null result means the request failed.
        /// </summary>
        private CreateTemporaryCredentialResult GetTemporaryToken()
        {
            CreateTemporaryCredentialResult ctcr = null;

            #region execute

            try
            {
                ctcr = serviceHelper.SecurityClient.CreateTemporaryCredential(new CreateTemporaryCredentialParameter());
            }
            catch (System.ServiceModel.Security.MessageSecurityException e)
            {
                // A wrong partnership password is recognised only by this text in the inner
                // exception's message.
                if (e.InnerException.Message.Contains("CheckPasswordWrongPassword"))
                {
                    Log.Warning("Incorrect partnership informations");
                }
                else
                {
                    Log.Warning("Unknown MessageSecurityException : {0}", e.Message);
                }
            }
            catch (Exception e)
            {
                Log.Warning("Unknown Exception : {0}", e.Message);
            }

            #endregion

            #region log

            if (ctcr != null)
            {
                Log.Verbose("temporary token received:");
                Log.Verbose("\tkey: {0}", ctcr.TemporaryCredential.TemporaryCredentialKey);
                Log.Verbose("\tvalidation url: {0}", ctcr.TemporaryCredential.ValidationUrl);
                // The expiration is logged as day.month.year with 24-hour time.
                Log.Verbose("\texpiration date: {0}", ctcr.TemporaryCredential.ExpirationDate.ToString("dd.MM.yyyy HH:mm:ss"));

                return ctcr;
            }

            #endregion

            return null;
        }

        /// <summary>
        /// Returns the temporary credential, which holds the key GenerateToken needs and the
        /// validation url, or null on failure.
        /// </summary>
        public CreateTemporaryCredentialResult GetUrl()
        {
            return GetTemporaryToken();
        }

        /// <summary>
        /// When force is true the new key goes to TokenKeyForce instead of TokenKey; either way the
        /// returned string is TokenKey, and any caught error yields null.
        /// </summary>
        public string GenerateToken(CreateTemporaryCredentialResult tempToken, bool force = false)
        {
            Guid temporaryCredentialKey = tempToken.TemporaryCredential.TemporaryCredentialKey;

            if (temporaryCredentialKey.ToString().Equals("00000000-0000-0000-0000-000000000000"))
            {
                return null;
            }

            try
            {
                CreateTokenCredentialResult ctcr = serviceHelper.SecurityClient.CreateTokenCredential(new CreateTokenCredentialParameter { TemporaryCredentialKey = temporaryCredentialKey });

                Log.Info("Update ricardo tokenkey: {0}", ctcr.TokenCredential.TokenCredentialKey);

                if (force)
                {
                    access.TokenKeyForce = ctcr.TokenCredential.TokenCredentialKey;
                }
                else
                {
                    access.TokenKey = ctcr.TokenCredential.TokenCredentialKey;
                }
                // Expiration and duration are set before UpdateSessionExpiration, so the session
                // end uses the new duration and the save includes these values.
                TokenExpirationDate = ctcr.TokenCredential.TokenExpirationDate;
                SessionDuration = ctcr.TokenCredential.SessionDuration;

                UpdateSessionExpiration();

                // If the service's expiration is already past, it becomes now plus three months;
                // this runs after UpdateSessionExpiration saved, so this method does not persist
                // the adjusted date.
                if (TokenExpirationDate < DateTime.Now)
                {
                    TokenExpirationDate = DateTime.Now.AddMonths(3);
                }

                return TokenKey.ToString();

            }
            catch (System.ServiceModel.Security.MessageSecurityException e)
            {
                if (e.InnerException.Message.Contains("CheckPasswordWrongPassword"))
                {
                    Log.Warning("Incorrect partnership informations");
                }
                else
                {
                    Log.Warning("Unknown MessageSecurityException : {0}", e.Message);
                }
            }
            catch (Exception e)
            {
                // An unvalidated temporary credential is detected only by this text in the
                // exception message.
                if (e.Message.Contains("TemporayCredentialUnvalidated"))
                {
                    Log.Warning("Your temporary token has not been validated...");
                }
                else
                {
                    Log.Warning("Unknown Exception : {0}", e.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Session end is now plus SessionDuration minutes, for example 30 at 10:00 gives 10:30,
        /// and the settings are then saved through ExceptionUtils.DoCatched.
        /// </summary>
        public void UpdateSessionExpiration()
        {
            SessionExpirationDate = DateTime.Now.AddMinutes(SessionDuration);
            ExceptionUtils.DoCatched(() => Save(unicorn, shop));
        }

        #endregion
    }
}
