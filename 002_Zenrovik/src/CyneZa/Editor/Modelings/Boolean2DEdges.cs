/*
 * Collects a chain of mesh edges lying on a plane and turns each edge into a thin four-point
 * polygon in the plane's integer 2D coordinates, so the edges can be clipped against face polygons
 * with Clipper2. CollectPlaneEdges does the work in three steps. It filters the mesh's edge-only
 * set to edges on the plane, walks the connected chain through CollectOnlyEdges, and builds one
 * path per live edge, tagging each corner with a fresh ID from GetMirrorVertex and growing aabb.
 * Intersect2D and IsIntersect read edgeFacePaths and aabb, so they see results only after
 * CollectPlaneEdges has run. The mirror maps persist across calls, because CollectPlaneEdges
 * clears only PlaneEdges and edgeFacePaths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.CyneZa.Runtime;
using UMX3rdParty.Clipper2Lib;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public class Boolean2DEdges
    {
        /// <summary>
        /// Holds one closed four-point path per collected edge, in plane coordinates; IsEdges
        /// becomes true once any path exists.
        /// </summary>
        public Paths64 edgeFacePaths = new Paths64();
        public PlaneEx CollectPlane;
        public AABB2D aabb;

        /// <summary>
        /// IDs of the live edges that produced a path in edgeFacePaths, in the same order as those
        /// paths.
        /// </summary>
        public List<int> PlaneEdges = new();
        
        /// <summary>
        /// Maps each synthetic corner ID handed out by GetMirrorVertex back to the real vertex ID
        /// it came from.
        /// </summary>
        public Dictionary<int, int> mirrorVertexTrans = new Dictionary<int, int>();

        /// <summary>
        /// Real vertex IDs that have received at least one synthetic corner ID.
        /// </summary>
        public HashSet<int> mirrorVertexIDs = new HashSet<int>();

        public bool IsEdges => edgeFacePaths.Any();

        /// <summary>
        /// Hands out a new ID just past the highest index of the vertex pool, skips IDs already in
        /// mirrorVertexTrans, and records the source vertex. For example, with a last index of 49
        /// and IDs 50 and 51 already taken, it returns 52 and maps 52 to vertexID. Every call
        /// yields a different ID, so one edge's four corners get four IDs: two map to V0 and two to
        /// V1. Returns -1 if all 100000 candidates are taken.
        /// </summary>
        public int GetMirrorVertex(EdMesh edMesh, int vertexID)
        {   
            mirrorVertexIDs.Add(vertexID);
            int start = edMesh.VertexPool.GetArrayLastIndex() + 1;
            const int count = 100000;
            for (int i = 0; i < count; i++)
            {
                if (false == mirrorVertexTrans.ContainsKey(start))
                {
                    mirrorVertexTrans.Add(start, vertexID);
                    return start;
                }

                start++;

            }

            return -1;

        }
        
        /// <summary>
        /// Steps to the edge after edgeID in the disk cycle of the endpoint opposite prevVertexID.
        /// If that endpoint's disk next and previous edges are the same edge and differ from
        /// edgeID, it returns that edge together with the endpoint's ID. Otherwise it returns the
        /// next disk edge and -1. If prevVertexID is neither endpoint, the result is (-1, -1).
        /// </summary>
        private (int,int) GetNextEdge(EdMesh edMesh, int edgeID, int prevVertexID, HashSet<int> targetEdges)
        {
            var edgeHelper = new EdEdgeHelper(edMesh, edgeID);

            var nextEdgeID = -1;
            if (edgeHelper.V0ID == prevVertexID)
            {
                if (edgeHelper.V1DLNextEdgeID == edgeHelper.V1DLPrevEdgeID && edgeHelper.V1DLPrevEdgeID != edgeID)
                {
                    return (edgeHelper.V1DLNextEdgeID,edgeHelper.V1ID);
                }
                else
                {
                    nextEdgeID = edgeHelper.V1DLNextEdgeID;
                }
            }
            else if(edgeHelper.V1ID == prevVertexID)
            {
                if (edgeHelper.V0DLNextEdgeID == edgeHelper.V0DLPrevEdgeID && edgeHelper.V0DLPrevEdgeID != edgeID)
                {
                    return (edgeHelper.V0DLNextEdgeID, edgeHelper.V0ID);
                }
                else
                {
                    nextEdgeID = edgeHelper.V0DLNextEdgeID;
                }
            }

            

            return (nextEdgeID,-1);
        }

        /// <summary>
        /// Walks the chain of targetEdges connected to edgeID in two passes, so the lists end up in
        /// path order. The first pass goes from V0 through V1 and appends; the second goes from V1
        /// the other way and inserts at the front. Returns true when the walk reaches edgeID again,
        /// or when both directions stop at a far vertex that has other edges but none in
        /// targetEdges. Returns false when a vertex offers two or more target edges or has no other
        /// edge at all. Each direction stops after 10000 steps. Example: a square of on-plane edges
        /// e0..e3 yields e0, e1, e2, e3 and returns true on finding e0 at e3's far end.
        /// </summary>
        public static bool CollectOnlyEdges(List<int> lineVertices, List<int> lineEdges, HashSet<int> targetEdges, EdMesh edMesh, int edgeID)
        {
            
            var prevVertexID = -1;
            
            for (int i = 0; i < 2; i++)
            {
                var startEdgeHelper = new EdEdgeHelper(edMesh, edgeID);
                if (i == 0)
                {
                    prevVertexID = startEdgeHelper.V0ID;
                    lineVertices.Add(prevVertexID);
                }
                else
                {
                    prevVertexID = startEdgeHelper.V1ID;
                }

                for (int j = 0; j < 10000; j++)
                {
                    if (i == 0)
                    {
                        lineEdges.Add(startEdgeHelper.GetID());
                        lineVertices.Add(startEdgeHelper.GetAnotherVID(prevVertexID));
                    }
                    else
                    {
                        // The first pass already added the start edge, so this pass prepends only
                        // the later edges.
                        if(j != 0)
                        {
                            lineEdges.Insert(0, startEdgeHelper.GetID());   
                            lineVertices.Insert(0, startEdgeHelper.GetAnotherVID(prevVertexID));
                        }                        
                    }

                    // Counts the far vertex's other edges in two tallies, those in targetEdges and
                    // all of them, and keeps the last target edge seen.
                    var collectCount = 0;
                    var totoalCount = 0;
                    var collectEdgeID = -1;
                    var targetEdgeHelper = new DiskEdgeIter(edMesh, startEdgeHelper.GetAnotherVID(prevVertexID));
                    foreach (var edge in targetEdgeHelper)
                    {
                        if (edge != startEdgeHelper.GetID())
                        {
                            if (targetEdges.Contains(edge))
                            {
                                collectEdgeID = edge;
                                collectCount++;
                            }
                            totoalCount++;
                        }
                    }

                    // The far vertex has other edges but none on the plane, so this direction of
                    // the chain ends here.
                    if (collectCount == 0 && totoalCount > 0)
                    {
                        break;
                    }

                    // Continues only when exactly one other target edge exists; a branch of two or
                    // more target edges, or a vertex with no other edge, stops the whole
                    // collection.
                    if(collectCount != 1 && totoalCount != 1)
                    {
                        return false;    
                    }

                    // Arriving back at the start edge means the chain is a closed loop and needs
                    // no backward pass.
                    if (collectEdgeID == edgeID)
                    {
                        return true;
                    }

                    // Advances one step: the far vertex becomes the vertex we came from, and the
                    // found edge becomes the current edge.
                    prevVertexID = startEdgeHelper.GetAnotherVID(prevVertexID);
                    startEdgeHelper = new EdEdgeHelper(edMesh, collectEdgeID);

                }

            }
            
            
            
            return true;
        }

        

        /// <summary>
        /// Rebuilds PlaneEdges and edgeFacePaths for the chain through EdgeID on collectPlane.
        /// Returns false if the chain walk fails or if no collected edge is alive.
        /// </summary>
        public bool CollectPlaneEdges(EdMesh edMesh, int EdgeID, PlaneEx collectPlane)
        {
            
            PlaneEdges.Clear();
            edgeFacePaths.Clear();
            CollectPlane = collectPlane;
            
            
            // Candidate edges are the edge-only mesh edges whose endpoints both lie within 0.001
            // of the plane.
            var targetEdges = new HashSet<int>((from edgeID in edMesh.MeshCache.OnlyEdges
                                                   let edgeHelper = new EdEdgeHelper(edMesh, edgeID)
                                                   where Comparer.IsEquivalent(collectPlane.CalcDistanceToPoint(edgeHelper.V0Pos), 0f, 0.001f)
                                                         &&
                                                         Comparer.IsEquivalent(collectPlane.CalcDistanceToPoint(edgeHelper.V1Pos), 0f, 0.001f)
                                                                 
                                                              select edgeID));
            

            var cirtednlines = new List<int>();


            if (!CollectOnlyEdges(new List<int>(), cirtednlines, targetEdges, edMesh, EdgeID))
            {
                return false;
            }

            
            foreach(var collectLine in cirtednlines)
            {
                var edgeView = new EdEdgeHelper(edMesh, collectLine);
                if (edgeView.IsAlive)
                {
                    var path = new Path64();
                    PlaneEdges.Add(collectLine);
                    var v0 = (Vector2Long)collectPlane.ToPlaneCoord(edgeView.V0Pos);
                    var v1 = (Vector2Long)collectPlane.ToPlaneCoord(edgeView.V1Pos);
                    // Offsets each axis by 10, with the sign set against the edge's direction.
                    // With v0 (0,0) and v1 (100,0) the offset is (-10, 10), and the corners below
                    // come out (10,10), (-10,10), (90,-10), (110,-10), a thin band around the
                    // edge.
                    var xOffset = new Vector2Long(v1.x > v0.x ? -10 : 10, v1.y > v0.y ? -10 : 10);
                    var p = v0;
                    {
                        p.x = p.x - xOffset.x;
                        p.y = p.y + xOffset.y;
                        // Each corner carries its own synthetic ID from GetMirrorVertex, which
                        // maps back to the endpoint the corner surrounds.
                        path.Add(new Point64(p.x, p.y, GetMirrorVertex(edMesh, edgeView.V0ID),-1));
                        // aabb grows to enclose every corner; each call extends it rather than
                        // rebuilding it.
                        aabb.Add(p);
                    }
                        
                    {
                        p = v0;
                        p.x = p.x + xOffset.x;
                        p.y = p.y + xOffset.y;
                        path.Add(new Point64(p.x, p.y, GetMirrorVertex(edMesh, edgeView.V0ID),-1));
                        aabb.Add(p);
                    }
                        
                    { 
                        p = v1;
                        p.x = p.x + xOffset.x;
                        p.y = p.y - xOffset.y;
                        path.Add(new Point64(p.x, p.y, GetMirrorVertex(edMesh, edgeView.V1ID),-1));
                        aabb.Add(p);
                    }
                        
                    {
                        p = v1;
                        p.x = p.x - xOffset.x;
                        p.y = p.y - xOffset.y;
                        path.Add(new Point64(p.x, p.y, GetMirrorVertex(edMesh, edgeView.V1ID),-1));
                        aabb.Add(p);
                    }

                    edgeFacePaths.Add(path);
 
                    
                }
            }
            
            // True only if at least one live edge produced a path.
            return PlaneEdges.Count > 0;
        }

        /// <summary>
        /// Bounding-box test of the collected corners against another box, used as a cheap check
        /// before clipping.
        /// </summary>
        public bool IsIntersect(AABB2D aabb)
        {
            if (!this.aabb.IsIntersectRect(aabb))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clips edgeFacePaths against each collider face with the even-odd fill rule. Returns
        /// null, not an empty list, when no face's box overlaps aabb. Otherwise returns the
        /// non-empty intersections, whose indexes match the face IDs placed in intersectFaces.
        /// </summary>
        public List<Paths64> Intersect2D(List<Boolean2DFace> colliderFaces, out List<int> intersectFaces)
        {
            var intersectPaths = new List<Paths64>();
            intersectFaces = new List<int>();

            
            var bIntersectAABB = false;
            foreach (var face in colliderFaces)
            {
                if (aabb.IsIntersectRect(face.aabb))
                {
                    bIntersectAABB = true;
                    break;
                }
            }

            if (!bIntersectAABB)
            {
                return null;
            }

            // Once any box overlaps, every face is clipped, including faces whose own box does not
            // overlap.
            foreach (var face in colliderFaces)
            {
                var intersectFace = Clipper.Intersect(face.clipperPaths, edgeFacePaths, FillRule.EvenOdd);
                if (intersectFace.Count > 0)
                {
                    intersectPaths.Add(intersectFace);
                    intersectFaces.Add(face.faceID);
                }
            }

            return intersectPaths;
        }
       
    }
}
