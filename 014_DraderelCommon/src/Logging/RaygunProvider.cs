/*
 * Reports messages at level Exception or above to Raygun as a new Exception listing level, class,
 * method and message. It skips any message that, in lower case, contains a lowercased entry of
 * Raygun.excludingMessages.
 */
using System;
using System.Text;
using Draderel.Common.Utils;

namespace Draderel.Common.Logging
{
    public class RaygunProvider : LogProvider 
    {
        public RaygunProvider() : base(false)
        {
        }

        protected override LogMessage OnHandle(LogMessage message, bool writeLive = false)
        {
            if (message.Level < Log.LogLevel.Exception) return message;

            var msg = message.Message.ToLower();

            foreach(var exclMsg in Raygun.excludingMessages)
            {
                if (msg.Contains(exclMsg.ToLower()))
                    return message;
            }

            var builder = new StringBuilder();

            // Each append is guarded on its own so one failing part does not stop the report.
            // "Log" has no line break, so the text begins "LogLevel: Exception".
            ExceptionUtils.DoCatched(() => builder.Append("Log"));
            ExceptionUtils.DoCatched(() => builder.AppendLine($"Level: {message.Level}"));
            ExceptionUtils.DoCatched(() => builder.AppendLine($"Class: {message.Class}"));
            ExceptionUtils.DoCatched(() => builder.AppendLine($"Method: {message.Method}"));
            ExceptionUtils.DoCatched(() => builder.AppendLine($"Message: {message.Message}"));

            Raygun.Send(new System.Exception(builder.ToString()));

            return message;
        }
    }
}
