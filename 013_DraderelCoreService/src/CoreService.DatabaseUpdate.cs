/*
 * Brings the service's databases up to date on a background thread. UpdateDatabases loads the
 * settings and then decides whether an update is due. It does so when the settings flag is set,
 * when SchemeUpdateNeeded reports differences, or when a marker file exists in the environment
 * path. The update runs UpdateScheme, ClearOldSql, UpdateScheme again and ExecuteSqlFile, each
 * wrapped separately in ExceptionUtils.DoCatched. UpdateScheme compares the main database and then
 * the licence database against their types and passes the differences to UpdateDatabase, which
 * finds each object's creation block in the SQL from GetSql and either runs that whole block or
 * adds single columns built by GetColumnQuery. After a manual update,
 * ExecuteUpdateQueriesAndSchedules runs version queries on a further thread, the marker is deleted
 * and the version, token and flags are set.
 */
using Draderel.Utils;
using System;
using Draderel.Common.Logging;
using Draderel.Common.Database;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Common.Database.System;
using Draderel.Common.Settings.Access;
using Draderel.Scheduler.Tasks;
using Draderel.Updater;
using Draderel.Common.Database.Licence;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Draderel.Common.Utils;
using System.Collections.Generic;
using System.ServiceProcess;
namespace Draderel.Core.Service
{
    public partial class CoreService : ServiceExpander
    {
        
