/*
 * Resizes the image bytes held in an ArtikelBild, either once to a given longest side in pixels or
 * step by step toward a target byte length. resizeByDataSize compares the current length with the
 * target and hands off to a shrinking or a growing loop. Each loop step, like resizeByPixel, calls
 * CreateNewImage, which decodes the bytes, scales both sides through ResizeImage and re-encodes
 * them as JPEG. The ArtikelBild given to the constructor is changed in place, its Size follows
 * each new byte length, and the same object is returned.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Draderel.Common
{
    public class ImageResizer
    {
        #region Definition
        /// <summary>
        /// Longest side in pixels for resizeByPixel, target byte length for resizeByDataSize.
        /// </summary>
        private int size;
        private ArtikelBild artikelBild = new ArtikelBild();
        #endregion

        #region Initialization
        public ImageResizer(ArtikelBild artikelBild, int newSize)
        {
            this.artikelBild = artikelBild;
            this.size = newSize;
        }
        #endregion

        #region Methods
        /// <summary>
        /// A null Image, or a length equal to the target, returns the object untouched; otherwise
        /// the side of the target it lies on picks the loop, e.g. 250000 bytes against a target of
        /// 100000 shrinks.
        /// </summary>
        public ArtikelBild resizeByDataSize()
        {
            if (this.artikelBild.Image == null)
            {
                return artikelBild;
            }

            double MaxDataSize = Convert.ToDouble(this.size);
            double ImageSize = Convert.ToDouble(this.artikelBild.Image.Length);

            if (ImageSize > MaxDataSize)
            {
                return minimizeByDataSize(MaxDataSize, ImageSize);
            }
            else
            {
                if (ImageSize < MaxDataSize)
                {
                    return maximizeByDataSize(MaxDataSize, ImageSize);
                }
                else
                {
                    return artikelBild;
                }
            }
        }

        public ArtikelBild resizeByPixel()
        {
            this.artikelBild.Image = CreateNewImage(artikelBild.Image, size);
            this.artikelBild.Size = Convert.ToInt64(this.artikelBild.Image.Length);
            return this.artikelBild;
        }

        private ArtikelBild minimizeByDataSize(double dataSize, double imagesize)
        {
            try
            {
                // Each pass divides the longer side by the byte ratio: 250000 bytes against 100000
                // gives x = 2.5, so a 2000x1500 image is redrawn with its width at 800. The pass
                // repeats on the new bytes until their length is at most the target.
                while (imagesize > dataSize)
                {
                    double x = imagesize / dataSize;
                    MemoryStream memoryStream = new MemoryStream();
                    memoryStream.Write(artikelBild.Image, 0, artikelBild.Image.Length);
                    Bitmap Image = new Bitmap(memoryStream);

                    int reduceValue;
                    if (Image.Height > Image.Width)
                    {
                        reduceValue = Convert.ToInt32((Image.Height / x));
                    }
                    else
                    {
                        reduceValue = Convert.ToInt32((Image.Width / x));
                    }
                    // A ratio larger than the longer side rounds to 0 here, and the loop stops
                    // instead of asking for a zero-pixel side.
                    if (reduceValue > 0)
                    {
                        this.artikelBild.Image = CreateNewImage(artikelBild.Image, reduceValue);
                        imagesize = Convert.ToDouble(this.artikelBild.Image.Length);
                        this.artikelBild.Size = Convert.ToInt64(imagesize);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch
            {

            }
            // Also reached after a swallowed exception, e.g. bytes that Bitmap cannot decode, so
            // the caller gets the last image that was encoded successfully.
            return artikelBild;
        }

        private ArtikelBild maximizeByDataSize(double dataSize, double imagesize)
        {
            try
            {
                while (imagesize < dataSize)
                {
                    // Here x is below 1, so dividing by it enlarges: 50000 bytes against 100000
                    // gives x = 0.5, and an 800-pixel side becomes 1600. The loop runs until the
                    // new length reaches or passes the target.
                    double x = imagesize / dataSize;
                    MemoryStream memoryStream = new MemoryStream();
                    memoryStream.Write(artikelBild.Image, 0, artikelBild.Image.Length);
                    Bitmap Image = new Bitmap(memoryStream);

                    int reduceValue;
                    if (Image.Height > Image.Width)
                    {
                        reduceValue = Convert.ToInt32((Image.Height / x));
                    }
                    else
                    {
                        reduceValue = Convert.ToInt32((Image.Width / x));
                    }
                    if (reduceValue > 0)
                    {
                        this.artikelBild.Image = CreateNewImage(artikelBild.Image, reduceValue);
                        imagesize = Convert.ToDouble(this.artikelBild.Image.Length);
                        this.artikelBild.Size = Convert.ToInt64(imagesize);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch
            {

            }
            return artikelBild;
        }

        /// <summary>
        /// passes image that needs to be resized, and the largest side size
        /// returns the resized image as jpeg bytes
        /// </summary>
        static byte[] CreateNewImage(byte[] passedImage, int largestSide)
        {
            byte[] returnImage;
            using (var ms = new MemoryStream())
            {
                using (var outStream = new MemoryStream())
                {
                    ms.Write(passedImage, 0, passedImage.Length);
                    Bitmap image = new Bitmap(ms);

                    int newheight, newwidth;
                    // The longer side gets largestSide and the other keeps the aspect ratio,
                    // truncated: 3000x2000 with 1500 gives 1500x1000. A square image takes the
                    // width branch.
                    if (image.Height > image.Width)
                    {
                        newheight = largestSide;
                        newwidth = (int)((largestSide / (double)image.Height) * image.Width);
                        

                    }
                    else
                    {
                        newwidth = largestSide;
                        newheight = (int)((largestSide / (double)image.Width) * image.Height);
                    }

                    ResizeImage(image, newwidth, newheight).Save(outStream, ImageFormat.Jpeg);
                    returnImage = outStream.ToArray();
                }

            }
            return returnImage;
        }

        /// <summary>
        /// Draws the whole source onto a new bitmap of exactly width by height, so any stretching
        /// follows the sizes passed in; default Graphics settings apply.
        /// </summary>
        static Bitmap ResizeImage(Bitmap image, int width, int height)
        {
            var resultImage = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(resultImage))
            {
                graphics.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(0,0,image.Width,image.Height), GraphicsUnit.Pixel);
            }

            return resultImage;
        }
        #endregion
    }

}
