/*
 * Base for the Unicorn tables: every row gets its key from the database, and nothing runs before
 * an insert.
 */
namespace Draderel.Common.Database.Unicorn
{
    using System;
    using Utils;

    public abstract class UnicornTable : TableObject
    {
        protected UnicornTable(Type enumType) : base(enumType)
        {
        }

        public override bool AutoIncrement => true;

        public override void PreInsert(DatabaseConnector databaseConnector)
        {
        }
    }
}
