/*
 * Maps tBestellungColor rows, each a kColor value and a cName string, for typed reads and writes
 * by column index. HasId and UsePkProcedure both return false, so the table has no separate id
 * column and the primary key procedure is switched off for it.
 */
using System.Linq.Expressions;

using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TBestellungColor : WawiTable
    {
        public TBestellungColor()
         : base(typeof(TBestellungColor.Columns))
        {
        }

        public override bool HasId
        {
            get
            {
                return false;
            }
        }

        public override bool UsePkProcedure
        {
            get
            {
                return false;
            }
        }

        public override string TableName
        {
            get
            {
                return "tBestellungColor";
            }
        }

        /// <summary>
        /// Read with GetInt64, so kColor is handled as a 64-bit value, and the setter stores the
        /// long as given.
        /// </summary>
        public long Color
        {
            get
            {
                return base.GetInt64(0);
            }
            set
            {
                this[0] = value;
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
        /// The indexes match the Columns enum: Color is 0 and Name is 1.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kColor");
            base.RegisterColumn(1, "cName");
        }

        public enum Columns
        {
            Color,
            Name
        }
    }
}
