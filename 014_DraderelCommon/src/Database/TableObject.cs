using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database
{
    /// <summary>
    /// Represents a Database Table
    /// </summary>
    public abstract class TableObject
    {
        #region Constants
        /// <summary>
        /// Id returned by an instance, that wasn't loaded from database
        /// </summary>
        public const int InitialId = -1;

        /// <summary>
        /// Value that should be returned, if float value wasn't set
        /// </summary>
        private const int DefaultNumericValue = 0;
        #endregion

        #region Attributes
        /// <returns>TypeOf(<see cref="Enum" /> type which contains all columns</returns>
        private readonly Type enumType;

        /// <returns>Key Array, which contains every possible column</returns>
        private readonly Array columnKeys;

        /// <returns>Array with column names</returns>
        private readonly string[] columnNames;

        /// <returns>Array with all the values</returns>
        private readonly object[] columnValues;
        #endregion

        #region Abstract Properties
        /// <returns>Does this table allow autoincrement on its Id column</returns>
        public abstract bool AutoIncrement { get; }

        /// <summary>
        /// Action that is executed before any <see cref="InsertAction" /> is executed. Allows to call a procedure to calculate the
        /// next available id
        /// </summary>
        /// <param name="databaseConnector">The database connection</param>
        public abstract void PreInsert(DatabaseConnector databaseConnector);

        /// <returns>The name of the table used in the database</returns>
        public abstract string TableName { get; }

        /// <summary>
        /// Function, in which all columns are registered, using <see cref="RegisterColumn" />!! Columns has to be registered in
        /// tabular order.
        /// </summary>
        protected abstract void RegisterColumns();
        #endregion

        #region Properties
        /// <returns>Number of columns in the table</returns>
        public int ColumnCount { get; private set; }

        /// <returns>Time stamp of the instance of the table</returns>
        public DateTime? TimeStamp { get; set; }

        /// <returns>Has the table an Id</returns>
        public virtual bool HasId
        {
            get { return true; }
        }

        /// <returns>The column number, where the Id is stored</returns>
        public virtual int IdNr
        {
            get { return DefaultNumericValue; }
        }

        /// <returns>Id the database gave the instance of the table</returns>
        public virtual long Id
        {
            get
            {
                // A null value in the Id column counts as not loaded yet and returns InitialId
                // (-1).
                if (HasId) return this[IdNr] == null ? InitialId : GetInt64(IdNr);
                ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Could not get ID, because {0} has no ID", TableName));
                throw new NotSupportedException("TableObject has no ID");
            }

            set
            {
                if (HasId)
                {
                    this[IdNr] = value;
                    return;
                }
                ExceptionUtils.DoCatched(() => Log.ReleaseVerbose("Could not set ID, because {0} has no ID", TableName));
                throw new NotSupportedException("TableObject has no ID");
            }
        }

        /// <returns>Does this row allow to use the PK procedure to get the next free ID?</returns>
        public virtual bool UsePkProcedure
        {
            get { return true; }
        }
        #endregion

        #region Initialization
        /// <param name="enumType">Type of the enum object represents the column structure of the table</param>
        protected TableObject(Type enumType)
        {
            this.enumType = enumType;
            columnKeys = Enum.GetValues(enumType).Cast<Enum>().Distinct().ToArray();
            // Column numbers are positions in Enum.GetValues, which are ordered by the underlying
            // enum values, not by declaration order. Alias members (same value) count once.
            ColumnCount = columnKeys.Length;

            columnNames = new string[ColumnCount];
            columnValues = new object[ColumnCount];

            // This calls the virtual HasId and IdNr before the subclass constructor has run, so
            // the overrides must not rely on subclass fields.
            if (HasId) Id = InitialId;

            // Until RegisterColumns has run, every column name is null; a column that is never
            // registered stays null and ends up as an empty name in the SQL.
            RegisterColumns();
        }
        #endregion

        #region Public Methods
        /// <returns>The maximum Id plus one.</returns>
        public long SelectNextFreeId(DatabaseConnector databaseConnector)
        {
            // The result is the aggregate maximum of the Id column plus one, so with a current
            // maximum of 41 the next Id is 42.
            var result = databaseConnector.AggregateFunction(this, 0L).Max((Enum)columnKeys.GetValue(IdNr)).ExecuteInt64();
            return result + 1;
        }

        /// <returns>Name of column in database</returns>
        public string GetColumnName(Enum column)
        {
            return GetColumnName(GetColumnNr(column));
        }

        /// <returns>Name of column in database</returns>
        public string GetColumnName(int nr)
        {
            return columnNames[nr];
        }

        /// <returns>Enum represented key for the given column-nr</returns>
        public Enum GetColumnKey(int nr)
        {
            return (Enum)columnKeys.GetValue(nr);
        }

        /// <returns>Coloumn-nr for that enum column</returns>
        public int GetColumnNr(Enum column)
        {
            for (int i = 0; i < columnKeys.Length; i++)
                if (columnKeys.GetValue(i).Equals(column))
                    return i;

            // An enum value from another type never matches, because Equals also compares the enum
            // type.
            throw new KeyNotFoundException("No column called " + column);
        }

        /// <summary>
        /// To register the tabular PK, <param name="nr" /> should indicate the columns number, <param name="columnName" /> should be
        /// the data base name of the column.
        /// </summary>
        /// <param name="nr">Columns number, where PK is located</param>
        /// <param name="columnName">Columns database name</param>
        protected void RegisterColumn(int nr, string columnName)
        {
            columnNames[nr] = columnName;
        }

        /// <returns>Value of tabular data with the given column number.</returns>
        public object this[int nr]
        {
            get { return columnValues[nr]; }
            set { columnValues[nr] = value; }
        }

        /// <returns>Value of tabular data in the given column; dynamic, so rows read it straight into typed properties.</returns>
        public dynamic this[Enum column]
        {
            get { return this[GetColumnNr(column)]; }
            set { this[GetColumnNr(column)] = value; }
        }

        /// <returns>Is the column number the PK column?</returns>
        public bool IsPk(int number)
        {
            // This is always false for tables without an Id, so insert and update then include
            // every column.
            return HasId && IdNr == number;
        }
        #endregion

        #region Getter and Setter shortcuts for simplified typecasting
        /// <returns>Value as int and decodes it with <see cref="TextUtils.DecodeBool" />. False as default.</returns>
        protected bool DecodeIntBool(int index)
        {
            // A null value is read as 0 before it is decoded.
            return TextUtils.DecodeBool((this[index] ?? 0).ToString(), false);
        }

        /// <returns>Value as string and decodes it with <see cref="TextUtils.DecodeBool" />. False as default.</returns>
        protected bool DecodeStringBool(int index)
        {
            // A value that is not a string throws InvalidCastException here.
            return TextUtils.DecodeBool((string)this[index], false);
        }

        /// <returns>Stores <paramref name="value" /> like the result of <see cref="TextUtils.EncodeIntBool" />.</returns>
        protected void EncodeIntBool(int index, bool value)
        {
            this[index] = TextUtils.EncodeIntBool(value);
        }

        /// <returns>Stores <paramref name="value" /> like the result of <see cref="TextUtils.EncodeStringBool" />.</returns>
        protected void EncodeStringBool(int index, bool value)
        {
            this[index] = TextUtils.EncodeStringBool(value);
        }

        /// <returns>
        /// <paramref name="value" />'s <see cref="int.Parse" />, <paramref name="defaultValue" /> if not possible.
        /// </returns>
        protected static int DecodeInt(string value, int defaultValue)
        {
            // A null or empty string, or one that cannot be parsed or overflows int, returns
            // defaultValue.
            if (value.HasContent())
                try
                {
                    return int.Parse(value);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }

            return defaultValue;
        }

        /// <returns>Value at the index's <see cref="byte" />. 0 if not possible.</returns>
        protected byte GetByte(int index)
        {
            // Null becomes 0; a value outside the byte range throws OverflowException, and text
            // that is not a number throws FormatException.
            return ((IConvertible)(this[index] ?? 0)).ToByte(Thread.CurrentThread.CurrentCulture);
        }

        /// <returns>Value at the index's <see cref="short" />. 0 if not possible.</returns>
        protected short GetInt16(int index)
        {
            return ((IConvertible)(this[index] ?? 0)).ToInt16(Thread.CurrentThread.CurrentCulture);
        }

        /// <returns>Value at the index's <see cref="int" />. 0 if not possible.</returns>
        protected int GetInt32(int index)
        {
            return ((IConvertible)(this[index] ?? 0)).ToInt32(Thread.CurrentThread.CurrentCulture);
        }

        /// <returns>Value at the index's <see cref="long" />. 0 if not possible.</returns>
        protected long GetInt64(int index)
        {
            // The conversion uses the current thread culture, so a numeric string is parsed
            // according to that culture.
            return ((IConvertible)(this[index] ?? 0)).ToInt64(Thread.CurrentThread.CurrentCulture);
        }

        /// <returns>Value at the index's <see cref="float" />. 0 if not possible.</returns>
        protected float GetSingle(int index)
        {
            return ((IConvertible)(this[index] ?? 0)).ToSingle(Thread.CurrentThread.CurrentCulture);
        }

        /// <returns>Value at the index's <see cref="double" />. 0 if not possible.</returns>
        protected double GetDouble(int index)
        {
            return ((IConvertible)(this[index] ?? 0)).ToDouble(Thread.CurrentThread.CurrentCulture);
        }

        /// <returns>Value at the index's <see cref="decimal" />. 0 if not possible.</returns>
        protected decimal GetDecimal(int index)
        {
            return ((IConvertible)(this[index] ?? 0)).ToDecimal(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Parses the given enum representing value string from the given index. Indirectly calling <see cref="TextUtils.DecodeEnum{T}" />.
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="index">The index in the table to look at</param>
        /// <returns>The parsed enum</returns>
        protected T GetEnum<T>(int index) where T : struct
        {
            return TextUtils.DecodeEnum(this[index], default(T));
        }

        /// <summary>
        /// Sets the given enum representing string to the given index. Implies calling <see cref="Enum.ToString()" />
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="index">The index in the table to look at</param>
        /// <param name="t">The value to set</param>
        protected void SetEnum<T>(int index, T t) where T : struct
        {
            this[index] = t.ToString();
        }
        #endregion

        #region Overrides
        /// <returns>Does both instances equal, by comparing the classes and the column values</returns>
        public override bool Equals(object obj)
        {
            TableObject otherTable = obj as TableObject;

            // Equality requires the exact same runtime type as well as equal column values.
            bool result = otherTable != null && GetType() == otherTable.GetType() && columnValues.IsEquals(otherTable.columnValues);
            ExceptionUtils.DoCatched(() => { otherTable = null; });
            return result;
        }

        /// <returns>The hashcode of the joined column values</returns>
        public override int GetHashCode()
        {
            // Equal objects have equal joined value strings, so they get equal hashes; the hash
            // changes whenever a column value changes.
            return columnValues.Implode(":").GetHashCode();
        }
        #endregion
    }
}
