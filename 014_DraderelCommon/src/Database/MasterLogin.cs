/*
 * Supplies fixed login settings for the server's master database as the sa user, with pooling off
 * and a one-connection pool, while Password and Instance are virtual so subclasses can source them
 * elsewhere.
 */
namespace Draderel.Common.Database.Unicorn
{
    public class MasterLogin : ILogin
    {
        public string User => "sa";

        public virtual string Password
        {
            get ; set;
        }

        public virtual string Instance
        {
            get ; set;
        }

        public string Database
        {
            get; set;
        }

        public bool Pooling => false;

        public int MinPoolSize => 0;

        public int MaxPoolSize => 1;

        public int ConnectionTimeout => 60;

        public int CommandTimeout => 9999;

        /// <summary>
        /// Instance, Database and User are joined with no separator, so the identifier changes
        /// whenever any one of the three changes.
        /// </summary>
        public string ConnectionIdentifier => Instance + Database + User;

        public MasterLogin()
        {
            Database = "master";
        }
    }
}
