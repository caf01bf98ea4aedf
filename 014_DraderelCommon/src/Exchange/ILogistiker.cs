/*
 * Carrier contract: name matching, a delivered-today check per Sending, plus name, Bitmap logo,
 * tracking URL and Between.
 */
using System.Drawing;

namespace Draderel.Common.Exchange
{
    public interface ILogistiker
    {
        bool IsLogistiker(string name);
        bool IsDeliveredToday(Sending sending);

        string Name { get; }
        Bitmap Logo { get; }
        string TrackingUrl { get; }
        string Between { get; }
    }
}
