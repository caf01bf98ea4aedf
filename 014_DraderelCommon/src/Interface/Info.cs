/*
 * Selects Id, Name or Both; Id is 0 and the default.
 */
namespace Draderel.Common.Interface
{
    public enum Info
    {
        Id,
        Name,
        Both
    }
}
