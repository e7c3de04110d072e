/*
 * Hands out dictionaries from a reuse pool under one lock. GetDictionary takes the most recently
 * returned dictionary and empties it, or makes a new one, and records it as handed out. Clear
 * moves every handed-out dictionary back to the pool at once. Callers must stop using all
 * dictionaries they got before calling Clear, because later GetDictionary calls will empty those
 * dictionaries and hand them out again.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    // this used for optimizing memory allocation time.
    public class CollectionCacheContainer<T, U>
    {
        private List<Dictionary<T, U>> resetDictionaryList = new List<Dictionary<T, U>>();
        private List<Dictionary<T, U>> allocateDictionaryList = new List<Dictionary<T, U>>();

        private object threadLockDictionary = new object();

        public Dictionary<T, U> GetDictionary()
        {
            Dictionary<T, U> dict;
            lock (threadLockDictionary)
            {
                if (resetDictionaryList.Count == 0)
                {
                    dict = new Dictionary<T, U>();
                }
                else
                {
                    dict = resetDictionaryList[resetDictionaryList.Count - 1];
                    resetDictionaryList.RemoveAt(resetDictionaryList.Count - 1);
                    dict.Clear();
                }
                allocateDictionaryList.Add(dict);
            }
            return dict;
        }

        public void Clear()
        {
            lock (threadLockDictionary)
            {
                resetDictionaryList.AddRange(allocateDictionaryList);
                allocateDictionaryList.Clear();
            }
        }
    }
}
