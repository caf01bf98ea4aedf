/*
 * Applies one versioned update. It records the new version, connects to the unicorn database and
 * sets the update-databases flag. It then runs clearing scripts on the wawi databases of syncing
 * shops and on unicorn, checks the schema and repairs any differences, and finally stores the
 * version, sends a notification mail and resets a problem counter. Apply drives the whole flow and
 * calls UpdateDatabase only when a consistency check reports differences. UpdateDatabase searches
 * the joined scripts from getSQL for the table's statement and either creates the table or adds
 * each reported column. A single settings object loaded in Apply is changed and saved several
 * times along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.System;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Licence;
using Draderel.Updater.Properties;

namespace Draderel.Updater
{
    /// <summary>
    /// Each instance is built from an update version and a required main version. The constructor
    /// decides once whether the update was already applied, and for such instances Apply returns
    /// without doing anything.
    /// </summary>
    public class Update
    {
        /// <summary>
        /// Read only in Apply's token condition and assigned nowhere in this class, so it keeps its
        /// default false and the token comparison there is skipped.
        /// </summary>
        public static readonly bool CHECKTOKEN;

        /// <summary>
        /// The digits of the update version joined into one integer; UpdateProvider sorts updates
        /// by this value.
        /// </summary>
        internal int UpdateNumber
        {
            get { return updateNumber; }
        }

        internal Version NeededMainVersion
        {
            get { return neededMainVersion; }
        }

        internal bool Applied
        {
            get { return applied; }
        }

        /// <summary>
        /// The initializers give VersionUtils.Standardversion and the number 1 as defaults, but the
        /// only constructor overwrites both versions and the number.
        /// </summary>
        private readonly Version neededMainVersion = VersionUtils.Standardversion;
        private readonly bool applied;
        private readonly int updateNumber = 1;
        private readonly Version updateVersion = VersionUtils.Standardversion;

        internal Update(Version updateVersion, Version neededMainVersion)
        {
            this.updateVersion = updateVersion;
            this.neededMainVersion = neededMainVersion;

            // Keeps only the digits of the version text, e.g. 2.3.14 becomes "2314" and then 2314.
            // Different versions can give the same number, e.g. 2.31 and 2.3.1 both give 231, and
            // Convert.ToInt32 throws OverflowException when the digits exceed Int32.MaxValue.
            this.updateNumber = Convert.ToInt32(Regex.Replace(updateVersion.ToString(), @"[^\d]", ""));

            // Must run after updateNumber is computed, because that number is what VersionManager
            // is asked about; applied is readonly, so this answer is fixed for the life of the
            // instance.
            if (VersionManager.IsUpdateApplied(this.updateNumber))
            {
                this.applied = true;
            }
        }

        /// <summary>
        /// Runs the full update for one version. Most steps catch and log their own exceptions so
        /// later steps still run, but exceptions from SettingsConnector.LoadSettings and from the
        /// connection opened inside UpdateDatabase are not caught here and reach the caller.
        /// </summary>
        internal void Apply()
        {
            Log.Info("Update on apply");

            if (this.applied)
            {
                return;
            }

            // When VersionManager.IsVersionHigherOrEqual returns false, Apply stops before any
            // version write or database work.
            if (!VersionManager.IsVersionHigherOrEqual(this.updateVersion))
            {
                Log.Info("Updateversion was lower or equal installed version");
                return;
            }

            Log.Info("Installing update successed");

            Log.Info("Write updateversion {0} to registry", this.updateVersion);
            // The installed version is written before any database work, so it stays updated even
            // if the unicorn connection below fails and every database step is skipped.
            VersionManager.Version = this.updateVersion;

            Log.Info("Try connecting to unicorn database");
            DatabaseConnector unicorn = new DatabaseConnector();
            // Only ConnectException is caught. In that case connected stays false and every
            // remaining step, including the settings saves and the mail, is skipped.
            bool connected = false;
            try
            {
                unicorn.Connect(new UnicornLogin(), false);
                connected = true;
            }
            catch (ConnectException ex)
            {
                Log.Error("Error on connecting to unicorn database", ex);
            }

            if (connected)
            {
                Log.Info("Successfully connected");

                // Loaded outside any try, so a failure here leaves Apply by exception; the same
                // object is modified and saved by the later steps.
                ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);

                try
                {
                    Log.Info("Set update databases flag");
                    // Saved at once, so the flag is stored even if later steps fail; a save
                    // failure is only logged as a warning.
                    settings.UpdateDatabases = true;
                    SettingsConnector.SaveSettingsWithoutDelete(unicorn, "Updater.Apply()", settings);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }

                Log.Info("Clear old wawi trigger, views, procedures, functions");
                try
                {
                    // Collects the access data of each shop with article sync enabled. The HashSet
                    // drops accesses that compare equal, so shops with equal access data lead to
                    // one run of the clear script.
                    List<UShop> shops = UShop.GetShops(unicorn, true);
                    HashSet<JTLAccess> accesses = new HashSet<JTLAccess>();
                    foreach (UShop shop in shops)
                    {
                        ShopSettings shopSettings = ShopSettings.Load(unicorn, shop);
                        if (!shopSettings.SyncArtikel)
                        {
                            continue;
                        }

                        accesses.Add(shopSettings.JtlAccess);
                    }

                    foreach (JTLAccess access in accesses)
                    {
                        // Each access gets its own connection through DatabaseConnector.DoWith and
                        // runs the wawiClear resource script, wrapped by ExceptionUtils.DoCatched
                        // at Verbose log level.
                        ExceptionUtils.DoCatched(() =>
                        {
                            DatabaseConnector.DoWith(wawi =>
                            {
                                wawi.Execute(Properties.Resources.wawiClear);
                            }, access);
                        }, false, Log.LogLevel.Verbose);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }

                Log.Info("Clear old unicorn trigger, views, procedures, functions");
                try
                {
                    // Runs the draderelClear resource script on the open unicorn connection; a
                    // failure is logged and the consistency check still runs.
                    unicorn.Execute(Properties.Resources.draderelClear);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }

                // Starts empty so that a failed check counts as no differences and leads into the
                // licence branch instead of UpdateDatabase.
                Dictionary<Type, List<string>> errors = new Dictionary<Type, List<string>>();
                try
                {
                    Log.Info("Check unicorn database consistency");
                    // ULicence and SysWaitingTasks are left out here; ULicence is checked against
                    // the licence database below. The result maps each entity type with
                    // differences to its messages, which UpdateDatabase reads as missing-column
                    // reports.
                    errors = unicorn.CheckConsistencyExcept(new[] { typeof(ULicence), typeof(SysWaitingTasks) });
                }
                catch (Exception ex)
                {
                    Log.Error("Error on checkConsistency {0}", ex.Message);
                }

                if (errors.Count > 0)
                {
                    Log.Info("Unicorn database updates needet");
                    UpdateDatabase(errors);
                }
                else
                {
                    Log.Info("No unicorn database updates needet");

                    // The licence database is checked only when the unicorn check found nothing,
                    // so when both have differences only the unicorn ones are handled in this run.
                    DatabaseConnector licence = new DatabaseConnector();
                    Log.Info("Try connecting to licence database");
                    try
                    {
                        licence.Connect(new LicenceLogin(), false);
                        Log.Info("Successfully connected");
                    }
                    catch (ConnectException ex)
                    {
                        // A failed connect is only logged; the consistency call below then runs on
                        // the unconnected connector, and any exception from it is caught and
                        // logged.
                        Log.Error("Error on connecting to licence database", ex);
                    }

                    Dictionary<Type, List<string>> licenceErrors = new Dictionary<Type, List<string>>();
                    try
                    {
                        Log.Info("Check licence database consistency");
                        licenceErrors = licence.CheckConsistencyOf(new[] { typeof(ULicence) });
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error on checkConsistency {0}", ex.Message);
                    }

                    // Licence differences go through the same UpdateDatabase; the key type's full
                    // name contains "Licence", which selects the licence login there.
                    if (licenceErrors.Count > 0)
                    {
                        Log.Info("Licence database updates needet");
                        UpdateDatabase(licenceErrors);
                    }
                    else
                    {
                        Log.Info("No licence database updates needet");
                    }
                }

                // Runs whatever the outcome of the schema checks was, using the still-open unicorn
                // connection.
                ExceptionUtils.DoCatched(() =>
                {
                    UArtikel.RemovePortalIdSyncFlag(unicorn);
                }, false, Log.LogLevel.Verbose);


                // Because CHECKTOKEN is false, the short-circuit OR enters the block without
                // reading the registry. If it were true, the settings token (or "noAppToken" when
                // null) would have to equal the registry Token value (or "noRegToken").
                if (CHECKTOKEN == false || ((settings.Token ?? "noAppToken")).Equals(((RegistryAccess.Get()["Token"]) ?? "noRegToken")))
                {
                    Log.Info("Write updateversion {0} to database", this.updateVersion);
                    // Copies VersionManager.Version, set to updateVersion at the start of Apply,
                    // into the database settings and saves it immediately.
                    settings.Version = VersionManager.Version;
                    SettingsConnector.SaveSettingsWithoutDelete(unicorn, "Updater.Apply()", settings);

                    Log.Info("Create mail notification");
                    try
                    {
                        // compiling mail layout
                        string mailText = string.Empty;
                        // Plain-text body. Date and time come from the local clock at build time,
                        // formatted as day.month.year and 24-hour time.
                        StringBuilder mailTextBuilder = new StringBuilder();
                        mailTextBuilder.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                        mailTextBuilder.AppendLine(string.Format(""));

                        mailTextBuilder.AppendLine(string.Format("wir möchten Sie hiermit informieren, dass unicorn 2 am {0} um {1} Uhr", DateTime.Now.ToString("dd.MM.yyyy"), DateTime.Now.ToString("HH:mm:ss")));
                        mailTextBuilder.AppendLine(string.Format("erfolgreich automatisch auf Version {0} geupdatet wurde.", this.updateVersion));

                        mailTextBuilder.AppendLine(string.Format(""));
                        mailTextBuilder.AppendLine(string.Format("Mit freundlichen Grüßen"));
                        mailTextBuilder.AppendLine(string.Format("und den besten Wünschen,"));
                        mailTextBuilder.AppendLine(string.Format(""));
                        mailTextBuilder.AppendLine(string.Format("telmevik software"));
                        mailText = mailTextBuilder.ToString();

                        // compiling html layout
                        string htmlText = string.Empty;
                        StringBuilder htmlTextBuilder = new StringBuilder();
                        // HTML body with the same content; here placeholder {0} is the version and
                        // {1} and {2} are date and time.
                        htmlTextBuilder.AppendLine(string.Format("<br><br>wir möchten Sie hiermit informieren, dass unicorn 2 am {1} um {2} Uhr erfolgreich automatisch auf Version {0} geupdatet wurde.<br><br>", this.updateVersion, DateTime.Now.ToString("dd.MM.yyyy"), DateTime.Now.ToString("HH:mm:ss")));
                        htmlText = htmlTextBuilder.ToString();

                        // Recipients are chosen in this order. If MailWarningMail contains ';', it
                        // is split and each part with an '@' is trimmed and kept, e.g. "a@x; b@y;"
                        // gives two addresses and the empty last part is dropped. Otherwise a
                        // non-blank MailWarningMail containing '@' is used whole. Otherwise the
                        // licence e-mail is used, if any.
                        List<string> mailAddresses = new List<string>();
                        string licencemail = string.Empty;
                        // Fetched over a separate connection with every exception swallowed, so it
                        // stays empty when the licence database is unreachable; it is only the
                        // last recipient fallback.
                        try
                        {
                            DatabaseConnector.DoWith(licence =>
                            {
                                licencemail = Lic.GetEMail(licence);
                            }, new LicenceLogin());
                        }
                        catch
                        {
                        }
                        // compiling mail adresses
                        if (settings.MailWarningMail.HasContent() 
                            && settings.MailWarningMail.Contains(";"))
                        {
                            foreach (string mailAddress in settings.MailWarningMail.Split(new[] { ';' }))
                            {
                                if (mailAddress.Contains("@"))
                                {
                                    mailAddresses.Add(mailAddress.Replace(";", string.Empty).Trim());
                                }
                            }
                        }
                        else if (settings.MailWarningMail.HasContent()
                          && settings.MailWarningMail.Trim().HasContent()
                          && settings.MailWarningMail.Contains("@"))
                        {
                            // Added as stored, without trimming.
                            mailAddresses.Add(settings.MailWarningMail);
                        }
                        else if (licencemail.HasContent())
                        {
                            mailAddresses.Add(licencemail);
                        }

                        // sending mail
                        if (mailAddresses.Count > 0)
                        {

                            foreach (string mailAddress in mailAddresses)
                            {
                                // Only logs each recipient; one mail is sent to all of them
                                // together below.
                                Log.Info("Now send mail to: {0}", mailAddress);
                            }

                            Mailer mailer = new Mailer
                            {
                                from = "noreply@telmevik-software.example",
                                to = mailAddresses,
                                subject = string.Format("unicorn 2 wurde automatisch geupdatet auf Version {0}", this.updateVersion),
                                textPlain = mailText,
                                server = "mailout.telmevik-software.example",
                                port = 587,
                                login = "<smtp-login>",
                                pass = "<smtp-password>"
                            };

                            // Adds the HTML variant from a greeting line and htmlText. Send
                            // reports failure by returning false, while exceptions from any mail
                            // step fall to the outer catch, which logs them at Info level and lets
                            // the update continue.
                            mailer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", htmlText);
                            if (mailer.Send())
                            {
                                Log.Info("Successfully sent mail");
                            }
                            else
                            {
                                Log.Info("Problems on sending mail");
                            }
                        }
                        else
                        {
                            Log.Info("No mailadresses found for sending update notification");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Info("Problems on sending mail: {0}", ex.Message);
                    }

                    Log.Update("Successfully updated to version {0}", this.updateVersion);

                    try
                    {
                        // Assigned here but not saved; it reaches the database only through the
                        // save after ClrProblemCounter is reset below.
                        settings.LastUpdateInstall = DateTime.Now;
                    }
                    catch
                    {
                    }
                    ApplicationSettings.SetGuiNotification(string.Format("unicorn 2 wurde erfolgreich geupdatet (Version: {0})", this.updateVersion));
                }
                // Runs whenever the unicorn connection succeeded, even if the token condition
                // skipped the version write. It resets ClrProblemCounter and stores it together
                // with LastUpdateInstall, ignoring any failure.
                try
                {
                    settings.ClrProblemCounter = 0;
                    SettingsConnector.SaveSettingsWithoutDelete(unicorn, "Updater.Update.Apply()", settings);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Joins five embedded scripts in a fixed order with a blank line between them.
        /// UpdateDatabase takes the first matching table statement, so for a table defined in more
        /// than one script the earlier script wins.
        /// </summary>
        private static string getSQL()
        {
            string sqlContent = string.Empty;
            sqlContent = sqlContent + Resources.draderel;
            sqlContent = sqlContent + "\r\n\r\n" + Resources.licence;
            sqlContent = sqlContent + "\r\n\r\n" + Resources.unicornProcedure;
            sqlContent = sqlContent + "\r\n\r\n" + Resources.draderelTrigger;
            sqlContent = sqlContent + "\r\n\r\n" + Resources.draderelView;
            return sqlContent;
        }

        /// <summary>
        /// For each entity type in the dictionary, derives the table name, connects with login data
        /// chosen by the type's full name and lists the existing tables. It then either creates the
        /// missing table from its script statement or adds each reported column with ALTER TABLE.
        /// SQL execution errors are logged per statement, but a failed connect or table listing
        /// ends the method with the exception.
        /// </summary>
        private static void UpdateDatabase(Dictionary<Type, List<string>> unicornErrors)
        {
            Log.Info("Updating database");

            // get the apptoken from database
            string appToken = string.Empty;
            DatabaseConnector.DoWith(unicorn =>
            {
                try
                {
                    ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                    if (settings != null)
                        appToken = settings.Token;
                }
                catch
                {
                }
            }, new UnicornLogin());

            Log.Info("Check permissions");

            string registryToken = string.Empty;
            try
            {
                registryToken = (RegistryAccess.Get()["Token"]) ?? "noRegToken";
            }
            catch
            {
            }

            if (unicornErrors.Count > 0)
            {
                Log.Info("Update database schema");
            }
            else
            {
                Log.Info("No database schema update required");
            }

            foreach (var unicornError in unicornErrors)
            {
                // Entries with a null key or an empty type name are skipped.
                if (unicornError.Key != null && unicornError.Key.Name.HasContent())
                {
                    bool tableExists = false;
                    // Type names starting with 'U' map to a table with a leading 't', e.g.
                    // ULicence gives tLicence; other names are kept, e.g. SysWaitingTasks.
                    string tableName = unicornError.Key.Name[0].Equals('U') ? "t" + unicornError.Key.Name.Substring(1) : unicornError.Key.Name;
                    Log.Info("Table: {0}", tableName);

                    // check if table exists in the database
                    List<string> dbtables = new List<string>();
                    // Types whose full name contains "Licence" use the licence database and
                    // instance, and all others use the unicorn database and instance; in both
                    // cases the password comes from LicenceLogin.
                    MasterLogin login = new MasterLogin();
                    if (unicornError.Key.FullName.HasContent() && unicornError.Key.FullName.Contains("Licence"))
                    {
                        LicenceLogin licence = new LicenceLogin();
                        login.Password = licence.Password;
                        login.Database = licence.Database;
                        login.Instance = licence.Instance;
                    }
                    else
                    {
                        UnicornLogin unicornDb = new UnicornLogin();
                        login.Password = new LicenceLogin().Password;
                        login.Database = unicornDb.Database;
                        login.Instance = unicornDb.Instance;
                    }

                    DatabaseConnector checkConnection = new DatabaseConnector();
                    // A new connection is opened for every entity type and is not guarded, so a
                    // connect failure propagates through Apply.
                    checkConnection.Connect(login, false);

                    foreach (string tableInfo in checkConnection.GetTableInfos())
                    {
                        // Each entry is read as a table name followed by '!' and more text, e.g.
                        // "tFoo!colA" gives "tFoo"; an entry without '!' makes Substring throw. A
                        // repeated name is stored only once.
                        string currentTableName = tableInfo.Substring(0, tableInfo.IndexOf('!'));
                        if (!dbtables.Contains(currentTableName))
                        {
                            dbtables.Add(currentTableName);
                        }
                    }

                    // This is an ordinal, case-sensitive comparison, unlike the script search
                    // below, which upper-cases both sides.
                    if (dbtables.Contains(tableName))
                    {
                        tableExists = true;
                    }

                    // get source with sql
                    string sqlContent = getSQL();
                    // lineFound marks that the statement's start line was seen; from then on query
                    // collects every following line up to and including the first line containing
                    // ");".
                    bool lineFound = false;
                    string query = string.Empty;

                    if (sqlContent.HasContent())
                    {
                        using (StringReader reader = new StringReader(sqlContent))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (lineFound)
                                {
                                    query += line + "\r\n";
                                    if (line.Contains(");"))
                                    {
                                        break;
                                    }
                                }
                                // A start line is either a CREATE TABLE with the quoted name or an
                                // IF NOT EXISTS sysobjects lookup, with one or two spaces before
                                // WITH and the name with or without the DRADEREL_ prefix, all
                                // compared in upper case. The start line itself is not tested for
                                // ");", so a one-line statement keeps collecting until the next
                                // line that has it.
                                if (!lineFound && (line.ToUpper().Contains(string.Format("CREATE TABLE \"{0}\"", tableName.ToUpper()))
                                    || line.ToUpper().Contains(string.Format("IF NOT EXISTS (SELECT * FROM SYSOBJECTS WITH (NOLOCK) WHERE NAME = '{0}'", tableName.ToUpper()))
                                    || line.ToUpper().Contains(string.Format("IF NOT EXISTS (SELECT * FROM SYSOBJECTS  WITH (NOLOCK) WHERE NAME = '{0}'", tableName.ToUpper()))
                                    || (line.ToUpper().Contains(string.Format("IF NOT EXISTS (SELECT * FROM SYSOBJECTS WITH (NOLOCK) WHERE NAME = 'DRADEREL_{0}'", tableName.ToUpper())))
                                    || line.ToUpper().Contains(string.Format("IF NOT EXISTS (SELECT * FROM SYSOBJECTS  WITH (NOLOCK) WHERE NAME = 'DRADEREL_{0}'", tableName.ToUpper()))
                                    ))
                                {
                                    lineFound = true;
                                    query = line + "\r\n";
                                }
                            }
                        }

                        // An empty query means no start line for this table was found in any
                        // script.
                        if (query.HasContent())
                        {
                            if (tableExists)
                            {
                                Log.Info("Table / view / trigger / procedure / function already exists: {0}", tableName.ToUpper());

                                // An empty message list only produces a warning, and nothing is
                                // executed for the table.
                                if (unicornError.Value != null && unicornError.Value.Count == 0)
                                {
                                    Log.Warning("No missed column found");
                                }
                                foreach (string exceptionMessage in unicornError.Value)
                                {
                                    // Reduces a message such as Column "cName" not found to cName
                                    // by removing the fixed words, the quotes and all spaces.
                                    string missingColumn = exceptionMessage.Replace("Column", string.Empty);
                                    missingColumn = missingColumn.Replace("not found", string.Empty);
                                    missingColumn = missingColumn.Replace('"', ' ');
                                    missingColumn = missingColumn.Replace(" ", string.Empty);

                                    Log.Info("missing column found: {0}", missingColumn);
                                    Log.ReleaseVerbose("Tablequery is {0}", query);

                                    // read sql file line by line to find missing column
                                    string columnQuery = string.Empty;
                                    using (StringReader queryReader = new StringReader(query))
                                    {
                                        string queryLine;
                                        while ((queryLine = queryReader.ReadLine()) != null)
                                        {
                                            Log.ReleaseVerbose("Check line for missing column: {0}", queryLine);
                                            // Matches a line whose first word is the column name,
                                            // optionally in double quotes or brackets, followed by
                                            // whitespace or the line end, ignoring case.
                                            // Regex.Escape keeps special characters in the name
                                            // literal, and only the first matching line is used.
                                            if (Regex.IsMatch(queryLine, @"^\s*[""\[]?" + Regex.Escape(missingColumn) + @"[""\]]?(\s|$)", RegexOptions.IgnoreCase))
                                            {
                                                Log.ReleaseVerbose("Found column");
                                                // The whole script line becomes the column
                                                // definition, e.g. "cName" VARCHAR(50) NULL, gives
                                                // ALTER TABLE tFoo ADD "cName" VARCHAR(50) NULL,
                                                // (with the line's indentation kept), still ending
                                                // in a comma at this point.
                                                columnQuery = string.Format("ALTER TABLE {0} ADD {1}", tableName, queryLine);
                                                Log.ReleaseVerbose("ColumnQuery is: {0}", columnQuery);
                                                break;
                                            }
                                        }
                                    }

                                    if (columnQuery.HasContent())
                                    {
                                        // Trims the text, removes a trailing comma left from the
                                        // column list and ends the statement with ';', so the
                                        // example ends in NULL;.
                                        columnQuery = columnQuery.Trim();
                                        if (TextUtils.LastChar(columnQuery).Equals(","))
                                        {
                                            columnQuery = columnQuery.Substring(0, columnQuery.Length - 1);
                                        }
                                        columnQuery += ";";

                                        // Each column is added over its own connection with the
                                        // same login; an error is logged and the remaining columns
                                        // are still tried.
                                        DatabaseConnector.DoWith(unicorn =>
                                        {
                                            try
                                            {
                                                Log.Info("Add column {0} to table {1}", missingColumn, tableName);
                                                Log.Info("Try execute: {0}", columnQuery);
                                                unicorn.Execute(columnQuery);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Error(ex.Message);
                                            }
                                        }, login);
                                    }
                                    else
                                    {
                                        Log.Warning("ColumnQuery is empty!");
                                    }
                                }
                            }
                            else
                            {
                                Log.Info("Table / view / trigger / procedure / function is missing: {0}", tableName.ToUpper());
                                // Executes the whole collected statement, including its IF NOT
                                // EXISTS guard line when present, on the login's database; an
                                // error is only logged.
                                DatabaseConnector.DoWith(unicorn =>
                                {
                                    try
                                    {
                                        if (tableExists)
                                        {
                                            Log.Info("Create table / view / trigger / procedure / function: {0}", tableName);
                                        }
                                        unicorn.Execute(query);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex.Message);
                                    }
                                }, login);
                            }
                        }
                        else
                        {
                            Log.Warning("Couldn't build query");
                        }
                    }
                    else
                    {
                        Log.Warning("No SQL found");
                    }
                }
            }
        }
    }
}
