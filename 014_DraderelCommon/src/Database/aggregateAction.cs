/*
 * Builds and runs a single-value aggregate query over the table of one TableObject. Where methods
 * append conditions fluently through the base class's AppendWhere helpers. Min, Max, Count, Sum
 * and Average replace the select expression, so the last one called wins. CreateSql joins SELECT,
 * that expression, FROM with the table name, an optional NOLOCK hint and the accumulated where
 * text. Execution is handed to the delegate given at construction, together with a default value.
 * Only the delegate matching the chosen constructor is set, so only the matching Execute method
 * can be called.
 */
using System;
using System.Text;
using Draderel.Common.Logging;
using Draderel.Common.Utils;

namespace Draderel.Common.Database
{
    public class AggregateAction : DatabaseAction
    {
        /// <summary>
        /// Set only by the long constructor; null when the double constructor was used.
        /// </summary>
        protected readonly Func<AggregateAction, long, long> executorInt64;
        /// <summary>
        /// Set only by the double constructor; null when the long constructor was used.
        /// </summary>
        protected readonly Func<AggregateAction, double, double> executorDouble;
        private readonly long defaultValueInt64;
        private readonly double defaultValueDouble;

        public int[] ColumnNr { get; private set; }

        /// <summary>
        /// Starts as "*", so an action without an aggregate call produces SELECT * FROM the table.
        /// </summary>
        private string select = "*";

        public AggregateAction(Func<AggregateAction, long, long> executor, TableObject instance, long defaultValue)
             : base(instance)
        {
            executorInt64 = executor;
            defaultValueInt64 = defaultValue;
            ColumnNr = new int[0];
        }

        public AggregateAction(Func<AggregateAction, double, double> executor, TableObject instance, double defaultValue)
            : base(instance)
        {
            executorDouble = executor;
            defaultValueDouble = defaultValue;

            ColumnNr = new int[0];
        }


        public long ExecuteInt64()
        {
            // Passes this action and the default to the delegate. What gets executed and when the
            // default is used is up to that delegate.
            return executorInt64.Invoke(this, defaultValueInt64);
        }

        public double ExecuteDouble()
        {
            return executorDouble.Invoke(this, defaultValueDouble);
        }



        public AggregateAction Where(TableObject t)
        {
            AppendWhere(t);

            return this;
        }

        /// <summary>
        /// Will create WHERE [column included "TableName."] = 'value'
        /// </summary>
        public AggregateAction Where(Enum column, object value)
        {
            AppendWhere(column, value);

            return this;
        }

        public AggregateAction WhereOr<TT>(Enum column, params TT[] values)
        {
            WhereOr<TT>(column, "=", values);

            return this;
        }

        /// <summary>Text values are always compared with "=", so the first one is never taken for the operator</summary>
        public AggregateAction WhereOr(Enum column, params string[] values)
        {
            return WhereOr<string>(column, "=", values);
        }

        /// <summary>
        /// For values 1, 2, 3 this emits conditions of the form AND ( col = 1 OR col = 2 OR col = 3
        /// ). A single value is appended as a plain condition without parentheses, and an empty
        /// array leaves the query unchanged.
        /// </summary>
        public AggregateAction WhereOr<TT>(Enum column, string op, params TT[] values)
        {
            if (values.Length == 0)
            {
                return this;
            }

            if (values.Length == 1)
            {
                AppendWhere(column, op, values[0]);
            }
            else
            {
                Where("AND (", column, op, values[0]);

                if (values.Length > 2)
                {
                    // Covers the middle values only. The first opens the parenthesis and the last
                    // closes it.
                    for (int i = 1; i + 1 < values.Length; i++)
                    {
                        Where("OR ", column, op, values[i]);
                    }
                }

                // Falls back to Where(string, Enum, string, object, string), which passes the
                // closing ")" as the end text.
                Where("OR", column, op, values[values.Length - 1], ")");
            }

            return this;
        }

        /// <summary>
        /// Will create WHERE [column included "TableName."] LIKE 'value'
        /// </summary>
        /// <param name="op" example="LIKE" />
        public AggregateAction Where(Enum column, string op, object value)
        {
            AppendWhere(column, op, value);

            return this;
        }

        public AggregateAction Where(Enum column, string op, object value, string end)
        {
            AppendWhere(column, op, value, end);

            return this;
        }

        /// <summary>
        /// Will create WHERE [column included "TableName."] = 'value' 
        /// </summary>
        public AggregateAction Where(string concat, Enum column, object value)
        {
            AppendWhere(concat, column, value);

            return this;
        }

        /// <summary>
        /// Will create WHERE [column included "TableName."] = 'value' 
        /// </summary>
        public AggregateAction Where(string concat, Enum column, string op, object value)
        {
            AppendWhere(concat, column, op, value);

            return this;
        }

        /// <summary>
        /// Will create WHERE [column included "TableName."] = 'value' 
        /// </summary>
        public AggregateAction Where(string concat, Enum column, string op, object value, string end)
        {
            AppendWhere(concat, column, op, value, end);

            return this;
        }

        public AggregateAction Min(Enum column)
        {
            // The column name comes from the TableObject, so it is written the way that table
            // object reports it.
            select = $"min({Instance.GetColumnName(column)})";
            return this;
        }

        public AggregateAction Max(Enum column)
        {
            select = $"max({Instance.GetColumnName(column)})";
            return this;
        }

        public AggregateAction Count()
        {
            return Count("*");
        }

        public AggregateAction Count(Enum column)
        {
            return Count(Instance.GetColumnName(column));
        }

        public AggregateAction Count(string column)
        {
            // The argument is inserted unquoted. Count() passes "*", giving count(*), which counts
            // all rows including those with NULLs.
            select = $"count({column})";
            return this;
        }

        public AggregateAction Sum(Enum column)
        {
            select = $"sum({Instance.GetColumnName(column)})";
            return this;
        }

        public AggregateAction Average(Enum column)
        {
            select = $"avg({Instance.GetColumnName(column)})";
            return this;
        }

        /// <summary>
        /// With noLock the query reads with the NOLOCK table hint, so it can see uncommitted data
        /// and does not wait on locks.
        /// </summary>
        public override string CreateSql(bool noLock)
        {
            StringBuilder sql = new StringBuilder();

            sql.Append("SELECT ");
            sql.Append(select);
            sql.Append(" FROM ");
            sql.Append(Instance.TableName);
            if (noLock)
            {
                sql.Append(" WITH (NOLOCK) ");
            }
            // The where text from the base class is appended directly after the table name or
            // hint.
            sql.Append(where);

            string returnString = sql.ToString();

            ExceptionUtils.DoCatched(() => { sql = null; }, false, Log.LogLevel.Warning);

            return returnString;
        }
    }
}
