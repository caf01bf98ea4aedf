// Stand-in for Mindscape.Raygun4Net (not served by any registry): RaygunClient writes each crash report to the trace listeners, not to the Raygun cloud.
using System;
using System.Diagnostics;
using Mindscape.Raygun4Net.Messages;

namespace Mindscape.Raygun4Net
{
    /// <summary>
    /// Reports exceptions together with the application version and the user they happened for.
    /// </summary>
    public class RaygunClient
    {
        /// <param name="apiKey">Key of the Raygun application; nothing is sent to Raygun, so it is not used</param>
        public RaygunClient(string apiKey)
        {
        }

        public string ApplicationVersion { get; set; }

        public RaygunIdentifierMessage UserInfo { get; set; }

        /// <summary>
        /// Writes the report (version, user, exception with stack trace) as one trace error; a null exception sends nothing.
        /// </summary>
        public void Send(Exception exception)
        {
            if (exception == null) return;
            string user = UserInfo == null ? "anonymous" : $"{UserInfo.Identifier} {UserInfo.FullName} <{UserInfo.Email}>{(UserInfo.IsAnonymous ? " (anonymous)" : string.Empty)}";
            Trace.TraceError("Crash report, version {0}, user {1}: {2}", ApplicationVersion, user, exception);
        }
    }
}
