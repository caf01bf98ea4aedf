using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL
{
    /// <summary>
    /// Position types of an order line, with the numbers of BestellposType: an article line or a
    /// free line without an article.
    /// </summary>
    public enum BestellPosType
    {
        Freiposition = BestellposType.Freiposition,
        Normal = BestellposType.Artikel
    }
}
