/*
 * Maps the tStorage table, which stores links looked up either by content hash or by WawiPicId and
 * size, each with a type and an expiry date. GetUrl returns a link that has not yet expired, or an
 * empty string when nothing matches or the query fails. AddUrl derives a type from the file
 * extension, then either refreshes every matching row or inserts a new one valid for three months.
 * DeleteDuplicates keeps the lowest kId per hash. Errors are logged as warnings, not thrown.
 */
using System;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public class UStorage : UnicornTable
    {
        /// <summary>
        /// Each value is the column index used by the indexer and by RegisterColumns.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            Hash = 1,
            Link = 2,
            Type = 3,
            ValidTill = 4,
            WawiPicId = 5,
            Size = 6
        }

        public override string TableName
        {
            get { return "tStorage"; }
        }

        public string Hash
        {
            get { return (string)this[(int)Columns.Hash]; }
            set { this[(int)Columns.Hash] = value; }
        }

        public string Link
        {
            get { return (string)this[(int)Columns.Link]; }
            set { this[(int)Columns.Link] = value; }
        }

        public string Type
        {
            get { return (string)this[(int)Columns.Type]; }
            set { this[(int)Columns.Type] = value; }
        }

        public DateTime? ValidTill
        {
            get { return (DateTime?)this[(int)Columns.ValidTill]; }
            set { this[(int)Columns.ValidTill] = value; }
        }

        public long WawiPicId
        {
            get { return GetInt64((int)Columns.WawiPicId); }
            set { this[(int)Columns.WawiPicId] = value; }
        }

        public long Size
        {
            get { return GetInt64((int)Columns.Size); }
            set { this[(int)Columns.Size] = value; }
        }

        public UStorage() : base(typeof(Columns))
        {
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.Hash, "cHash");
            RegisterColumn((int)Columns.Link, "cLink");
            RegisterColumn((int)Columns.Type, "cType");
            RegisterColumn((int)Columns.ValidTill, "dValidTill");
            RegisterColumn((int)Columns.WawiPicId, "kWawiPicId");
            RegisterColumn((int)Columns.Size, "kSize");
        }

        /// <summary>
        /// Removes every row whose hash also appears on a row with a smaller kId. Example: rows 3,
        /// 7 and 9 sharing a hash leave only 3. Type, WawiPicId and size are not compared.
        /// </summary>
        public static void DeleteDuplicates(DatabaseConnector unicorn)
        {
            try
            {
                unicorn.Execute(
                    @"DELETE FROM tStorage WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tStorage T1, tStorage T2
                                    WHERE T1.cHash = T2.cHash AND T1.kId > T2.kId
                                  ) ");
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// A null or empty hash returns empty with no query. Otherwise it returns the first row
        /// with that hash whose ValidTill is not earlier than the database server's current time.
        /// </summary>
        public static string GetUrl(DatabaseConnector unicorn, string hash)
        {
            if (!hash.HasContent())
                return string.Empty;

            try
            {
                var storage = unicorn.Select<UStorage>()
                    .Where(Columns.Hash, hash)
                    .WhereRaw("AND", Columns.ValidTill, ">= GETDATE()")
                    .ExecuteFirst();

                // No match yields an empty string rather than null.
                if (storage == null)
                {
                    storage = new UStorage();
                    storage.Link = string.Empty;
                }

                return storage.Link;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// A non-positive id or size returns empty with no query; this lookup ignores hash and
        /// type.
        /// </summary>
        public static string GetUrl(DatabaseConnector unicorn, long wawiPicId, long size)
        {
            if (wawiPicId <= 0 || size <= 0)
                return string.Empty;

            try
            {
                var storage = unicorn.Select<UStorage>()
                    .Where(Columns.WawiPicId, wawiPicId)
                    .Where(Columns.Size, size)
                    .WhereRaw("AND", Columns.ValidTill, ">= GETDATE()")
                    .ExecuteFirst();

                if (storage == null)
                {
                    storage = new UStorage();
                    storage.Link = string.Empty;
                }

                return storage.Link;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Counts matching rows whatever their ValidTill. It filters on hash and type, and on
        /// WawiPicId and size only when each is positive.
        /// </summary>
        private static bool LinkExistsButTooOld(DatabaseConnector unicorn, UStorage uStorage)
        {
            var selectAction = unicorn.AggregateFunction<UStorage>()
                .Count()
                .Where(Columns.Hash, uStorage.Hash)
                .Where(Columns.Type, uStorage.Type);

            if (uStorage.WawiPicId > 0)
                selectAction.Where(Columns.WawiPicId, uStorage.WawiPicId);
            if (uStorage.Size > 0)
                selectAction.Where(Columns.Size, uStorage.Size);

            return selectAction.ExecuteInt64() > 0;
        }

        public static void AddUrl(DatabaseConnector unicorn, string url, string hash, string extension, long wawiPicId = 0, long size = 0)
        {
            try
            {
                // A url or hash that fails HasContent, either as given or after trimming, ends the
                // call with no write.
                if (!url.HasContent() || !url.Trim().HasContent() ||
                    !hash.HasContent() || !hash.Trim().HasContent())
                    return;

                // Matching is case-sensitive, with or without the leading dot. A missing or
                // unlisted extension, such as ".JPG" or ".pdf", falls to the default type "image".
                var type = "image";
                if (extension.HasContent())
                {
                    switch (extension)
                    {
                        //.jpg;.jpeg;.png;.gif;.bmp
                        case ".jpg":
                        case ".jpeg":
                        case ".png":
                        case ".gif":
                        case ".bmp":
                        case ".tiff":
                        case ".tif":
                        case "jpg":
                        case "jpeg":
                        case "png":
                        case "gif":
                        case "bmp":
                        case "tiff":
                        case "tif":
                            type = "image";
                            break;
                        //.csv
                        case ".csv":
                        case "csv":
                            type = "csv";
                            break;
                        //.txt
                        case ".txt":
                        case "txt":
                            type = "txt";
                            break;
                        //.xml
                        case ".xml":
                        case "xml":
                            type = "xml";
                            break;
                        //.html
                        case ".html":
                        case "html":
                        case ".htm":
                        case "htm":
                            // HTML extensions are stored with the type "errorreport" rather than
                            // "html".
                            type = "errorreport";
                            break;
                        default:
                            type = "image";
                            break;
                    }
                }

                // The link is trimmed but the hash is stored as given. ValidTill is set from local
                // time, while GetUrl compares it against the database server's time.
                var uStorage = new UStorage()
                {
                    Link = url.Trim(),
                    Hash = hash,
                    Type = type,
                    ValidTill = DateTime.Now.AddMonths(3) // 3 months good enough
                };

                if (wawiPicId > 0)
                    uStorage.WawiPicId = wawiPicId;
                if (size > 0)
                    uStorage.Size = size;

                // When any matching row exists, each one gets the new link, a fresh three-month
                // expiry, and the id and size when positive. The method then returns without
                // inserting.
                if (LinkExistsButTooOld(unicorn, uStorage))
                {
                    var selectAction = unicorn.Select<UStorage>()
                        .Where(Columns.Hash, uStorage.Hash)
                        .Where(Columns.Type, uStorage.Type);

                    if (uStorage.WawiPicId > 0)
                        selectAction.Where(Columns.WawiPicId, uStorage.WawiPicId);
                    if (uStorage.Size > 0)
                        selectAction.Where(Columns.Size, uStorage.Size);

                    var uStorages = selectAction.Execute();

                    if (uStorages != null && uStorages.Count > 0)
                    {
                        foreach (UStorage storage in uStorages)
                        {
                            try
                            {
                                storage.Link = url.Trim();
                                storage.ValidTill = DateTime.Now.AddMonths(3);
                                if (wawiPicId > 0)
                                    storage.WawiPicId = wawiPicId;
                                if (size > 0)
                                    storage.Size = size;
                                // A failed update is logged and the loop moves on to the remaining
                                // rows.
                                unicorn.Update(storage).Execute();
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }
                        }
                        return;
                    }
                }

                // Reached when no row matched, or when the rows counted earlier were gone by the
                // time of the select.
                unicorn.Insert(uStorage);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
    }
}
