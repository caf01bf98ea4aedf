namespace Draderel.Marketplace.Enums
{
    /// <summary>
    /// Order of MarketplaceConnector.Purge: categories before and after the articles, or only after.
    /// </summary>
    public enum PurgeOrder
    {
        KategorienArtikelKategorien,
        ArtikelKategorie,
    }
}
