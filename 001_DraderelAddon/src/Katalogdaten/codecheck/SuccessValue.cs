/*
 * Result codes with fixed values: NoData is -1, Success is 1.
 */
using Draderel.Utils;
using System.Xml.XPath;

namespace Draderel.Addon.Katalogdaten.codecheck
{
    public enum SuccessValue
    {
        NoData = -1,
        Success = 1
    }
}
