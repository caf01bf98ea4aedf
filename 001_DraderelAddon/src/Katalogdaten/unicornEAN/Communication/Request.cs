/*
 * Sends an authenticated, encrypted request to an "/api.php" endpoint and turns the JSON reply
 * into an Answer. BuildParameters derives two MD5 keys from a random number and the configured
 * key, and encrypts the action together with its parameters. Send posts these values and accepts
 * the reply only if its key matches MD5(api_key2 + configured key) and its state is 100; it then
 * URL-decodes the product fields. The configuration sits in static fields, so each newly
 * constructed Request replaces the URL, key and method used by every instance.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Draderel.Common;
using Draderel.Common.Logging;
using Draderel.Utils;
using Draderel.Common.Utils;
using Draderel.Addon.Katalogdaten.unicornEAN.Response;
using Answer = Draderel.Addon.Katalogdaten.unicornEAN.Response.Answer;
using Answers = Draderel.Addon.Katalogdaten.unicornEAN.Response.Answers;
using AnswerState = Draderel.Addon.Katalogdaten.unicornEAN.Response.AnswerState;
using Newtonsoft.Json;

namespace Draderel.Addon.Katalogdaten.unicornEAN.Communication
{
    public class Request
    {
        private static string REQUEST_METHOD = "POST";

        private static string MD5_ADD;
        private static string URL;

        /// <summary>
        /// Set to false at the start of each Send and to true only for a verified reply with state
        /// 100.
        /// </summary>
        public bool answerIsValid;
        /// <summary>
        /// Only starts as true and is never set back to true, so it stays false once a reply has
        /// failed to parse or verify.
        /// </summary>
        public bool serverIsValid = true;

        public Request(string apikey, string url, string method)
        {
            MD5_ADD = apikey;
            URL = url + "/api.php";
            // Upper-cased, so for example "post" becomes "POST".
            REQUEST_METHOD = method.ToUpper();
        }

        /// <summary>
        /// Reads four cryptographic random bytes as an unsigned integer and reduces it modulo the
        /// range width, so the result runs from minValue up to but excluding maxValue. It assumes
        /// maxValue is greater than minValue.
        /// </summary>
        private static int NextSecureNumber(int minValue, int maxValue)
        {
            var bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return minValue + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(maxValue - minValue));
        }

        private static Dictionary<string, object> BuildParameters(string action, Dictionary<string, string> parameterDic)
        {
            var parameter = new Dictionary<string, object>();
            // The upper bound is exclusive, so the number has nine digits and lies between
            // 100000000 and 999999998.
            var rand_api_1 = NextSecureNumber(100000000, 999999999).ToString();
            var key1 = HashUtils.CalculateMd5Hash(rand_api_1);
            // key2 ties the random key1 to the configured key, and Send later checks the reply
            // against a hash of key2.
            var key2 = HashUtils.CalculateMd5Hash(key1 + MD5_ADD);

            parameter["api_key1"] = key1;
            parameter["api_key2"] = key2;

            var stringBuilder = new StringBuilder();
            stringBuilder.Append("action=" + action);

            foreach (KeyValuePair<string, string> entry in parameterDic)
            {
                // Pairs with an empty key or an empty value are dropped rather than sent.
                if (!TextUtils.HasContent(entry.Key) || !TextUtils.HasContent(entry.Value)) continue;
                var key = entry.Key;
                var value = entry.Value;

                // Control characters are stripped before the text is URL-encoded with the system
                // default encoding.
                key = HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(key), Encoding.Default));
                value = HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(value), Encoding.Default));

                stringBuilder.Append("&" + key + "=" + value);
            }
            // Only the action-and-parameter string is encrypted; the two keys are sent as plain
            // values.
            parameter["data"] = Common.Crypter.Encrypt(stringBuilder.ToString());
            return parameter;
        }

        public Answer Send(string action, Dictionary<string, string> parameterDic)
        {
            var parameterString = string.Empty;
            var parameter = BuildParameters(action, parameterDic);
            answerIsValid = false;

            foreach (var pair in parameter)
            {
                // Each pair is prefixed with "&", so the body begins with "&", as in
                // "&api_key1=…&api_key2=…&data=…".
                parameterString += "&" + pair.Key + "=" + pair.Value;
            }

            var wR = new MyWebRequest(URL, REQUEST_METHOD, parameterString);
            var result = wR.GetResponse();

            try
            {
                if (TextUtils.HasContent(result))
                {
                    var answerState = JsonConvert.DeserializeObject<AnswerState>(result);
                    // The server must echo MD5(api_key2 + configured key); on a mismatch
                    // answerIsValid stays false and Send returns null.
                    if (answerState.key.Equals(HashUtils.CalculateMd5Hash(parameter["api_key2"] + MD5_ADD)))
                    {
                        if (answerState.state == 100)
                            answerIsValid = true;
                        if (answerState.state == 100)
                            answerIsValid = true;
                    }
                    // State 102 returns null whether or not the key matched.
                    if (answerState.state == 102)
                    {
                        Log.Warning("EANPortal Authentification is not valid.");
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                // A reply that cannot be parsed, including one with a null key, marks the server
                // as invalid and leads to a null return.
                serverIsValid = false;
            }

            if (answerIsValid)
            {
                Answer answer = null;
                try
                {
                    // The reply is parsed a second time as a full Answer, because the state check
                    // read only the AnswerState fields.
                    answer = JsonConvert.DeserializeObject<Answer>(result);
                    Log.Verbose(result);

                    if (answer != null && answer.answer != null)
                    {
                        // Every string field except Id is URL-decoded in place, and null fields
                        // are skipped.
                        var ans = answer.answer;
                        if (ans.Attribute != null)
                            ans.Attribute = HttpUtility.UrlDecode(ans.Attribute);
                        if (ans.EAN != null)
                            ans.EAN = HttpUtility.UrlDecode(ans.EAN);
                        if (ans.Hersteller != null)
                            ans.Hersteller = HttpUtility.UrlDecode(ans.Hersteller);
                        if (ans.Kategorie != null)
                            ans.Kategorie = HttpUtility.UrlDecode(ans.Kategorie);
                        if (ans.Kurzbeschreibung != null)
                            ans.Kurzbeschreibung = HttpUtility.UrlDecode(ans.Kurzbeschreibung);
                        if (ans.Langbeschreibung != null)
                            ans.Langbeschreibung = HttpUtility.UrlDecode(ans.Langbeschreibung);
                        if (ans.MPN != null)
                            ans.MPN = HttpUtility.UrlDecode(ans.MPN);
                        if (ans.PortalID != null)
                            ans.PortalID = HttpUtility.UrlDecode(ans.PortalID);
                        if (ans.PortalName != null)
                            ans.PortalName = HttpUtility.UrlDecode(ans.PortalName);
                        if (ans.Produktbezeichnung != null)
                            ans.Produktbezeichnung = HttpUtility.UrlDecode(ans.Produktbezeichnung);
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged, not thrown. answer keeps the value it had at that
                    // moment, which is null if parsing itself failed.
                    Log.Warning("Could not get api answer");
                    Log.Warning("method: " + action);
                    Log.Warning("response: " + result);
                    Log.Warning(e);
                }
                return answer;
            }
            return null;
        }
    }
}
