using System;
using Microsoft.Win32.TaskScheduler;

namespace Draderel.Core.Service
{
    /// <summary>
    /// Windows Task Scheduler jobs through the TaskScheduler package. Off Windows the TaskService
    /// cannot connect and throws; callers catch that.
    /// </summary>
    public static class TaskSchedulerUtils
    {
        public static bool TaskExists(string name)
        {
            using (TaskService taskService = new TaskService())
            {
                return taskService.GetTask(name) != null;
            }
        }

        /// <summary>
        /// Creates (or replaces) the job <paramref name="name"/>: from now on it runs
        /// <paramref name="path"/> every <paramref name="interval"/> as the given user, whether
        /// that user is logged on or not.
        /// </summary>
        public static void SetTask(string path, TimeSpan interval, string user, string password, string name, string description, string arguments)
        {
            using (TaskService taskService = new TaskService())
            {
                TaskDefinition definition = taskService.NewTask();
                definition.RegistrationInfo.Description = description;
                definition.Triggers.Add(new TimeTrigger { StartBoundary = DateTime.Now, Repetition = new RepetitionPattern(interval, TimeSpan.Zero) });
                definition.Actions.Add(new ExecAction(path, arguments, null));
                taskService.RootFolder.RegisterTaskDefinition(name, definition, TaskCreation.CreateOrUpdate, user, password, TaskLogonType.Password);
            }
        }
    }
}
