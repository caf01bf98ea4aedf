/*
 * Supplies the connection data for the DRADEREL database. User, password and instance are kept
 * encrypted in the registry under an instance folder, while the database name, pool sizes and
 * timeouts are fixed. Pooling comes from a setting unless it is set on the instance.
 */
namespace Draderel.Common.Database.Unicorn
{
    using Common.Settings;

    public class UnicornLogin : SettingsBase, ILogin
    {
        public const string DatabaseName = "DRADEREL";

        private readonly RegistryAccess reg;

        private bool? pooling;

        public UnicornLogin() : this(UnicornInstance.InstanceName, false)
        {
        }

        public UnicornLogin(string instancefolder) : this(instancefolder, false)
        {
        }

        public UnicornLogin(bool writeAccess) : this(UnicornInstance.InstanceName, writeAccess)
        {
        }

        public UnicornLogin(string instancefolder, bool writeAccess)
        {
            // The constructors without a folder use UnicornInstance.InstanceName, and those
            // without writeAccess pass false for it.
            this.reg = RegistryAccess.Get(instancefolder, writeAccess);
        }

        /// <summary>
        /// Opens and closes one connection with the given login; a login that fails throws.
        /// </summary>
        public static void Login(ILogin login)
        {
            DatabaseConnector.DoWith(connector => { }, login);
        }

        public string User
        {
            get
            {
                // A missing value is passed to Decrypt as an empty string rather than null.
                return Crypter.Decrypt(this.reg["UserName"] ?? string.Empty);
            }

            set
            {
                // Values are encrypted before they reach the registry; the getters reverse this.
                this.reg["UserName"] = Crypter.Encrypt(value);
            }
        }

        public string Password
        {
            get
            {
                return Crypter.Decrypt(this.reg["UserPassword"] ?? string.Empty);
            }

            set
            {
                this.reg["UserPassword"] = Crypter.Encrypt(value);
            }
        }

        public string Instance
        {
            get
            {
                return Crypter.Decrypt(this.reg["Instance"] ?? string.Empty);
            }

            set
            {
                this.reg["Instance"] = Crypter.Encrypt(value);
            }
        }

        public string Database
        {
            get
            {
                return DatabaseName;
            }
        }

        public bool Pooling
        {
            get
            {
                // Until the setter is used, the "Pooling" setting decides, with true as default; a
                // value set here applies only to this instance.
                if (this.pooling == null)
                {
                    return this.GetBoolSetting("Pooling", true);
                }
                return (bool)this.pooling;
            }

            set
            {
                this.pooling = value;
            }
        }

        public int MinPoolSize
        {
            get
            {
                return 2;
            }
        }

        public int MaxPoolSize
        {
            get
            {
                return 5;
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                return 60;
            }
        }

        public int CommandTimeout
        {
            get
            {
                return 9999;
            }
        }

        /// <summary>
        /// Plain concatenation: instance "SRV" and user "admin" give "SRVDRADERELadmin".
        /// </summary>
        public string ConnectionIdentifier => this.Instance + this.Database + this.User;
    }
}
