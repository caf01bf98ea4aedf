/*
 * Turns an ArtikelBild into a MediaFile, choosing the media type from the leading bytes of Image.
 * A null Image gives unknown, and a non-null Image whose header matches no case stays JPG. Hash is
 * passed on only when HasContent is true, otherwise as null.
 */
using Draderel.Common.Upload;
using Draderel.Utils;

namespace Draderel.Common.Extension
{
    public static class ArtikelBildExtension
    {
        public static MediaFile ToFile(this ArtikelBild artikelBild)
        {
            var mediaFileType = MediaFileType.JPG;

            if (artikelBild.Image == null)
            {
                mediaFileType = MediaFileType.unknown;
            }
            else
            {
                // The first two bytes form a big-endian key, e.g. FF D8 gives 0xFF << 8 | 0xD8 =
                // 0xFFD8 and selects JPG. A non-null Image must therefore hold at least two bytes.
                int fileBytes = artikelBild.Image[0] << 8 | artikelBild.Image[1];
                switch (fileBytes)
                {
                    case 0xFFD8:
                        mediaFileType = MediaFileType.JPG;
                        break;
                    case 0x4749:
                        mediaFileType = MediaFileType.GIF;
                        break;
                    case 0x424D:
                        mediaFileType = MediaFileType.BMP;
                        break;
                    case 0x4949:
                    case 0x4d4D:
                        mediaFileType = MediaFileType.TIFF;
                        break;
                    case 0x8950:
                        // This case reads eight bytes and sets PNG only when both four-byte words
                        // match; otherwise the type stays JPG.
                        int fileBytesFour = artikelBild.Image[0] << 24 | artikelBild.Image[1] << 16 | artikelBild.Image[2] << 8 | artikelBild.Image[3];
                        uint fileBytesFourU = (uint) (artikelBild.Image[4] << 24 | artikelBild.Image[5] << 16 | artikelBild.Image[6] << 8 | artikelBild.Image[7]);

                        if (fileBytesFour == -1991225785 && fileBytesFourU == 218765834)
                            mediaFileType = MediaFileType.PNG;
                        break;
                }
            }

            return new MediaFile(mediaFileType, artikelBild.Image, (artikelBild.Hash.HasContent() ? artikelBild.Hash : null), artikelBild.WawiId, artikelBild.Size);
        }
    }
}
