using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tBenutzer
    /// </summary>
    public sealed class TBenutzer : WawiTable
    {
        /// <summary>
        /// Name des Unicorn 2 Benutzers.
        /// </summary>
        private const string unicornBenutzerName = "Unicorn 2";
        /// <summary>
        /// Login des Unicorn 2 Benutzers.
        /// </summary>
        private const string unicornBenutzerLogin = "Draderel";
        /// <summary>
        /// Passwort des Unicorn 2 Benutzers.
        /// </summary>
        private const string unicornBenutzerPass = "<UNICORN_USER_PASSWORD>";

        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TBenutzer() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tbenutzer";
        /// <summary>
        /// Gibt den Login Namen des Benutzers zurück.
        /// </summary>
        public string Login
        {
            get => (string)this[(int)Columns.Login];
            set => this[(int)Columns.Login] = value;
        }
        /// <summary>
        /// Gibt das Passwort des Benutzers zurück.
        /// </summary>
        public string Passwort
        {
            get => (string)this[(int)Columns.Passwort];
            set => this[(int)Columns.Passwort] = value;
        }
        /// <summary>
        /// Gibt den Namen des Benutzers zurück.
        /// </summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }
        /// <summary>
        /// Gibt die ID der Firma des Benutzers zurück.
        /// </summary>
        public int Firma
        {
            get => GetInt32((int)Columns.Firma);
            set => this[(int)Columns.Firma] = value;
        }
        /// <summary>
        /// Gibt die TelefonNr des Benutzers zurück.
        /// </summary>
        public string Tel
        {
            get => (string)this[(int)Columns.Tel];
            set => this[(int)Columns.Tel] = value;
        }
        /// <summary>
        /// Gibt die EMail-Adresse des Benutzers zurück.
        /// </summary>
        public string EMail
        {
            get => (string)this[(int)Columns.EMail];
            set => this[(int)Columns.EMail] = value;
        }
        /// <summary>
        /// Gibt die Abteilung des Benutzers zurück.
        /// </summary>
        public string Abteilung
        {
            get => (string)this[(int)Columns.Abteilung];
            set => this[(int)Columns.Abteilung] = value;
        }
        /// <summary>
        /// Gibt die Faxnummer des Benutzers zurück.
        /// </summary>
        public string Fax
        {
            get => (string)this[(int)Columns.Fax];
            set => this[(int)Columns.Fax] = value;
        }
        /// <summary>
        /// Gibt die Handynummer des Benutzers zurück.
        /// </summary>
        public string Mobil
        {
            get => (string)this[(int)Columns.Mobil];
            set => this[(int)Columns.Mobil] = value;
        }
        /// <summary>
        /// Gibt einen Hinweis zurück.
        /// </summary>
        public string Hinweis
        {
            get => (string)this[(int)Columns.Hinweis];
            set => this[(int)Columns.Hinweis] = value;
        }
        /// <summary>
        /// Die einmalige GUID des Benutzers.
        /// </summary>
        public Guid? Salt
        {
            // Stored in iSalt. The password hash built in RestoreUnicornBenutzerpass is computed
            // from this value.
            get => (Guid?)this[(int)Columns.Salt];
            set => this[(int)Columns.Salt] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kBenutzer");
            RegisterColumn((int)Columns.Login, "cLogin");
            RegisterColumn((int)Columns.Passwort, "cPasswort");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Firma, "kFirma");
            RegisterColumn((int)Columns.Tel, "cTel");
            RegisterColumn((int)Columns.EMail, "cEMail");
            RegisterColumn((int)Columns.Abteilung, "cAbteilung");
            RegisterColumn((int)Columns.Fax, "cFax");
            RegisterColumn((int)Columns.Mobil, "cMobil");
            RegisterColumn((int)Columns.Hinweis, "cHinweis");
            RegisterColumn((int)Columns.Salt, "iSalt");
        }

        /// <summary>
        /// Columns from TBenutzer
        /// </summary>
        public enum Columns : int
        {
            ID,
            Login,
            Passwort,
            Name,
            Firma,
            Tel,
            EMail,
            Abteilung,
            Fax,
            Mobil,
            Hinweis,
            Salt
        }

        /// <summary>
        /// Diese Routine wurde ertsetllt um die Änderung des Salt-Felds zu umgehen.
        /// </summary>
        /// <param name="wawi">Die Datenbankverbindung.</param>
        public static void RestoreUnicornBenutzerpass(DatabaseConnector wawi)
        {
            try
            {
                wawi.Execute(string.Format("UPDATE tBenutzer SET cPasswort=master.dbo.fn_varbintohexsubstring(0, HASHBYTES('SHA1', CONVERT(varchar(255), iSalt)+'JTL'+'{0}'), 1, 0) WHERE cLogin='{1}'", unicornBenutzerPass, unicornBenutzerLogin));
            }
            catch (Exception ex)
            {
                // Failures are only logged as a warning. A failed update leaves the previous
                // password value in place and the caller continues.
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Liefert den Unicorn 2 Benutzer Datensatz.
        /// </summary>
        /// <param name="wawi">Die Datenbankverbindung.</param>
        /// <returns>Den Datensatz.</returns>
        public static TBenutzer GetOrCreateUnicornBenutzer(DatabaseConnector wawi)
        {
            // The existing user is found by company 0 and display name, not by login. A row with
            // the same login but a different name is not found here.
            TBenutzer unicorn = wawi.Select<TBenutzer>().Where(Columns.Firma, 0).Where(Columns.Name, unicornBenutzerName).ExecuteFirst();
            if (unicorn == null)
            {
                // Only runs when no matching user exists. The record is created with company 0 and
                // a new salt.
                unicorn = new TBenutzer
                {
                    Login = unicornBenutzerLogin,
                    Passwort = "<UNICORN_USER_PASSWORD_HASH>",
                    Name = unicornBenutzerName,
                    Firma = 0,
                    Tel = CompanyConstants.marcossoftwareTelephone,
                    EMail = CompanyConstants.marcossoftwareMail,
                    Abteilung = "telmevik software",
                    Fax = CompanyConstants.marcossoftwareFax,
                    Hinweis = "JTL Wawi - Benutzer für Unicorn 2",
                    Salt = Guid.NewGuid()
                };
                wawi.Insert(unicorn);

                // Uses the ID assigned by the insert above, so the user must be inserted before
                // its rights row.
                TBenutzerrechte br = new TBenutzerrechte
                {
                    Benutzer = unicorn.Id,
                    Rechte = 1008889L // Der Unicornbenutzer kann ALLES!
                };
                wawi.Insert(br);

                // Mandanten holen
                List<TMandant> mandanten = wawi.Select<TMandant>().Execute();
                foreach (TMandant mandant in mandanten)
                {
                    TBenutzerFirma tbf = new TBenutzerFirma
                    {
                        Benutzer = (int)unicorn.Id,
                        Firma = unicorn.Firma,
                        Mandant = (int)mandant.Id
                    };
                    wawi.Insert(tbf);
                }

                // Runs last, after the insert, so the hash is computed from the iSalt value
                // actually stored in the database.
                RestoreUnicornBenutzerpass(wawi);
            }

            // Returns either the found record or the newly created one. A new record's stored
            // password may differ from the in-memory Passwort after the update above.
            return unicorn;
        }
    }
}
