using System;
using System.Collections.Generic;
using System.Text;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// The Select Database-Action
    /// </summary>
    /// <typeparam name="T">The database table this <see cref="SelectAction&lt;T&gt;" /> works with</typeparam>
    public class SelectAction<T> : DatabaseAction where T : TableObject, new()
    {
        #region Variables
        /// <returns>Sql-query-string which selects all columns</returns>
        private string select = "*";

        /// <summary>
        /// Callback-Function for the executing of the select-command
        /// </summary>
        protected readonly Func<SelectAction<T>, List<T>> executor;

        /// <summary>
        /// Callback-Function for the executing of the callbacked select-command
        /// </summary>
        protected readonly Action<SelectAction<T>, Func<T, bool>, Func<Exception, bool>> callbackExecutor;

        /// <summary>
        /// Maximum count of the result query
        /// </summary>
        public int MaximumResultCount { get; protected set; }

        /// <summary>
        /// Column ids to obtain, empty if all columns should be selected
        /// </summary>
        public int[] ColumnNr { get; private set; }

        /// <summary>
        /// The Columns the query should order by, null if there shouldn't be any ordering
        /// </summary>
        private string orderBy;

        /// <summary>
        /// Sql-qury-string which selects the top x results. Null if no "TOP" should be used
        /// </summary>
        private string top;

        /// <summary>
        /// Sql-query-string which joins the table with another one
        /// </summary>
        private string join;

        /// <summary>
        /// Sql-string which is executed directly
        /// </summary>
        private string rawQuery;
        #endregion

        #region Initialization
        /// <summary>
        /// SelectAction constructor
        /// </summary>
        /// <param name="executor">Callback-Function for the executing of the select-command</param>
        /// <param name="callbackExecutor">Callback-Function for the executing of the callbacked select-command</param>
        public SelectAction(Func<SelectAction<T>, List<T>> executor, Action<SelectAction<T>, Func<T, bool>, Func<Exception, bool>> callbackExecutor) : base(new T())
        {
            // The table object is created through new T() only to supply the column names and
            // table name.
            this.executor = executor;
            this.callbackExecutor = callbackExecutor;
            // With int.MaxValue the result count is treated as unlimited until Select(count)
            // changes it.
            MaximumResultCount = int.MaxValue;
            ColumnNr = new int[] {};
        }
        #endregion

        #region Public Methods
        /// <returns>Executes this <see cref="SelectAction&lt;T&gt;" /></returns>
        public List<T> Execute(int count)
        {
            // A count of 1 or less goes through ExecuteFirst, so the list can hold a single null
            // element when nothing matches.
            if (count <= 1)
                return new List<T> { ExecuteFirst() };

            // Top overwrites any earlier Top setting, and it stays set for later runs of the same
            // action.
            Top(count);
            return Execute();
        }

        /// <returns>Executes this <see cref="SelectAction&lt;T&gt;" /></returns>
        public List<T> Execute()
        {
            return executor(this);
        }

        /// <returns>Executes this <see cref="SelectAction&lt;T&gt;" /> and returns only the first result</returns>
        public T ExecuteFirst()
        {
            // Executing this sets TOP 1 on the action permanently, so a later Execute() also
            // returns at most one row.
            Top();
            List<T> result = Execute();
            // A null result from the executor is passed through as null without an error.
            if (result == null) return null;
            T element = result.Count > 0 ? result[0] : null;

            // Clearing the list is safe because only the element is returned.
            ExceptionUtils.DoCatched(() => { result.Clear(); });
            ExceptionUtils.DoCatched(() => { result = null; });

            return element;
        }

        /// <summary>
        /// Executes <see cref="SelectAction&lt;T&gt;" /> with callback-function for the resulting data, the <see cref="Func&lt;T&gt;" />
        /// type object has to return if the function
        /// should continue reading results or not
        /// </summary>
        public void Execute(Func<T, bool> onItem, Func<Exception, bool> onError)
        {
            // How onItem's return value stops reading, and how onError is used, depends on the
            // callbackExecutor that was supplied.
            callbackExecutor(this, onItem, onError);
        }

        /// <returns><see cref="DatabaseAction.AppendWhere(TableObject)" /> and returns itself for method concatenation</returns>
        public SelectAction<T> Where(T t)
        {
            AppendWhere(t); return this;
        }

        /// <summary><see cref="DatabaseAction.AppendWhereRaw(string)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> WhereRaw(string raw)
        {
            AppendWhereRaw(raw); return this;
        }

        /// <summary>
        /// <see cref="DatabaseAction.AppendWhereRaw(Enum, string)" /> and returns itself for method concatenation
        /// </summary>
        public SelectAction<T> WhereRaw(Enum column, string op)
        {
            AppendWhereRaw(column, op); return this;
        }

        /// <summary>
        /// <see cref="DatabaseAction.AppendWhereRaw(string, Enum, string)" /> and returns itself for method concatenation
        /// </summary>
        public SelectAction<T> WhereRaw(string concat, Enum column, string op)
        {
            AppendWhereRaw(concat, column, op); return this;
        }

        /// <summary><see cref="DatabaseAction.AppendWhere(Enum, object)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> Where(Enum column, object value)
        {
            AppendWhere(column, value); return this;
        }

        /// <summary><see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> WhereOr<TT>(Enum column, params TT[] values)
        {
            WhereOr(column, "=", values); return this;
        }

        /// <summary>Text values are always compared with "=", so the first one is never taken for the operator</summary>
        public SelectAction<T> WhereOr(Enum column, params string[] values)
        {
            return WhereOr<string>(column, "=", values);
        }

        /// <summary><see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> WhereOr<TT>(Enum column, string op, params TT[] values)
        {
            if (values.Length > 0)
            {
                if (values.Length == 1)
                {
                    AppendWhere(column, op, values[0]);
                }
                else
                {
                    Where("AND (", column, op, values[0]);

                    if (values.Length > 2)
                    {
                        for (int i = 1; i + 1 < values.Length; i++)
                            Where("OR ", column, op, values[i]);
                    }

                    Where("OR", column, op, values[values.Length - 1], ")");
                }
            }

            return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> Where(Enum column, string op, object value)
        {
            AppendWhere(column, op, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, string, object, string)" /> and returns itself for method concatenation
        /// </summary>
        public SelectAction<T> Where(Enum column, string op, object value, string end)
        {
            AppendWhere(column, op, value, end); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, object)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> Where(string concat, Enum column, object value)
        {
            AppendWhere(concat, column, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, string, object)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> Where(string concat, Enum column, string op, object value)
        {
            AppendWhere(concat, column, op, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, string, object, string)" /> and returns itself for method concatenation</summary>
        public SelectAction<T> Where(string concat, Enum column, string op, object value, string end)
        {
            AppendWhere(concat, column, op, value, end); return this;
        }

        /// <summary>
        /// Creates the select command, that selects a Top max number of results and limits the resulting information to the given
        /// columns. The returning columns are stored
        /// in the resulting Database object.
        /// </summary>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Select(int count)
        {
            // The count is recorded and also passed to TOP; a count of -1 would make "TOP -1",
            // which SQL Server rejects.
            MaximumResultCount = count;
            Top(count);
            return this;
        }

        /// <summary>
        /// Creates the select command, that limits the resulting information to the given columns. The returning columns are stored
        /// in the resulting Database object.
        /// </summary>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Select(params Enum[] columns)
        {
            List<int> ids = new List<int>(columns.Length);
            List<string> columnNames = new List<string>(columns.Length);

            foreach (Enum column in columns)
            {
                // GetColumnNr throws KeyNotFoundException for an enum value that is not a column
                // of T.
                int id = Instance.GetColumnNr(column);
                ids.Add(id);
                columnNames.Add(Instance.GetColumnName(id));
            }

            // Each call replaces the earlier select list; an empty column list leaves select empty
            // and produces invalid SQL.
            ColumnNr = ids.ToArray();
            select = columnNames.Implode(", ");

            ExceptionUtils.DoCatched(() => { ids.Clear(); });
            ExceptionUtils.DoCatched(() => { ids = null; });
            ExceptionUtils.DoCatched(() => { columnNames.Clear(); });
            ExceptionUtils.DoCatched(() => { columnNames = null; });
            return this;
        }

        /// <summary>
        /// Creates the select command, that selects a Top max number of results and limits the resulting information to the given
        /// columns. The returning columns are stored
        /// in the resulting Database object.
        /// </summary>
        /// <param name="count">The maximum results (-1 for unlimited)</param>
        /// <param name="columns">The columns to select</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Select(int count, params Enum[] columns)
        {
            Select(count);
            Select(columns);
            return this;
        }

        /// <summary>
        /// Orders the resulting table by a special column (PK is choosen). It is ascending and has to be called in tabular order.
        /// </summary>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> OrderBy()
        {
            // With no column given, ordering uses column 0 and not IdNr.
            orderBy = string.Format(" ORDER BY {0}", Instance.GetColumnName(Instance.GetColumnKey(0)));
            return this;
        }

        /// <summary>
        /// Orders the resulting table by a special column. It is ascending and has to be called in tabular order.
        /// </summary>
        /// <param name="column">The column to order by</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> OrderBy(Enum column)
        {
            orderBy = string.Format(" ORDER BY {0}", Instance.GetColumnName(column));
            return this;
        }

        /// <summary>
        /// Orders the resulting table by a special column. It is ascending and has to be called in tabular order.
        /// </summary>
        /// <param name="tableOfColumn1">The table in which column1 exists</param>
        /// <param name="column1">The first column to order by</param>
        /// <param name="tableOfColumn2">The table in which column2 exists</param>
        /// <param name="column2">The second column to order by</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> OrderBy(TableObject tableOfColumn1, Enum column1, TableObject tableOfColumn2, Enum column2)
        {
            // Column names are qualified with their table names so they stay unambiguous after a
            // Join.
            orderBy = string.Format(" ORDER BY {0}.{1}, {2}.{3}",
                                    tableOfColumn1.TableName, tableOfColumn1.GetColumnName(column1), tableOfColumn2.TableName, tableOfColumn2.GetColumnName(column2));
            return this;
        }

        /// <summary>
        /// Orders the resulting table by a special column. It is ascending and has to be called in tabular order.
        /// </summary>
        /// <param name="column">The column to order by</param>
        /// <param name="addition">Additional parameters of the order by sql command</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> OrderBy(Enum column, string addition)
        {
            orderBy = string.Format(" ORDER BY {0} {1}", Instance.GetColumnName(column), addition);
            return this;
        }

        /// <summary>
        /// Changes the order of the resulting table from ascending to descending. The PK is order-criteria.
        /// </summary>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> OrderByDesc()
        {
            orderBy = string.Format(" ORDER BY {0} DESC", Instance.GetColumnName(Instance.GetColumnKey(0)));
            return this;
        }

        /// <summary> Changes the order of the resulting table from ascending to descending. </summary>
        /// <param name="column">The order-criteria</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> OrderByDesc(Enum column)
        {
            orderBy = string.Format(" ORDER BY {0} DESC", Instance.GetColumnName(column));
            return this;
        }

        /// <summary>
        /// Changes the order of the resulting table from ascending to descending.
        /// </summary>
        /// <param name="column">The order-criteria</param>
        /// <param name="addition">Additional parameters of the order by sql command</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> OrderByDesc(Enum column, string addition)
        {
            orderBy = string.Format(" ORDER BY {0} DESC {1}", Instance.GetColumnName(column), addition);
            return this;
        }

        /// <summary> Selects only the first result. Has to be called after <see cref="OrderBy()" /> or <see cref="OrderByDesc()" />.</summary>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Top()
        {
            Top(1);
            return this;
        }

        /// <summary>
        /// Selects the first <param name="count"></param>
        /// results. Has to be called after <see cref="OrderBy()" /> or <see cref="OrderByDesc()" />.
        /// </summary>
        /// <param name="count">Count of results to use</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Top(int count)
        {
            // Each Top call replaces the earlier one; the surrounding spaces keep it apart from
            // the select list.
            top = string.Format(" TOP {0} ", count);
            return this;
        }

        /// <summary>
        /// Selects the first <param name="count"></param>
        /// results. Has to be called after <see cref="OrderBy()" /> or <see cref="OrderByDesc()" />.
        /// </summary>
        /// <param name="count">Count of results to use</param>
        /// <param name="addition">Additonal parameters of the top command</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Top(int count, string addition)
        {
            top = string.Format(" TOP {0} {1}", count, addition);
            return this;
        }

        /// <summary>
        /// Joins the Table with another Table after the Select For example in a Join from Product with UserAlert ON Product.ID =
        /// UserAlert.ProductID
        /// </summary>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Join(TableObject table, Enum columnFromJoiningTable, Enum columnFromThisTable)
        {
            // Only one join is kept, and a later call replaces it; the column names are qualified,
            // but the select list is not.
            join = string.Format(" JOIN {0} ON {0}.{1} = {2}.{3}", table.TableName, table.GetColumnName(columnFromJoiningTable),
                                 Instance.TableName, Instance.GetColumnName(columnFromThisTable));
            return this;
        }

        /// <summary>
        /// Raw overrides any of the other actions
        /// </summary>
        /// <param name="query">Raw <see cref="SelectAction&lt;T&gt;" /> sql query</param>
        /// <returns>Himself, for method concatenation</returns>
        public SelectAction<T> Raw(string query)
        {
            rawQuery = query;
            return this;
        }

        /// <returns> Sql-query-string for that select command </returns>
        public override string CreateSql(bool noLock)
        {
            // A raw query ignores every other setting, including noLock, even though Values may
            // still hold where parameters.
            if (rawQuery.HasContent())
                return rawQuery;

            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");

            // TOP must come directly after SELECT and before the column list, as SQL Server
            // requires.
            if (top != null) builder.Append(top);

            builder.Append(select);

            builder.Append(" FROM ");
            builder.Append(Instance.TableName);

            // The table hint goes right after the table name and before the JOIN and WHERE.
            if (noLock) builder.Append(" WITH (NOLOCK) ");

            if (join != null) builder.Append(join);

            builder.Append(@where);

            if (orderBy != null) builder.Append(orderBy);

            string sql = builder.ToString();

            ExceptionUtils.DoCatched(() => { builder = null; });

            return sql;
        }
        #endregion
    }
}
