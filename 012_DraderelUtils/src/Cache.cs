/*
 * Holds a value built by a factory and rebuilds it when it is read more than 15 minutes after the
 * last build.
 */
using System;

namespace Draderel.Utils
{
    public class Cache<T> where T : class
    {
        private readonly Func<T> create;
        private DateTime lastCheck;
        private T lastVersion;

        public Cache(Func<T> create)
        {
            this.create = create;
        }

        public T Value
        {
            get
            {
                // lastCheck starts at DateTime.MinValue, so the first read always builds. A null
                // result is cached like any other value until it expires.
                if (lastCheck < DateTime.Now.AddMinutes(-15))
                {
                    lastCheck = DateTime.Now;
                    lastVersion = create();
                }
                return lastVersion;
            }
        }
    }
}
