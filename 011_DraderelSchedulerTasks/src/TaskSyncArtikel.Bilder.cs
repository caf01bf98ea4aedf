/*
 * Synchronises an article's images with the marketplace for the scheduler task. CheckArtikelBilder
 * walks the article's images and passes each through UArtikel.Filter, whose callback runs
 * SetArtikelBild. When the marketplace supports image deletion, SetArtikelBild works on all images
 * of the article at once. It deletes the qualifying ones, reports the article as handled and, if
 * every image was deleted, starts CheckArtikelBilder again with a depth counter one higher.
 * Otherwise it sends only the single change and records success or error through UArtikel. Both
 * methods report progress through SetJob and call the CPU throttle before each image.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Utils;

#endregion

namespace Draderel.Scheduler.Tasks
{
    public partial class TaskSyncArtikel : TaskArtikel
    {
        /// <summary>
        /// Hands every new image of the article to SetArtikelBild; when that returns true it has handled all images at once.
        /// </summary>
        private void CheckArtikelBilder(Artikel artikel, int count = 0)
        {
            Log.Verbose("CheckArtikelBilder({0})", artikel);
            SetJob($"CheckArtikelBilder({artikel})");
            // Iterates over a copy made by ToList, so images added to or removed from
            // ArtikelBilder while the callbacks run do not change this enumeration.
            foreach (ArtikelBild bild in artikel.ArtikelBilder.ToList())
            {
                ProcessUtilsSettings.CheckAndThrottleCPU();
                bool allHandled = false;
                // allHandled holds the value returned by the most recent callback call and stays
                // false if the callback is never invoked for this image.
                UArtikel.Filter(unicorn, marketplace.Shop, artikel, bild, change => { allHandled = SetArtikelBild(artikel, change, count); });
                // A true result means SetArtikelBild has already processed every image of the
                // article, so the remaining images are not visited.
                if (allHandled)
                {
                    return;
                }
            }
        }

        private Boolean SetArtikelBild(Artikel artikel, ArtikelBild change, int count)
        {
            // count is the recursion depth passed down from CheckArtikelBilder; above 50 the
            // method only logs the error and the current stack trace, and processing continues.
            if (count > 50)
            {
                Log.Error("Recursive loop detected:");
                Log.Error(new System.Diagnostics.StackTrace().ToString());
            }

            // In this branch the change argument is not used; the loop walks every image of the
            // article instead of the single change.
            if (this.marketplace.Supports(Features.ArtikelBildLöschen))
            {
                // deletedCount is raised both by successful deletions and by the tolerated error
                // codes in the error callback below.
                int deletedCount = 0;
                foreach (var bild in artikel.ArtikelBilder)
                {
                    this.SetJob($"Delete Artikel Bild for artikel {artikel}: {bild}");
                    ProcessUtilsSettings.CheckAndThrottleCPU();
                    try
                    {
                        // Only images whose last attempt failed on the marketplace, or scheduled
                        // images marked for deletion or with no action set, are deleted; all other images are
                        // skipped but still counted in the total below.
                        if (bild.Status == StatusValue.Marketplaced || (bild.Status == StatusValue.Scheduled && (bild.Action == ActionValue.Del || bild.Action == ActionValue.None)))
                        {
                            // LoadArtikelBilder is called again before each marketplace delete
                            // request.
                            LoadArtikelBilder(artikel);

                            marketplace.DeleteeArtikelBild(artikel, bild, (string ignore) =>
                            {
                                UArtikel.Delete(unicorn, this.marketplace.Shop, artikel, bild);
                                this.SetJob($"Successfully deleted Artikel Bild for artikel {artikel}: {bild}");

                                deletedCount++;

                            }, (List<ItemError> errors) =>
                            {
                                // Any one of these error codes is handled like a successful
                                // deletion: the local record is removed and counted. Any other
                                // error list goes to CouldNotDelete and the local record is kept.
                                if (
                                    errors.Any(error =>
                                        error.Code == ItemError.Sonstiges.Kommunikation.ParameterHasInvalidValue.Code) ||
                                    errors.Any(error =>
                                        error.Code == ItemError.Artikel.Bilder.PictureCouldntBeStored.Code) ||
                                    errors.Any(error =>
                                        error.Code == ItemError.Artikel.Bilder.PictureCouldntBeLoadedFromUrl.Code) ||
                                    errors.Any(error =>
                                        error.Code == ItemError.Artikel.Allgemeines.ArticleNotFound.Code) ||
                                    errors.Any(error =>
                                        error.Code == ItemError.Artikel.Allgemeines.ShopIdIsInvalid.Code) ||
                                    errors.Any(error =>
                                        error.Code == ItemError.Artikel.Allgemeines.ShopIdIsMissing.Code) ||
                                    errors.Any(error =>
                                        error.Code == ItemError.Artikel.Allgemeines.ShopIdNotFound.Code) ||
                                    errors.Any(error =>
                                        error.Code == ItemError.Artikel.Bilder.PictureNotFound.Code))
                                {
                                    UArtikel.Delete(unicorn, this.marketplace.Shop, artikel, bild);

                                    this.SetJob($"Successfully deleted Artikel Bild for artikel {artikel}: {bild}");

                                    deletedCount++;
                                }
                                else
                                {
                                    this.CouldNotDelete(artikel, bild, errors);
                                }
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        // An exception for one image is logged as a warning, and the loop moves on
                        // to the next image.
                        Log.Warning(error);
                    }
                }

                // The Count is read after the loop. Example: three images that are all deleted
                // give 3 == 3 and start a new check at depth count + 1. If only two of three are
                // deleted, no new check is started.
                if (deletedCount == artikel.ArtikelBilder.Count)
                {
                    this.CheckArtikelBilder(artikel, count + 1);
                }

                // Returns true whether or not anything was deleted, which stops
                // CheckArtikelBilder's loop over the remaining images.
                return true;
            }
            else
            {
                try
                {
                    LoadArtikelBilder(artikel);

                    marketplace.SettArtikelBild(artikel, change, (String shopId) =>
                    {
                        // The hash stays empty when the marketplace supports Inventory; otherwise
                        // it is computed from the article and stored with the success record.
                        var hash = string.Empty;
                        if (!this.marketplace.Supports(Features.Inventory))
                        {
                            hash = HashUtils.CalculateUnicornHash(artikel);
                        }

                        // A null shopId from the marketplace leaves the existing ShopId of the
                        // change untouched.
                        if (shopId != null)
                        {
                            // Nur ändern wenn die erhaltene Id nicht null ist
                            change.ShopId = shopId;
                        }

                        this.SetJob($"Successfully set Artikel Bild for artikel {artikel}: {change}");
                        UArtikel.Success(unicorn, this.marketplace.Shop, artikel, change, hash, true);
                    }, (List<ItemError> errors) =>
                    {
                        // ignoreError is true if any error carries one of the listed codes; it is
                        // passed to UArtikel.Error, which is called with the errors in either
                        // case.
                        Boolean ignoreError =
                            errors.Any(error =>
                                error.Code == ItemError.Sonstiges.Kommunikation.ParameterHasInvalidValue.Code) ||
                            errors.Any(error =>
                                error.Code == ItemError.Artikel.Bilder.PictureCouldntBeStored.Code) ||
                            errors.Any(error =>
                                error.Code == ItemError.Artikel.Bilder.PictureCouldntBeLoadedFromUrl.Code) ||
                            errors.Any(error =>
                                error.Code == ItemError.Artikel.Allgemeines.ArticleNotFound.Code) ||
                            errors.Any(error =>
                                error.Code == ItemError.Artikel.Allgemeines.ShopIdIsInvalid.Code) ||
                            errors.Any(error =>
                                error.Code == ItemError.Artikel.Allgemeines.ShopIdIsMissing.Code) ||
                            errors.Any(error =>
                                error.Code == ItemError.Artikel.Allgemeines.ShopIdNotFound.Code) ||
                            errors.Any(error => error.Code == ItemError.Artikel.Bilder.PictureNotFound.Code);

                        UArtikel.Error(unicorn, this.marketplace.Shop, artikel, change, errors, ignoreError);
                        this.SetJob($"Error on setting Artikel Bild for artikel {artikel}: {change}: {errors.AsString()}");
                    });
                }
                catch (Exception error)
                {
                    // Any exception from loading or sending is logged and not rethrown, and the
                    // method then returns false.
                    Log.Warning("Could not set ArtikelBild {0} to Artikel {1}", change, artikel);
                    Log.Warning(error);
                }
            }

            // Returning false lets CheckArtikelBilder continue with its next image.
            return false;
        }
    }
}
