using System;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Wawi.JTL.Procedures;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>The Wawi base table.</summary>
    public abstract class WawiTable : TableObject
    {
        /// <summary>Initializes a new instance of the <see cref="WawiTable" /> class.</summary>
        /// <param name="enumType"> The enumType.</param>
        protected WawiTable(Type enumType)
            : base(enumType)
        {
        }

        /// <summary>Column value as dynamic: the old-schema rows return it straight as their typed properties.</summary>
        public new dynamic this[int nr]
        {
            get { return base[nr]; }
            set { base[nr] = value; }
        }

        /// <summary>Gets a value indicating whether auto increment.</summary>
        public override bool AutoIncrement => false;

        /// <summary>A date column that may be NULL.</summary>
        protected DateTime? GetDateTimeOrNull(int index) => this[index] as DateTime?;

        /// <summary>Pre Insert.</summary>
        /// <param name="databaseConnector">The databaseConnector.</param>
        public override void PreInsert(DatabaseConnector databaseConnector)
        {
            // Ids come from the database procedure instead of identity columns, so AutoIncrement
            // is false. Any exception other than a cast error reaches the caller of the insert.
            if (this.HasId && this.UsePkProcedure)
            {
                try
                {
                    this.Id = Procedures.Wawi.GetAndUpdatePk(databaseConnector, this.TableName);
                }
                catch (InvalidCastException ex)
                {
                    // After a cast error the id keeps its previous value, so the insert goes ahead
                    // with it.
                    Log.Warning("Cast exception on procedure spgetandupdatepk for table {0}", this.TableName);
                    Log.Warning(ex);
                }
            }
        }
    }
}
