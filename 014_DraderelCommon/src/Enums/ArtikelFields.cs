/*
 * Names six further article fields, valued 0 to 5 by declaration order.
 */
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Enums
{
    public enum ArtikelFields
    {
        Beschreibung,
        KategorienMax30,
        PortalId,
        Gewicht,
        Artikelnummer,
        VPE,
    }
}
