/*
 * Three visibility states; Angezeigt is 0 and the default value.
 */
namespace Draderel.Common.Enums
{
    public enum Sichtbarkeit
    {
        Angezeigt,
        Ausgeblendet,
        Deaktiviert
    }
}
