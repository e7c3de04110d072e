/*
 * Holds a bone's extra data objects in a list serialized by reference, so each entry keeps its own
 * runtime type. SetExtraData keeps one entry per exact type. Lookups and removals scan the list in
 * order and act on the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class RiggingExtraDataCollection
    {
        [SerializeReference]
        List<IRiggingBoneExtraData> collections;
        public List<IRiggingBoneExtraData> Collections { get => collections; }

        public RiggingExtraDataCollection()
        {
            collections = new List<IRiggingBoneExtraData>();
        }

        /// <summary>
        /// Matching uses "is", so an entry of a type derived from T also matches. Returns null when
        /// no entry matches.
        /// </summary>
        public T GetExtraData<T>() where T : class, IRiggingBoneExtraData
        {
            foreach (var extraData in collections)
            {
                if (extraData is T t)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares exact runtime types, so an entry of a derived type is added beside a base-type
        /// entry instead of replacing it. A replaced entry keeps its position in the list.
        /// </summary>
        public void SetExtraData(IRiggingBoneExtraData inExtraData)
        {
            for (int i = 0; i < collections.Count; ++i)
            {
                if (collections[i].GetType() == inExtraData.GetType())
                {
                    collections[i] = inExtraData;
                    return;
                }
            }

            collections.Add(inExtraData);
        }

        /// <summary>
        /// Removes by reference and only the first occurrence, so an equal but distinct object
        /// stays in the list.
        /// </summary>
        public void RemoveExtraData(IRiggingBoneExtraData inExtraData)
        {
            for(int i = 0; i < collections.Count; ++i)
            {
                if(collections[i] == inExtraData)
                {
                    collections.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes only the first entry that is a T, and derived types count as T.
        /// </summary>
        public void RemoveExtraData<T>() where T : class, IRiggingBoneExtraData
        {
            for (int i = 0; i < collections.Count; ++i)
            {
                if (collections[i] is T)
                {
                    collections.RemoveAt(i);
                    break;
                }
            }
        }
    }
}
