/*
 * Extension helpers that return a shortened copy of an array or compare two arrays element by
 * element.
 */
namespace Draderel.Utils
{
    public static class ArrayExtension
    {
        /// <summary>
        /// An out-of-range position returns the same array instance rather than a copy. Example:
        /// {a,b,c} at position 1 copies a, then c, giving {a,c}.
        /// </summary>
        public static T[] RemoveAt<T>(this T[] from, int position)
        {
            if (position < 0 || position > from.Length - 1)
                return from;

            T[] newArray = new T[from.Length - 1];
            System.Array.Copy(@from, 0, newArray, 0, position);
            System.Array.Copy(@from, position + 1, newArray, position, @from.Length - position - 1);
            return newArray;
        }

        /// <summary>
        /// On an empty array the position is -1, so the same empty array comes back.
        /// </summary>
        public static T[] RemoveLast<T>(this T[] from)
        {
            return @from.RemoveAt(@from.Length - 1);
        }

        /// <summary>
        /// Null arrays never count as equal, not even to each other. Elements are first compared by
        /// reference, because != on a class-constrained T is reference inequality, and then by
        /// Equals, so two null slots match.
        /// </summary>
        public static bool IsEquals<T>(this T[] from, T[] other) where T : class
        {
            if (from == null || other == null || from.Length != other.Length)
                return false;

            for (var i = 0; i < from.Length; i++)
            {
                T first = from[i];
                T second = other[i];

                if (first != second)
                {
                    if (first == null || second == null)
                        return false;
                    if (!first.Equals(second))
                        return false;
                }
            }
            return true;
        }
    }
}
