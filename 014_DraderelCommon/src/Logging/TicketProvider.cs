/*
 * Opens a ticket for messages at level Wtf or above, with a fixed summary and the executing
 * assembly's full name as environment. The description is the message after umlaut conversion and
 * UTF-8 encoding through TextUtils.
 */
using System.Reflection;
using Draderel.Utils;

namespace Draderel.Common.Logging
{
    public class TicketProvider : LogProvider
    {
        public TicketProvider() : base(false)
        {
        }

        protected override LogMessage OnHandle(LogMessage message, bool writeLive = false)
        {
            if (message.Level < Log.LogLevel.Wtf) return message;
            // Messages containing any of these phrases, compared in lower case, get no ticket. A
            // null message throws here, and LogProvider.Handle catches it.
            if (message.Message.ToLower().Contains("could not connect to database")) return message;
            if (message.Message.ToLower().Contains("shutdown")) return message;
            if (message.Message.ToLower().Contains("anmeldevorgang")) return message;
            if (message.Message.ToLower().Contains("handshakes")) return message;
            if (message.Message.ToLower().Contains("instanzspezifisch")) return message;
            if (message.Message.ToLower().Contains("post-login")) return message;

            var ticket = new Ticket();
            ticket.fields.summary = "unhandled exception";
            ticket.fields.description = TextUtils.ToUTF8(TextUtils.ConvertUmlaute(message.Message));
            ticket.fields.environment = Assembly.GetExecutingAssembly().FullName;

            // Both callbacks are empty, so the outcome of sending is not acted on.
            TicketUtils.SendTicket(ticket, message.Message, () => { }, s => { });
            return message;
        }
    }
}
