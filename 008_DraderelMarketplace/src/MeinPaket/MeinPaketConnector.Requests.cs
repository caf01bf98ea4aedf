/*
 * Sends XML requests to the marketplace's sync or async endpoint and turns the replies into typed
 * responses. SetStorno and the two error handlers build requests or article tasks and pass them
 * on: ExecuteSyncTask skips empty requests, ExecuteSync and ExecuteAsync pick the endpoint URL,
 * and Execute serializes, posts, reads and deserializes. For upload requests, Execute first uses
 * the shop's stored settings to count uploads against a quota, refreshing the quota from the
 * server as the count nears it, and saves these counters before the HTTP call. Failures after the
 * request body is written are logged and return a new empty T, except 401/403 when the caller asks
 * for them.
 */
using Draderel.Common.Interface;
using Draderel.Common.Settings.Access;
using Draderel.Marketplace.MeinPaket.Comunication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using LogLevel = Draderel.Common.Logging.Log.LogLevel;

namespace Draderel.Marketplace.MeinPaket
{
    /// <summary>
    /// Marketplace connector for MeinPaket.de SubDomain
    /// </summary>
    /// <seealso cref="BatchMarketplaceConnector" />
    public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Sets the storno.
        /// </summary>
        /// <param name="infos">The information.</param>
        public override void SetStorno(List<ResultTask<Storno>> infos)
        {
            // Builds one notification request from all the cancellation tasks, then sends it
            // through the sync endpoint and stores the result; if the request reports no content,
            // nothing is sent.
            NotificationRequest request = new NotificationRequest(this.access);
            request.Add(infos);

            ExecuteSyncTask(request, true);
        }

        /// <summary>
        /// Executes the synchronize task.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request">The request.</param>
        /// <param name="storeResultInDb">if set to <c>true</c> [store result in database].</param>
        private void ExecuteSyncTask<T>(IRequest<T> request, bool storeResultInDb = true) where T : class, new()
        {
            // Requests without content never reach the network, so Handle is not called for them
            // either.
            if (request.HasContent())
            {
                // ExecuteSync is called with throwUnauthorized left false, so a 401/403 is logged
                // and Handle then receives an empty new T() instead of an exception.
                T response = ExecuteSync<T>(request);

                if (storeResultInDb)
                {
                    request.Handle(response, this.Shop);
                }
            }
        }

        /// <summary>
        /// Executes the specified request.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request">The request.</param>
        /// <param name="throwUnauthorized">if set to <c>true</c> [throw unauthorized].</param>
        /// <returns></returns>
        private T ExecuteSync<T>(object request, bool throwUnauthorized = false) where T : class, new()
        {
            // Same pipeline as ExecuteAsync, but it targets syncApiUrl and lets the caller choose
            // whether 401/403 responses are rethrown.
            return Execute<T>(request, this.syncApiUrl, throwUnauthorized);
        }

        /// <summary>
        /// Executes the asynchronous.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private T ExecuteAsync<T>(object request) where T : class, new()
        {
            // The async endpoint never rethrows 401/403; every WebException is logged and a new
            // T() is returned.
            return Execute<T>(request, this.asyncApiUrl, false);
        }

