/*
 * Holds one media file's type and bytes with an optional hash, id and size; when no hash was
 * supplied, it is computed from the bytes on first read.
 */
using Draderel.Utils;

namespace Draderel.Common.Upload
{
    public class MediaFile
    {
        public MediaFileType Type { get; private set; }

        public byte[] Content { get; private set; }

        private string hash { get; set; }

        public string Hash
        {
            get
            {
                // A null or empty stored hash triggers the computation, and the result is cached
                // for later reads.
                if (!hash.HasContent())
                {
                    hash = MediaUploadTask.GetFileHash(Content);
                }
                return hash;
            }

            private set { hash = value; }
        }

        public string Extension => "." + Type.ToString().ToLower();

        public long WawiId { get; set; }

        public long Size { get; set; }

        public MediaFile(MediaFileType type, byte[] content, string hash = null, long wawiId = 0, long size = 0)
        {
            Type = type;
            Content = content;
            if (hash.HasContent())
            {
                Hash = hash;
            }
            // Values of zero or below are ignored, which leaves the default of 0.
            if (wawiId > 0)
            {
                WawiId = wawiId;
            }
            if (size > 0)
            {
                Size = size;
            }
        }
    }
}
