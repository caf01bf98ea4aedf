/*
 * Three gender values; Neutral is 0 and so the default.
 */
namespace Draderel.Common.Enums
{
    public enum Geschlecht
    {
        Neutral,
        Männlich,
        Weiblich,
    }
}
