/*
 * Tracks which application version is installed for the current instance and asks a remote service
 * which versions it accepts. The installed version is read from and written to a per-instance
 * uninstall registry key, falling back to the newest entry of the built-in release list.
 * GetUnicornVersion posts a hashed-nonce handshake and accepts the reply only when its key matches
 * a hash chained from the same nonce. It then returns the minimum and maximum versions named in
 * that reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common
{
    /// <summary>
    /// Version helper methods
    /// </summary>
    public static class VersionUtils
    {
        /// <summary>
        /// Versions of the application since version 2.0.0.0
        /// </summary>
        public static readonly List<Version> Versions = new List<Version>()
        {
            new Version(2,1,0,32),
            new Version(2,1,0,31),
            new Version(2,1,0,30),
            new Version(2,1,0,29),
            new Version(2,1,0,28),
            new Version(2,1,0,27),
            new Version(2,1,0,26),
            new Version(2,1,0,25),
            new Version(2,1,0,24),
            new Version(2,1,0,23),
            new Version(2,1,0,22),
            new Version(2,1,0,21),
            new Version(2,1,0,20),
            new Version(2,1,0,19),
            new Version(2,1,0,18),
            new Version(2,1,0,17),
            new Version(2,1,0,16),
            new Version(2,1,0,15),
            new Version(2,1,0,14),
            new Version(2,1,0,13),
            new Version(2,1,0,12),
            new Version(2,1,0,11),
            new Version(2,1,0,10),
            new Version(2,1,0,9),
            new Version(2,1,0,8),
            new Version(2,1,0,7),
            new Version(2,1,0,6),
            new Version(2,1,0,5),
            new Version(2,1,0,4),
            new Version(2,1,0,3),
            new Version(2,1,0,2),
            new Version(2,1,0,1),
            new Version(2,1,0,0),
            new Version(2,0,4,1),
            new Version(2,0,4,0),
            new Version(2,0,3,1),
            new Version(2,0,3,0),
            new Version(2,0,2,5165),
            new Version(2,0,2,5061),
            new Version(2,0,2,4962),
            new Version(2,0,2,4936),
            new Version(2,0,2,4918),
            new Version(2,0,2,4905),
            new Version(2,0,1,0),
            new Version(2,0,0,7),
            new Version(2,0,0,6),
            new Version(2,0,0,5),
            new Version(2,0,0,4),
            new Version(2,0,0,3),
            new Version(2,0,0,2),
            new Version(2,0,0,1),
            new Version(2,0,0,0)
        };
        /// <summary>
        /// The instance name fills the placeholder, so each instance keeps its version under its
        /// own uninstall key.
        /// </summary>
        private const string Format = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\telmevik software - unicorn 2 ({0})";

        const string Url = "http://storage.example/api.php";
        const string Md5add = "YOUR_API_SALT";

        /// <summary>
        /// Gets the standardversion.
        /// </summary>
        /// <value>The standardversion.</value>
        public static Version Standardversion
        {
            get
            {
                // Sorting by value rather than taking the first element makes the result
                // independent of list order; with the entries above it is 2.1.0.32.
                return Versions.OrderByDescending(v => v).First();
            }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public static Version Version
        {
            get
            {
                try
                {

                    RegistryAccess reg = RegistryAccess.Get(string.Format(Format, UnicornInstance.InstanceName), true);

                    // When the stored value has no content, the newest known version is reported
                    // instead of a parsed one.
                    if (reg["ApplicationVersion"].HasContent())
                        return new Version(reg["ApplicationVersion"]);

                    return Standardversion;
                }
                catch (KeyNotFoundException)
                {
                    // A missing key is answered by writing Standardversion through the setter,
                    // wrapped in ExceptionUtils.DoCatched at warning level, and the getter still
                    // returns Standardversion.
                    ExceptionUtils.DoCatched(() =>
                    {
                        Version = Standardversion;
                    }, false, Log.LogLevel.Warning);
                    return Standardversion;
                }
                catch (InvalidOperationException)
                {
                    return Standardversion;
                }
            }
            set
            {
                RegistryAccess reg = RegistryAccess.Get(string.Format(Format, UnicornInstance.InstanceName), true, true);

                // The same value is written as ApplicationVersion and DisplayVersion in the
                // uninstall key, and as ApplicationVersion in the instance's own registry key, so
                // readers of either location see it.
                reg["ApplicationVersion"] = value.ToString();
                reg["DisplayVersion"] = value.ToString();

                RegistryAccess instanceRegistry = RegistryAccess.Get(true);

                instanceRegistry["ApplicationVersion"] = value.ToString();
            }
        }

        /// <summary>
        /// Gets the unicorn version.
        /// </summary>
        /// <param name="wawiVersion">Version of the wawi.</param>
        /// <returns>Dictionary.</returns>
        public static Dictionary<string, Version> GetUnicornVersion(Version wawiVersion)
        {
            string action = "getVersion";
            var fields = new Dictionary<string, string>();
            byte[] randomBytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // The four random bytes give an unsigned value that is reduced modulo 899999999 and
            // shifted up, so the nonce always has nine digits, from 100000000 to 999999998; a
            // random value of 5 gives 100000005.
            int nonce = 100000000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 899999999u);
            string apikey1 = nonce.ToString().CalculateMd5Hash();
            // The second key chains the first hash with the constant suffix, and a valid reply key
            // must chain it once more, which ties each reply to this request's nonce.
            string apikey2 = (apikey1 + Md5add).CalculateMd5Hash();
            fields["api_key1"] = apikey1;
            fields["api_key2"] = apikey2;
            fields["action"] = action;
            fields["major"] = wawiVersion.Major.ToString();
            fields["minor"] = wawiVersion.Minor.ToString();
            // The version parts are renamed for the request: Build is sent as release and Revision
            // as build.
            fields["release"] = wawiVersion.Build.ToString();
            fields["build"] = wawiVersion.Revision.ToString();

            string post = string.Empty;
            foreach (var field in fields)
            {
                // Each pair is appended as &key=value, so the body starts with an ampersand.
                post += "&" + field.Key + "=" + field.Value;
            }

            var request = new MyWebRequest(Url, "POST", post);
            string response = request.GetResponse();
            bool gotValidAnser = false;
            try
            {
                if (response.HasContent())
                {
                    var answer = JsonConvert.DeserializeObject<AnswerState>(response);
                    // Only states 100 and 101 with the matching key mark the answer valid. State
                    // 102 returns null at once, and any other state, or a reply that fails to
                    // deserialize, leads to null below.
                    if (answer.state == 100 || answer.state == 101)
                        if (answer.key.Equals((fields["api_key2"] + Md5add).CalculateMd5Hash()))
                            gotValidAnser = true;

                    if (answer.state == 102)
                    {
                        Log.Warning("EANPortal Authentification is not valid.");
                        return null;
                    }
                }
            }
            catch
            {

            }

            if (gotValidAnser)
            {
                // The body is parsed a second time as the full answer type. Each of minVersion and
                // maxVersion is added only when present, so the returned dictionary can be empty.
                var answerObject = JsonConvert.DeserializeObject<Answer>(response);
                var versionanswer = answerObject != null ? answerObject.answer : null;

                if (versionanswer != null)
                {
                    var versiondictionary = new Dictionary<string, Version>();

                    if (versionanswer.minVersion.HasContent())
                        versiondictionary.Add("minVersion", Version.Parse(versionanswer.minVersion));

                    if (versionanswer.maxVersion.HasContent())
                        versiondictionary.Add("maxVersion", Version.Parse(versionanswer.maxVersion));

                    return versiondictionary;
                }
            }

            return null;
        }
    }
}
