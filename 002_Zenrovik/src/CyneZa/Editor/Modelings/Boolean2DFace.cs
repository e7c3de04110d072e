/*
 * Projects one mesh face onto a plane as integer 2D points and builds Clipper paths from it: the
 * first path is the outer loop and each later path is one hole. Every point carries its vertex ID
 * and loop ID alongside the coordinates. The constructor also fills the per-vertex position map
 * and the sets of touched vertices, edges and loops. A 2D bounding box lets the intersection
 * methods skip pairs that cannot overlap before calling Clipper.Intersect with the even-odd rule.
 */
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime;
using UMX3rdParty.Clipper2Lib;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public class Boolean2DFace
    {
        /// <summary>
        /// Plane coordinates keyed by vertex ID, so each vertex is projected only once even when
        /// loops visit it again.
        /// </summary>
        public Dictionary<int, Vector2Long> facePoses;
        public HashSet<int> CollectVertices;
        public HashSet<int> CollectEdges;
        public HashSet<int> CollectLoops;

        public int faceID;
        public List<int> FaceHoleIDs;
        public AABB2D aabb;
        public Paths64 clipperPaths;

        /// <summary>
        /// Maps a vertex ID through transID; a null map or a missing key returns the ID unchanged,
        /// e.g. with {5→9}, 5 gives 9 and 7 gives 7.
        /// </summary>
        static int TranslateVertexID(int vertexID, in Dictionary<int, int> transID)
        {
            if (transID == null)
                return vertexID;
            int id;
            if (transID.TryGetValue(vertexID, out id) == false)
                return vertexID;
            return id;
        }

        public Boolean2DFace(EdMesh edMesh, PlaneEx plane, int faceID, Dictionary<int, int> transID = null)
        {
            facePoses = new Dictionary<int, Vector2Long>();
            CollectVertices = new HashSet<int>();
            CollectEdges = new HashSet<int>();
            CollectLoops = new HashSet<int>();
            FaceHoleIDs = new List<int>();

            clipperPaths = new Paths64();
            this.faceID = faceID;
            // Reset before any point is added so the box starts empty rather than keeping stale
            // bounds.
            aabb.Reset();

            // 면의 외부 loop
            var loopColl = new FaceLoopIter(edMesh, this.faceID, false);
            var path = new Path64();
            foreach (var loopID in loopColl)
            {
                var loopHelper = new EdLoopHelper(edMesh, loopID);
                var vid = TranslateVertexID(loopHelper.VertexID, in transID);
                CollectVertices.Add(vid);
                CollectEdges.Add(loopHelper.EdgeID);
                CollectLoops.Add(loopID);
                // A vertex already projected reuses its stored point, and only its first
                // projection extends the bounding box.
                if (facePoses.TryGetValue(vid, out var planeCoord) == false)
                {
                    planeCoord = plane.ToPlaneCoord(loopHelper.VertexPos);
                    facePoses.Add(vid, planeCoord);
                    aabb.Add(planeCoord);
                }

                // The vertex ID stored here is the translated one, so Index later keys positions
                // by translated IDs for the outer loop.
                path.Add(new Point64(planeCoord.x, planeCoord.y, vid, loopID));
            }
            clipperPaths.Add(path);

            // 면의 홀 loop
            var holeColl = new FaceHoleInFaceIter(edMesh, this.faceID);
            // Each hole becomes its own path after the outer one; under even-odd fill, area inside
            // a hole path counts as outside the face.
            foreach (var holeID in holeColl)
            {
                var path2 = new Path64();
                var holeFaceColl = new FaceHoleLoopIter(edMesh, holeID);
                foreach (var loopID in holeFaceColl)
                {
                    var loopHelper = new EdLoopHelper(edMesh, loopID);
                    // Hole vertices are stored by their own vertex ID without translation, and
                    // their points are not added to the bounding box.
                    CollectVertices.Add(loopHelper.VertexID);
                    CollectEdges.Add(loopHelper.EdgeID);
                    CollectLoops.Add(loopID);
                    if (facePoses.TryGetValue(loopHelper.VertexID, out var planeCoord) == false)
                    {
                        planeCoord = plane.ToPlaneCoord(loopHelper.VertexPos);
                        facePoses.Add(loopHelper.VertexID, planeCoord);
                    }

                    path2.Add(new Point64(planeCoord.x, planeCoord.y, loopHelper.VertexID, loopID));
                }
                // Added in the same order as the hole paths, so FaceHoleIDs[k] matches
                // clipperPaths[k + 1].
                FaceHoleIDs.Add(holeID);
                clipperPaths.Add(path2);
            }
        }

        /// <summary>
        /// A bounding-box test only: true means the boxes overlap, not that the polygons do.
        /// </summary>
        public bool IsIntersect(AABB2D aabb)
        {
            if (this.aabb.IsIntersectRect(aabb) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Records, for each quantized position, the vertex ID of the first point seen there across
        /// all paths; later points at that position never overwrite it, so outer-loop IDs win over
        /// hole IDs.
        /// </summary>
        public void Index(Dictionary<Vector2Long, int> positionDictionary)
        {
            foreach (var path in clipperPaths)
            {
                foreach (var point64 in path)
                {
                    var v2L = new Vector2Long(point64);
                    if(positionDictionary.ContainsKey(v2L) == false)
                        positionDictionary[v2L] = point64.vertexIndex;
                }
            }
        }

        // X 위치에 Y(vertexIndex)가 두번이상 나타난 (X,Y)쌍을 기록해둔다. == 두면의 인접면이 있다. (예: 홀에 관여하는 위치에서) 
        public void Index(Dictionary<Vector2Long, int> positionDictionary, Dictionary<int,int> keyPair)
        {
            // When a position already holds a different vertex ID, adds earlier→current to
            // keyPair, keeping only the first pairing per earlier ID: if P holds 3, a point with 8
            // adds 3→8, and a later point with 11 at P is skipped.
            foreach (var path in clipperPaths)
            {
                foreach (var point64 in path)
                {
                    var v2L = new Vector2Long(point64);
                    if (positionDictionary.ContainsKey(v2L) == false)
                        positionDictionary[v2L] = point64.vertexIndex;
                    else
                    {
                        if (positionDictionary[v2L] != point64.vertexIndex)
                        {
                            if(keyPair.ContainsKey(positionDictionary[v2L]) == false)
                                keyPair.Add(positionDictionary[v2L], point64.vertexIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the boxes miss, otherwise Clipper's result, which can still be empty;
        /// callers must tell null from an empty set.
        /// </summary>
        public Paths64 IsIntersect2D(Boolean2DFace colliderFace)
        {
            if (aabb.IsIntersectRect(colliderFace.aabb) == false)
                return null;

            return Clipper.Intersect(colliderFace.clipperPaths, this.clipperPaths, FillRule.EvenOdd);
        }


        /// <summary>
        /// result and intersectFaces are parallel: result[k] came from the collider whose faceID is
        /// intersectFaces[k], and colliders with an empty intersection are left out of both.
        /// Returns null, with intersectFaces empty, when no collider box overlaps.
        /// </summary>
        public List<Paths64> Intersect2D(List<Boolean2DFace> colliderFaces, out List<int> intersectFaces)
        {
            var result = new List<Paths64>();
            intersectFaces = new List<int>();

            bool isColliderAABB = false;
            foreach (var colliderFace in colliderFaces)
            {
                if (aabb.IsIntersectRect(colliderFace.aabb))
                {
                    isColliderAABB = true;
                    break;
                }
            }

            if (isColliderAABB == false)
                return null;

            // Once any one box overlaps, every collider is intersected, with no per-face box test.
            foreach (var colliderFace in colliderFaces)
            {
                var isp = Clipper.Intersect(colliderFace.clipperPaths, this.clipperPaths, FillRule.EvenOdd);
                if (isp.Count > 0)
                {
                    result.Add(isp);
                    intersectFaces.Add(colliderFace.faceID);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the boxes miss, otherwise a list holding zero or one intersection
        /// result.
        /// </summary>
        public List<Paths64> Intersect2D(Boolean2DEdges colliderEdges)
        {
            var result = new List<Paths64>();

            if (aabb.IsIntersectRect(colliderEdges.aabb) == false)
                return null;

            var isp = Clipper.Intersect(colliderEdges.edgeFacePaths, this.clipperPaths, FillRule.EvenOdd);
            if (isp.Count > 0)
            {
                result.Add(isp);
            }

            return result;
        }
    }
}
