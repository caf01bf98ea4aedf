/*
 * Maps tLastError, a table of logged messages with time, level and text. Clear opens its own
 * unpooled connection with a master login, taking the password from the licence login and the
 * database and instance from the Unicorn login. It then empties the table once it holds more than
 * 1000 rows.
 */
using System;
using Draderel.Common.Logging;

namespace Draderel.Common.Database.Unicorn
{
  public class ULastError : UnicornTable
  {
    #region Specs

    public enum Columns
    {
      ID = 0,
      DateTime = 1,
      Type = 2,
      Message = 3,
      /// <summary>
      /// Titel is an alias for Type and shares column index 2.
      /// </summary>
      Titel = Type,
    }

    public ULastError() : base(typeof (Columns))
    {
    }

    public override string TableName { get { return "tLastError"; } }

    public DateTime? DateTime
    {
      get { return (DateTime?)this[(int)Columns.DateTime]; }
      set { this[(int)Columns.DateTime] = value; }
    }

    public Log.LogLevel Type
    {
      // The level is stored as an integer and converted back through Int16.
      get { return (Log.LogLevel)Convert.ToInt16(this[(int)Columns.Type]); }
      set { this[(int)Columns.Type] = (int)value; }
    }

    public string Message
    {
      get { return (string)this[(int)Columns.Message]; }
      set { this[(int)Columns.Message] = value; }
    }

    protected override void RegisterColumns()
    {
      RegisterColumn((int)Columns.ID, "kId");
      RegisterColumn((int)Columns.DateTime, "dDateTime");
      RegisterColumn((int)Columns.Type, "kType");
      RegisterColumn((int)Columns.Message, "cMessage");
    }

    #endregion

    public static void Clear()
    {
      try
      {
        var shopLogin = new MasterLogin();
        var unicornLogin = new UnicornLogin { Pooling = false };

        shopLogin.Password = new Licence.LicenceLogin().Password;
        shopLogin.Database = unicornLogin.Database;
        shopLogin.Instance = unicornLogin.Instance;

        DatabaseConnector.DoWith(unicorn =>
        {
          long total = unicorn.AggregateFunction<ULastError>(0).Count(ULastError.Columns.ID).ExecuteInt64();

          // Truncation removes every row at once: 1001 rows empty the table, while 1000 are kept.
          if (total > 1000)
            unicorn.Execute(string.Format("TRUNCATE TABLE {0}", new ULastError().TableName));

        }, shopLogin);
      }
      catch (Exception e)
      {
        // Any failure, including the login or the connection, is only logged as a warning.
        Log.Warning(e);
      }
    }
  }
}
