/*
 * Looks up the sex stored for a first name in tNamen. For an unknown name it returns whatever an
 * unset Sex column yields on a new row, so callers get a value without first checking for a
 * missing row.
 */
#pragma warning disable 1591
namespace Draderel.Common.Database.Unicorn
{
    public sealed class UNamen : UnicornTable
    {
        public static string GetSex(DatabaseConnector unicorn, string name)
        {
            var account = unicorn.Select<UNamen>().Where(Columns.Name, name).ExecuteFirst();
            if (account == null)
            {
                return new UNamen().Sex;
            }
            return account.Sex;
        }

        public enum Columns
        {
            ID,

            Name,

            Sex
        }

        public UNamen() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tNamen";
            }
        }

        /// <summary>
        /// Read-only: rows of this table are only read here, never written.
        /// </summary>
        private string Sex
        {
            get
            {
                return (string)this[(int)Columns.Sex];
            }
        }

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kId");
            this.RegisterColumn((int)Columns.Name, "cName");
            this.RegisterColumn((int)Columns.Sex, "cSex");
        }
    }
}
