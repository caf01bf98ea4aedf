/*
 * Pairs a task id with the request that started it. It stores the result and raises Success when
 * OnSuccess is called.
 */
using System;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests
{
    public class AsyncTask<TRequest, TResult>
    {
        public string TaskId { get; private set; }

        public TRequest Request { get; private set; }

        /// <summary>
        /// Stays at the default value of TResult until OnSuccess runs.
        /// </summary>
        public TResult Result { get; private set; }

        public event Action Success;

        public AsyncTask(string taskId, TRequest request)
        {
            this.TaskId = taskId;
            this.Request = request;
        }

        public void OnSuccess(TResult result)
        {
            this.Result = result;

            // With no subscribers the event field is null, and calling it would throw.
            if (Success != null)
            {
                Success();
            }
        }
    }
}
