/*
 * Validates an IBAN by normalising it, checking its shape, and testing that the rearranged number
 * leaves remainder 1 when divided by 97.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Draderel.Utils
{
    public static class BankUtils
    {
        public static bool ValidateIban(string iban)
        {
            if (!iban.HasContent())
                return false;

            // Case and the space and dash separators are ignored, so "de89 3704-..." is treated
            // like "DE893704...".
            iban = iban.ToUpper().Replace(" ", string.Empty).Replace("-", string.Empty);
            if (Regex.IsMatch(iban, "^[A-Z]{2}[A-Z0-9]{3,32}$"))
            {
                iban = iban.Replace(" ", string.Empty);
                // Moves the country code and check digits (the first four characters) to the end
                // before the number is formed.
                var rearranged = iban.Substring(4, iban.Length - 4) + iban.Substring(0, 4);
                var builder = new StringBuilder();
                foreach (char c in rearranged)
                {
                    // Letters become 10 to 35 (A=10 up to Z=35) and digits stay 0 to 9, so "DE"
                    // turns into "1314".
                    builder.Append(char.IsLetter(c) ? c - 65 + 10 : c - 48);
                }
                var digits = builder.ToString();
                // The remainder is reduced one digit at a time because the full number is far too
                // long for any integer type. Example for "1314": 1, 13, 131%97=34, 344%97=53.
                var remainder = int.Parse(digits.Substring(0, 1));
                for (var i = 1; i < digits.Length; i++)
                {
                    var currentNumber = int.Parse(digits.Substring(i, 1));
                    remainder *= 10;
                    remainder += currentNumber;
                    remainder %= 97;
                }
                return remainder == 1;
            }
            return false;
        }
    }
}
