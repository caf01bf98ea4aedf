/*
 * Maps rows of tLieferscheinPos, each holding a Lieferschein key, a BestellPos key and an Anzahl,
 * onto typed properties.
 */
namespace Draderel.Wawi.JTL.Table
{
    public sealed class TLieferscheinPos : WawiTable
    {
        public TLieferscheinPos() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tLieferscheinPos"; }
        }

        public int Lieferschein
        {
            get { return GetInt32((int)Columns.Lieferschein); }
            set { this[(int)Columns.Lieferschein] = value; }
        }

        public int BestellPos
        {
            get { return GetInt32((int)Columns.BestellPos); }
            set { this[(int)Columns.BestellPos] = value; }
        }

        /// <summary>
        /// Anzahl is read as decimal through GetDecimal, although its column carries the f prefix
        /// that other tables here use for float and double properties.
        /// </summary>
        public decimal Anzahl
        {
            get { return GetDecimal((int)Columns.Anzahl); }
            set { this[(int)Columns.Anzahl] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kLieferscheinPos");
            RegisterColumn((int)Columns.Lieferschein, "kLieferschein");
            RegisterColumn((int)Columns.BestellPos, "kBestellPos");
            RegisterColumn((int)Columns.Anzahl, "fAnzahl");
        }

        public enum Columns
        {
            ID,
            Lieferschein,
            BestellPos,
            Anzahl,
            /// <summary>
            /// kLieferscheinPos aliases ID, so it addresses index 0 without a registration of its
            /// own.
            /// </summary>
            kLieferscheinPos = ID
        }
    }
}
