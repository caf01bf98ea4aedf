using System;
using System.Drawing;
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Article image bytes only, from the same table as TArtikelBildFull.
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
            base.RegisterColumn(0, "kArtikelBild");
            base.RegisterColumn(1, "pict");
        }

        /// <summary>
        /// Same skip rules as the property image loader. Images from property values are delegated
        /// there, and others are read from tArtikelBild by WawiId.
        /// </summary>
        public static void LoadImageData(DatabaseConnector wawi, ArtikelBild artikelBild, bool marketplaceUseImageUpload = false, bool removeTransparency = true)
        {
            try
            {
                if (marketplaceUseImageUpload && TextUtils.HasContent(artikelBild.Url, false))
                {
                    return;
                }
                if (artikelBild.Image != null && artikelBild.Image.Length != 0)
                {
                    return;
                }

                // The flag picks the source table. Using the wrong table would load bytes for an
                // unrelated id.
                if (artikelBild.FromEigenschaftWertPicT)
                {
                    TEigenschaftWertPictContent.LoadImageData(wawi, artikelBild, marketplaceUseImageUpload, removeTransparency);
                }
                else
                {
                    TArtikelBildContent image = wawi.Select<TArtikelBildContent>()
                        .Where(TArtikelBildContent.Columns.ID, artikelBild.WawiId)
                        .ExecuteFirst();

                    if (image != null)
                    {
                        if (ImageUtils.IsValidImage(image.Pict))
                        {
                            artikelBild.Image = image.Pict;
                            // The valid original is already assigned, so a failed conversion keeps
                            // it.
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
                                    // The cleanup steps are wrapped one by one, so a Dispose error
                                    // cannot skip the others.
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
                                    Log.Warning(ex);
                                }
                            }
                        }
                        else
                        {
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

        public enum Columns
        {
            ID,
            Pict
        }
    }
}
