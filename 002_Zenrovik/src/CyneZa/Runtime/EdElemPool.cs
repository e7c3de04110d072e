/*
 * Hands out integer ids for mesh elements and reuses freed ones. Each id owns a header in an array
 * whose length is the capacity; arrayValidSize marks the end of issued ids, and a dead stack holds
 * freed ids for IssueID to reuse, most recent first. Revive leaves a -1 tombstone in the stack and
 * counts it in revivalCount, and FindDeadElemID later pops tombstones and uncounts them, so alive
 * count = arrayValidSize - (stack count - revivalCount). Derived pools grow their own arrays
 * through OnAllocHeap and supply ArrayOldCapacity for deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public abstract class EdElemPool
    {
        #region member variable
        /// <summary>
        /// End of issued ids: ids below it have been handed out, a new id is taken from its current
        /// value, and CreateOffsetBufferByDeadElems uses it as a length.
        /// </summary>
        [SerializeField]
        protected int arrayValidSize;
        /// <summary>
        /// Number of -1 tombstones that Revive left in the dead stack, subtracted so the stack
        /// count still yields the number of dead elements.
        /// </summary>
        [SerializeField]
        protected int revivalCount;
        /// <summary>
        /// One header per slot, indexed by id; the array length is the pool capacity.
        /// </summary>
        [SerializeField]
        protected EdElemHeader[] headers;
        /// <summary>
        /// Freed ids in the order they were killed.
        /// </summary>
        [SerializeField]
        private EdPoolStack deadElemStack = new EdPoolStack();
        #endregion

        #region property
        internal EdElemHeader[] Headers
        {
            get
            {
                return headers;
            }
        }
        public int ArrayCapacity
        {
            get
            {
                return GetArrayCapacity();
            }
        }
        protected EdPoolStack DeadElemStack
        {
            get
            {
                return deadElemStack;
            }
        }
        /// <summary>
        /// Capacity recorded by the derived pool; OnAfterDeserialize rebuilds the headers to this
        /// length.
        /// </summary>
        protected abstract int ArrayOldCapacity { get; }
        #endregion

        #region constructor
        public EdElemPool()
        {
            // Initialize calls the virtual OnAllocHeap, so a derived override runs here, before
            // the derived constructor's body.
            Initialize(0);
        }
        #endregion
        #region public
        /// <summary>
        /// Reuses the most recently freed id when there is one; otherwise it takes arrayValidSize
        /// as the new id, first growing the arrays if that id has reached capacity. Example:
        /// capacity 4 with arrayValidSize 4 doubles the capacity to 8 and returns 4.
        /// </summary>
        public int IssueID()
        {
            // Empty leaves a zero-length array, which is restored to the default capacity here.
            if (GetArrayCapacity() == 0)
            {
                Initialize(0);
            }
            int id = FindDeadElemID();

            if (id == -1)
            {
                if (arrayValidSize >= GetArrayCapacity())
                {
                    SetNewSize();
                }
                id = arrayValidSize++;
            }
            InitHeader(id, true);
            return id;
        }

        /// <summary>
        /// Returns a reference, so callers change the header inside the array itself.
        /// </summary>
        public ref EdElemHeader GetElemHeaderRef(int id)
        {
            return ref headers[id];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsValid(int id)
        {
            return IsAlive(id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool IsAlive(int id)
        {
            // A negative id or an id past capacity counts as dead instead of throwing.
            if (id <= -1)
                return false;
            if (id >= GetArrayCapacity())
                return false;
            return headers[id].alive;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected int GetArrayCapacity()
        {
            return headers.Length;
        }

        /// <summary>
        /// Makes destPool take this pool's headers, dead stack and counters, reallocating
        /// destPool's headers without keeping data when the lengths differ.
        /// </summary>
        public void Clone(EdElemPool destPool)
        {
            if (destPool.headers == null || destPool.headers.Length != this.headers.Length)
            {
                destPool.OnAllocHeap(this.headers.Length, false);
            }
            Array.Copy(this.headers, destPool.headers, this.headers.Length);
            this.deadElemStack.Clone(destPool.deadElemStack);

            destPool.arrayValidSize = this.arrayValidSize;
            destPool.revivalCount = this.revivalCount;
        }

        /// <summary>
        /// Like Clone, but only grows destPool; when destPool is already larger, the slots past
        /// this pool's length are marked dead with their own ids.
        /// </summary>
        public void Copy(EdElemPool destPool)
        {
            if (destPool.headers == null || destPool.headers.Length < this.headers.Length)
            {
                destPool.AllocHeap(this.headers.Length, false);
            }
            Array.Copy(this.headers, destPool.headers, this.headers.Length);
            if(this.headers.Length < destPool.headers.Length)
            {
                for(int i = this.headers.Length; i < destPool.headers.Length; ++i)
                {
                    destPool.headers[i].id = i;
                    destPool.headers[i].alive = false;
                }
            }
            this.deadElemStack.Copy(destPool.deadElemStack);

            destPool.arrayValidSize = this.arrayValidSize;
            destPool.revivalCount = this.revivalCount;
        }

        public virtual void Empty()
        {
            headers = new EdElemHeader[0];
            DeadElemStack.Clear();
            arrayValidSize = 0;
            revivalCount = 0;
        }

        /// <summary>
        /// returns the net element count (arrayValidSize - deadElemStack.Count + revivalCount)
        /// </summary>
        /// <returns></returns>
        public int GetAliveElemCount()
        {
            // Example: ids 0 to 4 issued, 1 and 3 killed, then 1 revived gives stack [-1, 3] and
            // revivalCount 1, so the count is 5 - (2 - 1) = 4.
            return arrayValidSize - (DeadElemStack.Count - revivalCount);
        }

        /// <summary>
        /// This is the exclusive end of issued ids, not the index of a live element.
        /// </summary>
        public int GetArrayLastIndex()
        {
            return arrayValidSize;
        }

        /// <summary>
        /// Writes a -1 tombstone at the id's stack position instead of removing the entry, so the
        /// positions that other headers store as deadElemStackIndex stay correct. The id must be
        /// dead and on the stack.
        /// </summary>
        public void Revive(int id)
        {
            DeadElemStack.Set(GetElemHeaderRef(id).deadElemStackIndex, -1);
            ++revivalCount;
            GetElemHeaderRef(id).alive = true;
            GetElemHeaderRef(id).deadElemStackIndex = -1;
        }

        public void Kill(int id)
        {
            // Records the stack position in the header so that Revive can tombstone exactly this
            // entry.
            DeadElemStack.Push(id);
            GetElemHeaderRef(id).alive = false;
            GetElemHeaderRef(id).deadElemStackIndex = DeadElemStack.Count - 1;
        }

        public bool IsUsed()
        {
            // Also true when arrayValidSize is 0 but revivals are still counted.
            return (arrayValidSize != 0 || revivalCount != 0) ? true : false;
        }
        #endregion

        #region protected
        protected void SetNewSize()
        {
            AllocHeap(GetNewSize());
        }

        protected void Initialize(int capacity = 0)
        {
            // Zero means the default capacity of 4. AllocHeap only grows, so a larger existing
            // array is kept, but the counters and the dead stack are still reset.
            if (capacity == 0)
            {
                capacity = 4;
            }
            AllocHeap(capacity, false);
            arrayValidSize = 0;
            revivalCount = 0;
            DeadElemStack.Clear();
        }

        /// <summary>
        /// Pops tombstones off the top first, decrementing revivalCount for each one, so a revived
        /// id is never handed out again. Example: a stack of [-1] loses the tombstone and returns
        /// -1, so IssueID takes a fresh id.
        /// </summary>
        protected int FindDeadElemID()
        {
            int ret = -1;
            while (DeadElemStack.Count > 0)
            {
                if (DeadElemStack.Peek() == -1)
                {
                    --revivalCount;
                    DeadElemStack.Pop();
                }
                else
                {
                    break;
                }
            }
            if (DeadElemStack.Count > 0)
            {
                ret = DeadElemStack.Pop();
            }
            return ret;
        }

        public void SetArrayValidSize(int size)
        {
            // Set directly, with no check against capacity or header state.
            arrayValidSize = size;
        }

        /// <summary>
        /// Recomputes arrayValidSize as one past the highest alive slot, raised to cover the item
        /// returned by GetLastestItem. Example: capacity 8, slots 0 to 2 alive and latest dead id 4
        /// give 5.
        /// </summary>
        public void ResetArrayLastIndex()
        {
            arrayValidSize = GetArrayCapacity() - 1;
            while (arrayValidSize >= 0)
            {
                if (GetElemHeaderRef(arrayValidSize).alive)
                    break;
                --arrayValidSize;
            }
            int id = DeadElemStack.GetLastestItem();
            if (arrayValidSize < id)
                arrayValidSize = id; // pool->find... 이런 함수들에 대응하기 위해서 arrayValidSize값을 활성화시킨다.

            ++arrayValidSize;
        }

        /// <summary>
        /// Only grows: a size no larger than the current length does nothing.
        /// </summary>
        public void AllocHeap(int size, bool keepData = true)
        {
            if (headers == null || size > headers.Length)
            {
                OnAllocHeap(size, keepData);
            }
        }

        protected virtual void OnAllocHeap(int size, bool keepData)
        {
            headers = AllocArray(headers, size, keepData);
        }

        /// <summary>
        /// With keepData, Array.Resize keeps the old contents and zero-fills the new tail;
        /// otherwise a fresh zeroed array is returned.
        /// </summary>
        internal T[] AllocArray<T>(T[] array, int size, bool keepData) where T : struct
        {
            if (keepData)
            {
                System.Array.Resize(ref array, size);
                return array;
            }
            else
            {
                return new T[size];
            }
        }

        /// <summary>
        /// Doubles the capacity until it exceeds arrayValidSize; the Max with 1 keeps a zero
        /// capacity from doubling forever.
        /// </summary>
        protected int GetNewSize()
        {
            int size = GetArrayCapacity();
            while (arrayValidSize >= size)
            {
                size = Mathf.Max(size, 1);
                size *= 2;
            }
            return size;
        }

        protected void InitHeader(int id, bool alive)
        {
            GetElemHeaderRef(id).alive = alive;
            GetElemHeaderRef(id).id = id;

            if (alive == true)
            {
                GetElemHeaderRef(id).deadElemStackIndex = -1;
            }
            else
            {
                // A dead header is pushed onto the dead stack so that IssueID can reuse it.
                DeadElemStack.Push(id);
                GetElemHeaderRef(id).deadElemStackIndex = DeadElemStack.Count - 1;
            }
        }

        /// <summary>
        /// Brings one slot to the alive state that header records. From dead to alive, a slot whose
        /// header already carries its own id is on the dead stack and is revived, and any other
        /// slot is initialised. From alive to dead, the slot is killed; an unchanged state does
        /// nothing.
        /// </summary>
        public void UpdateElementHeader(EdElemHeader header)
        {
            int id = header.id;
            bool alive = header.alive;

            if (GetElemHeaderRef(id).alive == false & alive == true) // deadElem -> liveElem
            {
                if (GetElemHeaderRef(id).id == id)
                {
                    // 중간에서 부활하는 이런 Element 의 경우는 rollback 의 ptr Table Index 조정에서 실패함.
                    UnityEngine.Debug.Assert(GetElemHeaderRef(id).deadElemStackIndex >= 0);
                    UnityEngine.Debug.Assert(DeadElemStack.Get(GetElemHeaderRef(id).deadElemStackIndex) >= 0);

                    Revive(id);
                }
                else
                {
                    InitHeader(id, true);
                }
            }
            else if (GetElemHeaderRef(id).alive == true && alive == false)// liveElem -> deadElem
            {
                UnityEngine.Debug.Assert(GetElemHeaderRef(id).deadElemStackIndex == -1);

                Kill(id);
            }
        }

        /// <summary>
        /// Applies UpdateElementHeader's rules to each entry in list order; the parameter shadows
        /// the headers field.
        /// </summary>
        public void UpdateElementHeaders(List<EdElemHeader> headers)
        {
            int headerCount = headers.Count;
            for (int i = 0; i < headerCount; ++i)
            {
                int id = headers[i].id;
                bool alive = headers[i].alive;

                if (GetElemHeaderRef(id).alive == false & alive == true) // deadElem -> liveElem
                {
                    if (GetElemHeaderRef(id).id == id)
                    {
                        // 중간에서 부활하는 이런 Element 의 경우는 rollback 의 ptr Table Index 조정에서 실패함.
                        UnityEngine.Debug.Assert(GetElemHeaderRef(id).deadElemStackIndex >= 0);
                        UnityEngine.Debug.Assert(DeadElemStack.Get(GetElemHeaderRef(id).deadElemStackIndex) >= 0);

                        Revive(id);
                    }
                    else
                    {
                        InitHeader(id, true);
                    }
                }
                else if (GetElemHeaderRef(id).alive == true && alive == false)// liveElem -> deadElem
                {
                    UnityEngine.Debug.Assert(GetElemHeaderRef(id).deadElemStackIndex == -1);

                    Kill(id);
                }
            }

        }

        /// <summary>
        /// Rebuilds the headers when they are missing or their length differs from
        /// ArrayOldCapacity. Issued slots are alive unless their id is in the dead stack, in which
        /// case they store its position; slots past arrayValidSize are dead.
        /// </summary>
        public virtual void OnAfterDeserialize()
        {
            if (headers == null || ArrayOldCapacity != headers.Length)
            {
                headers = new EdElemHeader[ArrayOldCapacity];
                for (int i = 0; i < arrayValidSize; i++)
                {
                    int revmvalIndex = deadElemStack.IndexOf(i);
                    headers[i].id = i;
                    headers[i].alive = (revmvalIndex == -1) ? true : false;
                    headers[i].deadElemStackIndex = revmvalIndex;
                }
                for (int i = arrayValidSize; i < ArrayOldCapacity; i++)
                {
                    headers[i].id = i;
                    headers[i].alive = false;
                    headers[i].deadElemStackIndex = -1;
                }
            }
        }

        /// <summary>
        /// Maps each issued id to the number of dead slots before it, or to -1 for a dead slot, so
        /// id minus offset gives a packed index. Example: alive, dead, alive, alive gives [0, -1,
        /// 1, 1], so id 2 packs to 1.
        /// </summary>
        public int[] CreateOffsetBufferByDeadElems()
        {
            int[] offsetLookup = new int[GetArrayLastIndex()];
            int offset = 0;
            for (int i = 0; i < offsetLookup.Length; i++)
            {
                if (GetElemHeaderRef(i).alive)
                {
                    offsetLookup[i] = offset;
                }
                else
                {
                    offset++;
                    offsetLookup[i] = -1;
                }
            }

            return offsetLookup;
        }

        /// <summary>
        /// Treats the pool as fully packed to reducedSize: every slot becomes alive with its own
        /// id, and no freed ids or revivals remain.
        /// </summary>
        protected void ClearAndReduceSize(int reducedSize)
        {
            System.Array.Resize(ref headers, reducedSize);
            for (int i = 0; i < headers.Length; i++)
            {
                headers[i].id = i;
                headers[i].alive = true;
            }
            deadElemStack.Clear();
            revivalCount = 0;
            arrayValidSize = reducedSize;
        }
        #endregion
    }
}
