/*
 * Lists nine possible origins of an article image, numbered 0 to 8 by position.
 */
namespace Draderel.Common.Enums
{
    public enum ArtikelBildSource
    {
        Artikel,
        Variant,
        VakoArtikel,
        Global,
        JtlWawi,
        Affiliate,
        Empty,
        wkbv1,
        wkbv2,
    };
}
