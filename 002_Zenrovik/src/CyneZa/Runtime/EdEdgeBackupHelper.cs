/*
 * Answers edge queries against an EdMeshPartialBackup instead of a live EdMesh, for one edge ID
 * held together with the backup in a struct. The ID getters forward the stored edge ID to the
 * backup. The topology tests build on them: they read the edge's first loop and walk its radial
 * cycle through EdLoopBackupHelper or the radial backup iterators. Nothing is changed, and every
 * call reads the backup again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    // Accessing PartialMeshBackup class data instead of EdMesh
    // Use this helper when you need to backup the edge data.
    public struct EdEdgeBackupHelper
    {
        /// <summary>
        /// Both fields are fixed at construction. A default-constructed helper has a null backup,
        /// so any query on it throws.
        /// </summary>
        readonly EdMeshPartialBackup edMeshBackup;
        readonly int edgeID;

        public EdMeshPartialBackup GetEdMeshBackup()
        {
            return this.edMeshBackup;
        }


        public int GetID()
        {
            return this.edgeID;
        }

        public EdEdgeBackupHelper(EdMeshPartialBackup inEdMesh, int inEdgeID)
        {
            this.edMeshBackup = inEdMesh;
            this.edgeID = inEdgeID;
        }


        public EdEdge GetEdge()
        {
            return GetEdMeshBackup().GetEdge(GetID());
        }

        //=============================================================================================
        // Vertex
        public int V0ID
        {
            get
            {
                return GetEdMeshBackup().EdgeGetV0ID(GetID());
            }
        }

        public int V1ID
        {
            get
            {
                return GetEdMeshBackup().EdgeGetV1ID(GetID());
            }
        }

        public Vector3 V0Pos
        {
            get
            {
                return GetEdMeshBackup().VertexGetPos(V0ID);
            }
        }

        public Vector3 V1Pos
        {
            get
            {
                return GetEdMeshBackup().VertexGetPos(V1ID);
            }
        }


        public int LoopID
        {
            get
            {
                return GetEdMeshBackup().EdgeGetLoopID(GetID());
            }
        }

        //=============================================================================================
        // Disk Cycle
        public int V0DLNextEdgeID
        {
            get
            {
                return GetEdMeshBackup().EdgeGetV0DLNextEdgeID(GetID());
            }
        }

        public int V1DLNextEdgeID
        {
            get
            {
                return GetEdMeshBackup().EdgeGetV1DLNextEdgeID(GetID());
            }
        }

        public int V0DLPrevEdgeID
        {
            get
            {
                return GetEdMeshBackup().EdgeGetV0DLPrevEdgeID(GetID());
            }
        }

        public int V1DLPrevEdgeID
        {
            get
            {
                return GetEdMeshBackup().EdgeGetV1DLPrevEdgeID(GetID());
            }
        }

        //=============================================================================================
        // Topology 
        public bool IsBorder()
        {
            // A border edge has exactly one face, so its first loop's radial next is itself. An
            // edge with no loop is not a border.
            return LoopID != EdBuilder.InvalidID && LoopID == GetEdMeshBackup().LoopGetRadialNextID(LoopID);
        }

        public bool IsSingle()
        {
            // True for an edge that no face uses.
            return LoopID == EdBuilder.InvalidID;
        }

        public bool IsManifold()
        {
            // Manifold here means exactly two loops: the head's radial next differs from the head
            // and leads straight back to it. One loop or three or more loops return false, while
            // an edge with no loop returns true.
            if (LoopID != EdBuilder.InvalidID)
            {
                var headLoop = new EdLoopBackupHelper(edMeshBackup, LoopID);
                var nextLoop = new EdLoopBackupHelper(edMeshBackup, headLoop.RadialNextID);
                return LoopID != nextLoop.GetID() && LoopID == nextLoop.RadialNextID;
            }
            else
            {
                return true;
            }
        }

        public bool IsFlipFaces()
        {
            // check face flip by self intersect
            if (LoopID != EdBuilder.InvalidID)
            {
                // Collects the start vertex of each radial loop. Faces wound consistently walk a
                // shared edge in opposite directions, so two loops starting at the same vertex
                // mean opposite-facing neighbours. Loops starting at 5 and 9 pass; 5 and 5 return
                // true.
                var loopIDs = new HashSet<int>();
                var radialIter = new RadialLoopBackupIter(GetEdMeshBackup(), GetID());
                foreach (int loopID in radialIter)
                {
                    var loop = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                    if (loopIDs.Contains(loop.VertexID))
                    {
                        return true;
                    }
                    else
                    {
                        loopIDs.Add(loop.VertexID);
                    }
                }
            }

            return false;
        }

        public Vector3 MiddlePos()
        {
            Vector3 v0 = GetEdMeshBackup().VertexGetPos(V0ID);
            Vector3 v1 = GetEdMeshBackup().VertexGetPos(V1ID);
            return (v0 + v1) * 0.5f;
        }

        public bool ContainLoop(int searchLoopID)
        {
            // We assume this limit always going to be enough
            if (LoopID != EdBuilder.InvalidID)
            {
                if (LoopID == searchLoopID)
                {
                    return true;
                }

                var current = new EdLoopBackupHelper(edMeshBackup, LoopID);
                current = new EdLoopBackupHelper(edMeshBackup, current.RadialNextID);
                // The walk starts one step past the head, which was checked above. It ends on
                // returning to the head or after 1000 steps, so a loop further along the cycle
                // than that is reported as not found.
                for (int i = 0; (i < 1000) && current.GetID() != LoopID; ++i)
                {
                    if (current.GetID() == searchLoopID)
                    {
                        return true;
                    }
                    current = new EdLoopBackupHelper(edMeshBackup, current.RadialNextID);
                }
            }

            return false;
        }

        public int GetAnotherVID(int vID)
        {
            // Any vertex other than V0, including one not on this edge, yields V0; only V0 yields
            // V1.
            return vID != V0ID ? V0ID : V1ID;
        }

        public Vector3 GetAnotherVertexPosition(int vID)
        {
            return vID != V0ID ? GetEdMeshBackup().VertexGetPos(V0ID) : GetEdMeshBackup().VertexGetPos(V1ID);
        }
        
        public bool IsVertexInEdge(int vertexID)
        {
            return vertexID == V0ID || vertexID == V1ID;
        }

        public int GetDiskNextEdgeID(int vertexID)
        {
            // Picks the disk chain of the matching end. Any vertex that is not V0 is treated as V1
            // without checking.
            return (vertexID == V0ID) ? V0DLNextEdgeID : V1DLNextEdgeID;
        }

        public int GetDiskPrevEdgeID(int vertexID)
        {
            return (vertexID == V0ID) ? V0DLPrevEdgeID : V1DLPrevEdgeID;
        }

        public int GetNextFaceLoopID(int vertexID)
        {
            // Takes the first radial loop that starts at vertexID and has a successor, and returns
            // that successor within its face. Returns InvalidID if no loop qualifies.
            var radialIter = new RadialLoopBackupIter(GetEdMeshBackup(), GetID());
            foreach (int loopID in radialIter)
            {
                var loop = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                if (loop.VertexID == vertexID && loop.LoopNextID != EdBuilder.InvalidID)
                {
                    return loop.LoopNextID;
                }
            }

            return EdBuilder.InvalidID;
        }

        public int GetPrevFaceLoopID(int vertexID)
        {
            // Unlike the next-side search, this picks the first radial loop that does not start at
            // vertexID and returns its predecessor within its face.
            var radialIter = new RadialLoopBackupIter(GetEdMeshBackup(), GetID());
            foreach (int loopID in radialIter)
            {
                var loop = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                if (loop.VertexID != vertexID && loop.LoopPrevID != EdBuilder.InvalidID)
                {
                    return loop.LoopPrevID;
                }
            }

            return  EdBuilder.InvalidID;
        }

        public int GetNextFaceEdgeID(int vertexID)
        {
            // The next and previous edge and face helpers read the edge or face field of the loop
            // found above. They return InvalidID when no loop was found.
            var nextLoopID = GetNextFaceLoopID(vertexID);
            if (nextLoopID != EdBuilder.InvalidID)
            {
                return GetEdMeshBackup().GetLoop(nextLoopID).edge;
            }

            return EdBuilder.InvalidID;
        }

        public int GetPrevFaceEdgeID(int vertexID)
        {
            var prevLoopID = GetPrevFaceLoopID(vertexID);
            if (prevLoopID != EdBuilder.InvalidID)
            {
                return GetEdMeshBackup().GetLoop(prevLoopID).edge;
            }

            return EdBuilder.InvalidID;
        }

        public int GetNextFaceID(int vertexID)
        {
            var nextLoopID = GetNextFaceLoopID(vertexID);
            if (nextLoopID != EdBuilder.InvalidID)
            {
                return GetEdMeshBackup().GetLoop(nextLoopID).face;
            }

            return EdBuilder.InvalidID;
        }

        public int GetPrevFaceID(int vertexID)
        {
            var prevLoopID = GetPrevFaceLoopID(vertexID);
            if (prevLoopID != EdBuilder.InvalidID)
            {
                return GetEdMeshBackup().GetLoop(prevLoopID).face;
            }

            return EdBuilder.InvalidID;
        }

        public void GetRadialFaceIDs(out List<int> outFaceIDs)
        {
            // Faces are listed in the order the radial iterator yields them, into a fresh list.
            // FindAllFaceIDs gives a set instead.
            outFaceIDs = new List<int>();
            var radialIter = new RadialFaceBackupIter(this.edMeshBackup, GetID());
            foreach (int faceID in radialIter)
            {
                outFaceIDs.Add(faceID);
            }
        }

        public void FindAllFaceIDs(out HashSet<int> outFaceIDs)
        {
            outFaceIDs = new HashSet<int>();
            JoinAllFaceIDs(ref outFaceIDs);
        }

        /// <summary>
        /// Adds to the caller's set without clearing it, so the faces of several edges can be
        /// unioned into one set.
        /// </summary>
        public void JoinAllFaceIDs(ref HashSet<int> refFaceIDs)
        {
            var radialIter = new RadialFaceBackupIter(GetEdMeshBackup(), edgeID);
            foreach (int faceID in radialIter)
            {
                refFaceIDs.Add(faceID);
            }
        }

        public void JoinAllLoopIDs(ref HashSet<int> refLoopIDs)
        {
            var radialIter = new RadialLoopBackupIter(GetEdMeshBackup(), edgeID);
            foreach (int loopID in radialIter)
            {
                refLoopIDs.Add(loopID);
            }
        }

        /// <summary>
        /// Counts every face the radial iterator yields; unlike the set-based methods, nothing is
        /// deduplicated.
        /// </summary>
        public int CountConnectedFaces()
        {
            int count = 0;
            var radialIter = new RadialFaceBackupIter(edMeshBackup, GetID());
            foreach (int faceID in radialIter)
            {
                count += 1;
            }

            return count;
        }
        
        public bool IsEqualEdge(EdEdgeBackupHelper edgeBackupHelper)
        {
            // Compares endpoints in either order, so edge (3,7) equals (7,3). Two different edge
            // IDs with the same endpoints also compare equal.
            return (V0ID == edgeBackupHelper.V0ID && V1ID == edgeBackupHelper.V1ID) || 
                   (V0ID == edgeBackupHelper.V1ID && V1ID == edgeBackupHelper.V0ID);
        }

        public override string ToString()
        {
            EdEdge edEdge = GetEdMeshBackup().GetEdge(GetID());
            return edEdge.ToString();
        }
    }
}
