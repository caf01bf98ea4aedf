/*
 * Runs queued upload tasks on a fixed number of workers, writing one chunk of the current task per
 * timer tick. A static instance is created by Init, or by Addd on first use, and Stop sets a
 * static flag that every worker's timer checks. Each worker thread only creates and starts a timer
 * and then ends; the Elapsed handler does the work. When a task's Write returns false or throws,
 * HandleEnd finishes it and may hand back a follow-up task that the same worker continues with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Timer = System.Timers.Timer;

namespace Draderel.Common.Upload
{
    public class UploadManager
    {
        #region Fields

        private static UploadManager instance;
        /// <summary>
        /// Static and never reset, so Close on any instance stops the workers of every instance,
        /// including ones started later.
        /// </summary>
        private static bool close;

        private readonly Thread[] worker;
        private readonly int sleepTime;
        /// <summary>
        /// Bytes each worker passes to Write on each tick.
        /// </summary>
        private readonly int byteCount;
        private readonly Queue<IUploadTask> tasks = new Queue<IUploadTask>();

        #endregion

        #region Static methods

        public static void Init(int workerCount, long kbit)
        {
            instance = new UploadManager(workerCount, kbit);
        }

        public static void Addd(IUploadTask task)
        {
            if (instance == null)
            {
                // A lazily created instance has kbit 0, so uploads run without a bandwidth limit.
                instance = new UploadManager(CoreServiceProxy.UploadThreadCount, 0);
            }
            instance.Add(task);
        }

        public static void Stop()
        {
            if (instance != null)
            {
                instance.Close();
            }
        }

        #endregion

        #region Constructors

        public UploadManager(int workerCount, long kbit)
        {
            if (kbit > 0)
            {
                if (kbit < 500) kbit = 500;

                sleepTime = 100;
                // Splits the byte rate across workers and scales it to one 100 ms tick, e.g. 1000
                // kbit with 4 workers gives 128000 bytes/s, 32000 per worker, 3200 per tick.
                byteCount = (int)Math.Round((kbit * 1024f / 8f) / workerCount * (sleepTime / 1000f));
            }
            else
            {
                // Without a limit each worker writes 4096 bytes per 1 ms tick.
                sleepTime = 1;
                byteCount = 4096;
            }

            worker = new Thread[workerCount];
            for (int i = 0; i < workerCount; i++)
            {
                worker[i] = new Thread(Loop)
                {
                    Name = "UploadManager::Worker " + i
                };
                worker[i].Start();
            }
        }

        #endregion

        #region Methods

        public void Add(IUploadTask task)
        {
            lock (tasks)
            {
                tasks.Enqueue(task);
            }
        }

        public void Close()
        {
            close = true;
        }

        private void Loop()
        {
            // Per-worker state captured by the handler; AutoReset is false and the timer is
            // restarted only at the end of the handler, so ticks never overlap and these need no
            // lock.
            IUploadTask task = null;
            bool queueMiss = false;
            var timer = new Timer(sleepTime)
            {
                AutoReset = false
            };

            timer.Elapsed += (s, a) =>
            {
                // An empty queue returns before the close check at the end, so a closed manager
                // stops its timer here as well.
                if (close)
                {
                    ExceptionUtils.DoCatched(() => { ((Timer)s).Stop(); }, false, Log.LogLevel.Warning);
                    return;
                }

                if (queueMiss)
                {
                    queueMiss = false;
                    // A tick that found the queue empty makes the next tick wait an extra second,
                    // slowing the polling of an idle queue.
                    Thread.Sleep(1000);
                }

                try
                {
                    if (task == null)
                    {
                        lock (tasks)
                        {
                            if (!tasks.Any())
                            {
                                queueMiss = true;
                                ((Timer)s).Start();
                                return;
                            }
                            // Dequeuing under the lock hands each task to exactly one worker.
                            task = tasks.Dequeue();
                            if (task != null)
                            {
                                task.OnCreate();

                            }
                        }
                    }
                    // ReSharper disable once RedundantCheckBeforeAssignment
                    if (task != null && !task.Write(byteCount))
                    {
                        // HandleEnd returns the next task or null; null makes the next tick take a
                        // task from the queue.
                        task = HandleEnd(task);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error in {0}", task != null ? task.GetType().Name : typeof(IUploadTask).Name);
                    Log.Error(e);

                    if (task != null)
                    {
                        // A task that threw is still finished and destroyed rather than retried.
                        task = HandleEnd(task);
                    }
                }
                var timerRef = (Timer)s;
                if (close)
                {
                    ExceptionUtils.DoCatched(() => { timerRef.Stop(); }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() => { timerRef.Close(); }, false, Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() => { timerRef.Dispose(); }, false, Log.LogLevel.Warning);
                }
                else timerRef.Start();
            };
            timer.Start();
        }

        /// <summary>
        /// Runs Finish, then OnDestroy, then OnCreate on the returned task, each in its own try so
        /// a failure in one step doesn't skip the later ones; if Finish throws, null is returned.
        /// </summary>
        private static IUploadTask HandleEnd(IUploadTask task)
        {
            IUploadTask tmp = null;
            try
            {
                tmp = task.Finish(new UShop());
            }
            catch (Exception e)
            {
                Log.Error("Error in {0}.Finish()", task != null ? task.GetType().Name : typeof(IUploadTask).Name);
                Log.Error(e);
            }

            try
            {
                task.OnDestroy();
            }
            catch (Exception e)
            {
                Log.Error("Error in {0}.OnDestroy()", task != null ? task.GetType().Name : typeof(IUploadTask).Name);
                Log.Error(e);
            }

            try
            {
                // ReSharper disable once RedundantCheckBeforeAssignment
                if (tmp != null) tmp.OnCreate();
            }
            catch (Exception e)
            {
                Log.Error("Error in {0}.OnCreate()", tmp != null ? tmp.GetType().Name : typeof(IUploadTask).Name);
                Log.Error(e);
            }

            return tmp;
        }
        #endregion
    }
}
