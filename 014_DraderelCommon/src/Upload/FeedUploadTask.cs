/*
 * Sends one action to a remote feed API over HTTP: uploading a feed file, deleting it, renaming
 * the feed, setting its header, or reading feed info. Each static Sync overload uses the
 * constructor that matches its action's arguments and runs OnCreate at once on the calling thread,
 * so results arrive only through the success and error callbacks. OnCreate hands off to one
 * handler per group of actions. Each handler builds a keyed query URL, sends the request, strips
 * the end marker, parses the reply as '&'-separated key=value pairs, and retries once after 30
 * seconds when the server reports a worklock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions.Web;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Upload
{
    public class FeedUploadTask : LinkedUploadTask
    {
        private const string host = "https://feed.feedservice.example";
        private const string script = "api.php";

        /// <summary>
        /// Appended to api_key1 before hashing it again to form api_key2.
        /// </summary>
        private const string md5Add = "YOUR_FEED_API_SALT";
        /// <summary>
        /// Removed from every reply before parsing; otherwise it would stay attached to the last
        /// value, so "link=x|||ENDOFRESPONSE" would yield a link with the marker in it.
        /// </summary>
        private const string eos = "|||ENDOFRESPONSE";

        /// <summary>
        /// Only the fields that belong to the chosen action are set; the others stay null, and
        /// BuildParameters reads just the one that action needs.
        /// </summary>
        private readonly FeedAction _feedAction;
        private readonly string _feed;
        private readonly string _fileName;
        private readonly string _feedName;
        private readonly string _header;
        private readonly string _user;
        private readonly long _shopId;

        private readonly Action<string> _onSuccess;
        private readonly Action<Exception> _onError;

        /// <summary>
        /// Runs an AddEditFile upload; feed is the file content, which is written to a temp file,
        /// and fileName is sent as the filename parameter.
        /// </summary>
        public static void Sync(FeedAction feedAction, string feed, string fileName, string user, long shopId, Action<string> onSuccess, Action<Exception> onError)
        {
            new FeedUploadTask(feedAction, feed, fileName, user, shopId, onSuccess, onError).OnCreate();
        }

        /// <summary>
        /// Runs DeleteFile, SetFeedName or SetHeader; the single string is stored as file name,
        /// feed name or header according to the action.
        /// </summary>
        public static void Sync(FeedAction feedAction, string fileOrFeedNameOrHeader, string user, long shopId, Action<string> onSuccess, Action<Exception> onError)
        {
            new FeedUploadTask(feedAction, fileOrFeedNameOrHeader, user, shopId, onSuccess, onError).OnCreate();
        }

        /// <summary>
        /// Runs a FeedInfo request, which needs only the credentials; on success the callback
        /// receives the server's timestamp.
        /// </summary>
        public static void Sync(FeedAction feedAction, string user, long shopId, Action<string> onSuccess, Action<Exception> onError)
        {
            new FeedUploadTask(feedAction, user, shopId, onSuccess, onError).OnCreate();
        }

        private FeedUploadTask(FeedAction feedAction, string feed, string fileName, string user, long shopId, Action<string> onSuccess, Action<Exception> onError)
        {
            // Argument errors are thrown to the caller of Sync and never reach onError, because
            // they happen before OnCreate runs.
            if (feedAction != FeedAction.AddEditFile)
                throw new ArgumentException(string.Format("wrong arguments for {0}-action", feedAction));

            if (!feed.HasContent())
                throw new ArgumentException("feed is missing or empty");

            if (!fileName.HasContent())
                throw new ArgumentException("fileName is missing or empty");

            if (!user.HasContent())
                throw new ArgumentException("user (licencekey) is missing or empty");

            if (shopId <= 0)
                throw new ArgumentException("shopId is invalid");

            _feedAction = feedAction;
            _feed = feed;
            _fileName = fileName;
            _user = user;
            _shopId = shopId;
            _onSuccess = onSuccess;
            _onError = onError;
        }

        private FeedUploadTask(FeedAction feedAction, string fileOrFeedNameOrHeader, string user, long shopId, Action<string> onSuccess, Action<Exception> onError)
        {
            // Every action except AddEditFile and FeedInfo passes this check, but only DeleteFile,
            // SetFeedName and SetHeader store the string, so any other action leaves all three
            // fields null.
            if (feedAction == FeedAction.AddEditFile || feedAction == FeedAction.FeedInfo)
                throw new ArgumentException(string.Format("wrong arguments for {0}-action", feedAction));

            if (!fileOrFeedNameOrHeader.HasContent())
                throw new ArgumentException("fileOrFeedNameOrHeader is missing or empty");

            if (!user.HasContent())
                throw new ArgumentException("user (licencekey) is missing or empty");

            if (shopId <= 0)
                throw new ArgumentException("shopId is invalid");

            _feedAction = feedAction;
            _user = user;
            _shopId = shopId;
            _onSuccess = onSuccess;
            _onError = onError;
            if (feedAction == FeedAction.DeleteFile)
                _fileName = fileOrFeedNameOrHeader;
            if (feedAction == FeedAction.SetFeedName)
                _feedName = fileOrFeedNameOrHeader;
            if (feedAction == FeedAction.SetHeader)
                _header = fileOrFeedNameOrHeader;
        }

        private FeedUploadTask(FeedAction feedAction, string user, long shopId, Action<string> onSuccess, Action<Exception> onError)
        {
            if (feedAction != FeedAction.FeedInfo)
                throw new ArgumentException(string.Format("wrong arguments for {0}-action", feedAction));

            if (!user.HasContent())
                throw new ArgumentException("user (licencekey) is missing or empty");

            if (shopId <= 0)
                throw new ArgumentException("shopId is invalid");

            _feedAction = feedAction;
            _user = user;
            _shopId = shopId;
            _onSuccess = onSuccess;
            _onError = onError;

        }

        /// <summary>
        /// Each parameter is prefixed with "&amp;", so the query starts "?&amp;action=..."; values
        /// are URL encoded before they are appended.
        /// </summary>
        private string BuildHost()
        {
            var parameters = string.Empty;
            foreach (var parameter in BuildParameters())
            {
                // For example, api_key1=a followed by action=FeedInfo gives
                // "&api_key1=a&action=FeedInfo"; the enum value becomes its name through
                // Convert.ToString.
                parameters += "&" + parameter.Key + "=" + Uri.EscapeDataString(Convert.ToString(parameter.Value));
            }
            // Reached when BuildParameters returned an empty dictionary after logging its own
            // failure, so an empty query is never sent.
            if (!parameters.HasContent())
                throw new Exception("building parameter failed");

            return string.Format("{0}/{1}?{2}", host, script, parameters);
        }

        private Dictionary<string, object> BuildParameters()
        {
            var dict = new Dictionary<string, object>();
            try
            {
                var randomBytes = new byte[4];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // Maps four random bytes n to 100000000 + (n mod 899999999), a nine-digit value
                // from 100000000 to 999999998; n = 5 gives 100000005. The remainder stays below
                // int.MaxValue, so the cast cannot overflow.
                var randomNumber = 100000000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 899999999u);
                // api_key1 is the MD5 of the number's decimal text and api_key2 the MD5 of
                // api_key1 plus md5Add, so each request carries a new pair of keys.
                var api1 = HashUtils.CalculateMd5Hash(randomNumber.ToString());
                var api2 = HashUtils.CalculateMd5Hash(api1 + md5Add);

                dict["api_key1"] = api1;
                dict["api_key2"] = api2;
                dict["licensekey"] = _user;
                dict["shopid"] = _shopId.ToString();
                dict["action"] = _feedAction;

                // FeedInfo adds no extra parameter, and neither does any action not listed here.
                switch (_feedAction)
                {
                    case FeedAction.AddEditFile:
                    case FeedAction.DeleteFile:
                        dict["filename"] = _fileName;
                        break;

                    case FeedAction.SetFeedName:
                        dict["feedname"] = _feedName;
                        break;

                    case FeedAction.SetHeader:
                        dict["headerstring"] = _header;
                        break;
                }

            }
            catch (Exception e)
            {
                // A failure is only logged here. The partly filled dictionary is still returned,
                // and BuildHost rejects it only when it is empty.
                Log.Warning(e);
            }

            return dict;
        }

        private static string GetLink(string responseString)
        {
            // Reads the pairs in order. A 'reason' of worklock, in any case, throws before a later
            // link is seen, while a link that comes first is returned at once. Only the text
            // between the first and any second '=' is kept, so "link=a=b" yields "a". Null means
            // no link key was found.
            var parameters = responseString.Split('&');
            if (parameters.Length == 0)
                Log.Warning("Reponse got no parameters");
            foreach (var parameter in parameters)
            {
                if (!parameter.HasContent())
                    continue;
                var split = parameter.Split('=');
                if (split.Length < 2)
                {
                    Log.Warning("Reponse has an parameter without any value");
                    continue;
                }
                var param = split[0];
                var value = split[1];
                switch (param)
                {
                    case "reason":
                        if (value.ToLower().Equals("worklock"))
                        {
                            throw new WorklockException();
                        }
                        break;
                    case "link":
                        return value;
                }
            }
            return null;
        }

        private static string GetTimestamp(string responseString)
        {
            // Parses the reply the same way GetLink does but returns the 'timestamp' value, or
            // null when there is none.
            var parameters = responseString.Split('&');
            if (parameters.Length == 0)
                Log.Warning("Reponse got no parameters");
            foreach (var parameter in parameters)
            {
                if (!parameter.HasContent())
                    continue;
                var split = parameter.Split('=');
                if (split.Length < 2)
                {
                    Log.Warning("Reponse has an parameter without any value");
                    continue;
                }
                var param = split[0];
                var value = split[1];
                switch (param)
                {
                    case "reason":
                        if (value.ToLower().Equals("worklock"))
                        {
                            throw new WorklockException();
                        }
                        break;
                    case "timestamp":
                        return value;
                }
            }
            return null;
        }

        private bool CheckState(string responseString)
        {
            // A null or empty reply counts as a failed state and is not parsed.
            if (!responseString.HasContent())
                return false;
            try
            {
                var parameters = responseString.Split('&');
                if (parameters.Length == 0)
                    Log.Warning("Reponse got no parameters");
                foreach (var parameter in parameters)
                {
                    if (!parameter.HasContent())
                        continue;
                    var split = parameter.Split('=');
                    if (split.Length < 2)
                    {
                        Log.Warning("Reponse has an parameter without any value");
                        continue;
                    }
                    var param = split[0];
                    var value = split[1];
                    switch (param)
                    {
                        case "check":
                            // Only the exact lower-case "true" counts. Unlike the worklock check
                            // this comparison is case-sensitive, so "True" gives false.
                            if (value.Equals("true"))
                            {
                                return true;
                            }
                            break;
                        case "link":
                            Log.ReleaseVerbose("Link from uploaded feedFile was: " + value);
                            break;
                        case "reason":
                            if (value.ToLower().Equals("worklock"))
                            {
                                throw new WorklockException();
                            }
                            break;
                    }
                }
            }
            catch (WorklockException)
            {
                // Worklock is rethrown so the calling handler can retry; any other parsing error
                // is logged and treated as a failed state.
                throw;
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
            return false;
        }

        public override bool Write(int bytes)
        {
            // This task makes no use of Write and returns false for any byte count.
            return false;
        }

        public override IUploadTask HandleException(Exception e)
        {
            // Reports the error first; Finish then marks this node finished and returns the next
            // task in the chain.
            _onError(e);
            
            return Finish(new UShop());
        }

        private void HandleAddEdit(bool retry = true)
        {
            var link = string.Empty;
            var tempFeedFile = string.Empty;
            try
            {
                try
                {
                    // The GUID in the name keeps uploads from sharing a temp file.
                    tempFeedFile = Path.Combine(Path.GetTempPath(), string.Format("draderel-{0}.tmp", Guid.NewGuid()));
                    File.WriteAllText(tempFeedFile, _feed);

                    byte[] rawResponse;
                    using (var client = new UploadClient())
                    {
                        // The URL is built for each attempt, so a retry gets new random keys.
                        rawResponse = client.UploadFile(BuildHost(), "POST", tempFeedFile);
                    }

                    link = GetLink(Encoding.UTF8.GetString(rawResponse, 0, rawResponse.Length).Replace(eos, string.Empty));

                }
                catch (WorklockException)
                {
                    if (retry)
                    {
                        Log.ReleaseVerbose("CSV Feed is on worklock, try again in 30 seconds");
                        // Blocks the thread that called Sync for the whole 30 seconds.
                        Thread.Sleep(30000);
                        try
                        {
                            // The temp file is deleted before the retry because the retry writes
                            // its own new file; the outer finally then finds nothing left to
                            // delete.
                            if (tempFeedFile.HasContent() && File.Exists(tempFeedFile))
                            {
                                try
                                {
                                    File.Delete(tempFeedFile);
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                        // The second attempt runs with retry off, so another worklock is reported
                        // and not waited on again.
                        HandleAddEdit(false);
                        return;
                    }

                    _onError(new Exception("Server returned no link on second try, because of worklock"));
                }
                catch (Exception e)
                {
                    // Any other failure is only logged; the empty link below then reaches the
                    // caller as "Server returned no link".
                    Log.Warning("Error on uploading feed to storage:");
                    Log.Warning(e);
                }

                if (link.HasContent())
                {
                    _onSuccess(link);
                }
                else
                {
                    _onError(new Exception("Server returned no link"));
                }
            }
            catch (Exception e)
            {
                // Catches exceptions thrown by the callbacks themselves, so none leave this
                // method.
                Log.Warning(e);
            }
            finally
            {
                try
                {
                    // Runs whether the upload succeeded or failed, removing the temp file in both
                    // cases.
                    if (tempFeedFile.HasContent() && File.Exists(tempFeedFile))
                    {
                        try
                        {
                            File.Delete(tempFeedFile);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
        }

        private void HandleDeleteFileOrSetFeedNameOrSetHeader(bool retry = true)
        {
            // The request is sent inside the try, so a network failure is reported through the
            // error callback.
            string response = null;
            try
            {
                response = HttpUtils.Get(BuildHost(), false);
                response = response.Replace(eos, string.Empty);
                if (CheckState(response))
                {
                    // These actions return no payload, so success passes an empty string.
                    _onSuccess(string.Empty);
                }
                else
                {
                    // The reply text becomes the error message, so the server's reason reaches the
                    // caller.
                    _onError(new Exception(response));
                }
            }
            catch (WorklockException)
            {
                if (retry)
                {
                    Log.ReleaseVerbose("CSV Feed is on worklock, try again in 30 seconds");
                    Thread.Sleep(30000);
                    HandleDeleteFileOrSetFeedNameOrSetHeader(false);
                    return;
                }

                // response holds the reply that carried the worklock, because it was assigned
                // before CheckState threw.
                _onError(new Exception(string.Format("Server aborted on second try, because of worklock. Response: {0}", response)));
            }
            catch (Exception e)
            {
                Log.Warning(e);
                // Only the message is passed on; the original exception type and stack trace go to
                // the log.
                _onError(new Exception(e.Message));
            }
        }

        private void HandleFeedInfo(bool retry = true)
        {
            try
            {
                var timestamp = string.Empty;
                try
                {
                    // Request, marker removal and timestamp parsing happen in one expression, so a
                    // worklock from any part of it is caught below.
                    timestamp = GetTimestamp(HttpUtils.Get(BuildHost(), false).Replace(eos, string.Empty));
                }
                catch (WorklockException)
                {
                    if (retry)
                    {
                        Log.ReleaseVerbose("CSV Feed is on worklock, try again in 30 seconds");
                        Thread.Sleep(30000);
                        HandleFeedInfo(false);
                        return;
                    }

                    _onError(new Exception("Server returned no timestamp on second try, because of worklock"));
                }
                catch (Exception e)
                {
                    Log.Warning("Error on getting feed info:");
                    Log.Warning(e);
                }

                // An ordinary failure was only logged above, so it reaches the caller as "Server
                // returned no timestamp".
                if (timestamp.HasContent())
                {
                    _onSuccess(timestamp);
                }
                else
                {
                    _onError(new Exception("Server returned no timestamp"));
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        public override void OnCreate()
        {
            try
            {
                // AddEditFile and FeedInfo have their own handlers; every other action goes to the
                // GET handler, whose reply carries a check flag.
                if (_feedAction == FeedAction.AddEditFile)
                {
                    HandleAddEdit();
                }
                else if (_feedAction == FeedAction.FeedInfo)
                {
                    HandleFeedInfo();
                }
                else
                {
                    HandleDeleteFileOrSetFeedNameOrSetHeader();
                }
            }
            catch (Exception e)
            {
                // Any exception that escapes a handler is only logged here, so OnCreate does not
                // throw to the caller of Sync.
                Log.Warning(e);
            }
        }
    }
}
