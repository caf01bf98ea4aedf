/*
 * Two category fields, Name (0) and Beschreibung (1).
 */
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Enums
{
    public enum KategorieFields
    {
        Name,
        Beschreibung
    }
}
