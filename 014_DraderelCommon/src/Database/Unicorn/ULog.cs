/*
 * Maps rows of the tLog table, each holding a log level, time, message, the marketplace and shop
 * it belongs to, and an uploaded flag. ToLogUploadBatchEntity turns one row into the entity used
 * by the upload code, and Clear purges uploaded and old rows through a separately assembled login.
 */
using System;
using Draderel.Common.Logging;
using Draderel.Common.Upload;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public class ULog : UnicornTable
    {
        public ULog() : base(typeof(Columns))
        {
        }

        public override string TableName => "tLog";

        /// <summary>
        /// The level is stored as an integer; reading converts the raw value with Convert.ToInt16
        /// before casting back to the enum.
        /// </summary>
        public Log.LogLevel LogType { get => (Log.LogLevel)Convert.ToInt16(this[1]); set => this[1] = (int)value; }

        public DateTime Occurred { get => (DateTime)this[2]; set => this[2] = value; }

        public string Message { get => (string)this[3]; set => this[3] = value; }

        public int MarketplaceId { get => GetInt32(4); set => this[4] = value; }

        public int ShopId { get => GetInt32(5); set => this[5] = value; }

        public string ShopName { get => (string)this[6]; set => this[6] = value; }

        public bool Uploaded { get => this[7] as bool? ?? false; set => this[7] = value; }

        #region Columns enum
        public enum Columns
        {
            ID,
            LogType,
            Occurred,
            Message,
            MarketplaceId,
            ShopId,
            ShopName,
            Uploaded,
        }
        #endregion Columns enum

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kId");
            this.RegisterColumn((int)Columns.LogType, "kLogType");
            this.RegisterColumn((int)Columns.Occurred, "dOccurred");
            this.RegisterColumn((int)Columns.Message, "cMessage");
            this.RegisterColumn((int)Columns.MarketplaceId, "kMarketplaceId");
            this.RegisterColumn((int)Columns.ShopId, "kShopId");
            this.RegisterColumn((int)Columns.ShopName, "cShopName");
            this.RegisterColumn((int)Columns.Uploaded, "bUploaded");
        }

        #region Public Members
        /// <summary>
        /// Copies the row's fields into a new batch entity, replacing an empty shop name with
        /// "unknown" and formatting Occurred as year-month-day hour:minute:second text. If any step
        /// throws, for example on a null in the Occurred slot, the exception is discarded and null
        /// is returned, so callers must handle null.
        /// </summary>
        public LogUploadBatchEntity ToLogUploadBatchEntity()
        {
            try
            {
                var result = new LogUploadBatchEntity
                {
                    ShopId = ShopId,
                    LogType = (int)LogType,
                    Marketplace = MarketplaceId,
                    Message = Message,
                    ShopName = ShopName
                };
                if (!result.ShopName.HasContent())
                    result.ShopName = "unknown";
                result.Occurred = Occurred.ToString("yyyy-MM-dd HH:mm:ss");
                return result;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static void Clear()
        {
            try
            {
                // The connection is assembled by hand: the password comes from the licence login
                // stored in the registry, while database and instance are taken from a new
                // UnicornLogin, whose Pooling setting is not passed on to this login.
                MasterLogin login = new MasterLogin();
                Unicorn.UnicornLogin ul = new Unicorn.UnicornLogin { Pooling = false };
                login.Password = new Licence.LicenceLogin().Password;
                login.Database = ul.Database;
                login.Instance = ul.Instance;

                DatabaseConnector.DoWith(unicorn =>
                {
                    ULog log = new ULog();
                    // Rows are removed once uploaded or once older than seven days by the server
                    // clock, whichever comes first.
                    unicorn.Execute(string.Format("DELETE FROM {0} WHERE bUploaded = 1 OR dOccurred < DATEADD(day,-7, GETDATE())", log.TableName));
                }, login);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }
        #endregion Public Members
    }
}
