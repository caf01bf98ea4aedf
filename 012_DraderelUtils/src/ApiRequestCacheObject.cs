/*
 * Holds an ApiRequest.ApiResponse together with a Hash string and a LifeTime DateTime.
 */
using System;
using Draderel.Utils;

namespace Draderel.Utils
{
    public class ApiRequestCacheObject
    {
        public DateTime LifeTime { get; set; }
        public string Hash { get; set; }
        public ApiRequest.ApiResponse ApiResponse { get; set; }
    }

}
