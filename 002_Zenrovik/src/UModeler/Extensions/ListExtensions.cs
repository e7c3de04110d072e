/*
 * Appends every item of a non-generic sequence to a non-generic list, one Add call each, in
 * enumeration order.
 */
namespace Zenrovik.UModeler.Extensions
{
    using System.Collections;

    internal static class ListExtensions
    {
        public static void AddRange(this IList list, IEnumerable enumerable)
        {
            foreach (var item in enumerable)
            {
                list.Add(item);
            }
        }
    }
}
