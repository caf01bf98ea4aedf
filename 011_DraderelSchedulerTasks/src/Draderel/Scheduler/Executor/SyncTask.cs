using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Marketplace;
using Draderel.Wawi.JTL;

namespace Draderel.Scheduler.Executor {
    /// <summary>
    /// Base of the tasks that sync one shop with its marketplace (orders, shipments): the connector is built at once,
    /// the database connections open in OnCreate and close in Release, after OnDestroy.
    /// </summary>
    public abstract class SyncTask : Task {
        protected readonly ShopSettings shopSettings;
        protected readonly ModuloSplit split;
        protected readonly MarketplaceConnector marketplace;
        protected readonly DatabaseConnector unicorn = new DatabaseConnector();
        protected readonly DatabaseConnector wawi = new DatabaseConnector();
        protected readonly DatabaseConnector licence = new DatabaseConnector();
        protected JtlConnector jtl;

        protected SyncTask(UShop shop, ShopSettings shopSettings) : this(shop, shopSettings, new ModuloSplit(1, 0)) {
        }

        protected SyncTask(UShop shop, ShopSettings shopSettings, ModuloSplit split) {
            this.shopSettings = shopSettings;
            this.split = split;
            marketplace = MarketplaceConnectors.Create(shop);
            Group = shop;
        }

        /// <summary>
        /// The row is keyed by shop and type, as the tasks' SetJob and DeleteJob write it.
        /// </summary>
        public override void Save(DatabaseConnector uni, string executor, string status) {
            try {
                lastExecutor = executor;
                Id = UTask.Save(uni, marketplace.Shop, GetType(), null, 0, executor, status).Id;
            } catch (System.Exception e) {
                Log.Warning("Could not save task status {0} to database", status);
                Log.Warning(e);
            }
        }

        public override void Delete(DatabaseConnector uni) {
            try {
                UTask.Delete(uni, marketplace.Shop, GetType(), null, 0);
            } catch (System.Exception e) {
                Log.Warning("Could not delete task from database");
                Log.Warning(e);
            }
        }

        public override void DeleteJob() {
            Delete(unicorn);
        }

        public override void OnCreate() {
            base.OnCreate();
            unicorn.Connect(new UnicornLogin(), false);
            wawi.Connect(shopSettings.JtlAccess, false);
            licence.Connect(new LicenceLogin(), false);
            jtl = JtlConnector.Create(wawi, marketplace.Shop);
            marketplace.OnCreate();
        }

        protected override void Release() {
            marketplace.OnDestroy();
            unicorn.Disconnect();
            wawi.Disconnect();
            licence.Disconnect();
        }
    }
}
