/*
 * Five order display states, Offen (0, the default) through Abgeschlossen (4).
 */
namespace Draderel.Common.Enums
{
    public enum GuiStatus
    {
        Offen,
        Bezahlt,
        Versandt,
        Storniert,
        Abgeschlossen,
    }
}
