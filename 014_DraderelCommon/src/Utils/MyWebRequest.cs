using System;
using System.IO;
using System.Net;
using System.Text;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Utils
{
    /// <summary>
    /// One form-encoded HTTP request: the data goes into the body for POST/PUT and into the query string otherwise.
    /// </summary>
    public class MyWebRequest
    {
        private readonly WebRequest request;
        private readonly byte[] body;

        public MyWebRequest(string url, string method, string data)
        {
            bool hasBody = method == "POST" || method == "PUT";
            if (!hasBody && data.HasContent())
                url += (url.Contains("?") ? "&" : "?") + data.TrimStart('&');

            request = WebRequest.Create(url);
            request.Method = method;
            if (ProxyUtils.DefaultProxy != null)
                request.Proxy = ProxyUtils.DefaultProxy;

            if (hasBody)
            {
                body = Encoding.UTF8.GetBytes(data ?? string.Empty);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
            }
        }

        /// <summary>
        /// Sends the request and returns the body of the answer; an error answer's body when the server sent one, otherwise
        /// (host not reachable) an empty string.
        /// </summary>
        public string GetResponse()
        {
            try
            {
                if (body != null)
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                using (WebResponse response = request.GetResponse())
                    return Read(response);
            }
            catch (WebException ex)
            {
                Log.Warning(ex);
                return ex.Response != null ? Read(ex.Response) : string.Empty;
            }
        }

        private static string Read(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                return reader.ReadToEnd();
        }
    }
}
