using System;
using System.Net;
using Draderel.Utils;

namespace Draderel.Common.Upload
{
    /// <summary>
    /// Applies the same proxy, timeout and ServicePoint settings as SendPost to every request. The
    /// cast below requires an HTTP or HTTPS URI.
    /// </summary>
    public class UploadClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var w = base.GetWebRequest(uri);
            w.Proxy = ProxyUtils.DefaultProxy;
            w.Timeout = ApiRequest.Timeout;

            var webRequest = (HttpWebRequest)w;
            webRequest.ServicePoint.Expect100Continue = ApiRequest.Expect100Continue;
            webRequest.ServicePoint.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
            webRequest.ServicePoint.ConnectionLimit = ApiRequest.ParallelConnectionLimit;
            webRequest.ServicePoint.ConnectionLeaseTimeout = ApiRequest.Timeout;
            webRequest.ServicePoint.MaxIdleTime = ApiRequest.Timeout;

            return webRequest;
        }
    }
}
