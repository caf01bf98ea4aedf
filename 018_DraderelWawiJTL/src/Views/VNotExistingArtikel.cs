/*
 * Reads the single kWawiId column of draderel_vNotExistingArtikel.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.Views
{
    public class VNotExistingArtikel : WawiTable
    {
        public VNotExistingArtikel() : base(typeof(Columns))
        {

        }

        public override string TableName => "draderel_vNotExistingArtikel";

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kWawiId");
        }

        public enum Columns
        {
            ID,
            /// <summary>
            /// Modulo is an alias with value 0, the same slot as ID.
            /// </summary>
            Modulo = ID
        }
    }
}
