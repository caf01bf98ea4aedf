using Draderel.Common.Exchange;

namespace Draderel.Wawi.JTL
{
    /// <summary>
    /// Article filter types under the names the article loaders use; the values are those of
    /// FilterArtikel.
    /// </summary>
    public static class FilterArtikelType
    {
        public const byte StoreIDs = FilterArtikel.Lager;
        public const byte DeliveryStatus = FilterArtikel.Lieferstatus;
        public const byte DeliveryDropShip = FilterArtikel.Dropshipping;
    }

    public static class FilterTypeArticle
    {
        public const byte OnlySpecificStockPlace = FilterArtikel.Lager;
        public const byte IgnoreDropShippingBelowStock = FilterArtikel.Dropshipping;
    }

    /// <summary>
    /// Values of Artikel.ArtikelType: a plain article line, the default of Artikel.
    /// </summary>
    public static class ArticleType
    {
        public const int Simple = (int)BestellPosType.Normal;
    }
}
