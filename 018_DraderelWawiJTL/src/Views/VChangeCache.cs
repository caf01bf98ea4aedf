using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;
using Draderel.Utils;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.Views
{
    /// <summary>
    /// Base for change-tracking views: each row names a Wawi object and the action recorded for it.
    /// </summary>
    public abstract class VChangeCache : WawiTable
    {
        /// <summary>
        /// Ids per delete statement, keeping each generated id list short.
        /// </summary>
        public const int Chunksize = 50;

        public enum Columns
        {
            Id,
            WawiId,
            Status,
            ChangedDate,
        }

        protected VChangeCache() : base(typeof (Columns))
        {
        }

        public long? WawiId
        {
            get { return (long?) this[(int) Columns.WawiId]; }
            // Null is stored as 0, which GetAll treats as invalid and deletes.
            set { this[(int) Columns.WawiId] = value ?? 0; }
        }

        public ActionValue? Status
        {
            // Unknown or empty status text decodes to none. The cell is read as object: the
            // table's indexer is dynamic, and an extension call does not bind on a dynamic value.
            get { return TextUtils.ToString((object) this[(int) Columns.Status]).DecodeEnum(ActionValue.none); }
            set { this[(int) Columns.Status] = value.ToString(); }
        }

        public DateTime? Erstelldatum
        {
            get { return (DateTime?) this[(int) Columns.ChangedDate]; }
            set { this[(int) Columns.ChangedDate] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Id, "kId");
            RegisterColumn((int) Columns.WawiId, "kWawiId");
            RegisterColumn((int) Columns.Status, "cStatus");
            RegisterColumn((int) Columns.ChangedDate, "dChangedDate");
        }

        /// <summary>
        /// Collapses all rows into one action per object. Objects are keyed by WawiId, so several
        /// rows for one object yield only the first row's action. Rows without a positive WawiId
        /// are removed from the view afterwards.
        /// </summary>
        protected static Dictionary<TObject, ActionValue> GetAll<TTable, TObject>(DatabaseConnector wawi) where TTable : VChangeCache, new() where TObject : WawiObject, new()
        {
            var result = new Dictionary<TObject, ActionValue>();
            var deleteList = new List<long>();

            foreach (TTable vChangeCache in wawi.Select<TTable>().Execute())
            {
                if (vChangeCache.WawiId > 0)
                {
                    TObject wawiObject = new TObject {WawiId = vChangeCache.WawiId ?? 0};

                    // Only the first action seen for an object is kept; every later row for it
                    // falls into one of the cases that leave the entry unchanged.
                    switch (result.Get(wawiObject, ActionValue.none))
                    {
                        case ActionValue.none:
                            result[wawiObject] = vChangeCache.Status ?? ActionValue.none;
                            break;
                        case ActionValue.insert:
                            // intended, an insert has priority
                            break;
                        case ActionValue.update:
                            // intended, an insert has priority
                            break;
                        case ActionValue.delete:
                            // intended, an insert+update+(insert+delete) has priority
                            break;
                        case ActionValue.change:
                            // intended, an update has priority
                            break;
                            // #### no else #### there should be no item in the list
                    }
                }
                else
                {
                    deleteList.Add(vChangeCache.Id);
                }
            }
            DeleteNonValid(wawi, deleteList);

            return result;
        }

        /// <summary>
        /// Removes invalid rows in chunks of 50. Each chunk gets up to 10 attempts, and every chunk
        /// after the first waits one second before each attempt.
        /// </summary>
        public static void DeleteNonValid(DatabaseConnector wawi, List<long> idList)
        {
            if (idList == null || idList.Count == 0)
            {
                return;
            }

            bool first = true;

            foreach (List<long> list in idList.Split(Chunksize))
            {
                try
                {
                    string ids = list.Implode(", ", false);

                    // Backoff grows as i*i*10 ms, e.g. 0, 10, 40, 90 ms. Only the fifth failure is
                    // logged; after ten the chunk is given up silently.
                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            // ### wait one second ###
                            if (!first)
                            {
                                Thread.Sleep(1000);
                            }

                            Unicorn.DeleteNonValid(wawi, ids);
                            break;
                        }
                        catch (Exception exception)
                        {
                            Thread.Sleep(i*i*10);
                            if (i == 4)
                            {
                                Log.Warning(exception);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }

                first = false;
            }
        }

        /// <summary>
        /// Same chunking and retry rules as DeleteNonValid, but through Unicorn.Delete.
        /// </summary>
        public static void Delete(DatabaseConnector wawi, List<long> idList)
        {
            if (idList == null || idList.Count == 0)
            {
                return;
            }

            bool first = true;

            foreach (List<long> list in idList.Split(Chunksize))
            {
                try
                {
                    string ids = list.Implode(", ", false);

                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            // ### wait one second ###
                            if (!first)
                            {
                                Thread.Sleep(1000);
                            }

                            Unicorn.Delete(wawi, ids);
                            break;
                        }
                        catch (Exception exception)
                        {
                            Thread.Sleep(i*i*10);
                            if (i == 4)
                            {
                                Log.Warning(exception);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }
                first = false;
            }
        }

        /// <summary>
        /// Single object deletion with the same ten attempts and backoff, without the one-second
        /// wait.
        /// </summary>
        public static void Delete(DatabaseConnector wawi, WawiObject wawiObject)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Unicorn.Delete(wawi, wawiObject.WawiId);
                    break;
                }
                catch (Exception exception)
                {
                    Thread.Sleep(i*i*10);
                    if (i == 4)
                    {
                        Log.Warning(exception);
                    }
                }
            }
        }
    }
}
