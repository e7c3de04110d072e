/*
 * Holds a float array kept in ascending order and finds, by binary search, the index of the
 * nearest value strictly above or strictly below a target, returning -1 when there is none.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    // 이진 탐색을 내장한 SerializableArray 클래스
    [Serializable]
    public class SerializableFloatArray
    {
        public float[] array;

        public SerializableFloatArray()
        {
            array = new float[0];
		}

        /// <summary>
        /// Sorts the given array in place and keeps that same array, so the caller's array is
        /// reordered too.
        /// </summary>
        public SerializableFloatArray(float[] array)
        {
            System.Array.Sort(array);
            this.array = array;
        }

        public int Length
        {
            get { return array.Length; }
        }

        public float this[int index]
        {
            get
            {
                if (index < 0 || index >= array.Length)
                {
                    throw new IndexOutOfRangeException("Index out of range");
                }
                return array[index];
            }
        }

        /// <summary>
        /// The setter stores the array as given without sorting, while both searches assume
        /// ascending order.
        /// </summary>
        public float[] Array
        {
            get { return array; }
            set { array = value; }
        }

        // 주어진 타깃보다 더 큰 것 중 가장 가까운 값의 인덱스를 찾음
        public int SearchClosestGreater(float target)
        {
            int left = 0;
            int right = array.Length - 1;
            int closestGreaterIndex = -1;

            while (left <= right)
            {
                int mid = left + (right - left) / 2;

                // Equal values send the search right, so the result is the first element strictly
                // greater; for {1, 3, 3, 5} and target 3 it returns 3, and for target 5 it returns
                // -1.
                if (array[mid] <= target)
                {
                    left = mid + 1;
                }
                else
                {
                    closestGreaterIndex = mid;
                    right = mid - 1;
                }
            }

            return closestGreaterIndex;
        }

        // 주어진 타깃보다 더 작은 것 중 가장 가까운 값의 인덱스를 찾음
        public int SearchClosestSmaller(float target)
        {
            int left = 0;
            int right = array.Length - 1;
            int closestSmallerIndex = -1;

            while (left <= right)
            {
                int mid = left + (right - left) / 2;

                // Equal values send the search left; for {1, 2, 2, 4} and target 3 it returns 2,
                // the last of the equal values below, and target 1 gives -1.
                if (array[mid] >= target)
                {
                    right = mid - 1;
                }
                else
                {
                    closestSmallerIndex = mid;
                    left = mid + 1;
                }
            }

            return closestSmallerIndex;
        }
    }


}
