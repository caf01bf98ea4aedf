/*
 * A single licence error value, NotValid, which is also the default 0.
 */
namespace Draderel.Common.Exceptions
{
    public enum LicenceError
    {
        NotValid,
    }
}
