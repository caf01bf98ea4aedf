/*
 * Sends an article's variant definition and its images to Rakuten as JSON requests through
 * RequestJson, and records each outcome in the local `unicorn` store through UArtikel and
 * UVariant. AddArtikelVariantenDefinition sorts and encodes up to five property names and posts
 * them. It retries itself with growing sleeps on two known error messages, and deletes the article
 * after the retries for one of them run out. AddArtikelBild drops images whose hash is already
 * recorded, enforces the picture limit against the count of Uploaded records, and passes each
 * remaining URL image to AddUrlImage. In AddUrlImage, code 1130 counts as success and code 1120
 * can clear and reschedule the marketplace images. SetArtikelBild replaces an image by deleting
 * and then re-adding it, and DeleteArtikelBild treats code 2605 as success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net.Http;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Encoding = System.Text.Encoding;
using Newtonsoft.Json.Linq;

namespace Draderel.Marketplace.Rakuten
{
    public partial class RakutenConnector : BatchMarketplaceConnector

    {

        #region Article Group/Variant
       
        #region Variant Definition
        
        /// <summary>
        /// Posts the variant definition for one article; `retry` is 0 on the first call and is
        /// increased by the recursive calls from the error handler. This method blocks the calling
        /// thread: a 5 second wait before the first request, and longer waits before each retry.
        /// </summary>
        private void AddArtikelVariantenDefinition(Artikel artikel, int retry = 0)
        {
            Log.Transaction("Adding VariantenDefinition for Artikel {0}", artikel);

            // Articles without property names send no request and only log.
            if (artikel.EigenschaftenNamen.Count > 0)
            {
                // Sort: Ordering should be equal to Rakuten Plus
                try
                {
                    // Sorting runs only for two or more names. The sorted list replaces the
                    // contents only when it has the same count, so a shorter result never drops
                    // names. An exception while sorting is logged as a warning, and the request
                    // goes ahead with the list as it is.
                    if (artikel.EigenschaftenNamen != null && artikel.EigenschaftenNamen.Count > 1)
                    {
                        var sort = artikel.EigenschaftenNamen.SortByProperty(e => e.Name);

                        if (sort.Count == artikel.EigenschaftenNamen.Count)
                        {
                            artikel.EigenschaftenNamen.Clear();
                            artikel.EigenschaftenNamen.AddRange(sort);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
                // \ Sort: Ordering should be equal to Rakuten Plus

                var names = new string[artikel.EigenschaftenNamen.Count];
                for (int i = 0; i < Math.Min(artikel.EigenschaftenNamen.Count, 5); i++) //maximum of 5 variants
                {
                    // The name is cleaned and cut to 20 before URL encoding, so the limit applies
                    // to the raw text and the encoded value can be longer. For example, "Größe"
                    // becomes "Gr%c3%b6%c3%9fe", since HttpUtility.UrlEncode writes lowercase hex
                    // and encodes a space as '+'.
                    names[i] = System.Web.HttpUtility.UrlEncode(artikel.EigenschaftenNamen[i].Name
                                                                 .ReplaceStrings(variantTitelStringsToReplace)
                                                                 .StripHtml()
                                                                 .StripTags(disallowedTags)
                                                                 .Cut(20), Encoding.UTF8)
                                                                 .FixEncode();
                }

                var param = BuildArtikelVariantenDefinition(artikel, names);

                // Only the first attempt waits here; retries wait in the error handler before
                // calling this method again.
                if (retry == 0)                
                    Thread.Sleep(5000);                
                
                RequestJson("products/addProductVariantDefinition", param
                    , success =>
                    {
                        // On success the variant definition hash is stored for the article through
                        // UArtikel.SetVariantDefinitionHash.
                        UArtikel.SetVariantDefinitionHash(unicorn, Shop, artikel);
                        
                    }
                    , (error, message, parameter) => {
                        
                        // The error is matched on the German message text, not on a code, so a
                        // change in the marketplace wording stops this branch from matching.
                        if (message.Contains("Varianten-Artikelnummer ist im Produkt-Bestand bereits vorhanden"))
                        {
                            //Retry up to 1/2 hour every 5 seconds
                            if (retry < 27)
                            {
                                // `retry` is raised before the wait, so the waits are 5, 10, … 135
                                // seconds across 27 retries: 5 × (1 + … + 27) = 1890 seconds, plus
                                // the first 5 second wait.
                                retry++;
                                Log.Transaction("{0}: wait {1} seconds and try again", DateTime.Now, retry * 5);
                                System.Threading.Thread.Sleep(retry * 5 * 1000);
                                AddArtikelVariantenDefinition(artikel, retry);
                            } 
                            else
                            {                                
                                // When retries run out, the article is deleted on the marketplace.
                                // Only if that delete succeeds are the local article and variant
                                // records removed. A failure of the UVariant delete is caught, and
                                // a failure of the marketplace delete is ignored.
                                DeleteArtikel(artikel, normalDeleteSuccess =>
                                {
                                    UArtikel.Delete(unicorn, Shop, artikel);

                                    ExceptionUtils.DoCatched(() => UVariant.Delete(unicorn, Shop, artikel));
                                }, error2 => { });
                                return;
                            }
                        }
                        // Same wait schedule as above. After 27 retries this branch does not
                        // return, and control reaches the warning below.
                        if (message.Contains("Das Produkt konnte nicht gefunden werden"))
                        {
                            //Retry up to 1/2 hour every 5 seconds
                            if (retry < 27)
                            {
                                retry++;
                                Log.Transaction("{0}: wait {1} seconds and try again", DateTime.Now, retry * 5);
                                System.Threading.Thread.Sleep(retry * 5 * 1000);
                                AddArtikelVariantenDefinition(artikel, retry);
                                return;
                            }
                        }
                        // Reached for any other error message, and when the not-found retries are
                        // used up.
                        Log.Warning("Error on adding variant definition for article {0} ({1}): {2}",
                            Shop, artikel.Name, artikel.WawiId, message);
                        
                    });
            }
            else
            {
                Log.Transaction("Artikel {0} has no Eigenschaften", artikel);
            }
        }

        /// <summary>
        /// Builds the request parameters: product_id from the article's ShopId, plus variant_1 to
        /// variant_5 from the names. A name equal to any value already in the dictionary is
        /// skipped, and its number is left unused. For example, ["Farbe","Farbe","Gr%c3%b6%c3%9fe"]
        /// gives variant_1 = "Farbe" and variant_3 = "Gr%c3%b6%c3%9fe", with no variant_2.
        /// </summary>
        private static Dictionary<string, object> BuildArtikelVariantenDefinition(Artikel artikel, string[] names)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["product_id"] = artikel.ShopId;
            for (int i = 0; i < Math.Min(names.Length, 5); i++)
            {
                if (!param.ContainsValue(names[i]))
                {
                    param[$"variant_{(i + 1)}"] = names[i];
                }
            }
            return param;
        }
        #endregion
        #region Article Picture

        /// <summary>
        /// Uploads the images of a batch for one article. Images that are already recorded by hash,
        /// or that the Wawi does not report, are skipped. Images beyond the remaining limit get an
        /// error, and each other image is uploaded by URL or marked as already uploaded.
        /// </summary>
        public override void AddArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBilder)
        {
            Log.Transaction("Adding ArtikelBild for Artikel {0}", artikel);

            // remove duplicate pictures

            List<string> hashInQueue = new List<string>();

            // Collects the hashes of images already recorded for this article. If reading fails,
            // the warning is logged and the list may be partial, so some duplicates may be sent
            // again.
            try
            {
                foreach (UArtikel uploadedImage in UArtikel.GetAllFromType(unicorn, Shop, artikel, new ArtikelBild()))
                {
                    if (TextUtils.HasContent(uploadedImage.HashArtikel) && !hashInQueue.Contains(uploadedImage.HashArtikel))
                    {
                       
                        ExceptionUtils.DoCatched(() => { hashInQueue.Add(uploadedImage.HashArtikel); });


                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            
            // Counts images accepted in this call; together with remainingAmountImages it decides
            // when the limit is reached.
            long amountImages = 0;

            long amountTotalImages = 0;

            // Only images stored as Uploaded count toward the limit; images still in progress or
            // in error do not reduce the remaining slots.
            amountTotalImages = UArtikel.Count<ArtikelBild>(unicorn, Shop, artikel, new StatusValue[] { StatusValue.Uploaded });

            // Can be zero or negative when the store already holds as many uploaded images as the
            // limit or more. In that case the first eligible image gets the limit error.
            long remainingAmountImages = MaxPicturesOnMarketplace - amountTotalImages;

            foreach (ResultTask<ArtikelBild> artikelBildAsync in artikelBilder)
            {
                var artikelBild = artikelBildAsync.Item;

                // Images the Wawi does not have are skipped without any callback and do not count
                // toward the limit.
                if (!JtlConnector.HasImage(wawi, Shop, artikel, artikelBild))
                    continue;

                // Check for duplicate
                if (TextUtils.HasContent(artikelBild.Hash) && hashInQueue.Contains(artikelBild.Hash))
                    continue;

                // The comparison uses the value before the increment. If two slots remain, the
                // first two eligible images pass (0 >= 2 and 1 >= 2 are false) and the third fails
                // (2 >= 2). The loop then stops, so later images in the batch get no callback at
                // all.
                if (amountImages++ >= remainingAmountImages)
                {
                    artikelBildAsync.OnError(ItemError.Artikel.Bilder.Max10PicturesAllowed.ToList());

                    break;
                }

                // Runs before AlreadyUploaded is read below. Exceptions are caught so that one
                // failed check does not stop the batch.
                ExceptionUtils.DoCatched(() => UArtikel.CheckAlreadyUploadedImages(unicorn, Shop, artikel), false);

                if (artikelBild.Url != null)
                {
                    // Null counts as not uploaded. An image marked as uploaded gets a placeholder
                    // ShopId instead of a request, and SetArtikelBild looks for that same string
                    // to skip its delete step.
                    if(artikelBild.AlreadyUploaded == null || artikelBild.AlreadyUploaded == false)
                    {
                        AddUrlImage(artikel, artikelBild);
                    } else
                    {
                        artikelBild.ShopId = "unknown but already uploaded";

                        UArtikel.Success(unicorn, Shop, artikel, artikelBild, string.Empty);
                    }
                        
                }
                else
                {
                    // An image without a URL is recorded as an error and no request is sent.
                    UArtikel.Error(unicorn, Shop, artikel, artikelBild
                        , new ItemError("Keine BildUrl vorhanden", true).ToList()
                        , false);
                }
            }
        }

        /// <summary>
        /// Sends one image by URL. The success callback stores the returned ImageId as the image's
        /// ShopId, and the error callback maps marketplace error codes to a local success or error
        /// record.
        /// </summary>
        private void AddUrlImage(Artikel artikel, ArtikelBild bild)
        {
            Log.Transaction("Adding Url ArtikelBild for Artikel {0}", artikel);

            var param = BuildImageParameters(artikel, bild);

            param["url"] = bild.Url;

            RequestJson("products/addProductImage", param
                , success =>
                {
                    // A missing ImageId is only logged; the null is still stored as ShopId and the
                    // image is recorded as a success.
                    if (success.ImageId == null) Log.Transaction("Rakuten returned no ImageId!", artikel);

                    bild.ShopId = success.ImageId;

                    UArtikel.Success(unicorn, Shop, artikel, bild, string.Empty);
                }
                , (error, message, parameter) => {
                    // `errorid` stays -1 when no code is read; otherwise it holds the last code
                    // other than 1130 seen in the loop, which is passed to MapError.
                    var done = false; // this is the error message if we found out the picture already exists. we report success.
                    var errorid = -1;

                    if (error.Errors != null)
                    {
                        try
                        {
                            foreach (RakutenError err in error.Errors)
                            {
                                // The first 1130 records success and stops scanning the remaining
                                // errors.
                                if (err.Code == 1130)
                                {
                                    UArtikel.Success(unicorn, Shop, artikel, bild, string.Empty);
                                    done = true;
                                    break;
                                }
                                else
                                {
                                    errorid = err.Code;
                                    // For 1120: if no local record is Uploaded or InProgress but
                                    // the marketplace still lists images, those images are deleted
                                    // there and all images of this type are scheduled for upload
                                    // again. Success and failure of each delete are ignored.
                                    if (err.Code == 1120)
                                    {
                                      
                                        // Code 1120 acts only when the store holds no Uploaded or
                                        // InProgress image record for this article.
                                        List<UArtikel> existingPictures = UArtikel.GetAllFromWawiId(unicorn, Shop, artikel, new ArtikelBild(),
                                            new StatusValue[] { StatusValue.Uploaded, StatusValue.InProgress });

                                        if (existingPictures == null || existingPictures.Count == 0)
                                        {
                                            // Images are deleted and rescheduled only when
                                            // GetArtikel returns an article with at least one
                                            // image.
                                            var rakArtikel = GetArtikel(artikel);
                                            if (rakArtikel != null && rakArtikel.ArtikelBilder != null && rakArtikel.ArtikelBilder.Count > 0)
                                            {
                                                foreach (var img in rakArtikel.ArtikelBilder)
                                                {
                                                    try
                                                    {
                                                        // Each delete is wrapped on its own, so one failing
                                                        // image does not stop the others. The empty
                                                        // callbacks mean the outcome is not checked.
                                                        DeleteArtikelBild(artikel, img,
                                                           delSuccess => { // do nothing, all good
                                                           },
                                                           delError => { // can't delete, all bad
                                                           });
                                                    }
                                                    catch (Exception delEx)
                                                    {
                                                        Log.Warning(delEx, Shop);
                                                    }
                                                }
                                                try
                                                {
                                                    // Marks all image records of this article for upload
                                                    // again, with the given text as the reason.
                                                    UArtikel.ReUploadAllOfType(unicorn, Shop, artikel, new ArtikelBild(), "ReScheduled add by RakutenConnector");
                                                }
                                                catch (Exception upEx)
                                                {
                                                    Log.Warning(upEx, Shop);
                                                }
                                            }
                                            
                                        }
                                    }                                                                    
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, Shop);
                        }
                    }

                    // When no 1130 was found, the image is recorded as an error even after the
                    // 1120 cleanup ran. Failures while writing that record are logged as warnings.
                    if (!done)
                    {
                        try
                        {
                            UArtikel.Error(unicorn, Shop, artikel, bild
                                     , new List<ItemError>() { MapError(string.Empty, message, errorid, null, null) }
                                    , false);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, Shop);
                        }
                    }
                   
                });
        }
        
        /// <summary>
        /// Replaces an image on the marketplace. If the image carries the placeholder ShopId, there
        /// is no real image id to delete, so it is added directly. Otherwise the add runs only
        /// inside the delete's success callback, and a failed delete goes straight to onError with
        /// no add.
        /// </summary>
        public override void SetArtikelBild(Artikel artikel, ArtikelBild artikelBild, System.Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
            Log.Transaction("Updating ArtikelBild for Artikel {0}", artikel);

            if (artikelBild.ShopId == "unknown but already uploaded")
            {
                AddArtikelBild(artikel, artikelBild, onSuccess, onError);
                return;
            }

            DeleteArtikelBild(artikel, artikelBild
                , s =>
                {
                    AddArtikelBild(artikel, artikelBild, onSuccess, onError);
                }, onError);
        }

        #endregion

        #region Image Helper Methods

        /// <summary>
        /// `default` is true only for a default image whose source is Global. A null description is
        /// sent as an empty comment after HTML stripping.
        /// </summary>
        private static Dictionary<string, object> BuildImageParameters(Artikel artikel, ArtikelBild artikelBild)
        {
            return new Dictionary<string, object>
            {
                {"product_id", artikel.ShopId}
                , {"default", artikelBild.DefaultImage && artikelBild.Source == ArtikelBildSource.Global}
                , {"auto_visible", artikelBild.AutoVisible}
                , {"comment", (artikelBild.Beschreibung ?? "").StripHtml() ?? ""}
            };
        }

        /// <summary>
        /// Deletes one image by its ShopId. On success the local record is removed and onSuccess
        /// gets null.
        /// </summary>
        public override void DeleteArtikelBild(Artikel artikel, ArtikelBild artikelBild, System.Action<string> onSuccess
            , Action<List<ItemError>> onError)
        {
            Log.Transaction("Deleting ArtikelBild for Artikel {0}", artikel);

            var param = new Dictionary<string, object>();
            param["image_id"] = artikelBild.ShopId;

            RequestJson("products/deleteProductImage", param
                , success =>
                    {
                        UArtikel.Delete(unicorn, Shop, artikel, artikelBild);

                        onSuccess(null);
                        
                    }
                  , (error, message, parameter) =>
                    {
                        
                        if (error.Errors != null)
                        {
                            foreach (RakutenError err in error.Errors)
                            {
                                // 2605 is reported as success but, unlike the success path, does
                                // not delete the local record.
                                if (err.Code == 2605) //bild bereits gelöscht
                                {
                                    onSuccess(null);
                                    return;
                                }
                            }
                        }
                        // Any other error, including a response without an Errors list, goes to
                        // onError.
                        onError(error.ToItemErrors(this));
                    });
        }

        /// <summary>
        /// Decodes escaped characters by a fixed chain of literal replacements, and returns an
        /// empty string when HasContent is false. Each pattern is replaced once, in order, so the
        /// output of one step is decoded further only by patterns that come later. For example,
        /// "&amp;amp;#252;" becomes "&amp;#252;" at the &amp;amp; step and then "ü" at the decimal
        /// step. "&amp;amp;auml;" becomes "&amp;auml;" but stays that way, because the named
        /// entities ran earlier.
        /// </summary>
        private string NormalizeUmlaute(string input)
        {
            string output = string.Empty;

            if (!TextUtils.HasContent(input))
            {
                return output;
            }

            // Named HTML entities come first.
            output = input.Replace("&Auml;", "Ä");
            output = output.Replace("&Ouml;", "Ö");
            output = output.Replace("&Uuml;", "Ü");
            output = output.Replace("&auml;", "ä");
            output = output.Replace("&ouml;", "ö");
            output = output.Replace("&uuml;", "ü");
            output = output.Replace("&szlig;", "ß");
            output = output.Replace("&euro;", "€");

            // & < >
            output = output.Replace("&amp;", "&");
            output = output.Replace("&lt;", "<");
            output = output.Replace("&gt;", ">");

            // apos
            output = output.Replace("&quot;", "\"");
            output = output.Replace("&apos;", "'");

            // weitere Merkwürdigkeiten
            output = output.Replace("&copy;", "©");
            output = output.Replace("&trade;", "™");
            output = output.Replace("&reg;", "®");

            // nbsp
            output = output.Replace("&nbsp;", " ");

            // Variante mit Ziffern
            output = output.Replace("&#196;", "Ä");
            output = output.Replace("&#214;", "Ö");
            output = output.Replace("&#220;", "Ü");
            output = output.Replace("&#228;", "ä");
            output = output.Replace("&#246;", "ö");
            output = output.Replace("&#252;", "ü");
            output = output.Replace("&#223;", "ß");
            output = output.Replace("&#7838;", "ẞ");
            output = output.Replace("&#8364;", "€");

            output = output.Replace("&#38;", "&");
            output = output.Replace("&#60;", "<");
            output = output.Replace("&#62;", ">");
            output = output.Replace("&#63;", "?");

            output = output.Replace("&#34;", "\"");
            output = output.Replace("&#39;", "'");

            output = output.Replace("&#169;", "©");
            output = output.Replace("&#8482;", "™");
            output = output.Replace("&#174;", "®");

            output = output.Replace("&#32;", " ");
            output = output.Replace("&#33;", "!");
            output = output.Replace("&#35;", "#");
            output = output.Replace("&#36;", "$");
            output = output.Replace("&#37;", "%");
            output = output.Replace("&#40;", "(");
            output = output.Replace("&#41;", ")");
            output = output.Replace("&#42;", "*");
            output = output.Replace("&#43;", "+");
            output = output.Replace("&#44;", ",");
            output = output.Replace("&#47;", "/");
            output = output.Replace("&#58;", ":");
            output = output.Replace("&#59;", ";");
            output = output.Replace("&#61;", "=");
            output = output.Replace("&#63;", "?");
            output = output.Replace("&#64;", "@");
            output = output.Replace("&#91;", "[");
            output = output.Replace("&#93;", "]");

            // Variante mit x
            output = output.Replace("&#xC4;", "Ä");
            output = output.Replace("&#xD6;", "Ö");
            output = output.Replace("&#xDC;", "Ü");
            output = output.Replace("&#xE4;", "ä");
            output = output.Replace("&#xF6;", "ö");
            output = output.Replace("&#xFC;", "ü");
            output = output.Replace("&#xDF;", "ß");
            output = output.Replace("&#x1E9E;", "ẞ");
            output = output.Replace("&#x20AC;", "€");

            output = output.Replace("&#x26;", "&");
            output = output.Replace("&#x3C;", "<");
            output = output.Replace("&#x3E;", ">");
            output = output.Replace("&#x3F;", "?");

            output = output.Replace("&#x22;", "\"");
            output = output.Replace("&#x27;", "'");

            output = output.Replace("&#xA9;", "©");
            output = output.Replace("&#x2122;", "™");
            output = output.Replace("&#xAE;", "®");

            output = output.Replace("&#x20;", " ");
            output = output.Replace("&#x21;", "!");
            output = output.Replace("&#x23;", "#");
            output = output.Replace("&#x24;", "$");
            output = output.Replace("&#x25;", "%");
            output = output.Replace("&#x28;", "(");
            output = output.Replace("&#x29;", ")");
            output = output.Replace("&#x2A;", "*");
            output = output.Replace("&#x2B;", "+");
            output = output.Replace("&#x2C;", ",");
            output = output.Replace("&#x2F;", "/");
            output = output.Replace("&#x3A;", ":");
            output = output.Replace("&#x3B;", ";");
            output = output.Replace("&#x3D;", "=");
            output = output.Replace("&#x3F;", "?");
            output = output.Replace("&#x40;", "@");
            output = output.Replace("&#x5B;", "[");
            output = output.Replace("&#x5D;", "]");


            // Unicode
            output = output.Replace("\\u00c4", "Ä");
            output = output.Replace("\\u00d6", "Ö");
            output = output.Replace("\\u00dc", "Ü");
            output = output.Replace("\\u00e4", "ä");
            output = output.Replace("\\u00f6", "ö");
            output = output.Replace("\\u00fc", "ü");
            output = output.Replace("\\u00df", "ß");
            output = output.Replace("\\u20ac", "€");

            output = output.Replace("\\u0026", "&");
            output = output.Replace("\\u003c", "<");
            output = output.Replace("\\u003e", ">");

            output = output.Replace("\\u0022", "\"");
            output = output.Replace("\\u0027", "'");

            output = output.Replace("\\u00a9", "©");
            output = output.Replace("\\u2122", "™");
            output = output.Replace("\\u00ae", "®");

            output = output.Replace("\\u0021", "!");
            output = output.Replace("\\u0023", "#");
            output = output.Replace("\\u0024", "$");
            output = output.Replace("\\u0025", "%");
            output = output.Replace("\\u0028", "(");
            output = output.Replace("\\u0029", ")");
            output = output.Replace("\\u002a", "*");
            output = output.Replace("\\u002b", "+");
            output = output.Replace("\\u002c", ",");
            output = output.Replace("\\u002f", "/");
            output = output.Replace("\\u003a", ":");
            output = output.Replace("\\u003b", ";");
            output = output.Replace("\\u003d", "=");
            output = output.Replace("\\u003f", "?");
            output = output.Replace("\\u0040", "@");
            output = output.Replace("\\u005b", "[");
            output = output.Replace("\\u005d", "]");

            output = output.Replace("\\u00C4", "Ä");
            output = output.Replace("\\u00D6", "Ö");
            output = output.Replace("\\u00DC", "Ü");
            output = output.Replace("\\u00E4", "ä");
            output = output.Replace("\\u00F6", "ö");
            output = output.Replace("\\u00FC", "ü");
            output = output.Replace("\\u00DF", "ß");
            output = output.Replace("\\u20AC", "€");

            output = output.Replace("\\u0026", "&");
            output = output.Replace("\\u003C", "<");
            output = output.Replace("\\u003E", ">");

            output = output.Replace("\\u0022", "\"");
            output = output.Replace("\\u0027", "'");

            output = output.Replace("\\u00A9", "©");
            output = output.Replace("\\u2122", "™");
            output = output.Replace("\\u00AE", "®");

            output = output.Replace("\\u002A", "*");
            output = output.Replace("\\u002B", "+");
            output = output.Replace("\\u002C", ",");
            output = output.Replace("\\u002F", "/");
            output = output.Replace("\\u003A", ":");
            output = output.Replace("\\u003B", ";");
            output = output.Replace("\\u003D", "=");
            output = output.Replace("\\u003F", "?");
            output = output.Replace("\\u005B", "[");
            output = output.Replace("\\u005D", "]");

            // URL-Kodiert
            output = output.Replace("%C3%84", "Ä");
            output = output.Replace("%C3%96", "Ö");
            output = output.Replace("%C3%9C", "Ü");
            output = output.Replace("%C3%A4", "ä");
            output = output.Replace("%C3%B6", "ö");
            output = output.Replace("%C3%BC", "ü");
            output = output.Replace("%C3%9F", "ß");
            output = output.Replace("%E1%BA%9E", "ẞ");
            output = output.Replace("%E2%82%AC", "€");

            output = output.Replace("%26", "&");
            output = output.Replace("%3C", "<");
            output = output.Replace("%3E", ">");

            output = output.Replace("%22", "\"");
            output = output.Replace("%27", "'");

            output = output.Replace("%C2%A9", "©");
            output = output.Replace("%E2%84%A2", "™");
            output = output.Replace("%C2%AE", "®");

            output = output.Replace("%20", " ");
            output = output.Replace("%21", "!");
            output = output.Replace("%23", "#");
            output = output.Replace("%24", "$");
            output = output.Replace("%25", "%");
            output = output.Replace("%28", "(");
            output = output.Replace("%29", ")");
            output = output.Replace("%2A", "*");
            output = output.Replace("%2B", "+");
            output = output.Replace("%2C", ",");
            output = output.Replace("%2F", "/");
            output = output.Replace("%3A", ":");
            output = output.Replace("%3B", ";");
            output = output.Replace("%3D", "=");
            output = output.Replace("%3F", "?");
            output = output.Replace("%40", "@");
            output = output.Replace("%5B", "[");
            output = output.Replace("%5D", "]");

            // The same percent sequences with lowercase hex digits. Codes that contain no letters,
            // such as "%26", were already handled in the uppercase block.
            output = output.Replace("%c3%84", "Ä");
            output = output.Replace("%c3%96", "Ö");
            output = output.Replace("%c3%9c", "Ü");
            output = output.Replace("%c3%a4", "ä");
            output = output.Replace("%c3%b6", "ö");
            output = output.Replace("%c3%bc", "ü");
            output = output.Replace("%c3%9f", "ß");
            output = output.Replace("%e1%ba%9e", "ẞ");
            output = output.Replace("%e2%82%ac", "€");

            output = output.Replace("%3c", "<");
            output = output.Replace("%3e", ">");

            output = output.Replace("%c2%a9", "©");
            output = output.Replace("%e2%84%a2", "™");
            output = output.Replace("%c2%ae", "®");

            output = output.Replace("%2a", "*");
            output = output.Replace("%2b", "+");
            output = output.Replace("%2c", ",");
            output = output.Replace("%2f", "/");
            output = output.Replace("%3a", ":");
            output = output.Replace("%3b", ";");
            output = output.Replace("%3d", "=");
            output = output.Replace("%3f", "?");
            output = output.Replace("%5b", "[");
            output = output.Replace("%5d", "]");

            return output;
        }

        #endregion
        #endregion

        

        
        #region Additional services (e.g. Polylang)
        /// <summary>
        /// Forwards to the five-argument AddVako overload, passing true as the last argument.
        /// </summary>
        public override void AddVako(Artikel artikel, VakoArtikel vakoArtikel, System.Action<string> onSuccess, System.Action<List<ItemError>> onError)
        {
            AddVako(artikel, vakoArtikel, onSuccess, onError, true);
        }

        #endregion
    }
}
