/*
 * Maps the tEinstellungen table of group/key/value rows and provides static helpers over it. There
 * are single reads and writes in the "Settings" group, and a grouped map of all settings read
 * through the VEinstellungen view and held in a process-wide cache that expires after one minute.
 * Bulk updates compare a new map against that cache, a counter is stored under
 * "Global"/"UniqueId", and a SQL cleanup removes duplicate rows. GetMappings and SetMappings share
 * uEinstellungenCache as both lock and store. SetMappings calls GetMappings while already holding
 * the lock, which works because a C# lock is re-entrant on the same thread, and afterwards
 * rebuilds the cache itself.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database.Unicorn.Util;
using Draderel.Common.Database.Views;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn {
    public sealed class UEinstellungen : UnicornTable {
        /// <summary>
        /// The integer value of each member is the index used both by the property indexers and by
        /// RegisterColumns, so a new column must be read and registered under the same enum value.
        /// </summary>
        public enum Columns {
            /// <summary>
            /// ID is the primary key and is excluded from inserts and updates, so this class never
            /// writes its value.
            /// </summary>
            [ColumnInfo(ColumnType.Int, IsInsertable = false, IsPrimaryKey = true, IsUpdateable = false)]
            ID,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Group,
            [ColumnInfo(ColumnType.NVarChar, Length = 255)]
            Key,
            [ColumnInfo(ColumnType.NVarChar, Length = 4000)]
            Value,
        }

        public UEinstellungen() : base(typeof(Columns)) {
        }

        public override string TableName => "tEinstellungen";

        public string Group {
            get { return (string) this[(int) Columns.Group]; }
            set { this[(int) Columns.Group] = value; }
        }

        public string Key {
            get { return (string) this[(int) Columns.Key]; }
            set { this[(int) Columns.Key] = value; }
        }

        public string Value {
            get { return (string) this[(int) Columns.Value]; }
            set { this[(int) Columns.Value] = value; }
        }

        /// <summary>
        /// Binds each enum index to its SQL column name; these are the same names the raw SQL in
        /// DeleteDuplicates refers to.
        /// </summary>
        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.ID, "kId");
            RegisterColumn((int) Columns.Group, "cGroup");
            RegisterColumn((int) Columns.Key, "cKey");
            RegisterColumn((int) Columns.Value, "cValue");
        }

        /// <summary>
        /// Looks only in the "Settings" group and returns the Value of the first matching row, or
        /// null when no row exists, so null cannot tell a missing setting from a stored null value.
        /// </summary>
        public static string GetSettingValue(DatabaseConnector unicorn, string key) {
            string value = null;
            var setting = unicorn.Select<UEinstellungen>().Where(Columns.Group, "Settings").Where(Columns.Key, key).ExecuteFirst();
            if (setting != null)
                value = setting.Value;
            return value;
        }

        /// <summary>
        /// Updates the first row found for the key in the "Settings" group, or creates a row when
        /// none exists, then saves it; other rows with the same key keep their values. The
        /// GetMappings cache is not touched, so its map can show the old value until it expires.
        /// </summary>
        public static void SetSettingValue(DatabaseConnector unicorn, string key, string value) {
            var setting = unicorn.Select<UEinstellungen>().Where(Columns.Group, "Settings").Where(Columns.Key, key).ExecuteFirst();
            if (setting == null) {
                setting = new UEinstellungen {
                    Group = "Settings",
                    Key = key
                };
            }
            setting.Value = value;
            unicorn.Save(setting);
        }

        /// <summary>
        /// Static, so one cache and one lock serve every caller and every DatabaseConnector in the
        /// process, whichever connection filled it.
        /// </summary>
        private static readonly UEinstellungenCache uEinstellungenCache = new UEinstellungenCache();

        /// <summary>
        /// Returns the cached group/key/value map while it is younger than one minute, unless
        /// forceRefresh is set. Errors are swallowed, so a failed read yields an empty or partial
        /// map rather than an exception, and that result is cached too. Callers receive a copy, so
        /// changing it leaves the cache as it is.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetMappings(DatabaseConnector unicorn, bool forceRefresh = false) {
            var mappings = new Dictionary<string, Dictionary<string, string>>();

            try {
                lock (uEinstellungenCache) {
                    // A cache hit needs all three: no forced refresh, a LifeTime still in the
                    // future, and a non-null map.
                    if (!forceRefresh && uEinstellungenCache.LifeTime > DateTime.Now && uEinstellungenCache.Mappings != null)
                        return uEinstellungenCache.Mappings.Convert(group => group, values => new Dictionary<string, string>(values));

                    try {
                        // Rows come from the VEinstellungen view, not from the table this class
                        // maps. A row whose conversion or insertion throws is skipped, and if the
                        // query itself fails the map keeps whatever was collected up to that
                        // point.
                        foreach (var vSetting in unicorn.Select<VEinstellungen>().Execute()) {
                            try {
                                var einstellung = vSetting.ToUEinstellungen();
                                if (einstellung == null)
                                    continue;
                                // Rows with a null group are filed under "Other".
                                var einstellungGroup = einstellung.Group ?? "Other";

                                // Only the first row seen for a group/key pair is kept: rows
                                // (Settings, A, 1) then (Settings, A, 2) give Settings → {A: 1}.
                                if (mappings.ContainsKey(einstellungGroup)) {
                                    if (!mappings[einstellungGroup].ContainsKey(einstellung.Key))
                                        mappings.Set(einstellungGroup, einstellung.Key, einstellung.Value);
                                } else {
                                    mappings.Set(einstellungGroup, einstellung.Key, einstellung.Value);
                                }
                            } catch {
                            }
                        }
                    } catch {
                    }

                    // The cache takes the very dictionary built here; the copy returned below
                    // keeps callers from sharing it.
                    uEinstellungenCache.LifeTime = DateTime.Now.AddMinutes(1);
                    uEinstellungenCache.Mappings = mappings;
                }
            } catch (InvalidOperationException) {
            } catch (Exception) {
            }

            return mappings.Convert(group => group, values => new Dictionary<string, string>(values));
        }

        /// <summary>
        /// The whole method runs inside the cache lock, so concurrent GetMappings calls wait until
        /// the rebuilt map is stored. Differences are computed against GetMappings, which can be up
        /// to a minute old unless forceRefresh is set.
        /// </summary>
        public static void SetMappings(DatabaseConnector unicorn, string user, Dictionary<string, Dictionary<string, string>> mappings, bool allowDelete, bool forceRefresh = false) {
            try {
                lock (uEinstellungenCache) {
                    var current = GetMappings(unicorn, forceRefresh);
                    current.ForEachChangedValue(mappings, (group, key, oldValue, newValue) => {
                        // Every row with this group and key is updated, so duplicate rows all
                        // receive the new value; a null result from Execute counts as no rows.
                        var exists = unicorn.Select<UEinstellungen>().Where(Columns.Group, @group).Where(Columns.Key, key).Execute() ?? new List<UEinstellungen>();

                        // With no existing row, a new one carrying the group and key is created
                        // and then saved by the loop.
                        if (exists.Count == 0)
                            exists.Add(new UEinstellungen {Group = @group, Key = key});

                        foreach (var e in exists) {
                            e.Value = newValue;
                            // A failed save is logged and the next row is still tried, so part of
                            // a change can be written while the rest is not.
                            try {
                                unicorn.Save(e);
                                Log.Verbose("User {0}: Set {1} from {2} to {3}", user, key, oldValue, newValue);
                            } catch (Exception ex) {
                                Log.Warning(ex);
                            }
                        }
                    }, (group, key) => {
                        // Rows are deleted only when allowDelete is set; otherwise the key stays
                        // in the database and reappears in the rebuilt map.
                        if (allowDelete) {
                            unicorn.Delete<UEinstellungen>().Where(Columns.Group, @group).Where(Columns.Key, key).Execute();
                            Log.Verbose("User {0}: Delete {1}", user, key);
                        }
                    });
                    // Reassigning the parameter leaves the caller's dictionary unchanged. From
                    // here on it holds the map reread from the view, using the same first-row-wins
                    // and "Other" rules as GetMappings.
                    mappings = new Dictionary<string, Dictionary<string, string>>();

                    try {
                        foreach (var vSetting in unicorn.Select<VEinstellungen>().Execute()) {
                            try {
                                var einstellung = vSetting.ToUEinstellungen();
                                if (einstellung == null)
                                    continue;
                                var einstellungGroup = einstellung.Group ?? "Other";

                                if (mappings.ContainsKey(einstellungGroup)) {
                                    if (!mappings[einstellungGroup].ContainsKey(einstellung.Key))
                                        mappings.Set(einstellungGroup, einstellung.Key, einstellung.Value);
                                } else {
                                    mappings.Set(einstellungGroup, einstellung.Key, einstellung.Value);
                                }
                            } catch {
                            }
                        }
                    } catch {
                    }

                    // The cache gets a fresh one-minute lifetime even if the reread stopped
                    // partway.
                    uEinstellungenCache.LifeTime = DateTime.Now.AddMinutes(1);
                    uEinstellungenCache.Mappings = mappings;
                }
            } catch (InvalidOperationException ex) {
                Log.Warning(ex);
            } catch (Exception ex) {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Serializes CreateUniqueId only among threads of this process; it is a separate lock from
        /// the settings cache.
        /// </summary>
        static readonly object UniqueIdLock = new object();

        /// <summary>
        /// Returns the counter stored as text under "Global"/"UniqueId" and saves it incremented by
        /// one: a stored "41" returns 41 and leaves "42". When no row exists, a new one is created,
        /// and its null Value goes through CatchParseErrors, whose result becomes the returned
        /// number.
        /// </summary>
        public static int CreateUniqueId(DatabaseConnector unicorn) {
            int result;
            lock (UniqueIdLock) {
                var uniqueId = unicorn.Select<UEinstellungen>().Where(Columns.Group, "Global").Where(Columns.Key, "UniqueId").ExecuteFirst() ?? new UEinstellungen {Group = "Global", Key = "UniqueId"};
                result = uniqueId.Value.CatchParseErrors<int>(int.Parse);
                uniqueId.Value = (result + 1).ToString();
                unicorn.Save(uniqueId);
                ExceptionUtils.DoCatched(() => uniqueId = null, false);
            }
            return result;
        }

        /// <summary>
        /// Deletes every row that has an older row (smaller kId) with the same group, key and
        /// value, so only the lowest kId of each set survives: ids 3, 7 and 9 with equal triples
        /// leave 3. SQL equality is never true for NULL, so rows with a null group, key or value
        /// are never removed here. Failures are logged, not thrown.
        /// </summary>
        public static void DeleteDuplicates(DatabaseConnector unicorn) {
            try {
                unicorn.Execute(@"DELETE FROM tEinstellungen WHERE kId IN
                                 (
                                   SELECT T1.kId FROM tEinstellungen T1, tEinstellungen T2 WHERE 
	                                T1.cGroup = T2.cGroup AND
	                                T1.cKey = T2.cKey AND 
	                                CAST(T1.cValue AS VARCHAR(MAX)) = CAST(T2.cValue AS VARCHAR(MAX)) AND
	                                T1.kId > T2.kId
                                 )");
            } catch (Exception ex) {
                Log.Warning(ex);
            }
        }

    }

    /// <summary>
    /// Holds the cached map and its expiry time; GetMappings and SetMappings read and write it only
    /// while locking this instance.
    /// </summary>
    public class UEinstellungenCache {
        public System.DateTime LifeTime { get; set; }
        public Dictionary<string, Dictionary<string, string>> Mappings { get; set; }
    }
}
