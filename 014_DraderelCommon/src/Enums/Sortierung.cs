/*
 * Nine sort orders numbered 0 to 8, with Manuell as 0 and therefore the default.
 */
namespace Draderel.Common.Enums
{
    public enum Sortierung
    {
        Manuell,
        Beliebtheit,
        PreisAufsteigend,
        PreisAbsteigend,
        NameAufsteigend,
        NameAbsteigend,
        ErstellungAbsteigend,
        ArtikelAufsteigend,
        Artikelabsteigend
    }
}