        #region Private functions
        #region Database
        /// <summary>
        /// Returns at once: the outer try covers only creating and starting the thread, so
        /// exceptions thrown later inside the thread body never reach its catch.
        /// </summary>
        private static void UpdateDatabases()
        {
            try
            {
                new Thread(() => {
                    var unicorn = new Common.Database.DatabaseConnector();
                    // Connects with the registry master credentials, but to the database named by
                    // UnicornLogin. This connection is shared by every step below.
                    unicorn.Connect(new RegistryMasterLogin { Database = new UnicornLogin().Database }, false);
                    
                    // Loaded once here. This object supplies the UpdateDatabases flag, is saved
                    // again after the flag is cleared, and later provides the token and the
                    // install time.
                    ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                    // Check for database inconsistency - execute update if required
                    bool databaseSchemeUpdate = SchemeUpdateNeeded(unicorn);
                    // The result is only logged here; it takes part in the decision below together
                    // with the flag and the marker file.
                    if (databaseSchemeUpdate)
                    {
                        Log.Info("Database inconsistency detectet, update scheme");
                    }
                    

                    // If manual update was executed
                    bool manualUpdate = false;
                    // The marker file's existence alone signals a manual update. Its content is
                    // never read.
                    string manuellerUpdateFile = Path.Combine(Utils.UnicornEnvironment.EnvironmentPath, "manuellesupdate.txt");
                    manualUpdate = File.Exists(manuellerUpdateFile);
                    if (manualUpdate)
                    {
                        Log.Info("Manual update detectet, update database");
                    }
                    
                    // If database update or sql import is required
                    if (settings.UpdateDatabases || databaseSchemeUpdate || manualUpdate)
                    {
                        Log.Info("Update databases");
                        // The flag is cleared and saved before any step runs, so a failing step
                        // does not leave the flag set. A remaining schema difference would still
                        // trigger the update on the next run through SchemeUpdateNeeded.
                        settings.UpdateDatabases = false;
                        SettingsConnector.SaveSettings(unicorn, "CoreService", settings, false);

                        // UpdateScheme looks at the licence database only when the main database
                        // shows no differences. The second pass, after the first has repaired the
                        // main database and ClearOldSql has run, is therefore the one that can
                        // reach the licence database.
                        ExceptionUtils.DoCatched(() => UpdateScheme(unicorn));
                        ExceptionUtils.DoCatched(() => ClearOldSql(unicorn));
                        ExceptionUtils.DoCatched(() => UpdateScheme(unicorn));
                        ExceptionUtils.DoCatched(ExecuteSqlFile);
                        Log.Info("Databases updated");
                    }
                    // Only the marker file leads here. A flag or schema-triggered update skips the
                    // version handling below.
                    if (manualUpdate)
                    {
                        try
                        {
                            // The current standard version is passed as the version to exclude.
                            // The method starts its own thread and returns before those queries
                            // finish, so the steps below run alongside it.
                            ExecuteUpdateQueriesAndSchedules(Common.VersionUtils.Standardversion.ToString());
                        }
                        catch
                        {
                            // silent
                        }
                        // Deleted only after the follow-up has been started, so the next start no
                        // longer counts as a manual update.
                        FileUtils.DeleteIfExists(manuellerUpdateFile);
                        ExceptionUtils.DoCatched(() => UArtikel.RemovePortalIdSyncFlag(unicorn));

                        try
                        {
                            var apps = SettingsConnector.LoadSettings(unicorn);
                            // The counter is reset on a freshly loaded settings object and saved
                            // with "Core" as the source.
                            apps.ClrProblemCounter = 0;
                            SettingsConnector.SaveSettings(unicorn, "Core", apps, true);
                        }
                        catch (Exception)
                        { }
                        ExceptionUtils.DoCatched(Program.RemoveUpdateFlags);
                        // When the stored token is null, the fixed literal is passed instead, so
                        // SetToken always receives a value.
                        ExceptionUtils.DoCatched(() => Program.SetToken(settings.Token ?? "12345"));

                        // The version steps run only when the running version is lower than the
                        // standard version. An equal or higher version skips them and the
                        // notification.
                        if (Common.VersionUtils.Version < Common.VersionUtils.Standardversion)
                        {
                            // Each of the three version updates sits in its own guard, so a
                            // failure in one does not skip the next. The three updates are
                            // Program, the stored settings and the static version value.
                            ExceptionUtils.DoCatched(() => Program.SetVersion(Common.VersionUtils.Standardversion));
                            try
                            {
                                try
                                {
                                    var apps = SettingsConnector.LoadSettings(unicorn);
                                    apps.Version = Common.VersionUtils.Standardversion;
                                    SettingsConnector.SaveSettings(unicorn, "Core", apps, true);
                                }
                                catch (Exception)
                                {
                                    // silent
                                }
                                try
                                {
                                    Common.VersionUtils.Version = Common.VersionUtils.Standardversion;
                                }
                                catch (Exception)
                                {
                                    // silent
                                }

                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }
                            ExceptionUtils.DoCatched(() => Log.Update("Successfully MANUALLY updated to version {0}", Common.VersionUtils.Standardversion));
                            try
                            {
                                // LoadSettings hands out one cached settings object, so the
                                // version and counter written above are saved with it.
                                settings.LastUpdateInstall = DateTime.Now;
                                // Saved with "GUI" as the source and true as the last argument,
                                // unlike the "CoreService" save at the start.
                                SettingsConnector.SaveSettings(unicorn, "GUI", settings, true);
                            }
                            catch
                            {
                                // silent
                            }
                            // Raises a user-visible notification naming the version now installed.
                            ApplicationSettings.SetGuiNotification($"unicorn 2 wurde erfolgreich manuell geupdatet (Version: {Common.VersionUtils.Standardversion})");
                        }
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
        #region Checks
        /// <summary>
        /// Returns true on the first sign of a difference and never changes anything itself. An
        /// exception other than ConnectException, such as from the first consistency check,
        /// propagates to the update thread.
        /// </summary>
        private static bool SchemeUpdateNeeded(Common.Database.DatabaseConnector unicorn)
        {
            // check unicorn database = without licence database
            if (unicorn.CheckConsistencyExcept(typeof(ULicence), typeof(Draderel.Common.Database.System.SysWaitingTasks)).Count > 0)
            {
                return true;
            }
            var licenceDatabase = new Common.Database.DatabaseConnector();
            try
            {
                // A failed connection to the licence database counts as needing an update, so the
                // update branch runs even though the licence check could not be made.
                licenceDatabase.Connect(new LicenceLogin(), false);
            }
            catch (ConnectException ex)
            {
                Log.Error("Error on connecting to licence database", ex);
                return true;
            }
            // Only the ULicence type is compared on the licence database. Any reported entry, even
            // one with an empty list, makes the result true.
            return licenceDatabase.CheckConsistencyOf(typeof(ULicence)).Count > 0;
        }
        #endregion
        #region Update
        /// <summary>
        /// Repairs at most one database per call: the main database when it differs, otherwise the
        /// licence database. UpdateDatabases calls this twice for that reason.
        /// </summary>
        private static void UpdateScheme(Common.Database.DatabaseConnector unicorn)
        {
            // Starts empty so that a failed check behaves like "no differences" and falls through
            // to the licence branch.
            var unicornErrors = new Dictionary<Type, List<string>>();
            try
            {
                Log.Info("Check unicorn database consistency");
                // ULicence and SysWaitingTasks are left out here. ULicence is handled against the
                // licence database below.
                unicornErrors = unicorn.CheckConsistencyExcept(typeof(ULicence), typeof(Draderel.Common.Database.System.SysWaitingTasks));
            }
            catch (Exception ex)
            {
                Log.Error("Error on checkConsistency {0}", ex.Message);
            }
            if (unicornErrors.Count > 0)
            {
                try
                {
                    Log.Info("Unicorn database updates needet");
                    UpdateDatabase(unicornErrors);
                }
                catch (Exception ex)
                {
                    Log.Error("Error on updating unicorn database {0}", ex.Message);
                }
            }
            else
            {
                Log.Info("No unicorn database updates needet");

                // A new connector for the licence database. It is not shared with the one in
                // SchemeUpdateNeeded.
                var licence = new Common.Database.DatabaseConnector();
                Log.Info("Try connecting to licence database");
                try
                {
                    licence.Connect(new LicenceLogin(), false);
                    Log.Info("Successfully connected");
                }
                catch (ConnectException ex)
                {
                    // A failed connection is only logged. The check below is still attempted; if
                    // it throws, licenceErrors stays empty and no licence update runs.
                    Log.Error("Error on connecting to licence database", ex);
                }
                var licenceErrors = new Dictionary<Type, List<string>>();
                try
                {
                    Log.Info("Check licence database consistency");
                    licenceErrors = licence.CheckConsistencyOf(typeof(ULicence));
                }
                catch (Exception ex)
                {
                    Log.Error("Error on checkConsistency {0}", ex.Message);
                }

                if (licenceErrors.Count > 0)
                {
                    try
                    {
                        Log.Info("Licence database updates needet");
                        // UpdateDatabase chooses its login from the type's full name, not from
                        // this connector, so the licence connection here is used only for the
                        // check.
                        UpdateDatabase(licenceErrors);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error on updating licence database {0}", ex.Message);
                    }
                }
                else
                {
                    Log.Info("No licence database updates needet");
                }
            }
        }

        /// <summary>
        /// Joins five bundled scripts in a fixed order, separated by blank lines. GetCreateBlock
        /// takes the first matching header, so an object defined in an earlier script wins over a
        /// later one.
        /// </summary>
        private static string GetSql()
        {
            string sql = string.Empty;
            sql += Properties.Resources.draderel + "\r\n\r\n" + Properties.Resources.licence + "\r\n\r\n" + Properties.Resources.unicornProcedure + "\r\n\r\n" + Properties.Resources.draderelTrigger + "\r\n\r\n" + Properties.Resources.draderelView;
            return sql;
        }

        /// <summary>
        /// The block of the bundled SQL that creates the object: its header line up to the first
        /// following line that holds ");". Empty when no header names the object.
        /// </summary>
        private static string GetCreateBlock(string sql, string tableName)
        {
            // Once a header is found, created never resets. The rest of the search only collects
            // lines up to the terminator.
            bool created = false;
            string query = string.Empty;
            using (StringReader sr = new StringReader(sql))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Checked before the header test, so the header line itself is never tested
                    // for ");". Only the lines after it can end the block.
                    if (created)
                    {
                        query += line + "\r\n";
                        if (line.Contains(");"))
                        {
                            // Example: the header line, then "CREATE TABLE tShop (", two column
                            // lines, then ");" gives all five lines, each ended with CRLF.
                            break;
                        }
                    }

                    // Four header spellings are accepted: with one or two spaces before WITH
                    // (NOLOCK), and with or without the draderel_ prefix. A header written any
                    // other way is not found and leads to "Couldn't build query".
                    if ((!created && (line.ToUpper().Contains($"CREATE TABLE \"{tableName.ToUpper()}\"")
                            || line.ToUpper().Contains($"IF NOT EXISTS (SELECT * FROM SYSOBJECTS WITH (NOLOCK) WHERE NAME = '{tableName.ToUpper()}'")
                            || line.ToUpper().Contains($"IF NOT EXISTS (SELECT * FROM SYSOBJECTS  WITH (NOLOCK) WHERE NAME = '{tableName.ToUpper()}'")
                            || line.ToUpper().Contains($"IF NOT EXISTS (SELECT * FROM SYSOBJECTS WITH (NOLOCK) WHERE NAME = 'DRADEREL_{tableName.ToUpper()}'")
                            || line.ToUpper().Contains($"IF NOT EXISTS (SELECT * FROM SYSOBJECTS  WITH (NOLOCK) WHERE NAME = 'DRADEREL_{tableName.ToUpper()}'"))))
                    {
                        created = true;
                        // The header line replaces any earlier content, so the block always begins
                        // with it.
                        query = line + "\r\n";
                    }
                }
            }
            return query;
        }

        /// <summary>
        /// The ALTER TABLE statement that adds the missing column, from the first line of the block
        /// that starts with its name. Empty when no line does.
        /// </summary>
        private static string GetColumnQuery(string query, string tableName, string missingColumn)
        {
            string columnQuery = string.Empty;

            using (StringReader sr = new StringReader(query))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines are matched in order and the first match wins. The header or CREATE
                    // line could match only if it starts with the column name.
                    Log.ReleaseVerbose("Check line for missing column: {0}", line);
                    // The line must start with the column name, quoted or not.
                    if (Regex.IsMatch(line, @"^\s*[""\[]?" + Regex.Escape(missingColumn) + @"[""\]]?(\s|$)", RegexOptions.IgnoreCase))
                    {
                        Log.ReleaseVerbose("Found column");
                        // The whole column line, including its type and constraints, is reused as
                        // the column definition.
                        columnQuery = $"ALTER TABLE {tableName} ADD {line}";
                        Log.ReleaseVerbose("ColumnQuery is: {0}", columnQuery);
                        break;
                    }
                }
            }
            if (columnQuery.HasContent())
            {
                // The statement is terminated with ";". Example: "ALTER TABLE tShop ADD "cName"
                // NVARCHAR(255) NULL;". The table name is written as passed in.
                columnQuery = columnQuery.Trim();
                if (columnQuery.LastChar().Equals(","))
                {
                    columnQuery = columnQuery.Substring(0, columnQuery.Length - 1);
                }
                columnQuery += ";";
            }
            return columnQuery;
        }

        /// <summary>
        /// Takes each type with its reported differences. It creates a missing table or view from
        /// its block, or adds each missing column to an existing one. Every statement runs on its
        /// own connection, and a failed statement is logged so the loop continues.
        /// </summary>
        private static void UpdateDatabase(Dictionary<Type, List<string>> unicornErrors)
        {
            Log.Info("Updating database");
            string appToken = string.Empty;
            Common.Database.DatabaseConnector.DoWith(unicorn => {
                try
                {
                    var settings = SettingsConnector.LoadSettings(unicorn);
                    if(settings != null)
                    {
                        appToken = settings.Token;
                    }
                }
                catch (Exception)
                {
                    // silent
                }
            }, new UnicornLogin());
            Log.Info("Check permissions");
            string regToken = string.Empty;
            try
            {
                regToken = RegistryAccess.Get()["Token"];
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
            // Each type is handled on its own: it gets its own login, table list and script
            // lookup.
            foreach (KeyValuePair<Type, List<string>> unicornError in unicornErrors)
            {
                if (unicornError.Key == null || !unicornError.Key.Name.HasContent())
                {
                    continue;
                }
                bool tableExists = false;
                // A type name starting with U maps to a name starting with t. For example, UShop
                // becomes tShop, and other names stay unchanged.
                string tableName = unicornError.Key.Name[0].Equals('U') ? $"t{unicornError.Key.Name.Substring(1)}" : unicornError.Key.Name;
                // isView only changes the wording of the log messages. Views and tables go through
                // the same steps.
                bool isView = tableName.ToLower().StartsWith("v");
                Log.Info("{0}: {1}", isView ? "View" : "Table", tableName);
                List<string> tableInfos = new List<string>();

                MasterLogin login = new MasterLogin();

                // Types whose full name contains "Licence" use the licence database and instance.
                // All others use the main database and instance, and both cases take the password
                // from LicenceLogin.
                if (unicornError.Key.FullName.HasContent() && unicornError.Key.FullName.Contains("Licence"))
                {
                    var licLogin = new LicenceLogin();
                    login.Password = licLogin.Password;
                    login.Database = licLogin.Database;
                    login.Instance = licLogin.Instance;
                }
                else
                {
                    var unLogin = new UnicornLogin();
                    login.Password = new LicenceLogin().Password;
                    login.Database = unLogin.Database;
                    login.Instance = unLogin.Instance;
                }

                Common.Database.DatabaseConnector supportUnicorn = new Common.Database.DatabaseConnector();
                // Opens a separate connection per type just to read the table list.
                supportUnicorn.Connect(login, false);
                foreach (var tableInfo in supportUnicorn.GetTableInfos())
                {
                    // Keeps the part before '!' as the table name. An entry without '!' makes
                    // Substring throw, which ends UpdateDatabase and is logged by the caller's
                    // catch in UpdateScheme.
                    var tblName = tableInfo.Substring(0, tableInfo.IndexOf('!'));
                    if (!tableInfos.Contains(tblName))
                    {
                        tableInfos.Add(tblName);
                    }
                }

                // List.Contains compares case-sensitively, so the name must match the stored
                // spelling exactly.
                if (tableInfos.Contains(tableName))
                {
                    tableExists = true;
                }

                // A table stored with the draderel_ prefix also counts as existing. Without this
                // check, such a table would be created again from the script.
                if (!tableExists && tableInfos.Contains($"draderel_{tableName}"))
                {
                    tableExists = true;
                }

                // The scripts are joined again for every type. An empty result skips only this
                // type.
                string sql = GetSql();
                string query = string.Empty;

                if (!sql.HasContent())
                {
                    Log.Warning("No SQL found");
                    continue;
                }

                query = GetCreateBlock(sql, tableName);

                if (query.HasContent())
                {
                    if (tableExists)
                    {
                        Log.Info("{0} already exists: {1}", isView ? "View" : "Table", tableName.ToUpper());
                        // An empty difference list only logs a warning; the loop below then has
                        // nothing to do.
                        if (unicornError.Value != null && unicornError.Value.Count == 0)
                        {
                            Log.Warning("No missed column found");
                        }
                        foreach (var value in unicornError.Value)
                        {
                            // Turns a message into a bare name, for example Column "cName" not
                            // found → "cName" with quotes and spaces → cName.
                            string missingColumn = value.Replace("Column", string.Empty);
                            missingColumn = missingColumn.Replace("not found", string.Empty);
                            //colun is without spaces e.g. STORENAME not STORE NAME
                            missingColumn = missingColumn.Replace('\"', ' ');
                            missingColumn = missingColumn.Replace(" ", string.Empty);

                            if (!missingColumn.HasContent())
                            {
                                continue;
                            }
                            Log.Info("missing column found: {0}", missingColumn);
                            Log.ReleaseVerbose("Query is {0}", query);
                            // Looks up the column only inside this table's block, so a same-named
                            // column of another table is not used.
                            string columnQuery = GetColumnQuery(query, tableName, missingColumn);
                            if (columnQuery.HasContent())
                            {
                                // A failed ALTER is logged and the next missing column is still
                                // tried.
                                Common.Database.DatabaseConnector.DoWith(unicorn =>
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
                        Log.Info("{0} is missing: {1}", isView ? "View" : "Table", tableName.ToUpper());
                        Common.Database.DatabaseConnector.DoWith(unicorn => {
                            try
                            {
                                // Runs the whole block from the header through the terminator line
                                // as one statement.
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
                    // No header names this object in any script, so nothing is executed for it.
                    Log.ReleaseVerbose("Couldn't build query");
                }
            }
        }
        #endregion
        /// <summary>
        /// Runs between the two UpdateScheme passes in UpdateDatabases. It drops the old trigger,
        /// view, procedure and function scripts on the wawi databases and on the main database, and
        /// the two parts are guarded separately so a wawi failure does not skip the main one.
        /// </summary>
        private static void ClearOldSql(Common.Database.DatabaseConnector unicorn)
        {
            Log.Info("Clear old wawi trigger, views, procedures, functions, ...");
            try
            {
                List<UShop> shops = UShop.GetShops(unicorn, true);
                // The set collects each wawi access once, even if several shops share it, so each
                // is cleared a single time. Whether two accesses count as equal depends on
                // JTLAccess's own equality.
                HashSet<JTLAccess> blockedWawiCount = new HashSet<JTLAccess>();
                foreach (UShop shop in shops)
                {
                    var settings = ShopSettings.Load(unicorn, shop);
                    // Only shops with article sync enabled add their access. Shops without it
                    // leave their wawi untouched.
                    if (settings.SyncArtikel && !blockedWawiCount.Contains(settings.JtlAccess))
                    {
                        blockedWawiCount.Add(settings.JtlAccess);
                    }
                }
                foreach (JTLAccess access in blockedWawiCount)
                {
                    Common.Database.DatabaseConnector.DoWith(wawi => {
                        // Any failure here leaves the remaining accesses uncleared, because the
                        // single catch below ends the whole loop.
                        wawi.Execute(Properties.Resources.wawiClear);
                    }, access);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            Log.Info("Clear old unicorn trigger, views, procedures, functions");
            try
            {
                unicorn.Execute(Properties.Resources.draderelClear);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
        /// <summary>
        /// Runs the version queries on a new thread and returns at once. On that thread it opens
        /// the main database, a master connection and a licence connection for CheckUnicorn, then
        /// CheckWawi for every shop. excludingVersion is passed unchanged to both checks.
        /// </summary>
        public static void ExecuteUpdateQueriesAndSchedules(string excludingVersion = null)
        {
            try
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
                {
                    try {
                        Common.Database.DatabaseConnector.DoWithUnicorn((unicorn) =>
                        {
                            try
                            {
                                // One settings object is shared by CheckUnicorn and every
                                // CheckWawi, and it is saved after each phase.
                                Draderel.Common.Settings.ApplicationSettings appSettings = Draderel.Common.Database.Unicorn.SettingsConnector.LoadSettings(unicorn);

                                // The master connection below uses UnicornLogin's database and
                                // instance with the password from RegistryMasterLogin.
                                Draderel.Common.Database.Unicorn.UnicornLogin permLogin = new Draderel.Common.Database.Unicorn.UnicornLogin();
                                Draderel.Common.Database.Licence.LicenceLogin licLogin = new Draderel.Common.Database.Licence.LicenceLogin();
                                try
                                {
                                    Common.Database.DatabaseConnector.DoWith((master) =>
                                    {
                                        Common.Database.DatabaseConnector.DoWith((licence) =>
                                        {
                                            try
                                            {
                                                // The licence connection always targets the database
                                                // DRADEREL, while reusing the instance and
                                                // credentials from LicenceLogin.
                                                Draderel.Common.UpdateQueries.CheckUnicorn(appSettings, master, unicorn, licence, excludingVersion);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Warning(ex);
                                            }
                                        }, new DatabaseLogin()
                                        {
                                            Database = "DRADEREL",
                                            Instance = licLogin.Instance,
                                            User = licLogin.User,
                                            Password = licLogin.Password
                                        });
                                    }, new Draderel.Common.Database.Unicorn.MasterLogin()
                                    {
                                        Database = permLogin.Database,
                                        Instance = permLogin.Instance,
                                        Password = new Draderel.Common.Database.Unicorn.RegistryMasterLogin().Password
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }
                                // Saving here keeps the result of CheckUnicorn even if a later
                                // shop check fails.
                                SettingsConnector.SaveSettings(unicorn, "Core service", appSettings, false);

                                // Each shop gets its own guard, so a wawi that cannot be reached
                                // does not stop the remaining shops.
                                foreach (var shop in Draderel.Common.Database.Unicorn.UShop.GetShops(unicorn))
                                {
                                    try
                                    {
                                        Draderel.Common.Database.DatabaseConnector.DoWithWawi(unicorn, shop, (wawi) =>
                                        {
                                            try
                                            {
                                                Draderel.Common.UpdateQueries.CheckWawi(appSettings, wawi, excludingVersion);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Warning(ex);
                                            }
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex);
                                    }
                                }
                                // A second save stores the changes made by the shop checks.
                                Draderel.Common.Database.Unicorn.SettingsConnector.SaveSettings(unicorn, "Core service", appSettings, false);
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }
                        });
                    }
                    catch (KeyNotFoundException)
                    {
                        // Only exceptions that escape the inner catch-all, meaning those from
                        // opening the main connection itself, can reach these two handlers.
                        Log.Error("No registry data found");
                    }
                    catch (DatabaseException ex)
                    {
                        Log.Error("Could not execute update queries and schedules");
                        Log.Error(ex);
                    }
                }
                )).Start();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
        #endregion
        #endregion
    }
}
