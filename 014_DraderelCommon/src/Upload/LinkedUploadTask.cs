/*
 * Chains upload tasks through NextTask so a runner can move from one node to the next. LinkNodes
 * builds the chain from a list, and Finish marks a node done and returns the node after it. The
 * chain as a whole counts as finished only once its last node is.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Upload
{
    /// <summary>
    /// A node in a singly linked chain of upload tasks; Finish and HandleException return the next
    /// node to run.
    /// </summary>
    public abstract class LinkedUploadTask : IUploadTask, ILifecycle, IDisposable
    {
        private bool finished;

        public LinkedUploadTask NextTask { get; set; }

        /// <summary>
        /// Only the tail's flag is read, so finishing earlier nodes leaves this false; the lookup
        /// walks the whole chain recursively on each read.
        /// </summary>
        public bool Finished => FindLastTask(this).finished;

        private static LinkedUploadTask FindLastTask(LinkedUploadTask linkedUploadTask)
        {
            if (linkedUploadTask.NextTask == null)
            {
                return linkedUploadTask;
            }
            return FindLastTask(linkedUploadTask.NextTask);
        }  

        public virtual void OnCreate()
        {
            
        }

        public virtual void OnDestroy()
        {
            
        }

        public virtual IUploadTask Finish(UShop uShop)
        {
            finished = true;
            return NextTask;
        }

        public virtual IUploadTask HandleException(Exception e)
        {
            return NextTask;
        }

        public abstract bool Write(int bytes);

        public static T LinkNodes<T>(List<T> linkedUploadTasks) where T : LinkedUploadTask
        {
            T startTask = default(T);
            T currentTask = default(T);
            // An empty list returns null, and the last node's NextTask is left as it was.
            if (linkedUploadTasks.Count > 0)
            {
                foreach (T linkedUploadTask in linkedUploadTasks)
                {
                    if (currentTask == null)
                    {
                        startTask = linkedUploadTask;
                        currentTask = linkedUploadTask;
                    }
                    else
                    {
                        // currentTask not empty, so we can set the next task
                        currentTask.NextTask = linkedUploadTask;
                        currentTask = linkedUploadTask;
                    }
                }
            }

            return startTask;
        }

        public virtual void Dispose()
        {
            if (NextTask != null)
            {
                // Disposes the rest of the chain recursively. A failure in any later node is
                // swallowed and leaves NextTask set.
                try
                {
                    NextTask.Dispose();
                    NextTask = null;
                }
                catch
                {
                    
                }
            }
        }
    }
}
