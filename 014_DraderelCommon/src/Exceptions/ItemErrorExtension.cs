/*
 * Joins a list of ItemError values into one string, one ToString result per line.
 */
using System.Collections.Generic;
using Draderel.Utils;

namespace Draderel.Common.Exceptions {
    public static class ItemErrorExtension {
        public static string AsString(this List<ItemError> errors) {
            return errors.Map(e => e.ToString()).Implode("\n");
        }
    }
}
