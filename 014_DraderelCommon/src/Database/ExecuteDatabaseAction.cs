using System;

namespace Draderel.Common.Database
{
    /// <summary>
    /// Handles the execution of a Database Query
    /// </summary>
    public abstract class ExecuteDatabaseAction : DatabaseAction
    {
        #region Variables and Properties
        /// <summary>
        /// Callback-Function for the executing of the command
        /// </summary>
        protected readonly Action<ExecuteDatabaseAction> executor;

        /// <summary>
        /// The table in use
        /// </summary>
        public TableObject TableObject { get; private set; }
        #endregion

        #region Initialization
        /// <summary>
        /// ExecuteDatabaseAction Constructor
        /// </summary>
        /// <param name="executor">Callback-Function for the executing of the command</param>
        /// <param name="table">Database to call the command </param>
        protected ExecuteDatabaseAction(Action<ExecuteDatabaseAction> executor, TableObject table) : base(table)
        {
            // The executor is stored but not called until Execute, so the where clauses can still
            // be appended in between.
            this.executor = executor;
            TableObject = table;
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Executes the DatabaseAction
        /// </summary>
        public void Execute()
        {
            // The action passes itself so the callback can read the SQL through CreateSql and the
            // parameters through Values.
            executor(this);
        }
        #endregion
    }
}
