/*
 * Wraps one SQL Server connection per instance and runs table-object work through it: select,
 * aggregate, exists, insert, update, delete and truncate actions, stored procedures and raw SQL,
 * with reader rows mapped back onto TableObject instances. The static DoWith helpers create a
 * connector, connect it from a login, run a callback and disconnect it in a finally block. The
 * DoWithWawi variants first open a Unicorn connector to load shop settings, then open a second
 * connector from the login held in those settings. The action factories hand this class's private
 * Execute overloads to the action objects as delegates, so running an action comes back here,
 * where CreatePreparedCommand builds a parameterized command. Most executors bracket their work
 * with detector.Enter and a matching Leave, and dispose their commands on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// Holds one DatabaseConnection at a time. The static DoWith helpers build a new connector for
    /// each call and never reuse one. Dispose and Disconnect both release the connection, but only
    /// Disconnect goes through the detector.
    /// </summary>
    public class DatabaseConnector : IDisposable
    {
        private const bool LOGCONNECTIONS = false;

        /// <summary>
        /// Null until Connect runs. Every command built below reads its SqlConnection, login and
        /// command timeout from here, so most executors throw when they are called before Connect,
        /// while the insert paths return silently instead.
        /// </summary>
        public DatabaseConnection connection;

        public int inUse;

        #region Lock "locker thread management helper"

        /// <summary>
        /// Per-instance guard around database work. Executors call Enter before they touch a
        /// command and write Leave around each value they return or exception they throw, so the
        /// detector is left on the exit paths that reach it.
        /// </summary>
        private readonly ConcurrentAccessDetector detector = new ConcurrentAccessDetector();

        public static object connectorLocker = new Object();
        /// <summary>
        /// Static, so Save's select followed by an insert or update is serialized across every
        /// connector in the process, not only this one.
        /// </summary>
        private static object dbLocker = new Object();
        /// <summary>
        /// Static. It serializes ExecuteProcedureWithReturnValue across all connectors, including
        /// that method's transaction begin and commit.
        /// </summary>
        private static object procLocker = new Object();
        /// <summary>
        /// Per instance. Only the list-returning select takes this lock, so two such selects on one
        /// connector run one after the other.
        /// </summary>
        private object executeLocker = new Object();
        #endregion

        #region preparing the class and get a database connection
        /// <summary>
        /// Does no cleanup. The connection is released only by Dispose or Disconnect.
        /// </summary>
        ~DatabaseConnector()
		{
        }   

        /// <summary>
        /// Disposes the wrapped connection and swallows any exception from doing so, so Dispose
        /// itself does not throw. The connection field keeps its reference afterwards.
        /// </summary>
        public void Dispose()
        {
            try {
                if (connection != null) {
                    connection.Dispose();
                }
            }
            catch { }
        }
        /// <summary>
        /// Each call builds a new DatabaseConnection and stores it before connecting, which
        /// replaces any earlier one in the field. reConnect is passed through unchanged; the list
        /// select passes true when its command has no SqlConnection. If connecting fails, the
        /// detector is left with the exception and the exception is rethrown.
        /// </summary>
        public void Connect(ILogin login, bool reConnect = false)
        {
            this.connection = new DatabaseConnection();
            detector.Enter();
            try
            {
                this.connection.Connect(login, reConnect);
            }
            catch (Exception ex)
            {
                throw detector.Leave(ex);
            }
        }

        /// <summary>
        /// Counts Open, Executing, Fetching and Connecting as connected, so Closed or Broken give
        /// false. A missing wrapper or SqlConnection gives false, and so does an
        /// IsNotConnectedException thrown while the connection is read.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    if (this.connection == null || this.connection.Connection == null)
                        return false;
                    else
                        return this.connection.Connection.State == ConnectionState.Open || this.connection.Connection.State == ConnectionState.Executing || this.connection.Connection.State == ConnectionState.Fetching || this.connection.Connection.State == ConnectionState.Connecting;
                }
                catch (IsNotConnectedException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Disconnects and then disposes the connection between Enter and Leave. If Disconnect
        /// throws, Dispose and Leave are skipped and the exception reaches the caller; the void
        /// DoWith logs it there.
        /// </summary>
        public void Disconnect()
        {
            if (detector != null)
                detector.Enter();

            if (this.connection != null)
                this.connection.Disconnect();
            if (this.connection != null)
                this.connection.Dispose();

            if (detector != null)
                detector.Leave();
        }
        /// <summary>
        /// Starts at index 1, so the first backslash-separated segment is dropped whenever there is
        /// more than one segment.
        /// </summary>
        private static string GetInstance(string[] instanceSplit)
        {
            return DatabaseConnector.GetInstance(1, instanceSplit);
        }

        /// <summary>
        /// Joins the segments from position to the end with backslashes, and returns a lone segment
        /// as it is. For {HOST, A}: the length 2 is below 1 + 2, so the result is "A". For {HOST,
        /// A, B}: 3 is not below 3, so the result is "A" plus a backslash plus GetInstance(2, ...),
        /// which returns "B"; this gives A\B. An empty array gives an empty string.
        /// </summary>
        private static string GetInstance(int position, string[] instanceSplit)
        {
            if (instanceSplit.Length == 0)
                return string.Empty;
            if (instanceSplit.Length == 1)
                return instanceSplit[0];
            if (instanceSplit.Length < position + 2)
                return instanceSplit[position];
            return instanceSplit[position++] + "\\" + DatabaseConnector.GetInstance(position, instanceSplit);
        }

        private static void StartServer(ILogin login)
        {
            if (!login.Instance.HasContent())
                return;
            string instance = DatabaseConnector.GetInstance(login.Instance.Split('\\'));
            if (instance.Contains("JTL") && !instance.Contains("UN"))
                return;
            ServiceController serviceController = new ServiceController("MSSQL$" + instance);
            try
            {
                if (!serviceController.Status.Equals(ServiceControllerStatus.Stopped) && !serviceController.Status.Equals(ServiceControllerStatus.StopPending))
                    return;
                try
                {
                    Log.Info("Starting " + login.Instance + " - Instance ...", new object[0]);
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running);
                    Log.Info("The service is now " + serviceController.Status, new object[0]);
                    Thread.Sleep(3000);
                }
                catch (Exception ex)
                {
                    Log.Verbose("Error in starting the service: " + ex.Message, new object[0]);
                }
            }
            catch (InvalidOperationException ex)
            {
                Log.Verbose(login.Instance + " not found.\r\n" + ex.Message, new object[0]);
            }
        }

        #endregion

        #region static connector usage

        /// <summary>
        /// Opens a connector with a new UnicornLogin and loads the shop's settings through it. It
        /// then opens a second connector from the login held in those settings and runs the
        /// callback on that connector. The first connector stays open until the inner callback
        /// returns, and each connector is disconnected in its own finally block.
        /// </summary>
        public static void DoWithWawi(UShop shop, Action<DatabaseConnector> function)
        {
            DoWithUnicorn((DatabaseConnector unicorn) =>
            {
                ShopSettings shopSettings = ShopSettings.Load(unicorn, shop);
                DoWith(function, shopSettings.JtlAccess);
            });
        }

        /// <summary>
        /// Uses the same nesting as the void overload and returns the callback's result through
        /// both DoWith layers. If either connect or the callback throws, no value is returned.
        /// </summary>
        public static T DoWithWawi<T>(UShop shop, Func<DatabaseConnector, T> function)
        {
            return DoWithUnicorn<T>((DatabaseConnector unicorn) =>
            {
                ShopSettings shopSettings = ShopSettings.Load(unicorn, shop);
                return DoWith<T>(function, shopSettings.JtlAccess);
            });
        }

        /// <summary>
        /// Hands the callback both connectors, the settings-based one first and the Unicorn one
        /// second, so the callback can use both while they are open.
        /// </summary>
        public static void DoWithWawi(UShop shop, Action<DatabaseConnector, DatabaseConnector> function)
        {
            DatabaseConnector.DoWithUnicorn((unicorn) =>
            {
                ShopSettings shopSettings = ShopSettings.Load(unicorn, shop);
                DatabaseConnector.DoWith((wawi) =>
                {
                    function(wawi, unicorn);
                }, shopSettings.JtlAccess);
            });
        }

        /// <summary>
        /// Uses the caller's connected Unicorn connector only to load settings and leaves it open.
        /// Only the second connector is created and closed here.
        /// </summary>
        public static void DoWithWawi(DatabaseConnector unicorn, UShop shop, Action<DatabaseConnector> function)
        {
            ShopSettings shopSettings = ShopSettings.Load(unicorn, shop);
            DatabaseConnector.DoWith(function, shopSettings.JtlAccess);
        }

        /// <summary>
        /// Every call opens and closes its own connection from a new UnicornLogin.
        /// </summary>
        public static void DoWithUnicorn(Action<DatabaseConnector> function)
        {
            DatabaseConnector.DoWith(function, new UnicornLogin());
        }

        /// <summary>
        /// The value-returning form. A Disconnect failure propagates here, as described at
        /// DoWith&lt;R&gt;.
        /// </summary>
        public static T DoWithUnicorn<T>(Func<DatabaseConnector, T> function)
        {
            return DatabaseConnector.DoWith(function, new UnicornLogin());
        }

        /// <summary>
        /// A new connector has no connection yet, so IsConnected is false and Connect runs every
        /// time. Connect sits outside the try, so a failed connect throws without Disconnect being
        /// called. Disconnect failures are logged and swallowed, so they never replace an exception
        /// from the callback or turn a successful call into a failure.
        /// </summary>
        public static void DoWith(Action<DatabaseConnector> function, ILogin login)
        {
            DatabaseConnector connector = new DatabaseConnector();
            if (!connector.IsConnected)
                connector.Connect(login);
            try
            {
                function(connector);
            }
            finally {
                try {
                    connector.Disconnect();
                }
                catch(Exception ex)
                {
                    Log.Wtf("DatabaseConnector.Disconnect() threw an exception, this shoud NEVER happen!");
                    Log.Wtf(ex);
                }
            }
        }

        /// <summary>
        /// Unlike the void overload, a Disconnect failure is not caught here. It propagates in
        /// place of the callback's result.
        /// </summary>
        public static R DoWith<R>(Func<DatabaseConnector, R> function, ILogin login)
        {
            DatabaseConnector connector = new DatabaseConnector();
            connector.Connect(login);
            R retVal;
            try
            {
                retVal = function(connector);
            }
            finally
            {
                connector.Disconnect();
            }
            return retVal;
        }
        #endregion

        #region Security consistency checker

        /**
         * Checks if the columns of the specified table types exist in the database and returns the missing ones per type
         */
        public Dictionary<Type, List<string>> CheckConsistencyOf(params Type[] types)
        {
            // Reads the whole catalog once and checks every given type against it. A type that is
            // not a TableObject subclass throws ArgumentException.
            return CheckConsistency(GetTableInfos(), types);
        }

        /**
		 * Check consistency of all loaded tableobjects exept the excluded ones.
		 */
        public Dictionary<Type, List<string>> CheckConsistencyExcept(params Type[] excludedTypes)
        {
            // Checks every TableObject subclass found in the first loaded assembly whose full name
            // contains "Common,", except the types listed, which are matched by full type name. On
            // a type-load failure, or when no such assembly is loaded, the error is logged and an
            // empty result is returned; that result is the same as the result when nothing is
            // missing.
            var retVal = new Dictionary<Type, List<string>>();
            try
            {
                // First throws InvalidOperationException when no assembly matches. The catch below
                // turns that into a logged error.
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(x => x.FullName.Contains("Common,"));
                string[] excludedTypeNames = excludedTypes.Select(type => type.FullName).ToArray();
                // Where is lazy, so IsValid runs only when ToArray enumerates it below, which is
                // still inside this try.
                var validTypes = assembly.GetTypes().Where((type) => IsValid(type, excludedTypeNames));
                retVal = CheckConsistency(GetTableInfos(), validTypes.ToArray());
            }
            catch (ReflectionTypeLoadException ex)
            {
                Log.Error(ex);
            }
            catch (TypeLoadException ex)
            {
                Log.Error(ex);
            }
            catch (InvalidOperationException ex)
            {
                Log.Error("Could not check consistency because Common assembly was not found in current AppDomain");
                Log.Error(ex);
            }
            return retVal;
        }

        /// <summary>
        /// A type passes when it derives from TableObject and its FullName is not excluded. Any
        /// exception during the check is logged and the type is left out.
        /// </summary>
        private static bool IsValid(Type type, IEnumerable<string> excludedTypeNames)
        {
            try
            {
                return type.IsSubclassOf(typeof(TableObject)) && !excludedTypeNames.Contains(type.FullName);
            }
            catch (Exception ex)
            {
                Log.Warning("Could not check consistency of {0}", type.FullName);
                Log.Warning(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns one "table!column" string for each column of every user table (xtype 'U') and
        /// view (xtype 'V'). For table Orders with columns kId and cName, it adds "Orders!kId" and
        /// "Orders!cName". The names carry no schema, and CheckConsistency matches them exactly and
        /// case-sensitively through List.Contains.
        /// </summary>
        public List<string> GetTableInfos()
        {
            detector.Enter();
            SqlCommand command = null;

            try
            {
                List<string> retVal = new List<string>();

                StringBuilder query = new StringBuilder();

                query.Append("SELECT dbo.sysobjects.name AS tablename, dbo.syscolumns.name AS columnname FROM dbo.syscolumns ");
                query.Append("INNER JOIN dbo.sysobjects ON dbo.syscolumns.id = dbo.sysobjects.id WHERE (dbo.sysobjects.xtype = 'U' OR dbo.sysobjects.xtype = 'V')");

                command = new SqlCommand(query.ToString(), this.connection.Connection);
                // Uses the login's timeout. The procedure overloads that take a Parameter list use
                // their own commandTimeout argument instead.
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                try {
                    {
                        // The reader is closed only on success. An error while reading goes to the
                        // SqlException handler below.
                        SqlDataReader rd = command.ExecuteReader();
                        while (rd.Read())
                        {
                            String tablename = TextUtils.ToString(rd["tablename"]);
                            String columnname = TextUtils.ToString(rd["columnname"]);
                            retVal.Add(string.Format("{0}!{1}", tablename, columnname));
                        }
                        rd.Close();
                        // The lambda on the next line assigns the captured local, so once it runs
                        // the null is seen by the finally blocks, whose command != null checks
                        // then skip a second Dispose. Every executor below uses the same
                        // dispose-then-null pattern.
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        ExceptionUtils.DoCatched(() => { command = null; });
                        return detector.Leave(retVal);
                    }
                } catch (SqlException ex) {
                    // SQL errors are rethrown as a ReadException, which is built from the
                    // SqlException and the failing command.
                    throw detector.Leave(new ReadException(ex, command));
                }
                finally {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });

                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Skips abstract types. Each other type is created through its parameterless constructor
        /// so that its TableName and column names can be read. A type appears in the result only
        /// when at least one named column is missing, so an empty dictionary means every column was
        /// found.
        /// </summary>
        private Dictionary<Type, List<string>> CheckConsistency(List<string> tableInfos, params Type[] types)
        {
            Dictionary<Type, List<string>> retVal = new Dictionary<Type, List<string>>();

            foreach (Type type in types)
            {
                // This check comes before the abstract test, so an abstract type that is not a
                // TableObject also throws. The throw discards any results gathered for earlier
                // types.
                if (!type.IsSubclassOf(typeof(TableObject)))
                    throw new ArgumentException("Type " + type.Name + " is no subclass of TableObject");

                if (!type.IsAbstract)
                {
                    //Create instance
                    List<string> columns = new List<string>();
                    TableObject instance = (TableObject)Activator.CreateInstance(type);
                    for (int i = 0; i < instance.ColumnCount; i++)
                    {
                        string columnName = instance.GetColumnName(i);
                        // Empty column names are skipped rather than reported.
                        if (columnName.HasContent() == false)
                            continue;

                        // Example: TableName "Orders" and column "cName" look up "Orders!cName".
                        // If that key is absent, the entry added reads: Column "cName" not found.
                        if (!tableInfos.Contains(string.Format("{0}!{1}", instance.TableName, columnName)))
                            columns.Add(string.Format("Column \"{0}\" not found", columnName));

                    }
                    if (!columns.Any())
                        continue;
                    retVal[type] = columns;
                }
            }
            return retVal;
        }

        #endregion

        #region Action executors

        /// <summary>
        /// Each factory hands the method group Execute to the new action. The compiler binds it to
        /// the private Execute overload that matches the delegate the action's constructor takes,
        /// so running the action calls back into this connector. The generic forms pass a fresh
        /// From instance as the table object.
        /// </summary>
        public AggregateAction AggregateFunction<From>(long defaultValue = 0L) where From : TableObject, new()
        {
            return new AggregateAction(Execute, new From(), defaultValue);
        }

        public AggregateAction AggregateFunction(TableObject instance, long defaultValue)
        {
            return new AggregateAction(Execute, instance, defaultValue);
        }

        public AggregateAction AggregateFunction<From>(double defaultValue) where From : TableObject, new()
        {
            return new AggregateAction(Execute, new From(), defaultValue);
        }

        public AggregateAction AggregateFunction(TableObject instance, double defaultValue)
        {
            return new AggregateAction(Execute, instance, defaultValue);
        }

        public ExistsAction ExistsFunction<From>() where From : TableObject, new()
        {
            return new ExistsAction(Execute, new From(), false);
        }

        public ExistsAction ExistsFunction(TableObject instance)
        {
            return new ExistsAction(Execute, instance, false);
        }

        public ExistsAction ExistsFunction<From>(bool defaultValue) where From : TableObject, new()
        {
            return new ExistsAction(Execute, new From(), defaultValue);
        }

        public ExistsAction ExistsFunction(TableObject instance, bool defaultValue)
        {
            return new ExistsAction(Execute, instance, defaultValue);
        }

        /// <summary>
        /// Execute is handed over twice. Each argument binds to one of the two private Execute
        /// overloads that take a SelectAction&lt;From&gt;: the list-returning one or the
        /// callback-driven one.
        /// </summary>
        public SelectAction<From> Select<From>() where From : TableObject, new()
        {
            return new SelectAction<From>(Execute, Execute);
        }

        /// <summary>
        /// Runs at once with a no-op callback. The insert goes straight to ExecuteInsertInternal,
        /// which chooses the key handling from the object's own AutoIncrement.
        /// </summary>
        public void Insert(TableObject table)
        {
            this.ExecuteInsertInternal(new InsertAction(a => { }, table, table.AutoIncrement));
        }
        /// <summary>
        /// Makes the same call as Insert. Neither path opens a transaction here.
        /// </summary>
        public void InsertWithoutTransaction(TableObject table)
        {
            this.ExecuteInsertInternal(new InsertAction(a => { }, table, table.AutoIncrement));
        }

        /// <summary>
        /// Nothing runs until the caller executes the returned action.
        /// </summary>
        public UpdateAction Update(TableObject table)
        {
            return new UpdateAction(Execute, table);
        }

        public void Save<From>(From from) where From : TableObject, new() => Save(from, from.AutoIncrement);

        /// <param name="autoIncrement">Passed to the insert: true leaves the key column to the database.</param>
        public void Save<From>(From from, bool autoIncrement) where From : TableObject, new()
        {
            if (!from.HasId)
                throw new ArgumentException("Tableobject must have a primary key!");
            lock (dbLocker)
            {
                if (this.Select<From>().Where(from).ExecuteFirst() == null)
                    this.ExecuteInsertInternal(new InsertAction(Execute, from, autoIncrement));
                else
                    this.Update(from).Execute();
            }
        }

        public DeleteAction Delete<From>() where From : TableObject, new()
        {
            return new DeleteAction(Execute, new From(), false);
        }

        public DeleteAction Delete(TableObject table)
        {
            return new DeleteAction(Execute, table, true);
        }

        public TruncateAction Truncate<From>() where From : TableObject, new()
        {
            return new TruncateAction(Execute, new From());
        }

        public TruncateAction Truncate(TableObject table)
        {
            return new TruncateAction(Execute, table);
        }
        #endregion

        #region procedure executors

        /// <summary>
        /// Fire-and-forget call with no parameters and an empty callback. Errors from the
        /// asynchronous part are only logged.
        /// </summary>
        public void ExecuteProcedureWithoutWaiting(string name)
        {
            this.ExecuteProcedureWithoutWaiting(name, new Dictionary<string, object>(), (callback) => {}, new object());
        }
        public void ExecuteProcedureWithoutWaiting(string name, Dictionary<string, object> parameters, AsyncCallback callback, object stateObject)
        {
            detector.Enter();
            string values = (parameters.Keys.Select(key => string.Format("@{0}=@p{0}", key))).ToArray().Implode(", ");
            SqlCommand command = null;

            try
            {
                command = connection.CreateCommand(string.Format("EXECUTE {0} {1}", name, values));
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                foreach (KeyValuePair<string, object> pair in parameters)
                    command.Parameters.AddWithValue("@p" + pair.Key, pair.Value ?? DBNull.Value);
                try
                {
                    // A separate local, so the callback still disposes this command after command
                    // is set to null below.
                    SqlCommand asyncCommand = command;
                    // Begin returns at once. The callback ends the call, logs any error, disposes
                    // the command and then passes the result to the caller's callback, which also
                    // runs after a failure.
                    command.BeginExecuteNonQuery((result) =>
                    {
                        try
                        {
                            asyncCommand.EndExecuteNonQuery(result);
                        }
                        catch (Exception asyncEx)
                        {
                            Log.Error(asyncEx);
                        }
                        finally
                        {
                            ExceptionUtils.DoCatched(() => { asyncCommand.Dispose(); });
                        }
                        if (callback != null)
                            callback(result);
                    }, stateObject);
                    // Setting command to null here stops the finally blocks from disposing the
                    // command while the asynchronous execution is still running. From this point
                    // the callback owns the disposal.
                    ExceptionUtils.DoCatched(() => { command = null; });
                    detector.Leave();
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                // A failure of a procedure whose name contains "monitor", in any letter case, is
                // swallowed after the detector is left. SQL errors also reach this catch, as the
                // ReadException thrown above, so they are swallowed too. Every other procedure
                // rethrows.
                if (name.ToLower().Contains("monitor"))
                    detector.Leave();
                else
                    throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });

            }
        }

        /// <summary>
        /// Synchronous form with no parameters.
        /// </summary>
        public void ExecuteProcedure(string name)
        {
            this.ExecuteProcedure(name, new Dictionary<string, object>());
        }

        /// <summary>
        /// Uses the same command text and parameter binding as the asynchronous form, but waits for
        /// ExecuteNonQuery and discards its row count. The same "monitor" rule decides whether
        /// failures are rethrown.
        /// </summary>
        public void ExecuteProcedure(string name, Dictionary<string, object> parameters)
        {
            detector.Enter();
            string values = (parameters.Keys.Select(key => string.Format("@{0}=@p{0}", key))).ToArray().Implode(", ");
            SqlCommand command = null;

            try
            {
                command = connection.CreateCommand(string.Format("EXECUTE {0} {1}", name, values));
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                foreach (KeyValuePair<string, object> pair in parameters)
                    command.Parameters.AddWithValue("@p" + pair.Key, pair.Value ?? DBNull.Value);
                try
                {
                    command.ExecuteNonQuery();
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    detector.Leave();
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                if (name.ToLower().Contains("monitor"))
                    detector.Leave();
                else
                    throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Uses the same EXECUTE text and parameter binding, but reads one scalar and converts it
        /// to T.
        /// </summary>
        public T ExecuteProcedure<T>(string name, Dictionary<string, object> parameters)
        {
            detector.Enter();
            string values = (parameters.Keys.Select(key => string.Format("@{0}=@p{0}", key))).ToArray().Implode(", ");
            SqlCommand command = null;

            try
            {
                command = connection.CreateCommand(string.Format("EXECUTE {0} {1}", name, values));
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                foreach (KeyValuePair<string, object> pair in parameters)
                    command.Parameters.AddWithValue("@p" + pair.Key, pair.Value ?? DBNull.Value);
                try
                {
                    // Takes the first column of the first row. An int 42 with T = long gives 42L.
                    // When the procedure returns no row, the scalar is null: Convert.ChangeType
                    // turns that into null for reference types and throws InvalidCastException for
                    // value types. DBNull also throws for numeric T.
                    var retValue = (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T));
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    detector.Leave();
                    return retValue;
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                if (name.ToLower().Contains("monitor"))
                    detector.Leave();
                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Calls the procedure by name with typed parameters instead of EXECUTE text. Inputs become
        /// input parameters: nulls are sent as DBNull, and Structured (table-valued) parameters get
        /// their TypeName. The timeout defaults to 5 seconds and is not taken from the login.
        /// </summary>
        public void ExecuteProcedure(string name, List<Parameter> inputList, List<Parameter> outputList, int commandTimeout = 5)
        {
            detector.Enter();
            SqlCommand command = null;

            try
            {
                command = new SqlCommand(name, this.connection.Connection);
                command.CommandTimeout = commandTimeout;
                command.CommandType = CommandType.StoredProcedure;
                if (inputList != null)
                {
                    foreach (Parameter input in inputList)
                    {
                        var parameter = new SqlParameter(string.Format("@{0}", input.Name), input.Type);
                        parameter.Value = input.Value ?? DBNull.Value;
                        parameter.Direction = ParameterDirection.Input;
                        if (input.Type == SqlDbType.Structured && !string.IsNullOrEmpty(input.TypeName))
                        {
                            parameter.TypeName = input.TypeName;
                        }
                        command.Parameters.Add(parameter);
                    }
                }

                if (outputList != null)
                {
                    foreach (Parameter output in outputList)
                    {
                        var parameter = new SqlParameter(string.Format("@{0}", output.Name), output.Type);
                        // A fixed size of 255 applies to every output, so a variable-length output
                        // value longer than that is cut to that length.
                        parameter.Size = 255;
                        parameter.Direction = ParameterDirection.Output;
                        command.Parameters.Add(parameter);
                    }
                }

                try
                {
                    command.ExecuteNonQuery();
                    if (outputList != null)
                    {
                        foreach (Parameter output in outputList)
                        {
                            // After execution, each output value is copied back into its Parameter
                            // object, read under the same "@name" key that was used when the
                            // parameter was added.
                            ExceptionUtils.DoCatched(() => { output.Value = command.Parameters[string.Format("@{0}", output.Name)].Value; });
                        }
                    }
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    detector.Leave();
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                ExceptionUtils.DoCatched(() => { command = null; });
                if (name.ToLower().Contains("monitor"))
                    detector.Leave();
                else
                    throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Same input handling, plus a ReturnValue parameter that receives the procedure's RETURN
        /// code. returnValue starts at -1 and keeps that value whenever the call fails, including a
        /// swallowed "monitor" failure.
        /// </summary>
        public void ExecuteProcedure(string name, List<Parameter> inputList, out int returnValue, int commandTimeout = 5)
        {
            returnValue = -1;
            detector.Enter();
            SqlCommand command = null;

            try
            {
                command = new SqlCommand(name, this.connection.Connection);
                command.CommandTimeout = commandTimeout;
                command.CommandType = CommandType.StoredProcedure;
                if (inputList != null)
                {
                    foreach (Parameter input in inputList)
                    {
                        var parameter = new SqlParameter(string.Format("@{0}", input.Name), input.Type);
                        parameter.Value = input.Value ?? DBNull.Value;
                        parameter.Direction = ParameterDirection.Input;
                        if (input.Type == SqlDbType.Structured && !string.IsNullOrEmpty(input.TypeName))
                        {
                            parameter.TypeName = input.TypeName;
                        }
                        command.Parameters.Add(parameter);
                    }
                }

                var returnParameter = new SqlParameter("@ReturnValue", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;
                command.Parameters.Add(returnParameter);

                try
                {
                    command.ExecuteNonQuery();
                    // Falls back to -1 when the ReturnValue parameter holds null.
                    returnValue = (int)(returnParameter.Value ?? -1);
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    detector.Leave();
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                ExceptionUtils.DoCatched(() => { command = null; });
                if (name.ToLower().Contains("monitor"))
                    detector.Leave();
                else
                    throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Runs a parameterless procedure under the static procLocker with a fixed 5-second
        /// timeout. The connection is opened first when it is Closed or Broken. By default the call
        /// runs inside a ReadUncommitted transaction, which is committed after the scalar is read
        /// and rolled back on a SQL error.
        /// </summary>
        public List<object> ExecuteProcedureWithReturnValue(string name, bool useTransaction = true)
        {
            lock (procLocker)
            {
                List<object> retVal = new List<object>();
                detector.Enter();
                SqlCommand command = null;

                try
                {
                    command = new SqlCommand(name, this.connection.Connection);
                    command.CommandTimeout = 5;
                    command.CommandType = CommandType.StoredProcedure;

                    if (command.Connection.State == ConnectionState.Broken || command.Connection.State == ConnectionState.Closed)
                        command.Connection.Open();

                    if (useTransaction)
                        command.Transaction = command.Connection.BeginTransaction(IsolationLevel.ReadUncommitted);

                    try
                    {
                        // The scalar is added as it is, so a procedure that returns no row adds a
                        // null element.
                        retVal.Add(command.ExecuteScalar());
                        if (useTransaction)
                            command.Transaction.Commit();
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        ExceptionUtils.DoCatched(() => { command = null; });
                        detector.Leave();
                    }
                    catch (SqlException ex)
                    {
                        if (useTransaction)
                            command.Transaction.Rollback();
                        ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                        var retEx = new ReadException(ex, command);
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command = null; });
                        throw detector.Leave(retEx);
                    }
                    finally
                    {
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command = null; });
                    }
                }
                catch (Exception ex)
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    if (name.ToLower().Contains("monitor"))
                        detector.Leave();
                    else
                        throw detector.Leave(ex);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
                // The list is empty when a "monitor" procedure failed, because the exception was
                // swallowed before anything was added.
                return retVal;
            }
        }
        #endregion

        #region internal execute methods

        /// <summary>
        /// The aggregate and exists executors share one shape: build the SQL from the action, run
        /// ExecuteScalar with the login's timeout, convert the result with the caller's default,
        /// and leave the detector with that value.
        /// </summary>
        private long Execute(AggregateAction action, long defaultValue)
        {
            detector.Enter();
            SqlCommand command = null;

            try
            {
                command = CreatePreparedCommand(action);
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                try
                {
                    // DBNull, as from SUM over no rows, gives defaultValue. See GetLong for the
                    // other inputs.
                    var retValue = GetLong(command.ExecuteScalar(), defaultValue);
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    return detector.Leave(retValue);
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// The double variant. GetDouble gives defaultValue for DBNull.
        /// </summary>
        private double Execute(AggregateAction action, double defaultValue)
        {
            detector.Enter();
            SqlCommand command = null;

            try
            {
                command = CreatePreparedCommand(action);
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                try
                {
                    var retValue = GetDouble(command.ExecuteScalar(), defaultValue);
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    return detector.Leave(retValue);
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        private bool Execute(ExistsAction action, bool defaultValue)
        {
            detector.Enter();
            SqlCommand command = null;

            try
            {
                command = CreatePreparedCommand(action);
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                try
                {
                    // The scalar counts as true only when it converts to an integer above zero.
                    // DBNull gives defaultValue.
                    var retValue = GetBoolean(command.ExecuteScalar(), defaultValue);
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    return detector.Leave(retValue);
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Inserts reached through an action's Execute delegate take the same path as Insert.
        /// </summary>
        private void Execute(InsertAction action)
        {
            this.ExecuteInsertInternal(action);
        }

        private void ExecuteInsertInternal(InsertAction action)
        {
            // A missing action, table object, connection or login makes the method return
            // silently: nothing is inserted and no error is raised.
            if (action == null || action.TableObject == null || this.connection == null || this.connection.Login == null)
                return;
            // When the object has a key that the database does not generate, the next free id is
            // chosen through this connector and written into the object before the insert.
            if (action.TableObject.HasId && !action.TableObject.AutoIncrement)
            {
                action.TableObject.Id = action.TableObject.SelectNextFreeId(this);
            }

            try
            {
                // PreInsert errors are only logged, so the insert still goes ahead.
                action.TableObject.PreInsert(this);
            }
            catch (Exception ex) { Log.Error(ex); }

            // The object's own AutoIncrement is passed here, and it decides whether the key column
            // is left out of the column parameters.
            SqlCommand command = CreatePreparedCommand(action, action.TableObject.AutoIncrement);
            if (command == null) {
               return;
            }

            command.CommandTimeout = this.connection.Login.CommandTimeout;

            // Attaches the connector's SqlConnection when the command has none, and reopens it
            // when it is Closed or Broken. If there is still no connection, the insert returns
            // silently.
            if (command.Connection == null && this.connection.Connection != null)
                command.Connection = this.connection.Connection;
            if (command.Connection != null && (command.Connection.State == ConnectionState.Broken || command.Connection.State == ConnectionState.Closed))
                command.Connection.Open();

            if (command.Connection == null) {
                return;
            }

            try
            {
                if (action.TableObject.AutoIncrement)
                {
                    // For a generated key, the insert SQL runs through ExecuteScalar and the
                    // result becomes the object's Id. DBNull gives -1, and a null scalar gives -2
                    // through GetLong.
                    action.TableObject.Id = GetLong(command.ExecuteScalar(), -1L);
                }
                else
                {
                    command.ExecuteNonQuery();
                }
                ExceptionUtils.DoCatched(() => { command.Dispose(); });
                ExceptionUtils.DoCatched(() => { command = null; });
            }
            catch (SqlException ex)
            {
                ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                var retEx = new ReadException(ex, command);
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(retEx);
            }
            catch (Exception ex)
            {
                // A ThreadAbortException is logged as a warning before it is rethrown. Other
                // non-SQL errors are rethrown without logging.
                if(ex is ThreadAbortException)
                {
                    Log.Warning(ex);
                }
                throw ex;
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Routes inserts to the insert path so they get id selection and PreInsert. Every other
        /// action runs as a non-query with its values and column parameters bound. A missing
        /// action, table object, connection or login makes it return silently, as in the insert
        /// path.
        /// </summary>
        private void Execute(ExecuteDatabaseAction action)
        {
            if (action == null || action.TableObject == null || this.connection == null || this.connection.Login == null)
                return;
            var ia = action as InsertAction;
            if (ia != null) {
                Execute(ia);
                return;
            }

            SqlCommand command = CreatePreparedCommand(action, action.TableObject.AutoIncrement);
            command.CommandTimeout = this.connection.Login.CommandTimeout;
            if (command == null) {
                return;
            }

            if (command.Connection == null && this.connection.Connection != null)
                command.Connection = this.connection.Connection;
            if (command.Connection != null && (command.Connection.State == ConnectionState.Broken || command.Connection.State == ConnectionState.Closed))
                command.Connection.Open();

            if (command.Connection == null) {
                return;
            }

            try
            {
                command.ExecuteNonQuery();
                ExceptionUtils.DoCatched(() => { command.Dispose(); });
                ExceptionUtils.DoCatched(() => { command = null; });
            }
            catch (SqlException ex)
            {
                Log.Warning("SqlException in DatabaseConnector.Execute(ExecuteDatabaseAction action):");
                Log.Warning(ex);
                // For errors whose message contains this word, every parameter is logged in the
                // form ", @cName='abc'". A parameter whose value cannot be turned into text, such
                // as a null one, is left out of the line.
                if(TextUtils.HasContent(ex.Message) && ex.Message.Contains("abgeschnitten"))
                {
                    string sqlParameters = string.Empty;
                    if(command.Parameters != null) {
                        foreach(SqlParameter sqlParameter in command.Parameters)
                        {
                            try
                            {
                                sqlParameters += string.Format(", {0}='{1}'", sqlParameter.ParameterName, sqlParameter.Value.ToString());
                            }
                            catch(Exception) {}
                        }
                    }
                    if(TextUtils.HasContent(sqlParameters))
                        Log.Warning(sqlParameters);
                }
                ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                var retEx = new ReadException(ex, command);
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(retEx);
            }
            catch (Exception e) {
                Log.Warning(e);
                throw e;
            }
            finally {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Returns a time stamp that is refreshed in the background, so mapping many rows does not
        /// call DateTime.Now for each one.
        /// </summary>
        private static DateTime DateTimeNowCached
        {
            get
            {
                // After the first call, returns the stored value. A timer overwrites that value
                // about once a second, so the result can trail the clock by roughly that much.
                if (dateTimeNow.HasValue)
                    return dateTimeNow.HasValue ? dateTimeNow.GetValueOrDefault() : DateTime.Now;
                // On the first call, stores the time and starts an auto-resetting 1000 ms timer
                // that keeps refreshing the stored value. The first caller gets DateTime.Now
                // directly.
                dateTimeNow = DateTime.Now;
                var tm = new System.Timers.Timer(1000) { AutoReset = true };
                tm.Elapsed += (sender, args) => { dateTimeNow = DateTime.Now; };
                tm.Start();
                return DateTime.Now;
            }
        }

        private static DateTime? dateTimeNow { get; set; }

        /// <summary>
        /// Blocking select: under executeLocker, builds the command, reconnects once if the command
        /// has no SqlConnection, opens a Closed or Broken connection, and reads rows into new From
        /// objects stamped with the cached time.
        /// </summary>
        private List<From> Execute<From>(SelectAction<From> action) where From : TableObject, new()
        {
            lock (this.executeLocker)
            {
                SqlCommand command = null;
                SqlDataReader reader = null;
                try
                {
                    detector.Enter();

                    List<From> retVal = new List<From>();
                    command = CreatePreparedCommand(action);
                    command.CommandTimeout = this.connection.Login.CommandTimeout;
                    if (command.Connection == null)
                    {
                        // Reconnects with the same login and reConnect = true, then rebuilds the
                        // command on the new connection. If the connection is still missing,
                        // DatabaseException is thrown below.
                        this.Connect(this.connection.Login, true);
                        command = null;
                        command = CreatePreparedCommand(action);
                        command.CommandTimeout = this.connection.Login.CommandTimeout;
                    }
                    if (command.Connection == null)
                    {
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        ExceptionUtils.DoCatched(() => { command = null; });
                        throw detector.Leave(new DatabaseException("Connection was null"));
                    }
                    if (command.Connection.State == ConnectionState.Broken || command.Connection.State == ConnectionState.Closed)
                        command.Connection.Open();
                    try
                    {
                        reader = command.ExecuteReader();
                        int count = 0;
                        // count++ compares before it increments. With MaximumResultCount 2, rows 1
                        // and 2 pass (0 < 2 and 1 < 2); the third Read succeeds, but 2 < 2 fails,
                        // so at most two objects are built. Read comes first, so one extra row is
                        // fetched when more rows exist.
                        while (reader.Read() && count++ < action.MaximumResultCount)
                        {
                            // All rows of this call share a time that is at most about a second
                            // old. The streaming select below uses one DateTime.Now for each call
                            // instead.
                            From obj = new From() { TimeStamp = DateTimeNowCached };
                            SetValues(obj, reader, action.ColumnNr);
                            retVal.Add(obj);
                        }
                        // Reader and command are released before the return, so the finally blocks
                        // find nulls and do nothing.
                        ExceptionUtils.DoCatched(() => { reader.Close(); });
                        ExceptionUtils.DoCatched(() => { reader.Dispose(); });
                        ExceptionUtils.DoCatched(() => { reader = null; });
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        ExceptionUtils.DoCatched(() => { command = null; });
                        return detector.Leave(retVal);
                    }
                    catch (SqlException ex)
                    {
                        ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                        if (reader != null)
                            ExceptionUtils.DoCatched(() => { reader.Close(); });
                        if (reader != null)
                            ExceptionUtils.DoCatched(() => { reader.Dispose(); });
                        if (reader != null)
                            ExceptionUtils.DoCatched(() => { reader = null; });
                        var retEx = new ReadException(ex, command);
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command = null; });
                        throw detector.Leave(retEx);
                    }
                    finally {
                        if (reader != null)
                            ExceptionUtils.DoCatched(() => { reader.Close(); });
                        if (reader != null)
                            ExceptionUtils.DoCatched(() => { reader.Dispose(); });
                        if (reader != null)
                            ExceptionUtils.DoCatched(() => { reader = null; });
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command.Dispose(); });
                        if (command != null)
                            ExceptionUtils.DoCatched(() => { command = null; });
                    }
                }
                catch (Exception ex)
                {
                    if (reader != null)
                        ExceptionUtils.DoCatched(() => { reader.Close(); });
                    if (reader != null)
                        ExceptionUtils.DoCatched(() => { reader.Dispose(); });
                    if (reader != null)
                        ExceptionUtils.DoCatched(() => { reader = null; });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(ex);
                }
                finally
                {
                    if (reader != null)
                        ExceptionUtils.DoCatched(() => { reader.Close(); });
                    if (reader != null)
                        ExceptionUtils.DoCatched(() => { reader.Dispose(); });
                    if (reader != null)
                        ExceptionUtils.DoCatched(() => { reader = null; });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
        }
        /** returns false to stop execution */
        private void Execute<From>(SelectAction<From> action, Func<From, bool> onItem, Func<Exception, bool> onError) where From : TableObject, new()
        {
            SqlCommand command = null;

            try
            {
                detector.Enter();
                DateTime timeStamp = DateTime.Now;
                bool succeeded = true;
                command = CreatePreparedCommand(action);
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                try
                {
                    SqlDataReader reader = command.ExecuteReader();
                    int count = 0;
                    // succeeded is tested before Read, so after onItem returns false no further
                    // row is fetched.
                    while (succeeded && reader.Read() && count++ < action.MaximumResultCount)
                    {
                        // All objects from one call share the single timestamp taken when the call
                        // began.
                        var obj = new From { TimeStamp = timeStamp };
                        SetValues(obj, reader, action.ColumnNr);
                        succeeded = onItem(obj);
                    }
                    reader.Close();
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                onError(ex);
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
            // Reached only on success. Failures leave the detector in the catch above.
            detector.Leave();
        }

        /// <summary>
        /// Process-wide set of "table!column" keys that were found missing from a reader. Once a
        /// key is added, SetValues skips that column for every later row and query on that table
        /// until the process ends, even when a later query does return the column.
        /// </summary>
        private static readonly List<string> Ignore = new List<string>();

        /// <summary>
        /// An empty index list maps every column of the object by name. Otherwise only the listed
        /// indexes are mapped: {0, 3} sets columns 0 and 3 and leaves the rest untouched. DBNull
        /// becomes null.
        /// </summary>
        private static void SetValues(TableObject obj, SqlDataReader reader, int[] what)
        {
            string columnName;
            if (what.Length == 0)
            {
                for (int i = 0; i < obj.ColumnCount; i++)
                {
                    columnName = obj.GetColumnName(i);
                    if (Ignore.Contains(string.Format("{0}!{1}", obj.TableName, columnName)))
                        continue;
                    // When reader.HasColumn reports the column missing, or when reading it throws
                    // IndexOutOfRangeException, the key is added to Ignore under its lock.
                    if (reader.HasColumn(columnName))
                    {
                        try
                        {
                            object value = reader[columnName];
                            obj[i] = value is DBNull ? null : value;
                        }
                        catch (IndexOutOfRangeException)
                        {
                            lock (Ignore)
                                Ignore.Add(string.Format("{0}!{1}", obj.TableName, columnName));
                        }
                    }
                    else
                    {
                        lock (Ignore)
                            Ignore.Add(string.Format("{0}!{1}", obj.TableName, columnName));
                    }
                }
            }
            else
            {
                for (int j = 0; j < what.Length; j++)
                {
                    columnName = obj.GetColumnName(what[j]);
                    if (Ignore.Contains(string.Format("{0}!{1}", obj.TableName, columnName)))
                        continue;
                    if (reader.HasColumn(columnName))
                    {
                        try
                        {
                            object value = reader[columnName];
                            obj[what[j]] = value is DBNull ? null : value;
                        }
                        catch (IndexOutOfRangeException)
                        {
                            lock (Ignore)
                                Ignore.Add(string.Format("{0}!{1}", obj.TableName, columnName));
                        }
                    }
                    else
                    {
                        lock (Ignore)
                            Ignore.Add(string.Format("{0}!{1}", obj.TableName, columnName));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the given text as a non-query with no parameters and the login's timeout. Callers
        /// build the complete text themselves.
        /// </summary>
        public void Execute(string query)
        {
            detector.Enter();
            SqlCommand command = null;

            try
            {
                command = new SqlCommand(query, this.connection.Connection);
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                try
                {
                    command.ExecuteNonQuery();
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    detector.Leave();
                }
                catch (SqlException ex)
                {
                    ProcessUtils.CheckDatabaseException(ex, this.connection.Instance, this.connection.Database);
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
        }

        /// <summary>
        /// Returns the distinct remainders of column % mod over the rows that match the shop, type,
        /// action and status and are not suppressed (dSuppressUntil is null or already past). With
        /// mod 4 and values 5, 9 and 10, the remainders 1, 1 and 2 group to {1, 2}. TOP limits the
        /// number of groups, not the number of rows.
        /// </summary>
        public List<long> SelectModuloIds<T>(Enum column, long mod, string type, UShop shop, ActionValue action, StatusValue status, int maxResults = 10000) where T : TableObject, new()
        {
            List<long> retVal = new List<long>();
            detector.Enter();
            SqlCommand command = null;

            try
            {
                T instance = new T();
                // Placeholders: {0} table, {1} column, {2} mod, {3} shop id, {4} action and {5}
                // status as quoted text, {6} limit. Only cType is a parameter, and a null type is
                // sent as an empty string.
                string sql = string.Format(
                    "SELECT TOP {6} {1} % {2} AS mod "+
                    "FROM {0} WITH (NOLOCK) "+
                    "WHERE kShopId = {3} AND cType = @cType AND cAction = '{4}' AND cStatus = '{5}' AND " +
                    "(dSuppressUntil IS NULl OR dSuppressUntil <= GETDATE())" +
                    "GROUP BY {1} % {2}",
                    instance.TableName, instance.GetColumnName(column), mod, shop.Id, action, status, maxResults
                );

                command = new SqlCommand(sql, this.connection.Connection);
                command.CommandTimeout = this.connection.Login.CommandTimeout;
                command.Parameters.AddWithValue("@cType", type ?? string.Empty);
                // ExecuteReader sits outside the inner try, so an error here reaches the outer
                // catch without being wrapped and without CheckDatabaseException.
                SqlDataReader reader = command.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        // The groups arrive in whatever order the server returns them, since the
                        // query has no ORDER BY.
                        retVal.Add(Convert.ToInt64(reader[0]));
                    }

                    reader.Close();
                    reader.Dispose();
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    ExceptionUtils.DoCatched(() => { command = null; });
                    detector.Leave();
                }
                catch (SqlException ex)
                {
                    try
                    {
                        reader.Close(); reader.Dispose();
                    }
                    catch { }
                    var retEx = new ReadException(ex, command);
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                    throw detector.Leave(retEx);
                }
                finally
                {
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command.Dispose(); });
                    if (command != null)
                        ExceptionUtils.DoCatched(() => { command = null; });
                }
            }
            catch (Exception ex)
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
                throw detector.Leave(ex);
            }
            finally
            {
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command.Dispose(); });
                if (command != null)
                    ExceptionUtils.DoCatched(() => { command = null; });
            }
            return retVal;
        }
        #endregion

        #region prepared commands

        private SqlCommand CreatePreparedCommand(AggregateAction action, bool noLock = true)
        {
            SqlCommand command = this.connection.CreateCommand(action.CreateSql(noLock));
            command.CommandTimeout = this.connection.Login.CommandTimeout;
            PrepareCommand(command, action);
            return command;
        }

        private SqlCommand CreatePreparedCommand(ExistsAction action, bool noLock = true)
        {
            SqlCommand command = this.connection.CreateCommand(action.CreateSql(noLock));
            command.CommandTimeout = this.connection.Login.CommandTimeout;
            PrepareCommand(command, action);
            return command;
        }

        private SqlCommand CreatePreparedCommand<From>(SelectAction<From> action, bool noLock = true) where From : TableObject, new()
        {
            SqlCommand command = this.connection.CreateCommand(action.CreateSql(noLock));
            command.CommandTimeout = this.connection.Login.CommandTimeout;
            PrepareCommand(command, action);
            return command;
        }

        /// <summary>
        /// Binds both the action's Values and one parameter for each column of the table object.
        /// autoincrement reaches only the second PrepareCommand, where it leaves the key columns
        /// out.
        /// </summary>
        private SqlCommand CreatePreparedCommand(ExecuteDatabaseAction action, bool autoincrement, bool noLock = true)
        {
            SqlCommand command = this.connection.CreateCommand(action.CreateSql(noLock));
            command.CommandTimeout = this.connection.Login.CommandTimeout;
            PrepareCommand(command, action);
            PrepareCommand(command, action, autoincrement);
            return command;
        }

        private static void PrepareCommand(SqlCommand command, DatabaseAction action)
        {
            foreach (KeyValuePair<string, object> parameter in action.Values)
            {
                command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value ?? DBNull.Value);
            }
        }

        private static void PrepareCommand(SqlCommand command, ExecuteDatabaseAction action, bool autoincrement)
        {
            for (int i = 0; i < action.TableObject.ColumnCount; i++)
            {
                if (action.TableObject.IsPk(i) && autoincrement)
                    continue;
                command.Parameters.AddWithValue("@c" + action.Instance.GetColumnName(i), action.TableObject[i] ?? DBNull.Value);
            }
        }
        #endregion

        #region natural casts

        /// <summary>
        /// DBNull gives defaultValue. Null (no row at all) and values that are not IConvertible,
        /// such as byte[], give -2. Anything else is converted with the current culture: the string
        /// "12" gives 12, and the decimal 2.5 gives 2 because the decimal conversion rounds to
        /// even.
        /// </summary>
        private static long GetLong(object obj, long defaultValue)
        {
            if (obj is DBNull)
                return defaultValue;
            return (obj as IConvertible ?? -2).ToInt64(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Same rules as GetLong: DBNull gives defaultValue, and null gives -2.0.
        /// </summary>
        private static double GetDouble(object obj, double defaultValue)
        {
            if (obj is DBNull)
                return defaultValue;
            return (obj as IConvertible ?? -2).ToDouble(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// DBNull gives defaultValue and null gives false. Otherwise the value is read as an int
        /// and only values above zero count as true, so true, 1 and 5 give true, while false, 0 and
        /// -1 give false.
        /// </summary>
        private static bool GetBoolean(object obj, bool defaultValue)
        {
            if (obj is DBNull)
                return defaultValue;
            return (obj as IConvertible ?? 0).ToInt32(Thread.CurrentThread.CurrentCulture) > 0;
        }

        #endregion
    }
}
