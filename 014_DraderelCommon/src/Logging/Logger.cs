/*
 * Builds LogMessage entries and hands each one to a single LogProvider through Handle, along with
 * the source object and writeLive flag fixed at construction. Each level method funnels into an
 * Array overload, which formats the text, calls CreateLogMessage and then Handle. CreateLogMessage
 * walks the stack with FindMethod to record the calling class and method. Format renders the
 * arguments through FormatType, which expands exceptions, inner ones included, into a multi-line
 * report.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Logging
{
    public class Logger
    {
        /// <summary>
        /// Receives every message this logger creates; Handle is called synchronously within each
        /// log call.
        /// </summary>
        private readonly LogProvider provider;
        /// <summary>
        /// Stored in every LogMessage as Source, which lets a provider that owns this logger
        /// recognise and skip its own messages.
        /// </summary>
        private readonly object source;
        /// <summary>
        /// Passed unchanged as the writeLive argument of every Handle call.
        /// </summary>
        private readonly bool writeLive;

        public LogProvider Provider => provider;

        public Logger(LogProvider provider, object source, bool writeLive = false)
        {
            this.provider = provider;
            this.source = source;
            this.writeLive = writeLive;
        }

        /// <summary>
        /// Logs at Info the current Windows account name, its group names in NTAccount form and
        /// each WindowsBuiltInRole the account belongs to. A failure part-way keeps the lines built
        /// so far and appends the exception text. The text goes out with no arguments, so Format
        /// returns it as is and braces in names are not read as placeholders.
        /// </summary>
        public void Identity(string app)
        {
            var sb = new StringBuilder();

            try
            {
                var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (identity != null)
                {
                    sb.AppendLine($"Executing {app} as {identity.Name} with the groups");
                    sb.AppendLine();
                    foreach (var group in identity.Groups)
                    {
                        // Translate throws for a group SID that maps to no account, which ends the
                        // loop and lands in the catch below.
                        var translatedName = group.Translate(typeof (System.Security.Principal.NTAccount));
                        sb.Append(" -");
                        sb.AppendLine(translatedName.ToString());
                    }
                    sb.AppendLine();
                    sb.AppendLine("and is in");
                    sb.AppendLine();

                    var principal = new System.Security.Principal.WindowsPrincipal(identity);
                    foreach (System.Security.Principal.WindowsBuiltInRole role in Enum.GetValues(typeof(System.Security.Principal.WindowsBuiltInRole)))
                    {
                        if (principal.IsInRole(role))
                        {
                            sb.Append(" -");
                            sb.AppendLine(role.ToString());
                        }
                    }
                }
                else
                {
                    sb.AppendLine("Could not get identity");
                }
            }
            catch (Exception e)
            {
                sb.AppendLine("Could not get identity");
                sb.AppendLine(e.ToString());
            }

            Info(sb.ToString());
        }

        public void Methods(params string[] args)
        {
            // Copies the strings into a new object array so each one travels down the params
            // object[] path as its own trace argument.
            var objects = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
                objects[i] = args[i];
            Method(objects);
        }

        public void Method(params object[] args)
        {
            MethodArray(args);
        }

        public void MethodArray(object[] args)
        {
            // Builds a Verbose entry whose text is Class::Method(args) for the calling method.
            // FindMethod runs once here and again inside CreateLogMessage.
            provider.Handle(CreateLogMessage(Log.LogLevel.Verbose, CreateMethodTrace(FindMethod(), args)), writeLive);
        }

        public void Transaction(Exception e)
        {
            // The exception becomes the single format argument, so FormatType expands it into the
            // full report after the fixed prefix; the other exception-only overloads work the same
            // way at their own level.
            Transaction("Unhandled Exception {0}", e);
        }

        public void Transaction(string message, params object[] args)
        {
            TransactionArray(message, args);
        }

        public void TransactionArray(string message, object[] args)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Transaction, Format(message, args)), writeLive);
        }

        public void Verbose(Exception e)
        {
            Verbose("Unhandled Exception {0}", e);
        }

        public void Verbose(string message, params object[] args)
        {
            VerboseArray(message, args);
        }

        public void VerboseArray(string message, object[] args)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Verbose, Format(message, args)), writeLive);
        }

        public void Update(string message, params object[] args)
        {
            UpdateArray(message, args);
        }

        public void UpdateArray(string message, object[] args)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Update, Format(message, args)), writeLive);
        }

        public void Info(string message, params object[] args)
        {
            InfoArray(message, args);
        }

        public void InfoArray(string message, object[] args)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Info, Format(message, args)), writeLive);
        }

        public void Warning(Exception e)
        {
            Warning("Unhandled Exception {0}", e);
        }

        public void Warning(Exception e, int marketplaceId, int shopId, string shopName)
        {
            WarningArray("Unhandled Exception {0}", new object[] { e }, marketplaceId, shopId, shopName);
        }

        public void Warning(string message, params object[] args)
        {
            WarningArray(message, args);
        }

        public void WarningArray(string message, object[] args)
        {
            // Entries without shop context carry marketplace 0, shop 0 and an empty shop name.
            WarningArray(message, args, 0, 0, string.Empty);
        }

        public void WarningArray(string message, object[] args, int marketplaceId, int shopId, string shopName)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Warning, Format(message, args), marketplaceId, shopId, shopName), writeLive);
        }

        public void Error(Exception e)
        {
            Error("Unhandled Exception {0}", e);
        }

        public void Error(Exception e, int marketplaceId, int shopId, string shopName)
        {
            ErrorArray("Unhandled Exception {0}", new object[] { e }, marketplaceId, shopId, shopName);
        }

        public void Error(string message, params object[] args)
        {
            ErrorArray(message, args);
        }

        /// <summary>
        /// Here the context comes before the params array, so every value after shopName is a
        /// format argument.
        /// </summary>
        public void Error(string message, int marketplaceId, int shopId, string shopName, params object[] args)
        {
            ErrorArray(message, args, marketplaceId, shopId, shopName);
        }

        public void ErrorArray(string message, object[] args)
        {
            ErrorArray(message, args, 0, 0, string.Empty);
        }

        public void ErrorArray(string message, object[] args, int marketplaceId, int shopId, string shopName)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Error, Format(message, args), marketplaceId, shopId, shopName), writeLive);
        }

        public void Exception(Exception e)
        {
            Exception(e, 0, 0, string.Empty);
        }

        public void Exception(Exception e, int marketplaceId, int shopId, string shopName)
        {
            ExceptionArray("Unhandled Exception {0}", new object[] { e }, marketplaceId, shopId, shopName);
        }

        public void Exception(string message, params object[] args)
        {
            ExceptionArray(message, args);
        }

        public void ExceptionArray(string message, object[] args)
        {
            ExceptionArray(message, args, 0, 0, string.Empty);
        }

        public void ExceptionArray(string message, object[] args, int marketplaceId, int shopId, string shopName)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Exception, Format(message, args), marketplaceId, shopId, shopName), writeLive);
        }

        public void Wtf(Exception e)
        {
            Wtf("Unhandled Exception {0}", e);
        }

        public void Wtf(Exception e, int marketplaceId, int shopId, string shopName)
        {
            WtfArray("Unhandled Exception {0}", new object[] { e }, marketplaceId, shopId, shopName);
        }

        public void Wtf(string message, params object[] args)
        {
            WtfArray(message, args);
        }

        public void WtfArray(string message, object[] args)
        {
            WtfArray(message, args, 0, 0, string.Empty);
        }

        public void WtfArray(string message, object[] args, int marketplaceId, int shopId, string shopName)
        {
            provider.Handle(CreateLogMessage(Log.LogLevel.Wtf, Format(message, args), marketplaceId, shopId, shopName), writeLive);
        }

        private LogMessage CreateLogMessage(Log.LogLevel level, string message)
        {
            return CreateLogMessage(level, message, 0, 0, string.Empty);
        }

        /// <summary>
        /// clazz and funktion stay the literal text null unless both the message and the caller are
        /// known. A reflection failure while reading them is swallowed so the entry is still
        /// created.
        /// </summary>
        private LogMessage CreateLogMessage(Log.LogLevel level, string message, int marketplaceId, int shopId, string shopName)
        {
            var method = FindMethod();

            var clazz = "null";
            var funktion = "null";
            try
            {
                if (message != null && method != null)
                {
                    clazz = method.DeclaringType?.Name ?? "Unknown Class";
                    // The parameter list comes from the method's declared signature, not from the
                    // values it was called with.
                    funktion = string.Format("{0}({1})", method.Name, method.GetParameters().Implode(","));
                }
            }
            catch (Exception) { }

            // The timestamp is local time, and an unnamed thread is recorded as the text null.
            return new LogMessage(
                DateTime.Now,
                level,
                clazz,
                funktion,
                Thread.CurrentThread.Name ?? "null",
                message,
                source,
                marketplaceId,
                shopId,
                shopName
            );
        }

        /// <summary>
        /// Walks up the whole stack and returns the first method not declared in Logger or Log,
        /// so logged class and method name the code that called the logger.
        /// </summary>
        private static MethodBase FindMethod()
        {
            try
            {
                // Every frame is inspected, so any path through the overloads here, e.g. Exception ->
                // ExceptionArray -> CreateLogMessage -> FindMethod, is skipped.
                var depth = new StackTrace().FrameCount;
                for (var i = 0u; i < depth; i++)
                {
                    var sf = new StackFrame((int)i);
                    var method = sf.GetMethod();
                    ExceptionUtils.DoCatched(() => sf = null);
                    // Frames with no method or no declaring type, such as those of dynamic
                    // methods, are passed over instead of being reported.
                    if (method == null || method.DeclaringType == null) continue;
                    if (method.DeclaringType == typeof (Logger)) continue;
                    if (method.DeclaringType == typeof (Log)) continue;
                    return method;
                }
            }
            catch (Exception)
            {
            }

            // Reached when the walk throws or finds no frame outside Logger and Log. Frame 3
            // counts from FindMethod itself, so the method it names depends on how many Logger
            // frames lie in between.
            var fallbackFrame = new StackFrame(3);
            var result = fallbackFrame.GetMethod();
            ExceptionUtils.DoCatched(() => fallbackFrame = null);
            return result;
        }

        private string Format(string message, params object[] args)
        {
            // Without arguments the message is returned untouched, so literal braces are not read
            // as placeholders. For example, Info("{x}") logs {x}, while Info("Id {0}", 5) goes
            // through string.Format and logs Id 5.
            if (args.Length == 0)
            {
                return message;
            }

            return string.Format(message, args.Select(FormatType).ToArray());
        }

        /// <summary>
        /// Checks run in order: null gives the text null, a string is returned as is, a value type
        /// uses its own ToString, an exception gets a report, and anything else goes through
        /// TextUtils.ToString.
        /// </summary>
        private static string FormatType(object obj)
        {
            if (obj == null)
            {
                return "null";
            }

            var s = obj as string;
            if (s != null)
            {
                return s;
            }

            if (obj.GetType().IsValueType)
            {
                return obj.ToString();
            }

            // An exception becomes a multi-line report of call trace and type name, then Message,
            // Source, TargetSite and StackTrace. Each inner exception follows, formatted the same
            // way through recursion.
            if (obj is Exception)
            {
                try
                {
                    var ex = (Exception) obj;
                    var sb = new StringBuilder();

                    // The header reads Caller::Name() ==> Target::Name(): TypeName. The caller is
                    // taken from the stack and the target from TargetSite.
                    sb.AppendFormat("{0}: {1}", CreateCallTrace(ex), ex.GetType().Name);
                    sb.AppendLine();
                    sb.AppendFormat("|--Message: {0}", ex.Message);
                    sb.AppendLine();
                    sb.AppendFormat("|--Source: {0}", ex.Source);
                    sb.AppendLine();
                    sb.AppendFormat("|--TargetSite: {0}", TextUtils.ToString(ex.TargetSite));
                    sb.AppendLine();
                    sb.AppendLine("|");
                    sb.AppendFormat("\\--StackTrace: {0}", ex.StackTrace);
                    sb.AppendLine();
                    sb.AppendLine();

                    // A failure while formatting the inner chain is ignored and the outer report
                    // is kept. A failure in the outer block falls through to TextUtils.ToString
                    // below.
                    if (ex.InnerException != null)
                    {
                        try
                        {
                            sb.AppendLine("---Inner:");
                            sb.AppendLine();
                            sb.AppendLine(FormatType(ex.InnerException));
                        }
                        catch (Exception)
                        {
                            // ignore
                        }
                    }

                    return sb.ToString();
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            return TextUtils.ToString(obj);
        }

        private static string CreateCallTrace(Exception e)
        {
            try
            {
                // Frame 2 counts from CreateCallTrace, so it names whatever invoked FormatType.
                // For an inner exception, that is the FormatType call formatting the outer one.
                var stackTraceCaller = CreateMethodTrace(new StackFrame(2).GetMethod());
                var stackTraceCallee = CreateMethodTrace(e.TargetSite);

                return string.Format("{0} ==> {1}", stackTraceCaller, stackTraceCallee);
            }
            catch
            {
                // Any failure, including a null TargetSite reaching method.Name in
                // CreateMethodTrace, leaves the header starting with just ": TypeName".
                return string.Empty;
            }
        }

        private static string CreateMethodTrace(MethodBase method, params object[] args)
        {
            // Output is Class::Name(args), with args joined by Implode. Only the declaring type
            // falls back to Unknown Type; method itself must be non-null.
            var clazz = method?.DeclaringType?.Name ?? "Unknown Type";

            return string.Format("{0}::{1}({2})", clazz, method.Name, args.Implode(", "));
        }
    }
}
