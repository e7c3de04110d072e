/*
 * Holds a shared IArray, created as a UMXDefaultArray on the first read of Array, whose fill
 * methods write one value into every slot or into a range.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    public static class UMXArray
    {
        static public IArray array;

        static public IArray Array
        {
            get
            {
                if (array == null)
                {
                    array = new UMXDefaultArray();
                }
                return array;
            }
        }
    }

    public class UMXDefaultArray : IArray
    {
        public UMXDefaultArray()
        {
            // The first instance constructed registers itself as the shared one if none is set
            // yet.
            if (UMXArray.array == null)
            {
                UMXArray.array = this;
            }
        }
        void IArray.Fill<T>(T[] array, T value)
        {
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        void IArray.Fill<T>(T[] array, T value, int startIndex, int count)
        {
            // count becomes the exclusive end index: start 2 with count 3 writes indexes 2, 3 and
            // 4.
            count = count + startIndex;
            for (var i = startIndex; i < count; i++)
            {
                array[i] = value;
            }
        }
    }
}
