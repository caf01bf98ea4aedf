/*
 * Flags for Windows Service Control Manager access; AllAccess ORs StandardRightsRequired 0xF0000
 * with the six specific bits 0x01 to 0x20, giving 0xF003F.
 */
using System;

namespace Draderel.Common
{
    /// <summary>
    /// Service Control Manager object specific access types
    /// </summary>
    [Flags]
    public enum ScmAccessRights
    {
        Connect = 0x0001,
        CreateService = 0x0002,
        EnumerateService = 0x0004,
        Lock = 0x0008,
        QueryLockStatus = 0x0010,
        ModifyBootConfig = 0x0020,
        StandardRightsRequired = 0xF0000,
        AllAccess = (StandardRightsRequired | Connect | CreateService |
            EnumerateService | Lock | QueryLockStatus | ModifyBootConfig)
    }
}
