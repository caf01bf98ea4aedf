/*
 * Holds, for one UploadType fixed at construction, a map from each article's ResultTask to its
 * media upload task.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Interface;
using Draderel.Common.Upload;

namespace Draderel.Marketplace
{
    public class UploadMap
    {
        public Dictionary<ResultTask<Artikel>, MediaUploadTask> Uploads { get; private set; }
        public UploadType Type { get; private set; }


        public UploadMap(UploadType type)
        {
            Type = type;
            Uploads = new Dictionary<ResultTask<Artikel>, MediaUploadTask>();
        }
    }
}
