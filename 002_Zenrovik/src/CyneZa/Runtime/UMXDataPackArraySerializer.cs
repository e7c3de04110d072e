/*
 * Converts between a List<U> of runtime objects and an array of struct data packs T, where each
 * pack serializes or deserializes one element.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXDataPackArraySerializer
    {
        public static T[] Serializer<T, U>(List<U> runtimeDataEnumerable) where T : struct, UMXDataPackSerializer<U>
        {
            int size = Enumerable.Count(runtimeDataEnumerable);
            T[] dataPackDataArray = new T[size];

            for (int i = 0; i < size; ++i)
            {
                // Serialize is called on the array element in place, so the struct stored in the
                // array is the one that gets filled, not a copy.
                dataPackDataArray[i].Serialize(Enumerable.ElementAt(runtimeDataEnumerable, i));
            }
            return dataPackDataArray;
        }

        public static void Deserializer<T, U>(T[] dataPackDataArray, List<U> runtimeDataList)
            where T : struct, UMXDataPackSerializer<U>
            where U : new()
        {
            int length = dataPackDataArray.Length;
            for (int i = 0; i < length; ++i)
            {
                dataPackDataArray[i].Deserialize(out var runtimeData);
                // Results are appended, so existing items in runtimeDataList are kept.
                runtimeDataList.Add(runtimeData);
            }
        }
    }
}
