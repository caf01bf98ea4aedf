/*
 * Times delegates by subtracting DateTime.Now readings, then either logs the span at verbose level
 * or returns it to the caller. Instance methods measure from one start stamp, which the
 * constructor and Clear set, so LogEvent reports the time since the last reset. The static Profile
 * and ProfileLog methods need no instance.
 */
using System;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Logging;

namespace Draderel.Common
{
    public class Profiler
    {
        public class ActionInfo
        {
            public int Count { get; set; }
            public string Name { get; set; }
        }
        public class ReturnInfo<T>
        {
            public TimeSpan Time { get; set; }
            public T ReturnValue { get; set; }
        }

        private DateTime start;

        public Profiler()
        {
            Clear();
        }

        public void Clear()
        {
            start = DateTime.Now;
        }

        public void LogEvent(string message)
        {
            // The elapsed span is printed as minutes, seconds and milliseconds, so 62.5 seconds
            // appears as 01.02.500; whole hours are not shown.
            Log.Verbose(string.Format("{0:mm\\.ss\\.fff}: {1}", (DateTime.Now - start), message));
        }

        public static void Profile(Func<ActionInfo> action)
        {
            DateTime from = DateTime.Now;
            // The delegate reports its own item count and label, and the log line pairs them with
            // the time; it must return a non-null ActionInfo.
            ActionInfo info = action();
            var span = DateTime.Now - from;
            Log.Verbose("{0} milliseconds for {1} {2}", span.TotalMilliseconds, info.Count, info.Name);
        }

        public static ReturnInfo<T> Profile<T>(Func<T> action)
        {
            var ret = new ReturnInfo<T>();
            DateTime from = DateTime.Now;
            ret.ReturnValue = action();
            ret.Time = DateTime.Now - from;
            return ret;
        }

        public static TimeSpan Profile(Action action)
        {
            DateTime from = DateTime.Now;
            action();
            return DateTime.Now - from;
        }

        public static void ProfileLog(Action action, string name)
        {
            DateTime from = DateTime.Now;
            action();
            Log.Verbose("Executed {0} in {1}", name, DateTime.Now - from);
        }
    }
}
