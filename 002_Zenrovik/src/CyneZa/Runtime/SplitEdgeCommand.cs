/*
 * Splits one mesh edge at a new position as a shelf command. InitailizeShelf backs up the edge and
 * records each face around it as vertex and UV ID lists, with -1 marking where the new vertex
 * goes. KillElement removes those faces and the edge, and CreateElement adds the new vertex and
 * UVs, then rebuilds each face and its holes with the gaps filled. An edge with no faces is
 * instead replaced by two edges through the new vertex. InitailizeShelf must run before the other
 * two, which read what it records.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    // split은 JSON으로 저장해야 하기 때문에 값만 가지고 사용하는 Element이다. 그러다보니 shelf 적재 방식이 조금 다르다.
    public class SplitEdgeCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        [field: SerializeField]
        public int EdgeID { get; set; }

        [field: SerializeField]
        public Vector3 NewPos { get; set; }

        [field: SerializeField]
        public List<int> OriginalFaceIDs { get; set; } = new List<int>();

        [field: SerializeField]
        public List<int> OnlyEdgesVertexIDs { get; set; } = new List<int>();

        [field: SerializeField]
        public int NewVertexID { get; private set; }

        public List<RecreateFaceData> OriginalFaceDatas = new List<RecreateFaceData>();

        [field: SerializeField]
        public List<int> NewUVIDs { get; set; } = new List<int>();
        /// <summary>
        /// Interpolated UVs for the new vertex, keyed by (split loop UV, previous loop UV); the
        /// ContainsKey check keeps one entry per key.
        /// </summary>
        public Dictionary<EdUVEdgeKey, Vector2> NewUVs = new Dictionary<EdUVEdgeKey, Vector2>(new EdUVEdgeKeyComparer());

        [field: SerializeField]
        public List<int> NewFaceIDs { get; set; } = new List<int>();

        public SplitEdgeCommand() { }
        public SplitEdgeCommand(int inEdgeID, Vector3 inNewPos)
        {
            EdgeID = inEdgeID;
            NewPos = inNewPos;
        }

        bool IEdMeshShelfExecutor.IsShelfOnly { get { return false; } }

        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            InitailizeShelf();
        }

        void IEdMeshShelfExecutor.KillElement()
        {
            KillElement();
        }

        void IEdMeshShelfExecutor.CreateElement()
        {
            CreateElement();
        }

        void IEdMeshShelfExecutor.ModifyElement()
        {
            // do nothing
        }

        void CheckSplitLoop(ref EdLoopHelper loop, ref List<int> vertexIDs, ref List<int> uvIDs)
        {
            // CollectFaceData appends the loop's own vertex after this call, so the -1 lands
            // between the previous vertex and this one. With face vertices [A, B, C] and B's loop
            // on the split edge, the list becomes [A, -1, B, C].
            if (loop.EdgeID == EdgeID)
            {
                vertexIDs.Add(-1);
                // 이 시점의 vertex ID 0, 1은 NewVertexID와 연결하는 방식으로 뭔가 만들어 질 것이다.
                // 엣지는 없다는 것으로 간주해서 없는 엣지로 새롭게 만든다.

                if (loop.UVID != -1)
                {
                    uvIDs.Add(-1);

                    EdUVEdgeKey uvAddedKey = new EdUVEdgeKey(loop.UVID, loop.GetPrevLoopUVID());

                    // The new UV is prevUV + dir * (|NewPos - prevPos| / |pos - prevPos|). With
                    // prev UV (0,0), UV (1,0), an edge of length 2 and NewPos at distance 0.5 from
                    // the previous vertex, the result is (0.25, 0).
                    if (!NewUVs.ContainsKey(uvAddedKey))
                    {
                        // ㅡ 나는 loop edge를 구한다.
                        Vector2 loopEdgeDir = loop.UV - loop.GetPrevLoopUV();
                        // ㅡ 이 edge의 길이를 구한다.
                        float loopEdgeDistance = Vector3.Distance(loop.VertexPos, loop.GetPrevLoopVertexPos());

                        // ㅡ 내 new position과의 거리를 구한다.
                        float newEdgeDistance = Vector3.Distance(NewPos, loop.GetPrevLoopVertexPos());

                        // ㅡ 이 거리 비율로 두 vertex 사이에서 어디에 위치할지 계산한 다음에 UV를 계산한다.
                        NewUVs.Add(uvAddedKey, loop.GetPrevLoopUV() + (loopEdgeDir.normalized * (loopEdgeDir.magnitude * newEdgeDistance / loopEdgeDistance)));
                    }
                }
            }
        }

        void InitailizeShelf()
        {
            GetShelf().BackupEdge(EdgeID);

            OriginalFaceIDs.Clear();
            OnlyEdgesVertexIDs.Clear();
            OriginalFaceDatas.Clear();
            NewUVIDs.Clear();
            NewUVs.Clear();

            EdEdgeHelper edgeHelper = new EdEdgeHelper(GetEdMesh(), EdgeID);
            // A loop ID of -1 is treated as an edge with no faces, and its two end vertices are
            // kept for rebuilding.
            if (edgeHelper.LoopID == -1)
            {
                OnlyEdgesVertexIDs.Add(edgeHelper.V0ID);
                OnlyEdgesVertexIDs.Add(edgeHelper.V1ID);
            }
            else
            {
                foreach (int radialLoopID in new RadialFaceIter(GetEdMesh(), EdgeID))
                {
                    // Values from RadialFaceIter are stored and used as face IDs, and each face's
                    // data is collected with CheckSplitLoop marking the gap.
                    OriginalFaceIDs.Add(radialLoopID);

                    RecreateFaceData faceData = new RecreateFaceData();
                    faceData.LoopChecker = CheckSplitLoop;
                    faceData.CollectFaceData(GetEdMesh(), radialLoopID);

                    OriginalFaceDatas.Add(faceData);
                }
            }
        }

        void KillElement()
        {
            // Faces are killed in the shelf and removed from the BVH together, and the edge is
            // killed after them.
            GetShelf().KillOnlyFaces(OriginalFaceIDs);
            GetShelf().KillOnlyEdge(EdgeID);

            GetEdMesh().KillFacesBVH(OriginalFaceIDs.ToList());
        }

        void CreateElement()
        {
            // The vertex is created first because each new UV is attached to its ID.
            NewVertexID = GetShelf().CreateVertex(NewPos);

            NewFaceIDs.Clear();

            Dictionary<EdUVEdgeKey, int> tempNewUVIDs = new Dictionary<EdUVEdgeKey, int>(new EdUVEdgeKeyComparer());
            // Each interpolated UV becomes a real UV, and tempNewUVIDs maps the same key to the
            // new ID for the face rebuild below.
            foreach (var keyPair in NewUVs)
            {
                int newUVID = GetShelf().CreateUV(keyPair.Value, NewVertexID);
                tempNewUVIDs.Add(keyPair.Key, newUVID);
            }

            if (OnlyEdgesVertexIDs.Count == 2)
            {
                GetShelf().CreateEdge(OnlyEdgesVertexIDs[0], NewVertexID, -1);
                GetShelf().CreateEdge(NewVertexID, OnlyEdgesVertexIDs[1], -1);
            }
            for (int faceDataIndex = 0; faceDataIndex < OriginalFaceDatas.Count; ++faceDataIndex)
            {
                int newUVID = -1;
                // The key is recovered from the neighbours of the gap: the entry after -1 is this
                // loop's UV and the entry before is the previous loop's UV, matching the order
                // used in CheckSplitLoop. With [p, -1, u, w], uvID0 is u and uvID1 is p. A gap at
                // index 0 wraps to the last entry through the modulo.
                int indexOfUVGap = OriginalFaceDatas[faceDataIndex].FaceUVIDs.IndexOf(-1);
                if (indexOfUVGap != -1)
                {
                    EdUVEdgeKey uvAddedKey = new EdUVEdgeKey();
                    uvAddedKey.uvID0 = OriginalFaceDatas[faceDataIndex].FaceUVIDs[(indexOfUVGap + 1) % OriginalFaceDatas[faceDataIndex].FaceUVIDs.Count];
                    uvAddedKey.uvID1 = OriginalFaceDatas[faceDataIndex].FaceUVIDs[(indexOfUVGap + OriginalFaceDatas[faceDataIndex].FaceUVIDs.Count - 1) % OriginalFaceDatas[faceDataIndex].FaceUVIDs.Count];
                    tempNewUVIDs.TryGetValue(uvAddedKey, out newUVID);
                }

                int newFaceID = GetShelf().CreateFace(
                    OriginalFaceDatas[faceDataIndex].FaceVertexIDs.ConvertAll<int>((id) => { return id == -1 ? NewVertexID : id; }),
                    OriginalFaceDatas[faceDataIndex].FaceUVIDs.ConvertAll<int>((id) => { return id == -1 ? newUVID : id; }),
                    OriginalFaceIDs[faceDataIndex]);
                NewFaceIDs.Add(newFaceID);

                // Holes are rebuilt on the new face with the same gap filling, and newUVID is
                // reset for each hole.
                for (int holeIndex = 0; holeIndex < OriginalFaceDatas[faceDataIndex].FaceHoleVertexIDs.Count; ++holeIndex)
                {
                    indexOfUVGap = OriginalFaceDatas[faceDataIndex].FaceHoleUVIDs[holeIndex].IndexOf(-1);
                    newUVID = -1;
                    if (indexOfUVGap != -1)
                    {
                        EdUVEdgeKey uvAddedKey = new EdUVEdgeKey();
                        uvAddedKey.uvID0 = OriginalFaceDatas[faceDataIndex].FaceHoleUVIDs[holeIndex][(indexOfUVGap + 1) % OriginalFaceDatas[faceDataIndex].FaceHoleUVIDs[holeIndex].Count];
                        uvAddedKey.uvID1 = OriginalFaceDatas[faceDataIndex].FaceHoleUVIDs[holeIndex][(indexOfUVGap + OriginalFaceDatas[faceDataIndex].FaceHoleUVIDs[holeIndex].Count - 1) % OriginalFaceDatas[faceDataIndex].FaceHoleUVIDs[holeIndex].Count];
                        tempNewUVIDs.TryGetValue(uvAddedKey, out newUVID);
                    }

                    GetShelf().CreateHoleInFace(
                        newFaceID,
                        OriginalFaceDatas[faceDataIndex].FaceHoleVertexIDs[holeIndex].ConvertAll<int>((id) => { return id == -1 ? NewVertexID : id; }),
                        OriginalFaceDatas[faceDataIndex].FaceHoleUVIDs[holeIndex].ConvertAll<int>((id) => { return id == -1 ? newUVID : id; }),
                        -1);
                }
            }

            // The rebuilt faces are added to the BVH after all of them exist.
            GetEdMesh().AddFaceBVH(NewFaceIDs.ToList());
        }

        // face가 없어질 경우는 불가능하다. 원칙적으로 4면이 모두 생성된다.
        public int GetNewFaceID(int originalFaceID)
        {
            // Faces not touched by the split map to themselves.
            int index = OriginalFaceIDs.IndexOf(originalFaceID);
            if (index == -1)
            {
                return originalFaceID;
            }
            return NewFaceIDs[index];
        }
    }
}
