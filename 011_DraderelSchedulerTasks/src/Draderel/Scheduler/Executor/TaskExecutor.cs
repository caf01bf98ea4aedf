/*
 * Runs queued tasks on a fixed set of worker threads and watches the database for running tasks
 * that stopped updating. Callers queue tasks through AddTask, which also saves each task to the
 * database. Workers started by StartUp poll every half second, take a pending task from the group
 * with the fewest running tasks, run it and then drop it from the running list. The lists tasks,
 * currentTasks and interruptedTasks are shared between workers, callers and a timer; where both
 * queue locks are needed, tasks is locked before currentTasks. Shutdown stops new work, waits a
 * bounded time for the workers and then interrupts whatever still runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Common.Enums;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using System.Timers;

namespace Draderel.Scheduler.Executor {
    public enum TaskType {
        Order = 0,
        Quick = 1,
        Lazy = 2
    }

    public class TaskExecutor {
        /// <summary>
        /// Period of the inactivity check in minutes. A running task counts as inactive after five
        /// periods without a database update, so with 5 the timer fires every 300000 ms and the
        /// limit is 25 minutes.
        /// </summary>
        private static int MonitorIntervallMinutes = 5;
        /// <summary>
        /// Static and shared by all executors, so worker numbers in thread names keep counting up
        /// across instances, starting at 1.
        /// </summary>
        private static int lastWorkerId = 1;

        /// <summary>
        /// Set once by Shutdown and read by workers between tasks, by StartUp, by AddTask and by
        /// the monitor timer; volatile so every thread sees the change without a lock.
        /// </summary>
        private volatile bool interrupted;
        public readonly string name;

        private volatile Thread threadMonitorActivity;

        /// <summary>
        /// Guards threads; Interrupt(Task, bool) takes it while already holding currentTasks.
        /// </summary>
        private readonly object threadLocker = new object();
        private readonly List<Thread> threads = new List<Thread>();
        /// <summary>
        /// Pending queue in insertion order, guarded by locking the list itself.
        /// </summary>
        private readonly List<Task> tasks = new List<Task>();
        /// <summary>
        /// Tasks a worker is executing. A task enters only in Execute, after its Worker is set, so
        /// each entry has a worker thread.
        /// </summary>
        private readonly List<Task> currentTasks = new List<Task>();
        /// <summary>
        /// Tasks taken out of currentTasks by Interrupt; Finish removes them again when their
        /// worker is done with them.
        /// </summary>
        private readonly List<Task> interruptedTasks = new List<Task>();
        private readonly bool serial;

        /// <summary>
        /// Creation time per managed thread id, written once for each worker in the constructor.
        /// </summary>
        private Dictionary<int, DateTime> threadsCreationDate = new Dictionary<int, DateTime>();

        public List<int> alreadySleepingThreads = new List<int>();

        /// <param name="serial">alle Tasks werden einzeln im Hauptthread abgearbeitet, unabhängig des count-Parameters</param>
        public TaskExecutor(string name, int count, bool serial = false) {
            this.name = name;
            this.serial = serial;
            if (serial) {
                count = 1;
            }

            Log.Method(name, count);

            // The monitor thread is built and started before any worker exists; a failure here is
            // logged and does not stop construction.
            try {
                GenerateThreadMonitorActivity();

                if (threadMonitorActivity != null) {
                    Log.Info("Starting monitor task-inactivity");
                    threadMonitorActivity.Start();
                }
            } catch (Exception e) {
                Log.Warning(e);
            }

            // Workers are only created here, unstarted, and named with the shared counter; StartUp
            // starts them.
            for (int i = 0; i < count; i++) {
                lock (threadLocker) {
                    Thread newWorkerThread = new Thread(Loop);
                    newWorkerThread.Name = string.Format("TaskExecutor({0})::Worker {1}", name, lastWorkerId++);

                    ExceptionUtils.DoCatched(() => {
                        threadsCreationDate[newWorkerThread.ManagedThreadId] = DateTime.Now;
                    }, false);

                    threads.Add(newWorkerThread);
                    Log.ReleaseVerbose("Created Worker {0} (Id: {1})", newWorkerThread.Name, newWorkerThread.ManagedThreadId);
                }
            }
        }

        public const bool ALLOWTHREADCOUNTCHANGE = false;

        /// <summary>How fast the executor may work, in percent of full speed.</summary>
        public int SpeedPercent { get; set; } = 100;


        /// <summary>
        /// Starts only workers still in the Unstarted state, so a second call starts none twice;
        /// stops early once Shutdown has run.
        /// </summary>
        public void StartUp() {
            Log.Method();
            lock (threadLocker) {
                foreach (var thread in threads) {
                    if (interrupted) {
                        break;
                    }
                    if (thread.ThreadState == ThreadState.Unstarted) {
                        thread.Start();
                        Log.ReleaseVerbose("Started Worker {0}", thread.Name);
                    }
                }
            }
        }

        public void Shutdown() {
            // Set first so idle workers leave their loop on the next cycle and AddTask refuses new
            // tasks while the joins run.
            interrupted = true;

            // The workers are joined outside threadLocker: a worker leaving its loop takes the lock
            // to remove itself from the list.
            List<Thread> workers;
            lock (threadLocker) {
                workers = new List<Thread>(threads);
            }
            {
                if (workers.Count > 0) {
                    // The timeout is in milliseconds: 9000 ms is split evenly, so three workers
                    // get 3000 ms each and all joins together take at most about nine seconds.
                    var secPerThread = Convert.ToInt32(9000.0 / workers.Count);

                    foreach (var thread in workers) {
                        try {
                            // A worker calling Shutdown cannot join itself, so it is skipped with
                            // a warning.
                            if (Thread.CurrentThread != thread) {
                                if (thread.Join(secPerThread)) {
                                    Log.Verbose("Thread finished: {0}", thread.Name);
                                } else {
                                    Log.Verbose("Thread not finished within {0} s: {1}", secPerThread / 1000, thread.Name);
                                }
                            } else {
                                Log.Warning("Calling thread and thread to finish are the same object: {0}", thread.Name);
                            }
                        } catch (ThreadAbortException) {
                            Thread.ResetAbort();
                            return;
                        } catch (ThreadStateException) {
                            return;
                        } catch (ThreadInterruptedException te) {
                            Log.Verbose(te);
                        } catch (Exception e) {
                            Log.Verbose(e);
                        }
                    }
                }
            }

            // Whatever still runs after the joins is interrupted, which also drops those workers
            // from the thread list.
            ExceptionUtils.DoCatched(() => {
                Interrupt();
            }, false);
        }

        public void KillHangingThreads() {
            // Worker threads stay as they are while ALLOWTHREADCOUNTCHANGE is false.
        }

        public void Abort() {
            // The whole abort runs under threadLocker, so an aborted worker blocks in its cleanup,
            // where it removes itself from threads, until this method returns.
            lock (threadLocker) {
                var threadIdsToAbort = new List<int>();

                foreach (var thread in threads) {
                    try {
                        if (Thread.CurrentThread != thread) {
                            // A thread is skipped only when its state equals one of these values
                            // exactly; ThreadState is a flag set, so a sleeping or waiting worker
                            // still qualifies. Ids are collected once each here and aborted in a
                            // second pass.
                            if (thread.ThreadState != ThreadState.Aborted
                                && thread.ThreadState != ThreadState.Stopped
                                && thread.ThreadState != ThreadState.Suspended
                                && thread.ThreadState != ThreadState.Unstarted
                                && threadIdsToAbort.Contains(thread.ManagedThreadId) == false) {
                                threadIdsToAbort.Add(thread.ManagedThreadId);
                            }
                        } else {
                            Log.Warning("Calling thread and thread to abort are the same object: {0}", thread.Name);
                        }
                    } catch (ThreadAbortException) {
                        Thread.ResetAbort();
                        return;
                    } catch (ThreadStateException) {
                        return;
                    } catch (Exception e) {
                        Log.Verbose(e);
                    }
                }

                foreach (var threadId in threadIdsToAbort) {
                    try {
                        // First throws when no thread has the id; that exception is logged and the
                        // next id is tried.
                        Thread thread = threads.First(t => t.ManagedThreadId == threadId);

                        if (thread != null) {
                            // On the worker, Loop catches the ThreadAbortException, resets it and
                            // runs its cleanup.
                            thread.Abort();
                            Log.Warning("Successfully aborted thread: {0}", thread.Name);
                        }
                    } catch (ThreadAbortException) {
                        Thread.ResetAbort();
                        break;
                    } catch (ThreadStateException) {
                        break;
                    } catch (Exception e) {
                        Log.Verbose(e);
                    }
                }
            }
        }

        public void ModifyWorkerCount(int count, ThrottleType throttleAction) {
            // The worker count stays as created while ALLOWTHREADCOUNTCHANGE is false.
        }

        /// <summary>
        /// Interrupts current task (some methods are shifted to a finish-point)
        /// </summary>
        public void Interrupt() {
            Log.Method();

            // Iterates a copy because Interrupt(Task, bool) removes each task from currentTasks;
            // the worker of every interrupted task is also dropped from the thread list.
            lock (currentTasks) {
                foreach (var task in currentTasks.ToArray()) {
                    Interrupt(task, true);
                    Log.Verbose("Interrupted Task {0}", task);
                }
            }
        }

        /// <summary>
        /// Interrupts current task (some methods are shifted to a finish-point)
        /// </summary>
        public void Interrupt(int quantity) {
            Log.Method();
            lock (currentTasks) {
                // With one or no running task nothing is interrupted. Workers are dropped only
                // when more than one thread exists and quantity covers every running task: with 3
                // running, quantity 2 keeps the threads and quantity 3 removes them.
                if (currentTasks.Count > 1) {
                    var removeThreads = threads.Count > 1 && !((currentTasks.Count > quantity));
                    // Takes the first quantity tasks in the order they started; the copied list
                    // lets Interrupt(Task, bool) remove from currentTasks during the loop.
                    var tasksAsArray = currentTasks.Take(quantity).ToList();
                    foreach (var task in  tasksAsArray) {
                        try {
                            Interrupt(task, removeThreads);
                            Log.ReleaseVerbose("Interrupted Task {0}", task);
                        } catch (Exception e) {
                            Log.Warning(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interrupts current task (some methods are shifted to a finish-point)
        /// </summary>
        private void Interrupt(Task task, bool removeThread = false) {
            Log.Method();
            lock (currentTasks) {

                // Taking the worker out of the list does not stop it; Shutdown and Abort simply no
                // longer see that thread.
                if (removeThread) {
                    lock (threadLocker) {
                        threads.Remove(task.Worker);
                        Log.ReleaseVerbose("removed thread with id {0}", task.Worker.ManagedThreadId);
                    }
                }

                currentTasks.Remove(task);
                interruptedTasks.Add(task);
            }
            // Called after the lock is released, so the task's own interrupt handling runs without
            // holding currentTasks.
            task.Interrupt();
        }

        /// <summary>
        /// get new tasks and execute
        /// </summary>
        private void Loop() {
            ExceptionUtils.DoCatched(() => {
                Log.Method();
            }, false);

            Task currentTask = null;
            try {
                while (interrupted == false) {
                    // The half-second pause before each poll limits how often idle workers lock
                    // the queues and how long they take to notice Shutdown.
                    Thread.Sleep(500);
                    currentTask = GetTask();

                    if (currentTask != null) {
                        // Holding the task's monitor across execute and finish makes anyone else
                        // who locks the same task object wait.
                        lock (currentTask) {
                            Log.Verbose("Dequeued task {0}", currentTask);
                            // Execute rethrows thread abort and interrupt so they end the loop
                            // here; other task failures are logged inside Execute and the worker
                            // moves on to the next task.
                            Execute(currentTask);
                            Finish(currentTask);
                        }
                    }
                }
            } catch (BadImageFormatException) {
                // ignore
            } catch (MultiThreadAccessException) {
                // ignore
            } catch (ThreadStateException) {
                // ignore
            } catch (ThreadStartException) {
                // ignore
            } catch (ThreadInterruptedException) {
                Log.ReleaseVerbose("{0} with {1} interrupted successfully", name, currentTask);
                // ignore
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
                // ignore
            } catch (Exception e) {
                Log.Wtf(e);
            }

            // currentTask still holds the last task taken, finished or not; Finish does nothing
            // for a task already removed. The worker then drops itself from the thread list under
            // threadLocker.
            try {
                if (currentTask != null) {
                    Finish(currentTask);
                }
                lock (threadLocker) {
                    threads.Remove(Thread.CurrentThread);
                }
            } catch (BadImageFormatException) {
                // ignore
            } catch (MultiThreadAccessException) {
                // ignore
            } catch (ThreadStateException) {
                // ignore
            } catch (ThreadStartException) {
                // ignore
            } catch (ThreadInterruptedException) {
                Log.ReleaseVerbose("{0} with {1} interrupted successfully", name, currentTask);
                // ignore
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
                // ignore
            } catch (Exception e) {
                Log.Wtf(e);
            }

            Log.Verbose("Loop() finished");
        }

        /// <summary>
        /// return a new task
        /// </summary>
        private Task GetTask() {
            lock (tasks) {
                lock (currentTasks) {
                    // Pending tasks are grouped by Group, and the groups are ordered by their
                    // running count from groupedRunning. OrderBy is stable, so ties keep the order
                    // in which groups first appear in the queue. Example: A has two running and B
                    // none, with queue A1, B1, A2: group B comes first and B1 is returned.
                    if (tasks.Count > 0) {
                        try {
                            var groupedRunning = currentTasks.GroupBy(t => t.Group).Select(g => g).ToDictionary(k => k.Key, v => v.Count());
                            var groupedPending = tasks.GroupBy(t => t.Group).Select(g => g).OrderBy(l => groupedRunning.Get(l.Key, 0)).Select(t => t.ToList());

                            foreach (var group in groupedPending) {
                                if (group.Count > 0) {
                                    var taskToStart = group.First();
                                    tasks.Remove(taskToStart);
                                    return taskToStart;
                                }
                            }
                        } catch { }

                        // Any failure while grouping is swallowed and yields null, so the worker
                        // just polls again.
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// starts task
        /// </summary>
        /// <param name="task"></param>
        private void Execute(Task task) {
            // A task already bound to a worker is not run again; Loop still calls Finish on it.
            if (task.Worker != null) {
                return;
            }
            // Worker is set before the task becomes visible in currentTasks; Interrupt(Task, bool)
            // uses it to find the thread to remove.
            task.SetWorker(Thread.CurrentThread);

            lock (currentTasks) {
                currentTasks.Add(task);
            }

            try {
                Log.Verbose("Starting task {0}", task);
                Common.Profiler.ReturnInfo<int> info = Common.Profiler.Profile(task.Start);
                Log.ReleaseVerbose("Finished task {0} with {1} in {2} ms", task, info.ReturnValue, info.Time.Milliseconds);
            } catch (ThreadAbortException) {
                throw;
            } catch (ThreadInterruptedException) {
                throw;
            } catch (Exception e) {
                Log.Error("Could not execute {0}", task);
                Log.Error(e);
            }
        }

        /// <summary>
        /// finish task
        /// </summary>
        /// <param name="task"></param>
        private void Finish(Task task) {
            // Separate locks are used: a task interrupted earlier sits in interruptedTasks instead
            // of currentTasks, so removing it from both clears it whichever path it took.
            lock (currentTasks) {
                currentTasks.Remove(task);
            }

            lock (interruptedTasks) {
                interruptedTasks.Remove(task);
            }
        }

        /// <summary>
        /// Opens a database connection with a UnicornLogin for the duration of the add; the result
        /// leaves the callback through the captured variable.
        /// </summary>
        public bool AddTask(Task task) {
            bool success = default(bool);
            DatabaseConnector.DoWith(unicorn => {
                success = AddTask(unicorn, task);
            }, new Common.Database.Unicorn.UnicornLogin());
            return success;
        }

        public bool AddTask(DatabaseConnector unicorn, Task task) {
            // After Shutdown no task is accepted.
            if (interrupted) {
                return false;
            }

            Log.Method(task);

            lock (tasks) {
                lock (currentTasks) {
                    // The duplicate check looks only at the pending queue, so a task equal to one
                    // that is already running can be queued again.
                    if (Contains(task)) {
                        Log.Verbose("Task {0} allready in queue", task);
                        return false;
                    } else {
                        tasks.Add(task);
                        // The task is saved with status Added under this executor's name while
                        // both queue locks are held.
                        task.Save(unicorn, name, "Added");
                        ExceptionUtils.DoCatched(() => {
                            task.AddTime = DateTime.Now;
                        }, false);

                        // Resource-control tasks are queued without the log line.
                        if ((task is TaskResourcesControl) == false) {
                            Log.Verbose("Added Task {0}", task);
                        }

                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a value indicating whether the task object is contained in the queue
        /// </summary>
        /// <param name="task"></param>
        public bool Contains(Task task) {
            // Takes no lock itself; AddTask calls it while holding both queue locks.
            return tasks.Contains(task);
        }

        /// <summary>
        /// Returns a value indicating whether an article sync task for the shop and sync type is contained in the queue or is actually running
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="syncType"></param>
        public bool Contains(Common.Database.Unicorn.UShop shop, SyncType syncType) {
            lock (tasks) {
                lock (currentTasks) {
                    // Checks pending tasks first and then running ones, matching only article sync
                    // tasks by Shop equality and SyncType.
                    return tasks.ToList().OfType<TaskSyncArtikel>().ToList().Exists(task => task.Shop.Equals(shop) && task.SyncType == syncType)
                        || currentTasks.OfType<TaskSyncArtikel>().ToList().Exists(task => task.Shop.Equals(shop) && task.SyncType == syncType);
                }
            }
        }

        /// <summary>
        /// generates a monitor for inactive tasks running under this executor and interrupts them
        /// </summary>
        private void GenerateThreadMonitorActivity() {
            try {
                // The thread only creates and starts the timer; the Elapsed handler then runs on
                // timer callbacks, each taking locker so overlapping ticks do not check the
                // database at the same time.
                threadMonitorActivity = new Thread(() => {
                    Log.Info("Started monitoring");

                    var locker = new object();
                    var monitorActivityTimer = new System.Timers.Timer(MonitorIntervallMinutes * 60 * 1000);
                    monitorActivityTimer.AutoReset = true;

                    monitorActivityTimer.Elapsed += new ElapsedEventHandler((sender, args) => {
                        try {
                            lock (locker) {
                                DatabaseConnector.DoWith((unicorn) => {
                                    try {
                                        // Fetches task records with status Working whose sync type
                                        // is one of the four lazy or quick types.
                                        var tasksRunningInDb = unicorn.Select<Common.Database.Unicorn.UTask>()
                                            .Where(Common.Database.Unicorn.UTask.Columns.Status, "Working")
                                            .WhereOr(Common.Database.Unicorn.UTask.Columns.SyncType, SyncType.LazyAdd.ToString(), SyncType.LazyRest.ToString(), SyncType.QuickDelete.ToString(), SyncType.QuickRest.ToString())
                                            .Execute();

                                        foreach (var dbTask in tasksRunningInDb) {
                                            // A record counts as inactive when its LastUpdate is
                                            // older than five intervals; with 5 minutes, that is
                                            // anything last updated more than 25 minutes ago.
                                            // Records without a LastUpdate are ignored.
                                            if (dbTask.LastUpdate != null && dbTask.LastUpdate < DateTime.Now.AddMinutes(-5 * MonitorIntervallMinutes)) {
                                                Log.Warning("Found inactive Task (ID: {0})", dbTask.Id);

                                                lock (currentTasks) {
                                                    // Only tasks this executor is running are handled;
                                                    // inactive records of other executors are only
                                                    // logged.
                                                    Task task = currentTasks.Find(t => t.Id == dbTask.Id);
                                                    if (task != null) {
                                                        // Each step is wrapped separately so a failure in
                                                        // one still lets the next run. Interrupt also
                                                        // removes the task's worker from the thread list
                                                        // before Finish clears the task.
                                                        ExceptionUtils.DoCatched(() => { task.DestroyInactiveTask(MonitorIntervallMinutes); }, false);
                                                        ExceptionUtils.DoCatched(() => { Interrupt(task, true); }, false);
                                                        ExceptionUtils.DoCatched(() => { Finish(task); }, false);
                                                    }
                                                }
                                            }
                                        }
                                    } catch (Exception e) {
                                        Log.Warning(e);
                                    }
                                }, new Common.Database.Unicorn.UnicornLogin());
                            }
                        } catch (Exception e) {
                            Log.Warning(e);
                        }

                        var timer = (System.Timers.Timer)sender;
                        // After Shutdown the next tick still runs the check once, then stops and
                        // disposes its timer.
                        if (interrupted) {
                            threadMonitorActivity.Abort();
                            ExceptionUtils.DoCatched(() => { timer.Stop(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Close(); }, false);
                            ExceptionUtils.DoCatched(() => { timer.Dispose(); }, false);
                        }
                    });

                    monitorActivityTimer.Start();
                });


            } catch (ThreadAbortException) {
                Thread.ResetAbort();
            } catch (Exception e) {
                Log.Warning("Could not generate monitor thread");
                Log.Warning(e);
            }
        }
    }
}