        /// <summary>
        /// Executes the specified request.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request">The request.</param>
        /// <param name="url">The URL.</param>
        /// <param name="throwUnauthorized">if set to <c>true</c> [throw unauthorized].</param>
        /// <returns></returns>
        private T Execute<T>(object request, string url, bool throwUnauthorized = false) where T : class, new()
        {
            // Only UploadRequest goes through quota tracking; the quota query below sends a
            // DataRequest, so it does not re-enter this block.
            if (request is UploadRequest)
            {
                // Settings are loaded again from the database on each upload call, so counters
                // saved by earlier calls for this shop are seen here.
                var settings = SettingsConnector.LoadSettings(this.unicorn, this.Shop, false);
                // While the cooldown is in the future, the upload is refused by throwing before
                // any HTTP traffic; this exception is not caught in this method.
                if (settings.ApiQuotaCooldown > DateTime.Now)
                {
                    throw new ThreadInterruptedException("Upload quota limit exceeded");
                }

                // Once the restore time has passed, counters go back to zero and the restore time
                // is cleared. With a free quota of 0, the next check (0 >= -100) is true, so the
                // quota is queried again at once.
                if (settings.ApiQuotaRestore != null && settings.ApiQuotaRestore <= DateTime.Now)
                {
                    settings.ApiUploadRequestCount = 0;
                    settings.ApiUploadRequestFreeQuota = 0;
                    settings.ApiQuotaRestore = null;

                    SettingsConnector.SaveSettings(this.unicorn, this.GetType().Name, this.Shop, settings, false);
                }

                // The post-increment compares the old count. Example: free quota 40000 and count
                // 39899 gives 39899 >= 39900, which is false; the count is saved as 39900, and the
                // next upload triggers a quota query.
                if (settings.ApiUploadRequestCount++ >= settings.ApiUploadRequestFreeQuota - 100)
                {
                    // A quota query is sent through the sync endpoint; because throwUnauthorized
                    // is false, a failure yields an empty DataResponse instead of an exception.
                    var quotaRequest = ExecuteSync<DataResponse>(new DataRequest
                    {
                        Header = new Header(this.access),
                        QuotaRequest = new QuotaRequest()
                    }, false).GetUploadQuota();

                    // If the server reports no quota, 40000 is assumed. Because the comparison
                    // with a null quota is false, that case also resets the count.
                    settings.ApiUploadRequestFreeQuota = quotaRequest ?? 40000;

                    // A reported quota under 100 sets both restore and cooldown four hours ahead
                    // and leaves the count as it is. Any quota of 100 or more restarts counting
                    // from zero.
                    if (quotaRequest < 100)
                    {
                        settings.ApiQuotaRestore = DateTime.Now.AddHours(4);
                        settings.ApiQuotaCooldown = DateTime.Now.AddHours(4);
                    }
                    else
                    {
                        settings.ApiUploadRequestCount = 0;
                    }
                }

                // Settings are saved on every upload call, so the incremented count survives even
                // if the HTTP call below fails.
                SettingsConnector.SaveSettings(this.unicorn, this.GetType().Name, this.Shop, settings, false);
            }

            // These ServicePointManager settings are process-wide and also affect other
            // connections created later in the process.
            ServicePointManager.Expect100Continue = ApiRequest.Expect100Continue;
            ServicePointManager.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
            ServicePointManager.DefaultConnectionLimit = ApiRequest.ParallelConnectionLimit;
            String responseInXml = string.Empty;
            Stream dataStream = null;
            WebResponse response = null;
            HttpWebRequest webRequest = null;
            StreamReader reader = null;
            Stream responseStream = null;

            string serializedRequest = string.Empty;

            try
            {
                // Errors from serializing, creating the request or writing the body occur outside
                // the inner try, so they propagate to the caller after the finally block runs.
                serializedRequest = XmlUtils.Serialize(request);

                webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                webRequest.Proxy = ProxyUtils.DefaultProxy;
                webRequest.Timeout = ApiRequest.Timeout;
                webRequest.ServicePoint.Expect100Continue = ApiRequest.Expect100Continue;
                webRequest.ServicePoint.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
                webRequest.ServicePoint.ConnectionLimit = ApiRequest.ParallelConnectionLimit;
                webRequest.ServicePoint.ConnectionLeaseTimeout = ApiRequest.Timeout;
                webRequest.ServicePoint.MaxIdleTime = ApiRequest.Timeout;
                webRequest.ContentType = "text/xml; charset=UTF-8";

                // ContentLength comes from the UTF-8 byte count, not the string length, so
                // multi-byte characters are counted correctly. HttpWebRequest needs it set before
                // GetRequestStream.
                byte[] byteArray = Encoding.UTF8.GetBytes(serializedRequest);
                webRequest.ContentLength = byteArray.Length;

                dataStream = webRequest.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();

                responseInXml = "";

                // Only failures from this point on are caught, including a deserialization error
                // at the return below, which is logged and ends in new T().
                try
                {
                    response = webRequest.GetResponse();
                    dataStream = response.GetResponseStream();
                    if (dataStream != null)
                    {
                        reader = new StreamReader(dataStream);
                        responseInXml = reader.ReadToEnd();

                        reader.Close();

                        // Each release step runs through its own DoCatched call, so a failing
                        // Close does not skip the later steps. Setting a captured local to null
                        // makes the null checks in the finally block skip objects already
                        // released.
                        if (reader != null) ExceptionUtils.DoCatched(() => reader.Close(), false, LogLevel.Exception);
                        if (reader != null) ExceptionUtils.DoCatched(() => reader.Dispose(), false, LogLevel.Exception);
                        if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, LogLevel.Exception);

                        if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Close(), false, LogLevel.Exception);
                        if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Dispose(), false, LogLevel.Exception);
                        if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, LogLevel.Exception);

