using System;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Database.Views {
    /// <summary>
    /// Row of the view vWaitingTasks: the tasks of the database server that are waiting for a resource
    /// (sys.dm_os_waiting_tasks), one row per task.
    /// </summary>
    public sealed class VWaitingTasks : UnicornTable {
        public enum Columns {
            SessionId,
            WaitType,
            WaitDurationMs,
        }

        public VWaitingTasks() : base(typeof(Columns)) {
        }

        public override string TableName => "vWaitingTasks";

        public override bool HasId => false;

        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.SessionId, "session_id");
            RegisterColumn((int) Columns.WaitType, "wait_type");
            RegisterColumn((int) Columns.WaitDurationMs, "wait_duration_ms");
        }

        /// <returns>Number of tasks that have been waiting longer than <paramref name="waitingTimeMs" /> milliseconds</returns>
        public static int GetWaitingTasks(DatabaseConnector connector, int waitingTimeMs) {
            return Convert.ToInt32(connector.AggregateFunction<VWaitingTasks>().Where(Columns.WaitDurationMs, ">", waitingTimeMs).Count().ExecuteInt64());
        }
    }
}
