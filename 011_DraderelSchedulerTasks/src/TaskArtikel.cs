/*
 * Abstract base for scheduler tasks bound to one shop and one ModuloSplit. The constructor stores
 * the shop, its settings and the split. OnCreate then opens the two connectors that subclasses
 * work with, and OnDestroy closes them before handing back to the base. Save and Delete write or
 * remove the task's UTask row, keyed by shop, concrete type and split id, and only log failures.
 * Equals and GetHashCode identify a task by its concrete type, shop and split, so two instances
 * for the same shop slice count as the same task.
 */
using System.Diagnostics.CodeAnalysis;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Scheduler.Executor;
using Draderel.Utils;

// ReSharper disable CheckNamespace
namespace Draderel.Scheduler.Tasks
{
    public abstract class TaskArtikel : Task
    {
        protected readonly UShop shop;
        protected readonly ApplicationSettings applicationSettings;
        protected readonly ShopSettings shopSettings;
        protected readonly ModuloSplit split;
        /// <summary>
        /// Both connectors exist from construction but are connected only between OnCreate and
        /// OnDestroy; wawi uses the shop's JtlAccess and unicorn a UnicornLogin.
        /// </summary>
        protected readonly DatabaseConnector wawi = new DatabaseConnector();
        protected readonly DatabaseConnector unicorn = new DatabaseConnector();

        protected TaskArtikel(UShop shop, ShopSettings shopSettings, ApplicationSettings appSettings, ModuloSplit split)
        {
            // Falls back to loading settings through a short-lived internal connection, since the
            // task's own connectors are only connected in OnCreate.
            if (appSettings == null)
            {
                appSettings = DatabaseConnector.DoWithUnicorn(u => SettingsConnector.LoadSettings(u));
            }
            this.shop = shop;
            this.shopSettings = shopSettings;
            this.split = split;
            applicationSettings = appSettings;
        }

        /// <summary>
        /// lastExecutor is assigned before the write, so it holds the executor even when the UTask
        /// write fails; exceptions are logged as warnings and never rethrown.
        /// </summary>
        public override void Save(DatabaseConnector uni, string executor, string status)
        {
            try
            {
                lastExecutor = executor;
                UTask.Save(uni, shop, GetType(), string.Empty, split.Id, executor, status);
            }
            catch (System.Exception e)
            {
                Log.Warning("Could not save task status {0} to database", status);
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Uses the same key as Save: shop, concrete type, an empty string and split.Id.
        /// </summary>
        public override void Delete(DatabaseConnector uni)
        {
            try
            {
                UTask.Delete(uni, shop, GetType(), string.Empty, split.Id);
            }
            catch (System.Exception e)
            {
                Log.Warning("Could not delete task from database");
                Log.Warning(e);
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Unicorn is connected before wawi, and OnDestroy disconnects them in the same order
            // before calling base.OnDestroy.
            unicorn.Connect(new UnicornLogin(), false);
            wawi.Connect(shopSettings.JtlAccess, false);
        }

        public override void OnDestroy()
        {
            unicorn.Disconnect();
            wawi.Disconnect();
            base.OnDestroy();
        }

        /// <summary>
        /// A split set on only one side gives false; two null splits count as equal through
        /// ReferenceEquals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TaskArtikel;
            return other != null &&
                GetType() == other.GetType() &&
                Equals(shop, other.shop) &&
                (ReferenceEquals(split, other.split) || (split != null && other.split != null && split.Equals(other.split)))
                ;
        }

        /// <summary>
        /// Hashes a joined string, for example ending in ":7:4:2" for shop id 7, modulo 4 and split
        /// id 2, so tasks that are equal under Equals produce the same text.
        /// </summary>
        public override int GetHashCode()
        {
            return (GetType().Name
                   + ":" + shop.Marketplace
                   + ":" + shop.Id
                   + ":" + split.Modulo
                   + ":" + split.Id
                ).GetHashCode();
        }

        public override string ToString()
        {
            // For modulo 4 and split id 2 this yields "TaskX (id % 4 = 2)" where TaskX is the
            // concrete type name.
            return $"{GetType().Name} (id % {split.Modulo} = {split.Id})";
        }
    }
}
