/*
 * Generic contract for an object that converts itself into a T.
 */
using System;

namespace Draderel.Common.Exchange
{
    public interface ITransformable <T>
    {
        T Convert();
    }
}
