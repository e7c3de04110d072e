#if UNITY_EDITOR
using System;
using System.Collections.Generic;
using System.Linq;
using UMX3rdParty.Clipper2Lib;
using Zenrovik.UModeler.Loggings;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public class Boolean2DLineCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        private HashSet<EdEdgeKey> booleanAllEdges = new(new EdEdgeKeyComparer());
        private HashSet<EdEdgeKey> booleanRecreateEdges = new(new EdEdgeKeyComparer());
        private Dictionary<int, List<(int to, int weight)>> edgeGraph = new();

        int[] NewVertexIDs;
        private List<Boolean2DFace> BooleanFaces = new();
        private Boolean2DEdges BooleanClippingEdges = new();

        #region Property

        [field: SerializeField]
        public bool IsGlue { get; set; }

        [SerializeReference]
        public IBoolean2DShelf newFacesCommand;

        //---------------------------------------------------------------------

        private HashSet<int> AffectFaceIDs = new();
        private HashSet<int> AffectFaceHoleIDs = new();
        private HashSet<int> NewEdgeIDs = new();
        private HashSet<int> KillVertexIDs = new();
        private HashSet<int> KillFaceIDs = new();
        private HashSet<int> KillEdgeIDs = new();
        private HashSet<int> KillFaceHoleIDs = new();
        private HashSet<int> IntersectClippingFaces = new();

        // 생성을 위한 cache
        // 입력
        private List<Vector3> Vertices = new();
        private List<List<int>> Faces = new();
        private List<(int, List<int>)> FaceHoles = new();
        private List<(int, List<int>)> AffectFaces = new();
        private List<(int, List<int>)> AffectFaceHoles = new();
        private Dictionary<int, int> VertexIndexer = new();
        private Dictionary<int, int> TransVertexIndexer = new();
        private Dictionary<int, List<int>> SplitEdges = new();
        [field: SerializeField] public int EdgeID { get; set; }
        [SerializeField] public PlaneEx BooleanPlane;

        #endregion

        #region THIS

        public Boolean2DLineCommand()
        {
        }

        protected override void SetShelfStageClear(EdMeshShelf.ShelfStage inShelfStage)
        {
            if (inShelfStage != EdMeshShelf.ShelfStage.Done)
                GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
        }

        //--------------------------------------------------------------------

        public void Assign(bool IsGlue, int edgeID, PlaneEx booleanPlane)
        {
            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            this.BooleanPlane = booleanPlane;
            this.IsGlue = IsGlue;
            newFacesCommand = null;
            EdgeID = edgeID;
        }

        #endregion

        #region Pillars to Walls

        bool IEdMeshShelfExecutor.IsShelfOnly
        {
            get { return true; }
        }

        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            AffectFaceIDs.Clear();
            AffectFaceHoleIDs.Clear();
            KillFaceIDs.Clear();
            KillFaceHoleIDs.Clear();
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
            BooleanFaces.Clear();
            CollectBoolean();
        }

        #endregion

        #region EdMeshShelfExecutor

        void IEdMeshShelfExecutor.KillElement()
        {
            if (!IsGlue)
            {
                return;
            }
            edMeshShelf.KillOnlyFaces(AffectFaceIDs);
            edMeshShelf.KillOnlyFaces(KillFaceIDs);
            edMeshShelf.KillOnlyFaceHoles(KillFaceHoleIDs);
            edMeshShelf.KillOnlyEdges(KillEdgeIDs);
        }

        void IEdMeshShelfExecutor.CreateElement()
        {
            if (!IsGlue)
            {
                return;
            }
            NewVertexIDs = edMeshShelf.CreateVertices(Vertices);
            CreateBooleanFaces();
            GenerateGraph();
            CreateAffectFaces();
        }

        void IEdMeshShelfExecutor.ModifyElement()
        {
        }

        private int GetMirrorVertex(int faceData)
        {
            if (TransVertexIndexer.TryGetValue(faceData, out int transVertexIndex))
            {
                return transVertexIndex;
            }
            return faceData;
        }

        private List<int> FindShortestPath(int startVertex, int endVertex)
        {
            var distances = new Dictionary<int, int>();
            var previous = new Dictionary<int, int>();
            var queue = new SortedSet<(int vertex, int distance)>(Comparer<(int vertex, int distance)>.Create((a, b) =>
            {
                int cmp = a.distance.CompareTo(b.distance);
                if (cmp == 0) cmp = a.vertex.CompareTo(b.vertex);
                return cmp;
            }));

            foreach (var vertex in edgeGraph.Keys)
            {
                distances[vertex] = int.MaxValue;
            }
            distances[startVertex] = 0;
            queue.Add((startVertex, 0));
            previous[startVertex] = -1;

            while (queue.Count > 0)
            {
                var current = queue.Min;
                queue.Remove(current);
                int currentVertex = current.Item1;

                if (currentVertex == endVertex)
                {
                    return ReconstructPath(previous, endVertex);
                }

                if (!edgeGraph.TryGetValue(currentVertex, out var edgeList))
                {
                    break;
                }
                foreach (var edge in edgeList)
                {
                    var (neighbor, weight) = edge;
                    int newDist = distances[currentVertex] + weight;
                    if (newDist < distances[neighbor])
                    {
                        distances[neighbor] = newDist;
                        previous[neighbor] = currentVertex;
                        queue.Add((neighbor, newDist));
                    }
                }
            }

            return null;
        }

        private List<int> ReconstructPath(Dictionary<int, int> parent, int end)
        {
            List<int> path = new List<int>();
            for (int at = end; at != -1; at = parent[at])
            {
                path.Add(at);
            }
            path.Reverse();
            return path;
        }

        private void CreateBooleanFaces()
        {
            EdLoopPool loopPool = edMeshShelf.edMesh.LoopPool;

            List<List<int>> reverseFampVerticesList = new List<List<int>>();
            for (int i = 0; i < Faces.Count; i++)
            {
                for (int j = 0; j < Faces[i].Count; j++)
                {
                    Faces[i][j] = GetMirrorVertex(Faces[i][j]);
                }
                var removedList = EdMeshShelf.RemoveDuplicate(Faces[i]);
                Faces[i] = removedList;
            }

            int[] newFaceIDs = edMeshShelf.CreateFaces(Faces);
            if (reverseFampVerticesList.Count > 0)
            {
                Debug.LogWarning("Split face.");
                edMeshShelf.CreateFaces(reverseFampVerticesList);
            }

            for (int i = 0; i < newFaceIDs.Length; i++)
            {
                int faceID = newFaceIDs[i];
                if (faceID == -1)
                {
                    continue;
                }
                foreach (int edgeID in new FaceEdgeIter(edMeshShelf.edMesh, faceID, false))
                {
                    EdEdgeHelper edgeHelper = new EdEdgeHelper(edMeshShelf.edMesh, edgeID);
                    booleanRecreateEdges.Add(new EdEdgeKey(edgeHelper.V0ID, edgeHelper.V1ID));
                }
            }

            for (int i = 0; i < FaceHoles.Count; i++)
            {
                for (int j = 0; j < FaceHoles[i].Item2.Count; j++)
                {
                    FaceHoles[i].Item2[j] = GetMirrorVertex(FaceHoles[i].Item2[j]);
                }
            }

            for (int i = 0; i < FaceHoles.Count; i++)
            {
                if (newFaceIDs[FaceHoles[i].Item1] == -1)
                    continue;
                List<int> faceVertices = FaceHoles[i].Item2;
                bool isFlip = !EdMeshShelf.CheckFaces(ref faceVertices);
                if (isFlip)
                {
                    var reverseFampVertices = EdMeshShelf.SplitFaces(faceVertices);
                    if (reverseFampVertices.Count > 0)
                    {
                        for (int j = 0; j < reverseFampVertices.Count; j++)
                        {
                            edMeshShelf.CreateHoleInFace(newFaceIDs[FaceHoles[i].Item1], reverseFampVertices[j]);
                        }
                    }
                }
                else
                {
                    edMeshShelf.CreateHoleInFace(newFaceIDs[FaceHoles[i].Item1], FaceHoles[i].Item2);
                }
            }
        }

        private void GenerateGraph()
        {
            edgeGraph.Clear();
            foreach (EdEdgeKey key in booleanRecreateEdges)
            {
                int overwrite = booleanAllEdges.Contains(key) ? 1000 : 1;
                int vertexID0 = TransVertexIndexer.TryGetValue(key.vertexID0, out var vertex0) ? vertex0 : key.vertexID0;
                int vertexID1 = TransVertexIndexer.TryGetValue(key.vertexID1, out var vertex1) ? vertex1 : key.vertexID1;

                if (!edgeGraph.ContainsKey(vertexID0))
                {
                    edgeGraph[vertexID0] = new List<(int, int)>();
                }
                if (!edgeGraph.ContainsKey(vertexID1))
                {
                    edgeGraph[vertexID1] = new List<(int, int)>();
                }
                edgeGraph[vertexID0].Add((vertexID1, overwrite));
                edgeGraph[vertexID1].Add((vertexID0, overwrite));
            }

            booleanAllEdges.ExceptWith(booleanRecreateEdges);
        }

        private void CreateAffectFaces()
        {
            EdLoopPool loopPool = edMeshShelf.edMesh.LoopPool;

            List<List<int>> newFaces = new List<List<int>>();
            List<List<int>> newUvs = new();
            List<Vector2> newUVFaceTriangle = new();

            for (int i = 0; i < AffectFaces.Count; i++)
            {
                List<int> newFaceVertices = new();
                List<int> newUvIndex = new();
                int prevLoopIndex = AffectFaces[i].Item2[^1];

                EdFace faceHelper = edMeshShelf.GetBackupFace(AffectFaces[i].Item1);
                bool uvCreate = (faceHelper.unwrappedChannel & 1) == 1;

                for (int j = 0; j < AffectFaces[i].Item2.Count; j++)
                {
                    int loopData = AffectFaces[i].Item2[j];

                    if (loopData < 0)                
                    {
                        UMLogger.Debug("Wrong Affect Face");
                        newFaceVertices.Add(NewVertexIDs[VertexIndexer[loopData]]);
                        prevLoopIndex = loopData;
                        continue;
                    }

                    // Loop Id
                    EdLoop loop = edMeshShelf.GetBackupLoop(loopData);
                    int vertex = loop.vertex;
                    Vector2 uvStart = Vector2.zero;
                    if (uvCreate)
                    {
                        uvStart = edMeshShelf.GetBackupUVPos(loop.uv);
                    }
                    int uvStartIndex = loop.uv;

                    EdLoop prevLoop = edMeshShelf.GetBackupLoop(prevLoopIndex);
                    int prevVertex = prevLoop.vertex;
                    int prevUv = prevLoop.uv;
                    if (SplitEdges.TryGetValue(loop.edge, out var addVertices))
                    {
                        HashSet<int> duplicatedCheck = new HashSet<int>(addVertices);
                        int surplusCount = addVertices.Count;
                        Vector2 uvLength = Vector2.zero;
                        Vector3 squreDistance = edMeshShelf.GetBackupVertexPos(vertex);
                        float previousDistance = 0f;
                        if (uvCreate)
                        {
                            uvLength = edMeshShelf.GetBackupUVPos(prevUv) - uvStart;
                            previousDistance = Vector3.Distance(edMeshShelf.GetBackupVertexPos(vertex), edMeshShelf.GetBackupVertexPos(prevVertex));
                        }
                        for (int k = 0; k < surplusCount; k++)
                        {
                            int find = -1;
                            EdVertexHelper prevVertextHelper = new EdVertexHelper(edMeshShelf.edMesh, prevVertex);
                            foreach (var item in duplicatedCheck)
                            {
                                int newVertexIndex = NewVertexIDs[VertexIndexer[item]];
                                if (prevVertextHelper.FindEdgeID(newVertexIndex) != -1)
                                {
                                    find = item;
                                    newFaceVertices.Add(newVertexIndex);
                                    if (uvCreate)
                                    {
                                        Vector3 vertexPoint = Vertices[VertexIndexer[item]];
                                        float currentDist = Vector3.Distance(vertexPoint, squreDistance);
                                        newUvIndex.Add(edMeshShelf.CreateUV(uvStart + uvLength * (currentDist / previousDistance)));
                                    }
                                    prevVertex = newVertexIndex;
                                    break;
                                }
                            }
                            if (find != -1)
                            {
                                duplicatedCheck.Remove(find);
                            }
                        }
                        newFaceVertices.Add(vertex);
                        if (uvCreate)
                        {
                            newUvIndex.Add(uvStartIndex);
                        }
                    }
                    else if (booleanAllEdges.Contains(new EdEdgeKey(prevVertex, vertex)))
                    {
                        List<int> shortestPath = FindShortestPath(prevVertex, vertex);
                        if (shortestPath != null)
                        {
                            shortestPath.Remove(prevVertex);
                            foreach (var item in shortestPath)
                            {
                                newFaceVertices.Add(item);
                            }
                        }
                        else
                        {
                            newFaceVertices.Add(vertex);
                            if (uvCreate)
                            {
                                newUvIndex.Add(uvStartIndex);
                            }
                        }
                    }
                    else
                    {
                        newFaceVertices.Add(vertex);
                        if (uvCreate)
                        {
                            newUvIndex.Add(uvStartIndex);
                        }
                    }

                    prevLoopIndex = loopData;
                }
                newFaces.Add(newFaceVertices);

                if (newFaceVertices.Count != newUvIndex.Count)
                {
                    newUvIndex.Clear();
                }
                newUvs.Add(newUvIndex);
            }

            int[] newFaceIDs = edMeshShelf.CreateFaces(newFaces, newUvs);

            List<(int, List<int>)> faceHoleUvs = new();
            for (int i = 0; i < AffectFaceHoles.Count; i++)
            {
                List<int> faceHoleVertices = new List<int>();
                for (int j = 0; j < AffectFaceHoles[i].Item2.Count; j++)
                {
                    EdLoop loop = edMeshShelf.GetBackupLoop(AffectFaceHoles[i].Item2[j]);
                    AffectFaceHoles[i].Item2[j] = loop.vertex;
                    if (loop.uv != -1)
                    {
                        faceHoleVertices.Add(loop.uv);
                    }
                }
                if (AffectFaceHoles[i].Item2.Count == faceHoleVertices.Count)
                {
                    faceHoleUvs.Add(new(AffectFaceHoles[i].Item1, faceHoleVertices));
                }
                else
                {
                    faceHoleUvs.Add(new(AffectFaceHoles[i].Item1, null));
                }
            }

            for (int i = 0; i < AffectFaceHoles.Count; i++)
            {
                int faceHoleId = edMeshShelf.CreateHoleInFace(newFaceIDs[AffectFaceHoles[i].Item1], AffectFaceHoles[i].Item2, faceHoleUvs[i].Item2);
            }
        }

        private void AddSplitEdge(int newVertexIndex, ClipeerIntersect.ClipperIndexer indexer)
        {
            EdVertexHelper helper0 = new EdVertexHelper(edMeshShelf.edMesh, indexer.i0);
            int lineEdgeID0 = helper0.FindEdgeID(indexer.i1);

            if (SplitEdges.TryGetValue(lineEdgeID0, out var newVertices0))
            {
                newVertices0.Add(newVertexIndex);
            }
            else
            {
                SplitEdges.Add(lineEdgeID0, new() { newVertexIndex });
            }
            helper0 = new EdVertexHelper(edMeshShelf.edMesh, indexer.o0);
            int lineEdgeID1 = helper0.FindEdgeID(indexer.o1);

            if (SplitEdges.TryGetValue(lineEdgeID1, out var newVertices1))
            {
                newVertices1.Add(newVertexIndex);
            }
            else
            {
                SplitEdges.Add(lineEdgeID1, new() { newVertexIndex });
            }
        }

        private void AddRecreateFaces(int faceID)
        {
            List<int> affectFaceLoops = new List<int>();
            foreach (var loopIndex in new FaceLoopIter(GetEdMesh(), faceID))
            {
                affectFaceLoops.Add(loopIndex);
            }

            // 새로만들어낸 페이스의 Id
            int newNumber = AffectFaces.Count;
            AffectFaces.Add(new(faceID, affectFaceLoops));

            foreach (var faceHole in new FaceHoleInFaceIter(GetEdMesh(), faceID))
            {
                List<int> holeLoops = new();
                foreach (var loop in new FaceHoleLoopIter(GetEdMesh(), faceHole))
                {
                    holeLoops.Add(loop);
                }
                AffectFaceHoles.Add(new(newNumber, holeLoops));
            }
        }

        private List<(int newFaceId, Paths64 clipperPath)> createCacheOuter = new();
        private List<Path64> createCacheInner = new();

        private void AddCreateFaces(Paths64 facesPaths, int affectFaceID, bool isReverse)
        {
            EdLoopPool loopPool = GetEdMesh().LoopPool;
            createCacheInner.Clear();
            createCacheOuter.Clear();
            foreach (var path in facesPaths)
            {
                if (Clipper.IsPositive(path))
                {
                    List<int> newFaceVertices = new List<int>();
                    foreach (var point in path)
                    {
                        if (point.loopIndex != -1)
                        {
                            newFaceVertices.Add(loopPool.GetVertexID(point.loopIndex));
                        }
                        else
                        {
                            newFaceVertices.Add(point.vertexIndex);
                        }
                    }
                    createCacheOuter.Add(new(Faces.Count, new Paths64() { path }));
                    if (isReverse)
                    {
                        newFaceVertices.Reverse();
                    }
                    Faces.Add(newFaceVertices);
                }
                else
                {
                    createCacheInner.Add(path);
                }
            }

            foreach (Path64 innerPath in createCacheInner)
            {
                var innerPaths = new Paths64() { innerPath };
                for (int j = 0; j < createCacheOuter.Count; j++)
                {
                    var intersectResult = Clipper.Intersect(createCacheOuter[j].clipperPath, innerPaths, FillRule.EvenOdd);
                    if (intersectResult != null && intersectResult.Count > 0)
                    {
                        List<int> faceHole = new List<int>();
                        foreach (var point in innerPath)
                        {
                            if (point.loopIndex != -1)
                            {
                                faceHole.Add(loopPool.GetVertexID(point.loopIndex));
                            }
                            else
                            {
                                faceHole.Add(point.vertexIndex);
                            }
                        }
                        if (isReverse)
                        {
                            faceHole.Reverse();
                        }
                        FaceHoles.Add(new(createCacheOuter[j].newFaceId, faceHole));
                    }
                }
            }
        }

        private void CollectBoolean()
        {
            if (!IsGlue)
            {
                return;
            }

            EdMesh targetMesh = edMeshShelf.edMesh;
            targetMesh.MeshCache.MeshCacheBuild();

            PlaneEx clipPlane = BooleanPlane;
            BooleanClippingEdges = new Boolean2DEdges();
            if (!BooleanClippingEdges.CollectPlaneEdges(targetMesh, EdgeID, clipPlane))
            {
                return;
            }

            // 현재 페이스에서는 EdLoop 인덱스 활용하고, 클립 데이터에서는 Vertex 인덱스로 활용한다.
            Paths64 clipPaths = new Paths64();
            AABB2D clipAABB = new AABB2D();
            clipAABB.Reset();
            if (BooleanClippingEdges.IsEdges)
            {
                clipAABB.Add(BooleanClippingEdges.aabb);
            }

            List<int> targetFaces = new List<int>();
            List<int> reverseFaces = new List<int>();
            foreach (var faceIndex in new FaceIter(targetMesh))
            {
                if (clipPlane.IsEquivalent(targetMesh.MeshCache.GetPlane(faceIndex)))
                {
                    targetFaces.Add(faceIndex);
                }
                else if (clipPlane.IsReverseEquivalent(targetMesh.MeshCache.GetPlane(faceIndex)))
                {
                    targetFaces.Add(faceIndex);
                    reverseFaces.Add(faceIndex);
                }
            }

            Dictionary<Vector2Long, int> vertexPosIndexer = new Dictionary<Vector2Long, int>();
            ClipeerIntersect.IndexClear();
            foreach (var faceID in targetFaces)
            {
                Boolean2DFace b2dFace = new Boolean2DFace(targetMesh, clipPlane, faceID);
                if (b2dFace.IsIntersect(clipAABB))
                {
                    List<Paths64> intersect2D = b2dFace.Intersect2D(BooleanClippingEdges);
                    if (intersect2D?.Count > 0)
                    {
                        b2dFace.Index(vertexPosIndexer, TransVertexIndexer);
                        edMeshShelf.BackupFace(faceID);
                        KillEdgeIDs.UnionWith(b2dFace.CollectEdges);
                        BooleanFaces.Add(b2dFace);
                        KillFaceIDs.Add(faceID);
                        KillFaceHoleIDs.UnionWith(b2dFace.FaceHoleIDs);
                        clipPaths.AddRange(b2dFace.clipperPaths);
                        foreach (var edgeID in new FaceEdgeIter(edMeshShelf.edMesh, faceID))
                        {
                            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMeshShelf.edMesh, edgeID);
                            booleanAllEdges.Add(new EdEdgeKey(edgeHelper.V0ID, edgeHelper.V1ID));
                        }

                        for (int i = 0; i < intersect2D.Count; i++)
                        {
                            _ = intersect2D[i];
                        }
                    }
                }
                else
                {
                    KillFaceIDs.Remove(faceID);
                }
            }

            foreach (int edgeID in KillEdgeIDs)
            {
                EdEdgeHelper edgeHelper = new EdEdgeHelper(targetMesh, edgeID);
                edgeHelper.JoinAllFaceIDs(ref AffectFaceIDs);
            }
            AffectFaceIDs.ExceptWith(KillFaceIDs);

            foreach (var faceId in AffectFaceIDs)
            {
                AddRecreateFaces(faceId);
            }

            if (BooleanFaces.Count > 0)
            {
                foreach (var face in BooleanFaces)
                {
                    Paths64 resutPaths = Clipper.Difference(face.clipperPaths, BooleanClippingEdges.edgeFacePaths, FillRule.EvenOdd);
                    AddCreateFaces(resutPaths, face.faceID, reverseFaces.Contains(face.faceID));
                }
            }
            int countIntersectInside = IntersectClippingFaces.Count;


            if (Faces.Count > 0)
            {
                var mirrorVertexTrans = BooleanClippingEdges.mirrorVertexTrans;
                var mirrorVertexIDs = BooleanClippingEdges.mirrorVertexIDs;
                foreach (var item in mirrorVertexTrans)
                {
                    TransVertexIndexer.Add(item.Key, item.Value);
                }

                List<int> checkVertexIndices = new();
                foreach (var vertexPair in ClipeerIntersect.vetexIndexIntersect)
                {
                    ClipeerIntersect.ClipperIndexer indexVertex = vertexPair.Value;
                    checkVertexIndices.Clear();
                    if (mirrorVertexTrans.TryGetValue(indexVertex.i0, out var i0))
                        checkVertexIndices.Add(i0);
                    else
                        checkVertexIndices.Add(indexVertex.i0);

                    if (mirrorVertexTrans.TryGetValue(indexVertex.i1, out var i1))
                        checkVertexIndices.Add(i1);
                    else
                        checkVertexIndices.Add(indexVertex.i1);

                    if (mirrorVertexTrans.TryGetValue(indexVertex.o0, out var o0))
                        checkVertexIndices.Add(o0);
                    else
                        checkVertexIndices.Add(indexVertex.o0);

                    if (mirrorVertexTrans.TryGetValue(indexVertex.o1, out var o1))
                        checkVertexIndices.Add(o1);
                    else
                        checkVertexIndices.Add(indexVertex.o1);

                    var mirrorToMirrorCheck = checkVertexIndices
                        .GroupBy(n => n)
                        .Where(g => mirrorVertexIDs.Contains(g.Key) && g.Count() >= 2)
                        .ToDictionary(g => g.Key, g => g.Count());
                    if (mirrorToMirrorCheck.Count > 0)
                    {
                        TransVertexIndexer.Add(vertexPair.Key, mirrorToMirrorCheck.ElementAt(0).Key);
                    }
                    else
                    {
                        Debug.LogError("Crash Edge");
                    }
                }
            }
        }

        #endregion
    }
}
#endif
