using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Draderel.Common.Interface
{
    /// <summary>
    /// Serialized by name because of StringEnumConverter. Renaming a member breaks JSON already
    /// stored, and reordering changes the numeric values.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Marketplaces
    {
        /// <summary>
        /// All is 0, Default is 1, and the members after it count up from there.
        /// </summary>
        All = 0,
        Default,
        Amazon,
        Auvito,
        DaWanda,
        Ebay,
        Hitmeister,
        Hood,
        Lafeo,
        MeinPaket,
        Rakuten,
        Ricardo,
        Shopgate,
        Sportrade,
        SumoScout,
        Yatego,
        ApiLokal,
        ApiWeb,
        Dummy,
        Shipcloud,
        Ricardoshops,
        WillHaben,
        Etsy,
        Draderel,
        Check24,
        Fyndiq,
        CDiscount,
        Priceminister,
        Smartvie,
        Crowdfox,
        Idealo,
        Plus,
        Atalanda,
        GarteXxl,
        Euronics,
        Kleiderkreisel,
        Fnac,
        Tesco,
        Pixmania,
        Bol,
        Allegro,
        Eprice,
        Fruugo,
        Spartoo,
        Chrono24,
        Groupon,
        Home24,
        Wish
    }
}
