using System;
using System.Threading;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Utils;

namespace Draderel.Scheduler.Executor {
    /// <summary>
    /// Base of every task a TaskExecutor runs: Start wraps DoWork in OnCreate/OnDestroy, the UTask row tracks its state.
    /// </summary>
    public abstract class Task {
        private volatile bool interrupted;
        protected string lastExecutor;

        protected Task() {
            // Tasks without a shop are grouped by their type.
            Group = GetType();
        }

        /// <summary>the thread running this task, null while it is queued</summary>
        public Thread Worker { get; private set; }

        /// <summary>the executor prefers the group with the fewest running tasks (the shop for shop tasks)</summary>
        public object Group { get; set; }

        public DateTime AddTime { get; set; }

        /// <summary>id of the UTask row written by Save</summary>
        public long Id { get; protected set; }

        public string TaskIdentifierName { get; set; }

        protected abstract int DoWork();

        public void SetWorker(Thread worker) {
            Worker = worker;
        }

        /// <summary>
        /// Runs the task: OnCreate, status "Working", DoWork; the UTask row is deleted and OnDestroy called in any case.
        /// </summary>
        public int Start() {
            try {
                OnCreate();
                ExceptionUtils.DoCatched(() => DatabaseConnector.DoWithUnicorn(unicorn => Save(unicorn, lastExecutor, "Working")));
                return DoWork();
            } finally {
                ExceptionUtils.DoCatched(DeleteJob, true);
                ExceptionUtils.DoCatched(OnDestroy, true);
                ExceptionUtils.DoCatched(Release, true);
            }
        }

        /// <summary>
        /// Frees what the task holds, after OnDestroy; runs also when a subclass's OnDestroy does not call its base.
        /// </summary>
        protected virtual void Release() {
        }

        /// <summary>
        /// Asks the task to stop; it stops at its next CheckForInterruptFlag.
        /// </summary>
        public void Interrupt() {
            interrupted = true;
        }

        protected void CheckForInterruptFlag() {
            if (interrupted) {
                throw new ThreadInterruptedException(string.Format("Task {0} was interrupted", this));
            }
        }

        /// <summary>
        /// Called by the executor's monitor when the task's row was not updated for a long time: interrupts the task and
        /// wakes its worker if it hangs in a wait.
        /// </summary>
        public virtual void DestroyInactiveTask(int monitorIntervallMinutes) {
            Log.Warning("Destroying inactive task {0} (monitor intervall: {1} min)", this, monitorIntervallMinutes);
            Interrupt();
            if (Worker != null) {
                Worker.Interrupt();
            }
        }

        public virtual void Save(DatabaseConnector unicorn, string executor, string status) {
            try {
                lastExecutor = executor;
                Id = UTask.Save(unicorn, GetType(), executor, status).Id;
            } catch (Exception e) {
                Log.Warning("Could not save task status {0} to database", status);
                Log.Warning(e);
            }
        }

        public virtual void Delete(DatabaseConnector unicorn) {
            try {
                UTask.Delete(unicorn, GetType());
            } catch (Exception e) {
                Log.Warning("Could not delete task from database");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Deletes the UTask row when the task has finished.
        /// </summary>
        public virtual void DeleteJob() {
            DatabaseConnector.DoWithUnicorn(unicorn => Delete(unicorn));
        }

        public virtual void OnCreate() {
        }

        public virtual void OnDestroy() {
        }

        public override string ToString() {
            return TaskIdentifierName ?? GetType().Name;
        }
    }
}
