/*
 * Keeps eight EdIteratorCache fields, one per mesh relation, for a single EdMesh. Clear empties
 * all eight. SetEdMesh calls ResetCache only when a different mesh reference is assigned.
 * VertexLoopCollect reads from the vertex-loop cache.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public class EdMeshIteratorCache 
    {
        EdMesh edMesh;
        public void SetEdMesh(EdMesh edMesh)
        {
            // This is a reference comparison, so assigning the same mesh again leaves the caches
            // untouched.
            if (this.edMesh != edMesh)
            {
                this.edMesh = edMesh;
                this.ResetCache();
            }
        }

        public void Clear() {
            this.vertexUVIter.Clear();
            this.vertexEdgeIter.Clear();
            this.vertexLoopIter.Clear();
            this.edgeLoopIter.Clear();
            this.faceLoopIter.Clear();
            this.faceFaceHoleIter.Clear();
            this.faceHoleLoopIter.Clear();
            this.uvLoopIter.Clear();
        }

        public void ResetCache()
        {
        }

        /// <summary>
        /// Delegates to vertexLoopIter.GetElements, keyed by the vertex ID.
        /// </summary>
        public List<int> VertexLoopCollect(int vertexID)
        {
            return this.vertexLoopIter.GetElements(vertexID);
        }

        EdIteratorCache vertexUVIter = new EdIteratorCache();
        EdIteratorCache vertexEdgeIter = new EdIteratorCache();
        EdIteratorCache vertexLoopIter = new EdIteratorCache();

        EdIteratorCache edgeLoopIter = new EdIteratorCache();

        EdIteratorCache faceLoopIter = new EdIteratorCache();
        EdIteratorCache faceFaceHoleIter = new EdIteratorCache();
        EdIteratorCache faceHoleLoopIter = new EdIteratorCache();

        EdIteratorCache uvLoopIter = new EdIteratorCache();
    }
}
