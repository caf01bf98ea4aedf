/*
 * Records in tTask what background work runs where: one row per shop, task type name, sync type
 * and modulo. Each row holds the executor, a status text, the running thread's name, the last
 * update time and the current job. SetJob and the Save overloads find a matching row or create
 * one, overwrite its working fields and save it; Find builds the match, and Delete and Clear
 * remove rows. Tasks not bound to a shop use ShopId -1 and are matched by type name alone.
 */
namespace Draderel.Common.Database.Unicorn
{
    using System;
    using System.Threading;

    using Utils;
    using Draderel.Utils;

    public class UTask : UnicornTable
    {
        public enum Columns
        {
            ID,

            ShopId,

            Type,

            SyncType,

            Modulo,

            Executor,

            Status,

            CurrentThread,

            LastUpdate,

            CurrentJob,
            /// <summary>
            /// Alias of Status.
            /// </summary>
            State = Status,
        }

        #region Static

        /// <summary>
        /// A newly created row starts with status "Working", while an existing row keeps its
        /// status. Executor is overwritten only when the given value has content, and the job text
        /// is passed through Cut(490) before it is stored.
        /// </summary>
        public static void SetJob(DatabaseConnector unicorn, UShop shop, Type type, string syncType, int modulo, string executor, string job)
        {
            var task = Find(unicorn, shop, type, syncType, modulo) ?? Create(shop, type, syncType, modulo, executor, "Working");
            if (executor.HasContent())
            {
                task.Executor = executor;
            }
            task.CurrentThread = Thread.CurrentThread.Name;
            task.LastUpdate = DateTime.Now;
            task.CurrentJob = job.Cut(490);
            unicorn.Save(task);
        }

        /// <summary>
        /// Unlike SetJob, this overwrites the executor even when the given value is empty, and
        /// always sets the status.
        /// </summary>
        public static UTask Save(DatabaseConnector unicorn, UShop shop, Type type, string syncType, int modulo, string executor, string status)
        {
            var task = Find(unicorn, shop, type, syncType, modulo) ?? Create(shop, type, syncType, modulo, executor, status);
            task.Executor = executor;
            task.Status = status;
            task.CurrentThread = Thread.CurrentThread.Name;
            task.LastUpdate = DateTime.Now;
            unicorn.Save(task);
            return task;
        }

        public static UTask Save(DatabaseConnector unicorn, Type type, string executor, string status)
        {
            // Find(unicorn, type) matches on type name alone, so a shop-bound row with the same
            // type name can be returned and updated here.
            var task = Find(unicorn, type) ?? Create(type, executor, status);
            task.Executor = executor;
            task.Status = status;
            task.CurrentThread = Thread.CurrentThread.Name;
            task.LastUpdate = DateTime.Now;
            unicorn.Save(task);
            return task;
        }

        public static void Delete(DatabaseConnector unicorn, UShop shop, Type type, string syncType, int modulo)
        {
            // Filters on all four keys exactly, a modulo of 0 included, while Find skips the
            // filters that are not given.
            unicorn.Delete<UTask>()
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, type.Name)
                .Where(Columns.SyncType, syncType)
                .Where(Columns.Modulo, modulo)
                .Execute();
        }

        public static void Delete(DatabaseConnector unicorn, Type type)
        {
            unicorn.Delete<UTask>()
                .Where(Columns.Type, type.Name)
                .Execute();
        }

        public static UTask Create(UShop shop, Type type, string syncType, int modulo, string executor, string status)
        {
            return new UTask
            {
                ShopId = shop.Id,
                Type = type.Name,
                SyncType = syncType,
                Modulo = modulo,
                Executor = executor,
                Status = status,
                CurrentThread = Thread.CurrentThread.Name,
                LastUpdate = DateTime.Now,
                CurrentJob = "none"
            };
        }

