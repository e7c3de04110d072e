/*
 * Stores mesh loops in an array indexed by loop id. Each loop holds references to its vertex,
 * edge, face, face hole, radial neighbours and face-ring neighbours, plus a default UV id. Extra
 * UV channels 1 to 7 keep their ids in parallel per-channel int arrays. The base pool's headers
 * track which ids are alive and how much of the array is in use, and OnAllocHeap resizes loops and
 * every enabled channel array together so one loop id indexes all of them. Join and Add shift
 * every reference by per-kind offsets when meshes are merged, ClearDead packs alive loops to the
 * front, and RemapIDs rewrites references through id maps.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public partial class EdLoopPool : EdElemPool
    {
        public EdLoop[] Loops { get { return loops; } }

        /// <summary>
        /// Extra UV channels only; channel 0 is stored on each EdLoop.uv instead.
        /// </summary>
        public EdLoopMultiUVChannels MultiUVChannelUVIDs = new EdLoopMultiUVChannels();

        protected override int ArrayOldCapacity { get { return loops.Length; } }
        [SerializeField]
        private EdLoop[] loops;

        /// <summary>
        /// Outer array indexed by channel; each slot points at that channel's per-loop UV id array,
        /// or is null when the channel has no array.
        /// </summary>
        public int[][] multiUVs;

        public int[][] MultiUVs
        {
            get
            {
                // Built lazily: SyncMultiUVID allocates the eight-slot outer array and keeps the
                // same reference, so later UpdateMultiUVID calls refresh these slots in place
                // after the channel arrays are reallocated.
                if (multiUVs == null)
                {
                    MultiUVChannelUVIDs.SyncMultiUVID(ref multiUVs);
                }

                return multiUVs;
            }
        }
        /// <summary>
        /// Channel 0 lives in EdLoop.uv, while channels StartMultiUVChannel up to MaxUVChannel - 1
        /// live in EdLoopMultiUVChannels.
        /// </summary>
        public const int DefaultUVChannel = 0;
        public const int StartMultiUVChannel = 1;
        public const int MaxUVChannel = 8;
        public const int MaxMultiUVCount = MaxUVChannel;
        public const byte ChannelChecker = 1;
        //멀티UV를 고려한다.
        public void Clone(EdLoopPool destPool)
        {
            // Array.Copy needs destPool.loops to be at least as long as loops, so destPool must
            // already be allocated to this size; the channel id arrays are copied, not shared.
            base.Clone(destPool);
            Array.Copy(loops, destPool.loops, loops.Length);
            destPool.MultiUVChannelUVIDs = MultiUVChannelUVIDs.Clone();
            if (destPool.multiUVs != null)
            {
                destPool.MultiUVChannelUVIDs.SyncMultiUVID(ref destPool.multiUVs);
            }
        }
        //destPool의 크기가 커졌을 때 초기화 할 부분을 위해 Copy를 작성하였다.
        public void Copy(EdLoopPool destPool)
        {
            base.Copy(destPool);
            Array.Copy(loops, destPool.loops, loops.Length);
            // Slots past the source length get a default EdLoop, so none of destPool's earlier
            // loop data survives there.
            if (loops.Length < destPool.loops.Length)
            {
                EdLoop nullloop = new EdLoop();
                for (int i = loops.Length; i < destPool.loops.Length; i++)
                {
                    destPool.loops[i] = nullloop;
                }
            }

            //디폴트 uv는 여기서 알 수 없으므로, uv를 업데이트 할수는 없다.
            destPool.MultiUVChannelUVIDs = MultiUVChannelUVIDs.Clone();
            if (destPool.multiUVs != null)
            {
                destPool.MultiUVChannelUVIDs.SyncMultiUVID(ref destPool.multiUVs);
            }
        }

        public void UpdateElement(System.Collections.Generic.List<EdElemHeader> headers, System.Collections.Generic.List<EdLoop> inLoops)
        {
            // Headers are updated first; headers[i] and inLoops[i] describe the same loop, so both
            // lists must be in the same order with at least headers.Count entries.
            UpdateElementHeaders(headers);
            for (int i = 0; i < headers.Count; i++)
            {
                int id = headers[i].id;
                loops[id].vertex = inLoops[i].vertex;
                loops[id].edge = inLoops[i].edge;
                loops[id].face = inLoops[i].face;
                loops[id].faceHole = inLoops[i].faceHole;
                loops[id].radialPrev = inLoops[i].radialPrev;
                loops[id].radialNext = inLoops[i].radialNext;
                loops[id].loopPrev = inLoops[i].loopPrev;
                loops[id].loopNext = inLoops[i].loopNext;
                loops[id].uv = inLoops[i].uv;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EdLoop Get(int id)
        {
            return loops[id];
        }
        public override void Empty()
        {
            base.Empty();
            // Channel arrays are dropped as well, but each channel keeps its enabled flag.
            loops = new EdLoop[0];
            MultiUVChannelUVIDs.Clear();
        }
        //JOIN을 위한 함수이다. loop는 모두 새롭게 id를 받는다.
        public void Join(EdLoopPool pool, EdElemOffset elemOffset)
        {
            // Copies every used slot, dead ones included, so source id i lands at i + lOffset with
            // its alive flag; ids go in ascending order, which Add relies on for arrayValidSize.
            for (int i = 0; i < pool.arrayValidSize; i++)
            {
                Add(i, pool.headers[i], pool.loops[i], elemOffset);
            }
        }

        public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            // lBuffer[i] gives how far alive loop i moves down, so it lands at i - lBuffer[i];
            // with loops 0 alive, 1 dead, 2 alive, loop 2 moves to id 1. Since newId never exceeds
            // i, moving in place never overwrites a loop that has not been read yet.
            int copiedId = -1;
            int count = 0;
            for (int i = 0; i < arrayValidSize; i++)
            {
                int referenceNewId = offsetBuffers.lBuffer[i];
                //죽은 것이 아니라면..
                if (IsAlive(i))
                {
                    Debug.Assert(referenceNewId != -1);
                    int newId = i - referenceNewId;
                    // Alive loops must land on consecutive ids with no gaps.
                    Debug.Assert(copiedId == -1 || newId - copiedId == 1);
                    loops[newId] = loops[i];
                    loops[newId].ApplyOffset(offsetBuffers);
                    // Each channel's UV id for this loop moves from slot i to newId and is shifted
                    // by the dead UV count in uBuffer.
                    MultiUVChannelUVIDs.ClearDead(i, newId, offsetBuffers);
                    copiedId = newId;
                    count++;
                }
            }
            // Shrinks loops and the channel arrays to the alive count while keeping the packed
            // data, then re-points the MultiUVs slots at the resized arrays.
            Array.Resize(ref loops, count);
            MultiUVChannelUVIDs.AllocArray(count, true);
            MultiUVChannelUVIDs.UpdateMultiUVID();
            ClearAndReduceSize(count);
        }
        //디시리얼라이즈에서만 사용한다. 
        internal void Deserialize(int id, int vertexID, int edgeID, int faceID, int uvID, int faceHoleID, int radialPrevID, int radialNextID, int loopPrevID, int loopNextID)
        {
            // Marks the id alive; loops must already be large enough to hold id.
            InitHeader(id, true);

            loops[id].vertex = vertexID;
            loops[id].edge = edgeID;
            loops[id].face = faceID;
            loops[id].uv = uvID;

            loops[id].faceHole = faceHoleID;
            loops[id].radialPrev = radialPrevID;
            loops[id].radialNext = radialNextID;
            loops[id].loopPrev = loopPrevID;
            loops[id].loopNext = loopNextID;
        }
        public void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            // Dead slots are skipped; every reference of an alive loop, including the four loop
            // links, is replaced through the mapper for its kind.
            for (int i = 0; i < loops.Length; ++i)
            {
                if (headers[i].alive)
                {
                    loops[i].vertex = idMapper.VertexIDMapper[loops[i].vertex];
                    loops[i].edge = idMapper.EdgeIDMapper[loops[i].edge];
                    loops[i].face = idMapper.FaceIDMapper[loops[i].face];
                    loops[i].uv = idMapper.UVIDMapper[loops[i].uv];
                    loops[i].faceHole = idMapper.FaceHoleIDMapper[loops[i].faceHole];
                    loops[i].radialPrev = idMapper.LoopIDMapper[loops[i].radialPrev];
                    loops[i].radialNext = idMapper.LoopIDMapper[loops[i].radialNext];
                    loops[i].loopPrev = idMapper.LoopIDMapper[loops[i].loopPrev];
                    loops[i].loopNext = idMapper.LoopIDMapper[loops[i].loopNext];
                }
            }
        }
        public void Add(int id, EdElemHeader header, EdLoop loop, EdElemOffset elemOffset)
        {
            // Example: with lOffset 100 and uOffset 20, source loop 3 with loopNext 4 and uv 7 is
            // written to slot 103 with loopNext 104 and uv 27.
            int addedId = id + elemOffset.lOffset;
            // Valid size follows the last id added, so calls must come in ascending id order;
            // SetNewSize is called once that size reaches the array length.
            arrayValidSize = addedId + 1;
            if (arrayValidSize >= loops.Length)
            {
                SetNewSize();
            }
            InitHeader(addedId, header.alive);
            if (header.alive)
            {
                // uv, face and faceHole keep -1 as the no-reference value, while vertex, edge and
                // the loop links are always offset.
                loops[addedId].vertex = loop.vertex + elemOffset.vOffset;
                loops[addedId].uv = loop.uv == -1 ? -1 : loop.uv + elemOffset.uOffset;
                loops[addedId].edge = loop.edge + elemOffset.eOffset;
                loops[addedId].face = loop.face == -1 ? -1 : loop.face + elemOffset.fOffset;
                loops[addedId].faceHole = loop.faceHole == -1 ? -1 : loop.faceHole + elemOffset.hOffset;
                loops[addedId].radialPrev = loop.radialPrev + elemOffset.lOffset;
                loops[addedId].radialNext = loop.radialNext + elemOffset.lOffset;
                loops[addedId].loopPrev = loop.loopPrev + elemOffset.lOffset;
                loops[addedId].loopNext = loop.loopNext + elemOffset.lOffset;
            }
        }


        protected override void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);


            // Loops and channel arrays get the same size so a loop id indexes all of them.
            loops = this.AllocArray(loops, size, keepData);
            MultiUVChannelUVIDs.AllocArray(size, keepData);
        }

        public bool GetMultiUVEnabled(int uvChannel)
        {
            // Channel 0 always reports enabled; both sides of the | are evaluated.
            return uvChannel == DefaultUVChannel | MultiUVChannelUVIDs.GetMultiUVEnabled(uvChannel);
        }

        public void SetMultiUVEnable(int uvChannel, bool isEnable)
        {
            if (uvChannel == DefaultUVChannel)
            {
                // The default channel cannot be turned off, so the call does nothing.
                Debug.Assert(isEnable);
                return;
            }
            // An enabled channel gets an array of the current capacity, so every allocated loop id
            // has a slot.
            MultiUVChannelUVIDs.SetMultiUVEnable(uvChannel, GetArrayCapacity(), isEnable);
        }
        //Loop중에서 해당 uv를 갖고 있는게 있는무 찾는다. (멀티 UV를 고려함).
        public bool ContainUV(int id, int uvID)
        {
            // The default uv is checked first; then only channels whose array is present and
            // non-empty are checked; id must be within those arrays.
            if (loops[id].uv == uvID)
            {
                return true;
            }
            for (int i = 0; i < MaxUVChannel; i++)
            {
                if (MultiUVs[i] != null && MultiUVs[i].Length != 0)
                {
                    if (MultiUVs[i][id] == uvID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void SetVertexID(int id, int vertexID)
        {
            loops[id].vertex = vertexID;
        }
        public int GetVertexID(int id)
        {
            return loops[id].vertex;
        }

        [Obsolete("멀티UV 이전 코드")]
        public void SetUVID(int id, int uvID)
        {
            loops[id].uv = uvID;
        }

        [Obsolete("멀티UV 이전 코드")]
        public int GetUVID(int id)
        {
            return loops[id].uv;
        }

        public void SetMultiUVChannelUVID(int id, int uvID, int uvChannel)
        {
            // Channel 0 is kept on EdLoop.uv; any other channel must be enabled so that its array
            // exists.
            if (uvChannel == DefaultUVChannel)
            {
                SetUVID(id, uvID);
            }
            else
            {
                MultiUVs[uvChannel][id] = uvID;
            }
        }

        public int GetMultiUVChannelUVID(int id, int uvChannel)
        {
            if (uvChannel == DefaultUVChannel)
            {
                return GetUVID(id);
            }
            return MultiUVs[uvChannel][id];
        }

        public void SetEdgeID(int id, int edgeID)
        {
            loops[id].edge = edgeID;
        }
        public int GetEdgeID(int id)
        {
            return loops[id].edge;
        }

        public void SetFaceID(int id, int faceID)
        {
            loops[id].face = faceID;
        }
        public int GetFaceID(int id)
        {
            return loops[id].face;
        }
        public void SetFaceHoleID(int id, int faceHoleID)
        {
            loops[id].faceHole = faceHoleID;
        }
        public int GetFaceHoleID(int id)
        {
            return loops[id].faceHole;
        }


        public void SetRadialPrevID(int id, int radialPrevID)
        {
            loops[id].radialPrev = radialPrevID;
        }
        public int GetRadialPrevID(int id)
        {
            return loops[id].radialPrev;
        }
        public void SetRadialNextID(int id, int radialNextID)
        {
            loops[id].radialNext = radialNextID;
        }
        public int GetRadialNextID(int id)
        {
            return loops[id].radialNext;
        }

        public void SetLoopPrevID(int id, int prevID)
        {
            loops[id].loopPrev = prevID;
        }
        public int GetLoopPrevID(int id)
        {
            return loops[id].loopPrev;
        }
        public void SetLoopNextID(int id, int nextID)
        {
            loops[id].loopNext = nextID;
        }
        public int GetLoopNextID(int id)
        {
            return loops[id].loopNext;
        }

        [Serializable]
        public class EdLoopMultiUVChannels
        {
            [SerializeField]
            public EdLoopMultiUVs[] multiUVs = new EdLoopMultiUVs[MaxUVChannel];

            /// <summary>
            /// All eight slots get an object, although the per-channel loops below start at channel
            /// 1.
            /// </summary>
            public EdLoopMultiUVChannels()
            {
                for(int i = 0; i < multiUVs.Length; i++)
                {
                    multiUVs[i] = new EdLoopMultiUVs();
                }
            }
            /// <summary>
            /// After SyncMultiUVID this is the same outer array as the pool's multiUVs; while it is
            /// null, UpdateMultiUVID does nothing.
            /// </summary>
            private int[][] multiUVID;
            public void SyncMultiUVID(ref int[][] multiUVID)
            {
                if(multiUVID == null)
                {
                    multiUVID = new int[MaxUVChannel][];
                }
                this.multiUVID = multiUVID;
                UpdateMultiUVID();
            }

            public void UpdateMultiUVID()
            {
                if (multiUVID != null)
                {
                    // Slot 0 is never written, because channel 0 has no array here.
                    for (int i = 1; i < MaxUVChannel; i++)
                    {
                        multiUVID[i] = multiUVs[i].MultiUVID;
                    }
                }
            }


            public EdLoopMultiUVChannels Clone()
            {
                
                // Channels 1 to 7 are copied with their enabled flag and their own copy of the id
                // array.
                EdLoopMultiUVChannels clone = new EdLoopMultiUVChannels();
                for (int i = 1; i < MaxUVChannel; i++)
                {
                    multiUVs[i].Clone(clone.multiUVs[i]);
                }
                return clone;
            }

            internal void ClearDead(int id, int offsetedID, EdElemDeadOffsetBuffers offsetBuffers)
            {
                for (int i = 1; i < MaxUVChannel; ++i)
                {
                    multiUVs[i].ClearDead(id, offsetedID, offsetBuffers);
                }
            }

            internal void Clear()
            {
                for (int i = 1; i < MaxUVChannel; i++)
                {
                    multiUVs[i].Clear();
                }
                UpdateMultiUVID();
            }

            internal void AllocArray(int size, bool keepData)
            {
                for (int i = 1; i < MaxUVChannel; i++)
                {
                    multiUVs[i].AllocArray(size, keepData);
                }
                UpdateMultiUVID();
            }
            internal bool GetMultiUVEnabled(int uvChannel)
            {
                return multiUVs[uvChannel].GetMultiUVEnabled();
            }
            internal void SetMultiUVEnable(int uvChannel, int arraySize, bool isEnable)
            {
                multiUVs[uvChannel].SetMultiUVEnable(arraySize, isEnable);
                UpdateMultiUVID();
            }

            [Serializable]
            public class EdLoopMultiUVs
            {
                public bool Enabled;
                public int[] MultiUVID;
                public void Clone(EdLoopMultiUVs dest)
                {
                    dest.Enabled = Enabled;
                    if (MultiUVID != null)
                    {
                        dest.MultiUVID = (int[])MultiUVID.Clone();
                    }
                    else
                    {
                        dest.MultiUVID = null;
                    }
                }

                public void Clear()
                {
                    MultiUVID = null;
                }

                public void ClearDead(int id, int offsetedID, EdElemDeadOffsetBuffers offsetBuffers)
                {
                    // Disabled channels are skipped and unassigned (-1) ids stay -1; otherwise the id is
                    // shifted down by the dead UV count before it, so id 9 with uBuffer[9] = 2
                    // becomes 7.
                    if (GetMultiUVEnabled() && MultiUVID[id] != -1)
                    {
                        MultiUVID[offsetedID] = MultiUVID[id] - offsetBuffers.uBuffer[MultiUVID[id]];
                    }
                    else if (GetMultiUVEnabled())
                    {
                        MultiUVID[offsetedID] = -1;
                    }
                }

                public bool GetMultiUVEnabled()
                {
                    return Enabled;
                }

                internal void SetMultiUVEnable(int arraySize, bool isEnable)
                {
                    // Enabling allocates an arraySize array filled with -1, meaning no UV;
                    // disabling drops the array; asking for the current state changes nothing.
                    if (!GetMultiUVEnabled() & isEnable)
                    {
                        Array.Resize(ref MultiUVID, arraySize);
                        UMXArray.Array.Fill(MultiUVID, -1);
                        Enabled = isEnable;
                    }
                    else if (GetMultiUVEnabled() && !isEnable)
                    {
                        MultiUVID = null;
                        Enabled = isEnable;
                    }

                }

                internal void AllocArray(int arraySize, bool keepData)
                {
                    // Disabled channels keep no array; keepData preserves existing ids, while a
                    // fresh array starts zero-filled.
                    if (GetMultiUVEnabled())
                    {
                        if (keepData)
                        {
                            Array.Resize(ref MultiUVID, arraySize);
                        }
                        else
                        {
                            MultiUVID = new int[arraySize];
                        }
                    }
                }
            }
        }

    }
}
