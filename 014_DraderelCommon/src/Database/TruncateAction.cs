using System;
using System.Text;
using Draderel.Common.Logging;
using Draderel.Common.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// The Truncate database action
    /// </summary>
    public class TruncateAction : ExecuteDatabaseAction
    {
        #region Constructors
        /// <param name="executor">Callback-Function for the executing of the command</param>
        /// <param name="table">Database to delete from</param>
        public TruncateAction(Action<ExecuteDatabaseAction> executor, TableObject table) : base(executor, table)
        {
        }
        #endregion

        #region Public methods
        /// <returns>Sql-query-string for that truncate command</returns>
        public override string CreateSql(bool noLock = false)
        {
            // TRUNCATE takes no where clause, so any filter is ignored and every row is removed.
            StringBuilder builder = new StringBuilder();
            builder.Append("TRUNCATE TABLE ");
            builder.Append(Instance.TableName);

            string sql = builder.ToString();

            ExceptionUtils.DoCatched(() => { builder = null; });

            return sql;
        }
        #endregion
    }
}
