using System;

namespace Draderel.Common.Logging
{
    /// <summary>
    /// Base for log sinks. Each provider owns a Logger that writes to Log.Provider with itself as
    /// source.
    /// </summary>
    public abstract class LogProvider
    {
        protected readonly Logger log;

        protected LogProvider(bool writeLive = false)
        {
            log = new Logger(Log.Provider, this, writeLive);
        }

        public Logger Logger => log;

        public LogMessage Handle(LogMessage message, bool writeLive = false)
        {
            // Messages this provider produced itself are returned untouched so its own logging
            // cannot loop back into it.
            if (message.Source != this)
            {
                try
                {
                    return OnHandle(message, writeLive);
                }
                catch (Exception e)
                {
                    // Failures are logged only for messages with no source; otherwise the
                    // exception is dropped and the message is returned.
                    if (message.Source == null)
                    {
                        // if the source is specified, we definitely do not
                        // want to log here, because we would get a recursion
                        // in case the provider has a logger which throws an
                        // exception
                        log.Error("Exception in {0}.OnHandle: {1}", GetType().Name, e);
                    }
                }
            }

            return message;
        }

        protected abstract LogMessage OnHandle(LogMessage message, bool writeLive = false);
    }
}
