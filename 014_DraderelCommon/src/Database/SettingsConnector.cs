/*
 * Loads and saves application, marketplace, shop, article and category settings as extension
 * methods on DatabaseConnector, moving data between settings objects and mapping dictionaries
 * through SetData and GetData and the matching UEinstellungen table classes. Application,
 * marketplace and shop settings are kept in private static caches: once a load has filled an
 * entry, later loads return that same object without reading the database. Saves replace the
 * cached entry first and write to the database second. Article and category settings are never
 * cached and are read from the database on each call.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public static class SettingsConnector
    {
        /// <summary>
        /// Null until the first load or save; nothing in this class sets it back to null, so it
        /// lives until the process ends.
        /// </summary>
        private static ApplicationSettings appSettingsCache { get; set; }
        /// <summary>
        /// Created on first use and keyed by marketplace, with at most one cached settings object
        /// per marketplace.
        /// </summary>
        private static Dictionary<Marketplaces, MarketplaceSettings> marketplaceSettingsCache { get; set; }
        /// <summary>
        /// Created on first use and keyed by shop.Id, so two UShop instances with the same Id share
        /// one entry.
        /// </summary>
        private static Dictionary<long, ShopSettings> shopSettingsCache { get; set; }

        /// <summary>
        /// Only the first call reads UEinstellungen; after that the cached object is returned, so
        /// settings changed in the database by other code are not seen until a save here replaces
        /// the cache.
        /// </summary>
        public static ApplicationSettings LoadSettings(this DatabaseConnector unicorn)
        {
            if (SettingsConnector.appSettingsCache != null)
            {
                return SettingsConnector.appSettingsCache;
            }

            var settings = new ApplicationSettings();

            var dic = UEinstellungen.GetMappings(unicorn);
            settings.SetData(dic);

            SettingsConnector.appSettingsCache = settings;

            return SettingsConnector.appSettingsCache;
        }

        /// <summary>
        /// Same cache-then-load pattern as the application overload, with one entry per
        /// marketplace.
        /// </summary>
        public static MarketplaceSettings LoadSettings(this DatabaseConnector unicorn, Marketplaces marketplace)
        {
            if (SettingsConnector.marketplaceSettingsCache == null)
            {
                SettingsConnector.marketplaceSettingsCache = new Dictionary<Marketplaces, MarketplaceSettings>();
            }
            if (SettingsConnector.marketplaceSettingsCache.ContainsKey(marketplace))
            {
                return SettingsConnector.marketplaceSettingsCache[marketplace];
            }

            var settings = new MarketplaceSettings();

            var dic = UEinstellungenMarketplace.GetMappings(unicorn, marketplace);
            settings.SetData(dic);

            SettingsConnector.marketplaceSettingsCache[marketplace] = settings;

            return SettingsConnector.marketplaceSettingsCache[marketplace];
        }

        /// <summary>
        /// setPoolingFalse only takes effect when the entry is first built. Example: a first call
        /// with false caches pooled settings, and a second call with true returns that cached
        /// object unchanged.
        /// </summary>
        public static ShopSettings LoadSettings(this DatabaseConnector unicorn, UShop shop, bool setPoolingFalse = false)
        {
            if (SettingsConnector.shopSettingsCache == null)
            {
                SettingsConnector.shopSettingsCache = new Dictionary<long, ShopSettings>();
            }
            if (SettingsConnector.shopSettingsCache.ContainsKey(shop.Id))
            {
                return SettingsConnector.shopSettingsCache[shop.Id];
            }

            var settings = new ShopSettings();

            var dic = UEinstellungenShop.GetMappings(unicorn, shop);
            settings.SetData(dic);
            // This changes the object that is about to be cached, so every later caller for this
            // shop also sees pooling turned off.
            if (setPoolingFalse)
                settings.JtlAccess.Pooling = false;

            SettingsConnector.shopSettingsCache[shop.Id] = settings;

            return SettingsConnector.shopSettingsCache[shop.Id];
        }

        /// <summary>
        /// For a VakoArtikel with a parent, the parent's mappings win. The article's own mappings
        /// are used only when the parent lookup returns null or an empty dictionary, and for every
        /// other article.
        /// </summary>
        public static ArtikelSettings LoadSettings(this DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = new ArtikelSettings();

            if (artikel is VakoArtikel && artikel.Parent != null)
            {
                var dic = UEinstellungenArtikel.GetMappings(unicorn, shop, artikel.Parent);
                if (dic != null && dic.Count > 0)
                {
                    settings.SetData(dic);
                }
                else
                {
                    // The article's own result goes to SetData as returned, even if it is empty as
                    // well.
                    var delux = UEinstellungenArtikel.GetMappings(unicorn, shop, artikel);
                    settings.SetData(delux);
                }
            }
            else
            {
                var dic = UEinstellungenArtikel.GetMappings(unicorn, shop, artikel);
                settings.SetData(dic);
            }

            return settings;
        }

        /// <summary>
        /// Reads the category mappings on every call; nothing is cached.
        /// </summary>
        public static KategorieSettings LoadSettings(this DatabaseConnector unicorn, UShop shop, Kategorie kategorie)
        {
            var settings = new KategorieSettings();

            var dic = UEinstellungenKategorie.GetMappings(unicorn, shop, kategorie);
            settings.SetData(dic);

            return settings;
        }

        /// <summary>
        /// Replaces the cached application settings, then writes the mappings with false as the
        /// fourth SetMappings argument.
        /// </summary>
        public static void SaveSettings(this DatabaseConnector unicorn, string user, ApplicationSettings settings, bool forceRefresh = false)
        {
            // The cache is updated before the write, so if SetMappings throws, the cache still
            // holds the settings that failed to save.
            ExceptionUtils.DoCatched(() => SettingsConnector.appSettingsCache = settings, false);

            var dic = settings.GetData();
            UEinstellungen.SetMappings(unicorn, user, dic, false, forceRefresh);
        }

        /// <summary>
        /// Takes the same steps and passes the same SetMappings arguments as the SaveSettings
        /// overload for application settings.
        /// </summary>
        public static void SaveSettingsWithoutDelete(this DatabaseConnector unicorn, string user, ApplicationSettings settings, bool forceRefresh = false)
        {
            ExceptionUtils.DoCatched(() => SettingsConnector.appSettingsCache = settings, false);

            var dic = settings.GetData();
            UEinstellungen.SetMappings(unicorn, user, dic, false, forceRefresh);
        }

        public static void SaveSettings(this DatabaseConnector unicorn, string user, Marketplaces marketplace, MarketplaceSettings settings, bool forceRefresh = false)
        {
            // A failure while updating the cache is only logged as a warning; the database write
            // below still runs.
            try
            {
                if (SettingsConnector.marketplaceSettingsCache == null)
                {
                    SettingsConnector.marketplaceSettingsCache = new Dictionary<Marketplaces, MarketplaceSettings>();
                }
                SettingsConnector.marketplaceSettingsCache[marketplace] = settings;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            var dic = settings.GetData();
            UEinstellungenMarketplace.SetMappings(unicorn, user, marketplace, dic, forceRefresh);
        }

        /// <summary>
        /// Passes true as the fifth SetMappings argument, where SaveSettingsWithoutDelete passes
        /// false; both replace the cached shop entry first.
        /// </summary>
        public static void SaveSettings(this DatabaseConnector unicorn, string user, UShop shop, ShopSettings settings, bool forceRefresh = false)
        {
            try
            {
                if (SettingsConnector.shopSettingsCache == null)
                {
                    SettingsConnector.shopSettingsCache = new Dictionary<long, ShopSettings>();
                }
                SettingsConnector.shopSettingsCache[shop.Id] = settings;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            var dic = settings.GetData();
            UEinstellungenShop.SetMappings(unicorn, user, shop, dic, true, forceRefresh);
        }

        public static void SaveSettingsWithoutDelete(this DatabaseConnector unicorn, string user, UShop shop, ShopSettings settings, bool forceRefresh = false)
        {
            try
            {
                if (SettingsConnector.shopSettingsCache == null)
                {
                    SettingsConnector.shopSettingsCache = new Dictionary<long, ShopSettings>();
                }
                SettingsConnector.shopSettingsCache[shop.Id] = settings;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            var dic = settings.GetData();
            UEinstellungenShop.SetMappings(unicorn, user, shop, dic, false, forceRefresh);
        }

        /// <summary>
        /// Writes the mappings straight through; there is no cache to update for article settings.
        /// </summary>
        public static void SaveSettings(this DatabaseConnector unicorn, string user, UShop shop, Artikel artikel, ArtikelSettings settings, bool forceRefresh = false)
        {
            var dic = settings.GetData();
            UEinstellungenArtikel.SetMappings(unicorn, user, shop, artikel, dic, forceRefresh);
        }

        /// <summary>
        /// Writes the mappings straight through; there is no cache to update for category settings.
        /// </summary>
        public static void SaveSettings(this DatabaseConnector unicorn, string user, UShop shop, Kategorie kategorie, KategorieSettings settings, bool forceRefresh = false)
        {
            var dic = settings.GetData();
            UEinstellungenKategorie.SetMappings(unicorn, user, shop, kategorie, dic, forceRefresh);
        }
    }
}
