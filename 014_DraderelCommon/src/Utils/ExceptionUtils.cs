/*
 * Runs code under exception control. The Retry overloads repeat an action until it succeeds, the
 * attempt limit is reached or a predicate declines. TryAndHandle runs several actions and hands
 * each failure to a handler. The DoCatched variants swallow an exception and can log it through
 * the static Log at a chosen level. DoCatched is an extension method on Action, and Logger uses it
 * around small steps.
 */
using System;
using System.Threading;

using Draderel.Common.Logging;
using Log = Draderel.Common.Logging.Log;

namespace Draderel.Common.Utils
{
    public static class ExceptionUtils
    {
        public static void Retry(Action<int> action, int max)
        {
            Retry(action, max, 0);
        }

        public static void Retry(Action<int> action, int max, int sleepTime)
        {
            Retry(action, max, sleepTime, e => true);
        }

        public static void Retry(Action<int> action, int max, int sleepTime, Func<Exception, bool> retry)
        {
            RetryInternal(action, 0, max, sleepTime, retry);
        }

        /// <summary>
        /// Runs the attempt numbered count, starting at 0, and recurses on failure, so the stack
        /// grows by one level per retry. The wait before the next attempt is count * sleepTime.
        /// With max 3 and sleepTime 100: attempt 0 fails and the wait is 0, attempt 1 fails and the
        /// wait is 100 ms, then attempt 2 fails and is rethrown.
        /// </summary>
        private static void RetryInternal(Action<int> action, int count, int max, int sleepTime, Func<Exception, bool> retry)
        {
            try
            {
                action(count);
            }
            catch (Exception e)
            {
                // A max of 0 or 1 still runs the action once. When the limit is hit or retry
                // returns false, throw rethrows the original exception with its stack trace.
                if (count + 1 >= max || !retry(e)) throw;
                if (sleepTime > 0) Thread.Sleep(count * sleepTime);
                RetryInternal(action, count + 1, max, sleepTime, retry);
            }
        }

        public static T Retry<T>(Func<int, T> action, int max)
        {
            return Retry(action, max, 0);
        }

        public static T Retry<T>(Func<int, T> action, int max, int sleepTime)
        {
            return Retry(action, max, sleepTime, e => true);
        }

        public static T Retry<T>(Func<int, T> action, int max, int sleepTime, Func<Exception, bool> retry)
        {
            return RetryInternal(action, 0, max, sleepTime, retry);
        }

        private static T RetryInternal<T>(Func<int, T> action, int count, int max, int sleepTime, Func<Exception, bool> retry)
        {
            try
            {
                return action(count);
            }
            catch (Exception e)
            {
                if (count + 1 >= max || !retry(e)) throw;
                // Here the wait is the same sleepTime before every retry. With max 3 and sleepTime
                // 100, it waits 100 ms twice before the third failure is rethrown.
                if (sleepTime > 0) Thread.Sleep(sleepTime);
                return RetryInternal(action, count + 1, max, sleepTime, retry);
            }
        }

        /// <summary>
        /// Runs every action in order and passes each failure to exceptionHandler, so one failing
        /// action does not stop the rest. Thread interruption and abort are rethrown at once and
        /// skip the remaining actions, as does an exception thrown by the handler itself.
        /// </summary>
        public static void TryAndHandle(Action<Exception> exceptionHandler, params Action[] actions)
        {
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    exceptionHandler(e);
                }
            }
        }

        /// <summary>
        /// Catches exceptions in function. LogOnLevel or catchLevel name the level to log at and switch logging on, doAlways
        /// logs in any case, throwUp rethrows after logging. No transaction is opened here, so useOwnTransaction changes nothing.
        /// </summary>
        public static void DoCatched(this Action function, bool useLog = false, Log.LogLevel logLevel = Log.LogLevel.Warning, bool throwUp = false, Log.LogLevel? LogOnLevel = null, Log.LogLevel? catchLevel = null, bool doAlways = false, bool useOwnTransaction = false)
        {
            try
            {
                function();
            }
            catch (Exception e)
            {
                // LogOnLevel wins over catchLevel, which wins over logLevel. For example, logLevel
                // Warning with catchLevel Error logs at Error.
                logLevel = LogOnLevel ?? catchLevel ?? logLevel;
                if (useLog || doAlways || LogOnLevel.HasValue || catchLevel.HasValue)
                {
                    // Levels up to Info log only e.Message, while Warning and above pass the
                    // exception itself. A level outside these eight cases logs nothing.
                    switch (logLevel)
                    {
                        case Common.Logging.Log.LogLevel.Transaction: 
                            Log.Transaction("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Verbose:
                            Log.Verbose("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Update:
                            Log.Update("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Info:
                            Log.Info("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Warning:
                            Log.Warning(e);
                            break;
                        case Common.Logging.Log.LogLevel.Error:
                            Log.Error(e);
                            break;
                        case Common.Logging.Log.LogLevel.Exception:
                            Log.Exception(e);
                            break;
                        case Common.Logging.Log.LogLevel.Wtf:
                            Log.Wtf(e);
                            break;
                    }
                }
                // Rethrows only after any logging, keeping the original stack trace.
                if (throwUp) throw;
            }
        }

        /// <summary>
        /// Catches exceptions in function.
        /// </summary>
        public static void DoCatchedLogged(Action function, Log.LogLevel logLevel = Log.LogLevel.Warning)
        {
            // Forces logging on and never rethrows.
            DoCatched(function, true, logLevel);
        }


        /// <summary>
        /// Catches exceptions in function, executes finallyFunction
        /// </summary>
        public static void DoCatched(Action function, Action finallyFunction, bool useLog = false, Log.LogLevel logLevel = Log.LogLevel.Warning)
        {
            try
            {
                function();
            }
            catch (Exception e)
            {
                // Every level logs only e.Message here, and the exception is never rethrown.
                if (useLog)
                {
                    switch (logLevel)
                    {
                        case Common.Logging.Log.LogLevel.Transaction:
                            Log.Transaction("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Verbose:
                            Log.Verbose("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Update:
                            Log.Update("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Info:
                            Log.Info("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Warning:
                            Log.Warning("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Error:
                            Log.Error("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Exception:
                            Log.Exception("Exception occured: {0}", e.Message);
                            break;
                        case Common.Logging.Log.LogLevel.Wtf:
                            Log.Wtf("Exception occured: {0}", e.Message);
                            break;
                    }
                }
            }
            finally
            {
                // Runs whether function succeeded or failed, after any logging. An exception from
                // finallyFunction itself is not caught and reaches the caller.
                finallyFunction();
            }
        }

        /// <summary>
        /// Catches exceptions in function, executes finallyFunction
        /// </summary>
        public static void DoCatchedLogged(Action function, Action finallyFunction, Log.LogLevel logLevel = Log.LogLevel.Warning)
        {
            DoCatched(function, finallyFunction, true, logLevel);
        }
    }
}
