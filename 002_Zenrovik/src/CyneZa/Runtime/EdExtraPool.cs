/*
 * Base for pools whose slots hold extra data attached to mesh elements, where each live slot
 * (extraID) records the key of the element it belongs to. A dictionary from key to slot answers
 * lookups. Operations that alter headers do not update it; they only mark it dirty, and lookups
 * rebuild it from the live headers on demand. Subclasses supply how a slot's key is read and
 * written, and the Add hooks do nothing unless overridden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Digit = System.UInt16;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public abstract class EdExtraPool : EdElemPool
    {
        /// <summary>
        /// keyID -> extraID cache
        /// </summary>
        protected Dictionary<int, int> indexCache = new Dictionary<int, int>();
        /// <summary>
        /// Starts dirty so the first lookup builds the dictionary.
        /// </summary>
        protected bool indexCacheDirty = true;

        public abstract void RemapIDs(EdElemPoolIDMapper idMapper);

        protected abstract int GetKeyID(int extraID);
        protected abstract void OnSetKeyID(int extraID, int keyID);

        ~EdExtraPool()
        {
            Clear();
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            // The dictionary is not part of Unity's serialized data, so it is rebuilt straight
            // after loading.
            SetIndexCacheDirty();
            UpdateIndexCache();
        }

        public void SetIndexCacheDirty()
        {
            indexCacheDirty = true;
        }

        public void UpdateIndexCache()
        {
            if (indexCacheDirty)
            {
                indexCacheDirty = false;
                indexCache.Clear();

                // Scans every header up to the array length; Dictionary.Add throws if two live
                // slots report the same key.
                for (var i = 0; i < headers.Length; i++)
                {
                    if (headers[i].alive)
                        indexCache.Add(GetKeyID(i), i);
                }
            }
        }

        protected void SetKeyID(int extraID, int keyID)
        {
            // A key already mapped to another slot only logs an error, and the slot does not get
            // that key; mapping the same slot again changes nothing. A stale dictionary is not
            // asked: the key is written, and the next lookup rebuilds it from the headers.
            if (indexCacheDirty)
            {
                OnSetKeyID(extraID, keyID);
                return;
            }
            if (indexCache.TryGetValue(keyID, out var id))
            {
                if (extraID != id) Debug.LogError("Duplicate Key ");

                return;
            }

            indexCache.Add(keyID, extraID);
            OnSetKeyID(extraID, keyID);
        }

        /// <summary>
        /// Reads the dictionary as it stands, without rebuilding it.
        /// </summary>
        public bool IsEnabled => indexCache.Count > 0;

        public void Clear()
        {
            indexCache?.Clear();
        }

        /// <summary>
        /// Returns -1 when no live slot holds the key.
        /// </summary>
        public int GetExtraID(int keyID)
        {
            UpdateIndexCache();

            if (indexCache.TryGetValue(keyID, out var extraID))
                return extraID;

            return -1;
        }

        public bool TryExtraID(int keyID, out int extraID)
        {
            UpdateIndexCache();

            if (indexCache.TryGetValue(keyID, out extraID))
                return true;

            return false;
        }

        public void KillExtraID(int extraID)
        {
            Kill(extraID);

            var keyID = GetKeyID(extraID);
            // The entry is removed only if it still points at this slot, so a key now owned by
            // another slot survives.
            if (indexCache.TryGetValue(keyID, out var cachedExtraID) && extraID == cachedExtraID)
                indexCache.Remove(keyID);
        }

        public void KillByKeyID(int keyID)
        {
            UpdateIndexCache();
            if (indexCache.TryGetValue(keyID, out var extraID))
            {
                Kill(extraID);
                indexCache.Remove(keyID);
            }
        }

        public virtual void CloneExtraPool(EdExtraPool expandablePool)
        {
            Clone(expandablePool);
            SetIndexCacheDirty();
        }

        public virtual void CopyExtraPool(EdExtraPool expandablePool)
        {
            Copy(expandablePool);
            SetIndexCacheDirty();
        }

        public virtual void UpdateElements(PartialPool partialPool)
        {
            UpdateElementHeaders(partialPool.partialHeaders);
            SetIndexCacheDirty();
        }
        
        public void UpdateExtraElementHeaders(List<EdElemHeader> headers)
        {
            UpdateElementHeaders(headers);
            SetIndexCacheDirty();
        }

        public void UpdateExtraElementHeader(EdElemHeader header)
        {
            UpdateElementHeader(header);
            SetIndexCacheDirty();
        }

        public override void Empty()
        {
            base.Empty();
            SetIndexCacheDirty();
        }
         
        public virtual void AddVertex(int vertexID, EdMesh edMesh)
        {
        }
        public virtual void AddEdge(int edgeID, EdMesh edMesh)
        {
        }
        public virtual void AddLoop(int loopID, EdMesh edMesh)
        {
        }
        public virtual void AddFace(int faceID, EdMesh edMesh)
        {
        }
        public virtual void AddFaceHole(int faceHoleID, EdMesh edMesh)
        {
        }
        public virtual void AddUV(int uvID, EdMesh edMesh)
        {
        }
        /// <summary>
        /// Only marks the dictionary dirty; moving the slots is left to overrides.
        /// </summary>
        public virtual void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            SetIndexCacheDirty();
        }
    }
}
