/*
 * Pairs a shop object with a 64-bit id; no behavior.
 */
using Draderel.Common.Database.Unicorn;
using System;

namespace Draderel.Common
{
    public class ShopId
    {
        public UShop Shop { get; set; }

        public Int64 Id { get; set; }
    }
}
