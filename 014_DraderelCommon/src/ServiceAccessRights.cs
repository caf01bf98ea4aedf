/*
 * Flags for access to a single Windows service. AllAccess is 0xF0000 ORed with the nine bits 0x001
 * to 0x100, giving 0xF01FF; Delete (0x10000) is not listed there but already lies inside 0xF0000.
 */
using System;

namespace Draderel.Common
{
    /// <summary>
    /// Service object specific access types
    /// </summary>
    [Flags]
    public enum ServiceAccessRights
    {
        QueryConfig = 0x0001,
        ChangeConfig = 0x0002,
        QueryStatus = 0x0004,
        EnumerateDependants = 0x0008,
        Start = 0x0010,
        Stop = 0x0020,
        PauseContinue = 0x0040,
        Interrogate = 0x0080,
        UserDefinedControl = 0x0100,
        Delete = 0x00010000,
        StandardRightsRequired = 0xF0000,
        AllAccess = (StandardRightsRequired | QueryConfig | ChangeConfig |
            QueryStatus | EnumerateDependants | Start | Stop | PauseContinue |
            Interrogate | UserDefinedControl)
    }
}
