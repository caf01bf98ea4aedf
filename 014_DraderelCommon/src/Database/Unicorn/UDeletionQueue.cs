/*
 * Maps rows of tDeletionQueue, entries keyed by shop, type and item ids with a marketplace shop
 * id, two option strings and the time each was queued. Besides the typed properties it offers two
 * static helpers: CleanUp drops entries queued before the start of the previous day, and Delete
 * removes a single entry by its id; both log exceptions as warnings instead of throwing.
 */
using System;

namespace Draderel.Common.Database.Unicorn
{
    public class UDeletionQueue : UnicornTable
    {
        public UDeletionQueue() : base(typeof(Columns))
        {
        }

        public override string TableName => "tDeletionQueue";

        private long UnicornShopId { get => GetInt64(1); set => this[1] = value; }

        public string Type { get => (string)this[2]; set => this[2] = value; }

        public long WawiId { get => GetInt64(3); set => this[3] = value; }

        public long SubWawiId { get => GetInt64(4); set => this[4] = value; }

        public string MarketplaceShopId { get => (string)this[5]; set => this[5] = value; }

        public string Option1 { get => (string)this[6]; set => this[6] = value; }

        public string Option2 { get => (string)this[7]; set => this[7] = value; }

        public DateTime AddedToQueue { get => (DateTime)this[8]; set => this[8] = value; }

        #region Columns enum
        public enum Columns
        {
            ID,
            UnicornShopId,
            Type,
            WawiId,
            SubWawiId,
            MarketplaceShopId,
            Option1,
            Option2,
            AddedToQueue,
            /// <summary>
            /// Alias of UnicornShopId with the same value 1, so filtering by either name addresses
            /// the kShopId column.
            /// </summary>
            JtlShop = UnicornShopId,
        }
        #endregion Columns enum

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kId");
            this.RegisterColumn((int)Columns.UnicornShopId, "kShopId");
            this.RegisterColumn((int)Columns.Type, "cType");
            this.RegisterColumn((int)Columns.WawiId, "kWawiId");
            this.RegisterColumn((int)Columns.SubWawiId, "kSubWawiId");
            this.RegisterColumn((int)Columns.MarketplaceShopId, "cShopId");
            this.RegisterColumn((int)Columns.Option1, "cOption1");
            this.RegisterColumn((int)Columns.Option2, "cOption2");
            this.RegisterColumn((int)Columns.AddedToQueue, "dAddedToQueue");
        }

        #region Public Members
        public static void CleanUp(DatabaseConnector unicorn)
        {
            try
            {
                // datediff(day, 1, GETDATE()) counts whole days from the day after the SQL Server
                // base date, and adding that to date 0 gives midnight of yesterday; run at 10:00
                // on any day, rows added before 00:00 of the previous day are deleted, so entries
                // from yesterday and today remain.
                unicorn.Execute("DELETE FROM tDeletionQueue WHERE dAddedToQueue < dateadd(day,datediff(day,1,GETDATE()),0)");
            }
            catch (Exception e)
            {
                Logging.Log.Warning(e);
            }
        }

        /// <summary>
        /// Löscht einen Eintrag von dieser Tabelle von der Datenbank.
        /// </summary>
        public static void Delete(DatabaseConnector unicorn, long kId)
        {
            try
            {
                // Filters on kId only; an id with no row deletes nothing.
                unicorn.Delete<UDeletionQueue>()
                       .Where(Columns.ID, kId)
                       .Execute();
            }
            catch (Exception e)
            {
                Logging.Log.Warning(e);
            }
        }
        #endregion Public Members
    }
}
