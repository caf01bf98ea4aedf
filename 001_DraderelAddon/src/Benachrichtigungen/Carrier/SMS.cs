/*
 * Sends a delivery-day SMS to an order's customer. Send loads shop settings and the company
 * record, picks a sender name, renders message templates through generateText, and keeps the first
 * one under a length limit. It then reserves the message with the licence endpoint through
 * ReserveSMS, sends it through the Smstrade gateway, and reports the gateway's message id back
 * with UpdateSMS. ReserveSMS and UpdateSMS build the same hashed and encrypted request envelope.
 * generateTrackingLink shortens a carrier tracking URL for the template text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Draderel.Addon.de.smstrade.gateway;
using Draderel.Addon.Katalogdaten.unicornEAN.Response;
using Answer = Draderel.Addon.Katalogdaten.unicornEAN.Response.Answer;
using Answers = Draderel.Addon.Katalogdaten.unicornEAN.Response.Answers;
using AnswerState = Draderel.Addon.Katalogdaten.unicornEAN.Response.AnswerState;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Addon.Benachrichtigungen.Carrier
{
	public static class SMS
	{
        /// <summary>
        /// Endpoint that receives both the reserveSMS and updateSMS actions as a form POST.
        /// </summary>
        private const string Url = "http://storage.example/api.php";
        /// <summary>
        /// Appended to a hash before hashing again, both to derive api_key2 and to check the key in
        /// the reply.
        /// </summary>
        private const string Md5add = "YOUR_MD5_SALT";
        /// <summary>
        /// Sent as the authentification field inside the encrypted data of every request.
        /// </summary>
        private const string Auth = "YOUR_AUTHENTIFICATION_KEY";

		/// <summary>
		/// Shared across all calls: Send overwrites it with the shop's setting each time, and that
		/// value is used for the gateway call that follows.
		/// </summary>
		private static string ApiKey = "YOUR_SMSTRADE_API_KEY";

		/// <summary>
		/// Returns true once the gateway call has gone out without an exception, even if no message
		/// id comes back. Returns false if no template yields content, the reservation gives no id,
		/// or sending throws.
		/// </summary>
		public static bool Send(Sending sending, Common.Database.Unicorn.UShop shop)
		{
			string from = "Unicorn 2";
			string firmaName = string.Empty;
			string firmaUrl = string.Empty;

			// The inner wawi connection logs in with the shop's JtlAccess, so settings have to be
			// loaded before that login object exists. If no company row matches kFirma, firmaName
			// and firmaUrl stay empty.
			DatabaseConnector.DoWith(unicorn =>
			{
				DatabaseConnector.DoWith(wawi =>
				{
					var settings = SettingsConnector.LoadSettings(unicorn, shop);
					from = settings.BenachrichtigungSmsAbsender ?? from;
					// Assigned even when the setting is null, with no fallback to the previous
					// value.
					ApiKey = settings.SMSTradeApiKey;

					var jtlAccess = SettingsConnector.LoadSettings(unicorn, shop).JtlAccess;

					var firma = wawi.Select<TFirma>()
						.Where(TFirma.Columns.kFirma, jtlAccess.Company)
						.ExecuteFirst();

					if (firma != null)
					{
						firmaName = firma.Name;
						firmaUrl = firma.WWW;
					}
				},
				SettingsConnector.LoadSettings(unicorn, shop).JtlAccess as ILogin);
			},
			new UnicornLogin() as ILogin);

			// The company name replaces the sender only when the sender is still the built-in
			// default and the name has 1 to 11 characters. A configured sender is never
			// overridden.
			if (from.Equals("Unicorn 2") && firmaName.Length > 0 && firmaName.Length <= 11)
			{
				from = firmaName;
			}

			string msg = string.Empty;

			// Templates are tried in list order and the first rendered text under 320 characters
			// wins, so the list order decides how much detail is kept. Every generateText call may
			// issue a link-shortening request, so each pass can go over the network again.
			foreach (var text in msgtexte)
			{
				string msgTemp = generateText(text, sending, firmaName, firmaUrl);

				if (TextUtils.HasContent(msgTemp) && msgTemp.Length < 320)
				{					
					msg = msgTemp;
					break;
				}
			}

			// Runs only when no template rendered under 320 characters. It repeats the scan with a
			// 480-character limit.
			if (!TextUtils.HasContent(msg))
			{
				foreach (var text in msgtexte)
				{
					string msgTemp = generateText(text, sending, firmaName, firmaUrl);

					if (TextUtils.HasContent(msgTemp) && msgTemp.Length < 480)
					{
						msg = msgTemp;
						break;
					}
				}
			}

			// Last pass, with a 640-character limit. If this also finds nothing, Send returns
			// false without contacting any endpoint.
			if (!TextUtils.HasContent(msg))
			{
				foreach (var text in msgtexte)
				{
					string msgTemp = generateText(text, sending, firmaName, firmaUrl);

					if (TextUtils.HasContent(msgTemp) && msgTemp.Length < 640)
					{
						msg = msgTemp;
						break;
					}
				}
			}



			if (TextUtils.HasContent(msg))
			{
				// The reservation must succeed before anything is sent. A null or empty id skips
				// the send and leads to false.
				string id = ReserveSMS(sending.Kunde.Mobil, sending.Kunde.Kundennummer, $"{sending.Kunde.Anrede} {sending.Kunde.Vorname} {sending.Kunde.Nachname}");

				if (TextUtils.HasContent(id))
				{
					// Example: a licence "ABCD-EFGH-IJKL" becomes "ABCDEFGHIJKL" and then
					// "ABCDEF". If fewer than 6 characters remain, Substring throws, the catch
					// swallows it, and the undashed licence is used whole.
					var licence = DatabaseConnector.DoWith(licenceConnector => Lic.GetLicence(licenceConnector),
						new LicenceLogin() as ILogin).Replace("-", string.Empty);
					try
					{
						licence = licence.Substring(0, licence.Length - 6);
					}
					catch { }

					// This is a process-wide ServicePointManager setting, so it also affects other
					// HTTP requests made after this point.
					ServicePointManager.Expect100Continue = false;

					var httpgw = new Smstrade();
					httpgw.CookieContainer = new CookieContainer();
					// The shortened licence goes along as the ref parameter.
					httpgw.setOptionalParam("message_id", "1");
					httpgw.setOptionalParam("ref", licence);
					string[] callback = null;

					try
					{
						// A thrown exception is logged and returns false. The reservation made
						// above is then never updated.
						callback = httpgw.sendSMS(ApiKey, sending.Kunde.Mobil, msg, "gold", from);
					}
					catch (Exception ex)
					{
						Log.Warning(ex);
						return false;
					}

					// The second element of the gateway's reply is taken as the message id and
					// reported back. A reply that is missing or shorter skips the update.
					if (callback != null && callback.Length >= 2 && TextUtils.HasContent(callback[1]))
					{
						UpdateSMS(sending.Kunde.Mobil, id, callback[1]);
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the reservation id on success, null when the endpoint reports state 102, and an
		/// empty string for any other outcome, including an unreadable reply.
		/// </summary>
		private static string ReserveSMS(string mobileNumber, string kdnr, string kdname)
		{
            string id = string.Empty;
            string action = "reserveSMS";
            bool valid = false;

            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // api_key1 is the MD5 of a random nine-digit number, and api_key2 is the MD5 of
            // api_key1 plus Md5add. The reply counts as genuine only if its key equals the MD5 of
            // api_key2 plus Md5add.
            string apiKey = HashUtils.CalculateMd5Hash(new Random().Next(100000000, 999999999).ToString());
            string apiKeyMd5 = HashUtils.CalculateMd5Hash(apiKey + Md5add);

            parameters["api_key1"] = apiKey;
            parameters["api_key2"] = apiKeyMd5;

            var data = new StringBuilder();
            data.Append("action=" + action);
            // Each field is cleaned with DeleteBadFunctions and StripControlCharacters,
            // URL-encoded in the system default encoding, and then passed through FixEncode before
            // it is appended.
            data.Append("&authentification=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(Auth)), System.Text.Encoding.Default)));
            data.Append("&licence=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(DatabaseConnector.DoWith(licence => Lic.GetLicence(licence), new LicenceLogin() as ILogin))), System.Text.Encoding.Default)));
            data.Append("&sms=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(mobileNumber)), System.Text.Encoding.Default)));
            data.Append("&kdnr=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(kdnr)), System.Text.Encoding.Default)));
            data.Append("&kdname=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(kdname)), System.Text.Encoding.Default)));

            // Only the data field is encrypted. The two keys travel in plain form next to it.
            parameters["data"] = Crypter.Encrypt(data.ToString());

            string param = string.Empty;

            // Each pair is appended with a leading '&', so the body starts with '&'. Values are
            // appended without further encoding.
            foreach (var key in parameters)
            {
                param += "&" + key.Key + "=" + key.Value;
            }

            var mwr = new MyWebRequest(Url, "POST", param);

            var result = mwr.GetResponse();

            try
            {
                if (TextUtils.HasContent(result))
                {
                    AnswerState answer = Newtonsoft.Json.JsonConvert.DeserializeObject<AnswerState>(result);

                    // States 100 and 101 both count as success, but only when the returned key
                    // also checks out.
                    if (answer.state == 100 || answer.state == 101)
                    {
                        if (answer.key.Equals(HashUtils.CalculateMd5Hash(parameters["api_key2"] + Md5add)))
                        {
                            valid = true;
                        }
                    }

                    // State 102 is the only case that logs a warning and returns null.
                    if (answer.state == 102)
                    {
                        Log.Warning("SMS Authentification is not valid.");
						return null;
                    }
                }
            }
            catch
            {

            }

            // The same reply is parsed again, this time into the Answer shape, to read the
            // URL-encoded id.
            if (valid)
            {
                Answer answer = Newtonsoft.Json.JsonConvert.DeserializeObject<Answer>(result);

                if (answer != null && answer.answer != null)
                {
                    Answers answerItem = answer.answer;

                    if (answerItem.Id != null)
                    {
                        id = HttpUtility.UrlDecode(answerItem.Id);
                    }
                }
            }

            return id;
		}

		/// <summary>
		/// Uses the same envelope as ReserveSMS with the action updateSMS, plus the reservation id
		/// and the gateway message id.
		/// </summary>
		private static void UpdateSMS(string mobileNumber, string id, string messageId)
		{

            string action = "updateSMS";

            Dictionary<string, string> parameters = new Dictionary<string, string>();

            string apiKey = HashUtils.CalculateMd5Hash(new Random().Next(100000000, 999999999).ToString());
            string apiKeyMd5 = HashUtils.CalculateMd5Hash(apiKey + Md5add);

            parameters["api_key1"] = apiKey;
            parameters["api_key2"] = apiKeyMd5;

            var data = new StringBuilder();
            data.Append("action=" + action);
            data.Append("&authentification=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(Auth)), System.Text.Encoding.Default)));
            data.Append("&licence=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(DatabaseConnector.DoWith(licence => Lic.GetLicence(licence), new LicenceLogin() as ILogin))), System.Text.Encoding.Default)));
            data.Append("&sms=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(mobileNumber)), System.Text.Encoding.Default)));
            data.Append("&id=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(id)), System.Text.Encoding.Default)));
            data.Append("&messageId=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(SQLUtils.DeleteBadFunctions(messageId)), System.Text.Encoding.Default)));

            parameters["data"] = Crypter.Encrypt(data.ToString());

            string param = string.Empty;

            foreach (var key in parameters)
            {
                param += "&" + key.Key + "=" + key.Value;
            }

            var mwr = new MyWebRequest(Url, "POST", param);

            // The reply is read but not checked, so a failed update stays unnoticed by Send.
            var result = mwr.GetResponse();
        }

		/// <summary>
		/// Fills the placeholders from the sending and the company values, then blanks any
		/// placeholder left over. The surrounding spaces and line breaks stay in place, so a text
		/// with no date or platform ends up with runs of spaces. The length checks in Send are made
		/// on this final string.
		/// </summary>
		internal static string generateText(string text, Sending sending, string firmaName, string firmaUrl)
		{
			// This generic salutation is used for any Geschlecht value other than the two cases
			// below.
			var anrede = "Sehr geehrter Kunde";

			switch (sending.Kunde.Geschlecht)
			{
				case Common.Enums.Geschlecht.Männlich:
					anrede = $"Sehr geehrter Herr {sending.Kunde.Nachname}";
					break;
				case Common.Enums.Geschlecht.Weiblich:
					anrede = $"Sehr geehrte Frau {sending.Kunde.Nachname}";
					break;
			}

			text = text.Replace("[%ANREDE%]", anrede);
			// The marketplace order id takes priority over the wawi order id, and either one is
			// wrapped in parentheses, e.g. "(12345)".
			text = text.Replace("[%BESTELLNR%]", "(" + ((sending.MarketplaceOrderId != null && TextUtils.HasContent(sending.MarketplaceOrderId)) ? sending.MarketplaceOrderId : sending.WawiOrderId) + ")");

			// Example: an order date of 3 March 2024 becomes "vom 03.03.2024".
			if(sending.OrderDate.HasValue && TextUtils.HasContent(sending.OrderDate))
			{
				text = text.Replace("[%BESTELLDATUM%]", "vom " + sending.OrderDate.Value.ToString("dd.MM.yyyy"));
			}

			if(sending.Marketplace != null && TextUtils.HasContent(sending.Marketplace))
			{
				// The marketplace name "Dummy" is shown as the company name instead, e.g. "via "
				// plus firmaName.
				text = text.Replace("[%PLATTFORM%]", "via " +(sending.Marketplace.Equals("Dummy") ? firmaName : sending.Marketplace));
			}

			if(firmaName != null && TextUtils.HasContent(firmaName))
			{
				text = text.Replace("[%FIRMA%]", firmaName);
			}

			if (firmaUrl != null && TextUtils.HasContent(firmaUrl))
			{
				text = text.Replace("[%URL%]", firmaUrl);
			}

			if(TextUtils.HasContent(sending.Between))
			{
				text = text.Replace("[%UHRZEIT%]", string.Format("zwischen {0}", sending.Between));
			}

            if(TextUtils.HasContent(sending.Logistikparter))
			{
                text = text.Replace("[%LOGISTIKER%]", "mit " + sending.Logistikparter);

                // Tracking text is added only when both a carrier and an ident code are present
                // and the link could be built and shortened.
                if (TextUtils.HasContent(sending.IdentCode))
                {
                    var url = generateTrackingLink(sending.IdentCode, sending.Logistikparter);

                    if (TextUtils.HasContent(url))
                    {
                        text = text.Replace("[%TRACKING%]", $"Sendungsverfolgung: {url}");
                    }
                }
            }
			
			// Clears every placeholder that a missing value left unfilled, so no token reaches the
			// customer.
			text = text.Replace("[%ANREDE%]", string.Empty);
            text = text.Replace("[%BESTELLNR%]", string.Empty);
            text = text.Replace("[%BESTELLDATUM%]", string.Empty);
            text = text.Replace("[%PLATTFORM%]", string.Empty);
            text = text.Replace("[%FIRMA%]", string.Empty);
            text = text.Replace("[%URL%]", string.Empty);
            text = text.Replace("[%UHRZEIT%]", string.Empty);
            text = text.Replace("[%LOGISTIKER%]", string.Empty);
            text = text.Replace("[%TRACKING%]", string.Empty);

            return text;
		}

		private static string generateTrackingLink(string trackingId, string logistikpartner)
		{
            string slug = string.Empty;

            // Matching is on the lowercased carrier name, so only these exact names are
            // recognised, without extra spaces or other spellings.
            switch (logistikpartner.ToLower())
            {
                case "deutsche post":
                    slug = "deutsch-post";
                    break;
                case "dhl":
                    slug = "dhl-germany";
                    break;
                case "dpd":
                    slug = "dpd-de";
                    break;
                case "fedex":
                    slug = "fedex";
                    break;
                case "gls":
                    slug = "gls";
                    break;
                case "hermes":
                    slug = "hermes-de";
                    break;
                case "österreichische post":
                    slug = "austrian-post";
                    break;
                case "schweizer post":
                    slug = "swiss-post";
                    break;
                case "tnt":
                    slug = "tnt";
                    break;
                case "ups":
                    slug = "ups";
                    break;
                default:
                    slug = string.Empty;
                    break;
            }

            // Unknown carriers return early, so no shortener request is made for them.
            if (!TextUtils.HasContent(slug))
            {
                return string.Empty;
            }

            if (!TextUtils.HasContent(trackingId))
            {
                return string.Empty;
            }

            string link = $"https://track.aftership.com/{slug}/{trackingId.Trim()}";

            if (!TextUtils.HasContent(link))
            {
                return string.Empty;
            }

            // The current time makes the hash, and with it the six-character short-link keyword,
            // differ on each call for the same parcel, unless two calls fall in the same second.
            string contentToHash = $"{DateTime.Now.ToString()}{logistikpartner}{trackingId}";

            string md5 = HashUtils.CalculateMd5Hash(contentToHash);

            if (!TextUtils.HasContent(md5))
            {
                return string.Empty;
            }

            // format=simple asks the shortener for the bare short URL as the reply body. The long
            // tracking URL is escaped so that it survives as a single query value.
            string response = HttpUtils.Get($"http://shortlinks.example/yourls-api.php?signature=YOUR_YOURLS_SIGNATURE&action=shorturl&format=simple&title=Sendungsverfolgung&keyword={md5.Substring(0,6)}&url={Uri.EscapeDataString(link)}");

            if (!TextUtils.HasContent(response))
            {
                return string.Empty;
            }

            return response.Replace("http://", string.Empty).Trim();
        }

		/// <summary>
		/// Templates are ordered from the most detailed to the least, and Send keeps the first one
		/// that renders short enough. Later entries drop the order number, date, platform, time,
		/// carrier, closing and company in stages. The last entry has no placeholders at all.
		/// </summary>
		private static List<string> msgtexte = new List<string>()
		{
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLNR%] [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLNR%] [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLNR%] [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLNR%] [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] zugestellt.\r\n[%TRACKING%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] zugestellt.\r\n[%TRACKING%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLNR%] [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLNR%] [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"[%ANREDE%],\r\n\r\nIhre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.",
			"Ihre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]",
			"Ihre Bestellung wird Ihnen voraussichtlich im Laufe des heutigen Tages zugestellt.",
		};
	}
}