        public static UTask Create(Type type, string executor, string status)
        {
            return new UTask
            {
                ShopId = -1,
                Type = type.Name,
                Executor = executor,
                Status = status,
                CurrentThread = Thread.CurrentThread.Name,
                LastUpdate = DateTime.Now,
                CurrentJob = "none"
            };
        }

        /// <summary>
        /// ShopId is always filtered; type, sync type and modulo only when given. A modulo of 0 or
        /// less matches any modulo, so Find(..., 0) may return the row saved with modulo 3.
        /// </summary>
        public static UTask Find(DatabaseConnector unicorn, UShop shop, Type type, string syncType, int modulo)
        {
            var taskWhere = unicorn.Select<UTask>().Where(Columns.ShopId, shop.Id);
            if (type != null && type.HasContent())
            {
                taskWhere.Where(Columns.Type, type.Name);
            }
            if (syncType != null && syncType.HasContent())
            {
                taskWhere.Where(Columns.SyncType, syncType);
            }
            if (modulo > 0)
            {
                taskWhere.Where(Columns.Modulo, modulo);
            }
            return taskWhere.ExecuteFirst();
        }

        public static UTask Find(DatabaseConnector unicorn, Type type)
        {
            return unicorn.Select<UTask>()
                .Where(Columns.Type, type.Name)
                .ExecuteFirst();
        }

        public static void Clear(DatabaseConnector unicorn)
        {
            // Removes every task row of every shop.
            unicorn.Delete<UTask>().Execute();
        }
        #endregion

        public UTask() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tTask";
            }
        }

        /// <summary>
        /// The private setters mean this and the other key fields are filled only through Create.
        /// </summary>
        public long ShopId
        {
            get
            {
                return this.GetInt64((int)Columns.ShopId);
            }

            private set
            {
                this[(int)Columns.ShopId] = value;
            }
        }

        public string Type
        {
            get
            {
                return (string)this[(int) Columns.Type];
            }

            set
            {
                this[(int)Columns.Type] = value;
            }
        }

        public string SyncType
        {
            get
            {
                return (string)this[(int) Columns.SyncType];
            }

            set
            {
                this[(int)Columns.SyncType] = value;
            }
        }

        public long Modulo
        {
            get
            {
                return this.GetInt64((int)Columns.Modulo);
            }

            private set
            {
                this[(int)Columns.Modulo] = value;
            }
        }

        public string Executor
        {
            get
            {
                return (string)this[(int) Columns.Executor];
            }

            private set
            {
                this[(int)Columns.Executor] = value;
            }
        }

        public string Status
        {
            get
            {
                return (string)this[(int) Columns.Status];
            }

            set
            {
                this[(int)Columns.Status] = value;
            }
        }

        public string CurrentThread
        {
            get
            {
                return (string)this[(int) Columns.CurrentThread];
            }

            private set
            {
                this[(int)Columns.CurrentThread] = value;
            }
        }

        public DateTime? LastUpdate
        {
            get
            {
                // Null when the column was never set.
                return (DateTime?)this[(int)Columns.LastUpdate];
            }

            set
            {
                this[(int)Columns.LastUpdate] = value;
            }
        }

        public string CurrentJob
        {
            get
            {
                return (string)this[(int)Columns.CurrentJob];
            }

            set
            {
                this[(int)Columns.CurrentJob] = value;
            }
        }

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int) Columns.ID, "kId");
            this.RegisterColumn((int) Columns.ShopId, "kShopId");
            this.RegisterColumn((int) Columns.Type, "cType");
            this.RegisterColumn((int) Columns.SyncType, "cSyncType");
            this.RegisterColumn((int) Columns.Modulo, "cModulo");
            this.RegisterColumn((int) Columns.Executor, "cExecutor");
            this.RegisterColumn((int) Columns.Status, "cStatus");
            this.RegisterColumn((int) Columns.CurrentThread, "cCurrentThread");
            this.RegisterColumn((int) Columns.LastUpdate, "dLastUpdate");
            this.RegisterColumn((int) Columns.CurrentJob, "cCurrentJob");
        }
    }
}
