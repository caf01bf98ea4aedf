/*
 * Base of the plugin exception families; each one passes its message and inner exception through
 * unchanged.
 */
namespace Draderel.Common.Exceptions
{
    [System.Serializable()]
    public class PluginException : System.Exception
    {
        public PluginException(string message) : base(message) { }
        public PluginException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
