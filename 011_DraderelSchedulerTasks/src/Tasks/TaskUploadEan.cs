/*
 * Builds semicolon-separated product CSV files from the merchandise database (wawi) and hands them
 * to the Hitmeister marketplace connector for upload. It works either for every eligible shop,
 * collecting flagged or EAN-failed articles, or for one explicitly given article. DoWork loads a
 * licence key and walks the shops. For each shop it splits the articles into batches of CSVLIMIT,
 * builds article objects through CreateArtikel and Prepare, keeps those with an EAN, and forms a
 * header from CreateCsvHeader plus one row per article from ArtikelToCsv. Upload callbacks clear
 * error flags, pass the URL to onUploadedExplicitArticle, or set a shared stop flag when the daily
 * CSV limit is reached, which suppresses the shop's articles for the rest of the day. Almost every
 * step catches and logs its own exceptions, so one failing article, batch or shop does not end the
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Linq;
using System.Text.RegularExpressions;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Upload;
using Draderel.Marketplace;
using Draderel.Marketplace.Hitmeister;
using Draderel.Utils;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;



namespace Draderel.Scheduler.Tasks.Tasks
{
    /// <summary>
    /// Scheduler task whose work runs in DoWork. When explicitArticle is set,
    /// onUploadedExplicitArticle is invoked at the end of DoWork without a surrounding catch, so a
    /// single-article run needs a handler assigned before it starts.
    /// </summary>
    public class TaskUploadEan : Executor.Task
    {
        /// <summary>
        /// Fixed leading CSV columns, in the same order as the fourteen values that ArtikelToCsv
        /// writes first. The list is also compared, after lower-casing and trimming, against
        /// attribute titles, so a property called 'EAN' or ' Weight ' gets no second column of its
        /// own.
        /// </summary>
        private static readonly List<string> standardProperties = new List<string> {
            "id_category",
            "category",
            "ean",
            "title",
            "short_description",
            "description",
            "manufacturer",
            "mpn",
            "content_volume",
            "weight",
            "length",
            "width",
            "area",
            "quantity"
        };

        /// <summary>
        /// Upper bound on picture columns in the header, on image URLs in each row and on the
        /// images Prepare checks for duplicates and uploads. For example, a batch whose richest
        /// article has 130 usable URLs still gets only 100 picture columns.
        /// </summary>
        private const int MAXIMUMIMAGECOUNT = 100;


        /// <summary>
        /// When set, the run uploads only this article. The batches become one single-item list,
        /// the 12-hour wait between uploads is bypassed, LastProductDataUpload is not updated, and
        /// onUploadedExplicitArticle is called.
        /// </summary>
        public Common.Database.Unicorn.UArtikel explicitArticle;

        /// <summary>
        /// Batch size used to split the collected articles into separate CSV uploads: 350 by
        /// default, and set to 35 in UploadEanForAllShops when the application settings report
        /// SlowUpstream. Because the field is static, its value is shared by every instance in the
        /// process.
        /// </summary>
        private static int CSVLIMIT = 350;

        /// <summary>
        /// Receives the CSV URL after each successful upload of the explicit article, and null once
        /// DoWork has finished or the thread was aborted. It is only invoked when explicitArticle
        /// is set.
        /// </summary>
        public Action<string> onUploadedExplicitArticle;


        /// <summary>
        /// Sets the identifier under which this task is known. DoCatched receives the Error log
        /// level for any exception raised during the assignment.
        /// </summary>
        public TaskUploadEan()
        {
            ExceptionUtils.DoCatched(() =>
                                     {
                                         TaskIdentifierName = "TaskUploadEan";
                                     }, false, Log.LogLevel.Error);
        }

        /// <summary>
        /// Writes a progress text as the current job of this task type through UTask.SetJob,
        /// together with lastExecutor. The record key (type, empty UShop, null, -1) is the same one
        /// DeleteJob removes. A failure to store it is only logged as two warnings, so progress
        /// reporting never interrupts an upload.
        /// </summary>
        private void SetJob(DatabaseConnector unicorn, UShop shop, String job)
        {
            try
            {
                UTask.SetJob(unicorn, new UShop(), GetType(), null, -1, lastExecutor, job);
            }
            catch (Exception e)
            {
                Log.Warning("Could not save task job {0} to database", job);
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Removes the task record that SetJob writes, using the same key. Database errors are
        /// logged as warnings and not rethrown.
        /// </summary>
        public override void DeleteJob()
        {
            try
            {
                DatabaseConnector.DoWithUnicorn(unicorn =>
                                                {
                                                    UTask.Delete(unicorn, new UShop(), GetType(), null, -1);
                                                });
            }
            catch (Exception e)
            {
                Log.Warning("Could not delete task from database");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Entry point of a run; it returns 0 on every path. An ArgumentException from fetching the
        /// licence or uploading is dropped without a log entry, and other exceptions are logged. In
        /// both cases execution continues to the explicit-article notification below.
        /// </summary>
        protected override int DoWork()
        {
            try
            {
                Log.Method();

                try
                {
                    // The licence key is passed on to Prepare, which needs it to start
                    // ArtikelBildUploadTask for images that exist only as bytes.
                    var licenceKey = DatabaseConnector.DoWith(licence => Draderel.Licence.Lic.GetLicence(licence), new Common.Database.Licence.LicenceLogin());

                    UploadEanForAllShops(licenceKey);
                }
                catch (ArgumentException)
                {
                }
                catch (Exception exp)
                {
                    Log.Error("Outer error during backup");
                    Log.Error(exp);
                }

                // The null call signals the end of a single-article run to the caller. Any
                // successful upload has already delivered its URL through the upload callback
                // before this point.
                if (explicitArticle != null)
                {
                    onUploadedExplicitArticle(null);
                }

                return 0;
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the pending thread abort so the method can return normally.
                // The explicit-article caller still receives its null notification on this path.
                Thread.ResetAbort();
                if (explicitArticle != null)
                {
                    onUploadedExplicitArticle(null);
                }
                return 0;
            }

            // Handles every shop returned by UShop.GetShops over one Unicorn connection.
            // Exceptions are caught per shop, so a failure in one shop leaves the loop free to
            // continue with the next.
            void UploadEanForAllShops(string licenceKey)
            {

                DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    var appSettings = SettingsConnector.LoadSettings(unicorn);

                    // SlowUpstream reduces the batch size tenfold, from 350 to 35 articles per
                    // CSV.
                    if (appSettings.SlowUpstream)
                    {
                        CSVLIMIT = 35;
                    }

                    var shops = UShop.GetShops(unicorn, false);

                    foreach (var uShop in shops)
                    {
                        try
                        {
                            // Shops that are inactive, or that do not sync articles, are skipped
                            // before any marketplace connector is created for them.
                            var shopSettings = ShopSettings.Load(unicorn, uShop);
                            if (!shopSettings.ShopAktiv || !shopSettings.SyncArtikel)
                            {
                                continue;
                            }

                            // The as-cast yields null for any connector that is not a
                            // HitmeisterConnector. Such shops are passed over by the null check
                            // that follows and get no job text.
                            var connector = MarketplaceConnectors.Create(uShop) as HitmeisterConnector;

                            if (connector != null)
                            {
                                // Only this shop is skipped; later shops are still processed in
                                // this run.
                                if (!connector.Supports(Features.Ean))
                                    continue;


                                // The general shop settings are converted to the Hitmeister type,
                                // which provides NoCsvListing, NoCsvUpdate and
                                // LastProductDataUpload for the rest of the shop's processing.
                                var hitmeisterSettings = shopSettings.To<HitmeisterShopSettings>();

                                if (hitmeisterSettings.NoCsvListing)
                                    continue;

                                // The additional hours are 0, so in a normal run a shop is
                                // processed at most once every 12 hours. For example, a last
                                // upload at 08:00 lets the shop through again from 20:00. An
                                // explicit article skips this check entirely.
                                int moMiAdditionalHours = 0;
                                if (this.explicitArticle == null && DateTime.Now < hitmeisterSettings.LastProductDataUpload.AddHours(12 + moMiAdditionalHours))
                                    continue;

                                SetJob(unicorn, uShop, "Start uploading CSV for real");

                                connector.OnCreate();

                                // Shared between the batch loop and the upload error callback.
                                // Once the marketplace reports its daily CSV limit, no further
                                // batch of this shop is started and error flags are no longer
                                // cleared. After the loop, all collected articles are suppressed
                                // until the end of the day.
                                bool stopBecauseCsvLimitReached = false;

                                // All work for the shop runs on a connection to the shop's
                                // merchandise database (wawi), used next to the Unicorn
                                // connection.
                                DatabaseConnector.DoWithWawi(unicorn, uShop, wawi =>
                                {
                                    // uArtikelListList holds the batches to process. If nothing
                                    // was collected, the run only writes 'Found 0 articleLists'
                                    // and goes on to the final steps, which still record the
                                    // upload time.
                                    var uArtikelListList = new List<List<UArtikel>>();
                                    var eanErrorArtikelLists = new List<List<UArtikel>>();

                                    // A normal run collects two sources: articles flagged
                                    // HasErrors, and articles returned by WithError for the text
                                    // 'item with ean'. Both are split by CSVLIMIT into separate
                                    // batch lists.
                                    if (this.explicitArticle == null)
                                    {
                                        uArtikelListList = UArtikel
                                            .WithFlag(unicorn, uShop, ArtikelFlag.HasErrors, true)
                                            .Split(CSVLIMIT);

                                        eanErrorArtikelLists = UArtikel
                                            .WithError(unicorn, uShop, "item with ean", true)
                                            .Split(CSVLIMIT);
                                    }
                                    else
                                    {
                                        // A single-article run uses one batch containing only the
                                        // explicit article. The EAN-error list stays empty, so
                                        // nothing is appended to it below.
                                        uArtikelListList.Add(new List<UArtikel>{this.explicitArticle});
                                    }

                                    // EAN-error batches are appended after the flagged batches.
                                    // Any exception while appending is logged at error level
                                    // instead of ending the shop.
                                    if (eanErrorArtikelLists != null)
                                        ExceptionUtils.DoCatched(() => { uArtikelListList.AddRange(eanErrorArtikelLists); }
                                                                 , false, Log.LogLevel.Error);

                                    this.SetJob(unicorn,
                                                uShop,
                                                $"Found {uArtikelListList.Count} articleLists to upload");

                                    // batchNumber is post-incremented when a batch's first job
                                    // text is written. So the first batch reports 'Create
                                    // artikelListPre 0 / 3', and the later texts of that same
                                    // batch already show 1.
                                    int batchNumber = 0;
                                    int totalCount = uArtikelListList.Count;
                                    // Batches are shuffled only when there are at least two. As a
                                    // result, the order of uploads, and so which batches come
                                    // before a daily-limit stop, differs from run to run.
                                    if (totalCount > 1)
                                    {
                                        uArtikelListList.Shuffle();
                                    }


                                    foreach (var uArtikelList in uArtikelListList)
                                    {
                                        // Once an earlier batch has hit the daily limit, the
                                        // remaining batches are not built. They are handled only
                                        // by the suppression step after the loop.
                                        if (stopBecauseCsvLimitReached)
                                            break;

                                        try
                                        {
                                            this.SetJob(unicorn,
                                                        uShop,
                                                        $"Create artikelListPre {batchNumber++} / {totalCount}");

                                            // Collects the prepared article objects of this batch
                                            // before they are checked for an EAN.
                                            var artikelListPre = new List<Common.Artikel>();
                                            int batchArtikelCount = uArtikelList.Count;
                                            int batchArtikelNumber = 1;

                                            // Merchandise databases older than
                                            // JtlConnector.MinVersion are read through the
                                            // TArtikel2 table and the four-argument CreateArtikel.
                                            // Newer ones use TArtikel and pass on the connector's
                                            // picture limit. In this older branch, an exception
                                            // from one article escapes to the batch-level catch
                                            // and ends the whole batch.
                                            if (TVersion.GetVersion(wawi, uShop) < JtlConnector.MinVersion)
                                            {
                                                foreach (var aUArtikel in uArtikelList)
                                                {
                                                    this.SetJob(unicorn,
                                                                uShop,
                                                                $"Create artikelListPre {batchNumber} / {totalCount}, Artikel {batchArtikelNumber++} / {batchArtikelCount}");

                                                    // With NoCsvUpdate, an article that was already
                                                    // uploaded is not sent again. Its HasErrors flag is
                                                    // cleared so the next run does not select it.
                                                    if (hitmeisterSettings.NoCsvUpdate && aUArtikel.IsUploaded())
                                                    {
                                                        UArtikel.ClearFlag(unicorn,
                                                                         uShop,
                                                                         aUArtikel.ToArtikel(),
                                                                         ArtikelFlag.HasErrors);
                                                        continue;
                                                    }


                                                    // skip if delete action is set
                                                    if (
                                                        aUArtikel.Action == ActionValue.Inactive ||
                                                        aUArtikel.Action == ActionValue.Del)
                                                    {
                                                        // Inactive or deleted articles also have their flag
                                                        // cleared, so they drop out of the HasErrors
                                                        // selection without being uploaded.
                                                        UArtikel.ClearFlag(unicorn,
                                                                         uShop,
                                                                         aUArtikel.ToArtikel(),
                                                                         ArtikelFlag.HasErrors);
                                                        continue;
                                                    }

                                                    // The article row is looked up by its wawi id. A
                                                    // missing row, or a CreateArtikel that returns null
                                                    // after an ArgumentException, skips the article
                                                    // silently, and it keeps its flag.
                                                    var tArtikel =
                                                        wawi.Select <TArtikel2>()
                                                            .Where(TArtikel2.Columns.Id, aUArtikel.WawiArtId)
                                                            .ExecuteFirst();
                                                    if (tArtikel == null)
                                                        continue;

                                                    var libArtikel = CreateArtikel(wawi, unicorn, uShop, tArtikel);
                                                    if (libArtikel == null)
                                                        continue;

                                                    // Prepare changes libArtikel itself (image loading,
                                                    // sorting and uploads) and returns that same object,
                                                    // so its return value is not needed here.
                                                    Prepare(wawi, shopSettings, licenceKey, libArtikel, uShop, appSettings);
                                                    artikelListPre.Add(libArtikel);
                                                }
                                            }
                                            else
                                            {
                                            foreach (var aUArtikel in uArtikelList)
                                            {
                                                // In the newer branch every article has its own try
                                                // with an empty catch. Any failure therefore drops
                                                // just that article, without a log entry, and the
                                                // batch continues.
                                                try
                                                {


                                                this.SetJob(unicorn,uShop,$"Create artikelListPre {batchNumber} / {totalCount}, Artikel {batchArtikelNumber++} / {batchArtikelCount}");
                                                if (hitmeisterSettings.NoCsvUpdate &&
                                                    aUArtikel.IsUploaded()) {
                                                    UArtikel.ClearFlag(unicorn,
                                                                       uShop,
                                                                       aUArtikel.ToArtikel(),
                                                                       ArtikelFlag.HasErrors);
                                                    continue;
                                                }


                                                // skip if delete action is set
                                                if (aUArtikel.Action == ActionValue.Inactive ||
                                                    aUArtikel.Action == ActionValue.Del) {
                                                    UArtikel.ClearFlag(unicorn,
                                                                       uShop,
                                                                       aUArtikel.ToArtikel(),
                                                                       ArtikelFlag.HasErrors);
                                                    continue;
                                                }

                                                var tArtikel =
                                                    wawi.Select <TArtikel>()
                                                        .Where(TArtikel.Columns.Id,
                                                               aUArtikel.WawiArtId)
                                                        .ExecuteFirst();

                                                if (tArtikel == null)
                                                    continue;

                                                // The connector's MaxPicturesOnMarketplace is passed
                                                // on as maxPictures to TArtikel.CreateArtikel.
                                                var libArtikel = CreateArtikel(wawi,
                                                                               unicorn,
                                                                               uShop,
                                                                               tArtikel,
                                                                               connector.MaxPicturesOnMarketplace);
                                                if (libArtikel == null)
                                                    continue;

                                                Prepare(wawi,
                                                        shopSettings,
                                                        licenceKey,
                                                        libArtikel,
                                                        uShop,
                                                        appSettings);

                                                artikelListPre.Add(libArtikel);
                                                } catch {}

                                            }
                                            }



                                            // artikelListPre is never null here. An empty list
                                            // means every article of the batch was skipped, so no
                                            // CSV is built and the skipped articles keep their
                                            // flags.
                                            if (artikelListPre != null && artikelListPre.Count > 0)
                                            {
                                                this.SetJob(unicorn,
                                                            uShop,
                                                            $"Check EAN on artikelListPre {batchNumber}");

                                                // Only articles with a non-empty EAN enter
                                                // artikelList. The others get the ArticleHasNoEan
                                                // error recorded and play no part in the columns,
                                                // the image count or the rows.
                                                var artikelList = new List<Common.Artikel>();
                                                foreach (var artikel in artikelListPre)
                                                {
                                                    if (TextUtils.HasContent(artikel.Ean))
                                                    {
                                                        artikelList.Add(artikel);
                                                    }
                                                    else
                                                    {
                                                        UArtikel.Error(unicorn,
                                                                       uShop,
                                                                       artikel,
                                                                       Draderel.Common.Exceptions.ItemError.Artikel.Allgemeines
                                                                           .ArticleHasNoEan
                                                                           .ToList());
                                                    }
                                                }

                                                this.SetJob(unicorn,
                                                            uShop,
                                                            $"Create propertiesPre {batchNumber}");
                                                // Gathers the titles of all attributes and Merkmale
                                                // of the EAN articles. The query is lazy and only
                                                // runs at the ToHashSet below, which also merges
                                                // repeated titles into one.
                                                var propertiesPre =
                                                    artikelList
                                                        .Select(artikel => artikel.ArtikelAttribute.ToList().Concat(artikel.ArtikelMerkmale.ToList()).ToList())
                                                        .SelectMany(i => i)
                                                        .Select(attribut => attribut.Titel)
                                                        ;


                                                // Titles that the shop's attribute mapping maps to
                                                // Constants.NoMapping get no column.
                                                var properties =
                                                    propertiesPre
                                                        .Where(titel => !object.Equals(shopSettings.AttributMapping.Get(titel, null), Constants.NoMapping))
                                                        .ToHashSet();

                                                var filteredProperties = new HashSet<string>();
                                                // Drops condition columns, titled 'zustand' or
                                                // 'condition' after lower-casing and trimming.
                                                // CreateCsvHeader and ArtikelToCsv apply the same
                                                // exclusion, so no condition value reaches either
                                                // the header or the rows.
                                                foreach (var titel in properties)
                                                {
                                                    if (filteredProperties.Contains(titel))
                                                        continue;
                                                    if(titel.ToLower().Trim().Equals("zustand"))
                                                        continue;
                                                    if(titel.ToLower().Trim().Equals("condition"))
                                                        continue;
                                                    filteredProperties.Add(titel);
                                                }
                                                properties = filteredProperties;

                                                this.SetJob(unicorn,
                                                            uShop,
                                                            $"Create CSV body {batchNumber}");

                                                // Turns a list of cell values into one CSV line.
                                                // Null becomes empty and HTML entities are decoded
                                                // before semicolons become commas, so even an
                                                // encoded semicolon cannot split a cell. Line breaks
                                                // are removed so a value cannot start a new row. For
                                                // example, 'A;B&amp;C' becomes 'A,B&C'.
                                                Func<IEnumerable<string>, string> ConvertLineListToBodyCsv = i =>
                                                    i.Select(s => HttpUtility.HtmlDecode(s ?? "").Replace(";", ",").Replace("\n", "").Replace("\r", ""))
                                                     .ToList()
                                                     .Implode(";", false);

                                                this.SetJob(unicorn, uShop, $"Check images {batchNumber}");

                                                // Placeholder image whose URL is not counted as a
                                                // real picture, both here and in ArtikelToCsv.
                                                var dummyImage = ArtikelBild.CreateDummyImage();
                                                int largestCountOfUrlsForanArtikel = 0;
                                                // Finds the largest number of real image URLs on any
                                                // one article, which fixes the number of picture
                                                // columns. For example, articles with 2, 5 and 3
                                                // usable URLs give 5 columns. With SortImages
                                                // enabled, the images are sorted again before they
                                                // are counted.
                                                foreach (var art in artikelList)
                                                {
                                                    if(appSettings.SortImages)
                                                    art.ArtikelBilder = TArtikelBildContent.SortImages(wawi, uShop, shopSettings, art.ArtikelBilder, art);
                                                    int counterOfUrlsForanArtikel = 0;
                                                    foreach (var bild in art.ArtikelBilder)
                                                    {
                                                        if (bild.Url.HasContent(true) && bild.Url != dummyImage.Url)
                                                        {
                                                            counterOfUrlsForanArtikel++;
                                                        }
                                                    }

                                                    if (counterOfUrlsForanArtikel > largestCountOfUrlsForanArtikel)
                                                    {
                                                        largestCountOfUrlsForanArtikel = counterOfUrlsForanArtikel;
                                                    }
                                                }
                                                this.SetJob(unicorn,
                                                            uShop,
                                                            $"Write CSV header {batchNumber}");

                                                // The header goes through the same cell conversion
                                                // as the rows, so a property title containing a
                                                // semicolon also turns into a comma in the header.
                                                var headerCsv = ConvertLineListToBodyCsv(CreateCsvHeader(properties, largestCountOfUrlsForanArtikel));
                                                
                                                var body = new List<string>();
                                                // countAnr and cAnr are used only for the progress
                                                // texts.
                                                int countAnr = artikelList.Count;
                                                int cAnr = 1;
                                                this.SetJob(unicorn,
                                                            uShop,
                                                            $"Write CSV {batchNumber}");

                                                foreach (var artikel in artikelList)
                                                {
                                                    try {
                                                        this.SetJob(unicorn,
                                                                    uShop,
                                                                    $"Write artikel {cAnr++} / {countAnr} to CSV {batchNumber}");

                                                        // An empty list from ArtikelToCsv means no EAN or an
                                                        // internal error, and the article then gets no row.
                                                        var eachCsv = ArtikelToCsv(artikel, properties, shopSettings, largestCountOfUrlsForanArtikel);
                                                        if (eachCsv != null && eachCsv.Any())
                                                        {
                                                            var alreadyExistsArtikelInList = false;

                                                            // An article counts as a duplicate when its EAN text
                                                            // appears anywhere in a row already in body. The
                                                            // first article with that EAN keeps its row, and
                                                            // later ones only produce a job text.
                                                            if (TextUtils.HasContent(artikel.Ean))
                                                            {
                                                                foreach (var eanAlreadyInCsv in body)
                                                                {
                                                                    if (eanAlreadyInCsv.Contains(artikel.Ean))
                                                                    {
                                                                        alreadyExistsArtikelInList = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Log.Info("skip artikel because no ean");
                                                            }

                                                            if (!alreadyExistsArtikelInList)
                                                            {
                                                                var eachCsvTemp = ConvertLineListToBodyCsv(eachCsv);
                                                                if (eachCsvTemp != null &&
                                                                    eachCsvTemp.HasContent())
                                                                    body.Add(eachCsvTemp);
                                                            }
                                                            else
                                                            {
                                                                // Articles skipped as duplicates stay in
                                                                // artikelList, so their flag is also cleared after a
                                                                // successful upload.
                                                                this.SetJob(unicorn,
                                                                            uShop,
                                                                            $"artikel already exist {cAnr} / {countAnr} on CSV {batchNumber}");
                                                            }
                                                        }
                                                    } catch (Exception exp) { Log.Warning(exp); }
                                                }
                                                // A CSV is sent only when at least one row was
                                                // produced. Otherwise the batch ends with the
                                                // 'linelist was empty' text and its articles keep
                                                // their flags.
                                                if(body.Any() && Draderel.Utils.TextUtils.CountLines(body.Implode("\r\n", true)) > 0)
                                                {
                                                    this.SetJob(unicorn,
                                                                uShop,
                                                                $"Upload CSV and send URL to marketplace {batchNumber}");

                                                    // The header is joined to the body with \n, while
                                                    // the body rows are joined with \r\n. The outcome
                                                    // comes back through the first callback with the URL
                                                    // of the uploaded CSV, or through the second with a
                                                    // list of errors.
                                                    connector.UploadEan(
                                                    $"{headerCsv}\n{body.Implode("\r\n", true)}"
                                                    ,
                                                    url =>
                                                    {
                                                        try
                                                        {
                                                            // Exceptions from the caller's handler are logged as
                                                            // warnings, so they cannot prevent the success log
                                                            // or the flag clearing that follows.
                                                            if (this.explicitArticle != null)
                                                            {
                                                                onUploadedExplicitArticle(url);
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Warning(e);
                                                        }
                                                        Log.Info("Successfully uploaded CSV to marketplace: {0}", url);
                                                        this.SetJob(unicorn, uShop,
                                                                    $"Successfully uploaded CSV to marketplace: {url}");

                                                        // Flags are cleared only while no daily-limit stop
                                                        // is recorded. The clearing covers every article of
                                                        // artikelList, which removes them from the next
                                                        // HasErrors selection.
                                                        if (!stopBecauseCsvLimitReached)
                                                        {
                                                            this.SetJob(unicorn,
                                                                        uShop,
                                                                        $"Remove upload flag {batchNumber}");
                                                            artikelList.ForEach(artikel =>
                                                                                {
                                                                                    UArtikel
                                                                                        .ClearFlag(unicorn, uShop,
                                                                                                   artikel,
                                                                                                   ArtikelFlag.HasErrors);
                                                                                });
                                                        }
                                                    },
                                                    errorList =>
                                                    {
                                                        // A daily-limit stop is detected either by the
                                                        // DailyCSVLimitReached error or by a message
                                                        // containing 'daily quota' or 'upload limit'. Such
                                                        // errors are not logged. Every other error is logged
                                                        // and written as a job text. Because the stop flag
                                                        // is shared, it also halts the following batches.
                                                        foreach (var error in errorList)
                                                        {
                                                            if(error == Common.Exceptions.ItemError.Sonstiges.Kommunikation.DailyCSVLimitReached)
                                                            {
                                                                stopBecauseCsvLimitReached = true;
                                                            }
                                                            else if (error.Message.HasContent() && (error.Message.Contains("daily quota") || error.Message.Contains("upload limit")))
                                                            {
                                                                stopBecauseCsvLimitReached = true;
                                                            }
                                                            else
                                                            {
                                                                Log.Warning(
                                                                "Error occured on uploading CSV to marketplace: {0}",
                                                                error.Message);
                                                                this.SetJob(unicorn, uShop,
                                                                            $"Error occured on uploading CSV to marketplace: {error.Message}");
                                                            }
                                                        }
                                                    });
                                                }
                                                else
                                                {
                                                    this.SetJob(unicorn,
                                                                uShop,
                                                                $"linelist was empty, skip CSV");
                                                    Log.ReleaseVerbose($"linelist was empty, skip CSV");
                                                }
                                            }
                                            else
                                            {
                                                this.SetJob(unicorn, 
                                                            uShop,
                                                            $"artikelListPre was null or empty");
                                                Log.ReleaseVerbose($"artikelListPre was null or empty");
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            Log.Warning(exp);
                                        }
                                    }

                                    // suppress until
                                    if (stopBecauseCsvLimitReached)
                                    {
                                        // Every collected article of this shop, including those in
                                        // batches already uploaded, gets SuppressUntil set to
                                        // 23:59:59 of the current day and is saved one by one. For
                                        // example, a stop at 14:10 suppresses the articles until
                                        // 23:59:59 that same day.
                                        foreach (var uArtikelList in uArtikelListList)
                                        {
                                            foreach (var uArtikel in uArtikelList)
                                            {
                                                uArtikel.SuppressUntil = DateTime.Now.Date
                                                                                 .AddHours(23)
                                                                                 .AddMinutes(59)
                                                                                 .AddSeconds(59);
                                                unicorn.Save(uArtikel);
                                            }
                                        }
                                    }
                                    // Only normal runs record the upload time that starts the next
                                    // 12-hour wait checked above. It is recorded even when the
                                    // daily limit stopped the shop partway through.
                                    if (this.explicitArticle == null)
                                    {
                                        hitmeisterSettings.LastProductDataUpload = DateTime.Now;
                                        SettingsConnector.SaveSettings(unicorn,
                                                                       "TaskUploadEan", // MUST be the same name of this task
                                                                       uShop,
                                                                       hitmeisterSettings,
                                                                       true);
                                    }
                                });
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                        catch (Exception exp)
                        {
                            // Failures of one shop are logged and the loop continues with the next
                            // shop. An ArgumentException is dropped without a log entry.
                            Log.Error("Inner error during backup");
                            Log.Error(exp);
                        }
                    }
                });
            }
        }



        /// <summary>
        /// Builds the shared article model from a TArtikel row for newer merchandise databases,
        /// using empty language and feature lists, the given picture limit and Land.DE. An
        /// ArgumentException yields null, which DoWork treats as 'skip this article'. Any other
        /// exception propagates to the caller.
        /// </summary>
        public static Common.Artikel CreateArtikel(DatabaseConnector wawi,
                                                   DatabaseConnector unicorn,
                                                   UShop shop,
                                                   TArtikel tArtikel,
                                                   int maxPictures)
        {
            try
            {
                return TArtikel.CreateArtikel(wawi,
                                              unicorn,
                                              shop,
                                              tArtikel,
                                              new List<Sprache>(),
                                              new List<Features>(),
                                              maxPictures,
                                              Land.DE);
            }
            catch (ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds the article model from a row of the older TArtikel2 table, without a picture
        /// limit or country argument. As with the other overload, an ArgumentException gives null.
        /// </summary>
        public static Common.Artikel CreateArtikel(DatabaseConnector wawi,
                                                   DatabaseConnector unicorn,
                                                   UShop shop,
                                                   TArtikel2 tArtikel)
        {
            try
            {
                return TArtikel2.CreateArtikel(wawi,
                                               unicorn,
                                               shop,
                                               tArtikel,
                                               new List<Sprache>(),
                                               new List<Features>());
            }
            catch (ArgumentException)
            {
            }

            return null;
        }



        /// <summary>
        /// Gets an article's images ready for the CSV. If pictures are not yet loaded, it loads
        /// image data for the article and its VakoArtikel entries, removing transparency per shop
        /// settings. It sorts them when SortImages is on and marks them loaded, so a later call
        /// skips this part. It then walks the first 100 images, skips any whose hash or URL was
        /// already seen, and starts an ArtikelBildUploadTask for images that have bytes but no URL.
        /// It returns the same article object it received.
        /// </summary>
        private static Common.Artikel Prepare(DatabaseConnector wawi,
                                              ShopSettings shopSettings,
                                              string licenceKey,
                                              Common.Artikel artikel,
                                              UShop uShop,
                                              ApplicationSettings appSettings) 
        {
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() =>
                                         {
                                             artikel.ArtikelBilder.ForEach(b =>
                                                                           {
                                                                               ExceptionUtils.DoCatched(
                                                                                                        () =>
                                                                                                        {
                                                                                                            // Each image is loaded inside its own DoCatched, so
                                                                                                            // one failing image does not stop the others of the
                                                                                                            // article.
                                                                                                            TArtikelBildContent.LoadImageData(wawi, uShop, b, true, shopSettings.RemoveTransparency);
                                                                                                        },
                                                                                                        false,
                                                                                                        Log.LogLevel.Error);
                                                                           });
                                         },
                                         false,
                                         Log.LogLevel.Error);


                ExceptionUtils.DoCatched(() =>
                {
                    artikel.VakoArtikel.ForEach(vakoArtikel =>
                    {
                        try
                        {
                            vakoArtikel.ArtikelBilder.ForEach(b =>
                            {
                                ExceptionUtils.DoCatched(
                                    () =>
                                    {
                                        TArtikelBildContent.LoadImageData(wawi, uShop, b, true, shopSettings.RemoveTransparency);
                                    },
                                    false,
                                    Log.LogLevel.Error);
                            });
                            // A VakoArtikel is marked loaded only if its image loop finished
                            // without an exception escaping. Otherwise the warning below is logged
                            // and the flag stays unset.
                            vakoArtikel.PicturesLoaded = true;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    });
                },
                                         false,
                                         Log.LogLevel.Error);


                // Sorting also covers the VakoArtikel images, each in its own DoCatched, so a sort
                // failure leaves that list in its loaded order.
                if(appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, uShop, shopSettings, artikel.ArtikelBilder, artikel);
                    },
                                           false,
                                           Log.LogLevel.Error);

                    ExceptionUtils.DoCatched(() =>
                    {
                        artikel.VakoArtikel.ForEach(vakoArtikel =>
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, uShop, shopSettings, vakoArtikel.ArtikelBilder, vakoArtikel);
                            },
                                                   false,
                                                   Log.LogLevel.Error);
                        });
                    },
                                           false,
                                           Log.LogLevel.Error);
                }



                // Set even when individual loads or sorts failed, because every one of those
                // failures was caught above.
                artikel.PicturesLoaded = true;
            }



            // The seen hashes and URLs are local to this call, so duplicates are detected only
            // within one article's image list.
            var addedStringHashes = new List<String>();
            var addedUrls = new List<String>();
            int countOfUrls = 0;
            foreach (var bild in artikel.ArtikelBilder)
            {
                
                // The counter advances for every image, whether it is skipped or not, so only the
                // first 100 list entries are looked at. For example, with 120 images, entries 101
                // to 120 are neither deduplicated nor uploaded.
                if (countOfUrls++ < MAXIMUMIMAGECOUNT)
                {
                    // The identity hash falls back in order: the file hash of the image bytes,
                    // then the MD5 of the URL, then the MD5 of the WawiId. Two images with equal
                    // bytes but different URLs are therefore treated as the same image.
                    string hashInString = string.Empty;

                    if (bild.Image != null && bild.Image.Length != 0)
                    {
                        hashInString = Draderel.Common.Upload.MediaUploadTask.GetFileHash(bild.Image);
                    }

                    if (!hashInString.HasContent() && bild.Url.HasContent())
                    {
                        hashInString = HashUtils.CalculateMd5Hash(bild.Url);
                    }

                    if (!hashInString.HasContent())
                    {
                        hashInString = HashUtils.CalculateMd5Hash(bild.WawiId.ToString());
                    }

                    // A repeated image is skipped before the upload step, so the same content or
                    // URL is uploaded at most once per article.
                    if (hashInString.HasContent() && addedStringHashes.Contains(hashInString))
                    {
                        Log.Info("Bild was already uploaded.");
                        continue;
                    }



                    if (bild.Url.HasContent() && addedUrls.Contains(bild.Url))
                    {
                        Log.Info("Bild was already uploaded.");
                        continue;
                    }



                    // Images that exist only as bytes are handed to ArtikelBildUploadTask together
                    // with the licence key, and OnCreate is called on that task.
                    if (bild.Image != null && !bild.Url.HasContent())
                    {
                        new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
                    }

                    try
                    {
                        // The seen sets are updated only after the upload step. The Contains
                        // checks keep each hash and URL in the lists just once.
                        if (hashInString.HasContent())
                        {
                            if (!addedStringHashes.Contains(hashInString))
                            {
                                addedStringHashes.Add(hashInString);
                            }
                        }    
                    } catch (Exception e)
                    {
                        Log.Warning(e);
                    }

                    try
                    {
                        if (bild.Url.HasContent())
                        {
                            if (!addedUrls.Contains(bild.Url))
                            {
                                addedUrls.Add(bild.Url);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            }
            return artikel;
        }

        /// <summary>
        /// Builds the header cells: the fourteen standard names, then each remaining property
        /// title, then one 'picture' cell per image column. A title is dropped if it is 'zustand'
        /// or 'condition', or matches a standard name after lower-casing and trimming. For example,
        /// properties {'Farbe', 'EAN', 'Zustand'} with imageCount 3 give the standard names,
        /// 'Farbe' and three 'picture' cells.
        /// </summary>
        private static IEnumerable<string> CreateCsvHeader(HashSet<string> properties, int imageCount)
        {
            var standardHeader = standardProperties;

            HashSet<string> propertiesWithoutStandardNames = new HashSet<string>();
            foreach (var property in properties)
            {
                if(property.ToLower().Trim().Equals("zustand"))
                    continue;
                if(property.ToLower().Trim().Equals("condition"))
                    continue;
                if(standardHeader.Contains(property.ToLower().Trim()))
                    continue;
               
                propertiesWithoutStandardNames.Add(property);
                
            }

            // The cap of 100 matches the cap on image URLs that ArtikelToCsv applies to each row.
            if (imageCount > MAXIMUMIMAGECOUNT)
            {
                imageCount = MAXIMUMIMAGECOUNT;
            }

            var imageHeader = Enumerable.Repeat("picture", imageCount);

            // ArtikelToCsv applies the same filter to the same properties set to build its
            // attribute values, which are placed between the standard values and the image URLs.
            return standardHeader.Concat(propertiesWithoutStandardNames).Concat(imageHeader);
        }

        /// <summary>
        /// Produces the cell values for one article's row: the fourteen standard values in header
        /// order, then one value per extra property, then the URLs of images known to be online. It
        /// returns an empty list when the article has no EAN or an unexpected error occurs. Errors
        /// while building attributes or images only drop those parts, and are logged with the
        /// article.
        /// </summary>
        private static List<string> ArtikelToCsv(Common.Artikel artikel,
                                                 HashSet<string> properties,
                                                 ShopSettings shopSettings,
                                                 int imageCount)
        {
            try
            {
                // The caller treats the empty list returned here as 'no row' for this article.
                if (!artikel.Ean.HasContent(true))
                {
                    Log.Info("artikel has no ean!");
                    return new List<string>();
                }

                // Values follow the standardProperties order. Placeholder constants are removed
                // from the name and descriptions, and a missing or nameless manufacturer becomes
                // 'Sonstige'. Content volume, weight and length use an attribute of that name when
                // it has content. Otherwise they use the base price (Grundpreis) volume, formatted
                // with up to four decimals and a unit suffix of the matching kind. For example,
                // 750 with Unit.Milliliter gives '750ml' for content volume and an empty weight.
                // Width comes only from its attribute, area from square or cubic metres, and
                // quantity from Stück.
                var data = new List<string> {
                    artikel.PortalId,
                    artikel.PortalName,
                    artikel.Ean.Trim(),                  
                    (artikel.Name ?? "").Replace(Constants.NameFolgt, ""),
                    (artikel.KurzBeschreibung ?? "").Replace(Constants.KurzBeschreibungFolgt, "").Replace(Constants.BeschreibungFolgt, "").StripTag("xml").Replace("\n","").Replace("\r",""),
                    (artikel.Beschreibung ?? "").Replace(Constants.KurzBeschreibungFolgt, "").Replace(Constants.BeschreibungFolgt, "").StripTag("xml").Replace("\n","").Replace("\r",""),
                    artikel.Hersteller != null
                        ? artikel.Hersteller.Name.HasContent()
                              ? artikel.Hersteller.Name
                              : "Sonstige"
                        : "Sonstige"
                    ,
                    artikel.Mpn,

                    (artikel.FindAttribute("Content_Volume").HasContent(true)
                         ? artikel.FindAttribute("Content_Volume")
                         : (artikel.Grundpreis == null ? "" :
                            artikel.Grundpreis.Unit == Unit.Milliliter ? artikel.Grundpreis.Volume.ToString("0.####") + "ml" :
                            artikel.Grundpreis.Unit == Unit.Liter ? artikel.Grundpreis.Volume.ToString("0.####") + "l" :
                            artikel.Grundpreis.Unit == Unit.Floz ? artikel.Grundpreis.Volume.ToString("0.####") + "fl oz" :
                            artikel.Grundpreis.Unit == Unit.Gal ? artikel.Grundpreis.Volume.ToString("0.####") + "gal" :
                            "")),

                    (artikel.FindAttribute("Weight").HasContent(true)
                         ? artikel.FindAttribute("Weight")
                         :
                         (artikel.Grundpreis == null ? "" :
                          artikel.Grundpreis.Unit == Unit.Gramm ? artikel.Grundpreis.Volume.ToString("0.####") + "g" :
                          artikel.Grundpreis.Unit == Unit.KiloGramm ? artikel.Grundpreis.Volume.ToString("0.####") + "kg" :
                          artikel.Grundpreis.Unit == Unit.Oz ? artikel.Grundpreis.Volume.ToString("0.####") + "oz" :
                          artikel.Grundpreis.Unit == Unit.Lbs ? artikel.Grundpreis.Volume.ToString("0.####") + "lbs" :
                          ""))
                    ,
                    (artikel.FindAttribute("Length").HasContent(true)
                         ? artikel.FindAttribute("Length")
                         : (artikel.Grundpreis == null ? "" :
                            artikel.Grundpreis.Unit == Unit.MilliMeter ? artikel.Grundpreis.Volume.ToString("0.####") + "mm" :
                            artikel.Grundpreis.Unit == Unit.ZentiMeter ? artikel.Grundpreis.Volume.ToString("0.####") + "cm" :
                            artikel.Grundpreis.Unit == Unit.Meter ? artikel.Grundpreis.Volume.ToString("0.####") + "m" :
                            artikel.Grundpreis.Unit == Unit.KiloMeter ? artikel.Grundpreis.Volume.ToString("0.####") + "km" :

                            artikel.Grundpreis.Unit == Unit.Yard ? artikel.Grundpreis.Volume.ToString("0.####") + "yard" :
                    "")),
                    (artikel.FindAttribute("Width").HasContent(true)
                         ? artikel.FindAttribute("Width")
                         : "")
                         ,
                    (artikel.Grundpreis == null ? "" :
                        artikel.Grundpreis.Unit == Unit.QuadratMeter ? artikel.Grundpreis.Volume.ToString("0.####") + "qm" :
                        artikel.Grundpreis.Unit == Unit.KubikMeter ? artikel.Grundpreis.Volume.ToString("0.####") + "m3" :
                        "")
                    ,
                    artikel.Grundpreis == null
                        ? null
                        : artikel.Grundpreis.Unit == Unit.Stück
                              ? artikel.Grundpreis.Volume.ToString("0.####")
                              : ""
                    ,
                };


                // attributesList stays empty if building it fails, and the row then has no
                // attribute cells.
                List<string> attributesList = new List<string>();
                
                try
                {
                    if (properties != null && properties.Count > 0)
                    {
                        
                        var attributesPre = new HashSet<string>();
                        foreach (var property in properties)
                        {
                            if(property.ToLower().Trim().Equals("zustand"))
                                continue;
                            if(property.ToLower().Trim().Equals("condition"))
                                continue;
                            if(standardProperties.Contains(property.ToLower().Trim()))
                                continue;
                      
                            attributesPre.Add(property);
                            
                        }

                        // Each property's value is looked up on the article and passed through the
                        // shop's attribute mapping, with the raw value as the default. A property
                        // whose value is empty yields a null entry instead of being removed, so it
                        // still takes up its cell position; the null later becomes an empty cell.
                        attributesList =
                            attributesPre
                                .ToDictionary(property => property,
                                              property => shopSettings.AttributMapping.Get(artikel.FindAttribute(property), artikel.FindAttribute(property)))
                                .Select(pair =>
                                        {
                                            if (
                                               pair.Key != null && pair.Key.HasContent() &&
                                                pair.Value != null && pair.Value.HasContent()
                                                && !pair.Key.ToLower().Trim().Equals("zustand")
                                                && !pair.Key.ToLower().Trim().Equals("condition")

                                                && !standardProperties.Any(prop => prop.ToLower().Trim().Equals(pair.Key.ToLower().Trim()))
                                                )
                                            {
                                                // For 'fsk' and 'usk', only the first number in the
                                                // value is kept and formatted with
                                                // Constants.FreigegebenAbFormat. For example, 'FSK
                                                // 16' gives 16, and a value without digits gives 0.
                                                // All other values have their semicolons replaced by
                                                // commas.
                                                switch (pair.Key.ToLower())
                                                {
                                                    case "fsk":
                                                    case "usk":
                                                        {
                                                            return string.Format(Constants.FreigegebenAbFormat,
                                                                                 Option<string>.Create(pair.Value).Map(s => Regex.Match(s, @"\d+").Value)
                                                                                                      .ParseInt32()
                                                                                                      .GetOrDefault(0));
                                                        }
                                                    default:
                                                        {
                                                            return pair.Value.Replace(";",",");
                                                        }
                                                }
                                            }

                                            return null;
                                        })
                                .ToList();
                    }

                }    
                catch (Exception e)
                {
                    Log.Warning("Exception #1 on article: "+artikel);
                    Log.Warning(e);
                    
                    
                }
                // Collects the image URLs for this row, in the article's current image order.
                List<string> imageUrlList = new List<string>();

                

                // The cap of 100 matches the one CreateCsvHeader applies to the picture columns.
                if (imageCount > MAXIMUMIMAGECOUNT)
                {
                    imageCount = MAXIMUMIMAGECOUNT;
                }

                try
                {
                    foreach (var bild in artikel.ArtikelBilder)
                    {
                        // Empty and dummy URLs are skipped, and no more than imageCount URLs are
                        // taken. imageCount is the column count computed over the whole batch.
                        if (bild.Url.HasContent(true) && bild.Url != ArtikelBild.CreateDummyImage().Url)
                        {
                            if (imageUrlList.Count < imageCount)
                            {
                                // Whether a URL is online is read from ULinkCache, through a
                                // separate Unicorn connection for each URL. If the cache has no
                                // entry, HtmlUtils.checkURL decides and the result is cached, with
                                // a null result stored as offline.
                                bool? isOnlineCache = null;
                                DatabaseConnector.DoWithUnicorn(unicorn =>
                                {
                                    isOnlineCache = ULinkCache.IsOnline(unicorn, bild.Url);
                                    if(isOnlineCache == null)
                                    {
                                        isOnlineCache = HtmlUtils.checkURL(bild.Url, true);
                                        ULinkCache.AddUrl(unicorn, bild.Url, isOnlineCache ?? false);
                                    }
                                });

                                // Only URLs known to be online become cells, so a row can hold
                                // fewer picture cells than the header has picture columns.
                                if (isOnlineCache ?? false)
                                {
                                    imageUrlList.Add(bild.Url);
                                }
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Exception #2 on article: " + artikel);
                    Log.Warning(e);


                }

                IEnumerable<string> dataAndAttributesvaluePairsAndImageUrls = data;
                if (data == null)
                {
                    Log.Warning("data was null, return empty list!");
                    return new List<string>();
                }
                    

                
                // Attribute values go before the image URLs, matching the column order of the
                // header.
                try
                {
                    if (attributesList != null && attributesList.Count > 0)
                    {

                        dataAndAttributesvaluePairsAndImageUrls =
                            dataAndAttributesvaluePairsAndImageUrls.Concat(attributesList);
                    }
                    
                }
                catch (Exception e)
                {
                    Log.Warning("Exception on concating propertyValues on article: " + artikel);
                    Log.Warning(e);

                }

                try
                {
                    if (imageUrlList != null && imageUrlList.Count > 0)
                    {
                        dataAndAttributesvaluePairsAndImageUrls =
                        dataAndAttributesvaluePairsAndImageUrls.Concat(imageUrlList);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Exception on concating images on article: " + artikel);
                    Log.Warning(e);

                }


                // The lazy Concat chain is turned into a list here, inside the outer try, so any
                // exception it raises is still caught below.
                return dataAndAttributesvaluePairsAndImageUrls.ToList();


            }
            catch (Exception e)
            {
                // Any other failure yields an empty list, which the caller treats as no row for
                // this article.
                Log.Warning("Exception on #3 article: " + artikel);
                Log.Warning(e);
                return new List<string>();

            }
        }
    }
}
