using System;
using System.Text;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// The Exists Database-Action
    /// </summary>
    public class ExistsAction : DatabaseAction
    {
        #region Variables
        /// <summary>
        /// Callback-Function for the executing of the command
        /// </summary>
        protected readonly Func<ExistsAction, bool, bool> executor;

        /// <summary>
        /// The default value this action returns if an error occurs during checking for existance
        /// </summary>
        private readonly bool defaultValue;

        /// <summary>
        /// The Column numbers
        /// </summary>
        public int[] ColumnNr { get; private set; }

        /// <returns>Sql-query-string for columns to select</returns>
        private readonly string select = "*";
        #endregion

        #region Initialization
        /// <summary>
        /// ExistsAction constructor
        /// </summary>
        /// <param name="executor">Callback-function that actually executes the checking for existance</param>
        /// <param name="instance">Database to check for existance</param>
        /// <param name="defaultValue">The default value this action returns if an error occurs during checking for existance</param>
        public ExistsAction(Func<ExistsAction, bool, bool> executor, TableObject instance, bool defaultValue) : base(instance)
        {
            // The executor receives defaultValue as the result to return when the check fails.
            this.executor = executor;
            this.defaultValue = defaultValue;
            // ColumnNr stays empty here because this action has no Select method.
            ColumnNr = new int[] {};

            if (instance.HasId)
                try
                {
                    // The number taken from the Id is used as a column number, with negative Ids
                    // mapping to column 0; when that lookup throws, the select list stays "*".
                    select = instance.GetColumnName(Convert.ToInt32(instance.Id) > 0 ? Convert.ToInt32(instance.Id) : 0);
                }
                catch
                {
                    /* ignored */
                }
        }
        #endregion

        #region Public Methods
        /// <returns>Executes the Database-Action</returns>
        public bool Execute()
        {
            return executor(this, defaultValue);
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(TableObject)" /> and returns itself for method concatenation</summary>
        public ExistsAction Where(TableObject t)
        {
            AppendWhere(t); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, object)" /> and returns itself for method concatenation</summary>
        public ExistsAction Where(Enum column, object value)
        {
            AppendWhere(column, value); return this;
        }

        /// <summary><see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</summary>
        public ExistsAction WhereOr<TT>(Enum column, TT[] values)
        {
            WhereOr(column, "=", values); return this;
        }

        /// <summary><see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</summary>
        public ExistsAction WhereOr<TT>(Enum column, string op, TT[] values)
        {
            // An empty array adds nothing, so the filter is left as it was.
            if (values.Length > 0)
            {
                if (values.Length == 1)
                {
                    AppendWhere(column, op, values[0]);
                }
                else
                {
                    // With two or more values they are wrapped as "AND ( c = @w OR c = @w1 OR c =
                    // @w11 )"; if this is the first clause, the opening "AND (" is replaced by
                    // WHERE and the closing ")" is dropped.
                    Where("AND (", column, op, values[0]);

                    if (values.Length > 2)
                    {
                        // The loop covers only the middle values; the first and last values are
                        // handled outside it.
                        for (int i = 1; i + 1 < values.Length; i++)
                            Where("OR ", column, op, values[i]);
                    }

                    Where("OR", column, op, values[values.Length - 1], ")");
                }
            }

            return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, string, object)" /> and returns itself for method concatenation</summary>
        public ExistsAction Where(Enum column, string op, object value)
        {
            AppendWhere(column, op, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(Enum, string, object, string)" /> and returns itself for method concatenation
        /// </summary>
        public ExistsAction Where(Enum column, string op, object value, string end)
        {
            AppendWhere(column, op, value, end); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, object)" /> and returns itself for method concatenation</summary>
        public ExistsAction Where(string concat, Enum column, object value)
        {
            AppendWhere(concat, column, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, string, object)" /> and returns itself for method concatenation</summary>
        public ExistsAction Where(string concat, Enum column, string op, object value)
        {
            AppendWhere(concat, column, op, value); return this;
        }

        /// <summary> <see cref="DatabaseAction.AppendWhere(string, Enum, string, object, string)" /> and returns itself for method concatenation</summary>
        public ExistsAction Where(string concat, Enum column, string op, object value, string end)
        {
            AppendWhere(concat, column, op, value, end); return this;
        }

        /// <returns> Sql-query-string for exists command </returns>
        public override string CreateSql(bool noLock)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IF EXISTS (");
            builder.Append("SELECT ");
            builder.Append(select);

            builder.Append(" FROM ");
            builder.Append(Instance.TableName);

            // NOLOCK is added only when the caller asks for it; this override has no default
            // value, so a call through the base class uses that class's default of true.
            if (noLock) builder.Append(" WITH (NOLOCK) ");

            builder.Append(@where);

            //If one item exists returns 1, else 0
            builder.Append(") BEGIN SELECT 1 END ELSE BEGIN SELECT 0 END");

            string sql = builder.ToString();

            ExceptionUtils.DoCatched(() => { builder = null; });
            return sql;
        }
        #endregion
    }
}
