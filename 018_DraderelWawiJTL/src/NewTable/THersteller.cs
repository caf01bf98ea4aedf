/*
 * Maps the tHersteller table and converts its rows into the exchange type Hersteller. Two
 * GetHersteller overloads look up a row, one by exact name and one by id, and hand it to Convert,
 * which copies id, name, description and homepage. They differ on a miss. The name lookup builds
 * an unsaved placeholder with Id -1, while the id lookup returns null.
 */
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class THersteller : WawiTable, ITransformable<Hersteller>
    {
        public THersteller() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tHersteller"; }
        }

        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public string Homepage
        {
            get { return (string) this[(int) Columns.Homepage]; }
            set { this[(int) Columns.Homepage] = value; }
        }

        public int Sort
        {
            get { return GetInt32((int) Columns.Sort); }
            set { this[(int) Columns.Sort] = value; }
        }

        public string MetaTitle
        {
            get { return (string) this[(int) Columns.MetaTitle]; }
            set { this[(int) Columns.MetaTitle] = value; }
        }

        public string MetaKeywords
        {
            get { return (string) this[(int) Columns.MetaKeywords]; }
            set { this[(int) Columns.MetaKeywords] = value; }
        }

        public string MetaDescription
        {
            get { return (string) this[(int) Columns.MetaDescription]; }
            set { this[(int) Columns.MetaDescription] = value; }
        }

        public string Beschreibung
        {
            get { return (string) this[(int) Columns.Beschreibung]; }
            set { this[(int) Columns.Beschreibung] = value; }
        }

        public enum Columns
        {
            /// <summary>
            /// kHersteller
            /// </summary>
            ID = 0,

            /// <summary>
            /// cName
            /// </summary>
            Name = 1,

            /// <summary>
            /// cHomepage
            /// </summary>
            Homepage = 2,

            /// <summary>
            /// nSort
            /// </summary>
            Sort = 3,

            /// <summary>
            /// cMetaTitle
            /// </summary>
            MetaTitle = 4,

            /// <summary>
            /// cMetaKeywords
            /// </summary>
            MetaKeywords = 5,

            /// <summary>
            /// cMetaDescription
            /// </summary>
            MetaDescription = 6,

            /// <summary>
            /// cBeschreibung
            /// </summary>
            Beschreibung = 7,
            /// <summary>
            /// An alias with the same value as Name, so Columns.CName and Columns.Name address the
            /// same slot and column cName; RegisterColumns needs no extra entry for it.
            /// </summary>
            CName = Name
        }

        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kHersteller");
            RegisterColumn(1, "cName");
            RegisterColumn(2, "cHomepage");
            RegisterColumn(3, "nSort");
            RegisterColumn(4, "cMetaTitle");
            RegisterColumn(5, "cMetaKeywords");
            RegisterColumn(6, "cMetaDescription");
            RegisterColumn(7, "cBeschreibung");
        }

        /// <summary>
        /// Never returns null: a name with no match yields a Hersteller with WawiId -1 and that
        /// name, and nothing is written to the database.
        /// </summary>
        public static Hersteller GetHersteller(DatabaseConnector wawi, string name)
        {
            // Matches on cName through Where; if several rows share the name, whichever row
            // ExecuteFirst returns is used.
            var hersteller = wawi.Select<THersteller>()
                .Where(Columns.Name, name)
                .ExecuteFirst();

            if (hersteller == null)
            {
                // The placeholder gets Id -1, so the converted result carries WawiId -1 instead of
                // a real kHersteller.
                hersteller = new THersteller
                {
                    Id = -1,
                    Name = name
                };
            }

            return hersteller.Convert();
        }

        /// <summary>
        /// Returns null when no row has this id, unlike the name overload.
        /// </summary>
        public static Hersteller GetHersteller(DatabaseConnector wawi, int id)
        {
            var hersteller = wawi.Select<THersteller>()
                .Where(Columns.ID, id)
                .ExecuteFirst();

            if (hersteller == null)
                return null;

            return hersteller.Convert();
        }

        /// <summary>
        /// Only Id, Name, Beschreibung and Homepage reach the result; Sort and the three Meta
        /// columns are not copied.
        /// </summary>
        public Hersteller Convert()
        {
            return new Hersteller
            {
                WawiId = Id,
                Name = Name,
                Beschreibung = Beschreibung,
                Homepage = Homepage
            };
        }
    }
}
