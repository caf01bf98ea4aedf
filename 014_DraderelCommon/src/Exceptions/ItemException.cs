/*
 * Plugin exception that carries an ItemError. The one-argument constructor takes its message from
 * error.Message; the others take the message given by the caller.
 */
namespace Draderel.Common.Exceptions
{
    public class ItemException : PluginException
    {
        public ItemError Error { get; private set; }

        public ItemException(ItemError error) : base(error.Message)
        {
            Error = error;
        }

        public ItemException(ItemError error, string message) : base(message)
        {
            Error = error;
        }

        public ItemException(ItemError error, string message, System.Exception innerException) : base(message, innerException)
        {
            Error = error;
        }
    }
}
