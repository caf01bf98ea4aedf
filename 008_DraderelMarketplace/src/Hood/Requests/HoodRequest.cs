/*
 * Builds XML requests for the Hood API, posts them over HTTPS and routes each outcome to hooks
 * that subclasses implement. A subclass supplies the function name and the request body via ToXml,
 * usually starting from CreateApiContainer, which adds the provider login and the shared static
 * account login. Send builds the document, may skip sending when an auction request has no auction
 * elements, then calls Request for the raw reply and HandleResponse to read it. Every failure path
 * ends in OnError, and a successful reply ends in ParseResponse.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using PluginShop = Draderel.Common.Database.Unicorn.UShop;

namespace Draderel.Marketplace.Hood.Requests
{
	/// <summary>
	/// Subclasses supply one API function each. Callers set the static User and Password before
	/// calling Send, which runs the whole build-post-parse cycle.
	/// </summary>
	abstract class HoodRequest
	{
		#region Properties

		/// <summary>
		/// Written as the text of the function element, and compared in Send and HandleResponse
		/// against fixed names that choose special handling.
		/// </summary>
		public abstract string FunctionName { get; }
		
		public int AuctionsCount { get; set; }

		/// <summary>
		/// When true, Send posts insert, update and delete requests even if they hold no auction
		/// element.
		/// </summary>
		public bool DontCheckAuctionCount { get; set; }


		/// <summary>
		/// Defaults to false and is exposed through Response. Nothing in this class sets it.
		/// </summary>
		protected bool response = false;

		public bool Response
		{
			get { return this.response; }
			set { this.response = value; }
		}


		private const string providerUser = "YOUR_PROVIDER_USER";
		private const string providerPass = "YOUR_PROVIDER_PASSWORD";

		/// <summary>
		/// Static, so every request instance shares one account. Changing User or Password affects
		/// all requests built afterwards.
		/// </summary>
		protected static string user = string.Empty;
		/// <summary>
		/// Der Benutzername des Hood-Kontos.
		/// </summary>
		public static string User
		{
			get { return HoodRequest.user; }
			set { HoodRequest.user = value; }
		}

		protected static string password = string.Empty;
		/// <summary>
		/// Das Pwd des Hood-Kontos.
		/// </summary>
		public static string Password
		{
			get { return HoodRequest.password; }
			set { HoodRequest.password = value; }
		}

		#endregion

		#region Attributes

		/// <summary>
		/// Owned by one instance. CreateApiContainer writes the declaration into it, so subclasses
		/// build their request elements on this same document.
		/// </summary>
		protected XmlDocument basisContainer = new XmlDocument();


		#endregion

		#region Methods

		/// <summary>
		/// Must return the complete request document. Throwing ItemException makes Send return
		/// quietly, with no log and no OnError, while any other exception is reported.
		/// </summary>
		protected abstract XmlDocument ToXml(PluginShop shop);

		/// <summary>
		/// Called for a status of success, and for the functions listed in HandleResponse whatever
		/// their status.
		/// </summary>
		protected abstract void ParseResponse(XmlDocument responseFromServer);

		/// <summary>
		/// In this class it is only called by the shortcut in Send for auction requests with no
		/// auction element.
		/// </summary>
		protected abstract void SetSuccess();

		/// <summary>
		/// Receives a message and the request XML. The query is passed unmasked, so it can hold
		/// both passwords, and it is an empty string when the request could not be built.
		/// </summary>
		protected abstract void OnError(string error, string query);

		
		/// <summary>
		/// Appends the XML declaration to basisContainer but does not attach the returned api
		/// element. The caller must append it to the document after adding its own children.
		/// </summary>
		protected XmlElement CreateApiContainer()
		{
			this.basisContainer.AppendChild(
				this.basisContainer.CreateXmlDeclaration("1.0", "UTF-8", string.Empty));

			XmlElement apiContainer = this.basisContainer.CreateElement("api");

			apiContainer.SetAttributeNode(
				this.basisContainer.CreateAttribute("version"));
			apiContainer.SetAttribute("version", @"1.0");

			apiContainer.SetAttributeNode(
				this.basisContainer.CreateAttribute("user"));
			apiContainer.SetAttribute("user", providerUser);

			apiContainer.SetAttributeNode(
				this.basisContainer.CreateAttribute("password"));
			apiContainer.SetAttribute("password", providerPass);

			// Children are appended in a fixed order: function, then accountName, then
			// accountPass.
			XmlElement xmlFunction = this.basisContainer.CreateElement("function");
			xmlFunction.InnerText = this.FunctionName;

			XmlElement xmlUser = this.basisContainer.CreateElement("accountName");
			xmlUser.InnerText = HoodRequest.user;

			XmlElement xmlPassword = this.basisContainer.CreateElement("accountPass");
			xmlPassword.InnerText = HoodRequest.password;

			apiContainer.AppendChild(xmlFunction);
			apiContainer.AppendChild(xmlUser);
			apiContainer.AppendChild(xmlPassword);

			return apiContainer;
		}

		/// <summary>
		/// Rekursiv Knoten im DOM-XML suchen.
		/// </summary>
		/// <param name="list">Wurzelknoten</param>
		/// <param name="nodeName">Gesuchter Name</param>
		/// <returns>Gefundener Knoten</returns>
		public XmlNode FindNode(XmlNodeList list, string nodeName)
		{
			// Depth-first and pre-order, so the first match in document order wins and a parent is
			// checked before its descendants. The comparison is case-sensitive against the full
			// name, including any prefix, and null means no match.
			if (list.Count > 0)
			{
				// für alle elemente der Liste
				foreach (XmlNode current in list)
				{
					//ist der Knoten bereits der gesuchte Knoten?
					if (current.Name.Equals(nodeName))
						return current;

					//hat der einen Child?
					if (current.HasChildNodes)
					{
						//suche in diesem child
						XmlNode child = FindNode(current.ChildNodes, nodeName);

						// was gefunden?
						if (child != null)
							return child;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Startsuchereinstieg.
		/// </summary>
		/// <param name="doc">Document</param>
		/// <param name="nodeName">Knotenname</param>
		/// <returns>Knoten</returns>
		public XmlNode FindNode(XmlDocument doc, string nodeName)
		{
			// Starts at the document's own children. For example, with the declaration and then an
			// api element holding function, searching for function skips the declaration, which
			// has no children, then descends into api and returns function.
			XmlNodeList list = doc.ChildNodes;
			return FindNode(list, nodeName);
		}


		public void Send(PluginShop shop)
		{
			XmlDocument doc;
			try
			{
				doc = ToXml(shop);
			}
			catch (ItemException)
			{
				// ItemException ends the send with no log and no OnError.
				return;
			}
			catch (Exception ex)
			{
				Log.Warning("Could not create xml request", shop);
				Log.Warning(ex, shop);

				OnError("Could not create xml request", string.Empty);
				return;
			}

			// An insert, update or delete without any auction element is reported as success
			// without contacting the server. DontCheckAuctionCount turns this shortcut off, so an
			// empty request is posted.
			if (!DontCheckAuctionCount)
			{
				if (FunctionName.Equals("auctionInsert") ||
					FunctionName.Equals("auctionUpdate") ||
					FunctionName.Equals("auctionDelete"))
				{
					try
					{
						// Counts auction elements at any depth, so nested ones count too. An
						// exception here is only logged, and the request is still sent.
						if (doc.GetElementsByTagName("auction").Count == 0)
						{
							Log.ReleaseVerbose("No auctions found in Request");
							// SetSuccess runs through DoCatched, so an exception from it is caught
							// and logged at Verbose level and does not leave Send.
							ExceptionUtils.DoCatched(this.SetSuccess, false, Log.LogLevel.Verbose);
							return;
						}
					}
					catch (Exception ex)
					{
						Log.Warning(ex, shop);
					}
				}
			}

			string query = doc.OuterXml;

			string responseFromServer = null;
			// The lambda writes into the captured responseFromServer, and Profile returns only the
			// elapsed time.
			TimeSpan request = Draderel.Common.Profiler.Profile(() => { responseFromServer = this.Request(query, shop); });
			Log.ReleaseVerbose("{0}: Send {1} in {2} ms", "Hood", this.GetType().Name, request.TotalMilliseconds);

			if (responseFromServer == null)
				return;

			// Request reports its own failures through OnError and returns an empty string, so
			// such failures also reach this branch and produce a second OnError.
			if (!responseFromServer.HasContent())
			{
				Log.Warning("Response is empty", shop);
				this.OnError("Response is empty", query);
				return;
			}

			try
			{
				HandleResponse(responseFromServer, doc, query, shop);
				return;
			}
			catch (Exception ex)
			{
				Log.Warning("Could not handle response", shop);
				Log.Warning(ex, shop);

				OnError("Could not handle response", query);
			}
		}


		/// <summary>
		/// Parses the reply, then chooses handling first by the function name in the request and
		/// then by the status element in the reply.
		/// </summary>
		private void HandleResponse(string responseFromServer, XmlDocument doc, string query, PluginShop shop)
		{
			XmlDocument response = new XmlDocument();
			try
			{
				response.LoadXml(responseFromServer);
			}
			catch (Exception ex)
			{
				Log.Warning("Could not load response XML", shop);
				Log.Warning(ex, shop);

				OnError("Could not load response XML", query);
				return;
			}

			try
			{
				//bei Funktionen, welche einfach durch success mit oder ohne child-Knoten erfolgreich quittiert werden, diese abfangen.
				if (FindNode(doc, @"function").InnerText.Equals(@"shopCategoriesDelete") ||
					FindNode(doc, @"function").InnerText.Equals(@"orderList") ||
					FindNode(doc, @"function").InnerText.Equals(@"auctionList") ||
					FindNode(doc, @"function").InnerText.Equals(@"shopCategoriesList") ||
					FindNode(doc, @"function").InnerText.Equals(@"auctionInsert") ||
					FindNode(doc, @"function").InnerText.Equals(@"auctionSearch") ||
					FindNode(doc, @"function").InnerText.Equals(@"accountValidate"))
				{
					try
					{
						ParseResponse(response);
					}
					catch (Exception ex)
					{
						Log.Warning("Could not parse response\n" + ex.Message, shop);
						Log.Warning(ex, shop);

						OnError("Could not parse response", query);
					}
					return;
				}
			}
			catch (Exception ex)
			{
				// A request without a function element throws here. After OnError, processing
				// continues with the status check below.
				Log.Warning("Error in FindNode\n" + ex.Message, shop);
				Log.Warning(ex, shop);

				OnError("Error in FindNode", query);
			}

			XmlNode status;
			try
			{
				// Takes the first element named status anywhere in the reply.
				status = FindNode(response, @"status");
			}
			catch (Exception ex)
			{
				Log.Warning("Could not FindNode(status)\n" + ex.Message, shop);
				Log.Warning(ex, shop);

				OnError("Could not FindNode(status)", query);
				return;
			}

			if (status == null)
			{
				Log.Warning("Antwort ohne Responsestatus erhalten", shop);
				Log.Warning(response.ToString(), shop);

				OnError("Antwort ohne Responsestatus erhalten", query);
				return;
			}

			try
			{
				switch (status.InnerText)
				{
					case "success":
						try
						{
							ParseResponse(response);
						}
						catch (Exception ex)
						{
							Log.Warning("Could not parse response\n" + ex.Message, shop);
							Log.Warning(ex, shop);

							OnError("Could not parse response", query);
						}
						break;

					case "failed":
						// Takes the first message element in the reply. Its text becomes the
						// OnError message.
						XmlNode error = FindNode(response, @"message");
						if (error == null)
						{
							// With no message element, the raw reply text is searched for known
							// phrases. A hit reports the fixed marker "wurde nicht gefunden" so
							// callers can tell this case apart from "undefined".
							if (responseFromServer.Contains(@"auctionID or itemNumber not found") ||
								responseFromServer.Contains(@"exestiert nicht oder wurde gelöscht") ||
								responseFromServer.Contains(@"auctionID not numeric") ||
								responseFromServer.Contains(@"Die Auktion wurde nicht gefunden"))
							{
								Log.ReleaseVerbose(HideSecrets(query));
								OnError(@"wurde nicht gefunden", query);
								break;
							}

							// Logs the raw reply, which is not passed through HideSecrets.
							Log.ReleaseVerbose("Failed: \n" + responseFromServer);
							Log.ReleaseVerbose(HideSecrets(query));
							OnError(@"undefined", query);
							break;
						}

						Log.ReleaseVerbose(HideSecrets(query));
						OnError(error.InnerText, query);
						break;

					case "error":
						// Same pattern as failed, but it looks for an element named error in place
						// of message.
						XmlNode fault = FindNode(response, @"error");
						if (fault == null)
						{
							if (responseFromServer.Contains(@"auctionID or itemNumber not found") ||
								responseFromServer.Contains(@"exestiert nicht oder wurde gelöscht") ||
								responseFromServer.Contains(@"auctionID not numeric") ||
								responseFromServer.Contains(@"Die Auktion wurde nicht gefunden"))
							{
								Log.ReleaseVerbose(HideSecrets(query));
								OnError(@"wurde nicht gefunden", query);
								break;
							}

							Log.ReleaseVerbose("Error: \n" + responseFromServer);
							Log.ReleaseVerbose(HideSecrets(query));
							OnError(@"undefined", query);
							break;
						}

						Log.ReleaseVerbose(HideSecrets(query));
						OnError(fault.InnerText, query);
						break;

					default:
						Log.Warning("Ungültiger Responsestatus: " + status.InnerText, shop);
						Log.ReleaseVerbose(HideSecrets(query), shop);
						OnError("Ungültiger Responsestatus: " + status.InnerText, query);
						break;
				}

			}
			catch (Exception ex)
			{
				Log.Warning("Could not switch({0})\n" + ex.Message, shop, status.InnerText);
				Log.Warning(ex, shop);

				this.OnError(string.Format("Could not switch({0})", status.InnerText), query);
			}
		}


		/// <summary>
		/// Masks both the provider password attribute and the accountPass element in a query. For
		/// example, password="abc" becomes password="***". Singleline lets the dot match newlines,
		/// and the lazy .*? stops at the first closing tag.
		/// </summary>
		private static string HideSecrets(string query)
		{
			if (string.IsNullOrEmpty(query))
				return query;

			query = Regex.Replace(query, "password=\"[^\"]*\"", "password=\"***\"");
			return Regex.Replace(query, "<accountPass>.*?</accountPass>", "<accountPass>***</accountPass>", RegexOptions.Singleline);
		}


		/// <summary>
		/// Posts the query and returns the reply text. It returns string.Empty on any failure after
		/// calling OnError.
		/// </summary>
		private string Request(string query, PluginShop shop)
		{
			// These ServicePointManager settings are process-wide and are reset on every call, so
			// they affect all later HTTP connections, not just this request.
			ServicePointManager.Expect100Continue = true;
			ServicePointManager.UseNagleAlgorithm = Utils.ApiRequest.UseNagleAlgorithm;
			ServicePointManager.DefaultConnectionLimit = ApiRequest.ParallelConnectionLimit;

			string responseFromServer = string.Empty;
			Stream dataStream = null;
			WebResponse response = null;
			HttpWebRequest request = null;
			StreamReader reader = null;
			Stream responseStream = null;

			try
			{
				request = WebRequest.Create("https://www.hood.de/api.cfm") as HttpWebRequest;
				request.Method = "POST";
				// ContentLength must be the UTF-8 byte count, not the string length. For example,
				// "ü" is one char but two bytes.
				byte[] byteArray = Encoding.UTF8.GetBytes(query);
				request.ContentType = "text/xml; charset=UTF-8";
				request.ContentLength = byteArray.Length;
				request.Proxy = ProxyUtils.DefaultProxy;
				request.Timeout = Utils.ApiRequest.Timeout;
				request.ServicePoint.Expect100Continue = true;
				request.ServicePoint.UseNagleAlgorithm = Utils.ApiRequest.UseNagleAlgorithm;
				request.ServicePoint.ConnectionLimit = Utils.ApiRequest.ParallelConnectionLimit;
				// The same timeout value, in milliseconds, also limits connection lease and idle
				// time, so pooled connections are recycled on that schedule.
				request.ServicePoint.ConnectionLeaseTimeout = Utils.ApiRequest.Timeout;
				request.ServicePoint.MaxIdleTime = Utils.ApiRequest.Timeout;

				dataStream = request.GetRequestStream();
				dataStream.Write(byteArray, 0, byteArray.Length);
				dataStream.Close();
			}
			catch (Exception ex)
			{
				Log.Warning("Could not create WebRequest\n" + ex.Message, shop);
				Log.Warning(ex, shop);

				// Each close, dispose or reset runs in its own DoCatched, so one failing call does
				// not skip the rest. At this point only dataStream and request can be set.
				if (reader != null) ExceptionUtils.DoCatched(reader.Close, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(reader.Dispose, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Close, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Dispose, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Close, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Dispose, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, false, Log.LogLevel.Verbose);
				if (request != null) ExceptionUtils.DoCatched(() => request = null, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(response.Close, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(() => response = null, false, Log.LogLevel.Verbose);

				OnError(string.Format("Could not create WebRequest"), query);
				return responseFromServer;
			}

			try
			{
				// For HTTP error statuses GetResponse throws WebException, which the next catch
				// handles.
				WebResponse webresponse = request.GetResponse();
				if (webresponse != null)
				{
					responseStream = webresponse.GetResponseStream();
					if (responseStream != null)
					{
						reader = new StreamReader(responseStream);
						responseFromServer = reader.ReadToEnd();
						reader.Close();
					}
					else
					{
						Log.Warning("WebResponse.GetResponseStream() returned null", shop);
						Log.ReleaseVerbose(HideSecrets(query), shop);
					}

					webresponse.Close();
					webresponse = null;
				}
				else
				{
					Log.Warning("WebRequest.GetResponse() returned null", shop);
				}
			}
			catch (WebException ex)
			{
				Log.Warning("Could not read response stream\n" + ex.Message, shop);
				Log.Warning(ex, shop);

				try
				{
					// Stores the error response so the cleanup below closes it. The inner catch
					// ignores anything that goes wrong while reading its status.
					response = ex.Response;
					HttpWebResponse httpWebResponse = ex.Response as HttpWebResponse;
					if (httpWebResponse != null)
					{
						Log.Warning("Status Code: " + httpWebResponse.StatusCode, shop);
						Log.Warning("Status Description: " + httpWebResponse.StatusDescription, shop);
					}
				}
				catch
				{ }

				Log.ReleaseVerbose(HideSecrets(query));

				if (reader != null) ExceptionUtils.DoCatched(reader.Close, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(reader.Dispose, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Close, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Dispose, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Close, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Dispose, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, false, Log.LogLevel.Verbose);
				if (request != null) ExceptionUtils.DoCatched(() => request = null, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(response.Close, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(() => response = null, false, Log.LogLevel.Verbose);

				OnError("Could not read response stream", query);
			}
			catch (Exception ex)
			{
				Log.Warning("Could not read response stream\n" + ex.Message, shop);
				Log.Warning(ex, shop);

				Log.ReleaseVerbose(HideSecrets(query));

				if (reader != null) ExceptionUtils.DoCatched(reader.Close, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(reader.Dispose, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Close, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Dispose, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Close, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Dispose, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, false, Log.LogLevel.Verbose);
				if (request != null) ExceptionUtils.DoCatched(() => request = null, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(response.Close, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(() => response = null, false, Log.LogLevel.Verbose);

				OnError("Could not read response stream", query);
			}
			finally
			{
				// Runs on every path, including success. Drops CR LF pairs and tabs, and anything
				// before the declaration. For example, "\r\n<?xml ...?>\r\n<api>" becomes "<?xml
				// ...?><api>". This also strips those characters from text inside elements.
				if (responseFromServer.HasContent() && responseFromServer.Contains("<?xml"))
				{
					responseFromServer = responseFromServer.Replace("\r\n", "");
					responseFromServer = responseFromServer.Replace("\t", "");
					// On Windows this repeats the CR LF removal above. On systems where the
					// newline is a bare LF, it removes those as well.
					responseFromServer = responseFromServer.Replace(Environment.NewLine, "");
					responseFromServer = responseFromServer.Substring(responseFromServer.IndexOf("<?xml"));
				}

				// Variables already set to null in a catch block are skipped here, so objects are
				// not closed twice.
				if (reader != null) ExceptionUtils.DoCatched(reader.Close, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(reader.Dispose, false, Log.LogLevel.Verbose);
				if (reader != null) ExceptionUtils.DoCatched(() => reader = null, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Close, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(dataStream.Dispose, false, Log.LogLevel.Verbose);
				if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Close, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(responseStream.Dispose, false, Log.LogLevel.Verbose);
				if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, false, Log.LogLevel.Verbose);
				if (request != null) ExceptionUtils.DoCatched(() => request = null, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(response.Close, false, Log.LogLevel.Verbose);
				if (response != null) ExceptionUtils.DoCatched(() => response = null, false, Log.LogLevel.Verbose);
			}

			return responseFromServer;
		}

		#endregion

	}
}
