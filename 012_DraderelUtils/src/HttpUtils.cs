/*
 * Sends HTTP GET and POST requests and returns the response text, plus a retry loop that hands
 * each raw POST body to an IResponseReader. Each full overload first writes process-wide
 * ServicePointManager state: the certificate validation callback and, for a matching level, the
 * allowed protocols. These settings persist for every later request in the process. The shorter
 * overloads only fill in defaults and forward to those full ones. GETs go through WebClient, while
 * POSTs build an HttpWebRequest whose proxy comes from ProxyUtils.DefaultProxy and whose timeouts
 * and service point settings come from ApiRequest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Draderel.Utils
{
    public static class HttpUtils
    {
        #region --- GET ---

        /// <summary>
        /// The five-argument call binds to the full overload, because a bool cannot fill the
        /// SecurityProtocolLevel parameter of the other one. It uses Encoding.Default, does not
        /// rethrow 401 responses and leaves the protocols unchanged.
        /// </summary>
        public static string Get(string uri, Dictionary<string, string> header, bool validateSslCert = false)
        {
            return HttpUtils.Get(uri, Encoding.Default, header, false, validateSslCert);
        }

        public static string Get(string uri, bool validateSslCert = false)
        {
            return HttpUtils.Get(uri, Encoding.Default, new Dictionary<string, string>(), false, validateSslCert);
        }

        /// <summary>
        /// Extension form, so a URI string can call uri.Get(encoding) directly.
        /// </summary>
        public static string Get(this string uri, Encoding encoding, bool validateSslCert = false)
        {
            return HttpUtils.Get(uri, encoding, new Dictionary<string, string>(), false, validateSslCert);
        }

        /// <summary>
        /// Always passes false for certificate validation, which clears any validation callback
        /// installed by earlier calls.
        /// </summary>
        public static string Get(string uri, Encoding encoding, Dictionary<string, string> headerDictionary, bool throwUnauthorized = false, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            return HttpUtils.Get(uri, encoding, headerDictionary, throwUnauthorized, false, securityProtocolLevel);
        }

        /// <summary>
        /// Returns the body decoded with the given encoding. It returns null when a 401 or 404
        /// response is absorbed, when OpenRead yields no stream, or when the WebException carries
        /// no HTTP response, such as a failed connection.
        /// </summary>
        public static string Get(string uri, Encoding encoding, Dictionary<string, string> headerDictionary, bool throwUnauthorized, bool validateSslCert, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            string output = null;

            // ssl certificate validation
            if (validateSslCert)
            {
                // The callback is global to the process and accepts a certificate only when no
                // SslPolicyErrors were reported.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None); };
            }
            else
            {
                // Null returns all later requests in the process to the framework's default
                // certificate check.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
            }

            // modify security protocol
            switch (securityProtocolLevel)
            {
                // Unknown, or any level matching no case, leaves the process with whatever
                // protocols were set before.
                case SecurityProtocolLevel.AllTls: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12; break;
                case SecurityProtocolLevel.Tls: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls; break;
                case SecurityProtocolLevel.Tls11: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11; break;
                case SecurityProtocolLevel.Tls12: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12; break;
                case SecurityProtocolLevel.Ssl3: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3; break;
                case SecurityProtocolLevel.All: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12; break;
            }

            // open request
            using (WebClient webClient = new WebClient())
            {
                // encoding
                webClient.Encoding = encoding;
                // proxy
                webClient.Proxy = ProxyUtils.DefaultProxy;

                // add header
                foreach (KeyValuePair<string, string> pair in headerDictionary)
                {
                    webClient.Headers.Add(pair.Key, pair.Value);
                }

                // try
                try
                {
                    // read
                    Stream stream = webClient.OpenRead(uri);
                    // read
                    if (stream != null)
                        output = new System.IO.StreamReader(stream, encoding).ReadToEnd();
                }
                // catch web exception
                catch (WebException ex)
                {
                    // get response
                    HttpWebResponse response = (ex.Response as HttpWebResponse);
                    // validate response not null
                    if (response != null)
                    {
                        // throw unauthorized
                        if (throwUnauthorized)
                            // rethrow
                            throw;

                        // note: ignore HttpStatusCode::NotFound
                        switch (response.StatusCode)
                        {
                            // With throwUnauthorized set, every HTTP error response was already
                            // rethrown above. Otherwise only 401 and 404 are absorbed here,
                            // closing the response and returning null.
                            case HttpStatusCode.Unauthorized:
                            case HttpStatusCode.NotFound:
                                response.Close();
                                break;

                            // Any other status propagates the original WebException to the caller.
                            default:
                                // rethrow
                                throw;
                        }
                    }
                }
            }

            // return
            return output;
        }

        #endregion

        #region --- POST ---

        /// <summary>
        /// Repeats the form POST until the reader stops asking. Read returning true re-sends the
        /// same request, and an exception goes to Error, whose true also re-sends; false from
        /// either ends the loop. One T instance sees every attempt, uShop is only passed through to
        /// Read, and the loop sets no attempt limit of its own.
        /// </summary>
        public static T Post<T>(object uShop, string url, Dictionary<string, object> parameters, Func<dynamic, string> serializer) where T : IResponseReader, new()
        {
            // init response
            T response = new T();

            // retry
            while (true)
            {
                // try
                try
                {
                    // init rest body
                    string restBody = Post(url, parameters, serializer);

                    // try read
                    if (response.Read(url, restBody, uShop))
                        // continue
                        continue;

                    // exit
                    break;
                }

                // catch web exception
                catch (Exception ex)
                {
                    // try handle
                    if (response.Error(url, ex))
                        // continue
                        continue;

                    // exit
                    break;
                }
            }

            // return
            return response;
        }

        /// <summary>
        /// Encoding.Default binds to the overload taking a SecurityProtocolLevel, which then adds
        /// certificate validation off.
        /// </summary>
        public static string Post(string url, Dictionary<string, object> parameters, Func<dynamic, string> serializer)
        {
            return HttpUtils.Post(url, parameters, serializer, Encoding.Default);
        }

        /// <summary>
        /// The named argument selects the full overload with the default Unknown protocol level.
        /// </summary>
        public static string Post(string url, Dictionary<string, object> parameters, Func<dynamic, string> serializer, bool validateSslCert)
        {
            return HttpUtils.Post(url, parameters, serializer, Encoding.Default, validateSslCert: validateSslCert);
        }

        public static string Post(string url, Dictionary<string, object> parameters, Func<dynamic, string> serializer, Encoding encoding, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            return HttpUtils.Post(url, parameters, serializer, encoding, false, securityProtocolLevel);
        }

        /// <summary>
        /// Sends parameters as a form-encoded body and returns the response text. Any exception,
        /// including the WebException raised for HTTP error statuses, propagates after the finally
        /// block releases the streams and response.
        /// </summary>
        public static string Post(string url, Dictionary<string, object> parameters, Func<dynamic, string> serializer, Encoding encoding, bool validateSslCert, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            // ssl certificate validation
            if (validateSslCert)
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None); };
            }
            else
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
            }

            // modify security protocol
            switch (securityProtocolLevel)
            {
                case SecurityProtocolLevel.AllTls: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12; break;
                case SecurityProtocolLevel.Tls: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls; break;
                case SecurityProtocolLevel.Tls11: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11; break;
                case SecurityProtocolLevel.Tls12: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12; break;
                case SecurityProtocolLevel.Ssl3: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3; break;
                case SecurityProtocolLevel.All: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12; break;
            }

            // query query
            string query = BuildQuery(parameters, serializer);

            // The body bytes are always UTF-8 and ContentLength is taken from them, while only the
            // response is decoded with the encoding argument.
            byte[] data = Encoding.UTF8.GetBytes(query);
            string responseFromServer = string.Empty;
            Stream dataStream = null;
            System.Net.WebResponse response = null;
            HttpWebRequest request = null;
            StreamReader reader = null;
            Stream responseStream = null;

            try
            {
                
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                // Matches the key=value pairs joined with "&" that BuildQuery produces.
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                request.Proxy = ProxyUtils.DefaultProxy;
                // ApiRequest.Timeout serves as request timeout, connection lease timeout and
                // maximum idle time. The ServicePoint values apply to the service point shared by
                // all requests to that host, not only to this one.
                request.Timeout = ApiRequest.Timeout;
                request.ServicePoint.Expect100Continue = ApiRequest.Expect100Continue;
                request.ServicePoint.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
                request.ServicePoint.ConnectionLimit = ApiRequest.ParallelConnectionLimit;
                request.ServicePoint.ConnectionLeaseTimeout = ApiRequest.Timeout;
                request.ServicePoint.MaxIdleTime = ApiRequest.Timeout;
                // dataStream first holds the request stream, which is closed once the body is
                // written. It is then reused for the response stream so the cleanup below covers
                // both.
                dataStream = request.GetRequestStream();
                dataStream.Write(data, 0, data.Length);
                dataStream.Close();
                response = request.GetResponse();
                dataStream = response.GetResponseStream();
                responseFromServer = new StreamReader(dataStream, encoding).ReadToEnd();

                // Each lambda captures the local, so setting it to null inside DoCatched clears
                // the variable itself, and the finally block's null checks then skip objects
                // already released here. When an exception leaves the try early, the finally block
                // does the releasing instead.
                if (reader != null) TryUtils.DoCatched(() => reader.Close());
                if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                if (reader != null) TryUtils.DoCatched(() => reader = null);
                // Cleanup the streams and the response

                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream = null);

                if (responseStream != null) TryUtils.DoCatched(() => responseStream.Close());
                if (responseStream != null) TryUtils.DoCatched(() => responseStream.Dispose());
                if (responseStream != null) TryUtils.DoCatched(() => responseStream = null);

                if (request != null) TryUtils.DoCatched(() => request = null);
                if (response != null) TryUtils.DoCatched(() => response.Close());
                if (response != null) TryUtils.DoCatched(() => response = null);
            }
            finally
            {

                if (reader != null) TryUtils.DoCatched(() => reader.Close());
                if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                if (reader != null) TryUtils.DoCatched(() => reader = null);

                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream = null);



                if (request != null) TryUtils.DoCatched(() => request = null);
                if (response != null) TryUtils.DoCatched(() => response.Close());
                if (response != null) TryUtils.DoCatched(() => response = null);


            }
            // return
            return responseFromServer;
        }

        /// <summary>
        /// Serializes parameters to JSON with Newtonsoft.Json and sends them with a Basic
        /// Authorization header. The body is always JSON, and contentType only fills the
        /// Content-Type header.
        /// </summary>
        public static string Post(string url, object parameters, string basicUsername, string basicPassword, Encoding encoding, string contentType = "application/x-www-form-urlencoded", Dictionary<string, string> headerDictionary = null, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown, bool validateSslCert = false)
        {
            // ssl certificate validation
            if (validateSslCert)
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None); };
            }
            else
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
            }

            // modify security protocol
            switch (securityProtocolLevel)
            {
                case SecurityProtocolLevel.AllTls: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12; break;
                case SecurityProtocolLevel.Tls: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls; break;
                case SecurityProtocolLevel.Tls11: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11; break;
                case SecurityProtocolLevel.Tls12: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12; break;
                case SecurityProtocolLevel.Ssl3: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3; break;
                case SecurityProtocolLevel.All: System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12; break;
            }

            // query query
            string query = Newtonsoft.Json.JsonConvert.SerializeObject(parameters);

            byte[] data = Encoding.UTF8.GetBytes(query);
            string responseFromServer = string.Empty;
            Stream dataStream = null;
            System.Net.WebResponse response = null;
            HttpWebRequest request = null;
            StreamReader reader = null;
            Stream responseStream = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                // The credential is "user:password" encoded with Encoding.Default and then Base64,
                // so username "a" and password "b" give "Basic YTpi".
                request.Headers["Authorization"] = "Basic " + System.Convert.ToBase64String(Encoding.Default.GetBytes(basicUsername + ":" + basicPassword));
                if (headerDictionary != null)
                {
                    foreach (KeyValuePair<string, string> headerItem in headerDictionary)
                    {
                        // The indexer replaces existing values, so an Authorization entry here
                        // overrides the Basic header set above.
                        request.Headers[headerItem.Key] = headerItem.Value;
                    }
                }
                

                request.Method = "POST";
                request.ContentType = contentType;
                request.ContentLength = data.Length;
                request.Proxy = ProxyUtils.DefaultProxy;
                request.Timeout = ApiRequest.Timeout;
                request.ServicePoint.Expect100Continue = ApiRequest.Expect100Continue;
                request.ServicePoint.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
                request.ServicePoint.ConnectionLimit = ApiRequest.ParallelConnectionLimit;
                request.ServicePoint.ConnectionLeaseTimeout = ApiRequest.Timeout;
                request.ServicePoint.MaxIdleTime = ApiRequest.Timeout;

                // Only WebException is caught around the exchange; other failures propagate after
                // the cleanup.
                try
                {
                    dataStream = request.GetRequestStream();
                    dataStream.Write(data, 0, data.Length);
                    dataStream.Close();
                    response = request.GetResponse();
                    dataStream = response.GetResponseStream();
                    responseFromServer = new StreamReader(dataStream, encoding).ReadToEnd();
                    response.Close();
                } catch(WebException ex)
                {
                    // HTTP errors do not throw. The result becomes the exception message, then the
                    // error response body if it can be read. When ex.Response is null, the read
                    // fails inside the empty catch and the message stays.
                    responseFromServer = ex.Message;
                    try { using (ex.Response) responseFromServer = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd(); } catch { }
                }

                if (reader != null) TryUtils.DoCatched(() => reader.Close());
                if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                if (reader != null) TryUtils.DoCatched(() => reader = null);
                // Cleanup the streams and the response

                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream = null);

                if (responseStream != null) TryUtils.DoCatched(() => responseStream.Close());
                if (responseStream != null) TryUtils.DoCatched(() => responseStream.Dispose());
                if (responseStream != null) TryUtils.DoCatched(() => responseStream = null);

                if (request != null) TryUtils.DoCatched(() => request = null);
                if (response != null) TryUtils.DoCatched(() => response.Close());
                if (response != null) TryUtils.DoCatched(() => response = null);
            }
            finally
            {

                if (reader != null) TryUtils.DoCatched(() => reader.Close());
                if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                if (reader != null) TryUtils.DoCatched(() => reader = null);

                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream = null);



                if (request != null) TryUtils.DoCatched(() => request = null);
                if (response != null) TryUtils.DoCatched(() => response.Close());


            }

            // Holds the response body, the error body or the exception message, depending on how
            // far the exchange got.
            return responseFromServer;
        }

        /// <summary>
        /// Serializes each value with the supplied function and drops pairs whose result fails
        /// HasContent(false). Keys and serialized values are inserted without any URL escaping, and
        /// the key=value strings are combined by Implode with "&amp;".
        /// </summary>
        public static string BuildQuery(Dictionary<string, object> parameters, Func<dynamic, string> serializer)
        {
            return parameters.Select(pair => new Tuple<string, string>(pair.Key, serializer(pair.Value))).Where(tuple => tuple.Item2.HasContent(false)).Select(tuple => string.Format("{0}={1}", tuple.Item1, tuple.Item2)).ToArray().Implode("&");
        }

        #endregion
    }
}
