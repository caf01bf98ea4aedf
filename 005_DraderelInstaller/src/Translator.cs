using System;
using System.Collections.Generic;

namespace Draderel.Installer
{
    /// <summary>
    /// Texts of the installer's pages in German and English. An unknown key is returned as it is.
    /// </summary>
    public static class Translator
    {
        private static readonly string[] Languages = {"de", "en"};

        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            {"txtOptions", new[] {"Optionen", "Options"}},
            {"txtInstallationFolder", new[] {"Installationsverzeichnis", "Installation folder"}},
            {"txtDatabaseServer", new[] {"Datenbankserver", "Database server"}},
            {"txtSqlServerInstance", new[] {"SQL Server-Instanz", "SQL Server instance"}},
            {"txtSaPassword", new[] {"sa-Passwort", "sa password"}},
            {"txtNext", new[] {"Weiter", "Next"}},
            {"txtDatabase", new[] {"Datenbank", "Database"}},
            {"txtCreateUserAndTables", new[] {"Datenbankbenutzer und Tabellen anlegen", "Create the database user and the tables"}},
            {"txtUser", new[] {"Benutzer", "User"}},
            {"txtPasswort", new[] {"Passwort", "Password"}},
            {"txtCreateTables", new[] {"Tabellen anlegen", "Create the tables"}},
            {"txtStart", new[] {"Starten", "Start"}},
            {"txtUsernameHasToStartWithAChart", new[] {"Der Benutzername muss mit einem Buchstaben beginnen.", "The user name has to start with a letter."}},
            {"txtUsernameHasWhitespaces", new[] {"Der Benutzername darf keine Leerzeichen enthalten.", "The user name must not contain spaces."}},
            {"txtUsernameHasSonderzeichen", new[] {"Der Benutzername darf keine Sonderzeichen enthalten.", "The user name must not contain special characters."}},
            {"txtUsernameCantBeSA", new[] {"Der Benutzername darf nicht sa sein.", "The user name must not be sa."}},
            {"txtUserIsReserved", new[] {"Der Benutzername ist ein reserviertes Wort von SQL Server.", "The user name is a reserved word of SQL Server."}},
            {"txtPasswordHasToStartWithAChart", new[] {"Das Passwort muss mit einem Buchstaben beginnen.", "The password has to start with a letter."}},
            {"txtPassIsReserved", new[] {"Das Passwort ist ein reserviertes Wort von SQL Server.", "The password is a reserved word of SQL Server."}},
            {"txtPasswordNotSafe", new[] {"Das Passwort ist nicht sicher: 8 bis 128 Zeichen, drei von Großbuchstaben, Kleinbuchstaben, Ziffern und ! $ # %, ohne den Benutzernamen.", "The password is not safe: 8 to 128 characters, three of upper case, lower case, digits and ! $ # %, without the user name."}},
            {"txtDBNotFilled", new[] {"Die Datenbanken konnten nicht angelegt werden. Details stehen im Protokoll.", "The databases could not be created. The log has the details."}},
            {"txtInstallWasSuccessfully", new[] {"Die Installation war erfolgreich", "The installation was successful"}},
            {"txtPleaseChooseNextStep", new[] {"Bitte wählen Sie den nächsten Schritt", "Please choose the next step"}},
            {"txtStartInitialConfigWizard", new[] {"Einrichtungsassistenten starten", "Start the initial configuration wizard"}},
            {"txtOpenDocumentation", new[] {"Dokumentation öffnen", "Open the documentation"}},
            {"txtOpenGUI", new[] {"unicorn 2 öffnen", "Open unicorn 2"}},
            {"txtBackToDesktop", new[] {"Zurück zum Desktop", "Back to the desktop"}},
            {"txtAnnotation", new[] {"Anmerkung", "Note"}},
            {"txtAnnotationLong", new[] {"Der Einrichtungsassistent führt Sie durch die ersten Einstellungen von unicorn 2. Sie können ihn später jederzeit aus unicorn 2 heraus starten.", "The initial configuration wizard leads you through the first settings of unicorn 2. You can start it from unicorn 2 at any time later."}},
            {"txtFinish", new[] {"Fertigstellen", "Finish"}}
        };

        private static int language;

        /// <summary>
        /// The supported language for a two-letter code; English for any language without texts.
        /// </summary>
        public static string GetLanguage(string twoLetterIsoLanguageName)
        {
            var index = Array.IndexOf(Languages, (twoLetterIsoLanguageName ?? string.Empty).Trim().ToLower());
            return Languages[index < 0 ? 1 : index];
        }

        public static void Change(string lang)
        {
            language = Array.IndexOf(Languages, GetLanguage(lang));
        }

        public static string GetText(string key)
        {
            string[] texts;
            return Texts.TryGetValue(key, out texts) ? texts[language] : key;
        }
    }
}
