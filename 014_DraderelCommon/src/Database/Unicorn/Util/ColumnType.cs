namespace Draderel.Common.Database.Unicorn.Util
{
    /// <summary>
    /// SQL Server type of a table column, as declared by ColumnInfoAttribute.
    /// </summary>
    public enum ColumnType
    {
        Int,
        BigInt,
        NVarChar
    }
}
