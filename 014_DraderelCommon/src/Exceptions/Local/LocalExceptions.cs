/*
 * Exceptions for locally hosted plugins. All derive from LocalPluginException and thus from
 * PluginException, so one catch of either base type handles them all.
 */
namespace Draderel.Common.Exceptions.Local
{
    public class LocalPluginException : PluginException
    {
        public LocalPluginException(string message) : base(message) { }
        public LocalPluginException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Used when a requested plugin cannot be found.
    /// </summary>
    public class PluginNotFoundException : LocalPluginException
    {
        public PluginNotFoundException(string message) : base(message) { }
        public PluginNotFoundException(string message, System.Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Used when a plugin does not support the requested method.
    /// </summary>
    public class PluginNotSupportedMethodException : LocalPluginException
    {
        public PluginNotSupportedMethodException(string message) : base(message) { }
        public PluginNotSupportedMethodException(string message, System.Exception inner) : base(message, inner) { }
    }
}
