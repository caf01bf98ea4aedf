/*
 * Two web API error kinds; Unknown is 0 and the default.
 */
namespace Draderel.Common.Exceptions.Web
{
    public enum ApiError
    {
        Unknown,
        ApiDown
    }
}
