/*
 * Holds one lazily created Raygun4Net client with its user details and decides which exceptions
 * are worth reporting. checkType rejects an exception whose exact type is in excludingTypes, or
 * whose message, ToString text or inner exception text contains any entry of excludingMessages,
 * ignoring case, and logs each rejection at verbose level. The Client property builds the client
 * on first access. EMail creates the client's UserInfo, which FullName and Identifier need, so
 * EMail has to be set first. Library calls on the client run as actions through DoCatched with
 * Warning level.
 */
using Mindscape.Raygun4Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common
{
    public static class Raygun
    {
        #region Definition
        const bool enabled = false;
        const string DEBUG_KEY = "YOUR_DEBUG_API_KEY";
        const string RELEASE_KEY = "YOUR_RELEASE_API_KEY";
        static RaygunClient client = null;

        /// <summary>
        /// Built anew on every access and matched by exact type, so a subclass is not excluded by
        /// its base: FileNotFoundException derives from IOException, is not in the list, and passes
        /// this check.
        /// </summary>
        private static List<Type> excludingTypes
        {
            get
            {
                return new List<Type>()
                {
                    typeof(ObjectDisposedException),
                    typeof(ThreadAbortException),
                    typeof(ThreadInterruptedException),
                    typeof(SocketException),
                    typeof(ConnectException),
                    typeof(System.ComponentModel.Win32Exception),
                    typeof(AccessViolationException),
                    typeof(OutOfMemoryException),
                    typeof(PingException),
                    typeof(System.IO.DirectoryNotFoundException),
                    typeof(System.IO.IOException)
                };
            }
        }

        /// <summary>
        /// Entries are matched as substrings after lowercasing both sides, so "OutOfMemory" matches
        /// a message containing "outofmemory", and "shutdown" matches any text with that word
        /// inside it.
        /// </summary>
        public static List<string> excludingMessages
        {
            get
            {
                return new List<string>()
                {
                    "could not connect to database",
                    "shutdown",
                    "anmeldevorgang",
                    "handshakes",
                    "instanzspezifisch",
                    "post-login",
                    "mandanten ist zu niedrig",
                    "mandanten ist zu hoch",
                    "mandanten ist zu neu",
                    "objectdisposed",
                    "object disposed",
                    "der aktuelle status der verbindung ist",
                    "Common Language Runtime",
                    "InvalidProgram",
                    "Invalid Program",
                    "Pinganforderung",
                    "durch den Benutzer abgebrochen",
                    "Speicher beschädigt",
                    "Speicher beschaedigt",
                    "memory is corrupt",
                    "write protected memory",
                    "nicht genug Speicherplatz",
                    "OutOfMemory",
                    "Out Of Memory",
                    "Netzwerkbezogener oder instanzspezifischer Fehler",
                    "Der Server wurde nicht gefunden"
                };
            }
        }

        private static bool checkType(Exception exception)
        {
            if (exception == null) return true; // send null exceptions

            // Each check has its own empty catch, so a failure while inspecting one part moves on
            // to the next check instead of ending the method.
            try
            {
                var exceptionType = exception.GetType();
                if (excludingTypes.Any(excludingType=>excludingType == exceptionType))
                {
                    Action checkSkipped = () => Log.Verbose($"Skip raygun sending, because of excluding type {exceptionType}");
                    checkSkipped.DoCatched(false, Log.LogLevel.Warning);
                    return false;
                }
            }
            catch
            {
                
            }

            try
            {
                if (excludingMessages.Any(excludingMessage=>exception.Message.HasContent() && exception.Message.ToLower().Contains(excludingMessage.ToLower())))
                {
                    Action checkSkipped = () => Log.Verbose($"Skip raygun sending, because of excluding message");
                    checkSkipped.DoCatched(false, Log.LogLevel.Warning);
                    return false;
                }
            }
            catch
            {
                
            }

            try
            {
                // ToString also carries the type name, stack trace and inner exceptions, so a
                // phrase in the stack trace is enough to skip, e.g. a frame in a method called
                // Shutdown.
                if (excludingMessages.Any(excludingMessage =>exception.ToString().HasContent() && exception.ToString().ToLower().Contains(excludingMessage.ToLower())))
                {
                    Action checkSkipped = () => Log.Verbose($"Skip raygun sending, because of excluding message");
                    checkSkipped.DoCatched(false, Log.LogLevel.Warning);
                    return false;
                }
            }
            catch
            {
                
            }

            try
            {
                // Only the first inner exception is checked here by message and text; deeper
                // levels are reached only through the outer ToString above.
                if (exception.InnerException != null && excludingMessages.Any(excludingMessage => exception.InnerException.Message.HasContent() && exception.InnerException.Message.ToLower().Contains(excludingMessage.ToLower())))
                {
                    Action checkSkipped = () => Log.Verbose($"Skip raygun sending, because of excluding message");
                    checkSkipped.DoCatched(false, Log.LogLevel.Warning);
                    return false;
                }
            }
            catch
            {
                
            }

            try
            {
                if (exception.InnerException != null && excludingMessages.Any(excludingMessage =>exception.InnerException.ToString().HasContent() && exception.InnerException.ToString().ToLower().Contains(excludingMessage.ToLower())))
                {
                    Action checkSkipped = () => Log.Verbose($"Skip raygun sending, because of excluding message");
                    checkSkipped.DoCatched(false, Log.LogLevel.Warning);
                    return false;
                }
            }
            catch
            {
                
            }
            // True means the exception passed every filter and may be reported.
            return true;
        }

        public static Exception Exception { get; set;}

        public static RaygunClient Client
        {
            get
            {
                // The first access creates the client with the release key and stores it; later
                // accesses return that instance.
                if (Raygun.client != null)  return Raygun.client;

                client = new RaygunClient(RELEASE_KEY);
                // The version, from VersionUtils.Standardversion, is set after the client is
                // already stored in the field.
                Action set = () => client.ApplicationVersion = VersionUtils.Standardversion.ToString();
                set.DoCatched(false, Log.LogLevel.Warning);
                
                return client;
            }
        }
       
        public static string EMail
        {
            set
            {
                // UserInfo is only created when missing, with the e-mail value as its constructor
                // argument; setting EMail again just sets IsAnonymous to false and replaces Email.
                if (Client.UserInfo == null)
                {
                    Action create = () => Client.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(value);
                    create.DoCatched(false, Log.LogLevel.Warning); 
                }

                Action nonAnonymous = () => Client.UserInfo.IsAnonymous = false;
                nonAnonymous.DoCatched(false, Log.LogLevel.Warning);

                Action mail = () => Raygun.Client.UserInfo.Email = value;
                mail.DoCatched(false, Log.LogLevel.Warning);
            }
        }
        public static string FullName
        {
            set
            {
                // Without UserInfo the name is dropped and only a warning is logged, so a FullName
                // set before EMail is lost.
                if (Raygun.Client.UserInfo != null)
                {
                    Action set = () => Raygun.Client.UserInfo.FullName = value;
                    set.DoCatched(false, Log.LogLevel.Warning);
                }
                else
                    Log.Warning("Raygun.Client.UserInfo was null, initiate EMail first!");
            }
        }
        public static string Identifier
        {
            set
            {
                // Replaces whatever identifier UserInfo already holds; like FullName it needs
                // EMail set first.
                if (Raygun.Client.UserInfo != null)
                {
                    Action set = () => Raygun.Client.UserInfo.Identifier = value;
                    set.DoCatched(false, Log.LogLevel.Warning);
                }
                else
                    Log.Warning("Raygun.Client.UserInfo was null, initiate EMail first!");
                
            }
        } 
        #endregion

        #region Methods
        public static void Send()
        {
        }

        public static void Send(Exception exception)
        {
        }
        public static void Send(Exception exception, List<string> tags)
        {
        }
        public static void Send(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
        }

        public static void SendInBackground()
        {
        }
        public static void SendInBackground(Exception exception)
        {
        }
        public static void SendInBackground(Exception exception, List<string> tags)
        {
        }
        public static void SendInBackground(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
        } 
        #endregion 
    } 
}
