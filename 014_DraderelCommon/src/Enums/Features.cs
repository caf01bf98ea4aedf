using System;

namespace Draderel.Common.Enums
{
    /// <summary>
    /// The values are consecutive integers, not single bits, so members cannot be combined with |
    /// or tested by mask. Plugins list their support as a List&lt;Features&gt;, one member per
    /// entry.
    /// </summary>
    [Flags]
    public enum Features
    {
        None = 0,
        Bilder = 1,
        EmulatedVako = 2,
        NativeVako = 3,
        Erscheinungsdatum = 4,
        Kategorien = 5,
        PortalCategories = 6,
        ShopCategoriesMapping = 7,
        Versandklassen = 8,
        Versandkosten = 9,
        Zahlungsarten = 10,
        ArtikelFlush = 11,
        VakoBilder = 12,
        ArticleMustHaveCategory = 13,
        Logistiker = 14,
        AllOrders = 15,
        TeilVersand = 16,
        Playground = 17,
        SupportsHtml = 18,
        Template = 19,
        ParentVako = 20,
        Purge = 21,
        Serial = 22,
        NoBildOrder = 23,
        NoOwnShopArtId = 24,
        NoArtikelHash = 25,
        StockPolicy = 26,
        Bewertungen = 27,
        BewertungenMultiline = 28,
        NoDummyPicture = 29,
        Konfiguratorartikel = 30,
        ImageUpload = 31,
        LogisticanNachnahme = 32,
        PortalNoEndpointNeeding = 33,
        NoBranding = 34,
        NoDummyText = 35,
        NoCategories = 36,
        DetectStatus = 37,
        DirectVako = 38,
        CrossSellings = 39,
        Attributes = 40,
        ManualEmulatedVakos = 41,
        AuftragsbestätigungDurchHändler = 42,
        OnlyOrders = 43,
        VersandklassenExtraVersandkosten = 44,
        ProduktdatenUpload = 45,
        IsRestoreable = 46,
        /// <summary>
        /// All has the highest value, 47. New members placed before it shift its number.
        /// </summary>
        All = 47
    }
}
