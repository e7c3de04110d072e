/*
 * Collects the IDs of mesh elements an edit touches, one hash set per element kind. Recording a
 * face pulls in its loops and holes, and through the loops their edges, edge vertices and UVs.
 * Recording a hole pulls in its loops and its face, so face and hole calls recurse into each
 * other, and the set insertions end that recursion. ExpandBackup then adds every edge around each
 * recorded vertex, plus the loops at that vertex.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime {
    public class EdMeshPartailRecorder {
        public EdMesh edMesh;
        public HashSet<int> RecordVertexIndices;
        public HashSet<int> RecordEdgeIndices;
        public HashSet<int> RecordLoopIndices;
        public HashSet<int> RecordFaceIndices;
        public HashSet<int> RecordFaceHoleIndices;
        public HashSet<int> RecordUVIndices;
        public EdMeshPartailRecorder(EdMesh edMesh) {
            this.edMesh = edMesh;
            this.RecordVertexIndices = CollectionCacheManager.GetElemIDTypeHashSet();
            this.RecordEdgeIndices = CollectionCacheManager.GetElemIDTypeHashSet();
            this.RecordLoopIndices = CollectionCacheManager.GetElemIDTypeHashSet();
            this.RecordFaceIndices = CollectionCacheManager.GetElemIDTypeHashSet();
            this.RecordFaceHoleIndices = CollectionCacheManager.GetElemIDTypeHashSet();
            this.RecordUVIndices = CollectionCacheManager.GetElemIDTypeHashSet();
        }
        public void SetVertex(int vertexID) {
            RecordVertexIndices.Add(vertexID);
        }
        public void SetEdge(int edgeID) {
            // Only a newly added edge records its endpoints, so a repeated edge costs one hash
            // lookup.
            if (RecordEdgeIndices.Add(edgeID)) {
                SetVertex(edMesh.EdgePool.GetV0ID(edgeID));
                SetVertex(edMesh.EdgePool.GetV1ID(edgeID));
            }
        }
        public void SetUV(int uvID) {
            // -1 means the loop has no UV, so nothing is recorded.
            if(uvID != -1) {
                RecordUVIndices.Add(uvID);
            }
        }
        public void SetLoop(int loopID) {
            if (RecordLoopIndices.Add(loopID)) {
                SetEdge(edMesh.LoopPool.GetEdgeID(loopID));
                SetUV(edMesh.LoopPool.GetUVID(loopID));
            }
        }
        public void SetFace(int faceID) {
            if (RecordFaceIndices.Add(faceID)) {
                foreach (var it in new FaceLoopIter(edMesh, faceID)) {
                    SetLoop(it);
                }
                foreach (var it in new FaceHoleInFaceIter(edMesh, faceID)) {
                    SetFaceHole(it);
                }
            }
        }
        public void SetFaceHole(int faceHoleID) {
            if (RecordFaceHoleIndices.Add(faceHoleID)) {
                foreach (var it in new FaceHoleLoopIter(edMesh, faceHoleID)) {
                    SetLoop(it);
                }
                // Also records the owning face; that face's SetFace call reaches this hole again,
                // but the set already holds it, so the recursion stops.
                SetFace(edMesh.FaceHolePool.GetFaceID(faceHoleID));
            }
        }
        /// <summary>
        /// Walks the disk cycle of edges around each recorded vertex, from the vertex's edge and
        /// back to it, following the V0 or V1 next link by whichever end touches the vertex. For
        /// each newly recorded edge, its radial ring adds every loop whose vertex is this one.
        /// Edges already recorded are passed without a radial walk, and an edge not touching the
        /// vertex ends that vertex's walk. No vertex is added here, so the set being iterated never
        /// changes.
        /// </summary>
        public void ExpandBackup() {
            foreach (int vertexID in RecordVertexIndices) {
                int edgeID = edMesh.VertexPool.GetEdgeID(vertexID);
                if (edgeID != -1) {
                    int loopIDT = edMesh.EdgePool.GetLoopID(edgeID), loopIDI = loopIDT;
                    do {
                        if (RecordEdgeIndices.Add(edgeID) == true && loopIDT != -1) {
                            do {
                                if (edMesh.LoopPool.GetVertexID(loopIDI) == vertexID) {
                                    RecordLoopIndices.Add(loopIDI);
                                }
                                loopIDI = edMesh.LoopPool.GetRadialNextID(loopIDI);
                            } while (loopIDI != loopIDT);
                        }
                        if (edMesh.EdgePool.GetV0ID(edgeID) == vertexID) {
                            edgeID = edMesh.EdgePool.GetV0DLNextEdgeID(edgeID);
                        } else if (edMesh.EdgePool.GetV1ID(edgeID) == vertexID) {
                            edgeID = edMesh.EdgePool.GetV1DLNextEdgeID(edgeID);
                        } else {
                            break;
                        }
                        loopIDI = loopIDT = edMesh.EdgePool.GetLoopID(edgeID);
                    } while (edgeID != edMesh.VertexPool.GetEdgeID(vertexID));
                }
            }
        }
    }
}
