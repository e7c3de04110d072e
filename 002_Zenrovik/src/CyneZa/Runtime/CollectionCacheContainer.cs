/*
 * Pools arrays, lists and hash sets of T so they can be reused instead of reallocated. Each kind
 * has its own pair of lists: a free list of returned items and an in-use list of items handed out.
 * Each kind also has its own lock. A Get call takes the last free item, or creates a new one when
 * none is free, and records it as in use. Clear moves every in-use item back to the free lists at
 * once. After Clear, callers must stop using what they were given, because the next Get may hand
 * the same object to someone else.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class CollectionCacheContainer<T>
    {
        public void Clear()
        {
            lock (threadLockArray)
            {
                // Arrays are returned without being cleared, so a reused array still holds the
                // values it had before.
                resetArrayList.AddRange(allocateArrayList);
                // Sorting by ascending length puts the longest free array at the end, where
                // GetArray takes from. For example, free lengths 4, 16 and 8 become 4, 8, 16, so
                // GetArray(10) reuses the 16-length array without resizing.
                resetArrayList.Sort((a, b) => a.Length.CompareTo(b.Length));
                allocateArrayList.Clear();
            }

            lock (threadLockList)
            {
                resetListList.AddRange(allocateListList);
                allocateListList.Clear();
            }

            lock (threadLockHashSet)
            {
                resetHashSetList.AddRange(allocateHashSetList);
                allocateHashSetList.Clear();
            }
        }

        /// <summary>
        /// The array returned may be longer than capacity, because a reused array is never shrunk;
        /// callers must track the length they need themselves.
        /// </summary>
        public T[] GetArray(int capacity)
        {
            T[] items;

            lock (threadLockArray)
            {
                if (resetArrayList.Count == 0)
                {
                    items = new T[capacity];
                }
                else
                {
                    items = resetArrayList[resetArrayList.Count - 1];
                    resetArrayList.RemoveAt(resetArrayList.Count - 1);

                    if (items.Length < capacity)
                    {
                        // Array.Resize copies the old elements into a new, larger array, and only
                        // the new array is recorded as in use and later recycled.
                        Array.Resize(ref items, capacity);
                    }
                }
                allocateArrayList.Add(items);
            }

            return items;
        }

        public List<T> GetList()
        {
            List<T> items;

            lock (threadLockList)
            {
                if (resetListList.Count == 0)
                {
                    items = new List<T>();
                }
                else
                {
                    items = resetListList[resetListList.Count - 1];
                    resetListList.RemoveAt(resetListList.Count - 1);

                    // Unlike arrays, reused lists are emptied before being handed out.
                    items.Clear();
                }
                allocateListList.Add(items);
            }

            return items;
        }

        public HashSet<T> GetHashSet()
        {
            HashSet<T> hashset;

            lock (threadLockHashSet)
            {
                if (resetHashSetList.Count == 0)
                {
                    hashset = new HashSet<T>();
                }
                else
                {
                    hashset = resetHashSetList[resetHashSetList.Count - 1];
                    resetHashSetList.RemoveAt(resetHashSetList.Count - 1);

                    // Reused hash sets are emptied before being handed out, as lists are.
                    hashset.Clear();
                }
                allocateHashSetList.Add(hashset);
            }

            return hashset;
        }

        private List<T[]> resetArrayList = new List<T[]>();
        private List<T[]> allocateArrayList = new List<T[]>();
        private object threadLockArray = new object();

        private List<List<T>> resetListList = new List<List<T>>();
        private List<List<T>> allocateListList = new List<List<T>>();
        private object threadLockList = new object();

        private List<HashSet<T>> resetHashSetList = new List<HashSet<T>>();
        private List<HashSet<T>> allocateHashSetList = new List<HashSet<T>>();
        private object threadLockHashSet = new object();
    }
}
