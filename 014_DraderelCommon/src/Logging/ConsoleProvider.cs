using System;

namespace Draderel.Common.Logging {
    /// <summary>
    /// Writes Info and above to the console, one line per message in the layout of the log file.
    /// </summary>
    public class ConsoleProvider : LogProvider {
        public ConsoleProvider() : base(false) {
        }

        protected override LogMessage OnHandle(LogMessage message, bool writeLive = false) {
            if (message.Level >= Log.LogLevel.Info) {
                Console.WriteLine("{0} {1,-20} {2,-15} {3,-25} [{4}] {5}",
                    message.Level.ToString().Substring(0, 3),
                    message.Class,
                    message.Method,
                    message.Thread,
                    message.TimeStamp,
                    message.Message);
            }

            return message;
        }
    }
}
