/*
 * Array fill contract, for the whole array or for a count from a start index.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public interface IArray
    {
        void Fill<T>(T[] array, T value);
        void Fill<T>(T[] array, T value, int startIndex, int count);
    }
}
