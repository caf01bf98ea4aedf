/*
 * Exposes read-only database connection settings: credentials, instance and database name, pooling
 * switch and pool size bounds, connection and command timeouts, and an identifier.
 */
namespace Draderel.Common.Database
{
    public interface ILogin
    {
        string User { get; }
        string Password { get; }
        string Instance { get; }
        string Database { get; }

        bool Pooling { get; }

        int MinPoolSize { get; }

        int MaxPoolSize { get; }

        int ConnectionTimeout { get; }

        int CommandTimeout { get; }

        string ConnectionIdentifier { get; }
    }
}
