/*
 * Reads and writes per-shop settings stored as rows of shop id, group, key and value, and exposes
 * them as a nested group → key → value dictionary. GetMappings queries one shop's rows and keeps
 * the result in a static per-shop cache for one minute. SetMappings compares the current mappings
 * with the wanted ones, saves or deletes the differing rows, then re-reads the table and refreshes
 * the same cache entry. Both lock the shared cache dictionary; C# locks are re-entrant, so
 * SetMappings can call GetMappings while it holds the lock. DeleteDuplicates removes identical
 * rows with one SQL statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    /// <summary>
    /// One row of the shop settings table; each property reads or writes one column slot through
    /// the base indexer, using its Columns value as the index.
    /// </summary>
    public sealed class UEinstellungenShop : UnicornTable
    {
        public UEinstellungenShop() : base(typeof(Columns))
        {

        }

        public override string TableName
        {
            get
            {
                return "tEinstellungenShop";
            }
        }

        /// <summary>
        /// Write-only; among the methods here it is set only when SetMappings creates a new row,
        /// since every query filters by shop id itself.
        /// </summary>
        private int ShopId
        {
            set
            {
                this[(int)Columns.ShopId] = value;
            }
        }

        private string Group
        {
            get
            {
                return (string)this[(int)Columns.Group];
            }

            set
            {
                this[(int)Columns.Group] = value;
            }
        }

        private string Key
        {
            get
            {
                return (string)this[(int)Columns.Key];
            }

            set
            {
                this[(int)Columns.Key] = value;
            }
        }

        public string Value
        {
            get
            {
                return (string)this[(int)Columns.Value];
            }

            set
            {
                this[(int)Columns.Value] = value;
            }
        }

        /// <summary>
        /// Each member's integer value is the column index used by the indexer and by
        /// RegisterColumns, so a new column needs both a member here and a matching RegisterColumn
        /// call.
        /// </summary>
        public enum Columns { ID, ShopId, Group, Key, Value }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.Group, "cGroup");
            RegisterColumn((int)Columns.Key, "cKey");
            RegisterColumn((int)Columns.Value, "cValue");
        }

        /// <summary>
        /// Keyed by the UShop instance, so a lookup depends on UShop's equality; every read and
        /// write of this dictionary happens inside a lock on it.
        /// </summary>
        private static readonly Dictionary<UShop, UEinstellungenShopCache> uEinstellungenShopCache = new Dictionary<UShop, UEinstellungenShopCache>();

        /// <summary>
        /// Liest die Shopeinstellungen-Kategoriezuordnungen ein
        /// </summary>
        /// <param name="shop">Shopbezug</param>
        /// <returns>Liste der Shopeinstellungen-Kategoriezuordnungen</returns>
        public static Dictionary<string, Dictionary<string, string>> GetMappings(DatabaseConnector unicorn, UShop shop, bool forceRefresh = false)
        {
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();

            try
            {
                lock (uEinstellungenShopCache)
                {
                    try
                    {
                        // A null shop yields an empty dictionary and touches neither the cache nor
                        // the database.
                        if (shop == null)
                        {
                            return result;
                        }

                        //Infos zum Shop
                        if (!forceRefresh && uEinstellungenShopCache.ContainsKey(shop))
                        {
                            // An entry is served only while its expiry time lies in the future and
                            // its mappings exist; otherwise it is removed and the table is queried
                            // again.
                            UEinstellungenShopCache cache = uEinstellungenShopCache[shop];
                            if (cache != null && cache.LifeTime > DateTime.Now && cache.Mappings != null)
                            {
                                //Einstellungen aktuell aus dem cache holen
                                return cache.Mappings.Convert(group => group, values => new Dictionary<string, string>(values));
                            }

                            //Einstellungen werden neu geholt
                            uEinstellungenShopCache.Remove(shop);
                        }

                        // Only this shop's rows with both group and key set are read; their values
                        // may still be null or blank.
                        var list = unicorn.Select<UEinstellungenShop>()
                                          .Where(Columns.ShopId, shop.Id)
                                          .WhereRaw(Columns.Group, "is not null")
                                          .WhereRaw(Columns.Key, "is not null")
                                          .Execute();

                        // With no rows the empty result returns without a cache entry, so each
                        // call for a shop without settings queries the database again.
                        if (list == null || list.Count == 0)
                        {
                            return result;
                        }

                        foreach (var item in list)
                        {
                            // Values without content per HasContent(…, true) become empty strings,
                            // so callers never receive null values.
                            string value = (Draderel.Utils.TextUtils.HasContent(item.Value, true) ? item.Value : string.Empty);
                            string group = item.Group ?? "Other";

                            //Daten in lokale Liste schreiben
                            if (result.ContainsKey(group))
                            {
                                // When the same group and key occur in several rows, the first row
                                // returned keeps its value and later ones are ignored, e.g. rows
                                // ("A","k","1") then ("A","k","2") give A → k → "1".
                                if (!result[group].ContainsKey(item.Key))
                                {
                                    result.Set(group, item.Key, value);
                                }
                            }
                            else
                            {
                                result.Set(group, item.Key, value);
                            }
                        }

                        //Cache setzen
                        if (uEinstellungenShopCache.ContainsKey(shop))
                        {
                            uEinstellungenShopCache.Remove(shop);
                        }
                        // Callers get a copy of the cached dictionary, so a change to it leaves
                        // the cached settings as they are.
                        uEinstellungenShopCache.Add(shop, new UEinstellungenShopCache() { LifeTime = DateTime.Now.AddMinutes(1), Mappings = result });
                    }
                    catch (Exception ex)
                    {
                        // The warning is logged and the method falls through to the final return,
                        // so a partly filled result may be handed back.
                        Logging.Log.Warning(ex);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            // After a database read the cache holds result itself, while the caller receives a
            // conversion with rebuilt inner dictionaries.
            return result.Convert(group => group, values => new Dictionary<string, string>(values));
        }

        /// <summary>
        /// Schreibt die Shopeinstellungen
        /// </summary>
        /// <param name="shop">Shopbezug</param>
        public static void SetMappings(DatabaseConnector unicorn, string user, UShop shop, Dictionary<string, Dictionary<string, string>> mappings, bool allowDelete, bool forceRefresh = false)
        {
            try
            {
                lock (uEinstellungenShopCache)
                {
                    try
                    {
                        // The current state comes from GetMappings, which honours forceRefresh;
                        // ForEachChangedValue then calls the first callback with group, key, old
                        // and new value and the second with group and key.
                        GetMappings(unicorn, shop, forceRefresh).ForEachChangedValue(mappings,
                        //Action add
                        (group, key, oldValue, newValue) =>
                        {
                            // All existing rows for this shop, group and key are collected, so
                            // duplicate rows all receive the new value.
                            List<UEinstellungenShop> items = new List<UEinstellungenShop>();

                            var found = unicorn.Select<UEinstellungenShop>()
                                               .Where(Columns.ShopId, shop.Id)
                                               .Where(Columns.Group, group)
                                               .Where(Columns.Key, key)
                                               .Execute();
                            if (found != null)
                            {
                                foreach (var item in found)
                                {
                                    // The database result is filtered again with string.Equals, an
                                    // ordinal comparison, so only rows whose group and key match
                                    // exactly are changed.
                                    if (item.Group.Equals(group) && item.Key.Equals(key))
                                    {
                                        items.Add(item);
                                    }
                                }
                            }

                            //Neues Item erzeugen wenn noch nicht in der Liste vorhanden!
                            if (items.Count == 0)
                            {
                                // The new row gets its value in the loop below, the same way as
                                // existing rows.
                                items.Add(new UEinstellungenShop() { ShopId = (int)shop.Id, Group = group, Key = key });
                            }

                            //Werte aktualisieren
                            foreach (var item in items)
                            {
                                item.Value = newValue;

                                //Speicher
                                try
                                {
                                    // Each row is saved on its own; a failed save is logged and
                                    // the remaining rows are still processed.
                                    unicorn.Save(item);
                                    Logging.Log.Verbose("User {0}, {1}({2}): Set {3} from {4} to {5}", user, shop.Marketplace, shop.Name, key, oldValue, newValue);
                                }
                                catch (Exception ex)
                                {
                                    Logging.Log.Warning(ex);
                                }
                            }
                        },
                        //Action delete
                        (group, key) =>
                        {
                            // Without allowDelete the rows stay in the table and show up again in
                            // the re-read below.
                            if (allowDelete)
                            {
                                // Removes every row for this shop, group and key, duplicates
                                // included.
                                unicorn.Delete<UEinstellungenShop>()
                                .Where(Columns.ShopId, shop.Id)
                                .Where(Columns.Group, group)
                                .Where(Columns.Key, key)
                                .Execute();
                                Logging.Log.Verbose("User {0}, {1}({2}): Delete {3}", user, shop.Marketplace, shop.Name, key);
                            }
                        });

                        //Lese neue Zuordnungen
                        var list = unicorn.Select<UEinstellungenShop>()
                                          .Where(Columns.ShopId, shop.Id)
                                          .WhereRaw(Columns.Group, "is not null")
                                          .WhereRaw(Columns.Key, "is not null")
                                          .Execute();
                        // The cache is rebuilt from the table, not from the wanted mappings, so it
                        // shows what was actually stored; if the query returns null, whatever
                        // entry GetMappings left stays in place.
                        if (list != null)
                        {
                            // The caller's argument is replaced only locally; the caller's
                            // dictionary is not changed. As in GetMappings, blank values are
                            // normalized to "" before they are cached.
                            mappings = new Dictionary<string, Dictionary<string, string>>();

                            foreach (var item in list)
                            {
                                //Shopeinstellungen-Zuordnung der Liste hinzufügen
                                string label = item.Group ?? "Other";
                                string value = (Draderel.Utils.TextUtils.HasContent(item.Value, true) ? item.Value : string.Empty);

                                //Daten in lokale Liste schreiben
                                if (mappings.ContainsKey(label))
                                {
                                    // Same first-row-wins rule as in GetMappings.
                                    if (!mappings[label].ContainsKey(item.Key))
                                    {
                                        mappings.Set(label, item.Key, value);
                                    }
                                }
                                else
                                {
                                    mappings.Set(label, item.Key, value);
                                }
                            }

                            //Cache setzen
                            if (uEinstellungenShopCache.ContainsKey(shop))
                            {
                                uEinstellungenShopCache.Remove(shop);
                            }
                            // The freshly read dictionary is cached for one minute; nothing is
                            // returned to the caller.
                            uEinstellungenShopCache.Add(shop, new UEinstellungenShopCache() { LifeTime = DateTime.Now.AddMinutes(1), Mappings = mappings });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and ends the work, so the steps after the failing
                        // one, including the cache refresh, do not run.
                        Logging.Log.Warning(ex);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
        }

        public static void DeleteDuplicates(DatabaseConnector unicorn)
        {
            try
            {
                // Among rows equal in shop, group, key and value, every row with a larger kId than
                // another is deleted, so the lowest kId survives: kIds 5, 9 and 12 with identical
                // data leave only 5. Rows with the same key but different values are all kept, and
                // under SQL's null comparison rules rows with a null group, key or value never
                // match.
                unicorn.Execute(@"DELETE FROM tEinstellungenShop WHERE kId IN
                                (
                                SELECT T1.kId FROM tEinstellungenShop T1, tEinstellungenShop T2 WHERE 
	                            T1.kShopId = T2.kShopId AND 
	                            T1.cGroup = T2.cGroup AND
	                            T1.cKey = T2.cKey AND 
	                            CAST(T1.cValue AS VARCHAR(MAX)) = CAST(T2.cValue AS VARCHAR(MAX)) AND
	                            T1.kId > T2.kId
                                )");
            }
            catch (Exception ex)
            {
                // A failed cleanup is only logged.
                Logging.Log.Warning(ex);
            }
        }
    }

    /// <summary>
    /// Cache entry for one shop; LifeTime is the moment after which the entry is stale, not a
    /// duration.
    /// </summary>
    public class UEinstellungenShopCache
    {
        public DateTime LifeTime { get; set; }

        public Dictionary<string, Dictionary<string, string>> Mappings { get; set; }
    }
}
