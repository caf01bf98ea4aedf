/*
 * Talks to a licence server over HTTP POST, with up to three hosts tried in turn so that one
 * unreachable host does not stop a request. Both public entry points sign each request with a pair
 * of MD5 keys derived from a random number and the shared salt. They accept a reply only when the
 * server echoes keys that can be derived from the second key. SendPost does the raw transfer and
 * returns an empty string on any failure, which is how both callers detect an unreachable host.
 * CheckCommunication only classifies connectivity, while send carries an encrypted payload and
 * returns the decrypted fields.
 */
namespace Draderel.Licence
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Text;
	using System.Threading;
	using System.Web;
	using Draderel.Common;
	using Draderel.Common.Logging;
	using Draderel.Common.Utils;
	using Draderel.Utils;

	public static class Gateway
	{
		/// <summary>
		/// Shared secret mixed into every key hash on both sides; changing it makes every reply
		/// fail verification.
		/// </summary>
		private const string Md5Add = "<MD5_SALT>";

		private const string HostLicSrv1 = "http://api.license-node-1.example";

		private const string HostLicSrv2 = "http://api.license-node-2.example";

		private const string HostLicSrv3 = "http://api.license-node-3.example";

		/// <summary>
		/// Sends a fixed validate request to the three hosts in order and maps the outcome to
		/// Online, Firewall or OfflineOrProxy; an exception anywhere also ends in OfflineOrProxy.
		/// </summary>
		public static OnlineState CheckCommunication()
		{
			try
			{
				var dictionary = new Dictionary<string, string>();

				var key1 = string.Empty;

				var key2 = string.Empty;

				// A random nine-digit number is hashed so that each call sends different keys and
				// an old reply cannot match.
				var api_key = new Random().Next(100000000, 999999999).ToString().CalculateMd5Hash();

				var api_key2 = (api_key + Md5Add).CalculateMd5Hash();

				var data = "api_key1=" + api_key + "&api_key2=" + api_key2 + "&data=" + Crypter.Encrypt(string.Format("&action=validate&cLicenceKey={0}", "<LICENCE_KEY>"));

				var receiveDataEncoded = Gateway.SendPost(HostLicSrv1, data);

				// SendPost returns an empty string on any error, so an empty result moves on to
				// the next host.
				if (string.IsNullOrEmpty(receiveDataEncoded))    // its offline
				{
					receiveDataEncoded = Gateway.SendPost(HostLicSrv2, data);
					if (string.IsNullOrEmpty(receiveDataEncoded)) { receiveDataEncoded = Gateway.SendPost(HostLicSrv3, data); }
				}

				if (receiveDataEncoded.HasContent(false))
				{
					foreach (var pair in receiveDataEncoded.Split(new char[] { '&' }))
					{
						try
						{
							var array = pair.Split(new char[] { '=' });
							// A duplicate key or a pair without '=' throws here; the pair is
							// logged and skipped, and the first value for a key stays.
							dictionary.Add(array[0], array[1]);
							if (array[0] == "api_key1") { key1 = array[1]; }
							if (array[0] == "api_key2") { key2 = array[1]; }
						}
						catch (Exception ex) { Log.Warning(ex); }
					}

					// The reply must carry api_key1 = MD5(api_key2) and api_key2 =
					// MD5(MD5(api_key2) + salt). An answer that fails this did not come from the
					// licence server, so it counts as Firewall.
					if (key1 != api_key2.CalculateMd5Hash() || key2 != (api_key2.CalculateMd5Hash() + Md5Add).CalculateMd5Hash()) { return OnlineState.Firewall; }

					return OnlineState.Online;
				}

				// No host answered, so a ping to an outside host, with a 500 ms timeout, tells a
				// blocked licence server apart from no network at all.
				var ipstatus = IPStatus.Unknown;

				try
				{
					var ping = new Ping();

					var pingReply = ping.Send("google.de", 500);

					if (pingReply != null) { ipstatus = pingReply.Status; }
				}
				catch { }

				// The network is reachable but the licence servers are not, which is treated as a
				// firewall block.
				if (ipstatus == IPStatus.Success) { return OnlineState.Firewall; }

				// A second ping gives one more chance before the machine is declared offline.
				ipstatus = IPStatus.Unknown;

				try
				{
					var ping2 = new Ping();

					var pingReply2 = ping2.Send("google.de", 500);

					if (pingReply2 != null) { ipstatus = pingReply2.Status; }
				}
				catch { }

				if (ipstatus == IPStatus.Success) { return OnlineState.Firewall; }
			}
			catch (Exception ex2) { Log.Warning(ex2); }

			return OnlineState.OfflineOrProxy;
		}

		/// <summary>
		/// Appends the fixed script path to host, posts postData as UTF-8 form data and returns the
		/// whole response body. Any exception is logged and yields an empty string, never a throw.
		/// </summary>
		public static string SendPost(string host, string postData)
		{
			var result = string.Empty;

			Stream stream = null;
			
			WebResponse webResponse = null;

			HttpWebRequest httpWebRequest = null;
			
			StreamReader reader = null;

			try
			{
				// These ServicePointManager settings are process-wide, so they also affect every
				// other request made later in the process.
				ServicePointManager.Expect100Continue = ApiRequest.Expect100Continue;

				ServicePointManager.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;

				ServicePointManager.DefaultConnectionLimit = ApiRequest.ParallelConnectionLimit;

				host = host + "/draderel.php";

				httpWebRequest = (HttpWebRequest)WebRequest.Create(host);

				httpWebRequest.Method = "POST";

				var bytes = Encoding.UTF8.GetBytes(postData);

				httpWebRequest.ContentType = "application/x-www-form-urlencoded";

				httpWebRequest.ContentLength = bytes.Length;

				httpWebRequest.Proxy = ProxyUtils.DefaultProxy;

				httpWebRequest.Timeout = ApiRequest.Timeout;

				httpWebRequest.ServicePoint.Expect100Continue = ApiRequest.Expect100Continue;

				httpWebRequest.ServicePoint.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;

				httpWebRequest.ServicePoint.ConnectionLimit = ApiRequest.ParallelConnectionLimit;

				httpWebRequest.ServicePoint.ConnectionLeaseTimeout = ApiRequest.Timeout;

				httpWebRequest.ServicePoint.MaxIdleTime = ApiRequest.Timeout;

				stream = httpWebRequest.GetRequestStream();

				stream.Write(bytes, 0, bytes.Length);

				// The request stream must be closed before GetResponse so that the body is
				// complete when it is sent.
				stream.Close();

				webResponse = httpWebRequest.GetResponse();

				// stream is reused for the response stream; the request stream was already closed
				// above.
				stream = webResponse.GetResponseStream();

				reader = new StreamReader(stream);

				result = reader.ReadToEnd();

				if (reader != null) { ExceptionUtils.DoCatched(delegate { reader.Close(); }, false, Log.LogLevel.Verbose); }
				if (reader != null) { ExceptionUtils.DoCatched(delegate { reader.Dispose(); }, false, Log.LogLevel.Verbose); }
				// The anonymous delegates capture these locals, so setting them to null here makes
				// the finally block skip objects that are already released.
				if (reader != null) { ExceptionUtils.DoCatched(delegate { reader = null; }, false, Log.LogLevel.Verbose); }

				if (stream != null) { ExceptionUtils.DoCatched(delegate { stream.Close(); }, false, Log.LogLevel.Verbose); }
				if (stream != null) { ExceptionUtils.DoCatched(delegate { stream.Dispose(); }, false, Log.LogLevel.Verbose); }
				if (stream != null) { ExceptionUtils.DoCatched(delegate { stream = null; }, false, Log.LogLevel.Verbose); }

				if (httpWebRequest != null) { ExceptionUtils.DoCatched(delegate { httpWebRequest = null; }, false, Log.LogLevel.Verbose); }

				if (webResponse != null) { ExceptionUtils.DoCatched(delegate { webResponse.Close(); }, false, Log.LogLevel.Verbose); }
				if (webResponse != null) { ExceptionUtils.DoCatched(delegate { webResponse = null; }, false, Log.LogLevel.Verbose); }
			}
			catch (Exception ex)
			{
				WebException webException = null;

				ExceptionUtils.DoCatched(delegate
				{
					webException = ex as WebException;
				}, false, Log.LogLevel.Verbose);

				if (webException != null) { Log.ReleaseVerbose(webException.Status.ToString()); }

				Log.ReleaseVerbose(host);
				Log.ReleaseVerbose(ex.Message);
			}
			finally
			{
				if (reader != null) { ExceptionUtils.DoCatched(delegate { reader.Close(); }, false, Log.LogLevel.Verbose); }
				if (reader != null) { ExceptionUtils.DoCatched(delegate { reader.Dispose(); }, false, Log.LogLevel.Verbose); }
				if (reader != null) { ExceptionUtils.DoCatched(delegate { reader = null; }, false, Log.LogLevel.Verbose); }

				if (stream != null) { ExceptionUtils.DoCatched(delegate { stream.Close(); }, false, Log.LogLevel.Verbose); }
				if (stream != null) { ExceptionUtils.DoCatched(delegate { stream.Dispose(); }, false, Log.LogLevel.Verbose); }
				if (stream != null) { ExceptionUtils.DoCatched(delegate { stream = null; }, false, Log.LogLevel.Verbose); }

				if (httpWebRequest != null) { ExceptionUtils.DoCatched(delegate { httpWebRequest = null; }, false, Log.LogLevel.Verbose); }

				if (webResponse != null) { ExceptionUtils.DoCatched(delegate { webResponse.Close(); }, false, Log.LogLevel.Verbose); }
				if (webResponse != null) { ExceptionUtils.DoCatched(delegate { webResponse = null; }, false, Log.LogLevel.Verbose); }
			}

			return result;
		}

		/// <summary>
		/// Encrypts the given fields, posts them with retries over all three hosts and returns the
		/// reply fields. The result holds "success" set to "Y" with the decrypted fields merged in,
		/// or "N" when no host answered, the keys failed or the reply had no '&amp;'.
		/// </summary>
		public static Dictionary<string, string> send(Dictionary<string, string> sendDataDecodedDictionary)
		{
			var sendDataDecoded = string.Empty;

			var receiveDataDecoded = string.Empty;

			var dictionary = new Dictionary<string, string>();

			var key1 = string.Empty;
			var key2 = string.Empty;
			var retries = 0;
			var firstHost = string.Empty;
			var secondHost = string.Empty;
			var thirdHost = string.Empty;

			foreach (var keyValuePair in sendDataDecodedDictionary)
			{
				// Each entry becomes "&key=value" with the value stripped of control characters
				// and URL-encoded, so the string starts with '&', like the fixed request in
				// CheckCommunication.
				sendDataDecoded = sendDataDecoded + "&" + keyValuePair.Key + "=" + HttpUtility.UrlEncode(keyValuePair.Value.StripControlCharacters(), Encoding.Default).FixEncode();
			}

			var data = "&data=" + Crypter.Encrypt(sendDataDecoded);

			var random = new Random();

			var api_key = random.Next(100000000, 999999999).ToString().CalculateMd5Hash();

			var api_key2 = (api_key + Md5Add).CalculateMd5Hash();

			data = "api_key1=" + api_key + "&api_key2=" + api_key2 + data;

			// The drawn number picks which of the three servers is tried first, second and third.
			var num = random.Next(1, 6);

			if (num == 1)
			{
				firstHost = HostLicSrv1;

				secondHost = HostLicSrv2;

				thirdHost = HostLicSrv3;
			}
			if (num == 2)
			{
				firstHost = HostLicSrv1;

				secondHost = HostLicSrv3;

				thirdHost = HostLicSrv2;
			}
			if (num == 3)
			{
				firstHost = HostLicSrv2;

				secondHost = HostLicSrv1;

				thirdHost = HostLicSrv3;
			}
			if (num == 4)
			{
				firstHost = HostLicSrv2;

				secondHost = HostLicSrv3;

				thirdHost = HostLicSrv1;
			}
			if (num == 5)
			{
				firstHost = HostLicSrv3;

				secondHost = HostLicSrv1;

				thirdHost = HostLicSrv2;
			}
			if (num == 6)
			{
				firstHost = HostLicSrv3;

				secondHost = HostLicSrv2;

				thirdHost = HostLicSrv1;
			}

			// Each host gets two attempts, with a random 1000–4999 ms pause before every retry.
			// For example, if the first host fails twice and the second answers at once, retries
			// is 2 and usedHost is the second host.
			var receiveDataEncoded = Gateway.SendPost(firstHost, data);

			var usedHost = firstHost;

			if (string.IsNullOrEmpty(receiveDataEncoded))
			{
				retries++;
				Thread.Sleep(random.Next(1000, 5000));
				receiveDataEncoded = Gateway.SendPost(firstHost, data);

				if (string.IsNullOrEmpty(receiveDataEncoded))
				{
					retries++;
					Thread.Sleep(random.Next(1000, 5000));
					receiveDataEncoded = Gateway.SendPost(secondHost, data);

					usedHost = secondHost;

					if (string.IsNullOrEmpty(receiveDataEncoded))
					{
						retries++;
						Thread.Sleep(random.Next(1000, 5000));
						receiveDataEncoded = Gateway.SendPost(secondHost, data);

						if (string.IsNullOrEmpty(receiveDataEncoded))
						{
							retries++;
							Thread.Sleep(random.Next(1000, 5000));
							receiveDataEncoded = Gateway.SendPost(thirdHost, data);

							usedHost = thirdHost;

							if (string.IsNullOrEmpty(receiveDataEncoded))
							{
								retries++;
								Thread.Sleep(random.Next(1000, 5000));
								receiveDataEncoded = Gateway.SendPost(thirdHost, data);
							}
						}
					}
				}
			}

			// retries reaches 5 only when all six attempts have run, so this branch means every
			// host failed twice.
			if (retries == 5 && string.IsNullOrEmpty(receiveDataEncoded))
			{
				Log.Warning("All licenceservers seems to be offline.");

				dictionary.Add("success", "N");
			}
			else if (receiveDataEncoded.HasContent(false) && receiveDataEncoded.Contains("&"))
			{
				// A non-empty reply without '&' is not parsed and falls through to the corrupt
				// branch below.
				foreach (var pair in receiveDataEncoded.Split(new char[] { '&' }))
				{
					try
					{
						var array = pair.Split(new char[] { '=' });
						// Only the text between the first and second '=' is kept as the value. A
						// duplicate key throws and is logged, and the first value stays.
						dictionary.Add(array[0], array[1]);

						if (array[0] == "api_key1") { key1 = array[1]; }
						if (array[0] == "api_key2") { key2 = array[1]; }
						if (array[0] == "data") { receiveDataDecoded = array[1]; }
					}
					catch (Exception ex) { Log.Warning(ex); }
				}

				// Same key check as in CheckCommunication. The log line includes the host that
				// answered, to trace which server sent the bad keys.
				if (!key1.Equals(api_key2.CalculateMd5Hash()) || !key2.Equals((api_key2.CalculateMd5Hash() + Md5Add).CalculateMd5Hash()))
				{
					try
					{
						Log.Warning("API keys from the licenceserver are wrong. (#1Sent: {0} || #2Sent: {1} || #1Received: {2} || #2Received: {3} || Lizenzserver: {4} || ReceiveDataEncoded: {5})", new object[] { api_key, api_key2, key1, key2, usedHost, receiveDataEncoded });
					}
					catch { }

					dictionary.Add("success", "N");
				}
				else
				{
					dictionary.Add("success", "Y");

					// Only the encrypted "data" field is decrypted; its entries use the same
					// "&key=value" form as the request.
					var decrypted = Crypter.Decrypt(receiveDataDecoded);

					foreach (var entry in decrypted.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
					{
						try
						{
							var array2 = entry.Split(new char[] { '=' });
							// The indexer is used instead of Add, so a decrypted field replaces an
							// outer field of the same name instead of throwing.
							dictionary[array2[0]] = array2[1];
						}
						catch (Exception ex) { Log.Warning(ex); }
					}
				}
			}
			else
			{
				// Reached when a reply came back empty before all five retries ran, or when it was
				// non-empty but had no '&'.
				Log.Warning("receiveDataDecoded was corrupt");

				ExceptionUtils.DoCatched(delegate
				{
					Log.Warning(receiveDataEncoded);
				}, false, Log.LogLevel.Verbose);

				dictionary.Add("success", "N");
			}

			return dictionary;
		}
	}
}
