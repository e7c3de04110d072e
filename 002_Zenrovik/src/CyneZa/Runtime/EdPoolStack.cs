/*
 * An int stack that Unity serialization persists through its backing array and size. Only the
 * first Count slots are live, and slots at or past Count may still hold old values after a Pop.
 * Clone and Copy write this stack's whole backing array into another stack. IndexOf, Get and
 * GetLastestItem read by raw array position rather than in stack order.
 */
using System;
using System.Text;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable]
    public class EdPoolStack
    {
        [SerializeField]
        private int[] array;
        [SerializeField]
        private int size;

        public int Count => size;

        private static readonly int[] emptyArray = new int[0];
        private const int defaultCapacity = 4;

        public EdPoolStack()
        {
            array = emptyArray;
            size = 0;
        }

        public EdPoolStack(int capacity)
        {
            array = new int[capacity];
            size = 0;
        }
        
        public void Clone(EdPoolStack destStack)
        {
            // Clone sizes the destination array to exactly this array's length, dropping any
            // larger destination array.
            if (destStack.array == null || destStack.array.Length != array.Length)
            {
                destStack.array = new int[array.Length];
            }

            Array.Copy(array, destStack.array, array.Length);

            destStack.size = size;
        }
        /// <summary>
        /// Unlike Clone, keeps a longer destination array and zeroes its extra tail. A destination
        /// of length 8 copied from a length 4 source keeps length 8, with slots 4 to 7 set to 0.
        /// </summary>
        public void Copy(EdPoolStack destStack)
        {
            if (destStack.array == null || destStack.array.Length < array.Length)
            {
                destStack.array = new int[array.Length];
            }

            Array.Copy(array, destStack.array, array.Length);
            if (array.Length < destStack.array.Length)
            {
                for (int i = array.Length; i < destStack.array.Length; ++i)
                {
                    destStack.array[i] = 0;
                }
            }
            
            destStack.size = size;
        }

        public void Clear()
        {
            // Only the live slots are zeroed; values left past size by earlier Pops stay in the
            // array.
            Array.Clear(array, 0, size);
            size = 0;
        }

		public int IndexOf(int id)
		{
			var index = Array.IndexOf(array, id);
			// Array.IndexOf scans the full backing array, so a first match sitting in an old slot
			// at or after size is reported as -1.
			return (index >= size) ? -1 : index;
		}

        /// <summary>
        /// Callers must check Count first: on an empty stack both Peek and Pop index -1 and throw.
        /// </summary>
        public int Peek() => array[size - 1];

        public int Pop() => array[--size];

        public void Push(int item)
        {
            if (array.Length <= size)
            {
                // Growth example: capacity 0 becomes 4, then 8, 16 and so on, copying only the
                // live items.
                int[] dest = new int[(array.Length == 0) ? defaultCapacity : (2 * array.Length)];
                Array.Copy(array, 0, dest, 0, size);
                array = dest;
            }

            array[size++] = item;
        }
        
        public void Set(int index, int value)
        {
            // Writes past the array length are ignored and size does not change, so a value set at
            // or beyond Count is not seen by Peek or Pop.
            if (array.Length > index)
            {
                array[index] = value;
            }
        }
        
        public int Get(int index)
        {
            return array[index];
        }

		public int GetLastestItem()
		{
            // Returns the largest live value, or -1 when the stack is empty.
            int maxValue = -1;

            for (int i = 0; i < size; ++i)
            {
                if (array[i] > maxValue)
                {
                    maxValue = array[i];
                }
            }

            return maxValue;
        }

        public string DebugString()
        {
            var s = new StringBuilder();
            for (int i = 0; i < size; ++i)
                s.Append($"{i} : {array[i]}\n");

            return s.ToString();
        }
    }
}
