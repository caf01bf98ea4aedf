using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using Draderel.Common.Logging;
using Newtonsoft.Json;

namespace Draderel.Common.Upload
{
    /// <summary>
    /// Sends one batch of log entries to the portal service, the same way PortalUploadTask sends
    /// portal ids; results go only through the success and error callbacks.
    /// </summary>
    public class LogUploadTask
    {
        private const string host = "https://portal.portalservice.example";
        private const string script = "api.php";
        private const string eos = "|||ENDOFRESPONSE";

        /// <summary>
        /// Runs synchronously on the calling thread. The batch counts as stored only when the answer
        /// holds "check=true"; anything else, or a failed request, goes to onError.
        /// </summary>
        public static void Sync(List<LogUploadBatchEntity> batch, string kdnr, Action<string> onSuccess, Action<Exception> onError)
        {
            try
            {
                string response;
                using (var client = new UploadClient())
                {
                    var values = new NameValueCollection
                    {
                        { "action", "setLogs" },
                        { "kdnr", kdnr },
                        { "data", JsonConvert.SerializeObject(batch) }
                    };
                    response = Encoding.UTF8.GetString(client.UploadValues(string.Format("{0}/{1}", host, script), "POST", values)).Replace(eos, string.Empty);
                }

                if (Array.Exists(response.Split('&'), parameter => parameter == "check=true"))
                {
                    onSuccess(response);
                }
                else
                {
                    onError(new Exception(response));
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
                onError(e);
            }
        }
    }
}
