/*
 * Holds back the sending of articles to a marketplace until their embedded image bytes have been
 * uploaded. AddArtikel and SetArtikel both run through RequestArtikel. It loads image data for
 * each article and its VakoArtikel, may sort the images and rebuild the description from a
 * template, then queues one linked upload task per article that has byte images without a URL.
 * Articles with pending uploads wait in the add or set map under uploadLock, and the others go
 * straight to UploadArtikel. CheckUploads runs after each article and once a second after Finish;
 * it sends finished entries with their map's type until the maps are empty and CustomFinish leaves
 * finished true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Upload;
using Draderel.Utils;
using Draderel.Wawi;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;
using Draderel.Common;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Int = System.Nullable<int>;

namespace Draderel.Marketplace
{
    public abstract class MediaUploadMarketplaceConnector: BatchMarketplaceConnector
    {
        /// <summary>
        /// Set only when Features.Template is supported; while null, RequestArtikel leaves the
        /// article description unchanged.
        /// </summary>
        private Template template;
        /// <summary>
        /// Each map pairs a result task with its pending upload and carries the UploadType, so
        /// finished entries are sent as Add or Set.
        /// </summary>
        private readonly UploadMap add = new UploadMap(UploadType.Add);
        private readonly UploadMap set = new UploadMap(UploadType.Set);
        /// <summary>
        /// Guards both maps, because RequestArtikel writes them while CheckUploads may run on the
        /// timer's thread.
        /// </summary>
        private readonly object uploadLock = new object();

        /// <summary>
        /// Cleared when ExternalDummyImages is supported, which stops the placeholder image from
        /// being added to articles with no images.
        /// </summary>
        private bool allowDummyPictures = true;

        protected MediaUploadMarketplaceConnector(Common.Database.Unicorn.UShop shop, string name,
            params Features[] supportedFeatures)
            : base(shop, name, supportedFeatures)
        {

        }

        public override void OnCreate()
        {
            base.OnCreate();
            if (SupportedFeatures.Contains(Features.Template))
            {
                template = UTemplate.GetTemplate(unicorn, Shop);
                // Allowed is forced on so that RequestArtikel applies this template to every
                // requested article.
                template.Allowed = true;
            }

            if (SupportedFeatures.Contains(Features.ExternalDummyImages))
            {
                allowDummyPictures = false;
            }
        }

        public override void AddArtikel(List<ResultTask<Artikel>> artikelList)
        {

            RequestArtikel(artikelList, add);
        }

        public override void SetArtikel(List<ResultTask<Artikel>> artikelList)
        {
            RequestArtikel(artikelList, set);
        }

        public override void SetArtikelQuick(List<ResultTask<Artikel>> artikelList)
        {
            // Quick updates take the full set path, including image loading and waiting for
            // uploads.
            SetArtikel(artikelList);
        }

        public override void DeleteArtikel(List<ResultTask<Artikel>> artikelList)
        {
            // Deletion skips the upload maps, and each article is deleted on its own with its own
            // callbacks.
            foreach (var a in artikelList)
            {
                DeleteArtikel(a.Item, a.OnSuccess, a.OnError);
            }
        }

        private void RequestArtikel(List<ResultTask<Artikel>> artikelList, UploadMap map)
        {
            var noMediaUploadTasks = new List<ResultTask<Artikel>>();
            foreach (var a in artikelList)
            {
                var artikel = a.Item;

                // Loading, sorting and templating run once per article, because PicturesLoaded is
                // set below even when some of these steps failed and were only logged.
                if (!artikel.PicturesLoaded)
                {                    
                    ExceptionUtils.DoCatched(() =>
                    {
                        artikel.ArtikelBilder.ForEach(b =>
                        {
                            // Each image gets its own DoCatched, so a failing image does not stop
                            // the others from loading.
                            ExceptionUtils.DoCatched(() => TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.AlphaImages), re.RemoveTransparency));
                        });
                    }, logLevel: Log.LogLevel.Verbose);
                    ExceptionUtils.DoCatched(() =>
                    {
                        artikel.VakoArtikel.ForEach(vakoArtikel =>
                        {
                            try
                            {
                                vakoArtikel.ArtikelBilder.ForEach(b =>
                                {
                                    ExceptionUtils.DoCatched(() => TArtikelBildContent.LoadImageData(wawi, Shop, b, Supports(Features.AlphaImages), re.RemoveTransparency));
                                });
                                vakoArtikel.PicturesLoaded = true;
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e, Shop);
                            }
                        });
                    }, logLevel: Log.LogLevel.Verbose);

                    // Sorting runs after all image data is loaded, and the sorted list replaces
                    // ArtikelBilder.
                    if (appSettings.SortImages)
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.ArtikelBilder, artikel);
                        }, logLevel: Log.LogLevel.Verbose);
                        ExceptionUtils.DoCatched(() =>
                        {
                            artikel.VakoArtikel.ForEach(vakoArtikel =>
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, vakoArtikel.ArtikelBilder, vakoArtikel);
                                }, logLevel: Log.LogLevel.Verbose);
                            });
                        }, logLevel: Log.LogLevel.Verbose);
                    }

                    try
                    {
                        if (template != null && template.Allowed)
                        {
                            // Line breaks become HTML breaks: a body of "a\r\nb\n" turns into
                            // "a<br>b<br>", and Trim removes only surrounding whitespace, so the
                            // trailing "<br>" stays.
                            artikel.Beschreibung =
                                HtmlUtils.ExtractBody(template.GetDescription(artikel))
                                    .Replace("\r\n", "<br>")
                                    .Replace("\n", "<br>")
                                    .Trim();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, Shop);
                    }
                    artikel.PicturesLoaded = true;
                }



                var uploadTasks = new List<MediaUploadTask>();
                // Only images that have bytes and no URL need an upload; images that already have
                // a URL are left as they are.
                uploadTasks.AddRange(artikel.ArtikelBilder
                    .Where(artikelBild => artikelBild.Image != null && artikelBild.Image.Length > 0 && !TextUtils.HasContent(artikelBild.Url))
                    .Select(artikelBild => new ArtikelBildUploadTask(artikelBild, licenceKey)));
                foreach (var vakoArtikel in artikel.VakoArtikel)
                {
                    uploadTasks.AddRange(
                        vakoArtikel.ArtikelBilder
                            .Where(artikelBild => artikelBild.Image != null && artikelBild.Image.Length > 0 && !TextUtils.HasContent(artikelBild.Url))
                            .Select(artikelBild => new ArtikelBildUploadTask(artikelBild, licenceKey))
                    );
                }
                Log.Transaction("Artikel has {0} images", artikel.ArtikelBilder.Count);
                if (uploadTasks.Count > 0)
                {
                    Log.Transaction("Artikel has {0} data images", uploadTasks.Count);
                    // The article's image tasks are joined into one task, whose Finished flag
                    // GetFinishedArtikel polls.
                    var linkedTask = LinkedUploadTask.LinkNodes(uploadTasks);
                    lock (uploadLock)
                    {
                        // The entry is keyed by the original result task, so its callbacks travel
                        // with it to UploadArtikel.
                        map.Uploads[a] = linkedTask;
                    }
                    UploadManager.Addd(linkedTask);
                }
                else
                {
                    Log.Transaction("Artikel has {0} url images", artikel.ArtikelBilder.Count);
                    // The placeholder is added only when the main article has no images at all,
                    // and variant images are not checked.
                    if (allowDummyPictures && artikel.ArtikelBilder.Count == 0)
                    {
                        artikel.ArtikelBilder.Add(ArtikelBild.CreateDummyImage());
                    }
                    noMediaUploadTasks.Add(a);
                }
            }

            // Articles that need no upload are sent in one batch after the loop rather than one at
            // a time.
            if (noMediaUploadTasks.Count > 0)
            {
                UploadArtikel(map.Type, noMediaUploadTasks);
            }
        }

        public override void Finish()
        {
            // Finish returns at once, and the timer fires every second on a thread-pool thread
            // until CheckUploads reports completion.
            var timer = new System.Timers.Timer(1000) { AutoReset = true };
            timer.Elapsed += (s, a) =>
            {
                var elapsedTimer = (System.Timers.Timer)s;
                // Stop, Close and Dispose are each caught on their own, so a failure in one still
                // lets the next run.
                if (CheckUploads())
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        elapsedTimer.Stop();
                    }, logLevel: Log.LogLevel.Verbose);
                    ExceptionUtils.DoCatched(() =>
                    {
                        elapsedTimer.Close();
                    }, logLevel: Log.LogLevel.Verbose);
                    ExceptionUtils.DoCatched(() =>
                    {
                        elapsedTimer.Dispose();
                    }, logLevel: Log.LogLevel.Verbose);
                }
            };
            timer.Start();

        }

        public override void OnArtikelFinished()
        {

            // Sends finished uploads early without waiting for Finish, and the return value is
            // ignored here.
            CheckUploads();
        }

        private bool CheckUploads()
        {
            // Starts true and is turned false by any non-empty map or by CustomFinish.
            var finished = true;
            lock (uploadLock)
            {
                UploadFinishedArtikel(ref finished, add);
                UploadFinishedArtikel(ref finished, set);
                CustomFinish(ref finished);
            }
            return finished;
        }

        private void UploadFinishedArtikel(ref bool finished, UploadMap map)
        {
            // A non-empty map counts as unfinished even if all its entries complete in this pass.
            // For example, one finished entry is removed and sent with finished false, and only
            // the next tick, which sees both maps empty, returns true.
            if(map.Uploads.Count != 0)
            {
                finished = false;
                Log.Verbose("{0} images in progress", map.Uploads.Count);
                var finishedArtikelList = GetFinishedArtikel(map);
                Log.Verbose("{0} uploading images", map.Uploads.Count);
                Log.Verbose("{0} finished images", finishedArtikelList.Count);
                if (finishedArtikelList.Count > 0)
                {
                    UploadArtikel(map.Type, finishedArtikelList);
                }
            }
        }

        private static List<ResultTask<Artikel>> GetFinishedArtikel(UploadMap map)
        {
            var finishedArtikelList = new List<ResultTask<Artikel>>();
            // Iterates over a snapshot, so entries can be removed from the map inside the loop.
            foreach (var kvp in map.Uploads.ToArray())
            {
                if (kvp.Value.Finished)
                {
                    finishedArtikelList.Add(kvp.Key);
                    map.Uploads.Remove(kvp.Key);
                }
            }

            return finishedArtikelList;
        }

        /// <summary>
        /// Runs under uploadLock after both maps are checked; an override can set finished to false
        /// to keep the timer polling.
        /// </summary>
        protected virtual void CustomFinish(ref bool finished)
        {
            
        }

        /// <summary>
        /// Receives batches either directly from RequestArtikel, when there are no uploads, or
        /// later from CheckUploads once the uploads have finished.
        /// </summary>
        protected abstract void UploadArtikel(UploadType type, List<ResultTask<Artikel>> artikelList);
    }
}
