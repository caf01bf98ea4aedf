/*
 * Sends shipping confirmations for orders that the Wawi reports as shipped through a logistics
 * provider to the marketplace. Marketplaces without the ExportVersand feature are skipped. Each
 * confirmation the marketplace accepts is saved to the Wawi and counted, and only this success
 * count is returned.
 */
using System.Threading;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Scheduler.Executor;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Scheduler.Tasks
{
    public class TaskSyncLogistiker : SyncTask
    {
        public TaskSyncLogistiker(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
        }

        protected override int DoWork()
        {
            if (!marketplace.Supports(Features.ExportVersand))
            {
                return 0;
            }
            try
            {
                Log.Method();
                CheckForInterruptFlag();

                return DatabaseConnector.DoWith(unicorn =>
                {
                    // The shop settings are reloaded to get the Wawi connection data.
                    var shopSettings = SettingsConnector.LoadSettings(unicorn, marketplace.Shop, false);
                    return DatabaseConnector.DoWith(wawi =>
                    {
                        int count = 0;

                        CheckForInterruptFlag();

                        foreach (BestellVersandInfo bestellVersandInfo in jtl.GetLogistikerVersand(wawi, unicorn, marketplace.SteuerRelevantesLand))
                        {
                            ProcessUtilsSettings.CheckAndThrottleCPU();

                            marketplace.SettVersendet(bestellVersandInfo,
                                versandInfo =>
                                {
                                    // Only accepted shipments are counted and saved, so rejected
                                    // ones are not saved and are only logged.
                                    count++;
                                    TVersand.Save(wawi, versandInfo);
                                },
                                error =>
                                {
                                    Log.Warning("Could not set {0} Send: {1}", bestellVersandInfo.Bestellung, error);
                                });
                        }
                        // Flush and Finish run once, after the whole batch.
                        marketplace.Flush();
                        marketplace.Finish();
                        return count;
                    }, shopSettings.JtlAccess);
                }, new UnicornLogin());
            }
            catch (ThreadAbortException)
            {
                // An abort is cancelled and the run reports 0, even if some shipments were already
                // sent.
                Thread.ResetAbort();
                return 0;
            }
        }
    }
}
