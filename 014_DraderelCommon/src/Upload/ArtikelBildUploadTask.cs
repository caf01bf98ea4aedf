/*
 * Wraps an article image as a media upload: the image is turned into a file, a successful upload
 * writes the returned URL back onto it, and a failure is logged.
 */
using Draderel.Common.Extension;
using Draderel.Common.Logging;

namespace Draderel.Common.Upload
{
    public class ArtikelBildUploadTask : MediaUploadTask
    {
        public ArtikelBildUploadTask(ArtikelBild artikelBild, string user)
            : base(
                artikelBild.ToFile(),
                user,
                url => { artikelBild.Url = url; },
                e =>
                {
                    Log.Error("Could not upload image");
                    Log.Error(e);
                })
        {
        }
    }
}
