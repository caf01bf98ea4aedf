/*
 * Serializable mapping object that holds one article attribute: a single title and value,
 * per-language titles and values, and a tab number.
 */
using Draderel.Common.Interface;

namespace Draderel.Common
{
    using System.Collections.Generic;

    [System.Serializable]
    public class ArtikelAttribut : MappingObject
    {
        public string Titel { get; set; }
        public string Wert { get; set; }
        public Dictionary<Sprache, string> Werte { get; set; }
        public Dictionary<Sprache, string> Titels { get; set; }
        public int Tab { get; set; }
    }
}
