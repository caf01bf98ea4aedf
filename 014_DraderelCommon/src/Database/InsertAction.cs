using System;
using System.Collections.Generic;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// Inserts a column into the database
    /// </summary>
    public class InsertAction : ExecuteDatabaseAction
    {
        #region Attributes
        /// <summary>
        /// Does the database type allow autoincrement for this inserts ID column
        /// </summary>
        readonly bool autoincrement;
        #endregion

        #region Initialization
        /// <summary>
        /// InsertAction constructor
        /// </summary>
        /// <param name="executor">Callback-Function that actually executes the inserting</param>
        /// <param name="table">Database to execute the command on</param>
        /// <param name="autoincrement">Does the database type allow autoincrement for this inserts ID column</param>
        public InsertAction(Action<ExecuteDatabaseAction> executor, TableObject table, bool autoincrement) : base(executor, table)
        {
            // When true, the primary key column is left out of the insert so the database can
            // assign it.
            this.autoincrement = autoincrement;
        }
        #endregion

        #region Public Methods
        /// <summary> <see cref="DatabaseAction.AppendWhere(TableObject)" /> and returns itself for method concatenation</summary>
        public InsertAction Where(TableObject t)
        {
            AppendWhere(t); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, object)" /> and returns itself for method concatenation</summary>
        public InsertAction Where(Enum column, object value)
        {
            AppendWhere(column, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</summary>
        public InsertAction Where(Enum column, string op, object value)
        {
            AppendWhere(column, op, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, string, object, string)" /> and returns itself for method concatenation</summary>
        public InsertAction Where(Enum column, string op, object value, string end)
        {
            AppendWhere(column, op, value, end); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, object)" /> and returns itself for method concatenation</summary>
        public InsertAction Where(string concat, Enum column, object value)
        {
            AppendWhere(concat, column, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, string, object)" /> and returns itself for method concatenation</summary>
        public InsertAction Where(string concat, Enum column, string op, object value)
        {
            AppendWhere(concat, column, op, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, string, object, string)" /> and returns itself for method concatenation</summary>
        public InsertAction Where(string concat, Enum column, string op, object value, string end)
        {
            AppendWhere(concat, column, op, value, end); return this;
        }

        /// <returns>sql-query-string for that insert command</returns>
        public override string CreateSql(bool noLock = false)
        {
            // Both lists are filled in step with each other so the column list and the VALUES list
            // stay in the same order.
            List<string> keys = new List<string>();
            List<string> values = new List<string>();

            // A column is skipped only when it is the key and autoincrement is on; otherwise every
            // column, the key included, gets a parameter.
            for (int c = 0; c < TableObject.ColumnCount; c++)
                if (!TableObject.IsPk(c) || !autoincrement)
                {
                    string columnName = TableObject.GetColumnName(c);
                    keys.Add(columnName);
                    // The parameter name is "@c" plus the column name, so a column "Name" gives
                    // "@cName"; the executor must bind values under these names.
                    values.Add(string.Format("@c{0}", columnName));
                }

            // When the table has an Id, a trailing SELECT SCOPE_IDENTITY() returns the identity
            // produced by this insert; the where clause is never used in an insert.
            string sql = string.Format("SET LANGUAGE deutsch; INSERT INTO {0} ({1}) VALUES ({2}){3}", TableObject.TableName, keys.Implode(","),
                                       values.Implode(","), TableObject.HasId ? "; SELECT SCOPE_IDENTITY()" : string.Empty);

            ExceptionUtils.DoCatched(() => { keys.Clear(); });
            ExceptionUtils.DoCatched(() => { values.Clear(); });
            ExceptionUtils.DoCatched(() => { keys = null; });
            ExceptionUtils.DoCatched(() => { values = null; });

            return sql;
        }
        #endregion
    }
}
