/*
 * Image types JPG to TIFF (0 to 4), text types CSV to HTML (5 to 8), then unknown (9).
 */
namespace Draderel.Common.Upload
{   
    public enum MediaFileType
    {
        //Bilder
        JPG = 0, // mark as default
        PNG,
        GIF,
        BMP,
        TIFF,
        //Textdokumente
        CSV,
        TXT,
        XML,
        HTML,
        unknown,
    };
}
