using System;

namespace Draderel.Common.Database.Unicorn.Util
{
    /// <summary>
    /// Describes the column behind a member of a table's Columns enum: its type, length and
    /// whether it is the primary key and may be written on insert or update.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColumnInfoAttribute : Attribute
    {
        public ColumnInfoAttribute(ColumnType type)
        {
            Type = type;
        }

        public ColumnType Type { get; }
        public int Length { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsInsertable { get; set; } = true;
        public bool IsUpdateable { get; set; } = true;
    }
}
