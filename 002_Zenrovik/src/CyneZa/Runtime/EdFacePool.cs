/*
 * Stores the face records of an editable mesh in a serialized array indexed by face ID, with
 * liveness kept in the base pool's headers, and gives per-face access to entry loop, entry hole,
 * material, UV-unwrap bits and smoothing mask. Smoothing groups are mirrored in a lazily built
 * cache of 32 hash sets, one per mask bit. Empty and OnAfterDeserialize drop this cache, ClearDead
 * rebuilds it at once, and SetSmoothingGroup, MarkSmoothingGroup, UnmarkSmoothingGroup and
 * UpdateElement keep it in step face by face. The unwrap byte holds one bit per UV channel and is
 * recomputed from the loop and UV pools of the EdMesh passed in. Join, Add, ClearDead and RemapIDs
 * shift or compact face IDs and the loop and hole IDs stored in each face.
 */
namespace Zenrovik.CyneZa.Runtime
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Editable Mesh 상의 면 Element(Edit Poly의 폴리곤 Element)입니다.
	/// </summary>
	[Serializable]
	public class EdFacePool : EdElemPool
	{
		/// <summary>
		/// Face records indexed by face ID; slots of dead faces stay in place until ClearDead
		/// compacts the array, so the code here checks IsAlive or headers[id].alive before reading
		/// them.
		/// </summary>
		[UnityEngine.SerializeField]
		EdFace[] faces;
		public const int stereoTriangles = 6;
		public const int NotUnwrapped = -1;

		/// <summary>
		/// One cache layer per bit of the int smoothing mask, so bit k of a face's mask means
		/// membership in group k.
		/// </summary>
		public const int SmoothingGroupMax = 32;
		/// <summary>
		/// Null means the cache has not been built; UpdateSmoothingGroup does nothing while it is
		/// null, and UpdateSmoothingGroupAll or SetFaceSmoothingGroup builds it.
		/// </summary>
		HashSet<int>[] smoothingGroupList = null;

        /// <summary>
        /// Returns the cache's own set for the group, not a copy, so later mask changes show up in
        /// it and edits made to it change the cache.
        /// </summary>
        public HashSet<int> GetSmoothingGroupFaces(int smoothingGroupID)
        {
            // Group IDs outside 0..31 return null instead of throwing.
            if (smoothingGroupID < 0 || smoothingGroupID >= SmoothingGroupMax)
            {
                return null;
            }

            // Builds the cache first if it is null, so the first query after Empty or
            // deserialization pays for a full scan of the faces.
            UpdateSmoothingGroupAll();
            return smoothingGroupList[smoothingGroupID];
        }

        /// <summary>
        /// Builds the cache only when it is null; an existing cache is left as it is, so masks
        /// written straight into the Faces array are not picked up unless UpdateSmoothingGroup is
        /// called for those faces.
        /// </summary>
        public void UpdateSmoothingGroupAll()
        {
            if (smoothingGroupList == null)
            {
                smoothingGroupList = new HashSet<int>[SmoothingGroupMax];
                for (int layer = 0; layer < SmoothingGroupMax; layer++)
                {
                    smoothingGroupList[layer] = new HashSet<int>();
                }
                // Dead faces are skipped, so they never appear in any group.
                for (int faceID = 0; faceID < faces.Length; faceID++)
                {
                    if (IsAlive(faceID))
                    {
                        int renderableMask = faces[faceID].smoothingMask;
                        // Walks the mask from bit 0 upward; for example a mask of 0b101 puts the
                        // face into groups 0 and 2.
                        for (int layer = 0; layer < SmoothingGroupMax; layer++)
                        {
                            if ((renderableMask & 0x0001) == 0x0001)
                            {
                                smoothingGroupList[layer].Add(faceID);
                            }
                            renderableMask = renderableMask >> 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings one face's membership in all 32 sets into line with its current mask, adding it
        /// where the bit is set and removing it elsewhere; with no cache built it returns without
        /// work, since the next full build reads the masks anyway.
        /// </summary>
        public void UpdateSmoothingGroup(int faceID)
        {
            int renderableMask = faces[faceID].smoothingMask;
            if (smoothingGroupList != null)
            {
                for (int layer = 0; layer < SmoothingGroupMax; layer++)
                {
                    if ((renderableMask & 0x0001) == 0x0001)
                    {
                        if (smoothingGroupList[layer].Contains(faceID) == false)
                        {
                            smoothingGroupList[layer].Add(faceID);
                        }
                    }
                    else
                    {
                        if (smoothingGroupList[layer].Contains(faceID))
                        {
                            smoothingGroupList[layer].Remove(faceID);
                        }
                    }
                    renderableMask = renderableMask >> 1;
                }
            }
        }

        /// <summary>
        /// When no cache exists, puts every live face into group 0 alone, overwriting whatever
        /// masks they had; if the cache already exists it changes nothing.
        /// </summary>
        public void SetFaceSmoothingGroup()
        {
            if (smoothingGroupList == null)
            {
                smoothingGroupList = new HashSet<int>[SmoothingGroupMax];
                for (int layer = 0; layer < SmoothingGroupMax; layer++)
                {
                    smoothingGroupList[layer] = new HashSet<int>();
                }

                for (int faceID = 0; faceID < faces.Length; faceID++)
                {
                    if (IsAlive(faceID))
                    {
                        faces[faceID].smoothingMask = 0x0001;
                        smoothingGroupList[0].Add(faceID);
                    }
                }
            }
        }

        protected override int ArrayOldCapacity
        {
            get
            {
                return faces.Length;
            }
        }

        /// <summary>
        /// Element로의 array입니다.
        /// Note: 델타 해서 복사 캐싱과는 어울리지 않음. 하지만 queue에는 들어 갈 수 있음.
        /// </summary>
        public EdFace[] Faces
        {
            get
            {
                return faces;
            }
        }

        /// <summary>
        /// Element의 모든 것을 복제합니다.
        /// </summary>
        /// <param name="destPool">    복제대상.</param>
        public void Clone(EdFacePool destPool)
        {
            // Base state is copied first; Array.Copy needs destPool.faces to be at least as long
            // as this array, otherwise it throws.
            base.Clone(destPool);
            Array.Copy(faces, destPool.faces, faces.Length);
            // Destination slots past this pool's length are reset to default so no stale faces
            // survive the copy.
            if(faces.Length < destPool.faces.Length)
            {
                EdFace virtualData;
                virtualData = default(EdFace);
                for (int i = faces.Length; i < destPool.faces.Length; i++)
                {
                    destPool.faces[i] = virtualData;
                }
            }

            if (smoothingGroupList != null)
            {
                if (destPool.smoothingGroupList == null)
                {
                    destPool.smoothingGroupList = new HashSet<int>[SmoothingGroupMax];
                }

                // Each layer gets a new set so later edits to one pool's groups don't reach the
                // other.
                for (int layer = 0; layer < SmoothingGroupMax; layer++)
                {
                    destPool.smoothingGroupList[layer] = new HashSet<int>(smoothingGroupList[layer]);
                }
            }
            else
            {
                // A null source cache leaves the destination null too, so it is rebuilt on its
                // next query.
                destPool.smoothingGroupList = null;
            }
        }

        /// <summary>
        /// Element의 모든 것을 복제합니다.
        /// </summary>
        /// <param name="destPool">    복제대상.</param>
        public void Copy(EdFacePool destPool)
        {
            // Same steps as Clone: base state, face array with its tail reset to default, then a
            // per-layer copy of the smoothing cache.
            base.Copy(destPool);

            Array.Copy(faces, destPool.faces, faces.Length);
            if (faces.Length < destPool.faces.Length)
            {
                EdFace virtualData;
                virtualData = default(EdFace);
                for (int i = faces.Length; i < destPool.faces.Length; i++)
                {
                    destPool.faces[i] = virtualData;
                }
            }

            if (smoothingGroupList != null)
            {
                if (destPool.smoothingGroupList == null)
                {
                    destPool.smoothingGroupList = new HashSet<int>[SmoothingGroupMax];
                }

                for (int layer = 0; layer < SmoothingGroupMax; layer++)
                {
                    destPool.smoothingGroupList[layer] = new HashSet<int>(smoothingGroupList[layer]);
                }
            }
            else
            {
                destPool.smoothingGroupList = null;
            }
        }

        /// <summary>
        /// headers and inFaces are parallel lists: entry i of inFaces is written into the face
        /// named by headers[i].id after the headers themselves are applied.
        /// </summary>
        public void UpdateElement(EdMesh edMesh, List<EdElemHeader> headers, List<EdFace> inFaces)
        {
            UpdateElementHeaders(headers);
            for (int i = 0; i < headers.Count; i++)
            {
                int id = headers[i].id;
                faces[id].renderableFlags = inFaces[i].renderableFlags;
                faces[id].entryLoop = inFaces[i].entryLoop;
                faces[id].entryHole = inFaces[i].entryHole;
                faces[id].smoothingMask = inFaces[i].smoothingMask;
                faces[id].unwrappedChannel = inFaces[i].unwrappedChannel;
                faces[id].matID = inFaces[i].matID;

                // Keeps the smoothing cache in step with the smoothingMask just copied in.
                UpdateSmoothingGroup(id);
            }
        }

        /// <summary>
        /// 물리적 UV데이터 채널에 대한 이상 검출하고 이를 복원한다.
        /// </summary>
        /// <param name="edMesh"></param>
        /// <returns>데이터 이상이 감지되었다면 true, 아니면 false </returns>
        public bool UpdateUVChecker(EdMesh edMesh)
        {
            // Only channels 1 and up are checked by both passes; channel 0 UV IDs are left alone.
            EdUVPool uvpool = edMesh.UVPool;
            bool isUpdated = false;

            // 1) 논리적 UV가 물리적 UV를 넘는 경우. 깨진 논리적UV를 채널 전체에 대하여 삭제한다.
            foreach (int id in new LoopIter(edMesh))
            {
                for (int c = 1; c < EdLoopPool.MaxUVChannel; ++c)
                {
                    if (edMesh.LoopPool.GetMultiUVEnabled(c))
                    {
                        int uvid = edMesh.LoopPool.GetMultiUVChannelUVID(id, c);
                        if (uvid != -1)
                        {
                            // A loop pointing at a UV ID the UV pool no longer holds invalidates
                            // that channel for the loop's whole face, hole loops included.
                            if (uvpool.IsAlive(uvid) == false)
                            {
                                foreach (var fhLoopID in new FaceAndHoleLoopIter(edMesh, edMesh.LoopPool.GetFaceID(id)))
                                {
                                    edMesh.LoopPool.SetMultiUVChannelUVID(fhLoopID, -1, c);
                                }
                                // Counted as a change even if the face's other loops were already
                                // at -1.
                                isUpdated = true;
                            }
                        }
                    }
                }
            }

            // 2) 채널 전체 참조가 끊김. 채널 전체 폴리곤의 논리적 UV 소실
            foreach (int faceID in new FaceIter(edMesh))
            {
                for (int c = 1; c < EdLoopPool.MaxUVChannel; ++c)
                {
                    if (edMesh.LoopPool.GetMultiUVEnabled(c))
                    {
                        // Set when any loop of the face or its holes refers to a UV that is not
                        // alive on this channel; the face then loses the channel on every loop.
                        bool isValid = false;
                        foreach (var id in new FaceAndHoleLoopIter(edMesh, faceID))
                        {
                            if (uvpool.IsAlive(edMesh.LoopPool.GetMultiUVChannelUVID(id, c)) == false)
                            {
                                isValid = true;
                                break;
                            }
                        }
                        if (isValid == true)
                        {
                            foreach (var id in new FaceAndHoleLoopIter(edMesh, faceID))
                            {
                                // Only loops that still had a live UV count as a change, so a face
                                // whose loops all lacked a live UV is cleared without setting the
                                // result.
                                if (uvpool.IsAlive(edMesh.LoopPool.GetMultiUVChannelUVID(id, c)) == true)
                                {
                                    isUpdated = true;
                                }
                                edMesh.LoopPool.SetMultiUVChannelUVID(id, -1, c);
                            }
                        }
                    }
                }
            }

            // True if either pass cleared at least one live reference.
            return isUpdated;
        }

        /// <summary>
        /// 재접힘 채널(Unfold Channel)을 지웁니다. uv0의 Unwrapped 상태는 가지고 있습니다.
        /// </summary>
        /// <param name="id"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateUnwrappedUV0(EdMesh mesh, int id)
        {
            int entryLoopID = GetEntryLoopID(id);
            ref EdFace face = ref faces[id];
            // Overwrites the whole byte with 0x01 or 0x00 from the entry loop's channel-0 UV,
            // clearing every higher channel bit; callers therefore run this before UpdateUnwrapped
            // sets those bits again.
            face.unwrappedChannel = ((mesh.LoopPool.GetUVID(entryLoopID) != -1) ? (byte)0x01 : (byte)0x00);
        }

        /// <summary>
        /// Only ORs bits in: a face whose entry loop has a live UV on uvChannel gets channelAdd
        /// set, and nothing is cleared here, so clearing relies on UpdateUnwrappedUV0 having reset
        /// the byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateUnwrapped(EdMesh mesh, int id, int uvChannel, byte channelAdd)
        {
            int entryLoopID = GetEntryLoopID(id);
            if (mesh.UVPool.IsAlive(mesh.LoopPool.GetMultiUVChannelUVID(entryLoopID, uvChannel)))
            {
                faces[id].unwrappedChannel |= channelAdd;
            }
        }

        /// <summary>
        /// 재접힘 채널(Unfold Channel)을 업데이트 합니다.
        /// </summary>
        public void UpdateUnwrappedChannel(EdMesh mesh)
        {
            // Two passes over all slots: channel 0 first resets each live face's byte, then each
            // enabled higher channel adds its bit; swapping the order would wipe the higher bits.
            for (int i = 0; i < faces.Length; i++)
            {
                if (headers[i].alive)
                {
                    UpdateUnwrappedUV0(mesh, i);
                }
            }

            for (int c = 1; c < EdLoopPool.MaxUVChannel; c++)
            {
                if (mesh.LoopPool.GetMultiUVEnabled(c))
                {
                    // Bit c of the byte marks channel c; for c = 3 this is 0b1000.
                    byte channelAdd = (byte)(1 << c);
                    for (int i = 0; i < faces.Length; i++)
                    {
                        if (headers[i].alive)
                        {
                            UpdateUnwrapped(mesh, i, c, channelAdd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 재접힘 채널(Unfold Channel)을 업데이트 합니다.
        /// </summary>
        /// <param name="faceID"></param>
        public void UpdateUnwrappedChannel(EdMesh mesh, int faceID)
        {
            // Same two steps for a single face; a dead face is left untouched.
            if (headers[faceID].alive)
            {
                UpdateUnwrappedUV0(mesh, faceID);

                for (int c = 1; c < EdLoopPool.MaxUVChannel; c++)
                {
                    if (mesh.LoopPool.GetMultiUVEnabled(c))
                    {
                        byte channelAdd = (byte)(1 << c);
                        if (headers[faceID].alive)
                        {
                            UpdateUnwrapped(mesh, faceID, c, channelAdd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 재접힘 채널(Unfold Channel)을 업데이트 합니다.
        /// </summary>
        /// <param name="faceIDs"></param>
        public void UpdateUnwrappedChannel(EdMesh mesh, List<int> faceIDs)
        {
            // Same as the full update but over the listed IDs only; every ID must be a valid index
            // into the face array.
            for (int i = 0; i < faceIDs.Count; i++)
            {
                int faceID = faceIDs[i];
                if (headers[faceID].alive)
                {
                    UpdateUnwrappedUV0(mesh, faceID);
                }
            }

            for (int c = 1; c < EdLoopPool.MaxUVChannel; c++)
            {
                if (mesh.LoopPool.GetMultiUVEnabled(c))
                {
                    byte channelAdd = (byte)(1 << c);
                    for (int i = 0; i < faceIDs.Count; i++)
                    {
                        int faceID = faceIDs[i];
                        if (headers[faceID].alive)
                        {
                            UpdateUnwrapped(mesh, faceID, c, channelAdd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 재접힘 채널(Unfold Channel)을 업데이트 합니다.
        /// </summary>
        /// <param name="faceIDs"></param>
        public void UpdateUnwrappedChannel(EdMesh mesh, int[] faceIDs)
        {
            // Array form of the list overload, with the same two passes.
            for (int i = 0; i < faceIDs.Length; i++)
            {
                int faceID = faceIDs[i];
                if (headers[faceID].alive)
                {
                    UpdateUnwrappedUV0(mesh, faceID);
                }
            }

            for (int c = 1; c < EdLoopPool.MaxUVChannel; c++)
            {
                if (mesh.LoopPool.GetMultiUVEnabled(c))
                {
                    byte channelAdd = (byte)(1 << c);
                    for (int i = 0; i < faceIDs.Length; i++)
                    {
                        int faceID = faceIDs[i];
                        if (headers[faceID].alive)
                        {
                            UpdateUnwrapped(mesh, faceID, c, channelAdd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 역직렬화.
        /// </summary>
        /// <param name="id">            Id.</param>
        /// <param name="entryLoop">     입구 loop.</param>
        /// <param name="entryHole">     입구 hole.</param>
        /// <param name="renderableFlag">렌더flag.</param>
        internal void Deserialize(int id, int entryLoop, int entryHole, EEdRenderableFlag renderableFlag, int smoothingMask, int matID)
        {
            // Marks the header alive; unwrappedChannel is not written here and the smoothing cache
            // is not touched.
            InitHeader(id, true);
            faces[id].entryLoop = entryLoop;
            faces[id].entryHole = entryHole;
            faces[id].renderableFlags = renderableFlag;
            faces[id].smoothingMask = smoothingMask;
            faces[id].matID = matID;
        }

        /// <summary>
        /// pool의 기존 정보를 무시한다. 실행후 있는 정보는 파괴된다.
        /// </summary>
        public override void Empty()
        {
            // Drops all faces and the cache; a later smoothing query builds an empty cache.
            base.Empty();
            faces = new EdFace[0];
            smoothingGroupList = null;
        }

        /// <summary>
        /// Gets face by 식별자.
        /// </summary>
        /// <returns>The by identifier.</returns>
        /// <param name="id">식별자.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EdFace Get(int id)
        {
            return faces[id];
        }

        /// <summary>
        /// 다른 face resource pool과 통합한다.
        /// 제공된 ID에 따라 기존의 데이터에 추가할뿐입니다. 실제로, 지우고 복사하지 않습니다.
        /// </summary>
        /// <param name="pool">       Resource pool info.</param>
        /// <param name="elemOffset"></param>
        public void Join(EdFacePool pool, EdElemOffset elemOffset, Dictionary<int, int> materialOffset)
        {
            // With a non-empty material map, live faces get their material ID translated through
            // it.
            if (materialOffset != null
                && materialOffset.Count > 0)
            {
                for (int i = 0; i < pool.arrayValidSize; i++)
                {
                    if (pool.headers[i].alive == true)
                    {
                        if (materialOffset.TryGetValue(pool.faces[i].matID, out int matID) == true)
                        {
                            Add(i, pool.headers[i], pool.faces[i], elemOffset, matID);
                        }
                        else
                        {
                            // An unmapped material is logged and the face falls back to material
                            // 0.
                            UnityEngine.Debug.LogWarning($"Wrong material {pool.faces[i].matID}");
                            Add(i, pool.headers[i], pool.faces[i], elemOffset, 0);
                        }
                    }
                    else
                    {
                        // Dead faces are still added so IDs keep their positions; Add writes no
                        // face data for them, so the material passed is ignored.
                        Add(i, pool.headers[i], pool.faces[i], elemOffset, 0);
                    }

                }
            }
            else
            {
                // Without a map every face is passed to Add with material 0, so all live faces of
                // the joined pool end up on material 0.
                for (int i = 0; i < pool.arrayValidSize; i++)
                {
                    Add(i, pool.headers[i], pool.faces[i], elemOffset, 0);
                }
            }
        }

        /// <summary>
        /// Compacts live faces to the front using per-slot shift amounts from fBuffer; e.g. with
        /// faces 0 alive, 1 dead, 2 alive and fBuffer[2] = 1, face 2 moves to ID 1.
        /// </summary>
        public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            int oldID = -1;
            int tempAlive = 0;
            for (int i = 0; i < arrayValidSize; i++)
            {
                int newOffset = offsetBuffers.fBuffer[i];
                if (IsAlive(i))
                {
                    UnityEngine.Debug.Assert(newOffset != -1);
                    // newID is never above i, so writing faces[newID] only overwrites slots this
                    // loop has already read.
                    int newID = i - newOffset;
                    // New IDs must follow one another with no gaps.
                    UnityEngine.Debug.Assert(oldID == -1 || newID - oldID == 1);
                    faces[newID] = faces[i];
                    faces[newID].ApplyOffset(offsetBuffers);
                    oldID = newID;
                    ++tempAlive;
                }
            }
            // The array shrinks to the number of live faces, and the header storage is reduced to
            // the same count.
            Array.Resize(ref faces, tempAlive);
            ClearAndReduceSize(tempAlive);
            // Face IDs have changed, so the cache is discarded and rebuilt from the compacted
            // masks.
            smoothingGroupList = null;
            UpdateSmoothingGroupAll();
        }

        /// <summary>
        /// Rewrites each live face's entry loop and entry hole through the mapper arrays, indexing
        /// them by the old IDs.
        /// </summary>
        public void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            for (int id = 0; id < faces.Length; id++)
            {
                if (headers[id].alive)
                {
                    faces[id].entryLoop = idMapper.LoopIDMapper[faces[id].entryLoop];
                    faces[id].entryHole = idMapper.FaceHoleIDMapper[faces[id].entryHole];
                }
            }
        }

        /// <summary>
        /// Every live face's matID must be a key of remapperIDs, since the Dictionary indexer
        /// throws KeyNotFoundException otherwise; the result maps face ID to the previous material
        /// ID for faces whose material actually changed.
        /// </summary>
        public Dictionary<int, int> RemapMatIDs(Dictionary<int, int> remapperIDs)
        {
            var remappedIDs = new Dictionary<int, int>();
            for (int id = 0; id < faces.Length; id++)
            {
                if (headers[id].alive && faces[id].matID != remapperIDs[faces[id].matID])
                {
                    remappedIDs.Add(id, faces[id].matID);
                    faces[id].matID = remapperIDs[faces[id].matID];
                }
            }
            return remappedIDs;
        }

        /// <summary>
        /// 참조 Header와 참조 Element data 그리고 Element를 추가(Add) 합니다.
        /// 이 동안 pool도 크기가 변경 됨. (해당하는 id - pool 크기)만큼 늘어 남. 
        /// </summary>
        /// <param name="id">        Element identifier.</param>
        /// <param name="header">    header.</param>
        /// <param name="face">      Faces.</param>
        /// <param name="elemOffset"></param>
        public void Add(int id, EdElemHeader header, EdFace face, EdElemOffset elemOffset, int materialID)
        {
            // The source ID is shifted by fOffset; e.g. id 3 with fOffset 10 lands at 13.
            int newId = id + elemOffset.fOffset;
            // The valid size follows the last added ID, so faces are expected in ascending ID
            // order, as Join supplies them.
            arrayValidSize = newId + 1;
            // Growth is requested once the new valid size reaches the array length.
            if (arrayValidSize >= faces.Length)
            {
                SetNewSize();
            }

            // The header is written for dead faces too, but their face data is not.
            InitHeader(newId, header.alive);

            if (header.alive == true)
            {//alive한 face
                faces[newId].entryLoop = face.entryLoop + elemOffset.lOffset;
                // The entry loop is shifted by lOffset; the entry hole is shifted by hOffset
                // unless it is -1, which is kept unchanged.
                faces[newId].entryHole = face.entryHole != -1 ? face.entryHole + elemOffset.hOffset : -1;

                faces[newId].unwrappedChannel = face.unwrappedChannel;
                faces[newId].renderableFlags = face.renderableFlags;

                // The material comes from the caller rather than face.matID, and SetSmoothingGroup
                // updates the cache as the mask is copied.
                SetMatID(newId, materialID);
                SetSmoothingGroup(newId, face.smoothingMask);
            }
        }

        /// <summary>
        /// The face array is allocated with the same size and keepData flag passed to the base
        /// allocation.
        /// </summary>
        protected override void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);
            faces = AllocArray(faces, size, keepData);
        }

        /// <summary>
        /// 직렬화 작업 후, 호출합니다!!
        /// 여기서 원소 검사를 잘 해야 함.
        /// </summary>
        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // The cache is not serialized with the faces, so it is cleared here and rebuilt on the
            // next smoothing query.
            smoothingGroupList = null;
        }

        /// <summary>
        /// Sets the entry loop Id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="entryLoopID"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetEntryLoopID(int id, int entryLoopID)
        {
            faces[id].entryLoop = entryLoopID;
        }

        /// <summary>
        /// entry loop Id를 가져옵니다.
        /// </summary>
        /// <param name="id"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetEntryLoopID(int id)
        {
            return faces[id].entryLoop;
        }

        /// <summary>
        /// 입구ID.
        /// </summary>
        /// <param name="id">        Id.</param>
        /// <param name="entryHoleID">The entry hole id.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetEntryHoleID(int id, int entryHoleID)
        {
            faces[id].entryHole = entryHoleID;
        }

        /// <summary>
        /// Gets entry 구멍 Id.
        /// </summary>
        /// <returns>The entry hole identifier.</returns>
        /// <param name="id">식별자.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetEntryHoleID(int id)
        {
            return faces[id].entryHole;
        }

        /// <summary>
        /// Sets the unwrap flag.
        /// </summary>
        /// <param name="id">       Identifier.</param>
        /// <param name="bUnwrap">Set unfolded (Texture coordinates).</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetUnwrapFlag(int id, bool bUnwrap)
        {
            // Sets or clears only bit 0, the channel 0 flag, leaving the other channel bits alone.
            ref EdFace face = ref faces[id];
            face.unwrappedChannel = ((bUnwrap == true) ? (byte)(faces[id].unwrappedChannel | 0x01) :
                (byte)(faces[id].unwrappedChannel & 0b11111110));
        }

        /// <summary>
        /// Gets the unwrap flag.
        /// </summary>
        /// <returns>The unwrap flag.</returns>
        /// <param name="id">Identifier.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("멀티UV 이전 코드")]
        public bool GetUnwrapFlag(int id)
        {
            return (faces[id].unwrappedChannel & 0x01) == 0x01;
        }

        /// <summary>
        /// 재접힘 여부에 대한 Bit mask에서 uvChannel 비트를 켜거나 끕니다.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="unwrapped"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetUnwrapChannel(int id, bool unwrapped, int uvChannel)
        {
            if (unwrapped)
            {
                // For example uvChannel 2 sets or clears 0b100.
                faces[id].unwrappedChannel |= (byte)(1 << uvChannel);
            }
            else
            {
                faces[id].unwrappedChannel &= (byte)~(1 << uvChannel);
            }
        }

        /// <summary>
        /// 재접힘 여부에 대한 Bit mask을 입력합니다.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="unwrappdChannel"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetUnwrapChannel(int id, byte unwrappdChannel)
        {
            // Replaces all channel bits at once.
            faces[id].unwrappedChannel = unwrappdChannel;
        }

        /// <summary>
        /// 비트 마스크로 unwrap 여부를 가져옵니다.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetUnwrapChannel(int id)
        {
            return faces[id].unwrappedChannel;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetUnwrappedChannel(int id, int uvChannel)
        {
            // E.g. a byte of 0b101 gives true for channels 0 and 2 and false for channel 1.
            return (faces[id].unwrappedChannel & (1 << uvChannel)) != 0;
        }

        /// <summary>
        /// Sets material Id.
        /// </summary>
        /// <param name="id">        Id.</param>
        /// <param name="matID">     재료 #.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetMatID(int id, int matID)
        {
            faces[id].matID = matID;
        }

        /// <summary>
        /// Gets material Identifier.
        /// </summary>
        /// <returns>The material Id.</returns>
        /// <param name="id">Identifier.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetMatID(int id)
        {
            return faces[id].matID;
        }

        public int GetSmoothingMask(int id)
        {
            return faces[id].smoothingMask;
        }

        /// <summary>
        /// For each index i, picks a layer that none of the faces in notSmoothingFaces[i] use and
        /// adds every face in smoothingGroup[i] to it; notSmoothingFaces needs at least as many
        /// entries as smoothingGroup.
        /// </summary>
        public void SetSmoothingGroupFacesList(ref List<List<int>> smoothingGroup, ref List<HashSet<int>> notSmoothingFaces)
        {
            for (int i = 0; i < smoothingGroup.Count; i++)
            {
                int layerMask = 0x0;
                foreach(var id in notSmoothingFaces[i])
                {
                    // The OR of their masks is every layer already taken by those faces.
                    layerMask |= GetSmoothingMask(id);
                }

                // The result is a layer index, which MarkSmoothingGroup turns into a bit.
                int emptyMask = GetEmptyMask(layerMask);

                foreach(var id in smoothingGroup[i])
                {
                    MarkSmoothingGroup(id, emptyMask);
                }
            }
        }

        /// <summary>
        /// Returns the lowest layer among 0..3 whose bit is clear; e.g. a mask of 0b0011 gives 2,
        /// and when all four are set it returns 0.
        /// </summary>
        private int GetEmptyMask(int layerMask)
        {
            for (int layer = 0; layer < 4; layer++)
            {
                if ((1 << layer & layerMask) != (1 << layer))
                {
                    return layer;
                }
            }

            return 0;
        }

        private int LayerIndexToMask(int layerIndex)
        {
            return 1 << layerIndex;
        }

        public void SetSmoothingGroup(int id, int smoothingMask)
        {
            faces[id].smoothingMask = smoothingMask;
            UpdateSmoothingGroup(id);
        }

        /// <summary>
        /// Adds one layer bit, keeping the others, and refreshes the cache for the face.
        /// </summary>
        public void MarkSmoothingGroup(int id, int layerIndex)
        {
            faces[id].smoothingMask |= LayerIndexToMask(layerIndex);
            UpdateSmoothingGroup(id);
        }

        /// <summary>
        /// Clears one layer bit, keeping the others, and refreshes the cache.
        /// </summary>
        public void UnmarkSmoothingGroup(int id, int layerIndex)
        {
            faces[id].smoothingMask &= ~LayerIndexToMask(layerIndex);
            UpdateSmoothingGroup(id);
        }

        public bool IsSmoothingGroup(int id, int layerIndex)
        {
            // True if the face's mask has the layer's bit set.
            return (faces[id].smoothingMask & LayerIndexToMask(layerIndex)) != 0x0000000000000000;
        }
    }
}
