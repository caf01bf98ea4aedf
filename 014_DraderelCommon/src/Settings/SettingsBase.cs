/*
 * Keeps settings as a two-level string store: named mappings, with the "Settings" mapping used as
 * flat key/value settings. Typed getters parse the strings back, and setters format values first.
 * Doubles become whole hundredths and DateTime values become Unix time. Chosen values can be
 * encrypted, and lists are held as JSON with type names. SetData must run before any getter or
 * setter, since every accessor works on the dictionaries it installs. The constructor calls it
 * with an empty mapping. GetDoubleSetting and GetSdMapping accept both the hundredths format and
 * plain decimal text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Reflection;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Settings
{
    public class SettingsBase
    {
        /// <summary>
        /// The flat key/value settings, taken from the "Settings" entry of mappings in SetData.
        /// </summary>
        private Dictionary<string, string> settings;
        private Dictionary<string, Dictionary<string, string>> mappings;
        private Assembly assembly;

        protected SettingsBase()
        {
            SetData(new Dictionary<string, Dictionary<string, string>>());
        }
        /// <summary>
        /// Copies each inner dictionary into a new one. The strings inside are immutable, so the
        /// copy shares no mutable state with this object. A null inner dictionary makes the
        /// Dictionary constructor throw ArgumentNullException.
        /// </summary>
        protected Dictionary<string, Dictionary<string, string>> GetMappingsCopy()
        {
            var copy = new Dictionary<string, Dictionary<string, string>>();
            foreach (var key in this.mappings)
            {
                copy[key.Key] = Copy(key.Value);
            }
            return copy;
        }

        private static Dictionary<string, string> Copy(Dictionary<string, string> dictionary)
        {
            return new Dictionary<string, string>(dictionary);
        }

        /// <summary>
        /// Replaces the stored mappings with the passed object itself, not a copy. It then points
        /// settings at the mapping's "Settings" entry, so later changes through either dictionary
        /// show up in the data returned by GetData.
        /// </summary>
        public void SetData(Dictionary<string, Dictionary<string, string>> mapping)
        {
            this.mappings = mapping;
            SetData(this.mappings.Get("Settings"));
        }

        public void SetData(Dictionary<string, string> setting)
        {
            this.settings = setting;
        }

        public Dictionary<string, Dictionary<string, string>> GetData()
        {
            return this.mappings;
        }

        /// <summary>
        /// The new instance shares this object's dictionaries by reference, so a setter called on
        /// either one changes both.
        /// </summary>
        public T To<T>() where T : SettingsBase, new()
        {
            var result = new T();
            result.settings = this.settings;
            result.mappings = this.mappings;
            return result;
        }


        protected String GetSetting(string key)
        {
            return GetSetting(key, false);
        }
        protected String GetSetting(string key, String defaultValue)
        {
            return GetSetting(key, defaultValue, false);
        }
        protected String GetSetting(string key, bool encrypted)
        {
            return GetSetting(key, null, encrypted);
        }

        /// <summary>
        /// Decryption runs on the raw stored value before the null check. The default applies only
        /// when that result is null, so an empty string is returned as it is.
        /// </summary>
        protected String GetSetting(string key, String defaultValue, bool encrypted)
        {
            var value = encrypted ? Crypter.Decrypt(settings.Get(key)) : settings.Get(key);
            if (value == null)
            {
                value = defaultValue;
            }
            return value;
        }

        protected Dictionary<string, string> GetSettings()
        {
            return this.settings;
        }

        /// <summary>
        /// A double is turned into hundredths before storing: 12.34 becomes 1234, written as text.
        /// The int is then passed to the three-argument overload, where it takes the plain text
        /// branch and is not scaled twice.
        /// </summary>
        protected void SetSetting(string key, object value)
        {
            if (value != null && (value is double || value is double?))
            {
                int tmpValue = Convert.ToInt32((double)value * 100);
                SetSetting(key, tmpValue, false);
                return;
            }
            if (value != null && value is DateTime)
            {
                try
                {
                    // Stores a DateTime as Unix time. If TimeUtils.DateTimeToUnix throws, the
                    // DateTime is written as text instead, and the DateTime getters read that form
                    // back through DateTime.Parse.
                    SetSetting(key, Draderel.Utils.TimeUtils.DateTimeToUnix((DateTime)value), false);
                }
                catch
                {
                    SetSetting(key, value, false);
                }
            }
            else
            {
                SetSetting(key, value, false);
            }
        }

        /// <summary>
        /// Same conversions as the two-argument overload. When encrypted is true, the text is
        /// encrypted after formatting, so encrypted values must be read with GetSetting(key, true).
        /// </summary>
        protected void SetSetting(string key, object value, bool encrypted)
        {
            if (value != null && (value is double || value is double?))
            {
                int tmpValue = Convert.ToInt32((double)value * 100);
                settings[key] = encrypted ? Crypter.Encrypt(Draderel.Utils.TextUtils.ToString(tmpValue, false)) : Draderel.Utils.TextUtils.ToString(tmpValue, false);
                return;
            }
            if (value != null && value is DateTime)
            {
                try
                {
                    settings[key] = encrypted ? Crypter.Encrypt(Draderel.Utils.TextUtils.ToString(Draderel.Utils.TimeUtils.DateTimeToUnix((DateTime)value), false)) : Draderel.Utils.TextUtils.ToString(Draderel.Utils.TimeUtils.DateTimeToUnix((DateTime)value), false);
                }
                catch
                {
                    settings[key] = encrypted ? Crypter.Encrypt(Draderel.Utils.TextUtils.ToString(value, false)) : Draderel.Utils.TextUtils.ToString(value, false);
                }
            }
            else
            {
                settings[key] = encrypted ? Crypter.Encrypt(Draderel.Utils.TextUtils.ToString(value, false)) : Draderel.Utils.TextUtils.ToString(value, false);
            }
        }

        protected void RemoveSetting(string key)
        {
            settings.Remove(key);
        }

        protected bool GetBoolSetting(string key)
        {
            return GetBoolSetting(key, false);
        }

        /// <summary>
        /// The stored text goes to CatchParseErrors with bool.Parse and defaultValue. Only the text
        /// forms bool.Parse accepts, such as "True" or "false", give a value other than the
        /// default.
        /// </summary>
        protected bool GetBoolSetting(string key, bool defaultValue)
        {
            String setting = settings.Get(key);
            bool result = setting.CatchParseErrors(bool.Parse, defaultValue);
            return result;
        }

        protected bool? GetBoolSetting(string key, bool? defaultValue)
        {
            String setting = settings.Get(key);
            bool? result = setting.CatchParseErrors((string value) => { return bool.Parse(value); }, defaultValue);
            return result;
        }

        /// <summary>
        /// A missing key gives a null string, and DeserializeObject throws ArgumentNullException
        /// for it. That case returns an empty list without logging. Other failures are logged as
        /// warnings and also return an empty list.
        /// </summary>
        protected List<object> GetListSetting(string key)
        {
            var result = new List<object>();
            try
            {
                // TypeNameHandling.All with simple assembly names must match SetListSetting, so
                // elements come back as the types they were saved as.
                result = JsonConvert.DeserializeObject<List<object>>(this.GetSetting(key),new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All,
                    TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple
                });
            }
            catch (ArgumentNullException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }
        
        /// <summary>
        /// The default is used only when the key is missing. A parse failure is logged and still
        /// returns an empty list, not the default.
        /// </summary>
        protected List<object> GetListSetting(string key, List<object> defaultValue)
        {
            var result = new List<object>();
            try
            {
                result = JsonConvert.DeserializeObject<List<object>>(this.GetSetting(key), new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All,
                    TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple
                });
            }
            catch (ArgumentNullException)
            {
                result = defaultValue; 
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        /// <summary>
        /// The JSON is indented and holds type names, and is stored as a normal string setting.
        /// </summary>
        protected void SetListSetting(string key, List<object> value)
        {
            string setting = JsonConvert.SerializeObject(value, Formatting.Indented, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All,
                    TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple
            });
            SetSetting(key, setting);
        }

        protected T GetCustomSetting<T>(string key) where T : struct
        {
            return JsonConvert.DeserializeObject<T>(this.GetSetting(key));
        }
        protected void SetCustomSetting<T>(string key, T value)
        {
            SetSetting(key, JsonConvert.SerializeObject(value));
        }

        protected long GetIntSetting(string key)
        {
            return GetIntSetting(key, 0);
        }
        /// <summary>
        /// The int default is widened to long, and the text is parsed with long.Parse.
        /// </summary>
        protected long GetIntSetting(string key, int defaultValue)
        {
            String setting = settings.Get(key);
            long result = setting.CatchParseErrors(long.Parse, defaultValue);
            return result;
        }

        /// <summary>
        /// Text containing a comma or dot is parsed directly as a double ("12.50" gives 12.5).
        /// Otherwise it is taken as hundredths ("1250" gives 12.5). The default is scaled to match:
        /// 999999.99 becomes 99999999 and comes back as 999999.99.
        /// </summary>
        protected Double GetDoubleSetting(string key, double defaultValue)
        {
            String setting = settings.Get(key);
            if (setting.HasContent())
            {
                if (setting.Contains(",") || setting.Contains("."))
                {
                    return setting.CatchParseErrors(double.Parse, defaultValue);
                }
            }
            return setting.CatchParseErrors(long.Parse, Convert.ToInt64(defaultValue * 100)) / 100.0;
        }

        protected Double GetDoubleSetting(string key)
        {
            String setting = settings.Get(key);
            if (setting.HasContent())
            {
                if (setting.Contains(",") || setting.Contains("."))
                {
                    return setting.CatchParseErrors(double.Parse, 0);
                }
            }
            return setting.CatchParseErrors(long.Parse, 0) / 100.0;
        }

        /// <summary>
        /// Empty or missing gives null. An integer is read as Unix time. Other text goes to
        /// DateTime.Parse, with DateTime.Now passed as the fallback.
        /// </summary>
        protected DateTime? GetDateTimeSettingsNullable(string key)
        {
            String setting = GetSetting(key);
            if (!setting.HasContent())
            {
                return null;
            }
            try
            {
                // Convert.ToInt32 throws FormatException for non-numeric text, which sends the
                // DateTime.Parse fallback below to work on dates written as text.
                return Draderel.Utils.TimeUtils.UnixToDateTime(Convert.ToInt32(setting));
            }
            catch
            {
                return setting.CatchParseErrors(DateTime.Parse, DateTime.Now);
            }
        }

        protected DateTime GetDateTimeSettings(string key)
        {
            String setting = GetSetting(key);
            if (!setting.HasContent())
            {
                // A missing value yields the current time, not DateTime.MinValue.
                return DateTime.Now;
            }
            try
            {
                return Draderel.Utils.TimeUtils.UnixToDateTime(Convert.ToInt32(setting));
            }
            catch
            {
                return setting.CatchParseErrors(DateTime.Parse, DateTime.Now);
            }
        }

        protected DateTime GetDateTimeSettings(string key, DateTime defaultValue)
        {
            String setting = GetSetting(key);
            if (!setting.HasContent())
            {
                return defaultValue;
            }
            try
            {
                return Draderel.Utils.TimeUtils.UnixToDateTime(Convert.ToInt32(setting));
            }
            catch
            {
                return setting.CatchParseErrors(DateTime.Parse, defaultValue);
            }
        }

        protected T GetEnumSetting<T>(string key) where T : struct
        {
            String setting = settings.Get(key);
            // Decodes the stored text with default(T) as the fallback, which is the enum member
            // whose value is 0.
            return setting.DecodeEnum<T>(default(T));
        }

        protected Dictionary<long, bool> GetIbMapping(string key)
        {
            // Keys are parsed as long with 0 passed as the fallback, so any keys that are not
            // numbers all fall back to 0.
            return GetMapping(key).Convert(
                (skey) => skey.CatchParseErrors(long.Parse, 0),
                (dvalue) => dvalue.CatchParseErrors(bool.Parse, false)
            );
        }

        protected Dictionary<long, long> GetIiMapping(string key)
        {
            return GetMapping(key).Convert(
                (skey) => skey.CatchParseErrors(long.Parse, 0),
                (dvalue) => dvalue.CatchParseErrors(long.Parse, 0)
            );
        }

        protected Dictionary<long, string> GetIsMapping(string key)
        {
            return GetMapping(key).Convert(
                (skey) => skey.CatchParseErrors(long.Parse, 0),
                (dvalue) => dvalue.ToString()
            );
        }

        protected Dictionary<string, long> GetSiMapping(string key)
        {
            return GetMapping(key).Convert(
                (skey) => skey.ToString(),
                (dvalue) => dvalue.CatchParseErrors(long.Parse, 0)
            );
        }

        /// <summary>
        /// Values use the same two formats as GetDoubleSetting: decimal text is taken as it is, and
        /// integer text is divided by 100.
        /// </summary>
        protected Dictionary<string, double> GetSdMapping(string key)
        {
            return GetMapping(key).Convert(
                (skey) => skey.ToString(),
                (dvalue) => {
                    if (dvalue.HasContent())
                    {
                        if (dvalue.Contains(",") || dvalue.Contains("."))
                        {
                            return dvalue.CatchParseErrors(double.Parse, 0);
                        }
                    }
                    return dvalue.CatchParseErrors(long.Parse, 0) / 100.0;
                }
            );
        }

        protected Dictionary<string, string> GetMapping(string key)
        {
            return mappings.Get(key);
        }

        /// <summary>
        /// Formats every key and value with TextUtils.ToString before storing. The hundredths
        /// conversion in ArtikelSettings happens before this call.
        /// </summary>
        protected void SetMapping<K, V>(string key, Dictionary<K, V> value)
        {
            this.mappings.Set(key, value.Convert(Draderel.Utils.TextUtils.ToString, Draderel.Utils.TextUtils.ToString));
        }

        protected void SetMapping(string key, Dictionary<string, string> value)
        {
            this.mappings.Set(key, value);
        }

        protected bool IsGuiSetterOnly(string key)
        {
            return false;
        }

        /// <summary>
        /// A new list is built on each access.
        /// </summary>
        private List<string> allowedAssemblyNames
        {
            get {
                var allowed = new List<string>();
                allowed.Add("Draderel");
                allowed.Add("Installer");
                allowed.Add("LicenceChanger");
                return allowed;
            }
        }

        /// <summary>
        /// Caches the entry assembly on first use. Returns false only when an entry assembly exists
        /// and its name, compared case-insensitively, contains none of the allowed names.
        /// </summary>
        protected bool IsAllowed()
        {
            try
            {
                if (this.assembly == null)
                {
                    this.assembly = Assembly.GetEntryAssembly();
                }
                if (this.assembly != null)
                {
                    try
                    {
                        return this.allowedAssemblyNames.Any(name => this.assembly.GetName().Name.ToLower().Contains(name.ToLower().Trim()));
                    }
                    catch
                    {
                        // Ignore
                    }
                }
            }
            catch
            {
                // Ignore
            }
            // Reached when there is no entry assembly, or when the lookup or the name check
            // throws. Each of these cases returns true.
            return true;
        }
    }
}
