using Draderel.Common.Interface;

namespace Draderel.Common.Enums
{
    /// <summary>
    /// Values of Artikel.ArtikelType, taken from the order-position types: Intern is a free line
    /// that belongs to no stock article.
    /// </summary>
    public enum ArtikelTypes
    {
        Intern = BestellposType.Freiposition,
        Artikel = BestellposType.Artikel,
        Gutschein = BestellposType.Gutschein
    }
}
