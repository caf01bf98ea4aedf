/*
 * Stores the master login's Password and Instance as encrypted values in a registry area chosen by
 * instance folder: every get reads the registry and decrypts, and every set encrypts and writes
 * straight back.
 */
namespace Draderel.Common.Database.Unicorn
{
    public class RegistryMasterLogin : MasterLogin
    {
        private readonly RegistryAccess reg;

        /// <summary>
        /// The parameterless and bool-only constructors fall back to UnicornInstance.InstanceName
        /// as the folder; all of them chain to the two-argument constructor, the only one that
        /// opens the registry access.
        /// </summary>
        public RegistryMasterLogin() : this(UnicornInstance.InstanceName, false)
        {
        }

        public RegistryMasterLogin(string instancefolder) : this(instancefolder, false)
        {
        }

        public RegistryMasterLogin(bool writeAccess) : this(UnicornInstance.InstanceName, writeAccess)
        {
        }

        public RegistryMasterLogin(string instancefolder, bool writeAccess)
        {
            this.reg = RegistryAccess.Get(instancefolder, writeAccess);
        }

        public override string Password
        {
            get
            {
                // A missing SaPassword value is turned into an empty string before Decrypt is
                // called.
                return Crypter.Decrypt((this.reg["SaPassword"] ?? string.Empty));
            }
            set
            {
                this.reg["SaPassword"] = Crypter.Encrypt(value);
            }
        }

        public override string Instance
        {
            get
            {
                return Crypter.Decrypt((this.reg["Instance"] ?? string.Empty));
            }
            set
            {
                this.reg["Instance"] = Crypter.Encrypt(value);
            }
        }
    }
}
