using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;

namespace Draderel.Common.Upload
{
    /// <summary>
    /// Sends one batch of log entries to the portal service, the same way PortalUploadTask sends
    /// portal ids; results go only through the success and error callbacks.
    /// </summary>
    public class LogUploadTask
    {
        /// <summary>
        /// Runs synchronously on the calling thread. The batch counts as stored only when the answer
        /// holds "check=true"; anything else, or a failed request, goes to onError.
        /// </summary>
        public static void Sync(List<LogUploadBatchEntity> batch, string kdnr, Action<string> onSuccess, Action<Exception> onError)
        {
            PortalUploadTask.Post(new NameValueCollection
            {
                { "action", "setLogs" },
                { "kdnr", kdnr },
                { "data", JsonConvert.SerializeObject(batch) }
            }, onSuccess, onError);
        }
    }
}
