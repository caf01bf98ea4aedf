using Draderel.Utils;

namespace Draderel.Common.Database.Licence
{
    /// <summary>
    /// Login for the LICENCE database: the user and database are fixed, while the password and
    /// server instance come from the same registry location and instance folder that the Unicorn
    /// login uses.
    /// </summary>
    public class LicenceLogin : ILogin
    {
        public const string UserName = "sa";
        public const string DatabaseName = "LICENCE";
        private readonly RegistryAccess reg;
        private readonly Unicorn.UnicornLogin unicornLogin;

        /// <summary>
        /// Zugangsdaten für die MSSQL SA
        /// </summary>
        public LicenceLogin() : this(UnicornInstance.InstanceName, false) { }

        /// <summary>
        /// Zugangsdaten für die MSSQL SA
        /// </summary>
        public LicenceLogin(string instancefolder) : this(instancefolder, false) { }

        /// <summary>
        /// Zugangsdaten für die MSSQL SA
        /// </summary>
        public LicenceLogin(bool writeAccess) : this(UnicornInstance.InstanceName, writeAccess) { }

        /// <summary>
        /// Zugangsdaten für die MSSQL SA
        /// </summary>
        public LicenceLogin(string instancefolder, bool writeAccess)
        {
            // The writeAccess flag controls whether the Password setter can store a value; both
            // the registry accessor and the Unicorn login are opened with the same flag.
            this.reg = RegistryAccess.Get(instancefolder, writeAccess);
            this.unicornLogin = new Unicorn.UnicornLogin(instancefolder, writeAccess);
        }

        #region Property

        /// <summary>
        /// Der User.
        /// Auf dem Unicorn muss ein entsprechender MSSQL Login vorhanden sein.
        /// </summary>
        public string User => UserName;

        /// <summary>
        /// Das Passwort mit der der User sich anmelden kann.
        /// </summary>
        public string Password
        {
            // A missing registry value is decrypted as an empty string instead of being passed to
            // the decrypter as null.
            get => Crypter.Decrypt(this.reg["SaPassword"] ?? string.Empty);
            // The password is encrypted before it is written, so the registry only ever receives
            // output from Crypter.Encrypt.
            set => this.reg["SaPassword"] = Crypter.Encrypt(value);
        }

        /// <summary>
        /// Die Datenbank mit der gearbeitet werden soll.
        /// </summary>
        public string Database => DatabaseName;

        /// <summary>
        /// Die Instanz des SQL-Servers, auf der die Datenbank vorhanden ist.
        /// </summary>
        public string Instance
        {
            // This reads and writes through to the Unicorn login, so changing it here changes the
            // instance that login uses too.
            get => this.unicornLogin.Instance;
            set => this.unicornLogin.Instance = value;
        }

        /// <summary>
        /// Gibt an, ob das Connection-Pooling aktiv ist.
        /// </summary>
        public bool Pooling => false;

        /// <summary>
        /// Die minimale Anzahl an Verbindungen, die im Pool vorgehalten werden.
        /// </summary>
        public int MinPoolSize => 0;

        /// <summary>
        /// Die maximale Anzahl an Verbindungen, die im Pool vorgehalten werden.
        /// </summary>
        public int MaxPoolSize => 1;

        /// <summary>
        /// Die Zeit in Sekunden, in der auf den Datenbankserver gewartet wird, ohne eine Verbindung gemeldet zu bekommen.
        /// </summary>
        public int ConnectionTimeout => 60;

        /// <summary>
        /// Die Zeit in Sekunden, in der auf eine erfolgreiche Antwort auf ein Kommando gewartet wird, ohne das eine Antwort eintrifft.
        /// </summary>
        public int CommandTimeout => 9999;

        /// <summary>
        /// Gibt einen Identifier an, der individuell für einen User existiert.
        /// </summary>
        public string ConnectionIdentifier => this.Instance + this.Database + this.User;
        #endregion Property
    }
}
