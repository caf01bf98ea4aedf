/*
 * Converts between System.Drawing colors, hex strings and integers, mostly by passing through a
 * hex string and ColorTranslator.FromHtml.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace Draderel.Utils
{
    public static class ColorUtils
    {
        public static string ToHex(Color color)
        {
            // Alpha is included, so opaque red gives "FFFF0000". ToDec(Color) parses that back as
            // a signed int, which yields -65536 for this value and a negative number whenever
            // alpha is 0x80 or higher.
            return $"{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        public static string ToHex(int decValue)
        {
            // Lowercase, with no padding and no '#'; for example 255 gives "ff".
            return $"{decValue:x}";
        }

        public static int ToDec(Color color)
        {
            return ToDec(ToHex(color));
        }

        public static int ToDec(string hexValue)
        {
            return int.Parse(hexValue.Replace("#", string.Empty).Trim(), NumberStyles.HexNumber);
        }

        public static Color ToColor(string hexValue)
        {
            if (!hexValue.StartsWith("#"))
                hexValue = "#" + hexValue;
            return ColorTranslator.FromHtml(hexValue);
        }

        public static Color ToColor(int decValue)
        {
            // Padding to six digits makes FromHtml read the value as #RRGGBB. For example, 255
            // becomes "#0000ff", which is blue. The StartsWith check always adds '#' here.
            var hexValue = decValue.ToString("x6");
            if (!hexValue.StartsWith("#"))
                hexValue = "#" + hexValue;
            return ColorTranslator.FromHtml(hexValue);
        }

        public static long ToLong(int decValue)
        {
            var color = ToColor(decValue);
            // Reorders the channels to R + 256·G + 65536·B. For example, 0xFF0000 (red as RRGGBB)
            // gives 255, and 0x0000FF gives 16711680.
            return Convert.ToInt32(color.R.ToString()) + 256 * Convert.ToInt32(color.G.ToString()) + 65536 * Convert.ToInt32(color.B.ToString());
        }
    }
}
