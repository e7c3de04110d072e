/*
 * Gathers ids of vertices, edges, loops, faces, face holes and UVs, and kills all of them in a
 * given EdMesh. Unity does not serialize HashSet, so OnBeforeSerialize mirrors each set into an
 * int array and OnAfterDeserialize rebuilds the sets from those arrays.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public class EdMeshIDSet : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Set by KillElement and read by the Kill helpers. It is private and has no
        /// SerializeField, so Unity does not serialize it.
        /// </summary>
        private EdMesh edMesh;

        public HashSet<int> VertexIDSet = new HashSet<int>();
        public HashSet<int> EdgeIDSet = new HashSet<int>();
        public HashSet<int> LoopIDSet = new HashSet<int>();
        public HashSet<int> FaceIDSet = new HashSet<int>();
        public HashSet<int> FaceHoleIDSet = new HashSet<int>();
        public HashSet<int> UVIDSet = new HashSet<int>();

        [SerializeField]
        public int[] serializedVertexIDSet;

        [SerializeField]
        public int[] serializedEdgeIDSet;

        [SerializeField]
        public int[] serializedLoopIDSet;

        [SerializeField]
        public int[] serializedFaceIDSet;

        [SerializeField]
        public int[] serializedFaceHoleIDSet;

        [SerializeField]
        public int[] serializedUVIDSet;

        /// <summary>
        /// True when any of the six sets holds at least one id.
        /// </summary>
        public bool HasID =>
            VertexIDSet.Count > 0 || EdgeIDSet.Count > 0 || LoopIDSet.Count > 0 ||
            FaceIDSet.Count > 0 || FaceHoleIDSet.Count > 0 || UVIDSet.Count > 0;

        public void Clear()
        {
            this.VertexIDSet.Clear();
            this.EdgeIDSet.Clear();
            this.LoopIDSet.Clear();
            this.FaceIDSet.Clear();
            this.FaceHoleIDSet.Clear();
            this.UVIDSet.Clear();
        }

        /// <summary>
        /// Kills run in a fixed order: vertices, edges, loops, faces, UVs, then face holes. The
        /// sets are left as they are afterwards, so call Clear before reusing the object.
        /// </summary>
        public void KillElement(EdMesh edMesh)
        {
            this.edMesh = edMesh;

            KillVertices(VertexIDSet);
            KillEdges(EdgeIDSet);
            KillLoops(LoopIDSet);
            KillFaces(FaceIDSet);
            KillUVs(UVIDSet);
            KillHolesInFace(FaceHoleIDSet);
        }

        private void KillVertices(IEnumerable<int> inVertexIDs)
        {
            foreach (var vidx in inVertexIDs)
            {
                edMesh.KillVertex(vidx);
            }
        }

        private void KillUVs(IEnumerable<int> inUVIDs)
        {
            foreach (var uvidx in inUVIDs)
            {
                edMesh.KillUV(uvidx);
            }
        }

        private void KillEdges(IEnumerable<int> inEdgeIDs)
        {
            foreach (var idx in inEdgeIDs)
            {
                edMesh.KillEdge(idx);
            }
        }

        private void KillLoops(IEnumerable<int> inLoopIDs)
        {
            foreach (var idx in inLoopIDs)
            {
                edMesh.KillLoop(idx);
            }
        }

        private void KillHolesInFace(IEnumerable<int> inFaceHoleIDs)
        {
            foreach (var fholeid in inFaceHoleIDs)
            {
                edMesh.KillFaceHole(fholeid);
            }
        }

        private void KillFaces(IEnumerable<int> inFaceIDs)
        {
            foreach (var idx in inFaceIDs)
            {
                // Before each face is killed, its smoothing group is set to 0 and all of its cache
                // hints are marked, so the cache registers the change.
                edMesh.FacePool.SetSmoothingGroup(idx, 0);
                edMesh.MeshCache.MarkHintFace(idx, EdFaceHint.All);
                edMesh.KillFace(idx);
            }
        }

        #region SERIALIZATION

        public void OnBeforeSerialize()
        {
            serializedVertexIDSet = this.VertexIDSet.ToArray();
            serializedEdgeIDSet = this.EdgeIDSet.ToArray();
            serializedLoopIDSet = this.LoopIDSet.ToArray();
            serializedFaceIDSet = this.FaceIDSet.ToArray();
            serializedFaceHoleIDSet = this.FaceHoleIDSet.ToArray();
            serializedUVIDSet = this.UVIDSet.ToArray();
        }

        /// <summary>
        /// Each array must be non-null here, because the HashSet constructor throws
        /// ArgumentNullException on a null collection.
        /// </summary>
        public void OnAfterDeserialize()
        {
            this.VertexIDSet = new HashSet<int>(serializedVertexIDSet);
            this.EdgeIDSet = new HashSet<int>(serializedEdgeIDSet);
            this.LoopIDSet = new HashSet<int>(serializedLoopIDSet);
            this.FaceIDSet = new HashSet<int>(serializedFaceIDSet);
            this.FaceHoleIDSet = new HashSet<int>(serializedFaceHoleIDSet);
            this.UVIDSet = new HashSet<int>(serializedUVIDSet);
        }

        #endregion
    }
}
