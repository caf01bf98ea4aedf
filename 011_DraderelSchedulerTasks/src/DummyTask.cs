/*
 * A scheduler task that does no real work: each run passes Action to Log.Method and returns 0.
 */
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Scheduler.Executor;

// ReSharper disable CheckNamespace
namespace Draderel.Scheduler.Tasks
{
    public class DummyTask : Task
    {
        public string Action { get; set; } = null;

        protected override int DoWork()
        {
            Log.Method(Action);
            return 0;
        }
    }
}
