/*
 * Two token kinds: AccessToken (0, the default) and RefreshToken (1).
 */
namespace Draderel.Common
{
    public enum WishTokenType
    {
        AccessToken,
        RefreshToken,
    }
}
