/*
 * Serializable mapping object that pairs an article link's name with its URL.
 */
namespace Draderel.Common
{
    using System;
    using Interface;

    [Serializable]
    public class ArtikelLink : MappingObject
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
