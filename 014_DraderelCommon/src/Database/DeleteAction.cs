using System;
using System.Text;
using Draderel.Common.Logging;
using Draderel.Common.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// Deletes a column from the database
    /// </summary>
    public class DeleteAction : ExecuteDatabaseAction
    {
        /// <summary>
        /// DeleteAction Constructor
        /// </summary>
        /// <param name="executor">This action</param>
        /// <param name="table">Database to delete from</param>
        /// <param name="useTableKey">This call delete only the line corresponding to this table object</param>
        public DeleteAction(Action<ExecuteDatabaseAction> executor, TableObject table, bool useTableKey) : base(executor, table)
        {
            // Without useTableKey no WHERE is added here, so the command targets every row unless
            // Where is called afterwards.
            if (useTableKey)
                Where(table);
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(TableObject)" /> and returns itself for method concatenation</returns>
        public DeleteAction Where(TableObject t)
        {
            // Filters on the table object's Id column using its current Id value, joined with AND
            // after any earlier clause.
            AppendWhere(t);
            return this;
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(Enum, object)" /> and returns itself for method concatenation</returns>
        public DeleteAction Where(Enum column, object value)
        {
            AppendWhere(column, value);
            return this;
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</returns>
        public DeleteAction Where(Enum column, string op, object value)
        {
            AppendWhere(column, op, value);
            return this;
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(Enum, string, object, string)" /> and returns itself for method concatenation</returns>
        public DeleteAction Where(Enum column, string op, object value, string end)
        {
            AppendWhere(column, op, value, end);
            return this;
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(string, Enum, object)" /> and returns itself for method concatenation</returns>
        public DeleteAction Where(string concat, Enum column, object value)
        {
            AppendWhere(concat, column, value);
            return this;
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(string, Enum, string, object)" /> and returns itself for method concatenation</returns>
        public DeleteAction Where(string concat, Enum column, string op, object value)
        {
            AppendWhere(concat, column, op, value);
            return this;
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(string, Enum, string, object, string)" /> and returns itself for method
        /// concatenation</returns>
        public DeleteAction Where(string concat, Enum column, string op, object value, string end)
        {
            AppendWhere(concat, column, op, value, end);
            return this;
        }

        /// <summary>
        /// Creates sql-query-string for that delete command
        /// </summary>
        /// <returns>Sql-query-string</returns>
        public override string CreateSql(bool noLock = false)
        {
            // The where buffer is empty unless Where was called, in which case it already starts
            // with " WHERE ", so no separator is added here.
            StringBuilder builder = new StringBuilder();
            builder.Append("DELETE FROM ");
            builder.Append(Instance.TableName);
            builder.Append(@where);

            string sql = builder.ToString();

            // Clearing the local reference has no effect on the returned string, which was copied
            // out beforehand.
            ExceptionUtils.DoCatched(() => { builder = null; });

            return sql;
        }
    }
}
