/*
 * Bit flags for use targets; WithMembers is 1|2 = 3, and Default equals Itself.
 */
using System;

namespace Draderel.Common
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
