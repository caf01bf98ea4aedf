/*
 * Maps tEinstellungenArtikel, which stores group/key/value settings per article and shop, and
 * provides one read and one write over them. GetMappings builds the grouped map for one article in
 * one shop straight from the table, with no cache. SetMappings compares that map with the given
 * one and passes two callbacks to ForEachChangedValue. The first callback updates or inserts rows
 * for the keys it is given together with a new value. The second deletes the rows for the
 * group/key pairs it is given.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database.Unicorn.Util;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn {
    public sealed class UEinstellungenArtikel : UnicornTable {
        /// <summary>
        /// The integer value of each member is the index shared by the indexers and
        /// RegisterColumns.
        /// </summary>
        public enum Columns {
            [ColumnInfo(ColumnType.Int, IsInsertable = false, IsPrimaryKey = true, IsUpdateable = false)]
            ID,
            [ColumnInfo(ColumnType.BigInt)]
            WawiArtId,
            [ColumnInfo(ColumnType.Int)]
            ShopId,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Group,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Key,
            [ColumnInfo(ColumnType.NVarChar, Length = 4000)]
            Value,
        }

        public UEinstellungenArtikel() : base(typeof(Columns)) {
        }

        public override string TableName => "tEinstellungenArtikel";

        /// <summary>
        /// Private and write-only; it is used only by the object initializer that creates a new row
        /// in SetMappings.
        /// </summary>
        private long WawiArtId {
            // ReSharper disable once UnusedMember.Local
            set { this[(int)Columns.WawiArtId] = value; }
        }

        /// <summary>
        /// Declared as long, although the column is Int; SetMappings assigns it shop.Id cast to
        /// int.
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
            RegisterColumn((int)Columns.WawiArtId, "kWawiArtId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.Group, "cGroup");
            RegisterColumn((int)Columns.Key, "cKey");
            RegisterColumn((int)Columns.Value, "cValue");
        }

        public static Dictionary<string, Dictionary<string, string>> GetMappings(DatabaseConnector unicorn, UShop shop, Artikel artikel) {
            var mappings = new Dictionary<string, Dictionary<string, string>>();
            // The SQL filter drops rows with a null group or key, and within a group the first row
            // seen for a key keeps its value.
            foreach (var unicornSetting in unicorn.Select<UEinstellungenArtikel>().Where(Columns.ShopId, shop.Id).Where(Columns.WawiArtId, artikel.WawiId).WhereRaw(Columns.Group, "is not null").WhereRaw(Columns.Key, "is not null").Execute()) {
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
        public static void SetMappings(DatabaseConnector unicorn, string user, UShop shop, Artikel artikel, Dictionary<string, Dictionary<string, string>> mappings, bool forceRefresh = false) {
            // forceRefresh has no effect, because the article read is not cached. There is no
            // outer try: a failing query or delete reaches the caller, while a failing save is
            // logged and the loop goes on.
            var current = GetMappings(unicorn, shop, artikel);
            current.ForEachChangedValue(mappings, (group, key, oldValue, newValue) => {
                // All rows matching article, shop, group and key are updated; a null result counts
                // as none, and then a new row is added.
                var exists = unicorn.Select<UEinstellungenArtikel>().Where(Columns.WawiArtId, artikel.WawiId).Where(Columns.ShopId, shop.Id).Where(Columns.Group, @group).Where(Columns.Key, key).Execute() ?? new List<UEinstellungenArtikel>();

                if (exists.Count == 0)
                    exists.Add(new UEinstellungenArtikel {ShopId = (int)shop.Id, WawiArtId = artikel.WawiId, Group = @group, Key = key});

                foreach (var e in exists) {
                    e.Value = newValue;
                    try {
                        unicorn.Save(e);
                        Log.Verbose("User {0}, Artikel {1} {2}({3}): Set {4} from {5} to {6}", user, artikel.WawiId, shop.Marketplace, shop.Name, key, oldValue, newValue);
                    } catch (Exception ex) {
                        Log.Warning(ex);
                    }
                }
            }, (group, key) => {
                // Deletes every matching row, with no switch such as allowDelete in the global
                // settings.
                unicorn.Delete<UEinstellungenArtikel>().Where(Columns.WawiArtId, artikel.WawiId).Where(Columns.ShopId, shop.Id).Where(Columns.Group, @group).Where(Columns.Key, key).Execute();
                Log.Verbose("User {0}, Artikel {1} {2}({3}): Delete {4}", user, artikel.WawiId, shop.Marketplace, shop.Name, key);
            });
        }
    }
}
