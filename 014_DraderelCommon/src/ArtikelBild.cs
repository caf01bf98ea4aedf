/*
 * Image record for an article that carries a URL or raw bytes, a content hash, display flags, a
 * source and a sort value. The record also supplies a placeholder image and a SortBy step, which
 * drops images with no usable reference, orders parent and child images by a shop setting, and
 * skips images whose hash already appeared. Raw bytes, the hash and the timestamps are excluded
 * from JSON output.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common
{
    [System.Serializable]
    public class ArtikelBild : MappingObject
    {
        [JsonIgnore]
        public DateTime TimeStamp { get; set; }
        public string Url { get; set; }
        [JsonIgnore]
        public byte[] Image { get; set; }

        public bool DefaultImage { get; set; }

        public bool AutoVisible { get; set; }

        public string Beschreibung { get; set; }

        public bool FromEigenschaftWertPicT { get; set; }

        [JsonIgnore]
        public string Hash { get; set; }

        [JsonIgnore]
        public DateTime? LastCheck { get; set; }

        [JsonIgnore]
        public DateTime? LastChange { get; set; }

        public long Size { get; set; }

        public ArtikelBildSource Source { get; set; }

        public int Sort { get; set; }
        
        /// <summary>
        /// Returns a new placeholder instance on each call, flagged as default and auto-visible.
        /// </summary>
        public static ArtikelBild CreateDummyImage()
        {
            return new ArtikelBild()
            {
                WawiId = -99,
                Beschreibung = Constants.DummyImage,
                Url = @"http://support.vendor.example/gfx/no_picture.png",
                DefaultImage = true,
                AutoVisible = true,
                Size = 190
            };
        }

        public static List<ArtikelBild> SortBy(List<ArtikelBild> bilder, ShopSettings.VarkombiBildReihenfolgeEnum reihenfolge)
        {
            List<ArtikelBild> result = new List<ArtikelBild>();

            try
            {
                List<ArtikelBild> vaterBilder = new List<ArtikelBild>();
                List<ArtikelBild> kinderBilder = new List<ArtikelBild>();

                foreach (var bild in bilder)
                {
                    try
                    {
                        // An image is kept only if it has a positive WawiId, URL content or raw
                        // bytes. An exception while checking one image is logged and only that
                        // image is skipped.
                        if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
                        {
                            // Images from the Artikel source count as parent images; every other
                            // source goes to the child list.
                            if (bild.Source == ArtikelBildSource.Artikel)
                            {
                                ExceptionUtils.DoCatched(() => vaterBilder.Add(bild), false, Log.LogLevel.Warning);
                            }
                            else
                            {
                                ExceptionUtils.DoCatched(() => kinderBilder.Add(bild), false, Log.LogLevel.Warning);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }


                var hashes = new List<string>();

                // KindVater puts child images before parent images; any other setting puts parents
                // first.
                if (reihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
                {
                    foreach (var childBild in kinderBilder)
                    {
                        // An image is dropped only when it has a hash that was already added;
                        // images without a hash are always kept. Example: with a child and a
                        // parent that both have hash "h1", KindVater keeps the child and drops the
                        // parent, and the other order does the reverse.
                        if ((childBild.Hash.HasContent() && hashes.Contains(childBild.Hash)) == false)
                        {
                            result.Add(childBild);
                            if (childBild.Hash.HasContent())
                            {
                                hashes.Add(childBild.Hash);
                            }
                        }
                    }
                    foreach (var mainBild in vaterBilder)
                    {
                        if ((mainBild.Hash.HasContent() && hashes.Contains(mainBild.Hash)) == false)
                        {
                            result.Add(mainBild);
                            if (mainBild.Hash.HasContent())
                            {
                                hashes.Add(mainBild.Hash);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var vaterBild in vaterBilder)
                    {
                        if ((vaterBild.Hash.HasContent() && hashes.Contains(vaterBild.Hash)) == false)
                        {
                            result.Add(vaterBild);
                            if (vaterBild.Hash.HasContent())
                            {
                                hashes.Add(vaterBild.Hash);
                            }
                        }
                    }
                    foreach (var kind in kinderBilder)
                    {
                        if ((kind.Hash.HasContent() && hashes.Contains(kind.Hash)) == false)
                        {
                            result.Add(kind);
                            if (kind.Hash.HasContent())
                            {
                                hashes.Add(kind.Hash);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
                // On any failure outside the per-image handling, the input list is returned as
                // given, without filtering or reordering.
                return bilder;
            }
            return result;
        }

        public long ArtikelWawiId { get; set; }
        public bool? AlreadyUploaded { get; set; }
    }
}
