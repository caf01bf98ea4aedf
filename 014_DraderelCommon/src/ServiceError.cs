/*
 * Four service error-control levels, Ignore 0 through Critical 3.
 */
namespace Draderel.Common
{
    public enum ServiceError
    {
        Ignore = 0x00000000,
        Normal = 0x00000001,
        Severe = 0x00000002,
        Critical = 0x00000003
    }
}
