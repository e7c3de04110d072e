/*
 * Holds an EdMesh together with six public integer-to-integer maps, one each for vertex, edge,
 * loop, face, face-hole and UV IDs, which callers read and fill directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
namespace Zenrovik.CyneZa.Runtime
{

    /// <summary>
    /// 유효한 에드 메시의 각 엘리먼트마다 새로운 아이디를 부여해줍니다.
    /// </summary>
    public class EdMeshRebuilder
    {
        public EdMesh edMesh;

        public Dictionary<int, int> RebuildVertexIndices;
        public Dictionary<int, int> RebuildEdgeIndices;
        public Dictionary<int, int> RebuildLoopIndices;
        public Dictionary<int, int> RebuildFaceIndices;
        public Dictionary<int, int> RebuildFaceHoleIndices;
        public Dictionary<int, int> RebuildUVIndices;

        /// <summary>
        /// Each map comes from its own call to
        /// CollectionCacheManager.GetElemIDtoElemIDTypeContainer; the mesh is stored by reference
        /// and is not changed here.
        /// </summary>
        public EdMeshRebuilder(EdMesh edMesh)
        {
            this.edMesh = edMesh;

            RebuildVertexIndices = CollectionCacheManager.GetElemIDtoElemIDTypeContainer();
            RebuildEdgeIndices = CollectionCacheManager.GetElemIDtoElemIDTypeContainer();
            RebuildLoopIndices = CollectionCacheManager.GetElemIDtoElemIDTypeContainer();
            RebuildFaceIndices = CollectionCacheManager.GetElemIDtoElemIDTypeContainer();
            RebuildFaceHoleIndices = CollectionCacheManager.GetElemIDtoElemIDTypeContainer();
            RebuildUVIndices = CollectionCacheManager.GetElemIDtoElemIDTypeContainer();
        }
    }
}
