/*
 * Converts System.Drawing images to and from byte arrays, flattens GIF, PNG or TIFF images onto a
 * white background as JPEG, and checks whether bytes decode as an image.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Draderel.Utils;

namespace Draderel.Utils
{
    public static class ImageUtils
    {
        public static byte[] ImageToByteArray(Image imageIn)
        {
            if (imageIn == null) return null;
            byte[] byteArray = null;

            // Saves in the image's own RawFormat, and any failure while saving returns null
            // instead of throwing.
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    Image workImage = imageIn;
                    workImage.Save(ms, workImage.RawFormat);
                    byteArray = ms.ToArray();
                    workImage = null;
                    ms.Dispose();
                }
            }
            catch { }

            return byteArray;
        }

        public static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            Image image = null;
            // the stream must stay open for the lifetime of the image
            var ms = new MemoryStream(byteArrayIn);
            image = Image.FromStream(ms);
            return image;
        }

        /// <summary>
        /// Only GIF, PNG and TIFF sources are converted. Any other format returns null, so callers
        /// must keep the original image in that case.
        /// </summary>
        public static Image RemoveTransparency(Image image)
        {
            // jpeg does not support transparency
            if (System.Drawing.Imaging.ImageFormat.Gif.Equals(image.RawFormat) || System.Drawing.Imaging.ImageFormat.Png.Equals(image.RawFormat) || System.Drawing.Imaging.ImageFormat.Tiff.Equals(image.RawFormat))
            {
                // init image stream
                System.IO.MemoryStream stream = new System.IO.MemoryStream();

                // init new bitmap
                using (Bitmap bitmap = new Bitmap(image.Width, image.Height))
                {
                    // set dpi
                    bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);

                    // set background to white
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        // set background to white
                        graphics.Clear(System.Drawing.Color.White);
                        // Drawn at the origin without scaling onto a white canvas of the same
                        // pixel size and resolution, so transparent pixels come out white before
                        // the JPEG save.
                        graphics.DrawImageUnscaled(image, 0, 0);
                    }

                    // save
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                // return
                return System.Drawing.Image.FromStream(stream);
            }

            return null;
        }

        public static bool IsValidImage(byte[] bytes)
        {
            // Null bytes make the MemoryStream constructor throw ArgumentNullException, which is
            // an ArgumentException, so they yield false. An exception of any other type is ignored
            // and yields true.
            try
            {
                using (var ms = new MemoryStream(bytes))
                {
                    Image img = Image.FromStream(ms);
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (Exception) { }
            return true;
        }
    }
}
