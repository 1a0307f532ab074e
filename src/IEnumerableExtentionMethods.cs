/*
 * Adds IsEmpty, which reports whether a sequence yields no element by trying a single MoveNext.
 */
using System.Collections.Generic;

namespace SlayerWeaponBase
{
    public static class IEnumerableExtentionMethods
    {
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.GetEnumerator().MoveNext();
        }
    }
}
