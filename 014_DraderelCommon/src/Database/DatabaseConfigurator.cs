/*
 * Wraps one SqlConnection for setup work on a SQL Server instance. It connects with validated
 * login data, creates a database from a Database script, and creates a login and database user
 * with permissions. It also backs up and restores databases in the folder that holds master.mdf.
 * Most operations bracket their work with the detector's Enter and Leave, and the Execute and
 * ExecuteAs helpers they call enter it again inside that bracket. Names reach T-SQL through
 * Identifier (bracket quoting) and text through Literal (doubled single quotes). Connect must
 * succeed before any query runs.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using System.Security.Principal;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using DirectoryUtils = Draderel.Utils.DirectoryUtils;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Draderel.Common.Database
{
    public class DatabaseConfigurator : IDisposable
    {
        #region Constants

        /// <summary>
        /// {0} is the escaped login name for the existence check, {1} the bracketed name, {2} the
        /// escaped password; the default database is fixed to DRADEREL.
        /// </summary>
        private const string CreateUserLoginQuery = " IF NOT EXISTS (SELECT name FROM master.sys.server_principals WHERE name = '{0}') " +
                                                    "BEGIN " +
                                                    "CREATE LOGIN {1} WITH " +
                                                    "PASSWORD = '{2}', " +
                                                    "DEFAULT_DATABASE = DRADEREL, " +
                                                    "DEFAULT_LANGUAGE = English, " +
                                                    "CHECK_EXPIRATION = OFF, " +
                                                    "CHECK_POLICY = ON " +
                                                    "END";

        /// <summary>
        /// {0} is the escaped user name for the existence check, {1} the bracketed database and {2}
        /// the bracketed user. USE changes the database context of the connection, and that context
        /// stays for the later commands sent on it.
        /// </summary>
        private const string CreateUserQuery = " USE {1}; IF NOT EXISTS (SELECT name FROM sys.database_principals WHERE name = '{0}') " +
                                               "BEGIN " +
                                               "CREATE USER {2} FOR LOGIN {2} " +
                                               "END";

        /// <summary>
        /// Database-level grants apply in the current database context. They therefore rely on the
        /// USE in CreateUserQuery having run first on this connection.
        /// </summary>
        private const string GrandUserPermissionsQuery = " GRANT CREATE TABLE TO {0}; " +
                                                         "GRANT CREATE TABLE TO {0}; " +
                                                         "GRANT DELETE TO {0}; " +
                                                         "GRANT EXECUTE TO {0}; " +
                                                         "GRANT INSERT TO {0}; " +
                                                         "GRANT SELECT TO {0}; " +
                                                         "GRANT UPDATE TO {0};";

        /// <summary>
        /// Reads the physical path of master's primary data file and cuts it just before
        /// "master.mdf". LOWER makes the match case-insensitive. For example,
        /// D:\SQL\DATA\master.mdf yields D:\SQL\DATA\, with the trailing backslash.
        /// </summary>
        private const string DataPathQuery = "SELECT SUBSTRING(physical_name, 1, CHARINDEX(N'master.mdf', LOWER(physical_name)) - 1) " +
                                             "FROM master.sys.master_files " +
                                             "WHERE database_id = 1 AND file_id = 1";

        #endregion

        #region Connection

        /// <summary>
        /// Tracks entry into this object's operations; every Enter in the shown methods is paired
        /// with a Leave on their normal path.
        /// </summary>
        readonly ConcurrentAccessDetector detector = new ConcurrentAccessDetector();

        /// <summary>
        /// Starts as an unopened connection so Connected can read State before Connect has run.
        /// </summary>
        private SqlConnection connection = new SqlConnection();

        public void Connect(ILogin login)
        {
            // Every character of the password is replaced with '*', so the log shows only its
            // length.
            Log.Verbose("Connecting to {0}@{1} as {2}/{3} ", login.Database, login.Instance, login.User, Regex.Replace(login.Password, ".", "*"));
            // Uses a connect timeout of 9 seconds.
            Connect(login, 9);
        }

        public void Connect(ILogin login, int timeout)
        {
            detector.Enter();

            if (Connected)
            {
                // Leave returns the exception it is given, so leaving the detector and throwing
                // happen in one expression.
                throw detector.Leave(new System.Exception("Already connected"));
            }

            StringBuilder errorMessages = new StringBuilder();
            errorMessages.AppendLine("Invalid login data:");
            // Remembers the header length. Any appended error message makes Length exceed it, so
            // every empty field is reported together in a single ConnectException.
            int org = errorMessages.Length;

            if (!TextUtils.HasContent(login.Instance, false))
            {
                errorMessages.AppendLine("Instance name must not be empty!");
            }

            if (!TextUtils.HasContent(login.Database, false))
            {
                errorMessages.AppendLine("Database name must not be empty!");
            }

            if (!TextUtils.HasContent(login.User, false))
            {
                errorMessages.AppendLine("User name must not be empty!");
            }

            if (!TextUtils.HasContent(login.Password, false))
            {
                errorMessages.AppendLine("Password must not be empty!");
            }

            if (errorMessages.Length > org)
            {
                // ConnectException puts "Could not connect to database with: " in front of this
                // text.
                throw new ConnectException(errorMessages.ToString(), null);
            }

            // Values are escaped by the builder, so a password containing ';' stays one value.
            var builder = new SqlConnectionStringBuilder
            {
                UserID = login.User,
                Password = login.Password,
                DataSource = login.Instance,
                IntegratedSecurity = false,
                InitialCatalog = login.Database,
                ConnectTimeout = timeout
            };
            string connectString = builder.ConnectionString;
            // Replaces the placeholder connection; it is not yet open.
            connection = new SqlConnection(connectString);

            try
            {
                connection.Open();
            }
            catch (SqlException e)
            {
                // The exception text mimics a connection string with the password masked, and the
                // original SqlException is kept as the inner exception.
                string strippedPassword = new Regex(".", RegexOptions.Multiline).Replace(login.Password, "*");
                throw new ConnectException($"user id={login.User};password={strippedPassword};server={login.Instance};Trusted_Connection=no;database={login.Database};connection timeout={timeout}", e);
            }

            detector.Leave();
        }

        public bool Connected
        {
            get
            {
                // Only the Open state counts as connected. Closed, Connecting or Broken all report
                // false.
                return connection.State == System.Data.ConnectionState.Open;
            }
        }

        public void Disconnect()
        {
            detector.Enter();
            try
            {
                // SqlExceptions from Close are swallowed so Disconnect still reaches
                // detector.Leave.
                connection.Close();
            }
            catch (SqlException)
            {
            }

            detector.Leave();
        }

        #endregion

        #region Create

        public void CreateDatabase(Database database)
        {
            detector.Enter();
            // Sends the whole CREATE DATABASE script from Database.ToString as one batch.
            Execute(database.ToString());
            detector.Leave();
        }

        public void CreateUser(ILogin login)
        {
            CreateUser(login.User, login.Password, login.Database);
        }

        public void CreateUser(string user, string password, string database)
        {
            detector.Enter();
            //1. Create login to which we can grant permissions
            //2. Create user for database (MS SQL security concept)
            //3. Change database and "grant" this user permission for
            Execute(string.Format(CreateUserLoginQuery, Literal(user), Identifier(user), Literal(password)));
            // Creates the database user with the same name as the login, and only if no database
            // principal of that name exists yet.
            Execute(string.Format(CreateUserQuery, Literal(user), Identifier(database), Identifier(user)));
            // Runs in the database selected by the USE in the previous batch, because that context
            // persists on the connection.
            Execute(string.Format(GrandUserPermissionsQuery, Identifier(user)));
            detector.Leave();
        }

        #endregion

        #region Backup/Restore

        public string GetDataPath()
        {
            detector.Enter();
            // ExecuteAs<string> yields null when the query result is NULL or not a string.
            return detector.Leave(ExecuteAs<string>(DataPathQuery));
        }

        /// <summary>
        /// Returns file name for backup file
        /// </summary>
        public string GetBackupFileName(ILogin login, bool useTimestamp = false)
        {
            // With a timestamp, the local time is appended directly after the database name:
            // two-digit year, month and day, then hour, minute and second. Without one, the name
            // is just the database name, so repeated backups reuse one file.
            var name = useTimestamp ? login.Database + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") : login.Database;

            return name + ".bak";
        }

        public string GetBackupLogFileName(ILogin login, bool useTimestamp = false)
        {
            var name = useTimestamp ? login.Database + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") : login.Database;

            return name + ".trn";
        }

        public string GetBackupFilePath(ILogin login)
        {
            // Builds the same path that Backup(login) writes to.
            return Path.Combine(GetDataPath(), GetBackupFileName(login));
        }

        public string Backup(ILogin login)
        {
            string databasePath = Path.Combine(GetDataPath(), GetBackupFileName(login));
            return Backup(login, databasePath);
        }

        /// <summary>
        /// Any exception is logged as a warning and an empty string is returned instead of the
        /// backup path.
        /// </summary>
        public string Backup(ILogin login, bool useTimestamp, bool deleteOldBackups = false)
        {
            try
            {
                // The new file name is kept so the cleanup below can skip the backup just written.
                // The comparison with Equals is case-sensitive.
                var bakFileName = GetBackupFileName(login, useTimestamp);
                var dataPath = GetDataPath();
                string databasePath = Path.Combine(dataPath, bakFileName);

                var result = Backup(login, databasePath);

                if (useTimestamp & deleteOldBackups)
                {
                    // Access is granted to the current user on the data folder so the process can
                    // delete files written by the SQL Server service.
                    ExceptionUtils.DoCatched(() => GrantAccessToCurrentUser(GetDataPath()));

                    var bakFiles = System.IO.Directory.GetFiles(GetDataPath(), @"*.bak")
                                    .Select(filePath => Path.GetFileName(filePath))
                                    .ToArray();

                    foreach (var file in bakFiles)
                    {
                        // Deletes only .bak files whose lower-cased name contains the fixed marker
                        // and that differ from the new file. Since file names start with the
                        // database name, this mostly hits backups of databases whose name contains
                        // that marker.
                        if (file.ToLower().Contains("unicorn") &&
                        file.ToLower().Contains(".bak") &&
                        !file.Equals(bakFileName))
                        {
                            // Each deletion is wrapped on its own in ExceptionUtils.DoCatched at
                            // warning level, separate from the others.
                            ExceptionUtils.DoCatched(() =>
                            {
                                File.Delete(Path.Combine(dataPath, file));
                            }, false, Log.LogLevel.Warning);
                        }
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                Log.Warning(exc);
            }
            return string.Empty;//needs a return (catch)
        }

        /// <summary>
        /// Same flow as Backup with timestamp and cleanup, but for transaction log backups (.trn
        /// files).
        /// </summary>
        public string BackupLog(ILogin login, bool useTimestamp, bool deleteOldBackups = false)
        {
            try
            {
                var trnFileName = GetBackupLogFileName(login, useTimestamp);
                var dataPath = GetDataPath();
                string logPath = Path.Combine(dataPath, trnFileName);

                var result = BackupLog(login, logPath);

                if (useTimestamp & deleteOldBackups)
                {
                    ExceptionUtils.DoCatched(() => GrantAccessToCurrentUser(GetDataPath()));

                    var trnFiles = System.IO.Directory.GetFiles(GetDataPath(), @"*.trn")
                                    .Select(filePath => Path.GetFileName(filePath))
                                    .ToArray();

                    foreach (var file in trnFiles)
                    {
                        if (file.ToLower().Contains("unicorn") &&
                        file.ToLower().Contains(".trn") &&
                        !file.Equals(trnFileName))
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                File.Delete(Path.Combine(dataPath, file));
                            }, false, Log.LogLevel.Warning);
                        }
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                Log.Warning(exc);
            }
            return string.Empty;//needs a return (catch)
        }

        public string Backup(ILogin login, string path)
        {
            // Allows the backup up to 3600 seconds. The path is written by the SQL Server service,
            // so it refers to the server's file system and must be writable by that service.
            Execute($"BACKUP DATABASE {Identifier(login.Database)} TO DISK='{Literal(path)}'", 3600);
            return path;
        }

        public string BackupLog(ILogin login, string path)
        {
            // BACKUP LOG only succeeds when the database uses the full or bulk-logged recovery
            // model and already has a full backup.
            Execute($"BACKUP LOG {Identifier(login.Database)} TO DISK='{Literal(path)}'", 3600);
            return path;
        }

        public void Restore(ILogin login)
        {
            // Uses the file name without a timestamp, so it restores what Backup(login) wrote.
            string fileDataPath = Path.Combine(GetDataPath(), GetBackupFileName(login, false));
            Restore(login, fileDataPath);
        }

        public void Restore(ILogin login, string path)
        {
            // File.Exists checks the file system of this process. If no file exists at path, it is
            // treated as a folder and the default backup name is added, e.g. D:\Backups becomes
            // D:\Backups\<Database>.bak.
            string fileDataPath = File.Exists(path) ? path : Path.Combine(path, GetBackupFileName(login, false));

            // Also uses a 3600-second timeout. The database being restored must not be in use by
            // other connections.
            Execute($"RESTORE DATABASE {Identifier(login.Database)} FROM DISK='{Literal(fileDataPath)}'", 3600);
        }

        #endregion

        #region doing something

        /// <summary>
        /// A negative timeout leaves SqlCommand's default of 30 seconds, and 0 means no time limit.
        /// </summary>
        public void Execute(string query, int commandTimeout = -1)
        {
            detector.Enter();
            var sqlCommand = new SqlCommand(query, connection);
            if (commandTimeout >= 0)
                sqlCommand.CommandTimeout = commandTimeout;

            sqlCommand.ExecuteNonQuery();
            ExceptionUtils.DoCatched(() => { sqlCommand.Dispose(); }, false, Log.LogLevel.Warning);
            ExceptionUtils.DoCatched(() => { sqlCommand = null; }, false, Log.LogLevel.Warning);
            detector.Leave();
        }

        public T ExecuteAs<T>(string query) where T : class
        {
            detector.Enter();
            // ExecuteScalar returns the first column of the first row. The "as T" cast turns
            // DBNull or a value of another type into null.
            return detector.Leave(new SqlCommand(query, connection).ExecuteScalar() as T);
        }

        private static string Literal(string value)
        {
            // Doubles single quotes so the value can sit inside a '...' literal, e.g. it's becomes
            // it''s. The caller supplies the surrounding quotes.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string Identifier(string value)
        {
            // Wraps in brackets and doubles any closing bracket, e.g. my]db becomes [my]]db].
            return value == null ? null : "[" + value.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Grants Modify on the folder to the Windows account running this process, inherited by
        /// its subfolders and files.
        /// </summary>
        private static void GrantAccessToCurrentUser(string path)
        {
            var security = System.IO.Directory.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User,
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            System.IO.Directory.SetAccessControl(path, security);
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Errors from Close are ignored so Dispose always reaches connection.Dispose. The field is
        /// then null.
        /// </summary>
        public void Dispose()
        {
            // set e.g. connection to null
            if (connection != null)
            {
                try
                {
                    connection.Close();
                }
                catch
                {
                }

                connection.Dispose();
                connection = null;
            }
        }

        #endregion
    }
}
