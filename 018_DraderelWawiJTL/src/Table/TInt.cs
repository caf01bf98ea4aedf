/*
 * Maps the tint table, with kInt as ID and nValue as a 64-bit Value read through GetInt64; there
 * is no query logic.
 */
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TInt : WawiTable
    {
        public TInt() : base(typeof (Columns))
        {
            
        }

        #region Abstract Stuff

        public override string TableName { get { return "tint"; } }

        /// <summary>
        /// Id is an alias with the same value as ID, so both index slot 0.
        /// </summary>
        public enum Columns { ID, Value, Id = ID }

        public long Value
        {
            get
            {
                return GetInt64((int)Columns.Value);
            }
            set
            {
                this[(int)Columns.Value] = value;
            }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kInt");
            RegisterColumn((int)Columns.Value, "nValue");
        }
        #endregion
    }
}
