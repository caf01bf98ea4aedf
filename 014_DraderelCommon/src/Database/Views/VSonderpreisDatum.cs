using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Database.Views {
    /// <summary>
    /// Row of the view vSonderpreisDatum: the rows of tArtikel, with the same columns, whose special price starts or
    /// ends now and so must be sent again.
    /// </summary>
    public sealed class VSonderpreisDatum : UnicornTable {
        public VSonderpreisDatum() : base(typeof(UArtikel.Columns)) {
        }

        public override string TableName => "vSonderpreisDatum";

        protected override void RegisterColumns() {
            var table = new UArtikel();
            for (int i = 0; i < table.ColumnCount; i++)
                RegisterColumn(i, table.GetColumnName(i));
        }

        /// <returns>The article row with this row's id and values, ready to be saved</returns>
        public UArtikel ToUArtikel() {
            var artikel = new UArtikel {TimeStamp = TimeStamp};
            for (int i = 0; i < ColumnCount; i++)
                artikel[i] = this[i];
            return artikel;
        }
    }
}
