using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Database.Views {
    /// <summary>
    /// Row of the view vEinstellungen, which shows the rows of tEinstellungen with the same columns.
    /// </summary>
    public sealed class VEinstellungen : UnicornTable {
        public VEinstellungen() : base(typeof(UEinstellungen.Columns)) {
        }

        public override string TableName => "vEinstellungen";

        protected override void RegisterColumns() {
            var table = new UEinstellungen();
            for (int i = 0; i < table.ColumnCount; i++)
                RegisterColumn(i, table.GetColumnName(i));
        }

        /// <returns>The setting row with this row's id and values</returns>
        public UEinstellungen ToUEinstellungen() {
            var einstellungen = new UEinstellungen {TimeStamp = TimeStamp};
            for (int i = 0; i < ColumnCount; i++)
                einstellungen[i] = this[i];
            return einstellungen;
        }
    }
}
