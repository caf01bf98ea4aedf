/*
 * Reports whether a data record has a column of the given name, scanning the fields in order with
 * an invariant, case-insensitive comparison and returning false when none match.
 */
using System;
using System.Data;

namespace Draderel.Utils
{
    public static class DataRecordExtension
    {
        public static bool HasColumn(this IDataRecord dr, string columnName)
        {
            for (var i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
