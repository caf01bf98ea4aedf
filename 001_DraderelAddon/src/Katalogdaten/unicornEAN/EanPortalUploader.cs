using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Addon.Katalogdaten.unicornEAN.Communication;
using Draderel.Utils;

namespace Draderel.Addon.Katalogdaten.unicornEAN
{
    /// <summary>
    /// Hands the product data collected by <see cref="EanPortalCollector"/> to the unicorn EAN
    /// portal, at most once a day per shop; each EAN the portal accepts is marked synced.
    /// </summary>
    public class EanPortalUploader
    {
        private readonly UShop shop;

        public EanPortalUploader(UShop shop)
        {
            this.shop = shop;
        }

        public void Handle()
        {
            DatabaseConnector.DoWithUnicorn(unicorn =>
            {
                var settings = SettingsConnector.LoadSettings(unicorn, shop, false);
                if (TextUtils.HasContent(settings.EanPortalLastUpload) && DateTime.Parse(settings.EanPortalLastUpload) > DateTime.Now.AddDays(-1))
                    return;

                var request = new Request(UnicornEanConnector.ApiKey, UnicornEanConnector.Url, "POST");
                foreach (var ean in unicorn.Select<UEAN>().Where(UEAN.Columns.Sync, TextUtils.EncodeStringBool(false)).Execute())
                {
                    try
                    {
                        var values = new Dictionary<string, string>
                        {
                            { "ean", ean.EAN },
                            { "mpn", ean.MPN },
                            { "hersteller", ean.Hersteller },
                            { "produktbezeichnung", ean.Produktbezeichnung },
                            { "kurzbeschreibung", ean.Kurzbeschreibung },
                            { "langbeschreibung", ean.Langbeschreibung },
                            { "attribute", ean.Attribute }
                        };

                        if (request.Send("setArtikeldetails", values) != null)
                        {
                            ean.Sync = true;
                            unicorn.Save(ean);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }

                settings.EanPortalLastUpload = DateTime.Now.ToString();
                SettingsConnector.SaveSettings(unicorn, typeof(EanPortalUploader).Name, shop, settings, false);
            });
        }
    }
}
