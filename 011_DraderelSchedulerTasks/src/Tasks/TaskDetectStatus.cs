/*
 * Checks order status for every active shop whose marketplace supports state detection; always
 * returns 0.
 */
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Common.Enums;

using Draderel.Scheduler.Executor;

using Draderel.Marketplace;

namespace Draderel.Scheduler.Tasks.Tasks
{
    public class TaskDetectStatus : Task
    {
        protected override int DoWork()
        {
            DatabaseConnector.DoWith(unicorn =>
            {
                foreach (UShop shop in UShop.GetActiveShops(unicorn, false))
                {
                    MarketplaceConnector marketplace = MarketplaceConnectors.Create(shop);
                    // OnCreate is called before the feature check and CheckStatus, and no teardown
                    // is called afterwards.
                    marketplace.OnCreate();
                    if (marketplace.Supports(Features.DetectOrderState))
                    {
                        marketplace.CheckStatus();
                    }
                }
            }, new UnicornLogin());
            return 0;
        }
    }
}
