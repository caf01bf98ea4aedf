/*
 * Control codes 1 to 10 (0x1 to 0xA) sent to a Windows service, from Stop through the four network
 * binding notifications.
 */
namespace Draderel.Common
{
    /// <summary>
    /// Service controller control codes
    /// </summary>
    public enum ServiceControl
    {
        Stop = 0x00000001,
        Pause = 0x00000002,
        Continue = 0x00000003,
        Interrogate = 0x00000004,
        Shutdown = 0x00000005,
        ParamChange = 0x00000006,
        NetBindAdd = 0x00000007,
        NetBindRemove = 0x00000008,
        NetBindEnable = 0x00000009,
        NetBindDisable = 0x0000000A
    }
}
