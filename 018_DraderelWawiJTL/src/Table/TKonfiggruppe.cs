/*
 * Maps rows of the tkonfiggruppe table to typed properties and holds no query logic; each property
 * reads or writes one indexer slot chosen by its Columns value.
 */
namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKonfiggruppe : WawiTable
    {
        public TKonfiggruppe() : base(typeof (Columns))
        {
            
        }

        #region Abstract Stuff

        public override string TableName { get { return "tkonfiggruppe"; } }

        /// <summary>
        /// The integer value of each member is the slot index that both the properties and
        /// RegisterColumns use, so the two must stay in step if members change: ID is 0 and
        /// Kommentar is 6.
        /// </summary>
        public enum Columns { ID, Ild, Min, Max, Typ, Sort, Kommentar }

        /// <summary>
        /// Returned as a raw byte array by direct cast; registered against the bild column.
        /// </summary>
        public byte[] Ild
        {
            get
            {
                return (byte[]) this[(int) Columns.Ild];
            }
            set
            {
                this[(int)Columns.Ild] = value;
            }
        }

        /// <summary>
        /// Min, Max, Typ and Sort are all read through GetInt32 rather than a cast.
        /// </summary>
        public int Min
        {
            get
            {
                return GetInt32((int) Columns.Min);
            }
            set
            {
                this[(int)Columns.Min] = value;
            }
        }

        public int Max
        {
            get
            {
                return GetInt32((int) Columns.Max);
            }
            set
            {
                this[(int)Columns.Max] = value;
            }
        }

        public int Typ
        {
            get
            {
                return GetInt32((int) Columns.Typ);
            }
            set
            {
                this[(int)Columns.Typ] = value;
            }
        }

        public int Sort
        {
            get
            {
                return GetInt32((int) Columns.Sort);
            }
            set
            {
                this[(int)Columns.Sort] = value;
            }
        }

        public string Kommentar
        {
            get
            {
                return (string) this[(int) Columns.Kommentar];
            }
            set
            {
                this[(int)Columns.Kommentar] = value;
            }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKonfiggruppe");
            RegisterColumn((int)Columns.Ild, "bild");
            RegisterColumn((int)Columns.Min, "nMin");
            RegisterColumn((int)Columns.Max, "nMax");
            RegisterColumn((int)Columns.Typ, "nTyp");
            RegisterColumn((int)Columns.Sort, "nSort");
            RegisterColumn((int)Columns.Kommentar, "cKommentar");
        }
        #endregion
    }
}
