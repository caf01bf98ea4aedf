/*
 * Names three licence kinds; Trial is 0 and so the default value.
 */
namespace Draderel.Licence
{
    public enum LicenceType
    {
        Trial,
        Startup,
        Full
    }
}
