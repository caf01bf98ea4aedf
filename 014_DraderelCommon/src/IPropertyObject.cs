/*
 * Declares a ToString overload taking an enum value that names the property to render.
 */
using System;

namespace Draderel.Common
{
    public interface IPropertyObject
    {
        string ToString(Enum property);
    }
}
