/*
 * Walks every active article of the shop, for the languages and features the marketplace supports,
 * and passes each one to an EanPortalCollector while counting the articles handled. The collector
 * is set up after the base task in OnCreate and torn down before it in OnDestroy, using the same
 * wawi and unicorn connections.
 */
using System.Linq;
using System.Threading;
using Draderel.Addon;
using Draderel.Common.Settings;
using Draderel.Addon.Katalogdaten.unicornEAN;
using Draderel.Common;
using Draderel.Common.Logging;
using Draderel.Common.Utils;

namespace Draderel.Scheduler.Tasks
{
    public class TaskPortalCollector : Scheduler.Executor.SyncTask
    {
        private readonly EanPortalCollector collector;

        public TaskPortalCollector( Common.Database.Unicorn.UShop shop, ShopSettings shopSettings ) : base( shop, shopSettings )
        {
            this.collector = new EanPortalCollector( marketplace.Shop, shopSettings );
        }

        public override void OnCreate()
        {
            base.OnCreate();
            collector.OnCreate( this.wawi, this.unicorn );
        }

        public override void OnDestroy()
        {
            this.collector.OnDestroy( this.wawi, this.unicorn );
            base.OnDestroy();
        }

        protected override int DoWork()
        {
            int count = 0;
            try
            {
                // Before each article, the CPU throttle and the interrupt flag are checked. The
                // error callback is empty, so per-article errors get no handling here.
                jtl.GetAllActiveArtikel( wawi, unicorn, marketplace.SupportedLanguages, marketplace.SupportedFeatures.ToList(), ( artikel ) =>
                    {
                        ProcessUtilsSettings.CheckAndThrottleCPU();
                        CheckForInterruptFlag();
                        collector.Apply( this.wawi, this.unicorn, artikel );
                        Log.Verbose( "Collected {0}", artikel );
                        ++count;
                    }, ( e ) =>
                    {
                    }, 1, Common.Interface.Land.DE );
                return count;
            }
            catch ( ThreadAbortException )
            {
                Thread.ResetAbort();
                return count;
            }
        }
    }
}
