using System;

namespace Draderel.Common.Interface
{
    /// <summary>
    /// Property whose value is free text. Pflicht marks a required entry.
    /// </summary>
    [Serializable]
    public class FreitextEigenschaft : EigenschaftBase
    {
        public string Wert { get; set; }
        public bool Pflicht { get; set; }
    }
}
