using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Upload
{
    /// <summary>
    /// Uploads one file to the storage host, reusing a known link where possible. All work happens
    /// in OnCreate, and Write always returns false, so the task ends after one pass.
    /// </summary>
    public class MediaUploadTask : LinkedUploadTask
    {
        #region Fields

        /// <summary>
        /// Uploads allowed per hour. The remaining count and the cooldown end are kept in the
        /// settings loaded from the database.
        /// </summary>
        private const int StorageQuotaPerHour = 1000;
        private const string Md5Add = "MD5_SALT_PLACEHOLDER";
        private const string Storagehost = "http://gcp-storage01.storage-server.example";
        private const string Eos = "|||ENDOFRESPONSE";
        private const string MethodCheck = "/check.php";

        private readonly MediaFile mediaFile;
        private readonly string user;
        private readonly Action<string> onSuccess;
        private readonly Action<Exception> onError;

        #endregion

        #region Constructors

        public MediaUploadTask(MediaFile mediaFile, string user, Action<string> onSuccess, Action<Exception> onError)
        {
            this.mediaFile = mediaFile;
            this.user = user;
            this.onSuccess = onSuccess;
            this.onError = onError;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Posts form data and returns the body with the end marker removed. Any failure is only
        /// logged and yields an empty string, so callers see it as a response without a link.
        /// </summary>
        private static string SendPost(string method, string postData)
        {
            var result = string.Empty;
            Stream dataStream = null;
            WebResponse response = null;
            HttpWebRequest request = null;
            StreamReader reader = null;
            Stream responseStream = null;

            var uri = string.Empty;

            try
            {
                uri = Storagehost + method;
                request = (HttpWebRequest) WebRequest.Create(uri);
                request.Method = "POST";
                var byteArray = Encoding.UTF8.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;

                request.Proxy = ProxyUtils.DefaultProxy;
                request.Timeout = ApiRequest.Timeout;
                request.ServicePoint.Expect100Continue = ApiRequest.Expect100Continue;
                request.ServicePoint.ConnectionLimit = ApiRequest.ParallelConnectionLimit;
                request.ServicePoint.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
                request.ServicePoint.ConnectionLeaseTimeout = ApiRequest.Timeout;
                request.ServicePoint.MaxIdleTime = ApiRequest.Timeout;

                dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                // The body must be written and its stream closed before GetResponse sends the
                // request.
                dataStream.Close();

                response = request.GetResponse();

                responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    throw new IOException("Responsestream is null");
                }
                reader = new StreamReader(responseStream);
                result = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                var web = e as WebException;
                if (web != null)
                {
                    Log.ReleaseVerbose(web.Status.ToString());
                }

                Log.ReleaseVerbose(uri);
                Log.ReleaseVerbose(e.Message);
            }
            finally
            {
                // Each cleanup step runs through DoCatched, so a throwing Close or Dispose cannot
                // skip the later steps or replace the result.
                if (reader != null)
                    ExceptionUtils.DoCatched(() => reader.Close(), false, Log.LogLevel.Warning);

                if (reader != null)
                    ExceptionUtils.DoCatched(() => reader.Dispose(), false, Log.LogLevel.Warning);

                if (reader != null)
                    ExceptionUtils.DoCatched(() => reader = null, false, Log.LogLevel.Warning);

                if (dataStream != null)
                    ExceptionUtils.DoCatched(() => dataStream.Close(), false, Log.LogLevel.Warning);

                if (dataStream != null)
                    ExceptionUtils.DoCatched(() => dataStream.Dispose(), false, Log.LogLevel.Warning);

                if (dataStream != null)
                    ExceptionUtils.DoCatched(() => dataStream = null, false, Log.LogLevel.Warning);

                if (responseStream != null)
                    ExceptionUtils.DoCatched(() => responseStream.Close(), false, Log.LogLevel.Warning);

                if (responseStream != null)
                    ExceptionUtils.DoCatched(() => responseStream.Dispose(), false, Log.LogLevel.Warning);

                if (responseStream != null)
                    ExceptionUtils.DoCatched(() => responseStream = null, false, Log.LogLevel.Warning);

                if (request != null)
                    ExceptionUtils.DoCatched(() => request = null, false, Log.LogLevel.Warning);

                if (response != null)
                    ExceptionUtils.DoCatched(() => response.Close(), false, Log.LogLevel.Warning);

                if (response != null)
                    ExceptionUtils.DoCatched(() => response = null, false, Log.LogLevel.Warning);
            }

            return result.Replace(Eos, string.Empty);
        }

        /// <summary>
        /// Gives uppercase hex of MD5 over ASCII bytes, 32 characters for the 16-byte hash.
        /// Non-ASCII characters become '?' before hashing.
        /// </summary>
        public static string GetStringHash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var inputBytes = Encoding.ASCII.GetBytes(input);
                var hash = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gives lowercase hex MD5, 32 characters. Null input returns a fixed marker text instead
        /// of a hash.
        /// </summary>
        public static string GetFileHash(byte[] bytes)
        {
            var md5 = new MD5CryptoServiceProvider();

            if (bytes == null)
                return "bytesWereNull";

            var checksum = md5.ComputeHash(bytes);
            var result = new StringBuilder();

            foreach (var l in checksum)
            {
                result.Append(l.ToString("x2").ToLower());
            }

            return result.ToString();
        }

        /// <summary>
        /// api_key1 is the MD5 of a random nine-digit number, and api_key2 is the MD5 of api_key1
        /// plus Md5Add, so the pair must always be sent together.
        /// </summary>
        private static Dictionary<string, object> BuildParameters(string user, string hash, string dateiendung)
        {
            var parameters = new Dictionary<string, object>();
            var apiKey1 = HashUtils.CalculateMd5Hash(new Random().Next(100000000, 999999999).ToString());
            var apiKey2 = HashUtils.CalculateMd5Hash(apiKey1 + Md5Add);

            parameters["api_key1"] = apiKey1;
            parameters["api_key2"] = apiKey2;
            parameters["hash"] = hash;
            parameters["user"] = user;
            parameters["dateiendung"] = dateiendung;

            return parameters;
        }

        /// <summary>
        /// Lookup order: database by hash, then by WawiId and size, then by hash again after a
        /// resize, then the host check, then quota, then upload. The first link found goes to
        /// onSuccess and ends the method. Database errors are only logged, so each failed lookup
        /// falls through to the next step.
        /// </summary>
        public override void OnCreate()
        {
            if (mediaFile == null)
            {
                throw new Exception("mediaFile was null");
            }

            var mediaUploadFile = mediaFile;

            // Missing content is reported through onError and returns, while a null mediaFile
            // throws.
            if (mediaUploadFile.Content == null)
            {
                onError(new Exception("MediaUploadFile has no content (was null)"));
                return;
            }

            var postData = "software=draderel";
            var link = string.Empty;

            //Check Database
            try
            {
                Database.DatabaseConnector.DoWith(unicorn => { link = UStorage.GetUrl(unicorn, mediaUploadFile.Hash); }, new UnicornLogin());
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
            if (link.HasContent())
            {
                onSuccess(link);
                return;
            }
            // This lookup runs only when both values are positive; zero or negative skips it.
            if (mediaUploadFile.WawiId > 0 && mediaUploadFile.Size > 0)
            {
                try
                {
                    Database.DatabaseConnector.DoWith(unicorn => { link = UStorage.GetUrl(unicorn, mediaUploadFile.WawiId, mediaUploadFile.Size); }, new UnicornLogin());
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
                if (link.HasContent())
                {
                    onSuccess(link);
                    return;
                }
            }

            //Resize Image
            if (mediaUploadFile.Type != MediaFileType.CSV && mediaUploadFile.Type != MediaFileType.TXT && mediaUploadFile.Type != MediaFileType.XML && mediaUploadFile.Type != MediaFileType.HTML && mediaUploadFile.Type != MediaFileType.unknown && mediaUploadFile.Content.Length > 1048576)
            {
                // Only non-text, known types over 1048576 bytes (1 MiB) are shrunk toward that
                // size. The new MediaFile keeps the old Hash, WawiId and Size, so the lookup below
                // uses the same hash.
                var ir = new ImageResizer(new ArtikelBild { Image = mediaUploadFile.Content }, 1048576);
                mediaUploadFile = new MediaFile(mediaUploadFile.Type, ir.resizeByDataSize().Image, mediaUploadFile.Hash, mediaUploadFile.WawiId, mediaUploadFile.Size);

                //Check Database
                try
                {
                    Database.DatabaseConnector.DoWith(unicorn => { link = UStorage.GetUrl(unicorn, mediaUploadFile.Hash); }, new UnicornLogin());
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
                if (link.HasContent())
                {
                    onSuccess(link);
                    return;
                }
            }

            //Build params
            foreach (var parameter in BuildParameters(user, mediaUploadFile.Hash, mediaUploadFile.Extension))
            {
                // Each pair is appended as "&key=value" after "software=draderel".
                postData += "&" + parameter.Key + "=" + parameter.Value;
            }

            const string method = MethodCheck;

            //Check Hoster
            try
            {
                link = GetLink(SendPost(method, postData));
            }
            catch (Exception e)
            {
                // Errors whose message mentions a timeout are dropped silently. Either way the
                // method goes on to upload.
                if (e.Message.HasContent() && !e.Message.ToLower().Contains("timeout"))
                {
                    Log.Warning("Error on check if file already exists on storage: {0}", e.Message);
                    Log.Warning(e);

                }
            }

            // A link returned by the check is cached in the database before onSuccess, so later
            // calls find it in the first lookup.
            if (link.HasContent())
            {
                try
                {
                    Database.DatabaseConnector.DoWith(unicorn => { UStorage.AddUrl(unicorn, link, mediaUploadFile.Hash, mediaUploadFile.Extension, mediaUploadFile.WawiId, mediaUploadFile.Size); }, new UnicornLogin());
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
                onSuccess(link);
                return;
            }

            const string methodUpload = "/upload.php";

            try
            {
                // A running cooldown refuses the upload. A count of zero or less starts a one-hour
                // cooldown and refills the count. The first upload after a cooldown clears it and
                // refills. Example: with 1000 per hour, the 1001st upload finds 0, sets the
                // cooldown to now plus one hour, saves 1000 and throws.
                Database.DatabaseConnector.DoWith(unicorn =>
                {
                    var settings = SettingsConnector.LoadSettings(unicorn);
                    if (settings.StorageQuotaCooldown != null && settings.StorageQuotaCooldown > DateTime.Now)
                    {
                        throw (new ThreadInterruptedException(string.Format("Storage quota limit exceeded till {0:dd.MM.yyyy HH:mm:ss}", settings.StorageQuotaCooldown.Value)));
                    }

                    if (settings.StorageFreeQuota <= 0)
                    {
                        settings.StorageQuotaCooldown = DateTime.Now.AddHours(1);
                        settings.StorageFreeQuota = StorageQuotaPerHour;
                        SettingsConnector.SaveSettings(unicorn, "MediaUploadTask", settings);
                        throw(new ThreadInterruptedException(string.Format("Storage quota limit exceeded ({0} per hour)", StorageQuotaPerHour)));
                    }

                    if(settings.StorageQuotaCooldown != null)
                    {
                        settings.StorageQuotaCooldown = null;
                        settings.StorageFreeQuota = StorageQuotaPerHour;
                    }

                    settings.StorageFreeQuota--;
                    SettingsConnector.SaveSettings(unicorn, "MediaUploadTask", settings);
                }
                    , new UnicornLogin());
            }
            catch (ThreadInterruptedException e)
            {
                // ThreadInterruptedException marks only a quota refusal here, and it stops the
                // upload. Any other database error is logged and the upload proceeds without a
                // quota check.
                onError(e);
                return;
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            // UploadFile takes a path, so the content goes to a uniquely named temp file first.
            // The branch without a link throws before the delete at the end.
            var fileTempToSend = Path.Combine(Path.GetTempPath(), $"draderel-{Guid.NewGuid()}.tmp");
            var url = string.Empty;
            var response = string.Empty;

            try
            {
                var myUploader = new UploadClient();
                var apiKey1 = HashUtils.CalculateMd5Hash(new Random().Next(100000000, 999999999).ToString());
                var apiKey2 = HashUtils.CalculateMd5Hash(apiKey1 + Md5Add);
                // Uses the same key scheme as BuildParameters, but sends it in the query string
                // because the body carries the file.
                var parameterString = "api_key1=" + apiKey1 + "&api_key2=" + apiKey2 + "&hash=" + mediaUploadFile.Hash + "&user=" + user + "&dateiendung=" + mediaUploadFile.Extension;
                url = Storagehost + methodUpload + "?" + parameterString;

                var fileStream = new FileStream(fileTempToSend, FileMode.Create);
                fileStream.Write(mediaUploadFile.Content, 0, mediaUploadFile.Content.Length);
                fileStream.Close();

                var result = myUploader.UploadFile(url, "POST", fileTempToSend);
                response = Encoding.UTF8.GetString(result, 0, result.Length);
                // The marker is stripped as in SendPost before parsing.
                response = response.Replace(Eos, string.Empty);
                link = GetLink(response);
            }
            catch (Exception e)
            {
                Log.Warning("Error on uploading file to storage:");
                Log.Warning(Storagehost + methodUpload);
                Log.Warning(e);
            }

            if (link.HasContent())
            {
                try
                {
                    Database.DatabaseConnector.DoWith(unicorn => { UStorage.AddUrl(unicorn, link, mediaUploadFile.Hash, mediaUploadFile.Extension, mediaUploadFile.WawiId, mediaUploadFile.Size); }, new UnicornLogin());
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
                onSuccess(link);
            }
            else
            {
                // With no link after upload this throws to the caller; onError is not called here.
                Log.Warning("Server returning Message: " + response);
                throw new Exception("Server returned no link");
            }

            if (File.Exists(fileTempToSend))
            {
                try
                {
                    File.Delete(fileTempToSend);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Parses "key=value&amp;key=value". "check=false" returns null at once, other check values
        /// are skipped, and the first "link" wins. Only the text between the first and second '='
        /// is used, so "link=a=b" gives "a". Example: "check=true&amp;link=x" gives "x";
        /// "check=false&amp;link=x" gives null.
        /// </summary>
        private static string GetLink(string responseString)
        {
            var responseValues = responseString.Split('&');

            if (responseValues.Length == 0)
            {
                Log.Warning("Reponse got no parameters");
            }

            foreach (var responseValuePair in responseValues)
            {
                if (!responseValuePair.HasContent())
                {
                    continue;
                }
                var responseValue = responseValuePair.Split('=');
                if (responseValue.Length < 2)
                {
                    Log.Warning("Reponse has an parameter without any value");
                    continue;
                }
                var parameter = responseValue[0];
                var value = responseValue[1];

                switch (parameter)
                {
                    case "check":
                        if (!Equals(value, "false"))
                        {
                            continue;
                        }
                        return null;
                    case "link":
                        return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returning false makes the manager finish the task on the first tick after OnCreate;
        /// nothing is streamed in chunks.
        /// </summary>
        public override bool Write(int bytes)
        {
            return false;
        }

        /// <summary>
        /// Reports the error, then returns whatever Finish yields as the follow-up task.
        /// </summary>
        public override IUploadTask HandleException(Exception e)
        {
            onError(e);
            return Finish(new UShop());
        }
        #endregion
    }
}
