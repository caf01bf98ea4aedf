using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;

namespace Draderel.Addon.Katalogdaten
{
    /// <summary>
    /// Base of the catalog-data addons, which fill an article's texts, codes and attributes from
    /// a product-data service. The article sync does not apply them per article.
    /// </summary>
    public abstract class KatalogDatenConnector : AddonConnector
    {
        protected KatalogDatenConnector(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
        }
    }
}
