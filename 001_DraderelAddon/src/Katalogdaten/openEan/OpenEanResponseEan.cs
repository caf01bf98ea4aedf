/*
 * Parses a line-based lookup response into a success flag and one EAN. Lines before a "---"
 * separator and lines after it are collected separately, and reading stops at "end". The product's
 * EAN is the first line after the separator if there is one, otherwise the first line before it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Draderel.Utils;

namespace Draderel.Addon.Katalogdaten.openEan
{
    public class OpenEanResponseEan
    {
        public SuccessValue Success { get; private set; }

        public OpenEanProduct Result { get; private set; }

        public OpenEanResponseEan(string response)
        {
            var available = new List<string>();
            var notAvailable = new List<string>();
            var afterSeparator = false;
            // Stays NotFound when no line is collected.
            Success = SuccessValue.NotFound;

            foreach (var line in Regex.Split(response, "\r\n|\r|\n"))
            {
                if (line.Equals("---"))
                {
                    afterSeparator = true;
                    continue;
                }
                if (line.Equals("end"))
                {
                    break;
                }
                if (TextUtils.HasContent(line) && !line.Equals("---") && !line.Equals("end"))
                {
                    if (!afterSeparator)
                    {
                        notAvailable.Add(line);
                    }
                    else
                    {
                        available.Add(line);
                    }
                }

                // This is evaluated after every line, so Success and Result reflect all lines read
                // up to the stop. For example, "A\n---\nB\nend" yields EAN "B", while "A\nend"
                // yields "A".
                if (available.Count > 0 || notAvailable.Count > 0)
                {
                    Success = SuccessValue.OK;
                    Result = new OpenEanProduct
                    {
                        Attribute = new List<string>(),
                        EAN = available.Count > 0 ? available[0] : notAvailable[0]
                    };
                }
                else
                {
                    Success = SuccessValue.NotFound;
                }
            }
        }
    }
}
