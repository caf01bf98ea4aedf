/*
 * Builds a table-valued (Structured) SQL parameter from a list of objects. The element type must
 * carry the SqlType attribute, whose TypeName and ParamName label the parameter. Its public
 * properties become DataTable columns. The column layout is built once per type under a lock on
 * the cache, then the cached entry is cloned and the clone's table gets one row per item. The
 * single-object overload wraps its argument in a one-element list and takes the same path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Draderel.Utils;

namespace Draderel.Common.Database
{
    public static class CustomTypeGeneration
    {
        /// <summary>
        /// Column layout per type is built once and reused; access is locked on the cache
        /// itself.
        /// </summary>
        private static readonly Dictionary<Type, SqlDataTableCacheObject> sqlDataTableCache = new Dictionary<Type, SqlDataTableCacheObject>();

        /// <summary>
        /// Returns null for a null or empty list instead of a parameter with an empty table.
        /// Otherwise the parameter's name and type name come from the SqlType attribute of T.
        /// </summary>
        public static Parameter GenerateParameter<T>(this List<T> inputList)
        {
            if (inputList == null || inputList.Count == 0)
            {
                return null;
            }

            SqlDataTableCacheObject result = CreateDataTable<T>(inputList);

            return new Parameter { Name = result.sqlType.ParamName, TypeName = result.sqlType.TypeName, Value = result.dataTable, Type = SqlDbType.Structured };
        }

        /// <summary>
        /// Lets a single object be sent as a one-row table, e.g. item.GenerateParameter() builds
        /// the same table as a one-element list holding item.
        /// </summary>
        public static Parameter GenerateParameter<T>(this T input)
        {
            if (input == null)
            {
                return null;
            }

            return GenerateParameter<T>(new List<T> { input });
        }

        private static SqlDataTableCacheObject CreateDataTable<T>(IEnumerable<T> list)
        {
            Type type = typeof(T);
            // Property order matters. FillDataTable calls GetProperties again and places values by
            // index, so both calls must list the properties in the same order for values to land
            // in the matching columns.
            PropertyInfo[] propertyInfoArray = type.GetProperties();

            SqlDataTableCacheObject cacheObject;
            // The check-then-add runs under the lock, so two threads asking for the same type
            // can't both build and store an entry.
            lock (sqlDataTableCache)
            {
                if (sqlDataTableCache.ContainsKey(type))
                {
                    cacheObject = sqlDataTableCache[type];
                }
                else
                {
                    // Passes inherit false, so only an SqlType attribute declared on T itself
                    // counts, not one on a base class.
                    SqlType sqlType = type.GetCustomAttributes(typeof(SqlType), false).Cast<SqlType>().FirstOrDefault();
                    if (sqlType == null)
                    {
                        // Leaving here stores nothing in the cache, so a type without the
                        // attribute is looked up again on every call.
                        return null;
                    }

                    DataTable dataTable = new DataTable();

                    foreach (PropertyInfo info in propertyInfoArray)
                    {
                        // A DataColumn can't have a Nullable<T> type, so the underlying type is
                        // used. For example, an int? property becomes an Int32 column.
                        dataTable.Columns.Add(new DataColumn(info.Name, (Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType)));
                    }

                    cacheObject = new SqlDataTableCacheObject
                    {
                        sqlType = sqlType,
                        dataTable = dataTable
                    };

                    sqlDataTableCache[type] = cacheObject;
                }
            }

            // Rows are added to the object returned by ClassUtils.Clone, not to the entry held in
            // the cache.
            SqlDataTableCacheObject resultObject = ClassUtils.Clone(cacheObject);
            resultObject.dataTable = FillDataTable<T>(type, resultObject.dataTable, list);
            return resultObject;
        }

        private static DataTable FillDataTable<T>(Type type, DataTable dataTable, IEnumerable<T> list)
        {
            PropertyInfo[] propertyInfoArray = type.GetProperties();

            foreach (T item in list)
            {
                // Holds one row. Index j holds the value of property j, matching column j created
                // in CreateDataTable.
                object[] values = new object[propertyInfoArray.Length];

                for (int j = 0; j < propertyInfoArray.Length; j++)
                {
                    values[j] = propertyInfoArray[j].GetValue(item);
                }

                // DataRowCollection.Add(object[]) assigns values to columns by position.
                dataTable.Rows.Add(values);
            }

            return dataTable;
        }

        /// <summary>
        /// A cache entry: the SqlType attribute found on the type, plus the DataTable whose columns
        /// mirror that type's properties.
        /// </summary>
        [System.Serializable]
        private class SqlDataTableCacheObject
        {
            public SqlType sqlType { get; set; }
            public DataTable dataTable { get; set; }
        }

        /// <summary>
        /// Marks a class that can be sent as a table-valued parameter. TypeName is the SQL table
        /// type and ParamName is the parameter's name.
        /// </summary>
        [System.Serializable]
        public class SqlType : System.Attribute
        {
            public string TypeName { get; set; }
            public string ParamName { get; set; }

            /// <summary>
            /// paramName defaults to "Daten", so [SqlType("dbo.ItemTable")] produces a parameter
            /// named Daten of type dbo.ItemTable.
            /// </summary>
            public SqlType(string typeName, string paramName = "Daten")
            {
                TypeName = typeName;
                ParamName = paramName;
            }
        }
    }
}
