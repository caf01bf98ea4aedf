/*
 * Prepares the variant combinations of one parent article for an add upload and sends parent and
 * variants in a single request. Variants are first filtered by shop link and stock and have their
 * images loaded. The variants that remain get missing identifiers, name, manufacturer and
 * descriptions from the parent. Variants that pass CorrectValues stay variants in an update list;
 * the others are renamed with their property values and sent as standalone articles. Both lists
 * then get parent images merged in up to UploadRequest.MAXIMUMIMAGECOUNT, ordered by
 * ShopSettings.VarkombiBildReihenfolge, before one UploadRequest carries everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;
using Points = Draderel.Utils.Points;

namespace Draderel.Marketplace.MeinPaket
{
    public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Each entry pairs a variant with its success and error callbacks. artikel is the parent
        /// whose data fills the gaps, and retry is passed to the UploadRequest unchanged.
        /// </summary>
        public void AddVako(Common.Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList, bool retry)
        {
            // Collects the tasks that pass the shop and stock checks; tasks that fail have already
            // been answered through OnError and take no further part.
            List<ResultTask<VakoArtikel>> shopVakoArtikelList = new List<ResultTask<VakoArtikel>>();
            foreach (ResultTask<VakoArtikel> vakoArtikelTask in vakoArtikelList)
            {
                VakoArtikel vako = vakoArtikelTask.Item;
                // The shop check runs only when the variant carries a shop list and a shop id
                // above 0 is configured; a null Shops or a setting of 0 or below lets every
                // variant through.
                if ((vako.Shops != null) && (ShopSettings.ShopInsteadOfTrigger > 0))
                {
                    // The variant must be linked to the configured shop (Shops holds only the shops
                    // it is shown in). Rejected variants are reported through OnError and skipped.
                    if (!vako.Shops.Any((shop) => shop.WawiId == ShopSettings.ShopInsteadOfTrigger))
                    {
                        vakoArtikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                        continue;
                    }
                }

                // Images are loaded before the stock check, so variants later rejected for stock
                // still have their pictures loaded.
                if (!vako.PicturesLoaded)
                {
                    ExceptionUtils.DoCatched(() => LoadImages(vako), LogOnLevel: Log.LogLevel.Verbose);
                    // Marked as loaded once the attempt returns, so later passes over this variant
                    // do not load again; sorting follows only when SortImages is on.
                    vako.PicturesLoaded = true;
                    if (appSettings.SortImages)
                        ExceptionUtils.DoCatched(() => vako.Sort(), LogOnLevel: Log.LogLevel.Verbose);
                }

                // Only variants with stock above 0 go on. Others fail with ArticleHasNoStock.
                if (vako.Lagerbestand > 0)
                    shopVakoArtikelList.Add(vakoArtikelTask);
                else
                    vakoArtikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleHasNoStock.ToList());
            }

            // updateVakoArtikelList keeps variants sent as variants of the parent;
            // addShopArtikelList holds variants that failed CorrectValues and go up as standalone
            // articles.
            List<ResultTask<VakoArtikel>> updateVakoArtikelList = new List<ResultTask<VakoArtikel>>();
            List<ResultTask<Common.Artikel>> addShopArtikelList = new List<ResultTask<Common.Artikel>>();

            foreach (ResultTask<VakoArtikel> vakoArtikelTask in shopVakoArtikelList)
            {
                // Gaps are filled from the parent only when the variant field is empty and the
                // parent field has content, so a variant's own value is never overwritten here.
                if (!vakoArtikelTask.Item.Ean.HasContent(false) && artikel.Ean.HasContent(false))
                    vakoArtikelTask.Item.Ean = artikel.Ean;

                if (!vakoArtikelTask.Item.Name.HasContent(false) && artikel.Name.HasContent(false))
                    vakoArtikelTask.Item.Name = artikel.Name;

                // A manufacturer counts as missing when it is null or has an empty name. The MPN
                // is taken from the parent only together with the parent's manufacturer, so a
                // variant with its own manufacturer keeps its own MPN gap.
                if ((vakoArtikelTask.Item.Hersteller == null) || !vakoArtikelTask.Item.Hersteller.Name.HasContent(false))
                {
                    if ((artikel.Hersteller != null) && artikel.Hersteller.Name.HasContent(false))
                    {
                        vakoArtikelTask.Item.Hersteller = artikel.Hersteller;
                        if (!vakoArtikelTask.Item.Mpn.HasContent(false) && artikel.Mpn.HasContent(false))
                            vakoArtikelTask.Item.Mpn = artikel.Mpn;
                    }
                }

                // Short text is cut to 200 characters and long text to 4000, both using
                // Points.DOTSFORDROP; a missing long text becomes Constants.BeschreibungFolgt.
                if (vakoArtikelTask.Item.KurzBeschreibung.HasContent(true))
                {
                    vakoArtikelTask.Item.KurzBeschreibung = TextUtils.Cut(vakoArtikelTask.Item.KurzBeschreibung, 200, Points.DOTSFORDROP);
                    vakoArtikelTask.Item.Beschreibung = TextUtils.Cut(vakoArtikelTask.Item.Beschreibung.HasContent(true) ? vakoArtikelTask.Item.Beschreibung : Constants.BeschreibungFolgt, 4000, Points.DOTSFORDROP);
                }
                else
                {  
                    // Without a short text, one is derived from the long text cut to 200
                    // characters; with neither text, both fields become placeholder constants.
                    vakoArtikelTask.Item.KurzBeschreibung = vakoArtikelTask.Item.Beschreibung.HasContent(true) ? TextUtils.Cut(vakoArtikelTask.Item.Beschreibung, 200, Points.DOTSFORDROP) : Constants.KurzBeschreibungFolgt;
                    vakoArtikelTask.Item.Beschreibung = TextUtils.Cut(vakoArtikelTask.Item.Beschreibung.HasContent(true) ? vakoArtikelTask.Item.Beschreibung : Constants.BeschreibungFolgt, 4000, Points.DOTSFORDROP);
                }

                // Both fields equal to their placeholders means the variant had no text at all, so
                // the parent's texts go through the same rules. Example: a variant with no texts
                // and a parent with only a long text ends with the parent's long text cut to 200
                // as short text and cut to 4000 as long text. If the parent has no text either,
                // the placeholders stay.
                if (vakoArtikelTask.Item.KurzBeschreibung.Equals(Constants.KurzBeschreibungFolgt) && vakoArtikelTask.Item.Beschreibung.Equals(Constants.BeschreibungFolgt))
                    if (artikel.KurzBeschreibung.HasContent(true))
                    {
                        vakoArtikelTask.Item.KurzBeschreibung = TextUtils.Cut(artikel.KurzBeschreibung, 200, Points.DOTSFORDROP);
                        vakoArtikelTask.Item.Beschreibung = TextUtils.Cut(artikel.Beschreibung.HasContent(true)?artikel.Beschreibung:Constants.BeschreibungFolgt, 4000, Points.DOTSFORDROP);
                    }
                    else
                    {
                        vakoArtikelTask.Item.KurzBeschreibung = artikel.Beschreibung.HasContent(true) ? TextUtils.Cut(artikel.Beschreibung, 200, Points.DOTSFORDROP) : Constants.KurzBeschreibungFolgt;
                        vakoArtikelTask.Item.Beschreibung = TextUtils.Cut(artikel.Beschreibung.HasContent(true) ? artikel.Beschreibung : Constants.BeschreibungFolgt, 4000, Points.DOTSFORDROP);
                    }

                // CorrectValues decides how the variant is sent: true keeps it as a variant in the
                // update list, false turns it into a standalone article below.
                if (CorrectValues(vakoArtikelTask.Item))
                {
                    foreach (ArtikelBild vakoArtikelBild in vakoArtikelTask.Item.ArtikelBilder)
                    {
                        // Images with data but no URL yet get an upload task; images that have a
                        // URL, or neither URL nor data, are left as they are.
                        if (!vakoArtikelBild.Url.HasContent(false))
                            if (vakoArtikelBild.Image != null)
                            {
                                ArtikelBildUploadTask uploadTask = new ArtikelBildUploadTask(vakoArtikelBild, licenceKey);
                                uploadTask.OnCreate();
                            }
                    }

                    updateVakoArtikelList.Add(vakoArtikelTask);
                }
                else
                {
                    // The standalone name appends every property as Name: Value, joined by commas.
                    // Example: a variant "Shirt" with Color=Red and Size=M becomes "Shirt - Color:
                    // Red, Size: M"; a property without a value adds only its name.
                    vakoArtikelTask.Item.Name = $"{vakoArtikelTask.Item.Name} - {vakoArtikelTask.Item.Eigenschaften.Map(eigenschaft => eigenschaft.Name + (eigenschaft.Wert != null ? ": " + eigenschaft.Wert.Wert : string.Empty)).Implode(", ", false)}";
                    // The new task wraps the same variant object with the same OnSuccess and
                    // OnError callbacks as the original variant task.
                    ResultTask<Common.Artikel> shopArtikelTask = new ResultTask<Common.Artikel>(vakoArtikelTask.Item, vakoArtikelTask.OnSuccess, vakoArtikelTask.OnError);
                    foreach (ArtikelBild vakoArtikelBild in vakoArtikelTask.Item.ArtikelBilder)
                    {
                        if (!vakoArtikelBild.Url.HasContent(false))
                            if (vakoArtikelBild.Image != null)
                            {
                                ArtikelBildUploadTask uploadTask = new ArtikelBildUploadTask(vakoArtikelBild, licenceKey);
                                uploadTask.OnCreate();
                            }
                    }

                    addShopArtikelList.Add(shopArtikelTask);
                }
            }

            // Prices on the parent are enriched only when no marketplace settings are present.
            if (marketplaceSettings == null)
                ExceptionUtils.DoCatched(() => artikel.EnrichPrice(), LogOnLevel: Log.LogLevel.Verbose);

            // Merges parent images into each variant of the update list. A variant already at the
            // image limit, or a parent without images, leaves the variant with its own images
            // only; otherwise parent images fill the free slots.
            foreach (ResultTask<VakoArtikel> updateShopArtikelTask in updateVakoArtikelList)
            {
                VakoArtikel shopArtikel = updateShopArtikelTask.Item;

                if ((shopArtikel.ArtikelBilder != null) && (shopArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT))
                {
                    shopArtikel.UseOnlyChildPictures = true;
                    // The sorted order is materialized with ToList before Clear, so it no longer
                    // reads from the list that is about to be emptied and refilled.
                    List<ArtikelBild> ownBilder = ArtikelBild.SortBy(shopArtikel.ArtikelBilder, ShopSettings.VarkombiBildReihenfolge).ToList();
                    shopArtikel.ArtikelBilder.Clear();
                    shopArtikel.ArtikelBilder.AddRange(ownBilder);
                }
                else
                {
                    // From here on the variant is below the image limit or has no image list at
                    // all.
                    if ((artikel.ArtikelBilder == null) || (artikel.ArtikelBilder.Count == 0))
                    {
                        shopArtikel.UseOnlyChildPictures = true;
                        List<ArtikelBild> ownBilder = ArtikelBild.SortBy(shopArtikel.ArtikelBilder, ShopSettings.VarkombiBildReihenfolge).ToList();
                        shopArtikel.ArtikelBilder.Clear();
                        shopArtikel.ArtikelBilder.AddRange(ownBilder);
                    }
                    else
                    {
                        // The parent's images are loaded at most once across all variants and both
                        // loops, because PicturesLoaded is set after the first attempt.
                        if (!artikel.PicturesLoaded)
                        {
                            ExceptionUtils.DoCatched(() => LoadImages(artikel), LogOnLevel: Log.LogLevel.Verbose);
                            artikel.PicturesLoaded = true;
                            if (appSettings.SortImages)
                                ExceptionUtils.DoCatched(() => artikel.Sort(), LogOnLevel: Log.LogLevel.Verbose);
                        }

                        // Parent images with data but no URL get an upload task here; this loop
                        // runs again for each variant that reaches this branch.
                        foreach (ArtikelBild artikelBild in artikel.ArtikelBilder)
                        {
                            if (!artikelBild.Url.HasContent(false))
                                if (artikelBild.Image != null)
                                {
                                    ArtikelBildUploadTask uploadTask = new ArtikelBildUploadTask(artikelBild, licenceKey);
                                    uploadTask.OnCreate();
                                }
                        }

                        // A variant without images takes over the parent's images, and
                        // UseOnlyChildPictures is left as it was.
                        if ((shopArtikel.ArtikelBilder == null) || (shopArtikel.ArtikelBilder.Count == 0))
                        {
                            shopArtikel.ArtikelBilder = artikel.ArtikelBilder;
                        }
                        else
                        {
                            // Always true here, as the outer check has already handled variants at
                            // or above the limit.
                            if (shopArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
                            {
                                // free counts the parent images that still fit. Example: with a
                                // limit of 10 and 7 variant images, free is 3, so at most three
                                // new parent images are taken.
                                int free = UploadRequest.MAXIMUMIMAGECOUNT - shopArtikel.ArtikelBilder.Count;

                                List<ArtikelBild> sortedBilder = new List<ArtikelBild>();
                                List<ArtikelBild> add = new List<ArtikelBild>();
                                foreach (ArtikelBild newBild in artikel.ArtikelBilder)
                                {
                                    if (free <= 0)
                                        break;

                                    // An image is identified by the hash of its data, or by its
                                    // URL when it has no data. Parent images with neither are
                                    // skipped and use up no slot.
                                    string newBildKey = string.Empty;
                                    if (newBild.Image != null)
                                        newBildKey = HashUtils.CalculateUnicornHash(newBild.Image);
                                    else if (newBild.Url.HasContent(false))
                                        newBildKey = newBild.Url;

                                    if (newBildKey.HasContent(false))
                                    {
                                        bool isContained = false;
                                        // Each variant image is keyed the same way and compared; a
                                        // match means the parent image is already present. Variant
                                        // images without a key never match.
                                        foreach (ArtikelBild oldBild in shopArtikel.ArtikelBilder)
                                        {
                                            string oldBildKey = string.Empty;
                                            if (oldBild.Image != null)
                                                oldBildKey = HashUtils.CalculateUnicornHash(oldBild.Image);
                                            else if (oldBild.Url.HasContent(false))
                                                oldBildKey = oldBild.Url;

                                            if (oldBildKey.HasContent(false))
                                                if (newBildKey.Equals(oldBildKey))
                                                {
                                                    isContained = true;
                                                    break;
                                                }
                                        }

                                        // Only images not already present consume a free slot, so
                                        // duplicates do not reduce how many parent images fit.
                                        if (!isContained)
                                        {
                                            add.Add(newBild);
                                            free--;
                                        }
                                    }
                                }
                                
                                // KindVater puts the variant's own images before the added parent
                                // images; any other setting puts the parent images first. In both
                                // orders, images without WawiId, URL or data are dropped.
                                if (ShopSettings.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
                                {
                                    foreach (ArtikelBild bild in shopArtikel.ArtikelBilder)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);

                                    foreach (ArtikelBild bild in add)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);
                                }
                                else
                                {
                                    foreach (ArtikelBild bild in add)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);

                                    foreach (ArtikelBild bild in shopArtikel.ArtikelBilder)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);
                                }

                                // UseOnlyChildPictures is set in every branch where the variant
                                // keeps its own list, but not where it takes the parent's images.
                                // sortedBilder is a separate list, so clearing first keeps its
                                // contents.
                                shopArtikel.UseOnlyChildPictures = true;
                                shopArtikel.ArtikelBilder.Clear();
                                shopArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, ShopSettings.VarkombiBildReihenfolge));
                            }
                        }
                    }
                }
            }

            // Same merge for the standalone articles, except that UseOnlyChildPictures is never
            // set.
            foreach (ResultTask<Common.Artikel> addShopArtikelTask in addShopArtikelList)
            {
                Common.Artikel shopArtikel = addShopArtikelTask.Item;

                if ((shopArtikel.ArtikelBilder != null) && (shopArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT))
                {
                    List<ArtikelBild> ownBilder = ArtikelBild.SortBy(shopArtikel.ArtikelBilder, ShopSettings.VarkombiBildReihenfolge).ToList();
                    shopArtikel.ArtikelBilder.Clear();
                    shopArtikel.ArtikelBilder.AddRange(ownBilder);
                }
                else
                {
                    if ((artikel.ArtikelBilder == null) || (artikel.ArtikelBilder.Count == 0))
                    {
                        List<ArtikelBild> ownBilder = ArtikelBild.SortBy(shopArtikel.ArtikelBilder, ShopSettings.VarkombiBildReihenfolge).ToList();
                        shopArtikel.ArtikelBilder.Clear();
                        shopArtikel.ArtikelBilder.AddRange(ownBilder);
                    }
                    else
                    {
                        // Skipped when the update loop has already loaded the parent's images.
                        if (!artikel.PicturesLoaded)
                        {
                            ExceptionUtils.DoCatched(() => LoadImages(artikel), LogOnLevel: Log.LogLevel.Verbose);
                            artikel.PicturesLoaded = true;
                            if (appSettings.SortImages)
                                ExceptionUtils.DoCatched(() => artikel.Sort(), LogOnLevel: Log.LogLevel.Verbose);
                        }

                        // Upload tasks for the parent's images are created again for each
                        // standalone article that reaches this branch.
                        foreach (ArtikelBild artikelBild in artikel.ArtikelBilder)
                        {
                            if (!artikelBild.Url.HasContent(false))
                                if (artikelBild.Image != null)
                                {
                                    ArtikelBildUploadTask uploadTask = new ArtikelBildUploadTask(artikelBild, licenceKey);
                                    uploadTask.OnCreate();
                                }
                        }

                        // As in the update loop, a standalone article with no images takes the
                        // parent's images.
                        if ((shopArtikel.ArtikelBilder == null) || (shopArtikel.ArtikelBilder.Count == 0))
                        {
                            shopArtikel.ArtikelBilder = artikel.ArtikelBilder;
                        }
                        else
                        {
                            if (shopArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
                            {
                                // free and the key comparison work as in the update loop: hash of
                                // data, else URL, with images already present skipped.
                                int free = UploadRequest.MAXIMUMIMAGECOUNT - shopArtikel.ArtikelBilder.Count;

                                List<ArtikelBild> sortedBilder = new List<ArtikelBild>();
                                List<ArtikelBild> add = new List<ArtikelBild>();
                                foreach (ArtikelBild newBild in artikel.ArtikelBilder)
                                {
                                    if (free <= 0)
                                        break;

                                    string newBildKey = string.Empty;
                                    if (newBild.Image != null)
                                        newBildKey = HashUtils.CalculateUnicornHash(newBild.Image);
                                    else if (newBild.Url.HasContent(false))
                                        newBildKey = newBild.Url;

                                    if (newBildKey.HasContent(false))
                                    {
                                        bool isContained = false;
                                        foreach (ArtikelBild oldBild in shopArtikel.ArtikelBilder)
                                        {
                                            string oldBildKey = string.Empty;
                                            if (oldBild.Image != null)
                                                oldBildKey = HashUtils.CalculateUnicornHash(oldBild.Image);
                                            else if (oldBild.Url.HasContent(false))
                                                oldBildKey = oldBild.Url;

                                            if (oldBildKey.HasContent(false))
                                                if (newBildKey.Equals(oldBildKey))
                                                {
                                                    isContained = true;
                                                    break;
                                                }
                                        }

                                        if (!isContained)
                                        {
                                            add.Add(newBild);
                                            free--;
                                        }
                                    }
                                }

                                // Same ordering rule: KindVater keeps the article's own images
                                // first, any other setting puts the added parent images first.
                                if (ShopSettings.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
                                {
                                    foreach (ArtikelBild bild in shopArtikel.ArtikelBilder)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);

                                    foreach (ArtikelBild bild in add)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);
                                }
                                else
                                {
                                    foreach (ArtikelBild bild in add)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);

                                    foreach (ArtikelBild bild in shopArtikel.ArtikelBilder)
                                        if ((bild.WawiId > 0) || bild.Url.HasContent(false) || (bild.Image != null))
                                            ExceptionUtils.DoCatched(() => sortedBilder.Add(bild), LogOnLevel: Log.LogLevel.Verbose);
                                }

                                // Unlike the update loop, the list is refilled without setting
                                // UseOnlyChildPictures.
                                shopArtikel.ArtikelBilder.Clear();
                                shopArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, ShopSettings.VarkombiBildReihenfolge));
                            }
                        }
                    }
                }
            }

            // One request of type Add carries both lists, with retry passed on as given.
            UploadRequest request = new UploadRequest(access, UploadType.Add, marketplaceSettings, this, retry);
            // Variants in the update list go with their parent artikel; VersandKlassenMapping is
            // null when there are no marketplace settings.
            request.Add(wawi, unicorn, Shop, artikel, updateVakoArtikelList, marketplaceSettings?.VersandKlassenMapping);
            // Standalone articles are added without the parent.
            request.Add(wawi, unicorn, Shop, addShopArtikelList, marketplaceSettings?.VersandKlassenMapping);
            // The request goes to ExecuteSyncTask only after both lists are added, so parent,
            // variants and standalone articles go out in one upload.
            ExecuteSyncTask<UploadResponse>(request);
        }
    }
}
