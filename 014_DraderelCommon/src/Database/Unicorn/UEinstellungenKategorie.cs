/*
 * Maps tEinstellungenKategorie, which holds group/key/value settings per category and shop. It
 * provides an uncached read of one category's settings in one shop, and a write that applies the
 * differences between those settings and a given map. The write follows the same steps as the
 * article version. The difference is that every database error is caught and logged here rather
 * than passed to the caller.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database.Unicorn.Util;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn {
    public sealed class UEinstellungenKategorie : UnicornTable {
        /// <summary>
        /// The integer value of each member is the index shared by the indexers and
        /// RegisterColumns.
        /// </summary>
        public enum Columns {
            [ColumnInfo(ColumnType.Int, IsInsertable = false, IsPrimaryKey = true, IsUpdateable = false)]
            ID,
            [ColumnInfo(ColumnType.BigInt)]
            WawiKatId,
            [ColumnInfo(ColumnType.Int)]
            ShopId,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Group,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Key,
            [ColumnInfo(ColumnType.NVarChar, Length = 4000)]
            Value,
        }

        public UEinstellungenKategorie() : base(typeof(Columns)) {
        }

        public override string TableName => "tEinstellungenKategorie";

        /// <summary>
        /// Private and write-only; it is set only when SetMappings creates a new row.
        /// </summary>
        private long WawiKatId {
            // ReSharper disable once UnusedMember.Local
            set { this[(int)Columns.WawiKatId] = value; }
        }

        /// <summary>
        /// Declared as long, although the column is Int.
        /// </summary>
        private long ShopId {
            // ReSharper disable once UnusedMember.Local
            set { this[(int) Columns.ShopId] = value; }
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
            RegisterColumn((int)Columns.WawiKatId, "kWawiKatId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.Group, "cGroup");
            RegisterColumn((int)Columns.Key, "cKey");
            RegisterColumn((int)Columns.Value, "cValue");
        }

        public static Dictionary<string, Dictionary<string, string>> GetMappings(DatabaseConnector unicorn, UShop shop, Kategorie kategorie) {
            var mappings = new Dictionary<string, Dictionary<string, string>>();
            // Filters by category and shop; null groups and keys are excluded in SQL, and the
            // first row per group/key wins.
            foreach (var unicornSetting in unicorn.Select<UEinstellungenKategorie>().Where(Columns.WawiKatId, kategorie.WawiId).Where(Columns.ShopId, shop.Id).WhereRaw(Columns.Group, "is not null").WhereRaw(Columns.Key, "is not null").Execute()) {
                var unicornSettingGroup = unicornSetting.Group ?? "Other";

                if (mappings.ContainsKey(unicornSettingGroup)) {
                    if (!mappings[unicornSettingGroup].ContainsKey(unicornSetting.Key))
                        mappings.Set(unicornSettingGroup, unicornSetting.Key, unicornSetting.Value);
                } else {
                    mappings.Set(unicornSettingGroup, unicornSetting.Key, unicornSetting.Value);
                }
            }

            return mappings;
        }

        // ReSharper disable once UnusedParameter.Global
        public static void SetMappings(DatabaseConnector unicorn, string user, UShop shop, Kategorie kategorie, Dictionary<string, Dictionary<string, string>> mappings, bool forceRefresh = false) {
            // A null or empty map returns before anything is read, so an empty map never deletes
            // anything.
            if (mappings == null || mappings.Count == 0)
                return;

            Dictionary<string, Dictionary<string, string>> currentMappings = null;

            // An exception from the initial read or from ForEachChangedValue is logged and ends
            // the method with the remaining changes unapplied; rows already saved stay saved.
            try {
                currentMappings = GetMappings(unicorn, shop, kategorie);
                currentMappings.ForEachChangedValue(mappings, (group, key, oldValue, newValue) => {
                    // Every matching row is updated; a null result counts as none, and then a new
                    // row carrying category, shop, group and key is created.
                    var exists = unicorn.Select<UEinstellungenKategorie>().Where(Columns.WawiKatId, kategorie.WawiId).Where(Columns.ShopId, shop.Id).Where(Columns.Group, @group).Where(Columns.Key, key).Execute() ?? new List<UEinstellungenKategorie>();

                    if (exists.Count == 0)
                        exists.Add(new UEinstellungenKategorie {ShopId = (int)shop.Id, WawiKatId = kategorie.WawiId, Group = @group, Key = key});

                    foreach (var e in exists) {
                        e.Value = newValue;
                        // A failed save is logged and the next row is still tried.
                        try {
                            unicorn.Save(e);
                            Log.Verbose("User {0}, Kategorie {1} {2}({3}): Set {4} from {5} to {6}", user, kategorie.WawiId, shop.Marketplace, shop.Name, key, oldValue, newValue);
                        } catch (Exception ex) {
                            Log.Warning(ex);
                        }
                    }
                }, (group, key) => {
                    // Each delete has its own handler, so a failing delete is logged and the
                    // callback returns normally instead of ending the whole update.
                    try {
                        unicorn.Delete<UEinstellungenKategorie>().Where(Columns.WawiKatId, kategorie.WawiId).Where(Columns.ShopId, shop.Id).Where(Columns.Group, @group).Where(Columns.Key, key).Execute();
                        Log.Verbose("User {0}, Kategorie {1} {2}({3}): Delete {4}", user, kategorie.WawiId, shop.Marketplace, shop.Name, key);
                    } catch (Exception ex) {
                        Log.Warning(ex);
                    }
                });
            } catch (Exception ex) {
                Log.Warning(ex);
            }
            if (currentMappings != null)
                ExceptionUtils.DoCatched(() => currentMappings = null, false);
        }
    }
}
