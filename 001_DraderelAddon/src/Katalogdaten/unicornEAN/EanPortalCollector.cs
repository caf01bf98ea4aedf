using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Addon.Katalogdaten.unicornEAN
{
    /// <summary>
    /// Collects the product data of the shop's articles per EAN (UEAN, not yet synced), for
    /// <see cref="EanPortalUploader"/> to hand to the unicorn EAN portal. An EAN already stored is
    /// left as it is.
    /// </summary>
    public class EanPortalCollector : AddonConnector
    {
        public EanPortalCollector(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
            Name = "EanPortalCollector";
        }

        public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            if (!TextUtils.HasContent(artikel.Ean) || !TextUtils.HasContent(artikel.Name))
                return;

            var ean = artikel.Ean.Trim();
            if (unicorn.Select<UEAN>().Where(UEAN.Columns.EAN, ean).ExecuteFirst() != null)
                return;

            unicorn.Save(new UEAN
            {
                EAN = ean,
                Sync = false,
                MPN = artikel.Mpn,
                Hersteller = artikel.Hersteller?.Name,
                Produktbezeichnung = artikel.Name,
                Kurzbeschreibung = artikel.KurzBeschreibung,
                Langbeschreibung = artikel.Beschreibung
            });
        }
    }
}
