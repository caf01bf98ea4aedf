/*
 * Maps the tsteuerklasse table: an id in column 0, the cName text, and the nStandard integer flag,
 * which the class exposes as a bool for reading and writing.
 */
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TSteuerklasse : WawiTable
    {
        public TSteuerklasse()
         : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tsteuerklasse";
            }
        }

        public string Name
        {
            get
            {
                return (string)this[1];
            }
            set
            {
                this[1] = value;
            }
        }

        /// <summary>
        /// Reads and writes column 2 (nStandard) through DecodeIntBool and EncodeIntBool, so
        /// callers work with a bool while the table holds an integer. Columns.Standard names the
        /// same index for filters.
        /// </summary>
        public bool KomplettAusgeliefert
        {
            get
            {
                return base.DecodeIntBool(2);
            }
            set
            {
                base.EncodeIntBool(2, value);
            }
        }

        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kSteuerklasse");
            base.RegisterColumn(1, "cName");
            base.RegisterColumn(2, "nStandard");
        }

        public enum Columns
        {
            ID,
            Name,
            Standard
        }
    }
}
