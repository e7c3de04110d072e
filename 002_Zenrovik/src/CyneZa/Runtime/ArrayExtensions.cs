/*
 * Fills arrays (all of one, or a range) through the shared UMXArray implementation, as
 * extension methods on the arrays themselves.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public static class ArrayExtensions
    {
        public static void Fill<T>(this T[] array, T value)
        {
            UMXArray.Array.Fill(array, value);
        }

        public static void Fill<T>(this T[] array, T value, int startIndex, int count)
        {
            UMXArray.Array.Fill(array, value, startIndex, count);
        }
    }
}
