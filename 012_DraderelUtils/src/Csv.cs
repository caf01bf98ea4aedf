/*
 * Parses semicolon-separated text into a header row (Descriptor) and data rows (Values), with
 * lookup of a cell by row and column index or by column name. Parse splits the text into lines,
 * takes the first line as the header, and repairs only those rows that split into more fields than
 * the header has, by rejoining pieces that were cut inside double quotes. CsvIgnoreAttribute and
 * InvalidCsvFormatException are declared alongside and carry no behaviour of their own.
 */
using System;

namespace Draderel.Utils
{
    public class Csv
    {
        public string[] Descriptor { get; private set; }
        public string[][] Values { get; private set; }
        /// <summary>
        /// Out-of-range indexes throw. Values is null for a Csv parsed from empty input.
        /// </summary>
        public string[] this[int index] { get { return Values[index]; } }
        public string this[int index, int key] { get { return Values[index][key]; } }

        /// <summary>
        /// Uses the first header cell equal to key, compared ordinally and case-sensitively through
        /// object.Equals. Returns null when no column matches.
        /// </summary>
        public string this[int index, string key]
        {
            get
            {
                for (var i = 0; i < Descriptor.Length; i++)
                {
                    if (object.Equals(key, Descriptor[i]))
                        return this[index, i];
                }

                return null;
            }
        }

        public static Csv Parse(string s)
        {
            var retVal = new Csv();
            // CRLF is normalised to LF, while a lone CR stays in the text. Blank lines are
            // dropped, so row indexes count only non-empty lines.
            var split = s.Replace("\r\n", "\n").Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
            // Input with no lines leaves both Descriptor and Values null.
            if (split.Length == 0)
                return retVal;

            retVal.Descriptor = split[0].Split(new[] {';'});

            if (split.Length > 1)
            {
                var values = new string[split.Length - 1][];
                for (var i = 0; i < split.Length - 1; i++)
                {
                    // Doubled quotes ("") are deleted outright rather than turned into one quote.
                    // Every ';' splits the row, including those inside quotes.
                    var newValues = split[i + 1].Replace("\"\"", string.Empty).Split(new[] {';'});

                    // Rows with as many fields as the header or fewer are kept exactly as split,
                    // so row lengths can differ from one another.
                    if (newValues.Length > retVal.Descriptor.Length)
                    {
                        var targetPos = 0;
                        var sourcePos = 0;
                        var newerValues = new string[retVal.Descriptor.Length];
                        foreach (var test in newValues)
                        {
                            // An unterminated quote runs the inner loop past the end, and more
                            // groups than header columns writes past newerValues. Either exception
                            // is swallowed, and the row keeps what was filled, with null in
                            // unfilled columns.
                            try
                            {
                                if (targetPos >= newValues.Length || sourcePos >= newValues.Length)
                                    continue;

                                // A piece that starts but does not end with a quote opens a quoted
                                // run, and the following pieces are appended up to the one ending
                                // with a quote. The semicolons between pieces are not restored.
                                // Example: 1;"x;y";2 under three headers splits into four pieces
                                // and is rebuilt as {1, "xy", 2}, with the quotes kept.
                                if (newValues[sourcePos].StartsWith("\"") && !newValues[sourcePos].EndsWith("\""))
                                {
                                    for (; !newValues[sourcePos].EndsWith("\""); sourcePos++)
                                    {
                                        newerValues[targetPos] += newValues[sourcePos];
                                    }
                                    newerValues[targetPos] += newValues[sourcePos];
                                    sourcePos++;
                                }
                                else
                                {
                                    newerValues[targetPos] = newValues[sourcePos];
                                    sourcePos++;
                                }
                                targetPos++;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        newValues = newerValues;
                    }
                    values[i] = newValues;
                }
                retVal.Values = values;
            }
            else
            {
                // A header-only input gets an empty Values array, not null.
                retVal.Values = new string[0][];
            }

            return retVal;
        }
    }

    public class CsvIgnoreAttribute : Attribute
    {
    }

    public class InvalidCsvFormatException : Exception
    {
        public InvalidCsvFormatException(string message) : base(message)
        {
        }

        public InvalidCsvFormatException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
