/*
 * Answers adjacency and geometry queries about one vertex stored in an EdMeshPartialBackup,
 * reading the backup and not a live mesh. The struct holds only the backup and the vertex ID. Each
 * query walks the vertex's disk edges, the radial faces or loops of those edges, or the vertex's
 * loops through the backup iterators. It then either fills a caller's collection or folds the
 * results into a count, normal or set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime{
    public struct EdVertexBackupHelper{
        private readonly EdMeshPartialBackup edMeshBackup;
        private readonly int vertexID;

        /** EdMeshBackupを取得する*/
        public EdMeshPartialBackup GetEdMeshBackup() => edMeshBackup;

        /** EdMeshBackupで使用している頂点IDを取得する*/
        public int GetID() => vertexID;

        public EdVertexBackupHelper(EdMeshPartialBackup inEdMesh, int inVertrexID)
        {
            edMeshBackup = inEdMesh;
            vertexID = inVertrexID;
        }

        public EdVertex GetVertex()
        {
            return GetEdMeshBackup().GetVertex(GetID());
        }

        /** 自身の頂点に接続されている線分がないか？*/
        public bool IsSingle() {
            // -1 in the vertex's edge reference means no edge is attached.
            return (EdgeID == -1);
        }

        /** 自分を含む線分は境界線分かどうか？*/
        public bool IsBorder()
        {
            // Returns true as soon as one edge around the vertex is a border edge or a single
            // edge.
            foreach (int edgeID in new DiskEdgeBackupIter(GetEdMeshBackup(), GetID())) {
                EdEdgeBackupHelper edgeHelper = new EdEdgeBackupHelper(GetEdMeshBackup(), edgeID);
                if (edgeHelper.IsBorder() || edgeHelper.IsSingle()) {
                    return true;
                }
            }
            return false;
        }

        /** 接続されている線分IDすべてを取得する*/
        public void FindAllEdgeIDs(out List<int> outEdgeIDs)
        {
            outEdgeIDs = new List<int>();
            // The list keeps the disk iteration order.
            foreach (int edgeID in new DiskEdgeBackupIter(GetEdMeshBackup(), GetID())) {
                outEdgeIDs.Add(edgeID);
            }
        }

        /** 接続されている線分IDすべてを追加する*/
        public void CollectAllEdgeIDs(ref HashSet<int> outEdgeIDs, bool IsEdgeOnly)
        {
            foreach (int edgeID in new DiskEdgeBackupIter(GetEdMeshBackup(), GetID())) {
                // With IsEdgeOnly set, edges that have any loop are skipped, so only loop-less
                // edges are added.
                if (IsEdgeOnly && GetEdMeshBackup().EdgeGetLoopID(edgeID) != -1) {
                    continue;
                }
                
                outEdgeIDs.Add(edgeID);
            }
        }

        /** 線分で接続されている頂点IDすべてを追加する*/
        public void CollectAllVertexIDs(ref HashSet<int> refEdgeIDs)
        {
            foreach (int edgeID in new DiskEdgeBackupIter(GetEdMeshBackup(), GetID())) {
                EdEdgeBackupHelper edgeHelper = new EdEdgeBackupHelper(GetEdMeshBackup(), edgeID);
                // Each disk edge contributes its end opposite this vertex; the set drops repeats.
                refEdgeIDs.Add(edgeHelper.GetAnotherVID(GetID()));
            }
        }

        /** 接続されている面IDすべてを取得する*/
        public void FindAllFaceIDs(out HashSet<int> outFaceIDs)
        {
            // A fresh set is created and filled by CollectAllFaceIDs.
            outFaceIDs = new HashSet<int>();
            CollectAllFaceIDs(ref outFaceIDs);
        }

        /** 接続されている面IDすべてを追加する*/
        public void CollectAllFaceIDs(ref HashSet<int> outFaceIDs)
        {
            foreach (int edgeID in new DiskEdgeBackupIter(GetEdMeshBackup(), GetID())) {
                foreach (int faceID in new RadialFaceBackupIter(GetEdMeshBackup(), edgeID) ) {
                    // The radial iterator can yield -1, which is no face and is skipped.
                    if(faceID == -1) { continue; }
                    outFaceIDs.Add(faceID);
                }
            }
        }

        /** 接続されている面に含まれるホールIDすべてを追加する*/
        public void CollectAllFaceHoleIDs(ref HashSet<int> outFaceHoleIDs)
        {
            foreach (int edgeID in new DiskEdgeBackupIter(GetEdMeshBackup(), GetID())) {
                foreach (int loopID in new RadialLoopBackupIter(GetEdMeshBackup(), edgeID)) {
                    if(loopID == -1) { continue; }
                    // Only loops with a hole ID other than -1 contribute, and the set keeps each
                    // hole once.
                    int faceHoleID = GetEdMeshBackup().LoopGetFaceHoleID(loopID);
                    if(faceHoleID == -1) { continue; }
                    outFaceHoleIDs.Add(faceHoleID);
                }
            }
        }

        /** 連結された法線を取得する*/
        public Vector3 GetVertexNormal()
        {
            Vector3 normal = Vector3.zero;

            HashSet<int> faceIDSet;
            FindAllFaceIDs(out faceIDSet);

            // Each distinct face adds its plane normal once, e.g. normals (0,0,1) and (0,1,0) sum
            // to (0,1,1), normalized to about (0,0.707,0.707); with no faces the zero vector stays
            // zero.
            foreach (int faceID in faceIDSet) {
                normal += GetEdMeshBackup().FaceGetPlane(faceID).Normal;
            }

            return normal.normalized;
        }

        public Vector3 GetVertexScaledNormal()
        {
            Vector3 normal = Vector3.zero;

            HashSet<int> faceIDSet;
            FindAllFaceIDs(out faceIDSet);

            List<int> edgeIDs;
            FindAllEdgeIDs(out edgeIDs);

            foreach (int faceID in faceIDSet) {
                normal += GetEdMeshBackup().FaceGetPlane(faceID).Normal;
            }

            // The scale is the mean length of the attached edges, e.g. lengths 1 and 3 give 2, so
            // the result is the unit normal times 2; with no edges it stays 0 and the result is
            // zero.
            float scale = 0.0f;
            foreach (int edgeID in edgeIDs) {
                scale += (GetEdMeshBackup().VertexGetPos(GetEdMeshBackup().EdgeGetV0ID(edgeID)) - GetEdMeshBackup().VertexGetPos(GetEdMeshBackup().EdgeGetV1ID(edgeID))).magnitude;
            }
            if (edgeIDs.Count > 0) {
                scale /= edgeIDs.Count;
            }

            return normal.normalized * scale;
        }

        /** 繋がっている線分の数*/
        public int CountConnectedEdges()
        {
            int count = 0;

            // Counts every edge the disk iteration yields around the vertex.
            foreach (int edgeID in new DiskEdgeBackupIter(GetEdMeshBackup(), GetID())) {
                count++;
            }

            return count;
        }

        /** 繋がっている面の数*/
        public int CountConnectedFaces()
        {
            HashSet<int> faceIDSet;
            FindAllFaceIDs(out faceIDSet);

            // Counts distinct faces, so a face reached through two of the vertex's edges counts
            // once.
            return faceIDSet.Count;
        }

        /// UV辺を取得する
        public HashSet<int> FindAllUVs(int matID = -1)
        {
            // Duplicate UV IDs collapse into one entry.
            HashSet<int> uvIDs = new HashSet<int>();
            FindAllUVs(ref uvIDs, matID);

            return uvIDs;
        }

        /** matIDが指定されていた場合はmatIDが一致するものだけを列挙するようになる*/
        public void FindAllUVs(ref HashSet<int> uvIDs, int matID = -1)
        {
            foreach (int loopID in new VertexLoopBackupIter(GetEdMeshBackup(), GetID())) {
                EdLoopBackupHelper loopHelper = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                EdFaceBackupHelper faceHelper = new EdFaceBackupHelper(GetEdMeshBackup(), loopHelper.FaceID);
                
                // A loop counts only if it starts at this vertex and its face is unwrapped; matID
                // -1 accepts any material, any other value only faces with that MatID.
                if (loopHelper.VertexID == GetID() && faceHelper.IsUnwrapped) {
                    if (matID == -1 || faceHelper.MatID == matID) {
                        uvIDs.Add(loopHelper.UVID);
                    }
                }
            }
        }

        /** 頂点の座標を取得する*/
        public Vector3 Pos => GetEdMeshBackup().VertexGetPos(GetID());

        /** 頂点に接続されている線分のIDを取得する*/
        public int EdgeID => GetEdMeshBackup().VertexGetEdgeID(GetID());

        /** 頂点ウエイトを取得する*/
        public BoneWeight BoneWeight => GetEdMeshBackup().VertexGetBoneWeight(GetID());

        /** 頂点カラーを取得する*/
        public Color Color => GetEdMeshBackup().VertexGetColor(GetID());

        public override string ToString()
        {
            EdVertex vertex = GetEdMeshBackup().GetVertex(GetID());
            return vertex.ToString();
        }
    }
}
