/*
 * Keeps the pre-edit values of chosen mesh elements so that an edit on an EdMesh can be undone,
 * storing them through the inherited EdMeshBackup. Callers first register element IDs with the
 * Record methods. They then call RecordEnd to save exactly those elements, or RecordEndShelf to
 * save them together with their connected vertices, edges, loops, faces, holes and UVs. Both
 * finish in UpdateDictionary, which maps each saved vertex and UV ID to its index in the backup
 * arrays and gathers the faces touching the saved vertices. UpdateModified later uses those maps
 * to copy current positions, weights, UVs and colours into the saved arrays, while
 * RecordArrayCapacity and ResetCapaticy keep and restore the largest pool capacities seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime{
    /* 
    EdMeshModifiedは，EdMeshの編集前の値を覚書したもの．
    EdMeshにおける操作のUndo操作において利用される．
     */
    [Serializable]
    public class EdMeshModified : EdMeshBackup{
        /// <summary>
        /// Maps a mesh vertex ID to its index in the inherited per-vertex arrays (Positions,
        /// BoneWeights, Colors); UpdateDictionary fills it and ClearIDSet empties it.
        /// </summary>
        private Dictionary<int, int> UpdateVertexIDSet {get; set;} = new Dictionary<int, int>();

        /// <summary>
        /// Faces that hold a loop on any saved vertex; UpdateModified marks these for a full cache
        /// rebuild when positions are refreshed.
        /// </summary>
        private HashSet<int> UpdateFaceIDSet {get; set;} = new HashSet<int>();

        /// <summary>
        /// Maps a mesh UV ID to its index in UVCoords, built the same way as UpdateVertexIDSet.
        /// </summary>
        private Dictionary<int, int> UpdateUVIDSet {get; set;} = new Dictionary<int, int>();

        /// <summary>
        /// IDs registered by the Record methods, read by RecordEnd or RecordEndShelf; it is emptied
        /// together with the update maps.
        /// </summary>
        private EdMeshIDSet recordIDSet = new EdMeshIDSet();
        
        /// <summary>
        /// Largest pool capacities seen by RecordArrayCapacity; ResetCapaticy reallocates the pools
        /// to these sizes.
        /// </summary>
        public int VertexSize, EdgeSize, LoopSize, FaceSize, FaceHoleSize, UVSize;

        public EdMeshIDSet RecordIDSet => recordIDSet;

        /// <summary>
        /// Refreshes the saved values from the current mesh for each attribute selected in hint,
        /// writing each element's value at the backup index its map holds.
        /// </summary>
        public void UpdateModified(EdMesh edMesh, EdBuildHint hint)
        {
            // Brings the ID-to-index maps up to date first, because every loop below indexes the
            // saved arrays through them.
            UpdateDictionary(edMesh);
            if ((hint & EdBuildHint.Positions) != 0) {
                foreach (var pair in UpdateVertexIDSet) {
                    // The key is the mesh vertex ID read from the pool; the value is the slot in
                    // the backup array that receives it.
                    Positions[pair.Value] = edMesh.VertexPool.GetPos(pair.Key);
                }
                foreach (var faceID in UpdateFaceIDSet) {
                    // Moved vertices change the faces around them, so each such face gets
                    // EdFaceHint.All on the mesh cache.
                    edMesh.MeshCache.MarkHintFace(faceID, EdFaceHint.All);
                }
            }

            // Weights and colours are copied only when the mesh has them enabled; UVs are copied
            // with no such check.
            if ((hint & EdBuildHint.Weight) != 0 && edMesh.IsBoneWeightsEnabled()) {
                foreach (var pair in UpdateVertexIDSet) {
                    BoneWeights[pair.Value] = edMesh.VertexPool.GetBoneWeight(pair.Key);
                }
            }

            if ((hint & EdBuildHint.UVs) != 0) {
                foreach (var pair in UpdateUVIDSet) {
                    UVCoords[pair.Value] = edMesh.UVPool.GetUV(pair.Key);
                }
            }

            if ((hint & EdBuildHint.Colors) != 0 && edMesh.VertexPool.IsColorsEnabled) {
                foreach (var pair in UpdateVertexIDSet) {
                    Colors[pair.Value] = edMesh.VertexPool.GetColor(pair.Key);
                }
            }
        }

        public void Clear()
        {
            // Empties the inherited backup data and then the maps and the record set, so the
            // object can record a new edit from scratch.
            Empty();
            ClearIDSet();
        }

        private void ClearIDSet()
        {

            UpdateVertexIDSet.Clear();
            UpdateFaceIDSet.Clear();
            UpdateUVIDSet.Clear();

            RecordIDSet.Clear();   
        }

        protected override void UpdateIDSet()
        {
            base.UpdateIDSet();
            // Whenever the base class refreshes its ID set, the index maps and the record set are
            // emptied; UpdateDictionary refills the maps later because their counts no longer
            // match the saved arrays.
            ClearIDSet();
        }
        /** 保存する頂点記録*/
        public void RecordVertex(int vertexID, EdMesh edMesh) => RecordIDSet.VertexIDSet.Add(vertexID);
        /// <summary>
        /// Each Record method only adds the ID to its set, so a repeated ID is kept once, and
        /// nothing is read from the mesh until RecordEnd or RecordEndShelf.
        /// </summary>
        public void RecordEdge(int edgeID) => RecordIDSet.EdgeIDSet.Add(edgeID);
        public void RecordLoop(int loopID) => RecordIDSet.LoopIDSet.Add(loopID);
        public void RecordFace(int faceID) => RecordIDSet.FaceIDSet.Add(faceID);
        public void RecordFaceHole(int faceHoleID) => RecordIDSet.FaceHoleIDSet.Add(faceHoleID);
        public void RecordUV(int uvID) => RecordIDSet.UVIDSet.Add(uvID);

        public bool ResetCapaticy(EdMesh edMesh)
        {
            // change is true when any recorded size exceeds the pool's current capacity, e.g.
            // VertexSize 128 against a capacity of 64; it is computed before the AllocHeap calls.
            bool change = (VertexSize > edMesh.VertexPool.ArrayCapacity) ||
                (EdgeSize > edMesh.EdgePool.ArrayCapacity) || (LoopSize > edMesh.LoopPool.ArrayCapacity) ||
                (FaceSize > edMesh.FacePool.ArrayCapacity) || (FaceHoleSize > edMesh.FaceHolePool.ArrayCapacity) ||
                (UVSize > edMesh.UVPool.ArrayCapacity);
            // Every pool is reallocated to its recorded size whether or not it differed, and the
            // mesh cache pools are synchronised afterwards.
            edMesh.VertexPool.AllocHeap(VertexSize, true);
            edMesh.EdgePool.AllocHeap(EdgeSize, true);
            edMesh.LoopPool.AllocHeap(LoopSize, true);
            edMesh.FacePool.AllocHeap(FaceSize, true);
            edMesh.FaceHolePool.AllocHeap(FaceHoleSize, true);
            edMesh.UVPool.AllocHeap(UVSize, true);
            edMesh.MeshCache.SyncAllCachePool();

            return change;
        }

        public void RecordArrayCapacity(EdMesh edMesh)
        {
            // Each size only grows to the larger of the stored value and the current capacity,
            // e.g. VertexSize 100 with capacity 64 stays 100, while capacity 256 raises it to 256.
            if (VertexSize < edMesh.VertexPool.ArrayCapacity) { VertexSize = edMesh.VertexPool.ArrayCapacity; }
            if (EdgeSize < edMesh.EdgePool.ArrayCapacity) { EdgeSize = edMesh.EdgePool.ArrayCapacity; }
            if (LoopSize < edMesh.LoopPool.ArrayCapacity) { LoopSize = edMesh.LoopPool.ArrayCapacity; }
            if (FaceSize < edMesh.FacePool.ArrayCapacity) { FaceSize = edMesh.FacePool.ArrayCapacity; }
            if (FaceHoleSize < edMesh.FaceHolePool.ArrayCapacity) { FaceHoleSize = edMesh.FaceHolePool.ArrayCapacity; }
            if (UVSize < edMesh.UVPool.ArrayCapacity) { UVSize = edMesh.UVPool.ArrayCapacity; }
        }

        /// <summary>
        /// Saves exactly the recorded elements through the inherited Save methods, in the order
        /// vertices, edges, loops, faces, holes, UVs, then rebuilds the index maps.
        /// </summary>
        public void RecordEnd(EdMesh edMesh)
        {
            // 頂点
            foreach (int vertexID in RecordIDSet.VertexIDSet) {
                SaveVertex(vertexID, edMesh);
            }

            // 辺
            foreach (int edgeID in RecordIDSet.EdgeIDSet) {
                SaveEdge(edgeID, edMesh);
            }

            // ループ
            foreach (int loopID in RecordIDSet.LoopIDSet)
            {
                SaveLoop(loopID, edMesh);
            }

            // 面
            foreach (int faceID in RecordIDSet.FaceIDSet) {
                SaveFace(faceID, edMesh);
            }
            
            // ホール
            foreach (int faceHoleID in RecordIDSet.FaceHoleIDSet) {
                SaveFaceHole(faceHoleID, edMesh);
            }

            // UV辺
            foreach (int uvID in RecordIDSet.UVIDSet) {
                SaveUV(uvID, edMesh);
            }
            
            UpdateDictionary(edMesh);
        }

        /// <summary>
        /// Same order as RecordEnd, but each recorded ID goes through its SaveShelf method, which
        /// also adds connected elements through the inherited Add methods.
        /// </summary>
        public void RecordEndShelf(EdMesh edMesh)
        {
            // 頂点
            foreach (int vertexID in RecordIDSet.VertexIDSet) {
                SaveShelfVertex(vertexID, edMesh);
            }

            // 辺
            foreach (int edgeID in RecordIDSet.EdgeIDSet) {
                SaveShelfEdge(edgeID, edMesh);
            }

            // ループ
            foreach (int loopID in RecordIDSet.LoopIDSet) {
                SaveShelfLoop(loopID, edMesh);
            }

            // 面
            foreach (int faceID in RecordIDSet.FaceIDSet) {
                SaveShelfFace(faceID, edMesh);
            }
            
            // ホール
            foreach (int faceHoleID in RecordIDSet.FaceHoleIDSet) {
                SaveShelfFaceHole(faceHoleID, edMesh);
            }

            // UV辺
            foreach (int uvID in RecordIDSet.UVIDSet) {
                SaveShelfUV(uvID, edMesh);
            }

            UpdateDictionary(edMesh);
        }

        public void SaveShelfVertex(int vertexID, EdMesh edMesh)
        {
            var vertexHelper = new EdVertexHelper(edMesh, vertexID);
            // An isolated or dead vertex is saved directly; a vertex with edges is covered instead
            // by saving every edge in its disk cycle.
            if (vertexHelper.IsSingle() || !vertexHelper.IsAlive) {
                AddVertex(vertexID, edMesh);
            }
            else {
                foreach (var edgeID in new DiskEdgeIter(edMesh, vertexID)) {
                    AddEdge(edgeID, edMesh);
                }
            }
        }

        public void SaveShelfEdge(int edgeID, EdMesh edMesh)
        {
            var edgeHelper = new EdEdgeHelper(edMesh, edgeID);
            // A dead edge is saved on its own and no neighbours are walked.
            if (!edgeHelper.IsAlive) {
                AddEdge(edgeID, edMesh);
                return;
            }

            // When IsSingle holds, the edge and both end vertices are saved, and every other edge
            // at those vertices is saved with its vertices if it is single too, or else through
            // the faces around it.
            if (edgeHelper.IsSingle()) {
                AddEdge(edgeID, edMesh);
                AddVertex(edgeHelper.V0ID, edMesh);
                AddVertex(edgeHelper.V1ID, edMesh);

                // 辺の両端の対象とのエッジに含める
                foreach (var vertexID in new[] { edgeHelper.V0ID, edgeHelper.V1ID }) {
                    foreach (var edgeID1 in new DiskEdgeIter(edMesh, vertexID)) {
                        var edgeHelper1 = new EdEdgeHelper(edMesh, edgeID1);
                        if (edgeID1 == edgeID) {
                            continue;  // 自分
                        }

                        // 単独ならば
                        if (edgeHelper1.IsSingle() ) {
                            AddEdge(edgeID1, edMesh);
                            //辺の接続している頂点も保存
                            AddVertex(edgeHelper1.V0ID, edMesh);
                            AddVertex(edgeHelper1.V1ID, edMesh); 
                        }
                        else {
                            // 境界線や内部の辺ならば
                            foreach (int faceID in new RadialFaceIter(edMesh, edgeID1)) {
                                AddFace(faceID, edMesh);
                            }
                        }
                    }
                }

            }
            else {
                // 境界線や内部の辺ならば
                foreach (int faceID in new RadialFaceIter(edMesh, edgeID)) {
                    AddFace(faceID, edMesh);
                }
            }
        }

        public void SaveShelfFace(int inFaceID, EdMesh edMesh)
        {
            // The face ID is saved even when the face is dead; only a live face has its loops and
            // holes walked.
            AddFace(inFaceID, edMesh);
            if (!edMesh.FacePool.IsAlive(inFaceID)) {
                return;
            }

            foreach (int loopID in new FaceLoopIter(edMesh, inFaceID)) {
                AddLoop(loopID, edMesh);
            }

            foreach (int faceHoleID in new FaceHoleInFaceIter(edMesh, inFaceID)) {
                AddFaceHole(faceHoleID, edMesh);
            }
        }

        public void SaveShelfFaceHole(int inFaceHoleID, EdMesh edMesh)
        {
            // The hole ID is always saved; its boundary loops are walked only while it is alive.
            AddFaceHole(inFaceHoleID, edMesh);
            if (!edMesh.FaceHolePool.IsAlive(inFaceHoleID)) {
                return;
            }

            foreach (int loopID in new FaceHoleLoopIter(edMesh, inFaceHoleID)) {
                AddLoop(loopID, edMesh);
            }
        }

        protected void SaveShelfLoop(int inLoopID, EdMesh edMesh)
        {
            AddLoop(inLoopID, edMesh);
            if (!edMesh.LoopPool.IsAlive(inLoopID)) {
                return;
            }
            // The loop's edge is the starting point for both passes below.
            int edgeID = edMesh.LoopPool.GetEdgeID(inLoopID);

            // ループに接続している面を列挙
            foreach (int faceID in new RadialFaceIter(edMesh, edgeID)) {
                AddFace(faceID, edMesh);

                // 面に含まれるループ＆頂点
                foreach (int loopID1 in new FaceLoopIter(edMesh, faceID)) {
                    AddVertex(edMesh.LoopPool.GetVertexID(loopID1), edMesh);
                    AddEdge(edMesh.LoopPool.GetEdgeID(loopID1), edMesh);
                    AddLoop(loopID1, edMesh);
                    AddUV(edMesh.LoopPool.GetUVID(loopID1), edMesh);
                    int holeID = edMesh.LoopPool.GetFaceHoleID(loopID1);
                    if (holeID != -1) {
                        AddFaceHole(holeID, edMesh);
                    }
                }

                // 面に含まれるホール
                foreach (int holeID in new FaceHoleInFaceIter(edMesh, faceID)) {
                    AddFaceHole(holeID, edMesh);

                    foreach (int loopID1 in new FaceHoleLoopIter(edMesh, holeID)) {
                        AddLoop(loopID1, edMesh);
                    }
                }
            }

            // ループの両端の頂点に接続している線分を格納
            var edgeHelper = new EdEdgeHelper(edMesh, edgeID);
            // Then every other edge at either end of the loop's edge is saved with its far vertex;
            // the ID checks skip the shared end vertex.
            foreach (var vertexID in new[] { edgeHelper.V0ID, edgeHelper.V1ID }) {
                foreach (var edgeID1 in new DiskEdgeIter(edMesh, vertexID)) {
                    if (edgeID1 == edgeID) {
                        continue;  // ループと同じ辺
                    }

                    var edgeHelper1 = new EdEdgeHelper(edMesh, edgeID1);
                    AddEdge(edgeID1, edMesh);
                    if (edgeHelper1.V0ID != vertexID) {
                        AddVertex(edgeHelper1.V0ID, edMesh);
                    }

                    if (edgeHelper1.V1ID != vertexID) {
                        AddVertex(edgeHelper1.V1ID, edMesh);
                    }
                }
            }
        }

        public void SaveShelfUV(int inUVID, EdMesh edMesh)
        {
            AddUV(inUVID, edMesh);

            // UVに含まれる頂点を格納
            var uvHelper = new EdUVHelper(edMesh, inUVID);
            // The UV is always saved; its vertex only when that vertex is alive.
            if (edMesh.VertexPool.IsAlive(uvHelper.VertexID)) {
                AddVertex(uvHelper.VertexID, edMesh);
            }
        }

        private void UpdateDictionary(EdMesh edMesh)
        {
            // Recorded vertices are checked only when the saved count differs from the recorded
            // count, and only IDs missing from VertexIDSet are saved.
            if (Vertices.Count != RecordIDSet.VertexIDSet.Count) {
                foreach (int vertexID in RecordIDSet.VertexIDSet) {
                    if (!VertexIDSet.Contains(vertexID)) {
                        SaveVertex(vertexID, edMesh);
                    }
                }
            }

            // UVs use the same count test, but every recorded UV goes to SaveUV without a
            // membership check.
            if (UVs.Count != RecordIDSet.UVIDSet.Count) {
                foreach (int uvID in RecordIDSet.UVIDSet) {
                    SaveUV(uvID, edMesh);
                }
            }

            // The maps are rebuilt from the saved headers when their size differs from the saved
            // count, e.g. after ClearIDSet left them empty; header i maps its ID to index i.
            if (UpdateVertexIDSet.Count != Vertices.Count) {
                // Position等の更新対象の頂点とそれが含まれる面のIDを記録
                for (int i = 0; i < Vertices.Count; i++) {
                    UpdateVertexIDSet[VertexHeaders[i].id] = i;
                    foreach (int loopID in new VertexLoopIter(edMesh, VertexHeaders[i].id)) {
                        // Every face holding a loop of this vertex is collected for the cache
                        // marking in UpdateModified.
                        UpdateFaceIDSet.Add(edMesh.LoopPool.GetFaceID(loopID));
                    }
                }
            }

            if (UpdateUVIDSet.Count != UVs.Count) {
                for (int i = 0; i < UVs.Count; i++) {
                    UpdateUVIDSet[UVHeaders[i].id] = i;
                }
            }
        }
    }
}
