/*
 * Maps rows of tMerkmal onto typed properties and converts one into an ArtikelAttribut.
 */
using Draderel.Common;
using Draderel.Common.Exchange;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TMerkmal : WawiTable, ITransformable<ArtikelAttribut>
    {
        public TMerkmal() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tMerkmal"; }
        }

        public int Sort
        {
            get { return GetInt32((int)Columns.Sort); }
            set { this[(int)Columns.Sort] = value; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        /// <summary>
        /// Global is read as a raw byte from nGlobal, not decoded to bool.
        /// </summary>
        public byte Global
        {
            get { return GetByte((int)Columns.Global); }
            set { this[(int)Columns.Global] = value; }
        }

        public string Typ
        {
            get { return (string)this[(int)Columns.Typ]; }
            set { this[(int)Columns.Typ] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kMerkmal");
            RegisterColumn((int)Columns.Sort, "nSort");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Global, "nGlobal");
            RegisterColumn((int)Columns.Typ, "cTyp");
        }

        /// <summary>
        /// Only Id and Name reach the ArtikelAttribut, with Name landing in Titel. Sort, Global and
        /// Typ are dropped.
        /// </summary>
        public ArtikelAttribut Convert()
        {
            ArtikelAttribut artikelAttribut = new ArtikelAttribut();
            artikelAttribut.WawiId = Id;
            artikelAttribut.Titel = Name;
            return artikelAttribut;
        }

        public enum Columns
        {
            ID,
            Sort,
            Name,
            Global,
            Typ
        }
    }
}
