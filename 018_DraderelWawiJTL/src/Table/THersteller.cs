/*
 * Maps rows of the tHersteller table to typed properties and turns a row into a
 * Common.Interface.Hersteller. Each property reads or writes one slot of the WawiTable indexer,
 * and RegisterColumns ties every Columns slot to its database column name. GetHersteller looks a
 * row up by name, or builds an unsaved in-memory row with Id -1 when none matches. Both paths end
 * in Convert, so callers always receive a Hersteller object.
 */
using System;
using System.Linq;
using System.Text;

using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Wawi;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class THersteller : WawiTable, Common.Exchange.ITransformable<Draderel.Common.Interface.Hersteller>
    {
        /// <summary>
        /// Hands the Columns enum type to the WawiTable constructor; every property below indexes
        /// slots by that enum's integer values.
        /// </summary>
        public THersteller()
            : base(typeof(Columns))
        {

        }

        #region Abstract Stuff
        public override string TableName { get { return "tHersteller"; } }

        /// <summary>
        /// CName is given the value of Name, so both members index the same slot and map to cName;
        /// ID is slot 0 and Beschreibung slot 8.
        /// </summary>
        public enum Columns { ID, Name, Homepage, Sort, Seo, MetaTitle, MetaKeywords, MetaDescription, Beschreibung, CName = Name }

        public String Name
        {
            get
            {
                return (String)this[(int)Columns.Name];
            }
            set
            {
                this[(int)Columns.Name] = value;
            }
        }

        public String Homepage
        {
            get
            {
                return (String)this[(int)Columns.Homepage];
            }
            set
            {
                this[(int)Columns.Homepage] = value;
            }
        }

        /// <summary>
        /// Read through GetByte rather than a cast, so the nSort value comes back as a Byte.
        /// </summary>
        public Byte Sort
        {
            get
            {
                return GetByte((int)Columns.Sort);
            }
            set
            {
                this[(int)Columns.Sort] = value;
            }
        }

        public String Seo
        {
            get
            {
                return (String)this[(int)Columns.Seo];
            }
            set
            {
                this[(int)Columns.Seo] = value;
            }
        }

        public String MetaTitle
        {
            get
            {
                return (String)this[(int)Columns.MetaTitle];
            }
            set
            {
                this[(int)Columns.MetaTitle] = value;
            }
        }

        public String MetaKeywords
        {
            get
            {
                return (String)this[(int)Columns.MetaKeywords];
            }
            set
            {
                this[(int)Columns.MetaKeywords] = value;
            }
        }

        public String MetaDescription
        {
            get
            {
                return (String)this[(int)Columns.MetaDescription];
            }
            set
            {
                this[(int)Columns.MetaDescription] = value;
            }
        }

        public String Beschreibung
        {
            get
            {
                return (String)this[(int)Columns.Beschreibung];
            }
            set
            {
                this[(int)Columns.Beschreibung] = value;
            }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((Int32)Columns.ID, "kHersteller");
            RegisterColumn((Int32)Columns.Name, "cName");
            RegisterColumn((Int32)Columns.Homepage, "cHomepage");
            RegisterColumn((Int32)Columns.Sort, "nSort");
            RegisterColumn((Int32)Columns.Seo, "cSeo");
            RegisterColumn((Int32)Columns.MetaTitle, "cMetaTitle");
            RegisterColumn((Int32)Columns.MetaKeywords, "cMetaKeywords");
            RegisterColumn((Int32)Columns.MetaDescription, "cMetaDescription");
            RegisterColumn((Int32)Columns.Beschreibung, "cBeschreibung");
        }
        #endregion

        public static Draderel.Common.Interface.Hersteller GetHersteller(DatabaseConnector wawi, String name)
        {
            // Matches on the Name column and keeps only the first row returned, so duplicate names
            // resolve to whichever row the query yields first.
            var thersteller = wawi.Select<THersteller>().Where(Columns.Name, name).ExecuteFirst();
            if (thersteller == null)
            {
                thersteller = new THersteller();
                // Id -1 marks a manufacturer with no row in the Wawi; the returned Hersteller
                // carries that -1 as WawiId, along with the requested name.
                thersteller.Id = -1;
                thersteller.Name = name;
            }
            return thersteller.Convert();
        }

        /// <summary>
        /// Copies only Id (as WawiId), Name, Beschreibung and Homepage; Sort, Seo and the meta
        /// columns are not carried over.
        /// </summary>
        public Draderel.Common.Interface.Hersteller Convert()
        {
            var hersteller = new Common.Interface.Hersteller();
            hersteller.WawiId = Id;
            hersteller.Name = Name;
            hersteller.Beschreibung = Beschreibung;
            hersteller.Homepage = Homepage;

            return hersteller;
        }
    }
}
