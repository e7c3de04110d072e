/*
 * Collects a snapshot of the mesh elements an edit may touch. Each Add override records the
 * element ID in a per-kind hash set and forwards only the first occurrence to the PartialEdMesh
 * base. The Save methods walk the mesh topology (the disk of edges around a vertex, the radial
 * faces around an edge, the loops of faces and holes) to decide which neighbours come along. After
 * deserialization the ID sets are rebuilt from the base's header lists. The Get helpers search
 * those headers by ID and return defaults for IDs that were not saved.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class EdMeshBackup : PartialEdMesh, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Per-kind sets of IDs already added. They make every Add idempotent and back the Contain
        /// checks. Unity doesn't serialize these properties, so OnAfterDeserialize rebuilds them.
        /// </summary>
        protected HashSet<int> VertexIDSet { get; set; } = new HashSet<int>();
        protected HashSet<int> EdgeIDSet { get; set; } = new HashSet<int>();
        protected HashSet<int> LoopIDSet { get; set; } = new HashSet<int>();
        protected HashSet<int> FaceIDSet { get; set; } = new HashSet<int>();
        protected HashSet<int> FaceHoleIDSet { get; set; } = new HashSet<int>();
        protected HashSet<int> UVIDSet { get; set; } = new HashSet<int>();

        /// <summary>
        /// Clears the base data and the ID sets together. Clearing only one would leave the sets
        /// claiming elements whose data is gone.
        /// </summary>
        public override void Empty()
        {
            base.Empty();

            this.VertexIDSet.Clear();
            this.EdgeIDSet.Clear();
            this.LoopIDSet.Clear();
            this.FaceIDSet.Clear();
            this.FaceHoleIDSet.Clear();
            this.UVIDSet.Clear();
        }

        #region Overrides
        /// <summary>
        /// A duplicate ID returns early, so the base sees each vertex once per backup however many
        /// Save paths reach it. The other Add overrides follow the same rule.
        /// </summary>
        public override void AddVertex(int vertexID, EdMesh edMesh)
        {
            if (this.VertexIDSet.Contains(vertexID))
            {
                return;
            }
            this.VertexIDSet.Add(vertexID);
            base.AddVertex(vertexID, edMesh);
        }

        public override void AddEdge(int edgeID, EdMesh edMesh)
        {
            if (this.EdgeIDSet.Contains(edgeID))
            {
                return;
            }
            this.EdgeIDSet.Add(edgeID);
            base.AddEdge(edgeID, edMesh);
        }

        public override void AddLoop(int loopID, EdMesh edMesh)
        {
            if (this.LoopIDSet.Contains(loopID))
                return;
            this.LoopIDSet.Add(loopID);
            base.AddLoop(loopID, edMesh);
        }

        public override void AddFace(int faceID, EdMesh edMesh)
        {
            if (this.FaceIDSet.Contains(faceID))
                return;
            this.FaceIDSet.Add(faceID);
            base.AddFace(faceID, edMesh);
        }

        public override void AddFaceHole(int holeID, EdMesh edMesh)
        {
            if (this.FaceHoleIDSet.Contains(holeID))
                return;
            this.FaceHoleIDSet.Add(holeID);
            base.AddFaceHole(holeID, edMesh);
        }

        public override void AddUV(int uvID, EdMesh edMesh)
        {
            if (this.UVIDSet.Contains(uvID))
                return;
            this.UVIDSet.Add(uvID);
            base.AddUV(uvID, edMesh);
        }
        #endregion

        /// <summary>
        /// Skips the whole walk when the vertex is already in the set. Otherwise it saves the
        /// vertex, then every loop around it through SaveLoop, which also brings in the faces, UVs,
        /// holes and neighbour edges of those loops.
        /// </summary>
        public void SaveVertexPreCheck(int vertexID, EdMesh edMesh)
        {
            if (this.VertexIDSet.Contains(vertexID))
                return;
            SaveVertex(vertexID, edMesh);

            foreach (int loopID in new VertexLoopIter(edMesh, vertexID))
            {
                SaveLoop(loopID, edMesh);
            }
        }

        /// <summary>
        /// A vertex for which IsSingle is true, or one that isn't alive, is added directly.
        /// Otherwise the vertex is stored through SaveEdge on each edge in its disk, not added
        /// here.
        /// </summary>
        public void SaveVertex(int vertexID, EdMesh edMesh)
        {
            EdVertexHelper elemVertex = new EdVertexHelper(edMesh, vertexID);
            if (elemVertex.IsSingle() || !elemVertex.IsAlive)
            {
                AddVertex(vertexID, edMesh);
                return;
            }

            // Save all the edges of this vertex
            foreach (int edgeID in new DiskEdgeIter(edMesh, vertexID))
            {
                SaveEdge(edgeID, edMesh);
            }
        }

        public void SaveEdge(int edgeID, EdMesh edMesh)
        {
            EdEdgeHelper elemEdge = new EdEdgeHelper(edMesh, edgeID);
            // A dead edge is stored by ID alone, and its topology isn't walked.
            if (!elemEdge.IsAlive)
            {
                AddEdge(edgeID, edMesh);
                return;
            }

            // An edge for which IsSingle is true is stored with both endpoints and no faces. Then
            // every other edge at either endpoint is stored the same way if it is also IsSingle.
            // If it isn't, all of its radial faces are saved.
            if (elemEdge.IsSingle())
            {
                AddEdge(edgeID, edMesh);
                AddVertex(elemEdge.V0ID, edMesh);
                AddVertex(elemEdge.V1ID, edMesh);

                foreach (int vertexID in new int[] { elemEdge.V0ID, elemEdge.V1ID })
                {
                    foreach (int diskEdgeID in new DiskEdgeIter(edMesh, vertexID))
                    {
                        if (diskEdgeID != edgeID)
                        {
                            EdEdgeHelper diskEdge = new EdEdgeHelper(edMesh, diskEdgeID);
                            if (diskEdge.IsSingle())
                            {
                                AddEdge(diskEdgeID, edMesh);
                                AddVertex(diskEdge.V0ID, edMesh);
                                AddVertex(diskEdge.V1ID, edMesh);
                            }
                            else
                            {
                                foreach (int faceID in new RadialFaceIter(edMesh, diskEdgeID))
                                {
                                    SaveFace(faceID, edMesh);
                                }
                            }
                        }
                    }
                }

                return;
            }

            // Save all the faces of this edge
            foreach (int faceID in new RadialFaceIter(edMesh, edgeID))
            {
                SaveFace(faceID, edMesh);
            }
        }
        /// <summary>
        /// The face is added before the liveness check, so a dead face is still recorded by ID.
        /// Only a live face has its boundary loops and hole loops walked.
        /// </summary>
        public void SaveFace(int inFaceID, EdMesh edMesh)
        {
            AddFace(inFaceID, edMesh);
            if (edMesh.FacePool.IsAlive(inFaceID))
            {

                // Save face's loops
                foreach (int loopID in new FaceLoopIter(edMesh, inFaceID))
                {
                    SaveLoop(loopID, edMesh);
                }
                foreach (int faceHoleID in new FaceHoleInFaceIter(edMesh, inFaceID))
                {
                    SaveFaceHole(faceHoleID, edMesh);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as SaveFace: the hole is recorded first, and its loops are
        /// saved only if it is alive.
        /// </summary>
        public void SaveFaceHole(int inFaceHoleID, EdMesh edMesh)
        {
            AddFaceHole(inFaceHoleID, edMesh);
            if (edMesh.FaceHolePool.IsAlive(inFaceHoleID))
            {
                // Save hole's loops
                foreach (int loopID in new FaceHoleLoopIter(edMesh, inFaceHoleID))
                {
                    SaveLoop(loopID, edMesh);
                }
            }
        }

        /// <summary>
        /// Saves a loop with everything around its edge. For each face radial to that edge, it
        /// stores the vertices, edges, loops, enabled-channel UVs and holes of the face boundary
        /// and of each hole boundary. It then stores every other edge touching either endpoint of
        /// the edge, together with that edge's far vertex.
        /// </summary>
        public void SaveLoop(int inLoopID, EdMesh edMesh)
        {
            EdLoopPool loopset = edMesh.LoopPool;
            AddLoop(inLoopID, edMesh);
            // A dead loop stops here after being recorded. The edge lookup below only runs for
            // live loops.
            if (!loopset.IsAlive(inLoopID))
            {
                return;
            }

            int edgeID = loopset.GetEdgeID(inLoopID);

            foreach (int faceID in new RadialFaceIter(edMesh, edgeID))
            {
                AddFace(faceID, edMesh);
                foreach (int loopID in new FaceLoopIter(edMesh, faceID))
                {
                    AddVertex(loopset.GetVertexID(loopID), edMesh);
                    AddEdge(loopset.GetEdgeID(loopID), edMesh);
                    AddLoop(loopID, edMesh);
                    EdLoopHelper loopElem = new EdLoopHelper(edMesh, loopID);
                    // Channels are checked one by one up to MaxUVChannel. A disabled channel, or a
                    // UV ID of -1, means there is nothing to store for that channel.
                    for (int i = 0; i < EdLoopPool.MaxUVChannel; ++i)
                    {
                        if (loopset.GetMultiUVEnabled(i))
                        {
                            int uvID = loopElem.GetUVID(i);
                            if (uvID != -1)
                            {
                                AddUV(uvID, edMesh);
                            }
                        }
                    }
                    


                    // A loop that lies on a hole (an ID other than -1) brings that hole into the
                    // backup as well.
                    int faceHoleID = edMesh.LoopPool.GetFaceHoleID(loopID);
                    if (faceHoleID != -1)
                    {
                        AddFaceHole(faceHoleID, edMesh);
                    }
                }

                foreach (int faceHoleID in new FaceHoleInFaceIter(edMesh, faceID))
                {
                    AddFaceHole(faceHoleID, edMesh);
                    foreach (int loopID in new FaceHoleLoopIter(edMesh, faceHoleID))
                    {
                        AddVertex(loopset.GetVertexID(loopID), edMesh);
                        AddEdge(loopset.GetEdgeID(loopID), edMesh);
                        AddLoop(loopID, edMesh);
                        EdLoopHelper loopElem = new EdLoopHelper(edMesh, loopID);

                        for (int i = 0; i < EdLoopPool.MaxUVChannel; ++i)
                        {
                            if (loopset.GetMultiUVEnabled(i))
                            {
                                int uvID = loopElem.GetUVID(i);
                                if (uvID != -1)
                                {
                                    AddUV(uvID, edMesh);
                                }
                            }
                        }
                    }
                }
            }

            // Neighbour edges at both endpoints are stored plainly, without their faces. The
            // shared endpoint is skipped, and only each neighbour edge's other vertex is added.
            EdEdgeHelper edgeElem = new EdEdgeHelper(edMesh, edgeID);
            foreach (int vertexID in new int[] { edgeElem.V0ID, edgeElem.V1ID })
            {
                foreach (int diskEdgeID in new DiskEdgeIter(edMesh, vertexID))
                {
                    if (diskEdgeID != edgeID)
                    {
                        EdEdgeHelper diskEdgeElem = new EdEdgeHelper(edMesh, diskEdgeID);
                        AddEdge(diskEdgeID, edMesh);
                        if (diskEdgeElem.V0ID != vertexID)
                        {
                            AddVertex(diskEdgeElem.V0ID, edMesh);
                        }

                        if (diskEdgeElem.V1ID != vertexID)
                        {
                            AddVertex(diskEdgeElem.V1ID, edMesh);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the UV, then its vertex and that vertex's edges through SaveVertex if the vertex
        /// is alive. A UV whose vertex is dead is stored alone.
        /// </summary>
        public void SaveUV(int inUVID, EdMesh edMesh)
        {
            AddUV(inUVID, edMesh);
            EdUVHelper uvElem = new EdUVHelper(edMesh, inUVID);
            if (edMesh.VertexPool.IsAlive(uvElem.VertexID))
            {
                SaveVertex(uvElem.VertexID, edMesh);
            }
        }

        /// <summary>
        /// The Contain checks read only the ID sets, not the stored element data.
        /// </summary>
        public bool ContainVertex(int vertexID)
        {
            return this.VertexIDSet.Contains(vertexID);
        }
        public bool ContainUV(int uvID)
        {
            return this.UVIDSet.Contains(uvID);
        }
        public bool ContainLoop(int loopID)
        {
            return this.LoopIDSet.Contains(loopID);
        }
        public bool ContainFace(int faceID)
        {
            return this.FaceIDSet.Contains(faceID);
        }


        #region Serialization

        /// <summary>
        /// Rebuilds every ID set from the header lists. Without this, after loading, Add would pass
        /// already-saved elements to the base again, and Contain would report false for them.
        /// </summary>
        protected virtual void UpdateIDSet()
        {
            this.VertexIDSet.Clear();
            this.EdgeIDSet.Clear();
            this.LoopIDSet.Clear();
            this.FaceIDSet.Clear();
            this.FaceHoleIDSet.Clear();
            this.UVIDSet.Clear();
            foreach (EdElemHeader item in this.VertexHeaders)
            {
                this.VertexIDSet.Add(item.id);
            }

            foreach (EdElemHeader item in this.EdgeHeaders)
            {
                this.EdgeIDSet.Add(item.id);
            }

            foreach (EdElemHeader item in this.LoopHeaders)
            {
                this.LoopIDSet.Add(item.id);
            }

            foreach (EdElemHeader item in this.FaceHeaders)
            {
                this.FaceIDSet.Add(item.id);
            }

            foreach (EdElemHeader item in this.FaceHoleHeaders)
            {
                this.FaceHoleIDSet.Add(item.id);
            }

            foreach (EdElemHeader item in this.UVHeaders)
            {
                this.UVIDSet.Add(item.id);
            }
        }
        public void OnAfterDeserialize()
        {
            this.UpdateIDSet();
        }

        /// <summary>
        /// Nothing is written back, because the header lists already carry every ID.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }
        #endregion

        /// <summary>
        /// A linear search of the headers by ID; the index it finds also indexes the parallel
        /// Positions list. An unsaved vertex yields Vector3.zero, the same value as a vertex saved
        /// at the origin.
        /// </summary>
        internal Vector3 GetVertexPos(int vertexID)
        {
            int index = this.VertexHeaders.FindIndex(a => a.id == vertexID);
            if(index == -1)
            {
                return Vector3.zero;
            }
            return this.Positions[index];
        }

        /// <summary>
        /// Uses the same lookup against UVHeaders and UVCoords. An unsaved UV yields Vector2.zero.
        /// </summary>
        internal Vector2 GetUVPos(int uvID)
        {
            int index = this.UVHeaders.FindIndex(a => a.id == uvID);
            if (index == -1)
            {
                return Vector2.zero;
            }
            return this.UVCoords[index];
        }

        /// <summary>
        /// An unsaved loop, like an unsaved face below, yields the type's default value.
        /// </summary>
        internal EdLoop GetLoop(int loopID)
        {
            int index = this.LoopHeaders.FindIndex(a => a.id == loopID);
            if(index == -1)
            {
                return default;
            }
            return this.Loops[index]; 
        }

        internal EdFace GetFace(int faceID)
        {
            int index = this.FaceHeaders.FindIndex(a => a.id == faceID);
            if (index == -1)
            {
                return default;
            }
            return this.Faces[index];
        }

        /// <summary>
        /// An unsaved vertex gets EdVertexPool.defaultBoneWeight rather than an all-zero
        /// BoneWeight.
        /// </summary>
        internal BoneWeight GetVertexBoneWeight(int inVertexID)
        {
            int index = this.VertexHeaders.FindIndex(a => a.id == inVertexID);
            if(index == -1)
            {
                return EdVertexPool.defaultBoneWeight;
            }
            return this.BoneWeights[index];
        }
    }
}
