/*
 * Base for the table mappings here. AutoIncrement is off, so keyed tables get their Id before
 * insert from Procedures.Wawi.GetAndUpdatePk.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.NewTable
{
    public abstract class WawiTable : TableObject
    {
        protected WawiTable(Type enumType) : base(enumType)
        {
        }

        public override bool AutoIncrement => false;

        public override void PreInsert(DatabaseConnector databaseConnector)
        {
            if (HasId && UsePkProcedure)
            {
                try
                {
                    Id = Procedures.Wawi.GetAndUpdatePk(databaseConnector, TableName);
                }
                catch (InvalidCastException ex)
                {
                    Log.Warning("Cast exception on procedure spgetandupdatepk for table {0}", TableName);
                    Log.Warning(ex);
                }
            }
        }
    }
}
