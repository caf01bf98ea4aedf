/*
 * Exceptions for web-based plugins. All derive from WebPluginException, and so from
 * PluginException, except WorklockException, which derives straight from System.Exception. Each of
 * them only passes its message and inner exception to the base class. ApiException also keeps the
 * ApiError it was created with.
 */
namespace Draderel.Common.Exceptions.Web
{
    /// <summary>
    /// Derives directly from System.Exception, so handlers that catch PluginException or
    /// WebPluginException do not receive it.
    /// </summary>
    public class WorklockException : System.Exception
    {
        public WorklockException() { }

        public WorklockException(string message) : base(message) { }

        public WorklockException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    public class ApiException : WebPluginException
    {
        /// <summary>
        /// Despite its name, this property holds the ApiError passed to the constructor.
        /// </summary>
        public ApiError LicenceError { get; private set; }

        public ApiException(ApiError error, string message) : base(message)
        {
            LicenceError = error;
        }

        public ApiException(ApiError error, string message, System.Exception innerException) : base(message, innerException)
        {
            LicenceError = error;
        }
    }

    public class AuthenticationException : WebPluginException
    {
        public AuthenticationException(string message) : base(message) { }
        public AuthenticationException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    public class CommunicationException : WebPluginException
    {
        public CommunicationException(string message) : base(message) { }
        public CommunicationException(string message, System.Exception innerException) : base(message, innerException) { }
    }


    public class MissingParameterException : WebPluginException
    {
        public MissingParameterException(string message) : base(message) { }
        public MissingParameterException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Common base for the web exceptions above; catching it handles all of them except
    /// WorklockException.
    /// </summary>
    public class WebPluginException : PluginException
    {
        public WebPluginException(string message) : base(message) { }
        public WebPluginException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
