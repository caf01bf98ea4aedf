using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using Draderel.Common.Logging;
using Newtonsoft.Json;

namespace Draderel.Common.Upload
{
    /// <summary>
    /// Sends one batch of EAN/portal category pairs to the portal service; results go only through
    /// the success and error callbacks.
    /// </summary>
    public class PortalUploadTask : LinkedUploadTask
    {
        private const string host = "https://portal.portalservice.example";
        private const string script = "api.php";
        private const string eos = "|||ENDOFRESPONSE";

        private readonly List<PortalUploadBatchEntity> _batch;
        private readonly string _user;
        private readonly Action<string> _onSuccess;
        private readonly Action<Exception> _onError;

        /// <summary>
        /// Work runs synchronously on the calling thread inside OnCreate.
        /// </summary>
        public static void Sync(List<PortalUploadBatchEntity> batch, string user, Action<string> onSuccess, Action<Exception> onError)
        {
            new PortalUploadTask(batch, user, onSuccess, onError).OnCreate();
        }

        private PortalUploadTask(List<PortalUploadBatchEntity> batch, string user, Action<string> onSuccess, Action<Exception> onError)
        {
            _batch = batch;
            _user = user;
            _onSuccess = onSuccess;
            _onError = onError;
        }

        /// <summary>
        /// The answer is key=value pairs joined by '&amp;'; the batch counts as stored only with
        /// "check=true".
        /// </summary>
        private static bool CheckState(string responseString)
        {
            foreach (var parameter in responseString.Split('&'))
            {
                var split = parameter.Split('=');
                if (split.Length >= 2 && split[0] == "check" && split[1] == "true")
                    return true;
            }
            return false;
        }

        public override bool Write(int bytes)
        {
            return false;
        }

        /// <summary>
        /// Posts the licence key and the batch as JSON; a failed request or a refused batch is
        /// reported through onError.
        /// </summary>
        public override void OnCreate()
        {
            Post(new NameValueCollection
            {
                { "action", "setPortalIds" },
                { "licensekey", _user },
                { "data", JsonConvert.SerializeObject(_batch) }
            }, _onSuccess, _onError);
        }

        /// <summary>
        /// Posts the values to the portal service on the calling thread; only an answer holding
        /// "check=true" goes to onSuccess, anything else or a failed request to onError.
        /// </summary>
        internal static void Post(NameValueCollection values, Action<string> onSuccess, Action<Exception> onError)
        {
            try
            {
                string response;
                using (var client = new UploadClient())
                {
                    response = Encoding.UTF8.GetString(client.UploadValues(string.Format("{0}/{1}", host, script), "POST", values)).Replace(eos, string.Empty);
                }

                if (CheckState(response))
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
