/*
 * For each active shop whose settings enable both ghost detection and product sync, and which was
 * created more than seven days ago, the task reads the marketplace's product list and compares
 * each product and image with the local database records. CheckShop gathers every mismatch into a
 * CheckResult. Delete then uses that result to remove the flagged products from the marketplace
 * and the database, along with the flagged images and the local-only image rows. CheckShop and
 * Delete each create their own marketplace connector and call OnCreate on it before use.
 */
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Marketplace;
using Draderel.Scheduler.Executor;
using Draderel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draderel.Scheduler.Tasks
{
   public class TaskDetectGhosts : Task
    {
        protected override int DoWork()
        {
            int count = 0;

            DatabaseConnector.DoWith((unicorn) =>
            {
                foreach (UShop uShop in UShop.GetActiveShops(unicorn))
                {
                    ShopSettings config = ShopSettings.Load(unicorn, uShop);
                    if (config.DetectGhosts && config.SyncArtikel)
                    {
                        // Newer shops are skipped. For example, a shop created three days ago
                        // fails this test and is neither checked nor cleaned.
                        if (config.Created < DateTime.Now.AddDays(-7))
                        {
                            var result = CheckShop(unicorn, uShop);
                            // The returned total counts every marketplace product inspected, with
                            // or without an error, so it is not a count of ghosts.
                            count += result.ArtikelCount;
                            // Deletion runs right after the check of the same shop and uses that
                            // shop's result before the loop moves on.
                            Delete(unicorn, uShop, result);
                        }
                    }
                }
            }, new UnicornLogin());
            return count;
        }

        /// <summary>
        /// The GetArtikel callback runs once per marketplace product and records three kinds of
        /// error. A product is flagged when it has no local match or a bad status. An image is
        /// flagged when its local match is missing, tied to the wrong product, or has a bad status.
        /// A local image row is flagged when it is Uploaded but absent on the marketplace. All
        /// counters and error maps live in the returned result.
        /// </summary>
        public static CheckResult CheckShop(DatabaseConnector unicorn, UShop shop)
        {
            CheckResult result = new CheckResult();
            MarketplaceConnector marketplaceConnector = MarketplaceConnectors.Create(shop);
            marketplaceConnector.OnCreate();

            marketplaceConnector.GetArtikel((artikel) =>
            {
                result.ArtikelCount++;
                // Progress is logged only at every hundredth product, for example at 100, 200 and
                // 300.
                if (result.ArtikelCount % 100 == 0)
                    Log.Verbose("Count: " + result.ArtikelCount);
                string status = null;
                // A false return means no local record matches the product's shop id, so it is
                // reported as "missing". A true return is still flagged unless the status is
                // Uploaded, Scheduled or InProgress. Any other status gives an error key such as
                // "Action/Status".
                if (UArtikel.UpdateFromShopId(unicorn, shop, artikel))
                {
                    if (artikel.Status != Common.Interface.StatusValue.Uploaded && artikel.Status != Common.Interface.StatusValue.Scheduled && artikel.Status != Common.Interface.StatusValue.InProgress)
                    {
                        status = artikel.Action + "/" + artikel.Status;
                    }
                }
                else
                {
                    status = "missing";
                }
                if (status != null)
                {
                    Log.Verbose($"{artikel} is not uploaded in database ({status})");
                    result.SetError(artikel, status);
                }

                foreach (var bild in artikel.ArtikelBilder)
                {
                    // The same captured status variable is reused for each image and each local
                    // row. Without this reset, a product's error status would carry over and flag
                    // an image that is fine.
                    status = null;
                    result.ArtikelBildCount++;
                    // For images, the test reads the image's own status, as the recorded text
                    // does.
                    if (UArtikel.UpdateFromShopId(unicorn, shop, artikel, bild))
                    {
                        if (bild.Status != Common.Interface.StatusValue.Uploaded && bild.Status != Common.Interface.StatusValue.Scheduled && bild.Status != Common.Interface.StatusValue.InProgress)
                        {
                            status = bild.Action + "/" + bild.Status;
                        }
                    }
                    else
                    {
                        // If the image is found only when the lookup leaves out the product, a
                        // record with that shop id exists but hangs under a different product.
                        if (UArtikel.UpdateFromShopId(unicorn, shop, bild))
                            status = "not mapped correctly";
                        else
                            status = "missing";
                    }

                    if (status != null)
                    {
                        Log.Verbose($"{bild} is not uploaded in database ({status})");
                        result.SetError(artikel, bild, status);
                    }
                }
                // The reverse direction: only local images marked Uploaded that have no matching
                // shop id in the marketplace's image list are flagged.
                UArtikel.ForAll<ArtikelBild>(unicorn, shop, artikel, (uArtikel) =>
                {
                    result.UArtikelBildCount++;
                    status = null;
                    var uArtikelBild = uArtikel.ToSubArtikel<ArtikelBild>();
                    if (uArtikelBild.Status == Common.Interface.StatusValue.Uploaded && !artikel.ArtikelBilder.Exists(bild => bild.ShopId == uArtikelBild.ShopId))
                        status = uArtikelBild.Action + "/" + uArtikelBild.Status;

                    if (status != null)
                    {
                        Log.Verbose($"{artikel} {uArtikelBild} is not uploaded on marketplace ({status})");
                        result.SetError(artikel, uArtikel, status);
                    }
                });
            }, false);
            return result;
        }

        /// <summary>
        /// Holds the inspected counts, a tally per status string, and the error maps keyed by
        /// product, by product and image, or by product and local row. A repeated key overwrites
        /// the stored status, while its tally is still raised.
        /// </summary>
        public class CheckResult
        {
            private int fakeWawiId;

            public int ArtikelCount { get; set; }
            public int ArtikelBildCount { get; set; }
            public int UArtikelBildCount { get; set; }

            public Dictionary<string, int> ArtikelErrorCount { get; private set; }
            public Dictionary<string, int> ArtikelBildErrorCount { get; private set; }
            public Dictionary<string, int> UArtikelBildErrorCount { get; private set; }

            public Dictionary<Common.Artikel, string> ArtikelErrors { get; private set; }
            public Dictionary<Tuple<Common.Artikel, Common.ArtikelBild>, string> ArtikelBildErrors { get; private set; }
            public Dictionary<Tuple<Common.Artikel, Common.Database.Unicorn.UArtikel>, string> UArtikelBildErrors { get; private set; }

            public CheckResult()
            {
                ArtikelErrorCount = new Dictionary<string, int>();
                ArtikelBildErrorCount = new Dictionary<string, int>();
                UArtikelBildErrorCount = new Dictionary<string, int>();

                ArtikelErrors = new Dictionary<Common.Artikel, string>();
                ArtikelBildErrors = new Dictionary<Tuple<Common.Artikel, Common.ArtikelBild>, string>();
                UArtikelBildErrors = new Dictionary<Tuple<Common.Artikel, Common.Database.Unicorn.UArtikel>, string>();
            }

            public void SetError(Common.Artikel artikel, string status)
            {
                // Each flagged product gets a sequential WawiId starting at 0 for this result,
                // which changes the object passed in.
                artikel.WawiId = fakeWawiId++;

                // The tally for the status grows by one from the default of 0. For example, two
                // missing products give ArtikelErrorCount["missing"] == 2.
                ArtikelErrorCount[status] = ArtikelErrorCount.Get(status, 0) + 1;
                ArtikelErrors[artikel] = status;
            }

            public void SetError(Common.Artikel artikel, Common.ArtikelBild artikelBild, string status)
            {
                ArtikelBildErrorCount[status] = ArtikelBildErrorCount.Get(status, 0) + 1;
                ArtikelBildErrors[new Tuple<Common.Artikel, Common.ArtikelBild>(artikel, artikelBild)] = status;
            }

            public void SetError(Common.Artikel artikel, Common.Database.Unicorn.UArtikel uArtikelBild, string status)
            {
                UArtikelBildErrorCount[status] = UArtikelBildErrorCount.Get(status, 0) + 1;
                UArtikelBildErrors[new Tuple<Common.Artikel, UArtikel>(artikel, uArtikelBild)] = status;
            }
        }

        /// <summary>
        /// Products are handled first so that their shop ids are known when images are processed.
        /// Image rows and local-only rows follow. Each marketplace call reports its outcome only
        /// through the success and error callbacks.
        /// </summary>
        public static void Delete(DatabaseConnector unicorn, UShop shop, CheckResult result)
        {
            MarketplaceConnector marketplaceConnector = MarketplaceConnectors.Create(shop);
            marketplaceConnector.OnCreate();

            List<string> deleted = new List<string>();

            foreach (var kv in result.ArtikelErrors)
            {
                var artikel = kv.Key;
                try
                {
                    marketplaceConnector.DeleteeArtikel(artikel, (s) =>
                    {
                        // Only a successful marketplace delete adds the shop id, so a later image
                        // delete under the same product can be skipped.
                        deleted.Add(artikel.ShopId);
                        Log.Verbose($"Deleted {artikel} from shop");
                    }, ((e) => Log.Verbose($"Could not delete {artikel} from shop: {e.ToArray().Implode("; ")}")));

                    // The local record is removed whichever callback ran. Only an exception thrown
                    // by the calls above skips this step.
                    UArtikel.Delete(unicorn, shop, artikel);
                }
                catch (Exception e)
                {
                    Log.Verbose($"Could not delete {artikel}: {e.Message}");
                }
            }

            foreach (var kv in result.ArtikelBildErrors)
            {
                var artikel = kv.Key.Item1;
                var artikelbild = kv.Key.Item2;

                // The marketplace image delete is skipped when its product was already removed
                // there. The database row below is deleted in both cases.
                if (!deleted.Contains(artikel.ShopId))
                    marketplaceConnector.DeleteeArtikelBild(artikel, artikelbild, (s) =>
                    {
                        Log.Verbose($"Deleted {artikel} from shop");
                    }, ((e) => Log.Verbose($"Could not delete {artikel} from shop: {e.ToArray().Implode("; ")}")));

                UArtikel.DeleteWithShopId(unicorn, shop, artikelbild);
            }

            foreach (KeyValuePair<Tuple<Common.Artikel, Common.Database.Unicorn.UArtikel>, string> kv in result.UArtikelBildErrors)
            {
                var artikel = kv.Key.Item1;
                var uArtikel = kv.Key.Item2;
                var artikelbild = uArtikel.ToSubArtikel<ArtikelBild>();

                // Local-only image rows exist only in the database, so the row itself is deleted
                // and no marketplace call is made.
                unicorn.Delete(uArtikel).Execute();
                Log.Verbose($"Deleted {artikel} {artikelbild} from database");
            }
        }
    }
}
