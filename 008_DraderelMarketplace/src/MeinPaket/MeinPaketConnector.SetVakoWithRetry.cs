/*
 * SetVako sends a parent article's variation combinations to the marketplace in one batch. It
 * first drops items that are not linked to the configured shop and splits the rest by stock: items
 * with stock are uploaded and the others are removed through DeleteVako. Each remaining item has
 * its missing EAN, name, manufacturer, MPN and descriptions filled in from the parent.
 * CorrectValues then decides whether the item goes up as a variation or as a standalone article.
 * Both groups get their image lists merged with the parent's images up to
 * UploadRequest.MAXIMUMIMAGECOUNT before a single UploadRequest carries both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;

namespace Draderel.Marketplace.MeinPaket
{
    public partial class MeinPaketConnector : BatchMarketplaceConnector
    {

        /// <summary>
        /// Each entry in vakoArtikelList carries its own OnSuccess/OnError callbacks, and every
        /// item is reported through them, whether it is rejected here, deleted, or uploaded. The
        /// retry flag is only passed on to the UploadRequest. The parent artikel is changed in
        /// place: its pictures are loaded, sorted and flagged PicturesLoaded.
        /// </summary>
        public void SetVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList, bool retry)
        {
            // vakoList collects the items to be uploaded and deleteList collects the items to be
            // removed; shop-rejected items go into neither.
            var vakoList = new List<ResultTask<VakoArtikel>>();
            var deleteList = new List<ResultTask<VakoArtikel>>();
            foreach (var vako in vakoArtikelList)
            {
                var vakoArtikel = vako.Item;
                // The shop filter applies only when re.ShopInsteadOfTrigger is positive and the
                // item has a Shops list. An item whose Shops is null passes unchecked.
                if (vakoArtikel.Shops != null && re.ShopInsteadOfTrigger > 0)
                {
                    if (!vakoArtikel.Shops.Any(artikelshop => artikelshop.WawiId == re.ShopInsteadOfTrigger))
                    {
                        // The item is reported as failed and skipped, so it is neither uploaded
                        // nor deleted.
                        vako.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                        continue;
                    }
                }

                // Zero or negative stock sends the item to deletion instead of upload.
                if (vakoArtikel.Lagerbestand > 0)
                {
                    vakoList.Add(vako);
                }
                else
                {
                    deleteList.Add(vako);
                }
            }
            // Deletions run before the upload below and only when at least one item qualifies, so
            // DeleteVako never sees an empty list.
            if (deleteList.Count > 0)
            {
                DeleteVako(artikel, deleteList);
            }
            // artikelList holds items sent as variations of the parent, and artikelListe holds
            // items sent as independent articles.
            var artikelList = new List<ResultTask<VakoArtikel>>();
            var artikelListe = new List<ResultTask<Common.Artikel>>();

            foreach (var vako in vakoList)
            {
                #region Values
                
                if (!vako.Item.Ean.HasContent() && artikel.Ean.HasContent())
                {
                    vako.Item.Ean = artikel.Ean;
                }

                if (!vako.Item.Name.HasContent() && artikel.Name.HasContent())
                {
                    vako.Item.Name = artikel.Name;
                }

                // The manufacturer counts as missing when the object is null or its name is empty.
                // The parent's manufacturer is copied only if it has a name.
                if (vako.Item.Hersteller == null || !vako.Item.Hersteller.Name.HasContent())
                {
                    if (artikel.Hersteller != null && artikel.Hersteller.Name.HasContent())
                    {
                        vako.Item.Hersteller = artikel.Hersteller;

                        // The parent's MPN is taken only together with the parent's manufacturer.
                        // A child that keeps its own manufacturer also keeps its own, possibly
                        // empty, MPN.
                        if (!vako.Item.Mpn.HasContent() && artikel.Mpn.HasContent())
                        {
                            vako.Item.Mpn = artikel.Mpn;
                        }
                    }
                }

                // The short description is cut to 200 and the long one to 4000 using Cut with
                // Points.Pdots. An empty long description becomes Constants.BeschreibungFolgt.
                if (vako.Item.KurzBeschreibung.HasContent(true))
                {
                    vako.Item.KurzBeschreibung = vako.Item.KurzBeschreibung.Cut(
                        200,
                        Points.Pdots, true);
                    vako.Item.Beschreibung = (vako.Item.Beschreibung.HasContent(true)
                            ? vako.Item.Beschreibung
                            : Constants.BeschreibungFolgt)
                        .Cut(4000, Points.Pdots, true);
                }
                else
                {
                    // Without a short description, the first 200 of the long description are used.
                    // If both are empty, the short one becomes Constants.KurzBeschreibungFolgt.
                    // Either way both fields are set after this block.
                    vako.Item.KurzBeschreibung = vako.Item.Beschreibung.HasContent(true) ? vako.Item.Beschreibung.Cut(
                        200,
                        Points.Pdots, true) : Constants.KurzBeschreibungFolgt;
                    vako.Item.Beschreibung = (vako.Item.Beschreibung.HasContent(true)
                            ? vako.Item.Beschreibung
                            : Constants.BeschreibungFolgt)
                        .Cut(4000, Points.Pdots, true);
                }

                // Both fields still being the placeholders means the child had no text of its own.
                // In that case the same rules are applied to the parent's descriptions, which may
                // again end in the placeholders.
                if (vako.Item.KurzBeschreibung.Equals(Constants.KurzBeschreibungFolgt) &&
                    vako.Item.Beschreibung.Equals(Constants.BeschreibungFolgt))
                {
                    if (artikel.KurzBeschreibung.HasContent(true))
                    {
                        vako.Item.KurzBeschreibung = artikel.KurzBeschreibung.Cut(200,
                            Points.Pdots, true);
                        vako.Item.Beschreibung =
                            (artikel.Beschreibung.HasContent(true) ? artikel.Beschreibung : Constants.BeschreibungFolgt)
                            .Cut(4000, Points.Pdots, true);
                    }
                    else
                    {
                        vako.Item.KurzBeschreibung = 
                            artikel.Beschreibung.HasContent(true) ? artikel.Beschreibung.Cut(200,
                                Points.Pdots, true) : Constants.KurzBeschreibungFolgt;
                        vako.Item.Beschreibung = 
                            (artikel.Beschreibung.HasContent(true) ? artikel.Beschreibung : Constants.BeschreibungFolgt)
                            .Cut(4000, Points.Pdots, true);
                    }
                }

                #endregion

                // Items accepted by CorrectValues stay variations; every other item is turned into
                // a standalone article below.
                if (CorrectValues(vako.Item))
                {
                    //Bilder die noch nicht geladen sind -> upload
                    foreach (var bild in vako.Item.ArtikelBilder)
                    {
                        // Only images that hold data but no URL yet get an ArtikelBildUploadTask,
                        // on which OnCreate is called; images with a URL are left alone.
                        if (!bild.Url.HasContent() && bild.Image != null)
                        {
                            new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
                        }
                    }

                    artikelList.Add(vako);
                }
                else
                {
                    //name auffüllen weil wir einen "Artikelnamen" brauchen
                    vako.Item.Name =
                        $"{vako.Item.Name} - {vako.Item.Eigenschaften.Map(eigenschaft => eigenschaft.Name + (eigenschaft.Wert != null ? ": " + eigenschaft.Wert.Wert : string.Empty)).Implode(", " , false)}";


                    //muss als einzelner Artikel hochgeladen werden
                    var resultDummy =
                        new ResultTask<Common.Artikel>((Common.Artikel) vako.Item, vako.OnSuccess, vako.OnError);
                    foreach (var bild in vako.Item.ArtikelBilder)
                    {
                        if (!bild.Url.HasContent() && bild.Image != null)
                        {
                            new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
                        }
                    }
                    // The wrapper reuses the original task's OnSuccess and OnError, so the upload
                    // result of the standalone article is reported to the caller's task.
                    artikelListe.Add(resultDummy);
                }
            }

            // Settings are loaded lazily; a failed load is passed on to the caller, as the
            // request below needs them.
            if (marketplaceSettings == null)
            {
                ExceptionUtils.DoCatched(() =>
                {
                    marketplaceSettings = SettingsConnector.LoadSettings(unicorn, Shop.Marketplace);
                }, throwUp: true);
            }


            // The images of each variation come from one of four paths. The child may already be
            // at the limit, the parent may have no images, the child may simply take the parent's
            // list, or the child's images may be topped up with parent images.
            foreach (var vako in artikelList)
            {
                var vakoArtikel = vako.Item;

                // At or above the limit the parent's images are not loaded or used at all. The
                // child's own list is only reordered by SortBy according to
                // re.VarkombiBildReihenfolge.
                if (vakoArtikel.ArtikelBilder != null && vakoArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT)
                {
                    vakoArtikel.UseOnlyChildPictures = true;
                    var sorted = ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
                    vakoArtikel.ArtikelBilder.Clear();
                    vakoArtikel.ArtikelBilder.AddRange(sorted);
                }
                else
                {
                    // With no parent images there is nothing to merge, so the child's own images
                    // are reordered just as above.
                    if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                    {
                        vakoArtikel.UseOnlyChildPictures = true;
                        var sorted = ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
                        vakoArtikel.ArtikelBilder.Clear();
                        vakoArtikel.ArtikelBilder.AddRange(sorted);
                    }
                    else
                    {
                        
                        // PicturesLoaded makes the parent's image data load once per parent
                        // article: the first child that needs it loads it, and later children and
                        // the standalone loop below skip this. The flag is set even when single
                        // loads fail, because each LoadImageData call is caught on its own.
                        if (!artikel.PicturesLoaded)
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                artikel.ArtikelBilder.ForEach(b =>
                                {
                                    ExceptionUtils.DoCatched(
                                        () => { TArtikelBildContent.LoadImageData(wawi, Shop, b, true,re.RemoveTransparency); });
                                });
                            });

                            artikel.PicturesLoaded = true;

                            //Sortierung
                            if (appSettings.SortImages)
                            {
                                // Sorting is also caught. If it fails, the parent keeps its list
                                // in load order.
                                ExceptionUtils.DoCatched(() =>
                                {
                                    artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re,
                                        artikel.ArtikelBilder,artikel);
                                });
                            }
                        }

                        // Parent images with data but no URL get an upload task here. This runs
                        // again for every child that reaches this branch.
                        foreach (var bild in artikel.ArtikelBilder)
                        {
                            if (!bild.Url.HasContent() && bild.Image != null)
                            {
                                new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
                            }
                        }

                        // A child without images takes the parent's list unchanged. Unlike the
                        // other branches, UseOnlyChildPictures is not set here.
                        if (vakoArtikel.ArtikelBilder == null || vakoArtikel.ArtikelBilder.Count == 0)
                        {
                            vakoArtikel.ArtikelBilder = artikel.ArtikelBilder;
                        }
                        else if (vakoArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
                        {
                            // diff is the number of free image slots left on the child. For
                            // example, if the limit were 10 and the child had 3 images, up to 7
                            // parent images not already on the child would be added.
                            int diff = UploadRequest.MAXIMUMIMAGECOUNT - vakoArtikel.ArtikelBilder.Count;
                            var sortedBilder = new List<ArtikelBild>();

                            var unusedBilder = new List<ArtikelBild>();
                            
                            foreach (var bild in artikel.ArtikelBilder)
                            {
                                if (diff <= 0)
                                {
                                    break;
                                }
                                
                                // An image is identified by the hash of its data, or by its URL
                                // when it has no data. Parent images with neither are skipped and
                                // do not use up a slot.
                                var newId = string.Empty;
                                if (bild.Image != null)
                                {
                                    newId = HashUtils.CalculateUnicornHash(bild.Image);
                                }
                                else if (bild.Url.HasContent())
                                {
                                    newId = bild.Url;
                                }
                                
                                if (newId.HasContent())
                                {
                                    bool alreadyExists = false;
                                    // The comparison runs only against the child's images, so two
                                    // identical parent images could both be added. Child images
                                    // without data or URL never match.
                                    foreach (var existingBild in vakoArtikel.ArtikelBilder)
                                    {
                                        var id = String.Empty;
                                        if (existingBild.Image != null)
                                        {
                                            id = HashUtils.CalculateUnicornHash(existingBild.Image);
                                        }
                                        else if (existingBild.Url.HasContent())
                                        {
                                            id = existingBild.Url;
                                        }
                                        
                                        if (id.HasContent() && newId.Equals(id))
                                        {
                                            alreadyExists = true;
                                            break;
                                        }
                                    }
                                        
                                    if (!alreadyExists)
                                    {
                                        unusedBilder.Add(bild);
                                        diff--;
                                    }
                                }
                           }
                            
                            // With KindVater the child's images come before the parent's
                            // additions; with any other setting the parent's come first. Entries
                            // without a WawiId, URL or image data are dropped in both orders.
                            if (re.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
                            {
                                foreach (var bild in vakoArtikel.ArtikelBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }
                                foreach (var bild in unusedBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }
                            }
                            else
                            {
                                foreach (var bild in unusedBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }
                                foreach (var bild in vakoArtikel.ArtikelBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }
                            }

                            // The combined list replaces the child's list contents. SortBy is
                            // applied again, so the final order also depends on its rules for
                            // re.VarkombiBildReihenfolge.
                            vakoArtikel.UseOnlyChildPictures = true;
                            vakoArtikel.ArtikelBilder.Clear();
                            vakoArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, re.VarkombiBildReihenfolge));
                        }
                    }
                }
            }

            // Standalone articles go through the same image handling as variations, including the
            // one-time load of the parent's pictures. The difference is that UseOnlyChildPictures
            // is never set on them.
            foreach (var artikelDummy in artikelListe)
            {
                var dummyArtikel = artikelDummy.Item;
                if (dummyArtikel.ArtikelBilder != null && dummyArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT)
                {
                    var sorted = ArtikelBild.SortBy(dummyArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
                    dummyArtikel.ArtikelBilder.Clear();
                    dummyArtikel.ArtikelBilder.AddRange(sorted);
                }
                else
                {
                    if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                    {
                        var sorted = ArtikelBild.SortBy(dummyArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
                        dummyArtikel.ArtikelBilder.Clear();
                        dummyArtikel.ArtikelBilder.AddRange(sorted);
                    }
                    else
                    {
                        
                        if (!artikel.PicturesLoaded)
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                artikel.ArtikelBilder.ForEach(b =>
                                {
                                    ExceptionUtils.DoCatched(
                                        () => { TArtikelBildContent.LoadImageData(wawi, Shop, b, true,re.RemoveTransparency); });
                                });
                            });

                            artikel.PicturesLoaded = true;

                            //Sortierung
                            if (appSettings.SortImages)
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re,
                                        artikel.ArtikelBilder,artikel);
                                });
                            }
                        }
                        
                        foreach (var bild in artikel.ArtikelBilder)
                        {
                            if (!bild.Url.HasContent() && bild.Image != null)
                            {
                                new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
                            }
                        }

                        
                        // A standalone article without images receives the parent's image list as
                        // its own.
                        if (dummyArtikel.ArtikelBilder == null || dummyArtikel.ArtikelBilder.Count == 0)
                        {
                            dummyArtikel.ArtikelBilder = artikel.ArtikelBilder;
                        }
                        else if (dummyArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
                        {
                            // Free slots are counted as for variations, and parent images are
                            // deduplicated against this article's images by data hash or URL.
                            var diff = UploadRequest.MAXIMUMIMAGECOUNT - dummyArtikel.ArtikelBilder.Count;

                            var sortedBilder = new List<ArtikelBild>();

                            var unusedBilder = new List<ArtikelBild>();
                            
                            foreach (var bild in artikel.ArtikelBilder)
                            {
                                if (diff <= 0)
                                {
                                    break;
                                }
                                
                                var newId = string.Empty;
                                if (bild.Image != null)
                                {
                                    newId = HashUtils.CalculateUnicornHash(bild.Image);
                                }
                                else if (bild.Url.HasContent())
                                {
                                    newId = bild.Url;
                                }
                                
                                if (newId.HasContent())
                                {
                                    bool alreadyExists = false;
                                    foreach (var existingBild in dummyArtikel.ArtikelBilder)
                                    {
                                        var id = String.Empty;
                                        if (existingBild.Image != null)
                                        {
                                            id = HashUtils.CalculateUnicornHash(existingBild.Image);
                                        }
                                        else if (existingBild.Url.HasContent())
                                        {
                                            id = existingBild.Url;
                                        }
                                        
                                        if (id.HasContent() && newId.Equals(id))
                                        {
                                            alreadyExists = true;
                                            break;
                                        }
                                    }
                                        
                                    if (!alreadyExists)
                                    {
                                        unusedBilder.Add(bild);
                                        diff--;
                                    }
                                }
                           }
                            
                            // The order again follows re.VarkombiBildReihenfolge: own images first
                            // for KindVater, otherwise parent images first.
                            if (re.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
                            {
                                foreach (var bild in dummyArtikel.ArtikelBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }

                                foreach (var bild in unusedBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }
                            }
                            else
                            {
                                foreach (var bild in unusedBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }
                                foreach (var bild in dummyArtikel.ArtikelBilder)
                                {
                                    if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                                    {
                                        ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild);});
                                    }
                                }
                            }
                            
                            dummyArtikel.ArtikelBilder.Clear();
                            dummyArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, re.VarkombiBildReihenfolge));
                        }
                    }
                }
            }

            // Settings must be loaded at this point, as they supply both the request configuration
            // and VersandKlassenMapping.
            var request = new UploadRequest(access, UploadType.Set, marketplaceSettings, this,retry);
            // Variations are added together with the parent artikel, while standalone articles are
            // added without it. Both lists go out in the one request, executed synchronously
            // through ExecuteSyncTask.
            request.Add(wawi, unicorn, Shop, artikel, artikelList, marketplaceSettings.VersandKlassenMapping);
 
            request.Add(wawi, unicorn, Shop, artikelListe, marketplaceSettings.VersandKlassenMapping);
            ExecuteSyncTask<UploadResponse>(request,true);
        }
    }
}
