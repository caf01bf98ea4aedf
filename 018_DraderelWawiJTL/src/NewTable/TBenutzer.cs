/*
 * Maps the user table onto typed properties and provides a fixed service user.
 * GetOrCreateUnicornBenutzer finds that user by its constant login. If the user is missing, it
 * inserts the user with a rights row, one company link per Mandant row and an admin group
 * assignment. It then calls RestoreUnicornBenutzerpass to set the stored password hash. Both
 * static methods build connection settings from the loaded settings but with a fixed database
 * name, and run their work through DatabaseConnector.DoWith. The hash is computed in SQL from the
 * row's iSalt, so the salt must be stored before the password is restored.
 */
using Draderel.Common.Database;
using Draderel.Common.Logging;
using System;
using System.Data;
using System.Linq;
using Draderel.Common.Database.Unicorn;
using System.Security.Cryptography;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TBenutzer : WawiTable
    {
        public enum Columns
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

            Salt,
        }

        public TBenutzer() : base(typeof(Columns)) { }

        public override string TableName
        {
            get { return "tbenutzer"; }
        }

        public string Login
        {
            get { return (string)this[(int)Columns.Login]; }
            set { this[(int)Columns.Login] = value; }
        }

        public string Passwort
        {
            get { return (string)this[(int)Columns.Passwort]; }
            set { this[(int)Columns.Passwort] = value; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public int Firma
        {
            get { return GetInt32((int)Columns.Firma); }
            set { this[(int)Columns.Firma] = value; }
        }

        public string Tel
        {
            get { return (string)this[(int)Columns.Tel]; }
            set { this[(int)Columns.Tel] = value; }
        }

        public string EMail
        {
            get { return (string)this[(int)Columns.EMail]; }
            set { this[(int)Columns.EMail] = value; }
        }

        public string Abteilung
        {
            get { return (string)this[(int)Columns.Abteilung]; }
            set { this[(int)Columns.Abteilung] = value; }
        }

        public string Fax
        {
            get { return (string)this[(int)Columns.Fax]; }
            set { this[(int)Columns.Fax] = value; }
        }

        public string Mobil
        {
            get { return (string)this[(int)Columns.Mobil]; }
            set { this[(int)Columns.Mobil] = value; }
        }

        public string Hinweis
        {
            get { return (string)this[(int)Columns.Hinweis]; }
            set { this[(int)Columns.Hinweis] = value; }
        }

        /// <summary>
        /// The indexer value is cast to Guid?, so a null field yields null instead of a Guid.
        /// </summary>
        public Guid? Salt
        {
            get { return (Guid?)this[(int)Columns.Salt]; }
            set { this[(int)Columns.Salt] = value; }
        }

        /// <summary>
        /// Index 0 binds the ID member to kBenutzer, and 11 binds Salt to iSalt, which
        /// RestoreUnicornBenutzerpass reads when hashing.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kBenutzer");
            base.RegisterColumn(1, "cLogin");
            base.RegisterColumn(2, "cPasswort");
            base.RegisterColumn(3, "cName");
            base.RegisterColumn(4, "kFirma");
            base.RegisterColumn(5, "cTel");
            base.RegisterColumn(6, "cEMail");
            base.RegisterColumn(7, "cAbteilung");
            base.RegisterColumn(8, "cFax");
            base.RegisterColumn(9, "cMobil");
            base.RegisterColumn(10, "cHinweis");
            base.RegisterColumn(11, "iSalt");
        }

        /// <summary>
        /// The login constant is the lookup key in GetOrCreateUnicornBenutzer and the WHERE key in
        /// RestoreUnicornBenutzerpass. If it changes, a user stored under the old login is no
        /// longer found, and a new one is created.
        /// </summary>
        private const string unicornBenutzerName = "Unicorn 2";
        private const string unicornBenutzerLogin = "Draderel";
        private const string unicornBenutzerPass = "<UNICORN_USER_PASSWORD>";

        /// <summary>
        /// Passwort über sql updaten
        /// </summary>
        public static void RestoreUnicornBenutzerpass(DatabaseConnector unicorn, UShop ushop)
        {
            // Errors from loading settings, connecting or running the update are logged as
            // warnings and not rethrown.
            try
            {
                var settings = SettingsConnector.LoadSettings(unicorn, ushop);

                // Every connection setting except Database is copied from the stored settings. The
                // database name is fixed, so the update targets that database whatever the
                // settings name.
                JTLAccess jtla = new JTLAccess
                {
                    CommandTimeout = settings.JtlAccess.CommandTimeout,
                    Company = settings.JtlAccess.Company,
                    Database = "eazybusiness",
                    Instance = settings.JtlAccess.Instance,
                    MaxPoolSize = settings.JtlAccess.MaxPoolSize,
                    MinPoolSize = settings.JtlAccess.MinPoolSize,
                    Password = settings.JtlAccess.Password,
                    Pooling = settings.JtlAccess.Pooling,
                    User = settings.JtlAccess.User
                };

                DatabaseConnector.DoWith(wawi =>
                {
                    // The SQL hashes, with SHA1, the row's salt as text, the literal 'JTL' and the
                    // plain password, and stores the result as a hex string. Because the salt is
                    // read from the row itself, this works for whatever salt the matching row
                    // holds.
                    wawi.Execute(string.Format("UPDATE tBenutzer SET cPasswort=master.dbo.fn_varbintohexsubstring(0, HASHBYTES('SHA1', CONVERT(varchar(255), iSalt)+'JTL'+'{0}'), 1, 0) WHERE cLogin='{1}'", unicornBenutzerPass, unicornBenutzerLogin));
                }, jtla);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Unicorn Benutzer erstellen
        /// </summary>
        public static TBenutzer GetOrCreateUnicornBenutzer(DatabaseConnector unicorn, UShop ushop)
        {
            // Assigned inside the DoWith callback and returned once DoWith finishes.
            TBenutzer result = null;

            // There is no outer catch here, so errors from settings, the connection or the inserts
            // reach the caller. Only the company lookup below is guarded.
            var settings = SettingsConnector.LoadSettings(unicorn, ushop);

            JTLAccess jtla = new JTLAccess
            {
                CommandTimeout = settings.JtlAccess.CommandTimeout,
                Company = settings.JtlAccess.Company,
                Database = "eazybusiness",
                Instance = settings.JtlAccess.Instance,
                MaxPoolSize = settings.JtlAccess.MaxPoolSize,
                MinPoolSize = settings.JtlAccess.MinPoolSize,
                Password = settings.JtlAccess.Password,
                Pooling = settings.JtlAccess.Pooling,
                User = settings.JtlAccess.User
            };


            DatabaseConnector.DoWith(wawi => {

                // Benutzer
                TBenutzer benutzer = wawi.Select<TBenutzer>()
                    .Where(TBenutzer.Columns.Login, unicornBenutzerLogin)
                    .ExecuteFirst();

                // An existing user is returned unchanged; its password, rights and company links
                // are not touched.
                if (benutzer == null)
                {
                    // The salt is generated here and saved with the row.
                    // RestoreUnicornBenutzerpass, called at the end of this branch, then
                    // overwrites the initial Passwort with a hash built from that stored salt.
                    benutzer = new TBenutzer()
                    {
                        Login = unicornBenutzerLogin,
                        Passwort = "<UNICORN_USER_PASSWORD_HASH>",
                        Name = unicornBenutzerName,
                        Firma = 0,
                        Tel = CompanyConstants.marcossoftwareTelephone,
                        EMail = CompanyConstants.marcossoftwareMail,
                        Abteilung = @"telmevik software",
                        Fax = CompanyConstants.marcossoftwareFax,
                        Hinweis = "JTL Wawi - Benutzer für Unicorn 2",
                        Salt = Guid.NewGuid()
                    };
                    wawi.Insert(benutzer);

                    // Benutzerrechte
                    TBenutzerrechte tBenutzerrechte = new TBenutzerrechte()
                    {
                        Benutzer = (int)benutzer.Id,
                        Rechte = 1008889
                    };
                    // The rights row, company links and admin group entry all reference
                    // benutzer.Id, so they are inserted only after the user row.
                    wawi.Insert(tBenutzerrechte);

                    // Benutzerfirma
                    TFirma wawiFirma = new TFirma() { Id = 1 };
                    try
                    {
                        JTLAccess jtlAccess = SettingsConnector.LoadSettings(unicorn, ushop).JtlAccess;
                        wawiFirma = wawi.Select<TFirma>().Where(TFirma.Columns.ID, jtlAccess.Company).ExecuteFirst();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }

                    // One link is written per Mandant row, all pointing at the same company; with
                    // no Mandant rows, no links are written.
                    var mandanten = wawi.Select<TMandant>().Execute();
                    foreach (var mandant in mandanten)
                    {
                        TBenutzerFirma firmaBenutzerZ = new TBenutzerFirma()
                        {
                            Benutzer = (int)benutzer.Id,
                            Firma = (wawiFirma == null) ? 1 : (int)wawiFirma.Id,
                            Mandant = (int)mandant.Id
                        };

                        wawi.Insert(firmaBenutzerZ);
                    }
                    
                    ExceptionUtils.DoCatched(() =>
                    {
                        // If several groups have nIsAdmin = 1, TOP 1 without ORDER BY takes
                        // whichever one the server returns first.
                        wawi.Execute(string.Format("INSERT INTO tRechtBenutzerGruppenZuordnung (kRechtBenutzerGruppe, kBenutzer) VALUES ((SELECT TOP 1 kRechtBenutzerGruppe FROM tRechtBenutzerGruppe WHERE nIsAdmin = 1), {0})", benutzer.Id));
                    });

                    // Restore Benutzerpass
                    RestoreUnicornBenutzerpass(unicorn, ushop);
                }

                // Holds either the user found by login or the one just inserted.
                result = benutzer;
            }, jtla);

            return result;
        }
    }
}
