/*
 * Maps the tMonitor table of shop id, count and timestamp rows, with no typed accessors; its only
 * helper runs a stored procedure that removes old rows.
 */
using System;

namespace Draderel.Common.Database.Unicorn
{
    public class UMonitor : UnicornTable
    {
        /// <summary>
        /// Each value is a column index registered below; this mapping has no kId column.
        /// </summary>
        public enum Columns
        {
            ShopId = 0,
            Count = 1,
            Datetime = 2
        }

        public override string TableName
        {
            get { return "tMonitor"; }
        }

        public UMonitor() : base(typeof(Columns))
        {
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.Count, "kCount");
            RegisterColumn((int)Columns.Datetime, "dDatetime");
        }

        /// <summary>
        /// Deletion rule lives in the stored procedure draderel_spDeleteOldMonitor.
        /// </summary>
        public static void DeleteOldMonitor(DatabaseConnector unicorn)
        {
            unicorn.Execute("draderel_spDeleteOldMonitor");
        }
    }
}
