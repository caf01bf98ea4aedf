using System.Linq;

namespace Draderel.Utils
{
    /// <summary>
    /// A helper for building equality and hashcode methods for objects.
    /// </summary>
    public static class EqualityUtils
    {
        /// <summary>
        /// Creates equality from an objects hashing method.
        /// </summary>
        /// <typeparam name="T">The object class type.</typeparam>
        /// <param name="a">The object to check.</param>
        /// <param name="b">The other object to compare against.</param>
        /// <param name="values">A method of calculating hashcodes.</param>
        /// <returns>True if 2 objects are equal.</returns>
        public static bool Equals<T>(T a, object b, System.Func<T, object[]> values) where T : class
        {
            T other = b as T;
            // A null b, or one not assignable to T, is never equal.
            if (other == null)
            {
                return false;
            }
            // Exact runtime types must match, so a derived object never equals its base.
            if (a.GetType() != b.GetType())
            {
                return false;
            }
            var hashA = values(a);
            var hashB = values(other);
            // Values are compared as joined text, so different values with the same string form
            // compare equal; e.g. {"a:b"} and {"a","b"} both give "a:b".
            if (hashA != null && hashB != null && object.Equals(hashA.Implode(":"), hashB.Implode(":")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates an objects hashcode method.
        /// </summary>
        /// <param name="values">Values used for calculating the hash.</param>
        /// <returns>The has for the object.</returns>
        public static int GetHashCode(params object[] values)
        {
            // Uses the same joined text as Equals, so equal objects get equal hash codes.
            return values.Implode(":").GetHashCode();
        }
    }
}
