/*
 * Maps the tKategorieAttributSprache table. Each row holds the value of one category-attribute
 * link for one language, in columns typed as text, integer, decimal and date. HasId returns false
 * because no column is registered as a row id. Rows are found by KategorieAttribut, as
 * TKategorieAttribut.GetAttributes does when it reads WertVarchar.
 */
using System;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TKategorieAttributSprache : WawiTable
    {
        #region Columns

        public enum Columns
        {
            KategorieAttribut = 0,
            Sprache = 1,
            WertVarchar = 2,
            WertInt = 3,
            WertDecimal = 4,
            WertDateTime = 5
        }

        #endregion
        public TKategorieAttributSprache() : base(typeof(Columns)) { }

        public override string TableName { get { return "tKategorieAttributSprache"; } }

        public override bool HasId { get { return false; } }

        public int KategorieAttribut
        {
            get { return GetInt32((int)Columns.KategorieAttribut); }
            set { this[(int)Columns.KategorieAttribut] = value; }
        }

        public int Sprache
        {
            get { return GetInt32((int)Columns.Sprache); }
            set { this[(int)Columns.Sprache] = value; }
        }

        /// <summary>
        /// The only value read in the shown code. GetAttributes turns null into an empty string.
        /// </summary>
        public string WertVarchar
        {
            get { return (string)this[(int)Columns.WertVarchar]; }
            set { this[(int)Columns.WertVarchar] = value; }
        }

        public int WertInt
        {
            get { return GetInt32((int)Columns.WertInt); }
            set { this[(int)Columns.WertInt] = value; }
        }

        public decimal WertDecimal
        {
            get { return GetDecimal((int)Columns.WertDecimal); }
            set { this[(int)Columns.WertDecimal] = value; }
        }

        /// <summary>
        /// Cast to DateTime? so that a null column value stays null, while the other numeric
        /// properties go through GetInt32 and GetDecimal.
        /// </summary>
        public DateTime? WertDateTime
        {
            get { return (DateTime?)this[(int)Columns.WertDateTime]; }
            set { this[(int)Columns.WertDateTime] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.KategorieAttribut, "kKategorieAttribut");
            RegisterColumn((int)Columns.Sprache, "kSprache");
            RegisterColumn((int)Columns.WertVarchar, "cWertVarchar");
            RegisterColumn((int)Columns.WertInt, "nWertInt");
            RegisterColumn((int)Columns.WertDecimal, "fWertDecimal");
            RegisterColumn((int)Columns.WertDateTime, "dWertDateTime");
        }
    }
}
