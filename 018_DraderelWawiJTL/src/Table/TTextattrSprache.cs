/*
 * Maps ttextattrSprache rows holding a cValue text for each kTextAttr and kSprache pair, with
 * typed accessors by column index. HasId is false, so no id column is registered.
 */
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TTextattrSprache : WawiTable
    {
        public TTextattrSprache()
         : base (typeof (Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "ttextattrSprache";
            }
        }

        public override bool HasId
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Read with GetInt32 from kTextAttr, and the setter writes the int to the same index.
        /// </summary>
        public int TextAttr
        {
            get
            {
                return GetInt32(0);
            }
            set
            {
                this[0] = value;
            }
        }

        public int Sprache
        {
            get
            {
                return GetInt32(1);
            }
            set
            {
                this[1] = value;
            }
        }

        public string Value
        {
            get
            {
                return (string)this[2];
            }
            set
            {
                this[2] = value;
            }
        }

        /// <summary>
        /// These indexes must stay in step with the Columns enum, which the Where filters use.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kTextAttr");
            base.RegisterColumn(1, "kSprache");
            base.RegisterColumn(2, "cValue");
        }

        public enum Columns
        {
            TextAttr,
            Sprache,
            Value
        }
    }
}
