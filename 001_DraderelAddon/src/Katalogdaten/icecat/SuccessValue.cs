/*
 * Result codes with fixed values: NoData is -1, Success is 1.
 */
using System.Linq.Expressions;
using System.Xml.XPath;
using Draderel.Utils;

namespace Draderel.Addon.Katalogdaten.icecat
{
    public enum SuccessValue
    {
        NoData = -1,
        Success = 1
    }
}
