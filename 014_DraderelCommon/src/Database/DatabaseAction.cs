using System;
using System.Collections.Generic;
using System.Text;
using Draderel.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// Represents a Database Action (Like Insert, Select, ...)
    /// </summary>
    public abstract class DatabaseAction
    {
        #region Properties
        /// <returns> Sql-Query-String </returns>
        public abstract string CreateSql(bool noLock = true);

        /// <returns>Tableobject which represents the table on which is worked </returns>
        public TableObject Instance { get; private set; }

        /// <returns>SQL-Values</returns>
        public Dictionary<string, object> Values { get; private set; }

        /// <summary>
        /// Sql-query-string, which follows "WHERE "
        /// </summary>
        protected StringBuilder @where = new StringBuilder();
        #endregion

        #region Constructors
        /// <param name="instance">The table on which this action works</param>
        protected DatabaseAction(TableObject instance)
        {
            // Values holds the where parameters keyed without "@"; CreateSql writes them into the
            // text with "@".
            Instance = instance;
            Values = new Dictionary<string, object>();
        }
        #endregion

        #region Non-Public functions
        /// <summary>
        /// Appends a WHERE-part to the sql-query, which focusses on the PK
        /// </summary>
        protected void AppendWhere(TableObject t)
        {
            // This needs a table with an Id, because the Id getter throws NotSupportedException
            // otherwise.
            AppendWhere("AND", t.GetColumnKey(t.IdNr), "=", t.Id, string.Empty);
        }

        /// <summary> <see cref="AppendWhereRaw(string, Enum, string)" /> </summary>
        protected void AppendWhereRaw(string raw)
        {
            // The raw text is used as a format string, so braces in it are read as placeholders
            // and an unmatched brace throws FormatException.
            @where.AppendFormat(raw);
        }

        /// <summary> <see cref="AppendWhereRaw(string, Enum, string)" /> </summary>
        protected void AppendWhereRaw(Enum column, string op)
        {
            AppendWhereRaw("AND", column, op);
        }

        /// <summary>
        /// Appends a WHERE-part to the sql-query
        /// </summary>
        protected void AppendWhereRaw(string concat, Enum column, string op)
        {
            string columnName = Instance.GetColumnName(column);

            // The first clause opens with WHERE instead of its concat argument; an opening
            // parenthesis in concat is kept.
            @where.AppendFormat(" {0} ", @where.Length == 0 ? (concat.EndsWith("(") ? "WHERE (" : "WHERE") : concat);
            @where.AppendFormat("{0} {1}", columnName, op);
        }

        /// <summary> <see cref="AppendWhere(string, Enum, string, object)" /> </summary>
        protected void AppendWhere(Enum column, object value)
        {
            AppendWhere("AND", column, "=", value, string.Empty);
        }

        /// <summary> <see cref="AppendWhere(string, Enum, string, object)" /> </summary>
        protected void AppendWhere(Enum column, string op, object value)
        {
            AppendWhere("AND", column, op, value, string.Empty);
        }

        /// <summary> <see cref="AppendWhere(string, Enum, string, object, string)" /> </summary>
        protected void AppendWhere(Enum column, string op, object value, string end)
        {
            AppendWhere("AND", column, op, value, end);
        }

        /// <summary> <see cref="AppendWhere(string, Enum, string, object)" /> </summary>
        protected void AppendWhere(string concat, Enum column, object value)
        {
            AppendWhere(concat, column, "=", value, string.Empty);
        }

        /// <summary> <see cref="AppendWhere(string, Enum, string, object)" /> </summary>
        protected void AppendWhere(string concat, Enum column, string op, object value)
        {
            AppendWhere(concat, column, op, value, string.Empty);
        }

        /// <summary>
        /// Appends a WHERE-part to the sql-query
        /// </summary>
        protected void AppendWhere(string concat, Enum column, string op, object value, string end)
        {
            string columnName = Instance.GetColumnName(column);
            // Parameters are prefixed with "w" so they cannot collide with the "@c" column
            // parameters of insert and update.
            string valueName = "w" + columnName;

            string beg = @where.Length == 0 ? (concat.EndsWith("(") ? "WHERE (" : "WHERE") : concat;
            // The end text, such as a closing parenthesis, is dropped on the first clause, just as
            // concat is, unless concat opens a parenthesis that is kept (see beg).
            string clauseEnd = @where.Length == 0 && !concat.EndsWith("(") ? string.Empty : end;

            @where.AppendFormat(" {0} ", beg);

            // A repeated column gets "1" appended until the name is unique, for example wId, then
            // wId1, then wId11.
            while (Values.ContainsKey(valueName))
                valueName += "1";

            // For IS NULL with a null or empty value no parameter is written, but an entry is
            // still added to Values.
            if (op.Equals("IS NULL") && (value == null || value.ToString().Equals(string.Empty)))
                @where.AppendFormat("{0} {1} {2}", columnName, op, clauseEnd);
            else
                @where.AppendFormat("{0} {1} @{2} {3}", columnName, op, valueName, clauseEnd);

            // Enum values are stored by name, not by number, so they match string columns.
            Values[valueName] = value != null && value.GetType().IsEnum
                                    ? value.ToString()
                                    : value;
        }
        #endregion

        #region Utils
        /// <returns>Sql-query-string</returns>
        public override string ToString()
        {
            // This is for display only: values are pasted into the text, and a name such as @wId
            // also matches inside @wId1.
            string sql = CreateSql();

            foreach (KeyValuePair<string, object> pair in Values)
                sql = sql.Replace(string.Format("@{0}", pair.Key), TextUtils.ToString<object>(pair.Value));

            return sql;
        }
        #endregion
    }
}
