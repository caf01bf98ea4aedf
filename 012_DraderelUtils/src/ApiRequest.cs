/*
 * Sends HTTP requests through HttpWebRequest and wraps each outcome in an ApiResponse holding the
 * status code, status text, body and Location header. A request is set up fluently: the With*
 * methods collect URL path placeholders, query parameters, headers, an authenticator callback and
 * a logger, and PreparedUrl, Query and PreparedQueryUrl turn them into the final address each time
 * they are read. Requests without a body go through Request(method, throwUnauthorized, ...), which
 * runs under a static lock and reuses responses from a static ten-second cache keyed on URL,
 * method and headers. Requests with a body go through Request(method, body, ...) and are neither
 * locked nor cached. Both paths write the static connection settings into the process-wide
 * ServicePointManager before sending, and the typed variants pass the response text to a parser to
 * fill ApiResponse<T>.Entity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Draderel.Utils
{
    /// <summary>
    /// Mutable builder: every With* method changes this instance and returns it, so an instance
    /// sent twice uses whatever state it holds at that moment, including parameters added in
    /// between.
    /// </summary>
    public class ApiRequest
    {
        public string Url { get; private set; }
        public string ContentType { get; private set; }
        /// <summary>
        /// Shared by all instances; entries are looked up, added and pruned only inside
        /// lock(cacheLocker) in the bodiless Request.
        /// </summary>
        public static List<ApiRequestCacheObject> cache = new List<ApiRequestCacheObject>();
        /// <summary>
        /// Each cache entry is valid until the time it was stored plus 10 seconds; within that
        /// window an identical bodiless request returns the same ApiResponse object without a
        /// network call.
        /// </summary>
        public static int CacheLifetimeSeconds { get { return 10; } }
        /// <summary>
        /// Held for the whole bodiless request, including the network round trip, so such requests
        /// from different threads run one at a time.
        /// </summary>
        public static object cacheLocker = new object();

        public Encoding Encoding { get; private set; }
        public Dictionary<string, object> QueryParameter { get; private set; }
        public Dictionary<string, object> PathParameter { get; private set; }
        public Dictionary<string, object> Header { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Turns every path, query and header value into text. The default set in the constructor
        /// calls TextUtils.ToString and replaces each space with %20, so "a b" becomes "a%20b". It
        /// runs again on every read of PreparedUrl, Query or the headers.
        /// </summary>
        public Func<object, string> ParameterSerializer { get; set; }

        /// <summary>
        /// Called with this request, the prepared query URL, the method and the body (String.Empty
        /// on the bodiless path) just before sending; headers it adds are still sent, and on the
        /// bodiless path they also become part of the cache key.
        /// </summary>
        public Action<ApiRequest, string, string, string> Authenticator { get; private set; }
        public Action<string> Logger { get; private set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// In milliseconds, so 600000 is ten minutes; used for request.Timeout,
        /// ServicePoint.ConnectionLeaseTimeout and ServicePoint.MaxIdleTime.
        /// </summary>
        public const int TimeoutOriginal = 600000;
        /// <summary>
        /// Static, so a value set through Timeout applies to every instance from then on; while it
        /// is null the getter falls back to TimeoutOriginal.
        /// </summary>
        private static int? timeout = null;
        public static int Timeout
        {
            get { return timeout ?? TimeoutOriginal; }
            set { timeout = value; }
        }
        public const int ParallelConnectionLimitOriginal = 100;
        /// <summary>
        /// Shared like timeout; on each send it is also written into
        /// ServicePointManager.DefaultConnectionLimit, so it reaches requests made by other code
        /// too.
        /// </summary>
        private static int? parallelConnectionLimit = null;
        public static int ParallelConnectionLimit
        {
            get { return parallelConnectionLimit ?? ParallelConnectionLimitOriginal; }
            set { parallelConnectionLimit = value; }
        }
        public const bool UseNagleAlgorithmOriginal = false;
        private static bool? useNagleAlgorithm = null;
        public static bool UseNagleAlgorithm
        {
            get { return useNagleAlgorithm ?? UseNagleAlgorithmOriginal; }
            set { useNagleAlgorithm = value; }
        }
        public const bool Expect100ContinueOriginal = false;
        private static bool? expect100Continue = null;
        public static bool Expect100Continue
        {
            get { return expect100Continue ?? Expect100ContinueOriginal; }
            set { expect100Continue = value; }
        }

        public string PreparedUrl
        {
            get
            {
                // Each PathParameter key is replaced as a literal substring wherever it occurs in
                // Url, one key after another in dictionary order; for example Url "/items/{id}"
                // with key "{id}" and value 7 gives "/items/7".
                var url = Url;
                foreach (var param in PathParameter)
                    url = url.Replace(param.Key, ParameterSerializer(param.Value));
                return url;
            }
        }
        public string Query
        {
            get
            {
                // Serializes each value, drops pairs whose serialized value is empty or only
                // whitespace, and joins the rest as key=value with &. For example {a: 1, b: " "}
                // gives "a=1". Keys are not passed through ParameterSerializer.
                var query = QueryParameter.Select(pair => new Tuple<string, string>(pair.Key, ParameterSerializer(pair.Value)))
                                        .Where(tuple => tuple.Item2.HasContent() && tuple.Item2.Trim().HasContent())
                                        .Select(tuple => String.Format("{0}={1}", tuple.Item1, tuple.Item2))
                                        .ToArray().Implode("&");
                try
                {
                    // Description is kept apart from QueryParameter and appended last, raw,
                    // without ParameterSerializer.
                    if (Description != null && Description.HasContent() && Description.Trim().HasContent())
                        query += "&description=" + Description;
                }
                catch { }
                return query;
            }
        }
        public string PreparedQueryUrl
        {
            // The ? is added only when Query has content, so a request without usable parameters
            // keeps its bare PreparedUrl.
            get { return PreparedUrl + (Query.HasContent() ? "?" + Query : String.Empty); }
        }

        /// <summary>
        /// Null counts as true. Only an explicit false installs a per-request callback that accepts
        /// every server certificate.
        /// </summary>
        public bool? ValidateSslCert { get; set; }

        /// <summary>
        /// The content type is only applied to requests with a body, because the bodiless path
        /// never sets ContentType. The default Authenticator does nothing.
        /// </summary>
        public ApiRequest(string url, string contentType = "application/x-www-form-urlencoded")
        {
            Url = url;
            QueryParameter = new Dictionary<string, object>();
            PathParameter = new Dictionary<string, object>();
            Header = new Dictionary<string, object>();
            WithEncoding(Encoding.UTF8);
            ContentType = contentType;
            Encoding = Encoding.UTF8;
            QueryParameter = new Dictionary<string, object>();
            Header = new Dictionary<string, object>();
            PathParameter = new Dictionary<string, object>();
            ParameterSerializer = s => TextUtils.ToString(s).Replace(" ", "%20");
            Authenticator = (request, requestUrl, method, body) => { };
        }

        public ApiRequest WithSslValidation(bool validateSslCert = true)
        {
            ValidateSslCert = validateSslCert;
            return this;
        }

        public ApiRequest WithContentType(string contentType)
        {
            ContentType = contentType;
            return this;
        }

        public ApiRequest WithEncoding(Encoding encoding)
        {
            Encoding = encoding;
            return this;
        }

        public ApiRequest WithQueryParameter(string key, object value)
        {
            try
            {
                // The key "description" goes to Description instead of QueryParameter, so it
                // always comes last in Query. A null value makes ToString throw; that is swallowed
                // and the null is stored as an ordinary parameter. A null key makes Equals throw,
                // which is also swallowed, and then the dictionary indexer throws
                // ArgumentNullException.
                if (key.Equals("description"))
                {
                    Description = value.ToString();
                    return this;
                }
            }
            catch { }
            // Assigning through the indexer means a repeated key overwrites the earlier value
            // instead of throwing.
            QueryParameter[key] = value;
            return this;
        }
        
        public ApiRequest WithQueryParameters(Dictionary<string, object> parameters)
        {
            foreach (var parameter in parameters)
            {
                // Same routing as WithQueryParameter: a null description value throws inside the
                // try, is swallowed, and falls through into QueryParameter.
                if (parameter.Key.Equals("description"))
                {
                    try
                    {
                        Description = parameter.Value.ToString();
                        continue;
                    }
                    catch { }
                }
                QueryParameter[parameter.Key] = parameter.Value;
            }
            return this;
        }
        
        /// <summary>
        /// Keys are matched as literal text in Url by PreparedUrl, so a key must include any
        /// delimiters written in the URL template.
        /// </summary>
        public ApiRequest WithPathParameter(string key, object value)
        {
            PathParameter[key] = value;
            return this;
        }

        /// <summary>
        /// Values pass through ParameterSerializer when sent, and on the bodiless path each
        /// key=value pair is also part of the cache key.
        /// </summary>
        public ApiRequest WithHeader(string key, object value)
        {
            Header[key] = value;
            return this;
        }

        public ApiRequest WithAuthenticator(Action<ApiRequest, string, string, string> authenticator)
        {
            Authenticator = authenticator;
            return this;
        }

        public ApiRequest WithLogger(Action<string> logger)
        {
            Logger = logger;
            return this;
        }

        /// <summary>
        /// Parses the body with JsonConvert.DeserializeObject&lt;T&gt;; the response may come from
        /// the ten-second cache.
        /// </summary>
        public ApiResponse<T> Get<T>(bool throwUnauthorized = false, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown) { return Request<T>("GET", throwUnauthorized, securityProtocolLevel); }

        /// <summary>
        /// Uses the bodiless, cached path, so a second DELETE to the same URL with the same headers
        /// within ten seconds returns the earlier response without contacting the server.
        /// </summary>
        public ApiResponse Delete(SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown) { return Request("DELETE", false, securityProtocolLevel); }

        public ApiResponse<T> Request<T>(string method, bool throwUnauthorized, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown) { return Request(method, Newtonsoft.Json.JsonConvert.DeserializeObject<T>, throwUnauthorized, securityProtocolLevel); }
        public ApiResponse<T> Request<T>(string method, Func<string, T> parser, bool throwUnauthorized, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            return new ApiResponse<T>(Request(method, throwUnauthorized, securityProtocolLevel), parser);
        }

        /// <summary>
        /// Exceptions thrown while creating or configuring the HttpWebRequest are not caught here
        /// and leave the method, which releases the lock. Failures of GetResponse itself become an
        /// ApiResponse instead.
        /// </summary>
        public ApiResponse Request(string method, bool throwUnauthorized, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            lock (cacheLocker)
            {
                // These assignments are process-wide and affect every later HttpWebRequest in the
                // application, not just this one.
                ServicePointManager.Expect100Continue = Expect100Continue;
                ServicePointManager.UseNagleAlgorithm = UseNagleAlgorithm;
                ServicePointManager.DefaultConnectionLimit = ParallelConnectionLimit;
                // SecurityProtocolLevel.Unknown, or any value without a case, leaves
                // ServicePointManager.SecurityProtocol as earlier calls left it.
                switch (securityProtocolLevel)
                {
                    case SecurityProtocolLevel.AllTls:
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        break;
                    case SecurityProtocolLevel.Tls:
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                        break;
                    case SecurityProtocolLevel.Tls11:
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                        break;
                    case SecurityProtocolLevel.Tls12:
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        break;
                    case SecurityProtocolLevel.Ssl3:
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
                        break;
                    case SecurityProtocolLevel.All:
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        break;
                }
                // Runs before the cache key is built so that headers it adds are included. It runs
                // even when the result then comes from the cache.
                Authenticator(this, PreparedQueryUrl, method, String.Empty);
                var identityHash = PreparedQueryUrl + method;
                identityHash = Header.Aggregate(identityHash, (current, keyValuePair) => current + String.Format("{0}={1}", keyValuePair.Key, ParameterSerializer(keyValuePair.Value)));
                var hash = HashUtils.CalculateMd5Hash(identityHash);
                // Only an entry whose LifeTime is still in the future counts, and the first match
                // is returned as the same shared object.
                if (cache.Any(cacheObject => cacheObject.Hash.Equals(hash) && cacheObject.LifeTime > DateTime.Now))
                    return cache.First(cacheObject => cacheObject.Hash.Equals(hash) && cacheObject.LifeTime > DateTime.Now).ApiResponse;

                // Expired entries are removed only here, just before a network call.
                try { cache.RemoveAll(cacheObject => cacheObject.LifeTime < DateTime.Now); }
                catch { }

                Stream dataStream = null;
                ApiResponse response = null;
                HttpWebRequest request = null;
                StreamReader reader = null;
                Stream responseStream = null;
                try
                {
                    request = (HttpWebRequest)WebRequest.Create(PreparedQueryUrl);
                    if (!(ValidateSslCert ?? true))
                        request.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };
                    request.Method = method;
                    request.Proxy = ProxyUtils.DefaultProxy;
                    request.Timeout = Timeout;
                    request.ServicePoint.Expect100Continue = Expect100Continue;
                    request.ServicePoint.UseNagleAlgorithm = UseNagleAlgorithm;
                    request.ServicePoint.ConnectionLimit = ParallelConnectionLimit;
                    request.ServicePoint.ConnectionLeaseTimeout = Timeout;
                    request.ServicePoint.MaxIdleTime = Timeout;
                    if (UserAgent.HasContent())
                        request.UserAgent = UserAgent;
                    foreach (var keyValuePair in Header)
                        request.Headers.Add(keyValuePair.Key, ParameterSerializer(keyValuePair.Value));

                    try
                    {
                        // HttpWebRequest.GetResponse throws WebException for error statuses such
                        // as 404 or 500, so those responses reach the catch below rather than this
                        // path.
                        var webResponse = request.GetResponse();
                        response = GetResponse(webResponse);

                        if (reader != null) TryUtils.DoCatched(() => reader.Close());
                        if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                        if (reader != null) TryUtils.DoCatched(() => { reader = null; });
                        if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                        if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                        if (dataStream != null) TryUtils.DoCatched(() => { dataStream = null; });
                        if (responseStream != null) TryUtils.DoCatched(() => responseStream.Close());
                        if (responseStream != null) TryUtils.DoCatched(() => responseStream.Dispose());
                        if (responseStream != null) TryUtils.DoCatched(() => { responseStream = null; });
                        if (request != null) TryUtils.DoCatched(() => { request = null; });
                        if (webResponse != null) TryUtils.DoCatched(() => webResponse.Close());
                        if (webResponse != null) TryUtils.DoCatched(() => { webResponse = null; });

                        // Every response that arrived without an exception is cached, whatever its
                        // status or content.
                        try { cache.Add(new ApiRequestCacheObject() { ApiResponse = response, Hash = hash, LifeTime = DateTime.Now.AddSeconds(CacheLifetimeSeconds) }); }
                        catch { }

                        return response;
                    }
                    catch (Exception exception)
                    {
                        // Protocol errors keep their status code and body. Any other failure gives
                        // StatusCode -1 with only the exception message.
                        response = ApiResponse.FromException(exception);
                        // With throwUnauthorized, any failure with a non-empty body is rethrown as
                        // UnauthorizedAccessException carrying the body text, whatever the status
                        // code. Otherwise the failure response is returned.
                        if (throwUnauthorized && response != null && response.Body.HasContent())
                        {
                            var body = response.Body.Get();
                            if (body.HasContent())
                            {
                                if (reader != null) TryUtils.DoCatched(() => reader.Close());
                                if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                                if (reader != null) TryUtils.DoCatched(() => { reader = null; });
                                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                                if (dataStream != null) TryUtils.DoCatched(() => { dataStream = null; });
                                if (responseStream != null) TryUtils.DoCatched(() => responseStream.Close());
                                if (responseStream != null) TryUtils.DoCatched(() => responseStream.Dispose());
                                if (responseStream != null) TryUtils.DoCatched(() => { responseStream = null; });
                                if (request != null) TryUtils.DoCatched(() => { request = null; });
                                throw new UnauthorizedAccessException(body);
                            }
                        }
                    }
                    if (reader != null) TryUtils.DoCatched(() => reader.Close());
                    if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                    if (reader != null) TryUtils.DoCatched(() => { reader = null; });
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                    if (dataStream != null) TryUtils.DoCatched(() => { dataStream = null; });
                    if (responseStream != null) TryUtils.DoCatched(() => responseStream.Close());
                    if (responseStream != null) TryUtils.DoCatched(() => responseStream.Dispose());
                    if (responseStream != null) TryUtils.DoCatched(() => { responseStream = null; });
                    if (request != null) TryUtils.DoCatched(() => { request = null; });
                    // Failure responses are cached only for status 1 to 499. For example a 404 is
                    // reused for ten seconds, while a 503, or StatusCode -1 from a connection
                    // error, is retried on the next call.
                    if (response != null && response.StatusCode > 0 && response.StatusCode < 500)
                    {
                        try { cache.Add(new ApiRequestCacheObject() { ApiResponse = response, Hash = hash, LifeTime = DateTime.Now.AddSeconds(CacheLifetimeSeconds) }); }
                        catch { }
                    }
                    return response;
                }
                finally
                {
                    if (reader != null) TryUtils.DoCatched(() => reader.Close());
                    if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                    if (reader != null) TryUtils.DoCatched(() => { reader = null; });
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                    if (dataStream != null) TryUtils.DoCatched(() => { dataStream = null; });
                    if (request != null) TryUtils.DoCatched(() => { request = null; });
                    // Setting response to null here does not change the value the return statement
                    // has already produced.
                    if (response != null) TryUtils.DoCatched(() => { response = null; });
                }
            }
        }

        /// <summary>
        /// Sends Query as the request body to PreparedUrl, without the query string. onDebugResult
        /// gets the query text before sending and the raw response text afterwards. The first call
        /// is not guarded, so a null onDebugResult throws before any request is made. If the JSON
        /// cannot be parsed, Entity holds default(T).
        /// </summary>
        public ApiResponse<T> Post<T>(Action<string> onDebugResult, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            var settings = new JsonSerializerSettings();
            // Ignore makes deserialization skip JSON null values, so the matching members of T
            // keep their defaults.
            settings.NullValueHandling = NullValueHandling.Ignore;
            onDebugResult(Query);
            return Request<T>("POST", Query, s =>
            {
                try { onDebugResult(s); }
                catch { }
                try { return JsonConvert.DeserializeObject<T>(s, settings); }
                catch (Exception) { return default(T); }
            }, securityProtocolLevel);
        }
        /// <summary>
        /// Serializes a fresh object, so the body sent is "{}".
        /// </summary>
        public ApiResponse<string> Post(SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown) { return Post(new object(), securityProtocolLevel); }
        /// <summary>
        /// Sends the same text Query produces as the body and returns the raw response text as
        /// Entity.
        /// </summary>
        public ApiResponse<string> PostWithQueryAsData(SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown) { return Request<string>("POST", Query, s => { return s; }, securityProtocolLevel); }
        public ApiResponse<string> Post(object obj, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            var settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            // Null properties of obj are left out of the JSON body.
            return Request<string>("POST", JsonConvert.SerializeObject(obj, settings), s => { return s; }, securityProtocolLevel);
        }

        public ApiResponse<string> Patch(SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown) { return Patch(new object(), securityProtocolLevel); }
        public ApiResponse<string> Patch(object obj, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            var settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            return Request<string>("PATCH", JsonConvert.SerializeObject(obj, settings), s => { return s; }, securityProtocolLevel);
        }
        
        public ApiResponse<string> Put(SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown) { return Put(new object(), securityProtocolLevel); }
        public ApiResponse<string> Put(object obj, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            var settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            // Sends with SecurityProtocolLevel.AllTls.
            return Request<string>("PUT", JsonConvert.SerializeObject(obj, settings), s => { return s; }, SecurityProtocolLevel.AllTls);
        }

        public ApiResponse<T> Request<T>(string method, string body, Func<string, T> parser, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            return new ApiResponse<T>(Request(method, body, false, securityProtocolLevel), parser);
        }

        /// <summary>
        /// Not cached and not run under cacheLocker. The Logger, if set, sees the outgoing body
        /// here and the response body later in GetResponse.
        /// </summary>
        public ApiResponse Request(string method, string body, bool throwUnauthorized, SecurityProtocolLevel securityProtocolLevel = SecurityProtocolLevel.Unknown)
        {
            if (Logger != null)
                Logger(body);
            // Same process-wide ServicePointManager updates as the bodiless path.
            ServicePointManager.Expect100Continue = Expect100Continue;
            ServicePointManager.UseNagleAlgorithm = UseNagleAlgorithm;
            ServicePointManager.DefaultConnectionLimit = ParallelConnectionLimit;
            switch (securityProtocolLevel)
            {
                case SecurityProtocolLevel.AllTls:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;
                case SecurityProtocolLevel.Tls:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                    break;
                case SecurityProtocolLevel.Tls11:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                    break;
                case SecurityProtocolLevel.Tls12:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    break;
                case SecurityProtocolLevel.Ssl3:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
                    break;
                case SecurityProtocolLevel.All:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;
            }
            // ContentLength is the byte count in Encoding, not the character count: "é" is one
            // character but two bytes in UTF-8.
            var byteArray = Encoding.GetBytes(body);
            Authenticator(this, PreparedQueryUrl, method, body);

            Stream dataStream = null;
            ApiResponse response = null;
            HttpWebRequest request = null;
            StreamReader reader = null;
            Stream responseStream = null;
            try
            {
                // POST goes to PreparedUrl without the query string. PATCH, PUT and any other
                // method use PreparedQueryUrl.
                request = (HttpWebRequest)WebRequest.Create(method.Equals("POST") ? PreparedUrl : PreparedQueryUrl);
                if (!(ValidateSslCert ?? true))
                    request.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };
                request.Method = method;
                request.ContentType = ContentType;
                request.ContentLength = byteArray.Length;
                request.Proxy = ProxyUtils.DefaultProxy;
                request.Timeout = Timeout;
                request.ServicePoint.Expect100Continue = Expect100Continue;
                request.ServicePoint.UseNagleAlgorithm = UseNagleAlgorithm;
                request.ServicePoint.ConnectionLimit = ParallelConnectionLimit;
                request.ServicePoint.ConnectionLeaseTimeout = Timeout;
                request.ServicePoint.MaxIdleTime = Timeout;
                foreach (var keyValuePair in Header)
                    request.Headers.Add(keyValuePair.Key, ParameterSerializer(keyValuePair.Value));
                // Exceptions while opening or writing the request stream are outside the inner
                // try, so they propagate to the caller instead of becoming an ApiResponse.
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                    requestStream.Close();
                }
                try
                {
                    var webResponse = request.GetResponse();
                    response = GetResponse(webResponse);

                    if (reader != null) TryUtils.DoCatched(() => reader.Close());
                    if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                    if (reader != null) TryUtils.DoCatched(() => { reader = null; });
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                    if (dataStream != null) TryUtils.DoCatched(() => { dataStream = null; });
                    if (responseStream != null) TryUtils.DoCatched(() => responseStream.Close());
                    if (responseStream != null) TryUtils.DoCatched(() => responseStream.Dispose());
                    if (responseStream != null) TryUtils.DoCatched(() => { responseStream = null; });
                    if (request != null) TryUtils.DoCatched(() => { request = null; });
                    if (webResponse != null) TryUtils.DoCatched(() => webResponse.Close());
                    if (webResponse != null) TryUtils.DoCatched(() => { webResponse = null; });

                    return response;
                }
                catch (Exception exception)
                {
                    if (reader != null) TryUtils.DoCatched(() => reader.Close());
                    if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                    if (reader != null) TryUtils.DoCatched(() => { reader = null; });
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                    if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                    if (dataStream != null) TryUtils.DoCatched(() => { dataStream = null; });
                    if (request != null) TryUtils.DoCatched(() => { request = null; });
                    if (response != null) TryUtils.DoCatched(() => { response = null; });
                    // Failures on this path are returned as a response; they are never cached and
                    // never turned into UnauthorizedAccessException.
                    return ApiResponse.FromException(exception);
                }
            }
            finally
            {
                if (reader != null) TryUtils.DoCatched(() => reader.Close());
                if (reader != null) TryUtils.DoCatched(() => reader.Dispose());
                if (reader != null) TryUtils.DoCatched(() => { reader = null; });
                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Close());
                if (dataStream != null) TryUtils.DoCatched(() => dataStream.Dispose());
                if (dataStream != null) TryUtils.DoCatched(() => { dataStream = null; });
                if (request != null) TryUtils.DoCatched(() => { request = null; });
                if (response != null) TryUtils.DoCatched(() => { response = null; });
            }
        }

        /// <summary>
        /// Read-only result holder. StatusCode stays -1 when no HTTP response was received, and
        /// each Option field stays None unless a constructor sets it.
        /// </summary>
        public class ApiResponse
        {
            public readonly int StatusCode = -1;
            public readonly Option<string> StatusMessage = new None<string>();
            public readonly Option<string> Body = new None<string>();
            public readonly Option<string> Location = new None<string>();

            public ApiResponse(string message)
            {
                StatusMessage = Option<string>.Create(message);
            }

            public ApiResponse(int code, string message)
            {
                StatusCode = code;
                StatusMessage = Option<string>.Create(message);
            }

            public ApiResponse(int code, string message, string body)
            {
                StatusCode = code;
                StatusMessage = Option<string>.Create(message);
                Body = Option<string>.Create(body);
            }

            public ApiResponse(int code, string message, string body, string location)
            {
                StatusCode = code;
                StatusMessage = Option<string>.Create(message);
                Body = Option<string>.Create(body);
                Location = Option<string>.Create(location);
            }

            /// <summary>
            /// Takes over all four fields of an existing response; ApiResponse&lt;T&gt; uses it to
            /// keep the raw data next to the parsed Entity.
            /// </summary>
            public ApiResponse(ApiResponse response)
            {
                StatusCode = response.StatusCode;
                StatusMessage = response.StatusMessage;
                Body = response.Body;
                Location = response.Location;
            }

            public static ApiResponse FromException(Exception e)
            {
                // Only a ProtocolError WebException that carries an HttpWebResponse keeps the
                // server's status and body. Timeouts, DNS failures and every other exception give
                // just the message, with StatusCode -1.
                if (e is WebException) {
                    var webexception = (WebException)e;
                    if (webexception.Status == WebExceptionStatus.ProtocolError) {
                        var response = webexception.Response as HttpWebResponse;
                        if (response != null) {
                            var result = new ApiResponse(response);
                            // The body has already been read by the HttpWebResponse constructor,
                            // so closing the response here loses nothing.
                            if (response != null) TryUtils.DoCatched(() => response.Close());
                            if (response != null) TryUtils.DoCatched(() => { response = null; });
                            return result;
                        }
                    }
                }
                return new ApiResponse(e.Message);
            }

            public ApiResponse(HttpWebResponse response)
            {
                // The body is always decoded as UTF-8, independent of the request's Encoding. If
                // reading it fails, Body stays None while the status fields are still filled.
                StatusCode = (int)response.StatusCode;
                StatusMessage = Option<string>.Create(response.StatusDescription);
                try { Body = Option<string>.Create(new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8).ReadToEnd()); }
                catch (Exception) { }
                // Holds the Location header, for example the target of a redirect or of a created
                // resource.
                Location = Option<string>.Create(response.Headers.Get("Location"));
            }
        }

        public class ApiResponse<T> : ApiResponse
        {
            public readonly Option<T> Entity;

            public ApiResponse(ApiResponse response, Func<string, T> parser) : base(response)
            {
                // Entity is produced from Body with the given parser through CatchMap, after the
                // base constructor has copied the raw fields.
                Entity = response.Body.CatchMap(parser);
            }
        }

        /// <summary>
        /// Turns a WebResponse into an ApiResponse, logs the body, and closes the response in every
        /// case so the connection can return to the pool.
        /// </summary>
        private ApiResponse GetResponse(WebResponse resp)
        {
            HttpWebResponse response = null;
            ApiResponse retVal;
            try
            {
                response = resp as HttpWebResponse;
                if (response != null)
                    retVal = new ApiResponse(response);
                else
                {
                    // For a response that is not an HttpWebResponse, the message names its runtime
                    // type, or reads "null" when resp itself is null.
                    retVal = new ApiResponse(String.Format("Reponse object was {0}",
                        Option<WebResponse>.Create(resp).Map(o => o.GetType().Name).GetOrDefault("null")));
                }
                TryUtils.DoCatched(() => response.Close());
                TryUtils.DoCatched(() => { response = null; });
            }
            catch (Exception e)
            {
                // An exception while reading the response is turned into an ApiResponse, so this
                // method returns a value instead of throwing.
                retVal = ApiResponse.FromException(e);
            }
            finally
            {
                if (response != null) TryUtils.DoCatched(() => response.Close());
                if (response != null) TryUtils.DoCatched(() => { response = null; });
            }

            // Logs the body text, or "null" when the body could not be read or the response was
            // not HTTP.
            if (Logger != null)
                Logger(retVal.Body.GetOrDefault("null"));

            // resp is closed here as well, which covers the case where it was not an
            // HttpWebResponse and the closing code above had nothing to close.
            TryUtils.DoCatched(() => resp.Close());
            TryUtils.DoCatched(() => { resp = null; });

            return retVal;
        }
    }
}
