/*
 * Holds a process-check callback exposed as onCheckProcess and does no work of its own when run.
 */
using System;
using Draderel.Common;
using Draderel.Common.Utils;

namespace Draderel.Scheduler.Tasks
{
    public class TaskResourcesControl : Executor.Task
    {
        public Action<bool> onCheckProcess { get; set; }

        public TaskResourcesControl( Action<bool> onCheckProcess )
        {
            this.onCheckProcess = onCheckProcess;
            ExceptionUtils.DoCatched( () => TaskIdentifierName = "TaskResourcesControl" );
        }

        /// <summary>
        /// Returns 0 without calling onCheckProcess.
        /// </summary>
        protected override int DoWork()
        {
            return 0;
        }
    }
}
