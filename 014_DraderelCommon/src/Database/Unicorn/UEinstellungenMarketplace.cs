/*
 * Maps tEinstellungenMarketplace, which holds group/key/value settings per marketplace, and keeps
 * a per-marketplace cache of the grouped map that expires one minute after it is filled.
 * GetMappings and SetMappings both lock the shared cache dictionary. SetMappings calls GetMappings
 * inside its own lock, which the re-entrant C# lock allows, applies the differences, and then
 * rereads the table to replace that marketplace's cache entry. Callers always receive copies made
 * by CopyMappings, never the cached dictionaries.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database.Unicorn.Util;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn {
    public sealed class UEinstellungenMarketplace : UnicornTable {
        /// <summary>
        /// The integer value of each member is the index shared by the indexers and
        /// RegisterColumns.
        /// </summary>
        public enum Columns {
            [ColumnInfo(ColumnType.Int, IsInsertable = false, IsPrimaryKey = true, IsUpdateable = false)]
            ID,
            [ColumnInfo(ColumnType.Int)]
            MarketplaceId,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Group,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Key,
            [ColumnInfo(ColumnType.NVarChar, Length = 4000)]
            Value,
        }

        public UEinstellungenMarketplace() : base(typeof(Columns)) {
        }

        public override string TableName => "tEinstellungenMarketplace";

        /// <summary>
        /// Private and write-only; it is used only by the initializer in SetMappings.
        /// </summary>
        private int MarketplaceId {
            // ReSharper disable once UnusedMember.Local
            set { this[(int) Columns.MarketplaceId] = value; }
        }

        private string Group {
            get { return (string)this[(int)Columns.Group]; }
            set { this[(int)Columns.Group] = value; }
        }

        private string Key {
            get { return (string)this[(int)Columns.Key]; }
            set { this[(int)Columns.Key] = value; }
        }

        private string Value {
            get { return (string)this[(int)Columns.Value]; }
            set { this[(int)Columns.Value] = value; }
        }

        protected override void RegisterColumns() {
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.MarketplaceId, "kMarketplaceId");
            RegisterColumn((int)Columns.Group, "cGroup");
            RegisterColumn((int)Columns.Key, "cKey");
            RegisterColumn((int)Columns.Value, "cValue");
        }

        /// <summary>
        /// Keyed by marketplace, and each entry has its own expiry, so refreshing one marketplace
        /// leaves the others alone. Being static, it is shared by every connector in the process.
        /// </summary>
        private static readonly Dictionary<Marketplaces, UEinstellungenMarketplaceCache> uEinstellungenMarketplaceCache = new Dictionary<Marketplaces, UEinstellungenMarketplaceCache>();


        /// <summary>
        /// Database errors are not caught here and reach the caller; a cache entry is written only
        /// after the read succeeds.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetMappings(DatabaseConnector unicorn, Marketplaces marketplace, bool forceRefresh = false) {
            var mappings = new Dictionary<string, Dictionary<string, string>>();

            lock (uEinstellungenMarketplaceCache) {
                // With forceRefresh, the entry is left in place at this point and removed just
                // before the new one is added.
                if (!forceRefresh && uEinstellungenMarketplaceCache.ContainsKey(marketplace)) {
                    var cache = uEinstellungenMarketplaceCache[marketplace];
                    if (cache.LifeTime > DateTime.Now && cache.Mappings != null)
                        return CopyMappings(cache.Mappings);

                    // An expired entry, or one with a null map, is dropped before the table is
                    // reread.
                    uEinstellungenMarketplaceCache.Remove(marketplace);
                }

                foreach (var unicornSetting in unicorn.Select<UEinstellungenMarketplace>().Where(Columns.MarketplaceId, (int) marketplace).WhereRaw(Columns.Group, "is not null").WhereRaw(Columns.Key, "is not null").Execute()) {
                    var unicornSettingGroup = unicornSetting.Group ?? "Other";

                    if (mappings.ContainsKey(unicornSettingGroup)) {
                        if (!mappings[unicornSettingGroup].ContainsKey(unicornSetting.Key))
                            mappings.Set(unicornSettingGroup, unicornSetting.Key, unicornSetting.Value);
                    } else {
                        mappings.Set(unicornSettingGroup, unicornSetting.Key, unicornSetting.Value);
                    }
                }

                // Dictionary.Add throws on an existing key, and with forceRefresh the old entry
                // can still be present, so it is removed first.
                if (uEinstellungenMarketplaceCache.ContainsKey(marketplace))
                    uEinstellungenMarketplaceCache.Remove(marketplace);
                uEinstellungenMarketplaceCache.Add(marketplace, new UEinstellungenMarketplaceCache { LifeTime = DateTime.Now.AddMinutes(1), Mappings = mappings });
            }

            return CopyMappings(mappings);
        }

        /// <summary>
        /// Copies one level deep: each group gets a new dictionary holding the same strings, and a
        /// null group value stays null.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> CopyMappings(Dictionary<string, Dictionary<string, string>> source) {
            var copy = new Dictionary<string, Dictionary<string, string>>();
            foreach (var group in source)
                copy[group.Key] = group.Value == null ? null : new Dictionary<string, string>(group.Value);
            return copy;
        }

        /// <summary>
        /// A failed save is logged and rethrown, which stops the remaining changes and skips the
        /// rebuild, so the cache entry stays as GetMappings left it. Deletes run for every pair
        /// passed to the second callback, with no allowDelete switch.
        /// </summary>
        public static void SetMappings(DatabaseConnector unicorn, string user, Marketplaces marketplace, Dictionary<string, Dictionary<string, string>> mappings, bool forceRefresh = false) {
            lock (uEinstellungenMarketplaceCache) {
                var current = GetMappings(unicorn, marketplace, forceRefresh);
                current.ForEachChangedValue(mappings, (group, key, oldValue, newValue) => {
                    var exists = unicorn.Select<UEinstellungenMarketplace>().Where(Columns.MarketplaceId, (int) marketplace).Where(Columns.Group, @group).Where(Columns.Key, key).Execute() ?? new List<UEinstellungenMarketplace>();

                    if (exists.Count == 0)
                        exists.Add(new UEinstellungenMarketplace {MarketplaceId = (int) marketplace, Group = @group, Key = key});

                    foreach (var e in exists) {
                        e.Value = newValue;
                        try {
                            unicorn.Save(e);
                            Log.Verbose("User {0}, {1}: Set {2} from {3} to {4}", user, marketplace, key, oldValue, newValue);
                        } catch (Exception ex) {
                            Log.Warning(ex);
                            throw;
                        }
                    }
                }, (group, key) => {
                    unicorn.Delete<UEinstellungenMarketplace>().Where(Columns.MarketplaceId, (int) marketplace).Where(Columns.Group, @group).Where(Columns.Key, key).Execute();
                    Log.Verbose("User {0}, {1}: Delete {2}", user, marketplace, key);
                });
                // The caller's dictionary is unaffected; the reread uses the same filters and
                // first-row-wins rule as GetMappings.
                mappings = new Dictionary<string, Dictionary<string, string>>();
                foreach (var unicornSetting in unicorn.Select<UEinstellungenMarketplace>().Where(Columns.MarketplaceId, (int) marketplace).WhereRaw(Columns.Group, "is not null").WhereRaw(Columns.Key, "is not null").Execute()) {
                    var unicornSettingGroup = unicornSetting.Group ?? "Other";

                    if (mappings.ContainsKey(unicornSettingGroup)) {
                        if (!mappings[unicornSettingGroup].ContainsKey(unicornSetting.Key))
                            mappings.Set(unicornSettingGroup, unicornSetting.Key, unicornSetting.Value);
                    } else {
                        mappings.Set(unicornSettingGroup, unicornSetting.Key, unicornSetting.Value);
                    }
                }

                // Replaces this marketplace's entry with the fresh map for another minute,
                // removing the old entry first for the same reason as in GetMappings.
                if (uEinstellungenMarketplaceCache.ContainsKey(marketplace))
                    uEinstellungenMarketplaceCache.Remove(marketplace);
                uEinstellungenMarketplaceCache.Add(marketplace, new UEinstellungenMarketplaceCache { LifeTime = DateTime.Now.AddMinutes(1), Mappings = mappings });
            }
        }
    }

    /// <summary>
    /// A per-marketplace cache entry: the map, and the time after which GetMappings rereads it.
    /// </summary>
    public class UEinstellungenMarketplaceCache {
        public System.DateTime LifeTime { get; set; }
        public Dictionary<string, Dictionary<string, string>> Mappings { get; set; }
    }
}
