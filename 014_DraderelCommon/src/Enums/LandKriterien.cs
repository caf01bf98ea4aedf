/*
 * Eight country groupings, from Alle (0, the default) to Afrika (7).
 */
namespace Draderel.Common.Enums
{
    public enum LandKriterien
    {
        Alle,
        Dach,
        EU,
        Europa,
        Nordamerika,
        Südamerika,
        Asien,
        Afrika
    }
}
