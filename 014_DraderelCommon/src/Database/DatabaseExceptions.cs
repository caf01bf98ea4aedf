/*
 * Defines the exceptions for database access, all derived from DatabaseException. Their
 * constructors are internal, so only this assembly creates them. Each subclass fixes its own
 * message text and may wrap the underlying exception.
 */
using System;
using System.Data.SqlClient;

namespace Draderel.Common.Database
{
    [Serializable]
    public class DatabaseException : Exception
    {
        internal DatabaseException(string message)
            : base(message)
        {
        }

        internal DatabaseException(string message, Exception exception) : base(message, exception) { }
    }

    [Serializable]
    public class ConnectException : DatabaseException
    {
        /// <summary>
        /// The given text is embedded in the message verbatim. Connect passes a connection-like
        /// string with the password already masked.
        /// </summary>
        internal ConnectException(string connectString, Exception exception = null) : base($"Could not connect to database with: {connectString}", exception) { }
    }

    [Serializable]
    public class AlreadyConnectedException : DatabaseException
    {
        internal AlreadyConnectedException() : base("DatabaseConnector is already connected to database") { }
    }

    [Serializable]
    public class IsNotConnectedException : DatabaseException
    {
        internal IsNotConnectedException() : base("DatabaseConnector is not connected to database") { }
    }

    [Serializable]
    public class ReadException : DatabaseException
    {
        /// <summary>
        /// The message includes command.CommandText, so a non-null command is required to build
        /// this exception.
        /// </summary>
        internal ReadException(Exception exception, SqlCommand command) : base($"Could not read from database ({command.CommandText})", exception) { }
    }

    [Serializable]
    public class WriteException : DatabaseException
    {
        /// <summary>
        /// Like ReadException, this puts the failed command's text into the message and needs a
        /// non-null command.
        /// </summary>
        internal WriteException(Exception exception, SqlCommand command) : base($"Could not write to database ({command.CommandText})", exception) { }
    }

    [Serializable]
    public class TransactionException : DatabaseException
    {
        /// <summary>
        /// The message is fixed, so the failing cause is found only in the inner exception.
        /// </summary>
        internal TransactionException(Exception exception) : base("Could not execute Transaction", exception) { }
    }
}
