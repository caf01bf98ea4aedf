/*
 * Splits one address string into the text before a trailing number token and that token, returned
 * under the keys "Straße" and "Hausnummer". A regex makes the first split. Later passes trim both
 * parts, undo a one-sided split and, when the number part is empty or fails ContainsDigits, take
 * everything from the first digit of the street text as the number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Draderel.Utils;

namespace Draderel.Utils
{
    public static class AddressUtils
    {
        public static Dictionary<string, string> trenneStrasseHausnummer(string input)
        {
            if (string.IsNullOrEmpty(input)) return new Dictionary<string, string> { { "Straße", "" }, { "Hausnummer", "" } };

            string strasse = string.Empty;
            string hausnr = string.Empty;

            if (input.Any(char.IsDigit))
            {
                // Group 2 must run to the end of the input and is one alphanumeric token, a range
                // like "3 - 5", or digits in pairs like "1 23 45". The lazy group 1 backtracks to
                // later spaces, so "Am Markt 5" gives "Am Markt" and "5".
                Match m = Regex.Match(input, @"^(.+?)\s((?:[\da-z]+(?:\s*-\s*[\da-z]+)?|\d{1,2}(?:\s*\d{2})+))$", RegexOptions.IgnoreCase);

                if (m.Success)
                {
                    strasse = m.Groups[1].Value;
                    hausnr = m.Groups[2].Value;
                }

                // Takes the last digit run of the street text plus any letters after it. For
                // "Weg12a" the scan sets end to 4 and start to 3, so the number is "12a" and
                // removing it leaves "Weg". A run that begins the string is copied only up to its
                // end.
                if (!hausnr.HasContent(false))
                {

                    int start = -1;
                    int end = -1;
                    for (int i = strasse.Length - 1; i >= 0; i--)
                    {
                        if (char.IsDigit(strasse[i]) && end < 0) end = i;
                        if (!char.IsDigit(strasse[i]) && end >= 0)
                        {
                            start = i + 1;
                            break;
                        }
                    }

                    if (end >= 0 && start < 0 && char.IsDigit(strasse[0])) start = 0;

                    if (start >= 0 && end >= 0)
                    {
                        for (int i = start; i <= (start > 0 ? strasse.Length - 1 : end); i++)
                            hausnr += strasse[i];
                    }
                    if (hausnr.HasContent(false)) strasse = TextUtils.ReplaceLastOccurrence(strasse, hausnr, string.Empty);
                }
            }

            if (strasse.HasContent(false)) strasse = strasse.Trim();
            if (hausnr.HasContent(false)) hausnr = hausnr.Trim();

            // A split with either side empty is undone, and the untrimmed input becomes the
            // street.
            if (!strasse.HasContent(false) || !hausnr.HasContent(false))
            {
                strasse = input;
                hausnr = string.Empty;
            }

            try
            {
                if (strasse.HasContent(false) && hausnr.HasContent(false) && strasse.Contains(hausnr) && strasse.Length > hausnr.Length && strasse.Substring((strasse.Length - hausnr.Length)).Equals(hausnr)) strasse = strasse.Substring(0, strasse.Length - hausnr.Length).Trim(); ;
            }
            catch { }

            // Digits still in the street move to the number: all text from the first digit on is
            // removed everywhere from the street, and the old number is appended after a space.
            // For "12345" this empties the street, so the check below puts the whole text back
            // under the street.
            if (!hausnr.HasContent(false) || !hausnr.ContainsDigits())
            {
                if (strasse.Any(char.IsDigit))
                {
                    string hausnrext = hausnr;
                    int pos = strasse.IndexOfAny("1234567890".ToCharArray());
                    if (pos > -1)
                    { 
                        hausnr = strasse.Substring(pos).Trim();
                        if (hausnr.HasContent(false)) strasse = strasse.Replace(hausnr, string.Empty);
                        if (hausnrext.HasContent(false)) hausnr += (hausnr.HasContent(false) ? " " : string.Empty) + hausnrext;
                    }

                    if (!strasse.HasContent(false) && hausnr.HasContent(false))
                    {
                        strasse = hausnr;
                        hausnr = string.Empty;
                    }
                }
            }


            return new Dictionary<string, string> { { "Straße", strasse }, { "Hausnummer", hausnr } };
        }
    }

}
