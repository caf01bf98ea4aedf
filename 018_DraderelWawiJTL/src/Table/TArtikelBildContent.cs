/*
 * Reads the pict bytes of tArtikelBild rows into ArtikelBild.Image, can re-encode them without
 * transparency, and orders lists of article images. The first LoadImageData selects the row whose
 * kArtikelBild equals WawiId, or passes images flagged FromEigenschaftWertPicT to
 * TEigenschaftWertPictContent.LoadImageData. The overload that takes a shop uses the Wawi version
 * to choose between that path and a two-step lookup through the platform image and tBild tables.
 * Both overloads return early when Image already holds bytes, or when upload mode is on and the
 * image has a URL, so a repeated call does not query again. SortImages orders a list it is given.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Maps tArtikelBild with only its key and pict columns registered, so a select here fetches
    /// the picture without the other columns that TArtikelBildFull maps.
    /// </summary>
    public sealed class TArtikelBildContent : WawiTable
    {
        public TArtikelBildContent()
         : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tArtikelBild";
            }
        }

        /// <summary>
        /// Raw stored image bytes of column pict; LoadImageData checks them with
        /// ImageUtils.IsValidImage before it uses them.
        /// </summary>
        public byte[] Pict
        {
            get
            {
                return (byte[])this[1];
            }
            set
            {
                this[1] = value;
            }
        }

        /// <summary>
        /// The indexes line up with the Columns enum values (ID = 0, Pict = 1) that the Where
        /// filters and the indexer use.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kArtikelBild");
            base.RegisterColumn(1, "pict");
        }

        /// <summary>
        /// A missing row leaves Image as it was and logs nothing, while a row with invalid bytes
        /// logs a warning and also leaves it. With removeTransparency, valid bytes are decoded,
        /// passed through ImageUtils.RemoveTransparency and re-encoded. The result replaces Image
        /// only if it is itself a valid image.
        /// </summary>
        public static void LoadImageData(DatabaseConnector wawi, ArtikelBild artikelBild, bool marketplaceUseImageUpload = false, bool removeTransparency = true)
        {
            // An InvalidOperationException from the query or from the delegated loader is caught
            // by the empty catch at the end of this method. The method then ends without a log
            // entry, and other exception types reach the caller.
            try
            {
                // With upload mode on and a non-empty Url, the method returns before any database
                // read and leaves Image as it was.
                if (marketplaceUseImageUpload && TextUtils.HasContent(artikelBild.Url, false))
                {
                    return;
                }
                // Bytes that are already present are kept, which turns a second call for the same
                // image into a no-op.
                if (artikelBild.Image != null && artikelBild.Image.Length != 0)
                {
                    return;
                }

                // Images flagged FromEigenschaftWertPicT are read from tEigenschaftWertPict by
                // that table's loader, which repeats the same skip checks and the same
                // transparency handling.
                if (artikelBild.FromEigenschaftWertPicT)
                {
                    TEigenschaftWertPictContent.LoadImageData(wawi, artikelBild, marketplaceUseImageUpload, removeTransparency);
                }
                else
                {
                    // WawiId is compared with kArtikelBild, and ExecuteFirst yields the matching
                    // row or null.
                    TArtikelBildContent image = wawi.Select<TArtikelBildContent>()
                        .Where(TArtikelBildContent.Columns.ID, artikelBild.WawiId)
                        .ExecuteFirst();

                    if (image != null)
                    {
                        if (ImageUtils.IsValidImage(image.Pict))
                        {
                            artikelBild.Image = image.Pict;
                            // The original bytes stay in Image until a re-encoded version passes
                            // IsValidImage, so a failure anywhere in this block keeps the stored
                            // picture.
                            if (removeTransparency && artikelBild.Image != null && artikelBild.Image.Length != 0)
                            {
                                try
                                {
                                    Image oldBild = ImageUtils.ByteArrayToImage(artikelBild.Image);
                                    Image newBild = ImageUtils.RemoveTransparency(oldBild);
                                    if (newBild != null)
                                    {
                                        byte[] newImageBytes = ImageUtils.ImageToByteArray(newBild);
                                        if (ImageUtils.IsValidImage(newImageBytes))
                                        {
                                            artikelBild.Image = newImageBytes;
                                        }
                                        else
                                        {
                                            Log.Warning("Image was corrupt after removing transparency (Image.WawiId: {0})", new object[]
                                            {
                                        artikelBild.WawiId
                                            });
                                        }
                                        ExceptionUtils.DoCatched(delegate
                                        {
                                            newImageBytes = null;
                                        }, false, Log.LogLevel.Verbose);
                                    }
                                    // Each cleanup step runs through ExceptionUtils.DoCatched at
                                    // Verbose level, so a failed Dispose of one image does not
                                    // stop the other from being disposed or end the method.
                                    ExceptionUtils.DoCatched(delegate
                                    {
                                        oldBild.Dispose();
                                    }, false, Log.LogLevel.Verbose);
                                    ExceptionUtils.DoCatched(delegate
                                    {
                                        oldBild = null;
                                    }, false, Log.LogLevel.Verbose);
                                    if (newBild != null)
                                    {
                                        ExceptionUtils.DoCatched(delegate
                                        {
                                            newBild.Dispose();
                                        }, false, Log.LogLevel.Verbose);
                                    }
                                    if (newBild != null)
                                    {
                                        ExceptionUtils.DoCatched(delegate
                                        {
                                            newBild = null;
                                        }, false, Log.LogLevel.Verbose);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions from decoding, transparency removal or
                                    // re-encoding are only logged. Image then still holds the
                                    // original bytes, because the new bytes are assigned only
                                    // after every call that can throw here.
                                    Log.Warning(ex);
                                }
                            }
                        }
                        else
                        {
                            // Invalid stored bytes leave Image null or empty, as it was before the
                            // query.
                            Log.Warning("Loaded image was corrupt (Image.WawiId: {0})", new object[]
                            {
                        artikelBild.WawiId
                            });
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Loads the bytes of an image for the shop's Wawi: below JtlConnector.MinVersion from
        /// tArtikelBild as above, otherwise from the tBild row of the platform image whose id is
        /// WawiId. The skip rules and the transparency removal are the same.
        /// </summary>
        public static void LoadImageData(DatabaseConnector wawi, UShop shop, ArtikelBild artikelBild, bool marketplaceUseImageUpload = false, bool removeTransparency = true)
        {
            // The version is read on every call, before the skip checks, and the older path's
            // outcome is final.
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                LoadImageData(wawi, artikelBild, marketplaceUseImageUpload, removeTransparency);
                return;
            }
            if ((marketplaceUseImageUpload && TextUtils.HasContent(artikelBild.Url, false)) || (artikelBild.Image != null && artikelBild.Image.Length != 0))
            {
                return;
            }
            // The first query takes the platform image row whose Id equals WawiId and yields a
            // Bild key, which then selects the tBild content row. A missing platform row skips the
            // second query.
            var plattformBild = wawi.Select<NewTable.TArtikelbildPlattform>().Where(NewTable.TArtikelbildPlattform.Columns.Id, artikelBild.WawiId).ExecuteFirst();
            var bild = plattformBild == null ? null : wawi.Select<NewTable.TBildContent>().Where(NewTable.TBildContent.Columns.Id, plattformBild.Bild).ExecuteFirst();
            // Unlike the tArtikelBild path, a missing row here is logged with the same "corrupt"
            // message as invalid bytes.
            if (bild == null || !ImageUtils.IsValidImage(bild.Bild))
            {
                Log.Warning("Loaded image was corrupt (Image.WawiId: {0})", artikelBild.WawiId);
                return;
            }
            artikelBild.Image = bild.Bild;
            if (removeTransparency)
            {
                // DoCatched at Warning level logs any exception from decoding or re-encoding, and
                // the using blocks dispose both images even then. Because using accepts null, a
                // null result from RemoveTransparency leaves Image unchanged. Re-encoded bytes
                // that fail IsValidImage are dropped without a log entry.
                ExceptionUtils.DoCatched(delegate
                {
                    using (Image oldBild = ImageUtils.ByteArrayToImage(artikelBild.Image))
                    using (Image newBild = ImageUtils.RemoveTransparency(oldBild))
                    {
                        var newImageBytes = newBild == null ? null : ImageUtils.ImageToByteArray(newBild);
                        if (newImageBytes != null && ImageUtils.IsValidImage(newImageBytes))
                        {
                            artikelBild.Image = newImageBytes;
                        }
                    }
                }, false, Log.LogLevel.Warning);
            }
        }

        /// <summary>
        /// Puts the images of an article in their Wawi order (Sort), then lets
        /// ArtikelBild.SortBy order parent and variant images as the shop setting
        /// VarkombiBildReihenfolge says and drop repeated ones.
        /// </summary>
        public static List<ArtikelBild> SortImages(DatabaseConnector wawi, UShop shop, ShopSettings shopSettings, List<ArtikelBild> bilder, ArtikelBase artikel)
        {
            // Null and empty lists are returned as the same reference, not as a copy.
            if (bilder == null || bilder.Count == 0)
            {
                return bilder;
            }
            // OrderBy is a stable sort, so images with equal Sort keep their input order, and
            // ToList makes a new list.
            var sorted = bilder.OrderBy(b => b.Sort).ToList();
            // Without shop settings, only the Sort order is applied.
            return shopSettings == null ? sorted : ArtikelBild.SortBy(sorted, shopSettings.VarkombiBildReihenfolge);
        }

        /// <summary>
        /// The member values are the column indexes registered above.
        /// </summary>
        public enum Columns
        {
            ID,
            Pict
        }
    }
}
