/*
 * Value handle that pairs a mesh with one vertex ID and forwards every read and write to that
 * mesh's vertex pool. Copies of the handle all refer to the same vertex data. Adjacency queries
 * walk the vertex's disk of edges with DiskEdgeIter, and reach faces or loops through the radial
 * iterator of each edge. The Find methods allocate fresh results. The Collect methods add to a set
 * the caller passes in and never clear it, so they can gather results across several vertices.
 * Calls assume the ID refers to a live vertex, which IsAlive reports.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public struct EdVertexHelper
    {
        readonly EdMesh edMesh;
        readonly int vertexID;

        public EdMesh GetEdMesh() => edMesh;
        public int GetID() => vertexID;

    public EdVertexHelper(EdMesh inEdMesh, int inVertrexID)
    {
        edMesh = inEdMesh;
        vertexID = inVertrexID;
    }

        public bool IsAlive { get { return GetEdMesh().VertexPool.IsAlive(GetID()); } }
        public EdVertex GetVertex() { return GetEdMesh().GetVertex(GetID()); }

        public bool IsSingle()
        {
            // An edge ID of -1 means no edge is attached to this vertex.
            return EdgeID == -1;
        }

        /// <summary>
        /// True when any incident edge is itself a border or single edge; a vertex with no edges
        /// returns false because the loop never runs.
        /// </summary>
        public bool IsBorder()
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                EdEdgeHelper edgeHelper = new EdEdgeHelper(GetEdMesh(), edgeID);
                if (edgeHelper.IsBorder() || edgeHelper.IsSingle())
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsBoneWeightsEnabled()
        {
            return GetEdMesh().IsBoneWeightsEnabled();
        }

        public bool IsColorEnabled()
        {
            return GetEdMesh().IsColorsEnabled();
        }

        public int FindEdgeID(int anotherVertexID)
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                EdEdgeHelper edgeHelper = new EdEdgeHelper(GetEdMesh(), edgeID);
                // Both orientations are tested because the other vertex may be stored as either
                // end of the edge; -1 is returned when no incident edge connects the two.
                if ((anotherVertexID == edgeHelper.V0ID && GetID() == edgeHelper.V1ID) ||
                    (anotherVertexID == edgeHelper.V1ID && GetID() == edgeHelper.V0ID))
                {
                    return edgeID;
                }
            }
            return -1;
        }

        public void FindAllEdgeIDs(out List<int> outEdgeIDs)
        {
            outEdgeIDs = new List<int>();

            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                outEdgeIDs.Add(edgeID);
            }
        }

        /// <summary>
        /// With IsEdgeOnly set, only edges without a loop (loop ID -1) are added; otherwise every
        /// incident edge is added.
        /// </summary>
        public void CollectAllEdgeIDs(ref HashSet<int> outEdgeIDs, bool IsEdgeOnly)
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                if (!IsEdgeOnly || GetEdMesh().EdgePool.GetLoopID(edgeID) == -1)
                {
                    outEdgeIDs.Add(edgeID);
                }
            }
        }

        /// <summary>
        /// Complement of the edge-only filter: adds only incident edges that have a loop.
        /// </summary>
        public void CollectAllFaceEdgeIDs(ref HashSet<int> outEdgeIDs)
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                if (GetEdMesh().EdgePool.GetLoopID(edgeID) != -1)
                {
                    outEdgeIDs.Add(edgeID);
                }
            }
        }

        /// <summary>
        /// Despite the parameter name, this adds the vertex at the other end of each incident edge,
        /// that is, the neighboring vertex IDs.
        /// </summary>
        public void CollectAllVertexIDs(ref HashSet<int> refEdgeIDs)
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                EdEdgeHelper edgeHelper = new EdEdgeHelper(GetEdMesh(), edgeID);
                refEdgeIDs.Add(edgeHelper.GetAnotherVID(GetID()));
            }
        }

        public void FindAllFaceIDs(out HashSet<int> outFaceIDs)
        {
            outFaceIDs = new HashSet<int>();
            CollectAllFaceIDs(ref outFaceIDs);
        }

        /// <summary>
        /// A face touching two incident edges is reached twice; the hash set keeps one copy. Face
        /// ID -1 from the radial iterator is skipped.
        /// </summary>
        public void CollectAllFaceIDs(ref HashSet<int> outFaceIDs)
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                var faceIter = new RadialFaceIter(GetEdMesh(), edgeID);
                foreach (var faceID in faceIter)
                {
                    if (faceID != -1)
                    {
                        outFaceIDs.Add(faceID);
                    }
                }
            }
        }

        public void CollectAllFaceExceptHoleLoopIDs(ref HashSet<int> outFaceIDs)
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                var loopIter = new RadialLoopIter(GetEdMesh(), edgeID);
                foreach (var loopID in loopIter)
                {
                    EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                    // Only loops that belong to a face and are not part of a face hole contribute
                    // their face.
                    if (loopHelper.FaceID != -1 && loopHelper.FaceHoleID == -1)
                        outFaceIDs.Add(loopHelper.FaceID);
                }
            }
        }

        public void CollectAllFaceHoleIDs(ref HashSet<int> outFaceHoleIDs)
        {
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                var loopIter = new RadialLoopIter(GetEdMesh(), edgeID);
                foreach (var loopID in loopIter)
                {
                    if (loopID != -1)
                    {
                        int faceHoleID = GetEdMesh().LoopPool.GetFaceHoleID(loopID);
                        if (faceHoleID != -1)
                            outFaceHoleIDs.Add(faceHoleID);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every face around this vertex for a full vertex, loop and edge cache update, so
        /// that cached per-face data reflects the vertex's current state.
        /// </summary>
        public void UpdateLoopPosNormalUV()
        {
            HashSet<int> faceIDs;
            FindAllFaceIDs(out faceIDs);

            foreach (var faceID in faceIDs)
            {
                GetEdMesh().MeshCache.MarkUpdateByFace(faceID, EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);
            }
        }

        /// <summary>
        /// Unweighted average direction of the incident face plane normals. For example, normals
        /// (0,1,0) and (1,0,0) sum to (1,1,0) and normalize to about (0.707,0.707,0). With no
        /// faces, the result is the zero vector.
        /// </summary>
        public Vector3 GetVertexNormal()
        {
            Vector3 normal = Vector3.zero;
            HashSet<int> faceIDs;
            FindAllFaceIDs(out faceIDs);

            foreach(var faceID in faceIDs)
            {
                normal += GetEdMesh().MeshCache.GetPlane(faceID).Normal;
            }
            return normal.normalized;
        }

        /// <summary>
        /// Same direction as GetVertexNormal, scaled by the mean length of the incident edges. For
        /// example, edges of length 1 and 3 give a scale of 2.
        /// </summary>
        public Vector3 GetVertexScaledNormal()
        {
            Vector3 normal = Vector3.zero;
            HashSet<int> faceIDs;
            FindAllFaceIDs(out faceIDs);
            List<int> edgeIDs;
            FindAllEdgeIDs(out edgeIDs);

            foreach(var faceID in faceIDs)
            {
                normal += GetEdMesh().MeshCache.GetPlane(faceID).Normal;
            }
            float edgeLength = 0f;
            foreach(var edgeID in edgeIDs)
            {
                edgeLength += (GetEdMesh().VertexPool.GetPos(GetEdMesh().EdgePool.GetV0ID(edgeID)) -
                              GetEdMesh().VertexPool.GetPos(GetEdMesh().EdgePool.GetV1ID(edgeID))).magnitude;
            }
            // Guards the division for a vertex with no edges; the length then stays 0 and the
            // result is zero.
            if (edgeIDs.Count > 0)
                edgeLength /= edgeIDs.Count;

            return normal.normalized * edgeLength;
        }

        public int CountConnectedEdges()
        {
            int count = 0;
            var edgeIter = new DiskEdgeIter(GetEdMesh(), GetID());
            foreach (var edgeID in edgeIter)
            {
                count++;
            }
            return count;
        }

        public int CountConnectedFaces()
        {
            HashSet<int> faceIDs;
            this.FindAllFaceIDs(out faceIDs);
            return faceIDs.Count;
        }

        /// <summary>
        /// Shorthand for UV channel 0, returning a new set.
        /// </summary>
        public HashSet<int> FindAllUVs(int matID = -1)
        {
            HashSet<int> uvIDs = new HashSet<int>();
            FindAllUVs(ref uvIDs, 0, matID);
            return uvIDs;
        }

        public void FindAllUVs(ref HashSet<int> uvIDs, int uvChannel, int matID = -1)
        {
            var loopIter = new VertexLoopIter(GetEdMesh(), GetID());
            foreach(var loopID in loopIter)
            {
                EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                EdFaceHelper faceHelper = new EdFaceHelper(GetEdMesh(), loopHelper.FaceID);
                // A loop counts only when it starts at this vertex and its face is unwrapped on
                // the requested channel. A matID of -1 accepts faces of any material.
                if(loopHelper.VertexID == GetID() && faceHelper.GetUnwrappedChannel(uvChannel))
                {
                    if(matID == -1 || faceHelper.MatID == matID)
                    {
                        uvIDs.Add(loopHelper.GetUVID(uvChannel));
                    }
                }
            }
        }

        /// <summary>
        /// Copies bone weight and color only when the mesh has those channels enabled; position and
        /// adjacency are not copied.
        /// </summary>
        public void InheritVertex(EdVertexHelper parentVertex)
        {
            if (IsBoneWeightsEnabled())
            {
                this.BoneWeight = parentVertex.BoneWeight;
            }
            if (IsColorEnabled())
            {
                this.Color = parentVertex.Color;
            }
        }

        public Vector3 Pos
        {
            get { return GetEdMesh().VertexPool.GetPos(GetID()); }
            set { GetEdMesh().VertexPool.SetPos(GetID(), value); }
        }

        /// <summary>
        /// Setting this changes only the stored edge reference; it does not update the edges
        /// themselves, so callers must keep the two consistent.
        /// </summary>
        public int EdgeID
        {
            get { return GetEdMesh().VertexPool.GetEdgeID(GetID()); }
            set { GetEdMesh().VertexPool.SetEdgeID(GetID(), value); }
        }

        public BoneWeight BoneWeight
        {
            get { return GetEdMesh().VertexPool.GetBoneWeight(GetID()); }
            set { GetEdMesh().VertexPool.SetBoneWeight(GetID(), value); }
        }

        public Color Color
        {
            get { return GetEdMesh().VertexPool.GetColor(GetID()); }
            set { GetEdMesh().VertexPool.SetColor(GetID(), value); }
        }

        public void SetRenderableFlags(EEdRenderableFlag flags)
        {
            GetEdMesh().VertexPool.SetRenderableFlags(GetID(), flags);
        }

        public EEdRenderableFlag GetRenderableFlags()
        {
            return GetEdMesh().VertexPool.GetRenderableFlags(GetID());
        }

        public override string ToString()
        {
            return GetEdMesh().GetVertex(GetID()).ToString();
        }
        }
    }
