namespace Draderel.Common.Database
{
    /// <summary>
    /// Represents a Database Login configuration
    /// </summary>
    public class DatabaseLogin : ILogin
    {
        #region Property Implementation
        /// <inheritdoc />
        public string User { get; set; }

        /// <inheritdoc />
        public string Password { get; set; }

        /// <inheritdoc />
        public string Instance { get; set; }

        /// <inheritdoc />
        public string Database { get; set; }

        /// <inheritdoc />
        public bool Pooling { get; set; }

        /// <inheritdoc />
        public int MinPoolSize { get; set; }

        /// <inheritdoc />
        public int MaxPoolSize { get; set; }

        /// <inheritdoc />
        public int ConnectionTimeout { get; set; }

        /// <inheritdoc />
        public int CommandTimeout { get; set; }
        #endregion

        #region Properties and Methods
        /// <see cref="ILogin.ConnectionIdentifier" />
        public string ConnectionIdentifier
        {
            // The identifier is a plain concatenation with no separator, so two logins with
            // different instance, database and user splits can produce the same string; it never
            // includes the password or pool settings.
            get { return Instance + Database + User; }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes a new DatabaseLogin
        /// </summary>
        public DatabaseLogin()
        {
        }

        /// <summary>
        /// Initializes a new DatabaseLogin copying all properties from an <see cref="ILogin"/>
        /// </summary>
        public DatabaseLogin(ILogin login)
        {
            // Every ILogin property is copied so the new login behaves the same; the login
            // argument must not be null.
            User = login.User;
            Password = login.Password;
            Instance = login.Instance;
            Database = login.Database;
            Pooling = login.Pooling;
            MinPoolSize = login.MinPoolSize;
            MaxPoolSize = login.MaxPoolSize;
            ConnectionTimeout = login.ConnectionTimeout;
            CommandTimeout = login.CommandTimeout;
        }
        #endregion
    }
}