                        if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Close(), false, LogLevel.Exception);
                        if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Dispose(), false, LogLevel.Exception);
                        if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, false, LogLevel.Exception);

                        if (webRequest != null) ExceptionUtils.DoCatched(() => webRequest = null, false, LogLevel.Exception);

                        if (response != null) ExceptionUtils.DoCatched(() => response.Close(), false, LogLevel.Exception);
                        if (response != null) ExceptionUtils.DoCatched(() => response = null, false, LogLevel.Exception);

                        // The finally block still runs after this return, but it finds the nulled
                        // locals and does nothing for them.
                        return XmlUtils.Deserialize<T>(responseInXml);
                    }
                    else
                    {
                        Log.Verbose("webRequest.GetResponse().GetResponseStream() WAS NULL!");
                    }

                    // Reached only when the response had no stream; the response is closed and the
                    // method falls through to return new T().
                    ExceptionUtils.DoCatched(() => response.Close(), false, LogLevel.Exception);
                    ExceptionUtils.DoCatched(() => response = null, false, LogLevel.Exception);
                }
                catch (WebException e)
                {
                    // Only when the caller asked for it, and only for 401 or 403, is the exception
                    // rethrown; every other HTTP error is logged and swallowed.
                    if (throwUnauthorized && e.Response is HttpWebResponse)
                    {
                        HttpStatusCode status = ((HttpWebResponse)e.Response).StatusCode;
                        if (status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden)
                        {
                            throw;
                        }
                    }

                    Log.Warning("Error on sending request\n" + e.Message, Shop);
                    Log.Warning(e, Shop);

                    // The error response is closed so that its connection is released.
                    if (e.Response != null) ExceptionUtils.DoCatched(() => e.Response.Close(), false, LogLevel.Exception);
                }
                catch (Exception e)
                {
                    Log.Warning("Error on sending request\n" + e.Message, Shop);
                    Log.Warning(e, Shop);
                }

                // Runs after either catch block to release whatever the failed attempt left open.
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Close(), false, LogLevel.Exception);
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Dispose(), false, LogLevel.Exception);
                if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, LogLevel.Exception);

                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Close(), false, LogLevel.Exception);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Dispose(), false, LogLevel.Exception);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, LogLevel.Exception);

                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Close(), false, LogLevel.Exception);
                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Dispose(), false, LogLevel.Exception);
                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, false, LogLevel.Exception);

                if (webRequest != null) ExceptionUtils.DoCatched(() => webRequest = null, false, LogLevel.Exception);

                if (response != null) ExceptionUtils.DoCatched(() => response.Close(), false, LogLevel.Exception);
                if (response != null) ExceptionUtils.DoCatched(() => response = null, false, LogLevel.Exception);
            }
            finally
            {
                // Runs on every exit, including the rethrow at 213 and exceptions from before the
                // inner try.
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Close(), false, LogLevel.Exception);
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Dispose(), false, LogLevel.Exception);
                if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, LogLevel.Exception);

                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Close(), false, LogLevel.Exception);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Dispose(), false, LogLevel.Exception);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, LogLevel.Exception);

                if (webRequest != null) ExceptionUtils.DoCatched(() => webRequest = null, false, LogLevel.Exception);

                if (response != null) ExceptionUtils.DoCatched(() => response.Close(), false, LogLevel.Exception);
                if (response != null) ExceptionUtils.DoCatched(() => response = null, false, LogLevel.Exception);
            }

            // These verbose logs run only on paths that did not return a deserialized result,
            // recording the request and whatever was read.
            Log.Verbose("\n\n" + serializedRequest + "\n\n");
            Log.Verbose(responseInXml + "\n\n");

            return new T();
        }

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <param name="artikel">The artikel.</param>
        /// <param name="errorCode">The error code.</param>
        /// <returns></returns>
        public override bool HandleError(Artikel artikel, long errorCode)
        {
            // Only error code 15021 gets special handling; every other code returns true.
            if (errorCode == 15021)
            {
                try
                {
                    List<ResultTask<Artikel>> tasks = new List<ResultTask<Artikel>>();
                    // The first callback deletes the local article record, recreates it and marks
                    // it modified; the error callback ignores the error list.
                    tasks.Add(new ResultTask<Artikel>(artikel, success =>
                    {
                        UArtikel.Delete(this.unicorn, this.Shop, artikel);
                        UArtikel.GetOrCreate(this.unicorn, this.Shop, artikel);
                        UArtikel.SetArtikelMod(this.unicorn, this.Shop, artikel);
                    },
                        (List<ItemError> error) => { }
                    ));

                    // The delete is requested with true as its second argument; false is returned
                    // only if the call completes without throwing.
                    DeleteArtikel(tasks, true);
                    return false;
                }
                catch
                {
                    // ignored
                }
            }

            // Also reached when building or sending the delete throws, because the catch swallows
            // the exception.
            return true;
        }

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <param name="vako">The vako.</param>
        /// <param name="errorCode">The error code.</param>
        /// <returns></returns>
        public override bool HandleError(VakoArtikel vako, long errorCode)
        {
            // Same handling as the Artikel overload, but it acts on the variant's parent article,
            // not on the variant itself.
            if (errorCode == 15021)
            {
                try
                {
                    List<ResultTask<Artikel>> tasks = new List<ResultTask<Artikel>>();
                    // A null vako fails here, inside the try, so the method returns true.
                    tasks.Add(new ResultTask<Artikel>(vako.Parent, success =>
                    {
                        UArtikel.Delete(this.unicorn, this.Shop, vako.Parent);
                        UArtikel.GetOrCreate(this.unicorn, this.Shop, vako.Parent);
                        UArtikel.SetArtikelMod(this.unicorn, this.Shop, vako.Parent);
                    },
                        (List<ItemError> error) => { }
                    ));

                    DeleteArtikel(tasks, true);
                    return false;
                }
                catch
                {
                    // ignored
                }
            }

            // Returned for other error codes and for any exception swallowed above.
            return true;
        }
    }
}
