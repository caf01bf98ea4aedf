/*
 * Maps tStringSprache rows that hold a cValue text for each kString and kSprache pair. It offers
 * typed accessors by column index and registers no id column, since HasId is false.
 */
using System;
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TStringSprache : WawiTable
    {
        public TStringSprache()
         : base (typeof (Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tStringSprache";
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
        /// Backed by column 0, kString, which the Columns enum names String. The getter goes
        /// through GetInt32 and the setter writes the int to the same index.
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
        /// The index order matches Columns: String is 0, Sprache is 1 and Value is 2.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kString");
            base.RegisterColumn(1, "kSprache");
            base.RegisterColumn(2, "cValue");
        }

        public enum Columns
        {
            String,
            Sprache,
            Value
        }
    }
}
