/*
 * Plugin exception that carries a LicenceError. Every constructor needs both that error and an
 * explicit message.
 */
namespace Draderel.Common.Exceptions
{
    public class LicenceException : PluginException
    {
        public LicenceError LicenceError { get; private set; }

        public LicenceException(LicenceError error, string message)
            : base(message)
        {
            LicenceError = error;
        }

        public LicenceException(LicenceError error, string message, System.Exception innerException)
            : base(message, innerException)
        {
            LicenceError = error;
        }
    }
}
