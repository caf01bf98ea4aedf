using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

namespace Draderel.Utils
{
    /// <summary>
    /// Helps to manipulate and modify texts (strings)
    /// </summary>
    public static class TextUtils
    {
        /// <summary>
        /// Formats a string by placing its arguments
        /// into their respective placeholders (absorbs string.Format)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="args"></param>
        /// <returns>The formatted string</returns>
        public static string Fmt(this string text, params object[] args)
        {
            // A placeholder index with no argument, such as "{1}".Fmt("a"), throws
            // FormatException.
            return String.Format(text, args);
        }

        public static string FormatString(this string format, params object[] args)
        {
            return Fmt(format, args);
        }

        public static bool HasNoContent(this string text)
        {
            return !HasContent(text);
        }

        /// <summary>
        /// Checks wether a given object is not only not null but also not
        /// emtpy, filled with whitespace only or some simple default texts such as "undefined". Can be used to test a given
        /// string if it contains text.
        /// </summary>
        /// <param name="obj">Object has contet</param>
        /// <returns></returns>
        public static bool HasContent(this object obj)
        {
            // The catch turns a throwing ToString override into false.
            if (obj == null)
                return false;
            
            try
            {
                // Without noWhitespaces, only the trimmed length counts.
                return HasContent(obj.ToString());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Combines all strings in the given list into one string
        /// </summary>
        /// <param name="stringList"></param>
        /// <returns></returns>
        public static string Implode(List<string> stringList, string delimiter = " ")
        {
            // Null or empty entries are skipped; kept entries are trimmed, and the final delimiter
            // is then removed. ["a ", null, "b"] gives "a b". A blank entry still adds a
            // delimiter: ["a", "  ", "b"] gives "a  b". A null list gives "".
            var implodedString = string.Empty;

            try
            {
                foreach (var stringToImplode in stringList)
                    if (!String.IsNullOrEmpty(stringToImplode))
                        implodedString += stringToImplode.Trim() + delimiter;
            }
            catch { }

            return ReplaceLastOccurrence(implodedString, delimiter, "");
        }
        
        /// <summary>
        /// turns the first letter of a string into uppercase
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string UppercaseFirst(string s)
        {
            // Check for empty string.
            if (String.IsNullOrEmpty(s))
                return string.Empty;

            // Return char and concat substring.
            return Char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Checks wether a given string is not only not null but also not
        /// emtpy, filled with whitespace only or some simple default texts such as "undefined". Can be used to test a given
        /// string if it contains text.
        /// </summary>
        /// <param name="text">Has content</param>
        /// <param name="noWhitespaces">Ignore whitespaces and html tags</param>
        /// <returns></returns>
        public static bool HasContent(this string text, bool noWhitespaces = false)
        {
            if (text == null)
                return false;

            // HTML passes through HtmlUtils.StripHtml first, and then all whitespace is removed.
            if (noWhitespaces)
                text = ExceptBlanks(HtmlUtils.StripHtml(text, false));

            return text.Trim().Length != 0;
        }

        /// <summary>
        /// Removes all whitespaces including returns and \r\n etc.
        /// </summary>
        /// <param name="str">text to clean</param>
        /// <returns>cleaned string</returns>
        public static string ExceptBlanks(this string str)
        {
            // A null str throws. Char.IsWhiteSpace also covers tabs, line breaks and non-breaking
            // spaces.
            var sb = new StringBuilder(str.Length);
            foreach (var c in str)
                if (!Char.IsWhiteSpace(c))
                    sb.Append(c);

            return sb.ToString();
        }


        /// <summary>
        /// null becomes the text "null".
        /// </summary>
        public static string ToString<T>(T obj)
        {
            return ToString(obj, true);
        }

        public static string ToString(this object obj, bool nullString)
        {
            // With nullString false, null stays null.
            if (obj == null)
                return nullString ? "null" : null;

            return obj.ToString();
        }

        /// <summary>
        /// On a cut, the result holds three parts: head, marker and the rest. Head plus marker fill
        /// maxLength. Example: ("abcdefghijklmn", 12, ThreePoints) gives "abcdefghi", "...",
        /// "jklmn". Short text gives a one-element list, and null gives null.
        /// </summary>
        public static List<string> Split(string value, int maxLength, Points pointsAfterSplit)
        {
            var output = new List<string>();

            if (value == null)
                return null;             // As done by string.Substring on null

            if (value.Length <= maxLength)
            {
                output.Add(value);
                return output;
            }

            if (pointsAfterSplit == Points.NotSpecified)
            {
                if (maxLength <= 3)
                    pointsAfterSplit = Points.NoPoint;
                if (maxLength <= 6)
                    pointsAfterSplit = Points.OnePoint;
                if (maxLength > 6)
                    pointsAfterSplit = Points.ThreePoints;

            }

            switch (pointsAfterSplit)
            {
                case Points.NoPoint:
                    output.Add(value.Substring(0, maxLength));
                    output.Add(String.Empty);
                    output.Add(value.Substring(maxLength));
                    break;
                case Points.OnePoint:
                    // maxLength must be at least 1 for one point and at least 3 for three points,
                    // otherwise Substring throws ArgumentOutOfRangeException. Cut has the same
                    // rule.
                    output.Add(value.Substring(0, maxLength - 1));
                    output.Add(".");
                    output.Add(value.Substring(maxLength - 1));
                    break;
                case Points.ThreePoints:
                    output.Add(value.Substring(0, maxLength - 3));
                    output.Add("...");
                    output.Add(value.Substring(maxLength - 3));
                    break;
            }

            return output;
        }

        public static string Cut(this string value, int maxLength, bool noPoints)
        {
            return noPoints ? Cut(value, maxLength, Points.NoPoint) : Cut(value, maxLength);
        }

        public static string Cut(this string value, int maxLength, Points maxPoints = Points.NotSpecified, bool removeLastWhitespaces = true)
        {
            var pointsAfterCut = maxPoints;
            if (value == null)
                return null;            // As done by string.Substring on null

            if (value.Length <= maxLength)
                return value;

            if (pointsAfterCut == Points.NotSpecified)
            {
                if (maxLength <= 3)
                    pointsAfterCut = Points.NoPoint;
                if (maxLength <= 6)
                    pointsAfterCut = Points.OnePoint;
                if (maxLength > 6)
                    pointsAfterCut = Points.ThreePoints;

            }

            // The last space is cut off only if it lies within the last 5 characters plus the
            // marker length, so a nearby word boundary beats a broken word. Example: Cut("Hello
            // wonderful world", 12) first gives "Hello won...", and the space at index 5 is within
            // range, so the result is "Hello ...".
            var removableWhitespaceRange = 5;
            switch (pointsAfterCut)
            {
                case Points.NoPoint:
                    value = value.Substring(0, maxLength);
                    break;
                case Points.OnePoint:
                    value = value.Substring(0, maxLength - 1) + ".";
                    removableWhitespaceRange += 1;
                    break;
                case Points.ThreePoints:
                    value = value.Substring(0, maxLength - 3) + "...";
                    removableWhitespaceRange += 3;
                    break;
            }

            if (removeLastWhitespaces)
            {
                var whiteSpaceIndex = value.LastIndexOf(' ');
                if (whiteSpaceIndex >= (value.Length - removableWhitespaceRange))
                {
                    // The marker was in the cut-off tail, so it is added again. Three points get a
                    // leading space. The result stays no longer than maxLength.
                    value = value.Substring(0, whiteSpaceIndex);
                    if (pointsAfterCut == Points.OnePoint)
                        value += ".";
                    if (pointsAfterCut == Points.ThreePoints)
                        value += " ...";
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the string within the given delimiters.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="begin">The opening delimiter.</param>
        /// <param name="end">The closing delimiter.</param>
        /// <returns></returns>
        public static string StringIn(string text, char begin, char end)
        {
            string result = null;

            // Returns the text between the first begin and the first end: StringIn("f(ab)", '(',
            // ')') gives "ab". The result is null for blank text, text of 2 chars or fewer, a
            // missing begin, or an end that is not at least two places after begin.
            if (HasContent(text) && text.Length > 2)
            {
                // Remove char from string and count how many positions did it moved.
                int iReadPos = text.IndexOf(begin) + 1;
                int length = text.IndexOf(end) - iReadPos;

                if (iReadPos > 0 && length > 0)
                    result = text.Substring(iReadPos, length);
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified text contains keys.
        /// </summary>
        /// <param name="text">The text to verify.</param>
        /// <param name="keys">The keys in which should be searched.</param>
        /// <returns>
        ///   <c>true</c> if the specified text contains keys; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(this string text, params string[] keys)
        {
            return ContainsKeys(text, true, keys);
        }

        /// <summary>
        /// Determines whether the specified text contains keys. The caseSensitive flag determines whether
        /// the case should be checked.
        /// </summary>
        /// <param name="text">The text to verify.</param>
        /// <param name="caseSensitive">if set to <c>true</c> [case sensitive].</param>
        /// <param name="keys">The keys in which should be searched.</param>
        /// <returns>
        ///   <c>true</c> if the specified text contains keys; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(this string text, bool caseSensitive, params string[] keys)
        {
            return ContainsKeys(text, caseSensitive, keys);
        }

        /// <summary>
        /// Determines whether [contains keys] [the specified original text].
        /// </summary>
        /// <param name="originalText">The original text.</param>
        /// <param name="caseSensitive">if set to <c>true</c> [case sensitive].</param>
        /// <param name="keys">The keys.</param>
        /// <returns>
        ///   <c>true</c> if [contains keys] [the specified original text]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsKeys(string originalText, bool caseSensitive, string[] keys)
        {
            // Null or blank text gives false. An empty key matches any other text. keys must not
            // be null. The lowercasing uses the current culture: ("Hello", false, "xy", "ELL")
            // gives true.
            if (HasContent(originalText))
            {
                var checkText = caseSensitive ? originalText : originalText.ToLower();

                foreach (var key in keys)
                {
                    // lower case string
                    var searchKeyChecked = caseSensitive ? key : key.ToLower();
                    if (checkText.Contains(searchKeyChecked))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified text contains all keys.
        /// </summary>
        /// <param name="text">The text to verify.</param>
        /// <param name="keys">The keys in which should be searched.</param>
        /// <returns>
        ///   <c>true</c> if the specified text contains all keys; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsAll(string text, params string[] keys)
        {
            return ContainsAllKeys(text, true, keys);
        }

        /// <summary>
        /// Determines whether the specified text contains all keys. The caseSensitive flag determines whether
        /// the case should be checked.
        /// </summary>
        /// <param name="text">The text to verify.</param>
        /// <param name="caseSensitive">if set to <c>true</c> [case sensitive].</param>
        /// <param name="keys">The keys in which should be searched.</param>
        /// <returns>
        ///   <c>true</c> if the specified text contains all keys; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsAll(string text, bool caseSensitive, params string[] keys)
        {
            return ContainsAllKeys(text, caseSensitive, keys);
        }

        /// <summary>
        /// Determines whether [contains all keys] [the specified original text].
        /// </summary>
        /// <param name="originalText">The original text.</param>
        /// <param name="caseSensitive">if set to <c>true</c> [case sensitive].</param>
        /// <param name="keys">The keys.</param>
        /// <returns>
        ///   <c>true</c> if [contains all keys] [the specified original text]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsAllKeys(string originalText, bool caseSensitive, string[] keys)
        {
            // An empty keys array gives true.
            if (HasContent(originalText))
            {
                var checkText = caseSensitive ? originalText : originalText.ToLower();

                foreach (var key in keys)
                {
                    // lower case string
                    var searchKeyChecked = caseSensitive ? key : key.ToLower();
                    if (!checkText.Contains(searchKeyChecked))
                        return false;
                }
            }

            return HasContent(originalText) || keys == null || keys.Length == 0;
        }

        /// <summary>
        /// Appends the back slash if needed.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string AppendBackSlashIfNeeded(this string path)
        {
            // An empty path stays empty; a null path throws.
            if (path.Length > 0)
                if (path.Last() != '\\')
                    path += '\\';

            return path;
        }

        /// <summary>
        /// Tries to parse an given object of the type "string" to an object of given type T. Call the given setter to set
        /// the parsed value if parser worked. Do not set obj (setter not called) if obj is null. Does not throw errors
        /// if fails but just ignore.
        /// </summary>
        /// <typeparam name="T">return type</typeparam>
        /// <param name="obj">object to parse</param>
        /// <param name="parser">parser</param>
        /// <param name="setter">setter for parsed result</param>
        public static void TryParse<T>(string obj, Func<string, T> parser, Action<T> setter)
        {
            if (obj == null)
                return;

            // The setter is not called on failure. Exceptions of other types from parser or setter
            // propagate.
            try
            {
                setter(parser(obj));
            }
            catch (ArgumentNullException) { }
            catch (ArgumentException) { }
            catch (OverflowException) { }
            catch (FormatException) { }
        }

        /// <summary>
        /// Only these four exception types give defaultValue; others propagate.
        /// </summary>
        public static T CatchParseErrors<T>(this object obj, Func<string, T> parser, T defaultValue = default(T))
        {
            if (obj != null)
                try
                {
                    return parser(ToString(obj));
                }
                catch (ArgumentNullException) { }
                catch (ArgumentException) { }
                catch (OverflowException) { }
                catch (FormatException) { }

            return defaultValue;
        }

        /// <summary>
        /// Any exception from parser tries parserFallback. Any exception there gives defaultValue.
        /// </summary>
        public static T CatchParseErrors<T>(this object obj, Func<string, T> parser, Func<string, T> parserFallback, T defaultValue)
        {
            if (obj != null)
                try
                {
                    return parser(ToString(obj));
                }
                catch (Exception)
                {
                    try { return parserFallback(ToString(obj)); } catch { }
                }

            return defaultValue;
        }

        public static DateTime? ParseDate(this string s, string format)
        {
            try
            {
                // s must match format exactly under the invariant culture. A null s or null format
                // also gives null.
                return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
            }
            catch (Exception) { return null; }
        }

        public static DateTime ParseDate(this string s, string format, DateTime fallback)
        {
            try
            {
                return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
            }
            catch (Exception) { return fallback; }
        }

        public static bool DecodeBool(this object obj, bool defaultValue = false)
        {
            if (obj != null)
                return DecodeBool(obj.ToString(), defaultValue);

            return defaultValue;
        }

        /// <summary>
        /// Decodes the string bool.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static bool DecodeBool(this string value, bool defaultValue)
        {
            // Only null or blank text gives defaultValue. Any other text outside y, yes, j, ja, t,
            // true, 1 (trimmed, lowercased) gives false, so "maybe" is false.
            if (HasContent(value))
            {
                value = value.Trim().ToLower();
                return value.Equals("y") || value.Equals("yes") ||
                       value.Equals("j") || value.Equals("ja") ||
                       value.Equals("t") || value.Equals("true") ||
                       value.Equals("1");
            }

            return defaultValue;
        }

        /// <summary>
        /// Decodes the string bool.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool? DecodeBool(this string value)
        {
            // null only for null or blank text; unknown text is false.
            if (HasContent(value))
            {
                value = value.Trim().ToLower();
                return value.Equals("y") || value.Equals("yes") ||
                       value.Equals("j") || value.Equals("ja") ||
                       value.Equals("t") || value.Equals("true") ||
                       value.Equals("1");
            }

            return null;
        }

        /// <summary>
        /// Decodes the enum from a given string representation.
        /// </summary>
        /// <typeparam name="T">enum type</typeparam>
        /// <param name="value">representation of enum as string</param>
        /// <param name="defaultValue">default enum value to use instead on error</param>
        /// <returns></returns>
        public static T DecodeEnum<T>(this object value, T defaultValue) where T : struct
        {
            // Enum.Parse is case-sensitive and also takes numeric text, even for a value the enum
            // does not define. An unknown name or null gives defaultValue.
            return CatchParseErrors(value, val => (T)Enum.Parse(typeof(T), val), defaultValue);
        }

        /// <summary>
        /// convert int 1 or 0 to set conversion bool values.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int EncodeIntBool(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// convert int 1 or 0 to set conversion bool values. Returns y or n
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EncodeStringBool(bool value)
        {
            return value ? "y" : "n";
        }

        /// <summary>
        /// encodes a value to string in this case only used for saving values to database.
        /// </summary>
        /// <typeparam name="T">type of data</typeparam>
        /// <param name="value">value to encode</param>
        /// <returns>encoded string representing value.</returns>
        public static string EncodeEnum<T>(T value) where T : struct, IConvertible
        {
            // Writes the member name. Renaming a member makes DecodeEnum of stored text fall back
            // to its default.
            return ToString(value);
        }

        public static string ToHexString(this byte[] bytes)
        {
            // Two uppercase hex digits per byte: {0x0A, 0xFF} gives "0AFF".
            return string.Concat(bytes.Select(b => b.ToString("X2")).ToArray());
        }

        public static byte[] ToByteArray(string hex)
        {
            // Reads pairs at even offsets, in either case: "0aFF" gives {0x0A, 0xFF}. An odd
            // length throws at the last pair.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        public static string LastChar(this string s)
        {
            // Whitespace-only text gives an empty string although it has characters.
            if (!HasContent(s))
                return string.Empty;
            
            return s[s.Length - 1].ToString();
        }

        public static string RemoveLastChar(this string s)
        {
            // Null or whitespace-only text is returned unchanged.
            if (!HasContent(s))
                return s;
            
            return s.Substring(0, s.Length - 1);
        }

        /// <summary>
        /// Extracts only the digits of a given string and returns them as string.
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns></returns>
        public static string ExtractDigitsToString(this string s)
        {
            try
            {
                // Only the first run of digits is taken: "a12b34" gives "12". A null s gives an
                // empty string.
                return Regex.Match(s, @"\d+").Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Extracts only the digits of a given string and returns them as int.
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns></returns>
        public static long ExtractDigitsToInt(this string s)
        {
            return ExtractDigitsToInt(s, 0);
        }

        /// <summary>
        /// Extracts only the digits of a given string and returns them as int.
        /// </summary>
        /// <param name="s">Input string</param>
        /// <param name="invalid">Value for if no digits were found</param>
        /// <returns></returns>
        public static long ExtractDigitsToInt(this string s, int invalid)
        {
            string digits = ExtractDigitsToString(s);

            if (string.IsNullOrEmpty(digits))
                return invalid;

            // A run too long for a long throws OverflowException here.
            return Convert.ToInt64(digits);
        }

        /// <summary>
        /// fixes a string which was encoded with for example UTF8 while the data
        /// was read during runtime as ASCII.
        /// </summary>
        /// <param name="s">String to fix.</param>
        /// <returns>Fixed string output.</returns>
        public static string FixEncoding(string s)
        {
            // Each char keeps only its low byte, so only chars up to U+00FF survive, and the bytes
            // are read as UTF-8. Example: "Ã¤" (U+00C3, U+00A4) gives bytes C3 A4, which decode to
            // "ä".
            var chars = s.ToCharArray();
            var bytes = new byte[chars.Length];
            for (var i = 0; i < chars.Length; i++)
                bytes[i] = (byte)chars[i];

            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Removes all Sonderzeichen (!"§$%& =+-/) from a string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveSonderzeichen(this string text)
        {
            // Only ASCII letters and digits remain, so umlauts and spaces go too; ConvertUmlaute
            // first keeps umlauts as ae, oe, ue. null gives an empty string.
            return Regex.Replace(text ?? string.Empty, "[^a-zA-Z0-9]", String.Empty);
        }

        //Methoden welche spezifische Zeichen oder Zeichenfolgen aus einem String entfernen
        #region

        public static string RemoveStrings(string text, string[] stringsToRemove)
        {
            return ReplaceStrings(text, stringsToRemove, String.Empty);
        }

        /// <summary>
        /// replaces a set of strings by one specific other string or removes it if replaceWith = empty string. (Use RemoveStrings for this)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="stringsToReplace"></param>
        /// <returns></returns>
        public static string ReplaceStrings(this string text, string[] stringsToReplace, string replaceWith)
        {
            // Blank text is returned unchanged. Strings are replaced in array order, each on the
            // previous result. An empty or null entry throws.
            if (!HasContent(text) || stringsToReplace == null)
                return text;

            foreach (var removeString in stringsToReplace)
                text = text.Replace(removeString, replaceWith);

            return text;
        }

        /// <summary>
        /// replaces a set of strings by another set of strings.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="replacements">key -> value (replace each key with the value).</param>
        /// <returns></returns>
        public static string ReplaceStrings(this string text, Dictionary<string, string> replacements)
        {
            // Replacements run in dictionary enumeration order and chain: {"a": "b", "b": "c"}
            // turns "a" into "c" if "a" comes first, otherwise into "b". An empty key throws.
            if (!HasContent(text) || replacements == null)
                return text;

            foreach (var replacement in replacements)
                text = text.Replace(replacement.Key, replacement.Value);

            return text;
        }

        /// <summary>
        /// Konvertiert alle Umlaute in dem gegebenen
        /// Text zu einer ASCII kompatiblen Texform.
        /// </summary>
        /// <param name="s">Text mit Umlauten (z.B. äüö)</param>
        /// <returns>Konvertierter Text ohne die speziellen Umlaute</returns>
        public static string ConvertUmlaute(this string s)
        { 
            // Capitals map to one capital plus a small letter: "ÄRGER" gives "AeRGER". A null s
            // throws.
            var umlautMap = new Dictionary<char, string>
                               {
                                   {'ä', "ae"}, 
                                   {'ö', "oe"},
                                   {'ü', "ue"},
                                   {'Ä', "Ae"},
                                   {'Ö', "Oe"},
                                   {'Ü', "Ue"},
                                   {'ß', "ss"},
                               };

            var sb = s.Aggregate(new StringBuilder(),
                (current, c) =>
                {
                    string r;
                    return !umlautMap.TryGetValue(c, out r) ? current.Append(c) : current.Append(r);
                });

            return sb.ToString();
        }

        /// <summary>
        /// convert a given string to utf8
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ToUTF8(string s)
        {
            // The result depends on the machine's ANSI code page, which Encoding.Default uses
            // here.
            byte[] bytes = Encoding.Default.GetBytes(s);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Zählt die Anzahl der zeilenumbrüche
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int CountLines(this string s)
        {
            if (!HasContent(s))
                return 0;

            // Only '\n' is counted, so a lone '\r' does not split lines. A trailing newline adds a
            // line: "a\n" gives 2. Blank text gives 0.
            return s.Replace(Environment.NewLine, "\r\n").Count(c => c == '\n') + 1;
        }

        /// <summary>
        /// Counts how many times a string (needle) exists in a given string (haystack)
        /// </summary>
        /// <param name="haystack"></param>
        /// <param name="needle"></param>
        /// <returns></returns>
        public static int CountOccurrences(string haystack, string needle)
        {
            // Counts non-overlapping, case-sensitive matches: ("aaaa", "aa") gives 2. An empty
            // needle throws ArgumentException.
            return (haystack.Length -
              haystack.Replace(needle, String.Empty).Length)
              / needle.Length;
        }

        #endregion 

        /// <summary>
        /// Converts the specified input string to an encoded string where certain characters are escaped.
        /// </summary>
        /// <example>
        /// The following example demonstrates how to use the <see cref="EncodeNonAsciiCharacters"/> method:
        /// <code>
        /// <![CDATA[
        /// string value = "a='א'";
        /// value = TextUtils.EncodeNonAsciiCharacters(value);
        /// value will now contain "a=\u05d0"
        /// ]]>
        /// </code>
        /// </example>
        /// <param name="value">The value to encode.</param>
        /// <returns>The encoded string.</returns>
        public static string EncodeNonAsciiCharacters(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c > 127)
                {
                    // This character is too big for ASCII
                    string encodedValue = "\\u" + ((int)c).ToString("x4");
                    sb.Append(encodedValue);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string DecodeEncodedNonAsciiCharacters(string value)
        {
            return Regex.Replace(
                value,
                @"\\u(?<Value>[a-fA-F0-9]{4})",
                m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Remove the duplicates (if existing) from a given text
        /// </summary>
        /// <param name="text">Input string</param>
        /// <param name="spareFirst">must have space at start or end otherwise first character will be deleted</param>
        /// <returns></returns>
        public static string RemoveDuplicates(string text, bool spareFirst = true)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            try
            {
                // Every case-insensitive occurrence of each repeated phrase is removed. With
                // spareFirst, the text of the first occurrence is inserted back at its position.
                // Example: "foo bar foo bar" becomes "foo bar ". Any exception returns the text as
                // changed so far.
                var duplicates = FindDuplicates(text);
                if (duplicates.Count > 0)
                {
                    foreach (var duplicate in duplicates)
                    {
                        // Saving first letter of delete-string
                        int posOfFirstLetter = text.ToLower().IndexOf(duplicate.Key);
                        string firstLetter = string.Empty;
                        if (spareFirst && posOfFirstLetter >= 0)
                            firstLetter = text.Substring(posOfFirstLetter, duplicate.Key.Length);

                        // Remove everything
                        text = ReplaceString(text, duplicate.Key, String.Empty, StringComparison.OrdinalIgnoreCase);

                        // Set first letter back to save syntax (split-problems)
                        if (!string.IsNullOrEmpty(firstLetter)) text = text.Insert(posOfFirstLetter, firstLetter);
                    }
                }
            }
            catch { }

            return text;
        }

        /// <summary>
        /// Case-insensitive or culture replace, left to right, non-overlapping. oldValue must not
        /// be empty, because an empty match never moves index forward. Example with
        /// OrdinalIgnoreCase: ("Abcabc", "BC", "x") gives "Axax".
        /// </summary>
        public static string ReplaceString(string str, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }

        /// <summary>
        /// Extracts all duplicates from a given string and returns them as key->numberOf
        /// </summary>
        /// <param name="haystack">Input string</param>
        /// <returns></returns>
        public static Dictionary<string, int> FindDuplicates(string haystack)
        {
            if (string.IsNullOrEmpty(haystack))
                return new Dictionary<string, int>();

            try
            {
                var duplicates = FindAllDuplicates(haystack);
                if (duplicates.Count > 0)
                {
                    // Keys come longest first, so a shorter phrase inside an already kept longer
                    // one is dropped. The check is case-insensitive and ignores outer spaces.
                    // Example: {"a b": 3, "a b c": 2} gives {"a b c": 2}. Any exception gives an
                    // empty dictionary.
                    var duplicatesWithoutSubstrings = RemoveSubstringKeys(duplicates);
                    if (duplicatesWithoutSubstrings.Count > 0)
                    {
                        var duplicatesNoDuplicates = new Dictionary<string, int>();
                        foreach (var duplicate in duplicatesWithoutSubstrings)
                        {
                            bool add = true;
                            foreach(var dup in duplicatesNoDuplicates)
                                if (dup.Key.ToLower().Trim().Contains(duplicate.Key.ToLower().Trim()))
                                    add = false;

                            if (add)
                                duplicatesNoDuplicates.Add(duplicate.Key, duplicate.Value);
                        }

                        return duplicatesNoDuplicates;
                    }
                }
            }
            catch { }

            return new Dictionary<string, int>();
        }

        /// <summary>
        /// Extracts all duplicates from a given string and returns them
        /// </summary>
        /// <param name="haystack">Input string</param>
        /// <returns></returns>
        public static Dictionary<string, int> FindAllDuplicates(string haystack)
        {
            var duplicate = new Dictionary<string, int>();
            if (string.IsNullOrEmpty(haystack))
                return duplicate;

            // Phrases are built from space-separated words of the lowercased text. Each key holds
            // at least two words, because the next word is added before the first check. The value
            // is the number of non-overlapping matches of the phrase followed by a space. For text
            // that StripHtml returns unchanged, "foo bar foo bar" gives {"foo bar": 2}. Any
            // exception leaves the dictionary as filled so far.
            try
            {
                // remove formatting
                haystack = HtmlUtils.StripHtml(haystack, false) + " ";

                // split 
                var split = haystack.ToLower().Split(' ');
                // The space appended to the stripped text lets a phrase at the very end also match
                // with its trailing space.
                for (var indexOuter = 0; indexOuter < split.Length; indexOuter++)
                {
                    int indexInner = indexOuter;
                    var inner = split[indexOuter] + " ";

                    while (indexInner < split.Length)
                    {
                        // Ignore all out-of-range exceptions
                        TryUtils.DoCatched(() => { inner += split[indexInner + 1] + " "; });

                        // Once a phrase occurs only once, every longer phrase starting with it
                        // also occurs once, so extending stops here.
                        indexInner++;

                        // ignore empty and endless string
                        if (HasContent(haystack) && HasContent(inner) &&
                            Regex.Matches(haystack.ToLower(), Regex.Escape(inner)).Count == 1)
                            break;

                        // add duplicate only if more than one find and no empty string
                        if (HasContent(haystack) && HasContent(inner.Trim()))
                            duplicate[inner.Trim()] = Regex.Matches(haystack.ToLower(), Regex.Escape(inner)).Count;
                    }
                }
            }
            catch { }

            return duplicate;
        }

        /// <summary>
        /// Orders the keys of the input table (or dictionary) by descending length,
        /// so that longer phrases come before the shorter ones they contain.
        /// </summary>
        /// <param name="haystack">Dictionary: key with value</param>
        /// <returns>reordered dictionary</returns>
        public static Dictionary<string, int> RemoveSubstringKeys(Dictionary<string, int> haystack)
        {
            if (haystack == null || haystack.Count == 0)
                return new Dictionary<string, int>();
            
            // Only reorders; nothing is removed here, and FindDuplicates does the filtering.
            // OrderByDescending is stable, so keys of equal length keep their order.
            // FindDuplicates walks the result in the order the keys were added.
            var myKeys = haystack.Keys.ToList().OrderByDescending(x => x.Length).ToList(); ;
            var retVal = new System.Collections.Generic.Dictionary<string, int>();
            foreach (var key in myKeys)
                retVal.Add(key, haystack[key]);

            return retVal;
        }

        /// <summary>
        /// The custom format "0.000" (for 3) rounds first, and then trailing zeros are trimmed.
        /// Example: 1.23456 gives "1.235", 2.5 gives "2.5", 3.0 gives "3".
        /// </summary>
        public static string ShrinkDecimalToString(this double value, int maxNachkommastellen = 3)
        {
            var sb = new StringBuilder();
            sb.Append("0");
            if (maxNachkommastellen > 0)
                sb.Append(".");
            for (int i = 0; i < maxNachkommastellen; i++)
                sb.Append("0");
            string s = value.ToString(sb.ToString());
            // The decimal separator follows the current culture, so both ',' and '.' are checked.
            // Zeros are trimmed only after a separator, so 100 stays "100".
            if (s.Contains(',') || s.Contains('.'))
            {
                s = s.TrimEnd('0');
                if (s[s.Length - 1].Equals(',') || s[s.Length - 1].Equals('.'))
                    s = s.Substring(0, s.Length - 1);
            }
            return s;
        }

        /// <summary>
        /// Extract numbers from a given string
        /// </summary>
        /// <param name="strValue">string</param>
        /// <returns>numbers in string</returns>
        public static string ExtractNumbers(this string strValue)
        {
            string strReturn = String.Empty;

            if (strValue == null)
                return String.Empty;

            if (strValue.Length == 0)
                return String.Empty;

            // Char.IsNumber also accepts other scripts' digits, fractions and superscripts such as
            // '²', and appends them unchanged. Unlike ExtractDigitsToString, every number
            // character is kept.
            foreach (var c in strValue.ToCharArray())
            {
                if (Char.IsNumber(c))
                    strReturn += c;
            }

            return strReturn == String.Empty ? String.Empty : strReturn;
        }

        /// <summary>
        /// Check if a given string ends with a digit or not
        /// </summary>
        /// <param name="str">Input string to check</param>
        /// <returns>true if the input string ends with a digit, false if not</returns>
        public static bool EndWithDigits(string str)
        {
            if (!HasContent(str))
                return false;

            var trimmedString = str.Trim();

            int result;
            // Only the last character of the trimmed text is checked: "abc 7  " gives true.
            if (Int32.TryParse(trimmedString.Substring(trimmedString.Length - 1), out result))
                return true;

            return false;
        }

        public static bool ContainsDigits(this string str)
        {
            // ASCII digits only; null throws.
            return str.Any(c => c >= '0' && c <= '9');
        }

        public static bool IsDigitsOnly(this string str)
        {
            // An empty string gives true, because All over no characters is true.
            return str.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// Sample: Remove("Das Ende..",  "..");   ==>  "Das Ende"
        /// </summary>
        public static string Remove(this string text, params string[] removalStrings)
        {
            // An empty entry throws ArgumentException, and null text throws when any entry is
            // given.
            if (removalStrings != null)
                foreach (var s in removalStrings)
                    text = text.Replace(s, "");

            return text;
        }

        /// <summary>
        /// Replaces the last occurrence of a given substring in the source with the replace substring
        /// </summary>
        /// <param name="source">Source string</param>
        /// <param name="needle">Substring which occurres in source</param>
        /// <param name="replace">Substring which shall replace needle</param>
        /// <returns></returns>
        public static string ReplaceLastOccurrence(string source, string needle, string replace)
        {
            if (string.IsNullOrEmpty(source))
                return source;

            // LastIndexOf(string) compares with the current culture. Example: ("a, b, c", ", ", "
            // and ") gives "a, b and c".
            var place = source.LastIndexOf(needle);

            if (place < 0)
                return source;

            // remove old, insert new
            return source.Remove(place, needle.Length)
                         .Insert(place, replace);
        }

        /// <summary>
        /// Removes new lines from a given source.
        /// </summary>
        /// <param name="text">Source string</param>
        /// <returns></returns>
        public static string RemoveNewLines(string text)
        {
            // CRLF pairs go first, then single LF. A lone '\r' remains.
            text = text.Replace("\r\n", string.Empty);
            text = text.Replace("\n", string.Empty);
            return text.Replace(Environment.NewLine, string.Empty);
        }

        /// <summary>
        /// Determines whether the specified text is numeric.
        /// </summary>
        public static bool IsNumeric(string text)
        {
            if (!HasContent(text))
                return false;

            // \d also accepts non-ASCII decimal digits. $ also matches before a final "\n", so
            // "12\n" counts as numeric.
            return Regex.IsMatch(text, @"^\d+$");
        }

        /// <summary>
        /// Splits a given name in firstName (Maria Theresa) and lastName (Meier)
        /// </summary>
        /// <param name="fullName">Name of Person</param>
        /// <returns>Dictionary with the two keys firstName and lastName</returns>
        public static Dictionary<string, string> SplitName(string fullName)
        {
            var names = new Dictionary<string, string>();
            names["firstName"] = string.Empty;
            names["lastName"] = string.Empty;

            try
            {
                // Split uses single spaces, so a trailing space makes the last name empty: "Anna
                // Meier " gives first "Anna Meier" and last "". A null fullName leaves both empty.
                var parts = fullName.Split(' ');
                var partsCount = parts.Length;

                switch (partsCount)
                {
                    // nur nachname angegeben
                    case 1:
                        names["lastName"] = parts[0];
                        break;
                    // vorname nachname
                    case 2:
                        names["firstName"] = parts[0];
                        names["lastName"] = parts[1];
                        break;
                    case 0:
                        break;

                    // alle Teile bis auf den letzten bilden den Vornamen
                    default:
                        for (var i = 0; i < (parts.Length - 1); i++)
                            names["firstName"] += parts[i] + " ";
                        names["lastName"] = parts[parts.Length - 1];
                        break;
                }
            }
            catch (Exception) { }

            // Both keys always exist. A multi-word first name loses the trailing space added in
            // the loop here.
            if (HasContent(names["firstName"]))
                names["firstName"] = names["firstName"].Trim();

            if (HasContent(names["lastName"]))
                names["lastName"] = names["lastName"].Trim();

            return names;
        }

        /// <summary>
        /// Appends a given string (appendix) to a given source string (text). Therefore
        /// the source string is trimmed from the right at the last end-of-line-character(s). Then the separator is
        /// added which by default is just a space. (To generate a new line int he source, add first \r\n to the separator!) 
        /// Then the appended string is trimmed from the left at the first new-line-character (again \r\n) and then added to the end 
        /// of the source string.
        /// </summary>
        /// <param name="text">source string</param>
        /// <param name="appendix">string to be appended</param>
        /// <param name="separator">String to add between. Default is one space (" "). If you want a new-line-char, set it to "\r\n"</param>
        /// <returns>text with appndix separated by separator</returns>
        public static string Append(string text, string appendix, string separator = " ")
        {
            // With empty text the appendix is returned as is, even if null.
            if (String.IsNullOrEmpty(text))
                return appendix;

            if (String.IsNullOrEmpty(appendix))
                return text;

            // Whitespace and line breaks at the join are dropped before the separator goes in:
            // ("Hello\r\n", "  world", ", ") gives "Hello, world".
            return String.Format("{0}{1}{2}",
                text.TrimEnd().TrimEnd(Environment.NewLine.ToCharArray()),
                separator,
                appendix.TrimStart().TrimStart(Environment.NewLine.ToCharArray())
            );
        }   
    }
}
