/*
 * Three layout choices; Produkte is 0 and the default value.
 */
namespace Draderel.Common.Enums
{
    public enum Layout
    {
        Produkte,
        ProduktKinder,
        NurBeschreibung
    }
}
