namespace Draderel.Common.Database.System
{
    /// <summary>
    /// Row of SQL Server's system view sys.dm_os_waiting_tasks (the tasks waiting on a resource).
    /// It is no table of this product, so the consistency checks leave it out. It is declared here in the Updater
    /// (which 013 references), not in Draderel.Common: a namespace Draderel.Common.Database.System there would hide
    /// System from every file under Draderel.Common.Database.
    /// </summary>
    public sealed class SysWaitingTasks : TableObject
    {
        public enum Columns
        {
            SessionId = 0,
            WaitDurationMs = 1,
            WaitType = 2,
            BlockingSessionId = 3,
        }

        public SysWaitingTasks() : base(typeof(Columns))
        {
        }

        public override string TableName => "sys.dm_os_waiting_tasks";

        public override bool AutoIncrement => false;

        public override bool HasId => false;

        public override void PreInsert(DatabaseConnector databaseConnector)
        {
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.SessionId, "session_id");
            RegisterColumn((int) Columns.WaitDurationMs, "wait_duration_ms");
            RegisterColumn((int) Columns.WaitType, "wait_type");
            RegisterColumn((int) Columns.BlockingSessionId, "blocking_session_id");
        }
    }
}
