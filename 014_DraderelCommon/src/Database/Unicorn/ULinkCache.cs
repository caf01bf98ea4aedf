using System;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    /// <summary>
    /// Caches the result of link checks. A link found online stays valid for 30 days and one found
    /// offline for 1 day, so offline links are checked again sooner.
    /// </summary>
    public class ULinkCache : UnicornTable
    {
        static int additionDaysOnOnline = 30;
        static int additionDaysOnOffline = 1;

        public ULinkCache() : base(typeof (Columns))
        {
        }

        public override string TableName => "tLinkCache";

        public string Url
        {
            get => (string) this[1];
            set => this[1] = value;
        }

        public bool Online
        {
            get => this[2] as bool? ?? false;
            set => this[2] = value;
        }

        public DateTime ValidTill
        {
            get => (DateTime) this[3];
            set => this[3] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kId");
            RegisterColumn((int) Columns.Url, "cUrl");
            RegisterColumn((int) Columns.Online, "bOnline");
            RegisterColumn((int) Columns.ValidTill, "dValidTill");
        }

        /// <summary>
        /// Opens a Unicorn connection of its own for a single upsert.
        /// </summary>
        public static void AddUrl(string url, bool online)
        {
            DatabaseConnector.DoWithUnicorn(unicorn =>
            {
                AddUrl(unicorn, url, online);
            });
        }

        /// <summary>
        /// Upserts by URL. Each call resets the expiry from the current time, for example an online
        /// check at noon is valid until noon 30 days later.
        /// </summary>
        public static void AddUrl(DatabaseConnector unicorn, string url, bool online)
        {
            try
            {
                // An empty URL is ignored, so no row is ever stored with an empty key.
                if (!url.HasContent())
                    return;

                ULinkCache link = unicorn.Select<ULinkCache>()
                                         .Where(Columns.Url, url)
                                         .ExecuteFirst();
                if (link != null)
                {
                    link.Online = online;
                    link.ValidTill = DateTime.Now.AddDays(online ? additionDaysOnOnline : additionDaysOnOffline);
                    // An existing row is updated in place, which keeps one row per URL as long as
                    // nothing else inserts duplicates.
                    unicorn.Update(link).Execute();
                }
                else
                {
                    link = new ULinkCache
                    {
                        Url = url, 
                        Online = online,
                        ValidTill = DateTime.Now.AddDays(online ? additionDaysOnOnline : additionDaysOnOffline)
                    };
                    unicorn.Insert(link);
                }
            }
            catch (Exception e)
            {
                Logging.Log.Warning(e);
            }
        }
        
        /// <summary>
        /// Fragt ab, ob eine URL bereits in der Liste steht und die Zeitspanne noch nicht abgelaufen ist.
        /// </summary>
        /// <param name="url">Die URL nach der gesucht werden soll</param>
        /// <returns>NULL wenn die URL entweder nicht vorhanden, nicht korrekt angegeben oder der Eintrag abgelaufen ist.
        /// Sonst True, wenn die URL anhand der Datenbank online ist, und False, wenn nicht.</returns>
        /// <remarks>Achtung. Der Link muss im 'sauberen' Format angegeben werden! Also inklusive Protokoll, z.B. mit https:// am Anfang.</remarks>
        public static bool? IsOnline(string url)
        {
            bool? result = null;
            DatabaseConnector.DoWithUnicorn(unicorn =>
            {
                // If DoWithUnicorn never calls this callback, the method returns null.
                result = IsOnline(unicorn, url);
            });
            return result;
        }

        /// <summary>
        /// Fragt ab, ob eine URL bereits in der Liste steht und die Zeitspanne noch nicht abgelaufen ist.
        /// </summary>
        /// <param name="unicorn">Datenbankverbindung</param>
        /// <param name="url">Die URL nach der gesucht werden soll</param>
        /// <returns>NULL wenn die URL entweder nicht vorhanden, nicht korrekt angegeben oder der Eintrag abgelaufen ist.
        /// Sonst True, wenn die URL anhand der Datenbank online ist, und False, wenn nicht.</returns>
        /// <remarks>Achtung. Der Link muss im 'sauberen' Format angegeben werden! Also inklusive Protokoll, z.B. mit https:// am Anfang.</remarks>
        public static bool? IsOnline(DatabaseConnector unicorn, string url)
        {
            try
            {
                // Lookup uses exact string matching, so the same address written differently, for
                // example with or without the protocol, counts as a separate entry.
                if (url.HasContent())
                {
                    ULinkCache link = unicorn.Select<ULinkCache>()
                                             .Where(Columns.Url, url)
                                             .ExecuteFirst();
                    // An expired entry is treated like a missing one and returns null, which means
                    // the caller has to check the link again.
                    if (link != null && link.ValidTill >= DateTime.Now)
                        return link.Online;
                }
            }
            catch (Exception e)
            {
                Logging.Log.Warning(e);
            }
            return null;
        }

        #region Columns enum

        public enum Columns
        {
            ID,
            Url,
            Online,
            ValidTill
        }

        #endregion Columns enum
    }
}
