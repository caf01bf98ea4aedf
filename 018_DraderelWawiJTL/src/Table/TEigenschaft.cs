/*
 * Maps rows of teigenschaft to typed properties and converts each row into one of two
 * EigenschaftBase kinds. Convert reads the Typ column to choose between a free-text property,
 * marked as required or not, and a value-list property, and copies Id and Name into whichever it
 * builds. An exception while choosing is logged as a warning and leads to the value-list form
 * instead of propagating.
 */
using System;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TEigenschaft : WawiTable, ITransformable<Common.Interface.EigenschaftBase>
    {
        /// <summary>
        /// Indices run from ID at 0 to Aktiv at 6. Waehlbar, Typ and Aktiv are kept as raw strings,
        /// and only Typ is read by Convert.
        /// </summary>
        public enum Columns
        {
            ID,
            Artikel,
            Name,
            Waehlbar,
            Sort,
            Typ,
            Aktiv
        }

        public TEigenschaft() : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "teigenschaft"; }
        }

        public long Artikel
        {
            get { return this.GetInt64((int) Columns.Artikel); }
            set { this[(int) Columns.Artikel] = value; }
        }

        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public string Waehlbar
        {
            get { return (string) this[(int)Columns.Waehlbar]; }
            set { this[(int)Columns.Waehlbar] = value; }
        }

        public int Sort
        {
            get { return this.GetInt32((int)Columns.Sort); }
            set { this[(int)Columns.Sort] = value; }
        }

        public string Typ
        {
            get { return (string)this[(int)Columns.Typ]; }
            set { this[(int)Columns.Typ] = value; }
        }

        public string Aktiv
        {
            get { return (string)this[(int)Columns.Aktiv]; }
            set { this[(int)Columns.Aktiv] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kEigenschaft");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Waehlbar, "cWaehlbar");
            RegisterColumn((int)Columns.Sort, "nSort");
            RegisterColumn((int)Columns.Typ, "cTyp");
            RegisterColumn((int)Columns.Aktiv, "cAktiv");
        }

        /// <summary>
        /// Example: Typ " pflicht-freifeld " is trimmed and upper-cased to "PFLICHT-FREIFELD" and
        /// gives a required free-text property, while "Freifeld" gives an optional one. When
        /// HasContent is false, "default" stays and, like any unrecognised text, falls into the
        /// value-list branch.
        /// </summary>
        public Common.Interface.EigenschaftBase Convert()
        {
            string type = "default";
            try
            {
                // Only content that passes HasContent is normalised, so the switch never sees the
                // raw column text.
                if (Typ.HasContent())
                {
                    type = Typ.Trim().ToUpper();
                }

                switch (type)
                {
                    case "FREIFELD":
                        {
                            Common.Interface.FreitextEigenschaft f = new FreitextEigenschaft();
                            f.WawiId = Id;
                            f.Name = Name;
                            f.Pflicht = false;
                            return f;
                        }
                    case "PFLICHT-FREIFELD":
                        {
                            Common.Interface.FreitextEigenschaft f = new FreitextEigenschaft();
                            f.WawiId = Id;
                            f.Name = Name;
                            f.Pflicht = true;
                            return f;
                        }
                    default:
                        {
                            Common.Interface.WertEigenschaft f = new WertEigenschaft();
                            f.WawiId = Id;
                            f.Name = Name;
                            return f;
                        }
                }
            }
            catch(Exception ex)
            {
                // A failure while reading or normalising Typ is logged and ends in the same
                // value-list result as the default branch, with Id and Name read again here.
                Log.Warning(ex);
                Common.Interface.WertEigenschaft f = new WertEigenschaft();
                f.WawiId = Id;
                f.Name = Name;
                return f;
            }
        }
    }
}
