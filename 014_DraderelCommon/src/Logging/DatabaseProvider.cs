/*
 * Writes log messages to the database at two levels of importance and passes each message on
 * unchanged. Update messages go as one row into tLastError over a direct SqlConnection built from
 * UnicornLogin credentials. Messages at Warning or above go as a ULog record through
 * DatabaseConnector.DoWithUnicorn, marked as not yet uploaded. Because Update ranks below Warning
 * in Log.LogLevel, a message takes at most one of the two paths.
 */
using System.Data.SqlClient;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Utils;

namespace Draderel.Common.Logging {
    public class DatabaseProvider : LogProvider
    {
        protected override LogMessage OnHandle(LogMessage message, bool writeLive = false)
        {
            if (message.Level == Log.LogLevel.Update)
            {
                ILogin login = new UnicornLogin();
                // The 3-second connect timeout limits how long a single log write can wait on an
                // unreachable server; a new connection is opened for each message and closed again
                // in the finally block.
                SqlConnection myconnection = new SqlConnection(new SqlConnectionStringBuilder {
                    UserID = login.User,
                    Password = login.Password,
                    DataSource = login.Instance,
                    InitialCatalog = login.Database,
                    ConnectTimeout = 3 }.ConnectionString);
                SqlCommand myCommand = null;

                try
                {
                    myconnection.Open();
                    myCommand = new SqlCommand("INSERT INTO tLastError (dDateTime, kType, cMessage) VALUES (@dDateTime, @kType, @cMessage)", myconnection);
                    myCommand.Parameters.AddWithValue("@dDateTime", message.TimeStamp);
                    myCommand.Parameters.AddWithValue("@kType", message.Level);
                    myCommand.Parameters.AddWithValue("@cMessage", message.Message);
                    myCommand.ExecuteNonQuery();
                    // The lambda captures the local myCommand, so setting it to null here makes
                    // the null checks in the catch and finally blocks skip it, and the command is
                    // disposed only once on the success path.
                    ExceptionUtils.DoCatched(() => { myCommand.Dispose(); });
                    ExceptionUtils.DoCatched(() => { myCommand = null; });
                }
                catch (SqlException e)
                {
                    // Only SqlException is caught; any other exception from opening or executing
                    // still runs the finally block, then leaves the method and skips the Warning
                    // branch below.
                    log.Error("Could not add logentry to tLastError");
                    log.Error(e);
                    if (myCommand != null) ExceptionUtils.DoCatched(() => { myCommand.Dispose(); });
                    if (myCommand != null) ExceptionUtils.DoCatched(() => { myCommand = null; });
                }
                finally
                {
                    try
                    {
                        // A SqlException from Close is swallowed so the command cleanup after it
                        // still runs.
                        myconnection.Close();
                    }
                    catch (SqlException)
                    {

                    }

                    if (myCommand != null) ExceptionUtils.DoCatched(() => { myCommand.Dispose(); });
                    if (myCommand != null) ExceptionUtils.DoCatched(() => { myCommand = null; });
                }
            }

            if (message.Level >= Log.LogLevel.Warning)
            {
                try
                {
                    // Any failure inside this call is swallowed, so a missing or broken database
                    // never stops the message from being returned; MarketplaceId and ShopId are
                    // narrowed to int for the record.
                    DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        var logentry = new ULog
                        {
                            LogType = message.Level,
                            Occurred = message.TimeStamp,
                            Message = message.Message,
                            MarketplaceId = (int)message.MarketplaceId,
                            ShopId = (int)message.ShopId,
                            ShopName = message.ShopName,
                            Uploaded = false
                        };
                        unicorn.Insert(logentry);
                    });
                }
                catch { }
            }

            // Returning the message rather than null keeps LoggerGroup from stopping the provider
            // chain at this provider.
            return message;
        }
    }
}
