/*
 * Records, per shop, which articles and variants were deleted, so callers can ask whether one was
 * deleted within the last day. InsertManually creates or refreshes a row stamped with the current
 * time, the two WasUploadedOnLastDay overloads look for a row newer than one day for an article or
 * a variant, and ClearOldEntries removes rows older than that. Lookups and inserts share one
 * static lock, so within one process a check cannot interleave with an insert. Every public method
 * logs exceptions as warnings instead of throwing.
 */
using System;
using Draderel.Common.Logging;

namespace Draderel.Common.Database.Unicorn
{
    public class UDeletedObjects : UnicornTable
    {
        /// <summary>
        /// Stored in cType to tell article rows from variant rows; the article overload and
        /// InsertManually use this value, the variant overload uses TYPE_VAKOARTIKEL.
        /// </summary>
        private const string TYPE_ARTIKEL = "Artikel";
        private const string TYPE_VAKOARTIKEL = "VakoArtikel";
        /// <summary>
        /// Shared by the query and insert methods; it only serializes callers inside this process,
        /// not other processes using the same table.
        /// </summary>
        private static readonly object locker = new object();

        public UDeletedObjects() : base(typeof(Columns))
        {
        }

        public override string TableName => "tDeletedObjects";

        /// <summary>
        /// Private, so the shop is only set by InsertManually's object initializer inside this
        /// class.
        /// </summary>
        private long ShopId { get => GetInt64(1); set => this[1] = value; }

        /// <summary>
        /// A missing or non-boolean value reads as false.
        /// </summary>
        public bool Playground { get => this[2] as bool? ?? false; set => this[2] = value; }

        public string Type { get => (string)this[3]; set => this[3] = value; }

        public long WawiArtId { get => GetInt64(4); set => this[4] = value; }

        public long SubWawiArtId { get => GetInt64(5); set => this[5] = value; }

        public long SubSubWawiArtId { get => GetInt64(6); set => this[6] = value; }

        public DateTime DeletionDate { get => (DateTime)this[7]; set => this[7] = value; }

        #region Columns enum
        public enum Columns
        {
            ID,
            ShopId,
            Playground,
            Type,
            WawiArtId,
            SubWawiArtId,
            SubSubWawiArtId,
            DeletionDate
        }
        #endregion Columns enum

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kId");
            this.RegisterColumn((int)Columns.ShopId, "kShopId");
            this.RegisterColumn((int)Columns.Playground, "bPlayground");
            this.RegisterColumn((int)Columns.Type, "cType");
            this.RegisterColumn((int)Columns.WawiArtId, "kWawiArtId");
            this.RegisterColumn((int)Columns.SubWawiArtId, "kSubWawiArtId");
            this.RegisterColumn((int)Columns.SubSubWawiArtId, "kSubSubWawiArtId");
            this.RegisterColumn((int)Columns.DeletionDate, "dDeletionDate");
        }

        #region Public Members
        /// <summary>
        /// The cutoff is computed by the database server with GETDATE, giving a rolling 24-hour
        /// window: a call at 10:00 removes rows dated before 10:00 of the previous day.
        /// </summary>
        public static void ClearOldEntries(DatabaseConnector unicorn)
        {
            try
            {
                unicorn.Execute("DELETE FROM tDeletedObjects WHERE dDeletionDate < DATEADD(day, -1, GETDATE())");
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Returns true when a row exists for this shop and article whose deletion date is later
        /// than the server time minus one day; SubSubWawiArtId is not part of the filter. Any
        /// exception yields false, the same answer as no match.
        /// </summary>
        public static bool WasUploadedOnLastDay(DatabaseConnector unicorn, UShop uShop, UArtikel uArtikel)
        {
            try
            {
                lock (locker)
                {
                    return unicorn.Select<UDeletedObjects>()
                              .Where(Columns.ShopId, uShop.Id)
                              .Where(Columns.Type, TYPE_ARTIKEL)
                              .Where(Columns.WawiArtId, uArtikel.WawiArtId)
                              .Where(Columns.SubWawiArtId, uArtikel.SubWawiArtId)
                              .WhereRaw(Columns.DeletionDate, "> DATEADD(day, -1, GETDATE())")
                              .ExecuteFirst() != null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
                return false;
            }
        }

        /// <summary>
        /// Same check as the article overload, but for rows of type VakoArtikel and additionally
        /// matching SubSubWawiArtId.
        /// </summary>
        public static bool WasUploadedOnLastDay(DatabaseConnector unicorn, UShop uShop, UVariant uVariant)
        {
            try
            {
                lock (locker)
                {
                    return unicorn.Select<UDeletedObjects>()
                              .Where(Columns.ShopId, uShop.Id)
                              .Where(Columns.Type, TYPE_VAKOARTIKEL)
                              .Where(Columns.WawiArtId, uVariant.WawiArtId)
                              .Where(Columns.SubWawiArtId, uVariant.SubWawiArtId)
                              .Where(Columns.SubSubWawiArtId, uVariant.SubSubWawiArtId)
                              .WhereRaw(Columns.DeletionDate, "> DATEADD(day, -1, GETDATE())")
                              .ExecuteFirst() != null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
                return false;
            }
        }

        /// <summary>
        /// Works as an upsert: an existing article row for the shop is reused so repeated calls
        /// keep a single row, and only its DeletionDate is refreshed. The lookup does not filter on
        /// date, so an expired row not yet removed by ClearOldEntries is revived.
        /// </summary>
        public static void InsertManually(DatabaseConnector unicorn, UShop uShop, UArtikel uArtikel)
        {
            try
            {
                lock (locker)
                {
                    UDeletedObjects obj = unicorn.Select<UDeletedObjects>()
                                                 .Where(Columns.ShopId, uShop.Id)
                                                 .Where(Columns.Type, TYPE_ARTIKEL)
                                                 .Where(Columns.WawiArtId, uArtikel.WawiArtId)
                                                 .Where(Columns.SubWawiArtId, uArtikel.SubWawiArtId)
                                                 .ExecuteFirst();
                    if (obj == null)
                    {
                        obj = new UDeletedObjects
                        {
                            ShopId = uShop.Id,
                            Type = TYPE_ARTIKEL,
                            WawiArtId = uArtikel.WawiArtId,
                            SubWawiArtId = uArtikel.SubWawiArtId
                        };
                    }
                    // Uses the local clock, whereas the checks and the cleanup compare against the
                    // database server's GETDATE.
                    obj.DeletionDate = DateTime.Now;
                    unicorn.Save(obj);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }
        #endregion Public Members
    }
}
