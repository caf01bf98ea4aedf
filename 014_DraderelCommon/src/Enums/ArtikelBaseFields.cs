/*
 * Names six basic article fields; members take values 0 to 5 in declaration order.
 */
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;

namespace Draderel.Common.Enums
{
    public enum ArtikelBaseFields
    {
        Ean,
        Lagerbestand,
        Name,
        Preis,
        Taric,
        Herstellungsland,
    }
}
