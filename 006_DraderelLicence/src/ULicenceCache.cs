/*
 * Holds a ULicence paired with a DateTime; both are freely settable auto-properties.
 */
using System;
using Draderel.Common.Database.Licence;

namespace Draderel.Licence
{
    public class ULicenceCache
    {
        public DateTime LifeTime { get; set; }
        public ULicence ULicence { get; set; }
    }
}
