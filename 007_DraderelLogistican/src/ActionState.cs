/*
 * Three-state outcome of an action: waiting, success or failure.
 */
namespace Draderel.Logistican
{
    public enum ActionState
    {
        Wait,
        Success,
        Fail
    }
}
