/*
 * Binds the draderel_vExistingArtikel view to one id column, kWawiId, with no typed properties of
 * its own.
 */
using Draderel.Common.Database;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.Views
{
    public class VExistingArtikel : WawiTable
    {
        public VExistingArtikel() : base(typeof(Columns))
        {
        }

        public enum Columns
        {
            ID,
            /// <summary>
            /// Modulo has the same value as ID, so it selects the same kWawiId column.
            /// </summary>
            Modulo = ID
        }

        public override string TableName => "draderel_vExistingArtikel";

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kWawiId");
        }
    }
}
