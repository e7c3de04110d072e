/*
 * Performs a planar 2D boolean on an editable mesh when IsGlue is set. A set of clipping faces is
 * projected onto the plane of the first one, and every other face on the same or reversed plane
 * whose bounds touch them is clipped with Clipper. The overlapped faces are then replaced by
 * rebuilt pieces. InitailizeShelf clears all state and runs CollectBoolean, which only gathers
 * what to kill and what to build: loop IDs, new intersection points, holes and split edges.
 * KillElement deletes the gathered faces, holes, edges and vertices. CreateElement then creates
 * the new vertices, the clipped faces, and finally the neighbouring faces that shared deleted
 * edges, inserting split vertices or rerouting them along new edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Loggings;
using Zenrovik.CyneZa.Runtime;
using UMX3rdParty.Clipper2Lib;
using static UMX3rdParty.Clipper2Lib.ClipeerIntersect;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    /// <summary>
    /// Acts as its own executor; the collections below carry results from InitailizeShelf to
    /// KillElement and CreateElement.
    /// </summary>
    public class Boolean2DCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        /// <summary>
        /// Filled during one AddCreateFaces call: each outer ring is paired with the index it
        /// received in Faces, so holes found afterwards can name their face; inner rings wait in
        /// the list below until matched.
        /// </summary>
        private List<(int, Paths64)> createCacheOuter = new List<(int, Paths64)>();
        private List<Path64> createCacheInner = new List<Path64>();
        [field: SerializeField]
        public bool IsGlue { get; set; }
        /// <summary>
        /// Edge keys of every boolean face before rebuilding; GenerateGraph strips the keys the
        /// rebuilt faces still use, leaving only edges that disappear.
        /// </summary>
        private HashSet<EdEdgeKey> booleanAllEdges = new HashSet<EdEdgeKey>(new EdEdgeKeyComparer());
        /// <summary>
        /// Edge keys of the faces made by CreateBooleanFaces; they form the graph searched when an
        /// affected face crosses a vanished edge.
        /// </summary>
        private HashSet<EdEdgeKey> booleanRecreateEdges = new HashSet<EdEdgeKey>(new EdEdgeKeyComparer());
        /// <summary>
        /// Undirected adjacency from vertex ID to (neighbour, cost) pairs, filled by GenerateGraph.
        /// </summary>
        private Dictionary<int, List<(int, int)>> edgeGraph = new Dictionary<int, List<(int, int)>>();
        /// <summary>
        /// Coplanar faces that actually overlap the clipping faces; their parts outside the
        /// clipping region are rebuilt.
        /// </summary>
        private List<Boolean2DFace> BooleanFaces = new List<Boolean2DFace>();
        private List<Boolean2DFace> ClippingFaces = new List<Boolean2DFace>();
        private HashSet<int> ClippingFaceIDs = new HashSet<int>();
        /// <summary>
        /// Faces outside the operation that share a killed edge; they are killed and rebuilt from
        /// their snapshots.
        /// </summary>
        private HashSet<int> AffectFaceIDs = new HashSet<int>();
        private HashSet<int> AffectFaceHoleIDs = new HashSet<int>();
        [Obsolete]
        private HashSet<int> NewEdgeIDs = new HashSet<int>();
        
        private HashSet<int> KillVertexIDs = new HashSet<int>();
        private HashSet<int> KillFaceIDs = new HashSet<int>();
        private HashSet<int> KillEdgeIDs = new HashSet<int>();
        private HashSet<int> KillFaceHoleIDs = new HashSet<int>();
        /// <summary>
        /// IDs of clipping faces that overlapped at least one boolean face; if it stays empty, the
        /// kill sets are cleared.
        /// </summary>
        private HashSet<int> IntersectClippingFaces = new HashSet<int>();
        /// <summary>
        /// When false, the clipping faces are rebuilt too, minus the area of the boolean faces;
        /// both Assign overloads set it and default it to false.
        /// </summary>
        private bool RemoveBooleanFace = true;

        /// <summary>
        /// Positions of new intersection points in the order CreateVertices receives them;
        /// VertexIndexer maps a point's key to its slot here and in NewVertexIDs.
        /// </summary>
        private List<Vector3> Vertices = new List<Vector3>();
        /// <summary>
        /// Rings of new faces: a non-negative entry is a backup loop ID and a negative one is an
        /// intersection key; CreateBooleanFaces overwrites both kinds with vertex IDs.
        /// </summary>
        private List<List<int>> Faces = new List<List<int>>();
        /// <summary>
        /// Pairs of (index into Faces, hole ring), using the same entry encoding as Faces.
        /// </summary>
        private List<(int, List<int>)> FaceHoles = new List<(int, List<int>)>();

        /// <summary>
        /// Pairs of (face ID, loop IDs) for each affected face; AffectFaceHoles refers to them by
        /// list index, which matches the index in the array CreateFaces returns.
        /// </summary>
        private List<(int, List<int>)> AffectFaces = new List<(int, List<int>)>();
        private List<(int, List<int>)> AffectFaceHoles = new List<(int, List<int>)>();

        private Dictionary<int, int> VertexIndexer = new Dictionary<int, int>();
        /// <summary>
        /// Redirects an ID to the one replacing it when two points share a 2D coordinate;
        /// GetLoopVertex follows it, and its keys are added to the vertex kill set.
        /// </summary>
        private Dictionary<int, int> TransVertexIndexer = new Dictionary<int, int>();

        /// <summary>
        /// Mesh IDs returned for Vertices; stays unset until CreateElement, so GetLoopVertex cannot
        /// map new points earlier.
        /// </summary>
        private int[] NewVertexIDs;
        [SerializeReference]
        public IBoolean2DShelf newFacesCommand;
        [SerializeField]
        public int[] FaceIDs;
        /// <summary>
        /// Maps an original edge ID to the intersection keys lying on it; CreateAffectFaces inserts
        /// those vertices into neighbouring rings.
        /// </summary>
        private Dictionary<int, List<int>> SplitEdges = new Dictionary<int, List<int>>();

        /// <summary>
        /// Records a new intersection point on both edges it was cut from: the edge between i0 and
        /// i1 and the edge between o0 and o1, each found from its first endpoint. An edge crossed
        /// several times collects several keys in insertion order.
        /// </summary>
        private void AddSplitEdge(int newVertexIndex, ClipperIndexer indexer)
        {
            EdVertexHelper eh = new EdVertexHelper(edMeshShelf.edMesh, indexer.i0);
            int edgeID = eh.FindEdgeID(indexer.i1);

            if (SplitEdges.TryGetValue(edgeID, out List<int> v))
            {
                v.Add(newVertexIndex);
            }
            else
            {
                SplitEdges.Add(edgeID, new List<int> { newVertexIndex });
            }

            eh = new EdVertexHelper(edMeshShelf.edMesh, indexer.o0);
            edgeID = eh.FindEdgeID(indexer.o1);

            if (SplitEdges.TryGetValue(edgeID, out List<int> v1))
            {
                v1.Add(newVertexIndex);
            }
            else
            {
                SplitEdges.Add(edgeID, new List<int> { newVertexIndex });
            }
        }

        /// <summary>
        /// Snapshots the outer loop IDs and each hole's loop IDs of an affected face. It also marks
        /// every vertex they use, after the TransVertexIndexer redirect, as one to keep, so the
        /// vertex kill pass leaves the vertices these faces need again.
        /// </summary>
        private void AddRecreateFaces(int faceID, HashSet<int> exceptKillVertices)
        {
            List<int> face = new List<int>();
            foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID, false))
            {
                face.Add(loopID);
                int vertexID = GetEdMesh().LoopPool.GetVertexID(loopID);
                if (TransVertexIndexer.TryGetValue(vertexID, out int newVertexIndex))
                {
                    exceptKillVertices.Add(newVertexIndex);
                }
                else
                {
                    exceptKillVertices.Add(vertexID);
                }
            }
            // Holes store this list index instead of the face ID, because the rebuilt face gets a
            // new ID.
            int count = AffectFaces.Count;
            AffectFaces.Add((faceID, face));

            foreach (var holeID in new FaceHoleInFaceIter(GetEdMesh(), faceID))
            {
                List<int> hole = new List<int>();
                foreach (var loopID in new FaceHoleLoopIter(GetEdMesh(), holeID))
                {
                    hole.Add(loopID);
                    int vertexID = GetEdMesh().LoopPool.GetVertexID(loopID);

                    if (TransVertexIndexer.TryGetValue(vertexID, out int newVertexIndex))
                    {
                        exceptKillVertices.Add(newVertexIndex);
                    }
                    else
                    {
                        exceptKillVertices.Add(vertexID);
                    }
                }
                AffectFaceHoles.Add((count, hole));
            }
        }

        /// <summary>
        /// Turns a Clipper result into new Faces and FaceHoles entries. Rings with positive
        /// orientation become faces; the others become holes of each outer ring from this call that
        /// they overlap, tested by an EvenOdd Clipper intersection. A point from an existing loop
        /// is stored as its loop ID and a new point as its vertex index; only non-negative vertex
        /// indices go into the keep set.
        /// </summary>
        private void AddCreateFaces(Paths64 facesPaths, int affectFaceID, bool isReverse, HashSet<int> exceptKillVertices)
        {
            createCacheInner.Clear();
            createCacheOuter.Clear();
            foreach (var ePaths in facesPaths)
            {
                if (Clipper.IsPositive(ePaths))
                {
                    List<int> newFace = new List<int>();
                    foreach (var ePath in ePaths)
                    {
                        if (ePath.loopIndex != -1)
                        {
                            newFace.Add(ePath.loopIndex);
                        }
                        else
                        {
                            newFace.Add(ePath.vertexIndex);
                        }

                        if (ePath.vertexIndex >= 0)
                            exceptKillVertices.Add(ePath.vertexIndex);
                    }

                    // The index is taken before the face is appended, so it equals the new face's
                    // position in Faces.
                    this.createCacheOuter.Add((Faces.Count, new Paths64() { ePaths }));
                    // Reversed when the source face lies on the reverse-equivalent plane, whose
                    // orientation is opposite to the plane the paths were projected onto.
                    if (isReverse)
                    {
                        newFace.Reverse();
                    }
                    Faces.Add(newFace);
                }
                else
                {
                    createCacheInner.Add(ePaths);
                }
            }

            // Each inner ring is tested against every outer ring, so a ring overlapping two outers
            // becomes a hole in both.
            foreach (var innerface in createCacheInner)
            {
                Paths64 paths = new Paths64() { innerface };
                for (int i = 0; i < this.createCacheOuter.Count; i++)
                {
                    var result = Clipper.Intersect(createCacheOuter[i].Item2, paths, FillRule.EvenOdd);
                    if (result != null && result.Count > 0)
                    {
                        List<int> hole = new List<int>();
                        foreach (var ePath in innerface)
                        {
                            if (ePath.loopIndex != -1)
                            {
                                hole.Add(ePath.loopIndex);
                            }
                            else
                            {
                                hole.Add(ePath.vertexIndex);
                            }

                            if (ePath.vertexIndex >= 0)
                                exceptKillVertices.Add(ePath.vertexIndex);
                        }

                        if (isReverse)
                        {
                            hole.Reverse();
                        }

                        FaceHoles.Add((createCacheOuter[i].Item1, hole));
                    }
                }
            }
        }
        /// <summary>
        /// Gathers everything the operation needs without changing the mesh, and only when IsGlue
        /// is set. It fills the kill sets, the Faces and FaceHoles to build, the affected faces,
        /// the intersection vertices and the edge split lists. Faces it takes apart are backed up
        /// here so later stages can read their loops.
        /// </summary>
        private void CollectBoolean()
        {
            if (IsGlue)
            {
                EdMesh edMesh = edMeshShelf.edMesh;
                // The mesh cache is rebuilt before any GetPlane call below reads it.
                edMesh.MeshCache.MeshCacheBuild();
                // Returns early when neither newFacesCommand nor FaceIDs provides clipping faces.
                if ((newFacesCommand?.NewFaceIDs == null || newFacesCommand.NewFaceIDs.Length == 0 || newFacesCommand.NewFaceIDs[0].Length == 0))
                {
                    if (FaceIDs == null)
                        return;
                }

                PlaneEx plane;
                int[] clippingFaceIDs;
                // newFacesCommand wins over FaceIDs; the plane comes from the first clipping face,
                // and every ring below is projected onto it.
                if (newFacesCommand?.NewFaceIDs?.Length > 0)
                {
                    clippingFaceIDs = newFacesCommand.NewFaceIDs[0];
                    plane = edMesh.MeshCache.GetPlane(clippingFaceIDs[0]);
                    ClippingFaceIDs.UnionWith(clippingFaceIDs);
                }
                else if (FaceIDs != null && FaceIDs.Length != 0)
                {
                    plane = edMesh.MeshCache.GetPlane(FaceIDs[0]);
                    ClippingFaceIDs.UnionWith(FaceIDs);
                }
                else
                {
                    return;
                }

                Paths64 paths = new Paths64();
                Paths64 addpaths = new Paths64();
                AABB2D aabb = new AABB2D();
                aabb.Reset();

                List<int> equalPlanes = new List<int>();
                List<int> reverseEqPlanes = new List<int>();
                // Reverse-equivalent faces go into both lists: they are clipped like equal ones,
                // while the second list drives winding reversal and skips their overlap pieces.
                foreach (int faceID in new FaceIter(edMesh))
                {
                    if (ClippingFaceIDs.Contains(faceID))
                        continue;

                    var targetPlane = edMesh.MeshCache.GetPlane(faceID);
                    if (plane.IsEquivalent(targetPlane))
                    {
                        equalPlanes.Add(faceID);
                    }
                    else if (plane.IsReverseEquivalent(targetPlane))
                    {
                        equalPlanes.Add(faceID);
                        reverseEqPlanes.Add(faceID);
                    }
                }

                // Shared by all faces indexed below, so points at the same 2D coordinate resolve
                // to one index.
                var vertexEdgeIndexer = new Dictionary<Vector2Long, int>();

                // Every clipping face is killed, and its rings are added to paths, the union that
                // boolean faces are later cut by.
                foreach (int faceID in ClippingFaceIDs)
                {
                    Boolean2DFace bface = new Boolean2DFace(edMesh, plane, faceID, null);
                    bface.Index(vertexEdgeIndexer);
                    edMeshShelf.BackupFace(faceID);
                    KillEdgeIDs.UnionWith(bface.CollectEdges);
                    KillFaceIDs.Add(faceID);
                    aabb.Add(bface.aabb);
                    ClippingFaces.Add(bface);
                    paths.AddRange(bface.clipperPaths);
                }
                // Reset before the Intersect2D pass below; new points are registered from
                // vetexIndexIntersect after it.
                ClipeerIntersect.IndexClear();
                // Vertices still referenced by a new or rebuilt ring; they are removed from
                // KillVertexIDs at the end.
                HashSet<int> exceptVertices = new HashSet<int>();
                foreach (var faceID in equalPlanes)
                {
                    Boolean2DFace bface = new Boolean2DFace(edMesh, plane, faceID, null);
                    // A cheap bounds test against the combined clipping bounds runs before the
                    // exact Clipper intersection.
                    if (bface.IsIntersect(aabb))
                    {
                        // intersect[i] holds the overlap with clipping face
                        // intersectClippingIDs[i]; an empty result leaves the face untouched.
                        var intersect = bface.Intersect2D(ClippingFaces, out var intersectClippingIDs);
                        if (intersect?.Count > 0)
                        {
                            bface.Index(vertexEdgeIndexer, TransVertexIndexer);
                            edMeshShelf.BackupFace(faceID);
                            KillVertexIDs.UnionWith(bface.CollectVertices);
                            KillEdgeIDs.UnionWith(bface.CollectEdges);
                            BooleanFaces.Add(bface);
                            KillFaceIDs.Add(faceID);
                            KillFaceHoleIDs.UnionWith(bface.FaceHoleIDs);
                            addpaths.AddRange(bface.clipperPaths);

                            // Edges of the face before rebuilding, kept to detect later which ones
                            // no longer exist.
                            foreach (var edgeID in new FaceEdgeIter(edMeshShelf.edMesh, faceID, false))
                            {
                                EdEdgeHelper edgeHelper = new EdEdgeHelper(edMeshShelf.edMesh, edgeID);
                                booleanAllEdges.Add(new EdEdgeKey(edgeHelper.V0ID, edgeHelper.V1ID));
                            }

                            for (int i = 0; i < intersect.Count; i++)
                            {
                                Paths64 facesPaths = intersect[i];
                                IntersectClippingFaces.Add(intersectClippingIDs[i]);
                                // Overlap pieces are built only for faces on the same-facing
                                // plane; for reverse-equivalent faces, only the part outside the
                                // clipping region is rebuilt below.
                                if (!reverseEqPlanes.Contains(faceID))
                                {
                                    AddCreateFaces(facesPaths, intersectClippingIDs[i], reverseEqPlanes.Contains(faceID), exceptVertices);
                                }
                            }
                        }
                    }
                    else
                    {
                        KillFaceIDs.Remove(faceID);
                    }
                }

                // Every face touching a killed edge is affected; subtracting the killed faces
                // leaves only the neighbours, which are recreated from their snapshots.
                foreach (var edgeID in KillEdgeIDs)
                {
                    EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, edgeID);
                    edgeHelper.JoinAllFaceIDs(ref AffectFaceIDs);
                }

                AffectFaceIDs.ExceptWith(KillFaceIDs);

                foreach (var faceID in AffectFaceIDs)
                {
                    AddRecreateFaces(faceID, exceptVertices);
                }

                // Each boolean face keeps the part outside the union of clipping rings. For
                // example, a 4×4 square with a 2×2 clipping square in one corner leaves an
                // L-shaped ring, while a clipping square fully inside leaves an outer ring plus a
                // hole.
                if (BooleanFaces.Count > 0)
                {
                    foreach (var ds in BooleanFaces)
                    {
                        var difference = Clipper.Difference(ds.clipperPaths, paths, FillRule.EvenOdd);
                        AddCreateFaces(difference, ds.faceID, reverseEqPlanes.Contains(ds.faceID), exceptVertices);
                    }
                }

                // Clipping faces are rebuilt only when RemoveBooleanFace is false: those that
                // overlapped lose the area of the boolean faces, and the rest are recreated whole.
                if (IntersectClippingFaces.Count > 0)
                {
                    if (!RemoveBooleanFace)
                    {
                        foreach (var ds in ClippingFaces)
                        {
                            if (IntersectClippingFaces.Contains(ds.faceID))
                            {
                                var ff = Clipper.Difference(ds.clipperPaths, addpaths, FillRule.EvenOdd);
                                AddCreateFaces(ff, ds.faceID, false, exceptVertices);
                            }
                            else
                            {
                                AddCreateFaces(ds.clipperPaths, ds.faceID, false, exceptVertices);
                            }
                        }
                    }
                }
                else
                {
                    // No clipping face overlapped anything, so the vertex, face, edge and hole
                    // kill sets are emptied.
                    KillVertexIDs.Clear();
                    KillFaceIDs.Clear();
                    KillEdgeIDs.Clear();
                    KillFaceHoleIDs.Clear();
                }

                // New points are registered only if some face will be built. A point whose
                // coordinate is already indexed is redirected through TransVertexIndexer;
                // otherwise it gets a slot in Vertices, mapped back to 3D from the plane, and is
                // recorded on the edges it split.
                if (Faces.Count > 0)
                {
                    foreach (var inter in vetexIndexIntersect)
                    {
                        if (vertexEdgeIndexer.TryGetValue(inter.Value.vector2Long, out var existIndex))
                        {
                            TransVertexIndexer.Add(inter.Key, existIndex);
                        }
                        else
                        {
                            vertexEdgeIndexer.Add(inter.Value.vector2Long, inter.Key);
                            VertexIndexer.Add(inter.Key, Vertices.Count);
                            Vertices.Add(plane.FromPlaneCoord(inter.Value.vector2Long));
                            if (inter.Value.i0 >= 0 && inter.Value.i1 >= 0 && inter.Value.o0 >= 0 && inter.Value.o1 >= 0)
                                AddSplitEdge(inter.Key, inter.Value);
                        }
                    }
                }

                // Keeps redirect targets and referenced vertices, kills vertices redirected onto
                // another, and drops negative IDs, which are intersection keys rather than mesh
                // vertices.
                exceptVertices.UnionWith(TransVertexIndexer.Values);
                KillVertexIDs.ExceptWith(exceptVertices);
                KillVertexIDs.UnionWith(TransVertexIndexer.Keys);
                KillVertexIDs.RemoveWhere((a) => a < 0);

            }
        }

        /// <summary>
        /// Resolves a ring entry to a mesh vertex ID and needs NewVertexIDs, so it only works
        /// during CreateElement. A negative entry follows TransVertexIndexer up to two steps, then
        /// maps a new-point key through VertexIndexer to NewVertexIDs, or else uses the target as
        /// an existing vertex. A non-negative entry is a backup loop whose vertex is redirected at
        /// most once. For example, key -7 redirected to -3, with -3 at slot 2, returns
        /// NewVertexIDs[2].
        /// </summary>
        private int GetLoopVertex(int faceData)
        {
            if (faceData < 0)
            {
                if (TransVertexIndexer.TryGetValue(faceData, out var first))
                {
                    if (TransVertexIndexer.TryGetValue(first, out var last))
                    {
                        return last;
                    }

                    if (VertexIndexer.TryGetValue(first, out var index))
                    {
                        return NewVertexIDs[index];
                    }

                    return first;
                }
                else
                {
                    return NewVertexIDs[VertexIndexer[faceData]];
                }

            }
            else
            {
                int vertexID = edMeshShelf.GetBackupLoop(faceData).vertex;
                if (TransVertexIndexer.TryGetValue(vertexID, out var first))
                {
                    vertexID = first;
                }

                return vertexID;
            }
        }
        // Dijkstra 알고리즘

        private List<int> FindShortestPath(int startVertex, int endVertex)
        {
            // Runs Dijkstra over edgeGraph from startVertex and returns the vertex sequence
            // including both ends. It returns null when endVertex is unreachable or when a vertex
            // popped from the queue has no adjacency entry.
            var distances = new Dictionary<int, int>();
            var previous = new Dictionary<int, int>();
            // The SortedSet serves as the priority queue; the vertex tie-break keeps entries with
            // equal distances distinct, since a set drops items its comparer calls equal. Outdated
            // entries stay in and are simply expanded again.
            var queue = new SortedSet<(int vertex, int distance)>(Comparer<(int vertex, int distance)>.Create((a, b) =>
            {
                int result = a.distance.CompareTo(b.distance);
                if (result == 0)
                {
                    result = a.vertex.CompareTo(b.vertex);
                }
                return result;
            }));

            foreach (var vertex in edgeGraph.Keys)
            {
                distances[vertex] = int.MaxValue;
            }
            distances[startVertex] = 0;
            queue.Add((startVertex, 0));
            // -1 marks the start for ReconstructPath.
            previous[startVertex] = -1;

            while (queue.Count > 0)
            {
                var current = queue.Min;
                queue.Remove(current);
                var currentVertex = current.vertex;

                if (currentVertex == endVertex)
                {
                    return ReconstructPath(previous, endVertex);
                }

                if (!edgeGraph.TryGetValue(currentVertex, out var currentRef))
                    break;

                foreach (var (neighbor, weight) in currentRef)
                {
                    var newDist = distances[currentVertex] + weight;
                    if (newDist < distances[neighbor])
                    {
                        distances[neighbor] = newDist;
                        previous[neighbor] = currentVertex;
                        queue.Add((neighbor, newDist));
                    }
                }
            }

            return null; // 경로가 없을 경우
        }

        /// <summary>
        /// Converts every Faces and FaceHoles entry to a vertex ID in place, so it runs once per
        /// collection, then creates the faces. CreateFaces returns IDs parallel to Faces, with -1
        /// marking a failure; failed faces are logged and skipped, and their holes are not added.
        /// Edges of the created faces are recorded for GenerateGraph.
        /// </summary>
        private void CreateBooleanFaces()
        {
            var edMeshLoopPool = edMeshShelf.edMesh.LoopPool;

            for (int i = 0; i < Faces.Count; i++)
            {
                for (int j = 0; j < Faces[i].Count; j++)
                {
                    Faces[i][j] = GetLoopVertex(Faces[i][j]);
                }
            }

            int[] createdeFaces = edMeshShelf.CreateFaces(Faces);
            GetEdMesh().AddFaceBVH(createdeFaces.ToList());
            for (int i = 0; i < createdeFaces.Length; i++)
            {
                int faceID = createdeFaces[i];
                if (faceID == -1)
                {
                    /// Boolen 결과 실패시 이유 
                    Debug.LogError("Crash face. ( " + UMXUtility.GetElemString(Faces[i]) + ")");
                    continue;
                }

                foreach (var edgeID in new FaceEdgeIter(edMeshShelf.edMesh, faceID, false))
                {
                    EdEdgeHelper edgeHelper = new EdEdgeHelper(edMeshShelf.edMesh, edgeID);
                    booleanRecreateEdges.Add(new EdEdgeKey(edgeHelper.V0ID, edgeHelper.V1ID));
                }
            }

            for (int i = 0; i < FaceHoles.Count; i++)
            {
                for (int j = 0; j < FaceHoles[i].Item2.Count; j++)
                {
                    FaceHoles[i].Item2[j] = GetLoopVertex(FaceHoles[i].Item2[j]);
                }
            }

            for (int i = 0; i < FaceHoles.Count; i++)
            {
                // 실제 face생성 실패한 경우는 hole 추가하지 않음.
                if (createdeFaces[FaceHoles[i].Item1] == -1)
                    continue;

                edMeshShelf.CreateHoleInFace(createdeFaces[FaceHoles[i].Item1], FaceHoles[i].Item2, null, -1);
            }
        }


        /// <summary>
        /// Builds the graph FindShortestPath searches from the edges of the newly created boolean
        /// faces, in both directions, with endpoints redirected through TransVertexIndexer. Edges
        /// that also belonged to the original boolean faces cost 1000 and new edges cost 1, so one
        /// reused edge outweighs 999 new ones. It must run after CreateBooleanFaces and before
        /// CreateAffectFaces.
        /// </summary>
        private void GenerateGraph()
        {
            edgeGraph.Clear();
            foreach (var edgeKey in booleanRecreateEdges)
            {
                int cost = (booleanAllEdges.Contains(edgeKey)) ? 1000 : 1;
                int v0, v1;
                v0 = TransVertexIndexer.TryGetValue(edgeKey.vertexID0, out var itervertex) ? itervertex : edgeKey.vertexID0;
                v1 = TransVertexIndexer.TryGetValue(edgeKey.vertexID1, out var itervertex2) ? itervertex2 : edgeKey.vertexID1;
                if (!edgeGraph.ContainsKey(v0))
                    edgeGraph[v0] = new List<(int, int)>();
                if (!edgeGraph.ContainsKey(v1))
                    edgeGraph[v1] = new List<(int, int)>();

                edgeGraph[v0].Add((v1, cost));
                edgeGraph[v1].Add((v0, cost));
            }

            // Leaves in booleanAllEdges only the original edges the rebuilt faces no longer use;
            // CreateAffectFaces reroutes around exactly these.
            booleanAllEdges.ExceptWith(booleanRecreateEdges);
        }

        /// <summary>
        /// Rebuilds each affected face from its snapshot, walking the loops with the previous loop
        /// held in before, starting from the last one. For each loop it emits what lies between the
        /// previous and current vertex, then the current vertex: the split points on the current
        /// loop's edge, a detour over new edges when the direct edge vanished, or nothing extra. UV
        /// indices are built alongside when bit 0 of the face's unwrappedChannel is set.
        /// </summary>
        private void CreateAffectFaces()
        {
            var edMeshLoopPool = edMeshShelf.edMesh.LoopPool;
            // 새로운 Vertices를 매핑해야 한다. affectFaces에 대해서
            List<List<int>> newFaces = new List<List<int>>();
            List<List<int>> newUvs = new List<List<int>>();
            List<Vector2> newUVPoses = new List<Vector2>();
            foreach (var affectFace in AffectFaces)
            {
                List<int> face = new List<int>();
                List<int> uvs = new List<int>();
                int before = affectFace.Item2[affectFace.Item2.Count - 1];
                bool uv = (edMeshShelf.GetBackupFace(affectFace.Item1).unwrappedChannel & 0x00000001) == 1;
                for (int i = 0; i < affectFace.Item2.Count; i++)
                {
                    int loopdata = affectFace.Item2[i];

                    // A negative entry is an intersection key rather than a loop; it maps straight
                    // to its new vertex and adds no UV.
                    if (loopdata < 0)
                    {
                        UMLogger.Debug("Wrong Affect Face");
                        face.Add(NewVertexIDs[VertexIndexer[loopdata]]);
                        before = loopdata;
                        continue;
                    }
                    EdLoop current = edMeshShelf.GetBackupLoop(loopdata);
                    int vertexID = GetLoopVertex(loopdata);
                    Vector2 currentUvPos = Vector2.zero;
                    if (uv)
                    {
                        currentUvPos = edMeshShelf.GetBackupUVPos(current.uv);
                    }
                    int currentUVIndex = current.uv;
                    EdLoop next = edMeshShelf.GetBackupLoop(before);
                    int nextVertexID = GetLoopVertex(before);
                    int nextUVIndex = next.uv;

                    // Split points are chained from the previous vertex: each round picks a
                    // remaining point joined by a mesh edge to the last emitted vertex, so they
                    // come out in order along the edge whatever order SplitEdges holds them in.
                    if (SplitEdges.TryGetValue(current.edge, out var v))
                    {
                        HashSet<int> splitVertices = new HashSet<int>(v);
                        int vcount = v.Count;
                        Vector2 uvDir = Vector2.zero;
                        Vector3 vp = edMeshShelf.GetBackupVertexPos(vertexID);
                        float vDist = 0f;
                        if (uv)
                        {
                            uvDir = edMeshShelf.GetBackupUVPos(nextUVIndex) - currentUvPos;
                            vDist = Vector3.Distance(edMeshShelf.GetBackupVertexPos(vertexID), edMeshShelf.GetBackupVertexPos(nextVertexID));
                        }

                        for (int j = 0; j < vcount; j++)
                        {
                            int killIndex = -1;
                            var neh = new EdVertexHelper(edMeshShelf.edMesh, nextVertexID);

                            foreach (var item in splitVertices)
                            {
                                int newtarget = NewVertexIDs[VertexIndexer[item]];

                                if (neh.FindEdgeID(newtarget) != -1)
                                {
                                    killIndex = item;
                                    face.Add(newtarget);

                                    if (uv)
                                    {
                                        var vv = Vertices[VertexIndexer[item]];

                                        // The UV is interpolated from the current loop's UV toward
                                        // the previous one by the point's distance from the
                                        // current vertex over the edge length. For example, with
                                        // edge length 2, a point 0.5 from the current vertex lands
                                        // a quarter of the way to the previous UV.
                                        uvs.Add(edMeshShelf.CreateUV(currentUvPos + uvDir * (Vector3.Distance(vv, vp) / vDist)));
                                    }

                                    nextVertexID = newtarget;
                                    break;
                                }
                            }
                            if (killIndex != -1)
                            {
                                splitVertices.Remove(killIndex);
                            }
                        }

                        face.Add(vertexID);
                        if (uv)
                        {
                            uvs.Add(currentUVIndex);
                        }
                    }
                    else if (booleanAllEdges.Contains(new EdEdgeKey(nextVertexID, vertexID)))
                    {
                        // The direct edge no longer exists, so the ring follows the cheapest route
                        // through the new faces' edges. The start vertex is removed because it is
                        // already in the ring. No UVs are added here, so the check below drops
                        // this face's UVs.
                        var path = FindShortestPath(nextVertexID, vertexID);
                        if (path != null)
                        {
                            path.Remove(nextVertexID);
                            foreach (var item in path)
                            {
                                face.Add(item);
                            }
                        }
                        else
                        {
                            face.Add(vertexID);
                            if (uv)
                                uvs.Add(currentUVIndex);
                        }

                    }
                    else
                    {
                        face.Add(vertexID);
                        if (uv)
                            uvs.Add(currentUVIndex);
                    }

                    before = loopdata;
                }

                newFaces.Add(face);

                // A face with any vertex lacking a UV index gets an empty UV list instead of a
                // mismatched one.
                if (face.Count != uvs.Count)
                    uvs.Clear();

                newUvs.Add(uvs);
            }

            int[] iface = edMeshShelf.CreateFaces(newFaces, newUvs);
            GetEdMesh().AddFaceBVH(iface.ToList());
            List<(int, List<int>)> newUVHoles = new List<(int, List<int>)>();
            // Each hole loop is read from backup before its entry is overwritten with a vertex ID;
            // a hole gets UVs only when every one of its loops has one, otherwise null.
            for (int i = 0; i < AffectFaceHoles.Count; i++)
            {
                List<int> uvList = new List<int>();
                for (int j = 0; j < AffectFaceHoles[i].Item2.Count; j++)
                {
                    EdLoop current = edMeshShelf.GetBackupLoop(AffectFaceHoles[i].Item2[j]);
                    AffectFaceHoles[i].Item2[j] = GetLoopVertex(AffectFaceHoles[i].Item2[j]);
                    if (current.uv != -1)
                    {
                        uvList.Add(current.uv);
                    }
                }

                if (AffectFaceHoles[i].Item2.Count == uvList.Count)
                {
                    newUVHoles.Add((AffectFaceHoles[i].Item1, uvList));
                }
                else
                {
                    newUVHoles.Add((AffectFaceHoles[i].Item1, null));
                }
            }

            for (int i = 0; i < AffectFaceHoles.Count; i++)
            {
                // Item1 indexes AffectFaces, which matches the order of iface.
                edMeshShelf.CreateHoleInFace(iface[AffectFaceHoles[i].Item1], AffectFaceHoles[i].Item2, newUVHoles[i].Item2);
            }
        }

        bool IEdMeshShelfExecutor.IsShelfOnly { get { return true; } }
        /// <summary>
        /// Empties every collected set before CollectBoolean refills them; edgeGraph and the two
        /// create caches are not cleared here because GenerateGraph and AddCreateFaces clear them
        /// at each use.
        /// </summary>
        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            BooleanFaces.Clear();
            ClippingFaces.Clear();

            AffectFaceIDs.Clear();
            AffectFaceHoleIDs.Clear();
            KillVertexIDs.Clear();
            KillFaceIDs.Clear();
            KillFaceHoleIDs.Clear();

            ClippingFaceIDs.Clear();

            NewEdgeIDs.Clear();
            KillEdgeIDs.Clear();
            IntersectClippingFaces.Clear();

            Vertices.Clear();
            Faces.Clear();
            FaceHoles.Clear();

            AffectFaces.Clear();
            AffectFaceHoles.Clear();
            VertexIndexer.Clear();
            TransVertexIndexer.Clear();
            SplitEdges.Clear();
            booleanAllEdges.Clear();
            booleanRecreateEdges.Clear();

            CollectBoolean();
        }

        /// <summary>
        /// Deletes what CollectBoolean gathered, affected faces included, and removes those faces
        /// from the face BVH; nothing happens unless IsGlue is set.
        /// </summary>
        void IEdMeshShelfExecutor.KillElement()
        {

            if (IsGlue)
            {
                edMeshShelf.KillOnlyFaces(AffectFaceIDs);
                edMeshShelf.KillOnlyFaces(KillFaceIDs);
                edMeshShelf.KillOnlyFaceHoles(KillFaceHoleIDs);
                edMeshShelf.KillOnlyEdges(KillEdgeIDs);

                edMeshShelf.KillVertices(KillVertexIDs);

                GetEdMesh().KillFacesBVH(AffectFaceIDs.ToList());
                GetEdMesh().KillFacesBVH(KillFaceIDs.ToList());
            }
        }

        /// <summary>
        /// Order matters: vertices come first so GetLoopVertex can map keys, then the clipped
        /// faces, whose edges GenerateGraph needs, then the affected faces that route over that
        /// graph.
        /// </summary>
        void IEdMeshShelfExecutor.CreateElement()
        {
            if (IsGlue)
            {
                NewVertexIDs = edMeshShelf.CreateVertices(Vertices);
                CreateBooleanFaces();
                GenerateGraph();
                CreateAffectFaces();
            }
        }

        /// <summary>
        /// Follows parent links from end back to the -1 sentinel, then reverses. For example,
        /// parents {5:-1, 7:5, 9:7} with end 9 give 9,7,5, returned as 5,7,9.
        /// </summary>
        private List<int> ReconstructPath(Dictionary<int, int> parent, int end)
        {
            var path = new List<int>();
            for (int at = end; at != -1; at = parent[at])
            {
                path.Add(at);
            }
            path.Reverse();
            return path;
        }
        void IEdMeshShelfExecutor.ModifyElement()
        {
        }

        public Boolean2DCommand()
        {
        }
        /// <summary>
        /// Any stage other than Done sends the shelf back to Initailize.
        /// </summary>
        protected override void SetShelfStageClear(EdMeshShelf.ShelfStage inShelfStage)
        {
            if ((inShelfStage != EdMeshShelf.ShelfStage.Done))
                GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
        }
        /// <summary>
        /// Uses newFacesCommand.NewFaceIDs[0] as the clipping faces. The shelf is reset only when a
        /// flag changes, the command object differs, or FaceIDs was set; FaceIDs is then cleared so
        /// CollectBoolean reads the command.
        /// </summary>
        public void Assign(bool IsGlue, IBoolean2DShelf newFacesCommand, bool RemoveBooleanFace = false)
        {
            if (this.IsGlue != IsGlue || this.RemoveBooleanFace != RemoveBooleanFace)
            {
                GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            }
            this.IsGlue = IsGlue;
            this.RemoveBooleanFace = RemoveBooleanFace;
            if (this.newFacesCommand != newFacesCommand || FaceIDs != null)
            {
                this.newFacesCommand = newFacesCommand;
                GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            }
            FaceIDs = null;
        }

        /// <summary>
        /// Uses an explicit face list as the clipping faces, always resets the shelf, and drops any
        /// command so FaceIDs is the only source.
        /// </summary>
        public void Assign(bool IsGlue, int[] faceIDs, bool RemoveBooleanFace = false)
        {
            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            FaceIDs = faceIDs;
            this.RemoveBooleanFace = RemoveBooleanFace;
            this.IsGlue = IsGlue;
            newFacesCommand = null;
        }
    }
}
