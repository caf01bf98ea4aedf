/*
 * Maps rows of tEigenschaftKombiWert, each joining a kEigenschaftKombi value with one kEigenschaft
 * key and one kEigenschaftWert key, onto typed properties. The enum indices 0 to 2 are bound to
 * those column names in RegisterColumns, and there is no ID member.
 */
using Draderel.Common.Database;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TEigenschaftKombiWert : WawiTable
    {
        public enum Columns
        {
            EigenschaftKombi,
            Eigenschaft,
            EigenschaftWert
        }

        public TEigenschaftKombiWert() : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "tEigenschaftKombiWert"; }
        }

        /// <summary>
        /// EigenschaftKombi is read as a string by direct cast, while the other two keys are longs
        /// read through GetInt64.
        /// </summary>
        public string EigenschaftKombi
        {
            get { return (string) this[(int) Columns.EigenschaftKombi]; }
            set { this[(int) Columns.EigenschaftKombi] = value; }
        }

        public long Eigenschaft
        {
            get { return this.GetInt64((int) Columns.Eigenschaft); }
            set { this[(int) Columns.Eigenschaft] = value; }
        }

        public long EigenschaftWert
        {
            get { return this.GetInt64((int) Columns.EigenschaftWert); }
            set { this[(int) Columns.EigenschaftWert] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.EigenschaftKombi, "kEigenschaftKombi");
            RegisterColumn((int) Columns.Eigenschaft, "kEigenschaft");
            RegisterColumn((int) Columns.EigenschaftWert, "kEigenschaftWert");
        }
    }
}
