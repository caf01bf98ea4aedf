/*
 * Maps rows of tfloat, holding a kFloat key and an fValue number, onto a typed float Value
 * property. The key sits at index 0 and the value at index 1.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TFloat : WawiTable
    {
        public enum Columns
        {
            // ReSharper disable InconsistentNaming
            ID,
            Value,
            /// <summary>
            /// Id is an alias of ID with the same value 0, so both names index the kFloat column.
            /// </summary>
            Id = ID
            // ReSharper restore InconsistentNaming
        }

        public TFloat() : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "tfloat"; }
        }

        public float Value
        {
            get { return this.GetSingle((int) Columns.Value); }
            set { this[(int) Columns.Value] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kFloat");
            RegisterColumn((int) Columns.Value, "fValue");
        }
    }
}
