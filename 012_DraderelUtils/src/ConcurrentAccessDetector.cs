/*
 * Flags, rather than blocks, a second thread entering a section that another thread holds. It does
 * this by throwing an AccessException subtype that records both threads. Callers pair Enter with
 * Leave or Leave<T>. The shared fields locked and thread are read and written only under the
 * private monitor.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Draderel.Utils
{
    [Serializable]
    public class AccessException : Exception
    {
        public Thread FirstThread { get; internal set;}
        public Thread SecondThread { get; internal set; }
        public StackFrame FirstTrace { get; internal set; }
        public StackFrame SecondTrace { get; internal set; }

        /// <summary>
        /// Null-conditional access means a missing thread or trace prints only "Thread " or an
        /// empty line instead of failing.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("AccessException");
            builder.AppendLine(string.Empty);
            builder.AppendLine("Thread " + FirstThread?.Name);
            builder.AppendLine(string.Empty);
            builder.AppendLine(FirstTrace?.ToString());
            builder.AppendLine(string.Empty);
            builder.AppendLine("Thread " + SecondThread?.Name);
            builder.AppendLine(string.Empty);
            builder.AppendLine(SecondTrace?.ToString());
            return builder.ToString();
        }
    }

    public class ConcurrentAccessException : AccessException
    {
    }

    public class MultiThreadAccessException : AccessException
    {
    }

    public class ConcurrentAccessDetector
    {
        private readonly object monitor = new object();
        private Thread thread;
        private StackFrame trace;
        private bool locked;

        /// <summary>
        /// The holding thread may enter again, but nesting is not counted, so a single Leave
        /// releases the section however many times Enter ran. A different thread gets a
        /// ConcurrentAccessException naming the holder as FirstThread and itself as SecondThread,
        /// and the holder stays recorded.
        /// </summary>
        public void Enter()
        {
            lock (monitor)
            {
                AccessException exception = null;
                if (locked)
                {
                    if (thread != Thread.CurrentThread)
                        exception = new ConcurrentAccessException();
                }
                else
                {
                    locked = true;
                    thread = Thread.CurrentThread;
                    try
                    {
                        trace = null;
                    }
                    catch
                    {
                    }
                }
                if (exception != null)
                {
                    exception.FirstThread = thread;
                    exception.SecondThread = Thread.CurrentThread;
                    exception.FirstTrace = trace;
                    try
                    {
                        exception.SecondTrace = null;
                    }
                    catch
                    {
                    }
                    // The lock is released as the exception leaves the lock block, so later Enter
                    // and Leave calls do not deadlock.
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Clears the flag whichever thread calls it and leaves the recorded thread unchanged.
        /// </summary>
        public void Leave()
        {
            lock (monitor)
            {
                locked = false;
            }
        }

        /// <summary>
        /// Returns its argument so a result can pass straight through, as in return
        /// detector.Leave(value).
        /// </summary>
        public T Leave<T>(T t)
        {
            lock (monitor)
            {
                locked = false;
            }
            return t;
        }
    }
}
