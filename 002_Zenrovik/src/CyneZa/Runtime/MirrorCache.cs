/*
 * Holds reusable lookup tables and ID lists for a mirroring operation, so repeated runs clear and
 * refill the same collections instead of allocating new ones.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class MirrorCache
    {
        /// <summary>
        /// Empties all nine collections; their allocated capacity stays, and the UV edge key
        /// dictionary keeps its custom comparer.
        /// </summary>
        public void Clear()
        {
            inputToMirroredVertex.Clear();
            newMirrorUVs.Clear();
            newInnerMirrorUVs.Clear();
            mirroredFaceVertexIDs.Clear();
            realFaceVertexIDs.Clear();
            mirroredFaceUVIDs.Clear();
            realFaceUVIDs.Clear();
            inputToMirroredEdgeVertex.Clear();
            removeFaces.Clear();
        }

        public Dictionary<int, int> InputToMirroredVertex { get => inputToMirroredVertex; }
        public Dictionary<EdUVEdgeKey, int> NewMirrorUVs { get => newMirrorUVs; }
        public Dictionary<int, int> NewInnerMirrorUVs { get => newInnerMirrorUVs; }

        Dictionary<int, int> inputToMirroredVertex = new Dictionary<int, int>();
        /// <summary>
        /// Keys are compared with EdUVEdgeKeyComparer rather than default equality.
        /// </summary>
        Dictionary<EdUVEdgeKey, int> newMirrorUVs = new Dictionary<EdUVEdgeKey, int>(new EdUVEdgeKeyComparer());
        Dictionary<int, int> newInnerMirrorUVs = new Dictionary<int, int>();
        public List<int> mirroredFaceVertexIDs = new List<int>();
        public List<int> realFaceVertexIDs = new List<int>();
        public List<int> mirroredFaceUVIDs = new List<int>();
        public List<int> realFaceUVIDs = new List<int>();
        public Dictionary<int, int> inputToMirroredEdgeVertex = new Dictionary<int, int>();
        public List<int> removeFaces = new List<int>();
    }
}
