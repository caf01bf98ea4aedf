/*
 * Adds OnCreate and OnDestroy hooks to IDisposable, so implementers also need Dispose.
 */
using System;

namespace Draderel.Common
{
    public interface ILifecycle : IDisposable
    {
        void OnCreate();
        void OnDestroy();
    }
}
