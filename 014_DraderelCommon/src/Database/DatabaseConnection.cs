/*
 * Holds one SQL Server connection built from an ILogin and gives out commands on it. Connect
 * checks the login, builds a connection string with pool bounds, and opens it, trying a second
 * time after clearing all pools. If that fails, it throws ConnectException carrying either a fixed
 * message or a copy of the connection string with the password masked. CreateCommand and
 * DoInTransaction share the transaction field, so commands created inside the action join the open
 * transaction. Disconnect keeps Login so that Connect(null, true) can reconnect, while Dispose
 * clears it.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Draderel.Utils;
using Draderel.Common.Logging;
using Draderel.Common.Utils;

namespace Draderel.Common.Database
{
	public class DatabaseConnection : IDisposable {

		/// <summary>
		/// Last login accepted by Connect; it also supplies CommandTimeout to CreateCommand, so it
		/// must be set before commands are created.
		/// </summary>
		public ILogin Login;

		private SqlConnection connection;
		private SqlTransaction transaction;

		public string Instance;
		
		public string Database;

		/// <summary>
		/// Registered on every connection opened by Connect, so each Closed-to-Open change,
		/// including a reopen, sets ARITHABORT ON for that session before the caller uses it.
		/// </summary>
		protected static void OnStateChange(object sender, StateChangeEventArgs args) {
			if (args.OriginalState == ConnectionState.Closed && args.CurrentState == ConnectionState.Open) {
				using (SqlCommand cmd = ((SqlConnection)sender).CreateCommand()) {
					cmd.CommandType = CommandType.Text;
					cmd.CommandText = "SET ARITHABORT ON;";
					cmd.ExecuteNonQuery();
				}
			}
		}

		public void Connect(ILogin login, bool reConnect = false) {

			// The stored Login is replaced here, before the already-connected check, so it changes
			// even when that check then throws.
			if (login != null) {
				Login = login;
			}

			if (connection != null && !reConnect) {
				throw new AlreadyConnectedException();
			}

			// Messages are gathered past the header length i, so one exception lists every empty
			// field rather than only the first.
			StringBuilder error = new StringBuilder();
			error.AppendLine("Invalid login data:");
			int i = error.Length;
			// With reConnect and no login passed, the stored Login is reused; without reConnect, a
			// null login always fails.
			if (login == null) {
				if (reConnect) {
					if(Login == null) {
						error.AppendLine("Login must not be null!");
						throw new ConnectException(error.ToString());
					}
					login = Login;
				} else {
					error.AppendLine("Login must not be null!");
					throw new ConnectException(error.ToString());
				}
			}
			if (!login.Instance.HasContent(false)) { error.AppendLine("Instance name must not be empty!"); }
			if (!login.Database.HasContent(false)) { error.AppendLine("Database name must not be empty!"); }
			if (!login.User.HasContent(false)) { error.AppendLine("User name must not be empty!"); }
			if (!login.Password.HasContent(false)) { error.AppendLine("Password must not be empty!"); }
			if (error.Length > i) {
				throw new ConnectException(error.ToString());
			}

			this.Instance = login.Instance;
			this.Database = login.Database;

			bool pooling = login.Pooling;
			// Pool bounds only take effect when pooling is on: MinPoolSize 0 gives 1; MaxPoolSize
			// 50 gives 100, while 150 stays 150.
			int minimum = login.MinPoolSize > 0 ? login.MinPoolSize : 1;
			int maximum = login.MaxPoolSize > 100 ? login.MaxPoolSize : 100;


			string connectionString = string.Format("user id='{0}';password='{1}';server='{2}';Trusted_Connection=no;database='{3}';connection timeout={4};pooling={5}", login.User.convertSonderzeichen(), login.Password.convertSonderzeichen(), login.Instance.convertSonderzeichen(), login.Database.convertSonderzeichen(), login.ConnectionTimeout, pooling ? "true" : "false");

			if (pooling) {
				try {
					connectionString += string.Format(";Min Pool Size={0};Max Pool Size={1}", minimum, maximum);
				} catch (Exception e) {
					Log.Warning(e);
				}
			}

			// The field is assigned only after Open succeeds, so a failed attempt leaves
			// connection unchanged.
			SqlConnection opening = new SqlConnection(connectionString);
			opening.StateChange += new StateChangeEventHandler(OnStateChange);

			try {
				opening.Open();
				connection = opening;
				Login = login;
			} catch (InvalidOperationException) {
				try {
					SqlConnection.ClearAllPools();
				} catch (Exception) {
				}
				try {
					opening.Open();
					connection = opening;
					Login = login;
				} catch (Exception e2) {
					// Errors whose lowercased message contains any of these three fragments get a
					// fixed message instead of the connection string.
					if (e2.Message.ToLower().Contains("fehler bei der anmeldung für den benutzer") ||
						e2.Message.ToLower().Contains("initialization string") ||
						e2.Message.ToLower().Contains("wurde nicht gefunden")) {
						throw new ConnectException("login credentials wrong or sql server offline", e2);
					} else {
						string connectionStringSecure = "unknown connectionstring";
						try {
							// Regex.Replace with "." swaps each password character for '*', so the
							// length stays visible. If building this fails, the fallback uses a
							// fixed "*****".
							connectionStringSecure = string.Format("user id='{0}';password='{1}';server='{2}';Trusted_Connection=no;database='{3}';connection timeout={4};pooling={5}", login.User.convertSonderzeichen(), Regex.Replace(login.Password, ".", "*"), login.Instance.convertSonderzeichen(), login.Database.convertSonderzeichen(), login.ConnectionTimeout, pooling ? "true" : "false");

							if (pooling) {
								try {
									connectionStringSecure += string.Format(";Min Pool Size={0};Max Pool Size={1}", minimum, maximum);
								} catch (Exception e) {
									Log.Warning(e);
								}
							}
						} catch {
							try {
								connectionStringSecure = string.Format("user id='{0}';password='{1}';server='{2}';Trusted_Connection=no;database='{3}';connection timeout={4};pooling={5}", login.User.convertSonderzeichen(), "*****", login.Instance.convertSonderzeichen(), login.Database.convertSonderzeichen(), login.ConnectionTimeout, pooling ? "true" : "false");
								
								if (pooling) {
									try {
										connectionStringSecure += string.Format(";Min Pool Size={0};Max Pool Size={1}", minimum, maximum);
									} catch (Exception e) {
										Log.Warning(e);
									}
								}
							} catch(Exception e) {
								Log.Warning(e);
							}
						}
						throw new ConnectException(connectionStringSecure, e2);
					}
				}
			} catch (Exception e2) {
				if (e2.Message.ToLower().Contains("fehler bei der anmeldung für den benutzer") ||
					e2.Message.ToLower().Contains("initialization string") ||
					e2.Message.ToLower().Contains("wurde nicht gefunden")) {
					throw new ConnectException("login credentials wrong or sql server offline", e2);
				} else {
					string connectionStringSecure = "unknown connectionstring";
					try {
						connectionStringSecure = string.Format("user id='{0}';password='{1}';server='{2}';Trusted_Connection=no;database='{3}';connection timeout={4};pooling={5}", login.User.convertSonderzeichen(), Regex.Replace(login.Password, ".", "*"), login.Instance.convertSonderzeichen(), login.Database.convertSonderzeichen(), login.ConnectionTimeout, pooling ? "true" : "false");
						
						if (pooling) {
							try {
								connectionStringSecure += string.Format(";Min Pool Size={0};Max Pool Size={1}", minimum, maximum);
							} catch (Exception e) {
								Log.Warning(e);
							}
						}
					} catch {
						try {
							connectionStringSecure = string.Format("user id='{0}';password='{1}';server='{2}';Trusted_Connection=no;database='{3}';connection timeout={4};pooling={5}", login.User.convertSonderzeichen(), "*****", login.Instance.convertSonderzeichen(), login.Database.convertSonderzeichen(), login.ConnectionTimeout, pooling ? "true" : "false");
							
							if (pooling) {
								try {
									connectionStringSecure += string.Format(";Min Pool Size={0};Max Pool Size={1}", minimum, maximum);
								} catch (Exception e) {
									Log.Warning(e);
								}
							}
						} catch(Exception e) {
							Log.Warning(e);
						}
					}
					throw new ConnectException(connectionStringSecure, e2);
				}
			}
		}

		/// <summary>
		/// Throws IsNotConnectedException instead of returning null, so callers are never handed an
		/// unopened connection.
		/// </summary>
		public SqlConnection Connection {
			get {
				if (connection == null) {
					throw new IsNotConnectedException();
				}
				return connection;
			}
		}

		/// <summary>
		/// All errors are swallowed and the field is nulled at the end, so Disconnect can be called
		/// repeatedly. Login is left in place for a later reconnect.
		/// </summary>
		public void Disconnect() {
			try {
				if (connection != null) {
					lock (connection) {
						try {
							if (connection != null) {
								// Clearing this connection's pool before closing keeps the
								// underlying physical connection from being handed back out.
								SqlConnection.ClearPool(connection);
							}
						} catch {
						}
						try {
							if (connection != null && connection.State != ConnectionState.Closed) {
								connection.Close();
							}
						} catch {
						}
					}
				}
				connection = null;
			} catch {
			}
		}

		/// <summary>
		/// Uses the field directly, not the Connection property, so no IsNotConnectedException is
		/// raised here. Inside DoInTransaction the command is enlisted in the current transaction.
		/// </summary>
		public SqlCommand CreateCommand(string sql) {
			if (transaction == null) {
				return new SqlCommand(sql, this.connection) { CommandTimeout = this.Login.CommandTimeout };
			}
			return new SqlCommand(sql, connection, transaction) { CommandTimeout = this.Login.CommandTimeout };
		}

		/// <summary>
		/// The delay is capped at 500 ms: a sleep time of 800 from DatabaseUtils waits 500 and logs
		/// it, and 200 waits 200.
		/// </summary>
		public void Sleep() {
			if (this.Login != null) {
				int time = DatabaseUtils.GetSleepTime(Login.Instance);
				if (time > 0) {
					if (time > 500) {
						time = 500;
					}
					Log.Verbose("Delay database {0} at {1} ms", this.Login.Instance, time);
				}
				Thread.Sleep(time);
			}
		}

		/// <summary>
		/// The action runs inside a ReadCommitted transaction. Any exception rolls it back, clears
		/// the field so later commands run outside a transaction, and is rethrown to Retry. Retry
		/// receives 10 and a random value from 10 to 89.
		/// </summary>
		public void DoInTransaction(Action action) {
			ExceptionUtils.Retry(delegate(int count) { 
				if (count > 0) {
					Log.Info("Retring transaction (attemp {0})", count);
				}
				transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
				try {
					action();
					transaction.Commit();
					transaction = null;
				} catch(Exception e) {
					Log.Warning("Transaction rollback: {0}", e.Message);
					if (transaction != null) {
						transaction.Rollback();
						transaction = null;
					}
					throw;
				}
			}, 10, new Random().Next(10, 90), delegate(Exception e) { 
				// An attempt counts as retriable only when the inner exception's message, or the
				// exception's own message if there is no inner one, contains "Deadlock".
				bool isRetriable = e.InnerException != null ? e.InnerException.Message.Contains("Deadlock") : e.Message.Contains("Deadlock");
				if (isRetriable) {
					Log.Info("Could not execute transaction because of deadlock");
				}
				return isRetriable;
			});
		}

		/// <summary>
		/// Does nothing unless a connection is set. Otherwise it clears Login, closes and disposes
		/// the connection, then disposes any open transaction, swallowing errors throughout.
		/// </summary>
		public void Dispose() {
			if (connection != null) {
				try {
					Login = null;
					if (connection != null) {
						lock (connection) {
							try {
								if (connection != null && connection.State != ConnectionState.Closed) {
									connection.Close();
								}
							} catch {
							}
							if (connection != null) {
								connection.Dispose();
							}
						}
					}
					connection = null;
					if (transaction != null) {
						lock (transaction) {
							try {
								if (transaction != null && transaction.Connection != null && transaction.Connection.State != ConnectionState.Closed) {
									transaction.Connection.Close();
								}
							} catch {
							}
							if (transaction != null) {
								transaction.Dispose();
							}
						}
					}
					transaction = null;
				} catch {

				}
			}
		}
	}
}
