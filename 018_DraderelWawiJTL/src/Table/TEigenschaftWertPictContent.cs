/*
 * Loads image bytes from the pict column of tEigenschaftWertPict into an ArtikelBild, and
 * TArtikelBildContent.LoadImageData calls it when FromEigenschaftWertPicT is set. The row is
 * selected by kEigenschaftWertPict equal to WawiId, but only when the image has no bytes yet and
 * is not skipped for upload mode with a URL. Valid bytes are stored and, if asked, re-encoded
 * without transparency. The re-encoded bytes replace the stored ones only when they form a valid
 * image.
 */
using System;
using System.Drawing;
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Only the key and pict columns are registered, so a select fetches just the picture.
    /// </summary>
    public sealed class TEigenschaftWertPictContent : WawiTable
    {
        public TEigenschaftWertPictContent()
         : base(typeof(TEigenschaftWertPictContent.Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tEigenschaftWertPict";
            }
        }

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

        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kEigenschaftWertPict");
            base.RegisterColumn(1, "pict");
        }

        /// <summary>
        /// The query has no catch of its own, so its exceptions reach the caller. When
        /// TArtikelBildContent.LoadImageData is the caller, its catch absorbs an
        /// InvalidOperationException.
        /// </summary>
        public static void LoadImageData(DatabaseConnector wawi, ArtikelBild artikelBild, bool marketplaceUseImageUpload = false, bool removeTransparency = true)
        {
            // Upload mode with a URL, and bytes that are already loaded, both return before the
            // query, so repeated calls do not read the table again.
            if (marketplaceUseImageUpload && TextUtils.HasContent(artikelBild.Url, false))
            {
                return;
            }
            if (artikelBild.Image != null && artikelBild.Image.Length != 0)
            {
                return;
            }

            var image = wawi.Select<TEigenschaftWertPictContent>()
                .Where(TEigenschaftWertPictContent.Columns.ID, artikelBild.WawiId)
                .ExecuteFirst();

            // With no row, nothing is logged and Image stays as it was.
            if (image != null)
            {
                if (ImageUtils.IsValidImage(image.Pict))
                {
                    artikelBild.Image = image.Pict;
                    // The original bytes remain in Image until the re-encoded ones pass
                    // IsValidImage.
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
                            // Cleanup runs through DoCatched at Verbose level, so a failed Dispose
                            // of one image does not skip disposing the other.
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
                            // Exceptions from decoding or re-encoding are logged as warnings and
                            // swallowed. Image keeps the original bytes because the new ones are
                            // assigned only after the calls that can throw.
                            Log.Warning(ex);
                        }
                    }
                }
                else
                {
                    // Invalid stored bytes leave Image null or empty, as it was before the query.
                    Log.Warning("Loaded image was corrupt (Image.WawiId: {0})", new object[]
                    {
                    artikelBild.WawiId
                    });
                }
            }
        }

        public enum Columns
        {
            ID,
            Pict
        }
    }
}
