/*
 * Wraps an EdMesh and a UV ID so that one UV element can be read and written through the mesh's UV
 * pool, and so that the loops using it can be queried. Every query starts at the UV's vertex,
 * walks the edges around that vertex, then walks the loops around each edge, and filters those
 * loops by UV ID, channel, unwrap state or material. CountLoops performs the same walk by hand
 * with an iteration cap, while the Add methods collect matching loop IDs into a set the caller
 * supplies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Holds only the mesh reference and an ID, so every copy addresses the same UV; each member
    /// reads through the mesh instead of caching values.
    /// </summary>
    public struct EdUVHelper // read only, safe to copy
    {
        #region Variables

        private readonly EdMesh edMesh;

        private readonly int uvID;

        public EdMesh GetEdMesh() => edMesh;

        public int GetID() => uvID;

        #endregion

        #region Constructor

        public EdUVHelper(EdMesh inEdMesh, int inUVID)
        {
            edMesh = inEdMesh;
            uvID = inUVID;
        }

        #endregion

        #region Properties

        public bool IsAlive => GetEdMesh().UVPool.IsAlive(GetID());

        public ref EdUV GetUV() => ref GetEdMesh().GetUV(GetID());

        public Vector2 UV
        {
            get => GetEdMesh().UVPool.GetUV(GetID());
            set => GetEdMesh().UVPool.SetUV(GetID(), value);
        }

        public int VertexID
        {
            get => GetEdMesh().UVPool.GetVertexID(GetID());
            set => GetEdMesh().UVPool.SetVertexID(GetID(), value);
        }

        public int IslandID() => GetEdMesh().MeshCache.GetUVsUVIslandID(GetID());

        public int UVChannel
        {
            get => GetUVChannel();
            set => GetEdMesh().UVPool.SetVertexID(GetID(), value);
        }


        /// <summary>
        /// Returns the first of the 8 channel slots that is enabled and that maps a loop at this
        /// UV's vertex to this UV ID; returns -1 when no loop matches.
        /// </summary>
        public int GetUVChannel()
        {
            ref var uv = ref GetUV();

            foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), uv.vertex))
            {
                foreach (var loopID in new RadialLoopIter(GetEdMesh(), edgeID))
                {
                    // gathered loops share the same vID
                    if (GetEdMesh().LoopPool.GetVertexID(loopID) == uv.vertex)
                        for (int index = 0, len = 8; index < len; index++)
                        {
                            // ensure multi uv channel support
                            if (GetEdMesh().LoopPool.GetMultiUVEnabled(index) &&
                                GetEdMesh().LoopPool.GetMultiUVChannelUVID(loopID, index) == GetID())
                            {
                                return index;
                            }
                        }
                }
            }

            return -1;
        }

        /// <summary>
        /// True when some loop around the vertex uses this UV on uvChannel in a face unwrapped on
        /// that channel; materialIndex -1 accepts any material, and any other value also requires
        /// the face's MatID to equal it.
        /// </summary>
        public bool IsMaterialChannelFilter(int materialIndex, int uvChannel)
        {
            ref var uv = ref GetUV();

            foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), uv.vertex))
            {
                foreach (var loopID in new RadialLoopIter(GetEdMesh(), edgeID))
                {
                    // gathered loops must share uv indices
                    var loop = new EdLoopHelper(GetEdMesh(), loopID);
                    var face = new EdFaceHelper(GetEdMesh(), loop.FaceID);
                    if (face.GetUnwrappedChannel(uvChannel) && loop.GetUVID(uvChannel) == GetID())
                    {
                        // ensure material channel match
                        if (materialIndex == -1 || face.MatID == materialIndex)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        public override string ToString()
        {
            return GetEdMesh().GetUV(GetID()).ToString();
        }

        public int CountLoops(int uvChannel)
        {
            int index = 0;

            int startVertexID = GetUV().vertex;
            int startEdgeID = edMesh.VertexPool.GetEdgeID(startVertexID);
            int currentEdgeID = startEdgeID;

            // Each step follows the disk link on whichever end of the edge is the start vertex;
            // the walk ends on an edge touching neither end, on -1, on returning to startEdgeID,
            // or after 1000 steps if the list never closes.
            for (int i = 0, globalIterationLimit = 1000; i < globalIterationLimit && currentEdgeID != -1; i++)
            {
                int startLoopID = edMesh.EdgePool.GetLoopID(currentEdgeID);

                var iter = startLoopID;
                // Walks the edge's radial cycle: i2 starts at -1 so the first loop is always
                // visited, then i2 takes the next loop's ID, and the walk stops on coming back to
                // startLoopID or on reaching -1.
                for (int i2 = -1; i2 != startLoopID; i2 = iter)
                {
                    if (iter == -1) break;

                    var loop = new EdLoopHelper(GetEdMesh(), iter);

                    // Count only the wanted channel, if face is unwrapped
                    var face = new EdFaceHelper(GetEdMesh(), loop.FaceID);
                    if (loop.GetUVID(uvChannel) == GetID() && face.GetUnwrappedChannel(uvChannel))
                    {
                        index += 1;
                    }

                    iter = edMesh.LoopPool.GetRadialNextID(iter);
                }

                // traverse current disk
                if (edMesh.EdgePool.GetV0ID(currentEdgeID) == startVertexID)
                    currentEdgeID = edMesh.EdgePool.GetV0DLNextEdgeID(currentEdgeID);
                else if (edMesh.EdgePool.GetV1ID(currentEdgeID) == startVertexID)
                    currentEdgeID = edMesh.EdgePool.GetV1DLNextEdgeID(currentEdgeID);
                else
                    break;

                // break when back at start
                if (currentEdgeID == startEdgeID)
                    break;
            }

            return index;
        }

        public void FindAllLoopIDs(out HashSet<int> outloopIDs, int uvChannel)
        {
            // Starts from a new empty set on every call, unlike AddAllLoopIDs, which appends to
            // whatever set it is given.
            outloopIDs = new HashSet<int>();
            AddAllLoopIDs(ref outloopIDs, uvChannel);
        }

        /// <summary>
        /// A loop reached again through another edge around the vertex is kept only once, because
        /// the set ignores duplicates.
        /// </summary>
        public void AddAllLoopIDs(ref HashSet<int> loopIDs, int uvChannel)
        {
            ref var uv = ref GetUV();

            foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), uv.vertex))
            {
                foreach (var loopID in new RadialLoopIter(GetEdMesh(), edgeID))
                {
                    // gathered loops must share uv indices
                    var loop = new EdLoopHelper(GetEdMesh(), loopID);
                    var face = new EdFaceHelper(GetEdMesh(), loop.FaceID);
                    if (loop.GetUVID(uvChannel) == GetID() && face.GetUnwrappedChannel(uvChannel))
                        loopIDs.Add(loopID);
                }
            }
        }
        
        /// <summary>
        /// Matches loops whose GetPrevLoopUVID equals this ID, and filters by whether the face is
        /// unwrapped at all rather than checking a single channel.
        /// </summary>
        public void AddAllPrevUVLoopIDs(ref HashSet<int> loopIDs)
        {
            ref var uv = ref GetUV();

            foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), uv.vertex))
            {
                foreach (var loopID in new RadialLoopIter(GetEdMesh(), edgeID))
                {
                    // check if matching prevuv
                    var loop = new EdLoopHelper(GetEdMesh(), loopID);
                    var face = new EdFaceHelper(GetEdMesh(), loop.FaceID);
                    if (loop.GetPrevLoopUVID() == GetID() && face.IsUnwrapped)
                        loopIDs.Add(loopID);
                }
            }
        }
        
        
        /// <summary>
        /// Adds a loop ID when either its UVID or its GetPrevLoopUVID equals this ID, without any
        /// unwrap or channel check.
        /// </summary>
        public void AddAllAdjacentUVIDs(ref HashSet<int> loopIDs)
        {
            ref var uv = ref GetUV();

            foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), uv.vertex))
            {
                foreach (var loopID in new RadialLoopIter(GetEdMesh(), edgeID))
                {
                    var loop = new EdLoopHelper(GetEdMesh(), loopID);
                    
                    if (loop.UVID == GetID())
                        loopIDs.Add(loopID);
                    else if (loop.GetPrevLoopUVID() == GetID())
                        loopIDs.Add(loopID);
                }
            }
        }
    }
}
