/*
 * Read-only wrapper around one EdMesh. FindAllLoops gathers every loop of the given faces,
 * including the loops of holes inside them, plus the IDs of all faces that touch those loops'
 * edges.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// EdMesh의 변환 결과 Tool class
    /// </summary>
    public struct EdMeshHelper
    {
        readonly EdMesh edMesh;
        public EdMesh GetEdMesh()
        {
            return edMesh;
        }
        public EdMeshHelper(EdMesh inEdMesh)
        {
            edMesh = inEdMesh;
        }
        
        /// <summary>
        /// For each face, appends the face's own loops in forward order, then the loops of every
        /// hole face inside it. Each loop's edge adds all its adjacent face IDs to faceUpdateList,
        /// so neighbours across shared edges are included, each once through the set. An empty
        /// collectFaceIDs gives two empty collections.
        /// </summary>
        public void FindAllLoops(int[] collectFaceIDs, out HashSet<int> faceUpdateList, out List<int> loopsList)
        {

            // Reserves capacity for four loops per face; the list still grows past that.
            loopsList = new List<int>(collectFaceIDs.Length * 4);
            faceUpdateList = new HashSet<int>();
            foreach (var faceID in collectFaceIDs)
            {
                foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID, false))
                {
                    var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                    var edgeHelper = new EdEdgeHelper(GetEdMesh(), loopHelper.EdgeID);
                        
                    loopsList.Add(loopID);
                    edgeHelper.JoinAllFaceIDs(ref faceUpdateList);
                }

                foreach (var holeFace in new FaceHoleInFaceIter(GetEdMesh(), faceID))
                {
                    foreach (var loopID in new FaceHoleLoopIter(GetEdMesh(), holeFace))
                    {
                        var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                        var edgeHelper = new EdEdgeHelper(GetEdMesh(), loopHelper.EdgeID);
                        
                        loopsList.Add(loopID);
                        edgeHelper.JoinAllFaceIDs(ref faceUpdateList);
                    }

                }
                
                
            }
        }
    }
}
