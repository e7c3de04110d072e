/*
 * Mirrors an editable mesh across a plane, keeping the geometry on one side and adding its
 * reflection. Mirror copies the input into the output mesh, then makes three passes over the
 * input. Kept vertices are mapped to a reflected copy, or to themselves when they lie on the
 * plane. Edges that cross the plane get a vertex at the crossing point. Each face is split loop by
 * loop through ClassifyLoop into a mirrored outline and a clipped original outline. New faces and
 * holes are built from those outlines, and replaced or discarded input faces and holes are killed
 * at the end. The plane and the working collections are static and shared by all calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    internal class MirrorImpl
    {
        /// <summary>
        /// Set by each Mirror call with its Distance negated; MirrorPos and MirrorRaycast read it,
        /// so their results depend on the most recent Mirror call.
        /// </summary>
        private static PlaneEx mirrorPlane;

        /// <summary>
        /// Returns outEdMesh when it is given, otherwise a new EdMesh; either way the result starts
        /// as a copy of inEdMesh, and input face and hole IDs are killed on it at the end. With
        /// killOriginalFace set, surviving faces keep only their mirrored copies.
        /// </summary>
        public static EdMesh Mirror(CyneZaEditableMesh modelerMesh, EdMesh inEdMesh, EdMesh outEdMesh, PlaneEx inMirrorPlane, bool killOriginalFace = false)
        {
            EdMesh resultMesh = outEdMesh;
            mirrorPlane = inMirrorPlane;

            // Every ray test below uses this plane, whose Distance has the opposite sign from
            // inMirrorPlane's.
            mirrorPlane.Distance = -mirrorPlane.Distance;

            if (resultMesh == null)
            {
                resultMesh = ScriptableObject.CreateInstance<EdMesh>();
            }

            inEdMesh.Copy(resultMesh);

            resultMesh.DisableBoneWeights();

            // The static cache keeps its collections between calls, so it is cleared before the
            // maps are filled again.
            cache.Clear();

            var context = new MirrorContext();
            context.outEdMesh = resultMesh;

            var inputToMirroredVertex = cache.InputToMirroredVertex;
            context.inputToMirroredVertex = inputToMirroredVertex;
            // Vertex pass: only vertices with t >= 0 enter inputToMirroredVertex; those with t < 0
            // are left out and count as the discarded side in the edge and face passes.
            foreach (var inputVertexID in new VertexIter(inEdMesh))
            {
                if (inEdMesh.VertexPool.IsAlive(inputVertexID))
                {
                    var mirroredPos = MirrorPos(inEdMesh.VertexPool.GetPos(inputVertexID), out float t);

                    if (t >= 0)
                    {
                        // A vertex whose reflection moves it by no more than 1e-3 lies on the
                        // plane and maps to itself, so both halves share it instead of getting a
                        // duplicate.
                        if (Vector3.Distance(mirroredPos, inEdMesh.VertexPool.GetPos(inputVertexID)) > 1e-3f)
                        {
                            var mirroredVertexID = resultMesh.CreateVertex(mirroredPos);

                            if (inEdMesh.VertexPool.IsBoneWeightsBufferEnabled)
                            {
                                resultMesh.VertexPool.SetBoneWeight(mirroredVertexID, inEdMesh.VertexPool.GetBoneWeight(inputVertexID));
                            }

                            if (inEdMesh.VertexPool.IsColorsEnabled)
                            {
                                resultMesh.VertexPool.SetColor(mirroredVertexID, inEdMesh.VertexPool.GetColor(inputVertexID));
                            }

                            inputToMirroredVertex.Add(inputVertexID, mirroredVertexID);
                        }
                        else
                        {
                            inputToMirroredVertex.Add(inputVertexID, inputVertexID);
                        }
                    }
                }
            }


            // Edge pass. An edge with neither endpoint mapped gets -1. An edge with exactly one
            // mapped endpoint gets the vertex where it meets the plane. An edge with both
            // endpoints mapped gets no entry. ClassifyLoop tells these three cases apart.
            var inputToMirroredEdgeVertex = cache.inputToMirroredEdgeVertex;
            context.inputToMirroredEdgeVertex = inputToMirroredEdgeVertex;

            foreach (var inputEdgeID in new EdgeIter(inEdMesh))
            {
                if (inEdMesh.EdgePool.IsAlive(inputEdgeID))
                {
                    var inputEdgeHelper = new EdEdgeHelper(inEdMesh, inputEdgeID);

                    var v0Mirrored = inputToMirroredVertex.ContainsKey(inputEdgeHelper.V0ID);
                    var v1Mirrored = inputToMirroredVertex.ContainsKey(inputEdgeHelper.V1ID);

                    if (!v0Mirrored && !v1Mirrored) // !v0Mirrored && !v1Mirrored : 미러를 안타는 엣지
                    {
                        inputToMirroredEdgeVertex.Add(inputEdgeID, -1);
                        continue;
                    }

                    // Only one endpoint is on the kept side, so the edge crosses the plane; the
                    // crossing is found by casting from the kept endpoint toward the other one.
                    if (!v0Mirrored || !v1Mirrored)
                    {
                        var mirroredVertexID = 0;

                        if (v0Mirrored)
                        {
                            // When the kept endpoint maps to itself it already lies on the plane
                            // and serves as the crossing vertex, so no new vertex is made.
                            if (inputToMirroredVertex[inputEdgeHelper.V0ID] != inputEdgeHelper.V0ID)
                            {
                                // For example, V0 at (-1,0,0), V1 at (3,0,0) and the plane x = 0
                                // give a crossing vertex at (0,0,0), which takes V0's bone weight
                                // and colour when the input has those buffers.
                                mirroredVertexID = resultMesh.CreateVertex(MirrorRaycast(inputEdgeHelper.V0Pos, inputEdgeHelper.V1Pos, out float t));

                                if (inEdMesh.VertexPool.IsBoneWeightsBufferEnabled)
                                {
                                    resultMesh.VertexPool.SetBoneWeight(mirroredVertexID, inEdMesh.VertexPool.GetBoneWeight(inputEdgeHelper.V0ID));
                                }

                                if (inEdMesh.VertexPool.IsColorsEnabled)
                                {
                                    resultMesh.VertexPool.SetColor(mirroredVertexID, inEdMesh.VertexPool.GetColor(inputEdgeHelper.V0ID));
                                }
                            }
                            else
                            {
                                mirroredVertexID = inputEdgeHelper.V0ID;
                            }
                        }
                        else
                        {
                            if (inputToMirroredVertex[inputEdgeHelper.V1ID] != inputEdgeHelper.V1ID)
                            {
                                mirroredVertexID = resultMesh.CreateVertex(MirrorRaycast(inputEdgeHelper.V1Pos, inputEdgeHelper.V0Pos, out _));

                                if (inEdMesh.VertexPool.IsBoneWeightsBufferEnabled)
                                {
                                    resultMesh.VertexPool.SetBoneWeight(mirroredVertexID, inEdMesh.VertexPool.GetBoneWeight(inputEdgeHelper.V1ID));
                                }

                                if (inEdMesh.VertexPool.IsColorsEnabled)
                                {
                                    resultMesh.VertexPool.SetColor(mirroredVertexID, inEdMesh.VertexPool.GetColor(inputEdgeHelper.V1ID));
                                }
                            }
                            else
                            {
                                mirroredVertexID = inputEdgeHelper.V1ID;
                            }
                        }

                        inputToMirroredEdgeVertex.Add(inputEdgeID, mirroredVertexID);
                    }
                }
            }

            var removeFaces = cache.removeFaces;
            var removeFaceHoles = new List<int>();
            context.newMirrorUVs = cache.NewMirrorUVs;
            context.newInnerMirrorUVs = cache.NewInnerMirrorUVs;

            var mirroredFaceVertexIDs = cache.mirroredFaceVertexIDs;
            var mirroredFaceUVIDs = cache.mirroredFaceUVIDs;
            var realFaceVertexIDs = cache.realFaceVertexIDs;
            var realFaceUVIDs = cache.realFaceUVIDs;

            var innerMirroredFaceVertexIDs = new List<List<int>>();
            var innerRealFaceVertexIDs = new List<List<int>>();
            var innerMirroredFaceUVIDs = new List<List<int>>();
            var innerRealFaceUVIDs = new List<List<int>>();

            var tempLoop = new EdLoopHelper();

            // Each live input face is split by ClassifyLoop into a mirrored outline and a real,
            // clipped outline, with matching UV lists when the face is unwrapped.
            for (var faceID = 0; faceID < inEdMesh.FacePool.GetArrayLastIndex(); faceID++)
            {
                if (inEdMesh.FacePool.IsAlive(faceID))
                {
                    var face = new EdFaceHelper(inEdMesh, faceID);

                    mirroredFaceVertexIDs.Clear();
                    mirroredFaceUVIDs.Clear();
                    realFaceVertexIDs.Clear();
                    realFaceUVIDs.Clear();
                    innerMirroredFaceVertexIDs.Clear();
                    innerRealFaceVertexIDs.Clear();
                    innerMirroredFaceUVIDs.Clear();
                    innerRealFaceUVIDs.Clear();

                    // faceRemove stays true only if every loop is AllMirror, meaning every edge
                    // lies on the discarded side; faceInheritMirrorProp turns true as soon as one
                    // loop's edge crosses the plane.
                    var faceRemove = true;
                    var faceInheritMirrorProp = false;

                    foreach (var loopIndex in new FaceLoopIter(inEdMesh, faceID))
                    {
                        tempLoop.Init(inEdMesh, loopIndex);

                        var mirrorCondition = ClassifyLoop(ref face, ref tempLoop, mirroredFaceVertexIDs, realFaceVertexIDs, mirroredFaceUVIDs, realFaceUVIDs, ref context);

                        switch (mirrorCondition)
                        {
                            case MirrorLoopCondition.None:
                                faceRemove = false;
                                break;
                            case MirrorLoopCondition.IncidenceMirror:
                            case MirrorLoopCondition.ReflectionMirror:
                                faceRemove = false;
                                faceInheritMirrorProp = true;
                                break;
                        }
                    }

                    // A reflection reverses winding, so the mirrored outline is reversed to keep
                    // the new face oriented like the original.
                    mirroredFaceVertexIDs.Reverse();
                    mirroredFaceUVIDs.Reverse();

                    // A crossing vertex followed by the same on-plane vertex can put one ID twice
                    // in a row, which would leave a zero-length side.
                    RemoveStraitVertex(ref mirroredFaceVertexIDs, ref mirroredFaceUVIDs);
                    RemoveStraitVertex(ref realFaceVertexIDs, ref realFaceUVIDs);

                    // Either outline with fewer than three vertices after that cleanup cannot form
                    // a face, so the whole input face is dropped.
                    faceRemove |= mirroredFaceVertexIDs.Count < 3;
                    faceRemove |= realFaceVertexIDs.Count < 3;

                    // UV lists that no longer line up with their vertex lists are emptied, so
                    // CreateFace gets either one UV per vertex or none.
                    if (mirroredFaceVertexIDs.Count != mirroredFaceUVIDs.Count)
                    {
                        mirroredFaceUVIDs.Clear();
                    }

                    if (realFaceVertexIDs.Count != realFaceUVIDs.Count)
                    {
                        realFaceUVIDs.Clear();
                    }

                    foreach (var holeID in new FaceHoleInFaceIter(inEdMesh, faceID))
                    {
                        // Each hole needs fresh lists because they are kept inside the inner lists
                        // after this iteration ends.
                        var mirroredHoleVertexIDs = new List<int>();
                        var realHoleVertexIDs = new List<int>();
                        var mirroredHoleUVIDs = new List<int>();
                        var realHoleUVIDs = new List<int>();

                        // inner_holeRMFlag survives only if every hole loop is AllMirror, meaning
                        // the hole lies wholly on the discarded side; inner_holeMRFlag survives
                        // only if every loop is None, meaning it lies wholly on the kept side.
                        var inner_holeRMFlag = true;
                        var inner_holeMRFlag = true;

                        foreach (var innerFaceLoop in new FaceHoleLoopIter(inEdMesh, holeID))
                        {
                            tempLoop.Init(inEdMesh, innerFaceLoop);

                            var mirrorCondition = ClassifyLoop(ref face, ref tempLoop, mirroredHoleVertexIDs, realHoleVertexIDs, mirroredHoleUVIDs, realHoleUVIDs, ref context);

                            switch (mirrorCondition)
                            {
                                case MirrorLoopCondition.None:
                                    inner_holeRMFlag = false;
                                    break;
                                case MirrorLoopCondition.IncidenceMirror:
                                case MirrorLoopCondition.ReflectionMirror:
                                    inner_holeRMFlag = false;
                                    inner_holeMRFlag = false;
                                    break;
                                case MirrorLoopCondition.AllMirror:
                                    inner_holeMRFlag = false;
                                    break;
                            }
                        }

                        if (inner_holeRMFlag)
                        {
                            removeFaceHoles.Add(holeID);
                            continue;
                        }

                        RemoveStraitVertex(ref mirroredHoleVertexIDs, ref mirroredHoleUVIDs);
                        RemoveStraitVertex(ref realHoleVertexIDs, ref realHoleUVIDs);

                        // Only a hole wholly on the kept side is rebuilt, as a reversed mirrored
                        // hole and a real hole; a hole that crosses the plane, or whose real
                        // outline drops below three vertices, is queued for removal.
                        if (inner_holeMRFlag)
                        {
                            mirroredHoleVertexIDs.Reverse();
                            mirroredHoleUVIDs.Reverse();

                            if (mirroredHoleVertexIDs.Count >= 3)
                            {
                                innerMirroredFaceVertexIDs.Add(mirroredHoleVertexIDs);
                                innerMirroredFaceUVIDs.Add(mirroredHoleUVIDs);
                            }

                            if (realHoleVertexIDs.Count >= 3)
                            {
                                innerRealFaceVertexIDs.Add(realHoleVertexIDs);
                                innerRealFaceUVIDs.Add(realHoleUVIDs);
                            }
                            else
                            {
                                removeFaceHoles.Add(holeID);
                            }
                        }
                        else
                        {
                            removeFaceHoles.Add(holeID);
                        }
                    }

                    // A face wholly on the discarded side is killed. A face crossing the plane is
                    // replaced by a mirrored face and, unless killOriginalFace is set, a clipped
                    // real face, and the input face is killed. A face wholly on the kept side
                    // gains a mirrored face and keeps its original unless killOriginalFace is set.
                    if (faceRemove)
                    {
                        removeFaces.Add(faceID);
                    }
                    else if (faceInheritMirrorProp)
                    {
                        var newMirroredFaceID = resultMesh.CreateFace(mirroredFaceVertexIDs, mirroredFaceUVIDs);

                        for (var i = 0; i < innerMirroredFaceVertexIDs.Count; i++)
                        {
                            resultMesh.CreateFaceHole(innerMirroredFaceVertexIDs[i].ToArray(), innerMirroredFaceUVIDs[i].ToArray(), -1, newMirroredFaceID);
                        }

                        var newMirroredFaceHelper = new EdFaceHelper(resultMesh, newMirroredFaceID);
                        newMirroredFaceHelper.InheritFace(face);

                        if (!killOriginalFace)
                        {
                            var newRealFaceID = resultMesh.CreateFace(realFaceVertexIDs, realFaceUVIDs);

                            for (var i = 0; i < innerRealFaceVertexIDs.Count; i++)
                            {
                                resultMesh.CreateFaceHole(innerRealFaceVertexIDs[i].ToArray(), innerRealFaceUVIDs[i].ToArray(), -1, newRealFaceID);
                            }

                            newMirroredFaceHelper = new EdFaceHelper(resultMesh, newRealFaceID);
                            newMirroredFaceHelper.InheritFace(face);
                        }

                        removeFaces.Add(faceID);
                    }
                    else
                    {
                        var newMirroredFaceID = resultMesh.CreateFace(mirroredFaceVertexIDs, mirroredFaceUVIDs);

                        for (var i = 0; i < innerMirroredFaceVertexIDs.Count; i++)
                        {
                            resultMesh.CreateFaceHole(innerMirroredFaceVertexIDs[i].ToArray(), innerMirroredFaceUVIDs[i].ToArray(), -1, newMirroredFaceID);
                        }

                        var newMirroredFaceHelper = new EdFaceHelper(resultMesh, newMirroredFaceID);
                        newMirroredFaceHelper.InheritFace(face);

                        if (killOriginalFace)
                        {
                            removeFaces.Add(faceID);
                        }
                    }
                }
            }

            foreach (var faceHoleID in removeFaceHoles)
            {
                EdMeshUtility.KillHoleInFace(resultMesh, faceHoleID);
            }

            foreach (var removeTargetFaceID in removeFaces)
            {
                EdMeshUtility.KillFace(resultMesh, removeTargetFaceID);
            }

            return resultMesh;
        }

        /// <summary>
        /// Removes consecutive duplicate IDs from a closed outline, comparing each entry with the
        /// one before it and treating the last entry as the one before the first; the matching UV
        /// entry goes too when the UV list is long enough. For example, [5, 7, 7, 9, 5] becomes [7,
        /// 9, 5].
        /// </summary>
        private static void RemoveStraitVertex(ref List<int> vertexList, ref List<int> uvList)
        {
            // Returning early avoids reading vertexList[Count - 1] on an empty list.
            if (vertexList.Count == 0)
            {
                vertexList.Clear();
                return;
            }

            var prevVertex = vertexList[vertexList.Count - 1];

            for (var i = 0; i < vertexList.Count; i++)
            {
                if (prevVertex == vertexList[i])
                {
                    vertexList.RemoveAt(i);
                    if (uvList.Count > i)
                    {
                        uvList.RemoveAt(i);
                    }

                    // Stepping i back re-checks the entry that slid into index i; prevVertex stays
                    // as it is because it still equals the removed ID.
                    i--;
                }
                else
                {
                    prevVertex = vertexList[i];
                }
            }
        }

        /// <summary>
        /// Casts from pos along the plane normal; for a unit normal and hit distance t, pos +
        /// 2t·normal lies as far past the plane as pos lies before it. For example, pos (0,0,0),
        /// normal (1,0,0) and t = 2 give (4,0,0). A negative t returns Vector3.zero, which the
        /// vertex pass skips by checking t.
        /// </summary>
        private static Vector3 MirrorPos(Vector3 pos, out float t)
        {
            mirrorPlane.Rayhit(new Ray(pos, mirrorPlane.Normal), out t);

            if (t < 0)
            {
                return Vector3.zero;
            }

            return pos + mirrorPlane.Normal * 2f * t;
        }

        /// <summary>
        /// Returns the point where the direction from pos toward target meets the plane, as pos +
        /// t·dir with dir normalized, or Vector3.zero when t &lt; 0.
        /// </summary>
        private static Vector3 MirrorRaycast(Vector3 pos, Vector3 target, out float t)
        {
            var dir = (target - pos).normalized;

            mirrorPlane.Rayhit(new Ray(pos, dir), out t);

            if (t < 0)
            {
                return Vector3.zero;
            }

            return pos + t * dir;
        }

        /// <summary>
        /// References handed to ClassifyLoop: the vertex and edge maps from the first two passes,
        /// the UV caches keyed by input UVs, and the output mesh that receives new UVs.
        /// </summary>
        private struct MirrorContext
        {
            public Dictionary<int, int> inputToMirroredEdgeVertex;
            public Dictionary<EdUVEdgeKey, int> newMirrorUVs;
            public EdMesh outEdMesh;
            public Dictionary<int, int> inputToMirroredVertex;
            public Dictionary<int, int> newInnerMirrorUVs;
        }
        /// <summary>
        /// Static, so every Mirror call reuses its collections and clears them at the start.
        /// </summary>
        private static MirrorCache cache = new MirrorCache();

        /// <summary>
        /// Appends this loop's share of the two outlines and returns how its edge relates to the
        /// plane. A crossing edge adds its crossing vertex to both outlines, then adds the loop's
        /// own vertex pair if that vertex is kept (IncidenceMirror) or nothing more
        /// (ReflectionMirror). An edge wholly on the discarded side adds nothing (AllMirror). An
        /// edge wholly on the kept side adds the mirrored and the original vertex (None). Unwrapped
        /// faces get matching UV entries in the same order.
        /// </summary>
        private static MirrorLoopCondition ClassifyLoop(ref EdFaceHelper face, ref EdLoopHelper loop, List<int> mirroredVertexIDs, List<int> realVertexIDs, List<int> mirroredUVIDs, List<int> realUVIDs, ref MirrorContext context)
        {
            MirrorLoopCondition result = MirrorLoopCondition.None;
            if (context.inputToMirroredEdgeVertex.TryGetValue(loop.EdgeID, out var mirroredVertexID))
            {
                if (mirroredVertexID != -1)
                {
                    realVertexIDs.Add(mirroredVertexID);
                    mirroredVertexIDs.Add(mirroredVertexID);

                    if (face.IsUnwrapped)
                    {
                        EdUVEdgeKey edgeLoopKey;
                        edgeLoopKey.uvID0 = loop.UVID;
                        edgeLoopKey.uvID1 = loop.GetPrevLoopUVID();

                        // Crossing UVs are cached by the ordered pair (this loop's UV, previous
                        // loop's UV), so a loop that meets the same pair reuses the UV instead of
                        // creating another.
                        if (!context.newMirrorUVs.TryGetValue(edgeLoopKey, out var mirroredUVID))
                        {
                            var originalDeltaUV = loop.GetPrevLoopUV() - loop.UV;

                            // t is the crossing vertex's fraction of the way from this loop's
                            // vertex to the previous loop's vertex. For example, vertices (0,0,0)
                            // and (4,0,0) with a crossing at (1,0,0) and UVs (0,0) and (1,0) give
                            // t = 0.25 and UV (0.25,0).
                            var t = (context.outEdMesh.VertexPool.GetPos(mirroredVertexID) - loop.VertexPos).magnitude / (loop.GetPrevLoopVertexPos() - loop.VertexPos).magnitude;

                            var mirroredUV = loop.UV + originalDeltaUV * t;

                            mirroredUVID = context.outEdMesh.CreateUV(mirroredUV);
                            context.outEdMesh.UVPool.SetVertexID(mirroredUVID, mirroredVertexID);
                            context.newMirrorUVs.Add(edgeLoopKey, mirroredUVID);
                        }

                        mirroredUVIDs.Add(mirroredUVID);
                        realUVIDs.Add(mirroredUVID);
                    }

                    if (context.inputToMirroredVertex.TryGetValue(loop.VertexID, out var mirroredEdgeVertexID))
                    {
                        result = MirrorLoopCondition.IncidenceMirror;

                        mirroredVertexIDs.Add(mirroredEdgeVertexID);
                        realVertexIDs.Add(loop.VertexID);

                        if (face.IsUnwrapped)
                        {
                            // A mirrored vertex gets its own UV with the same coordinates, bound
                            // to that vertex and created once per input UV ID, so faces sharing
                            // the input UV also share the copy.
                            if (!context.newInnerMirrorUVs.TryGetValue(loop.UVID, out var mirroredInnerUVID))
                            {
                                mirroredInnerUVID = context.outEdMesh.CreateUV(loop.UV);
                                context.outEdMesh.UVPool.SetVertexID(mirroredInnerUVID, mirroredEdgeVertexID);
                                context.newInnerMirrorUVs.Add(loop.UVID, mirroredInnerUVID);
                            }

                            mirroredUVIDs.Add(mirroredInnerUVID);
                            realUVIDs.Add(loop.UVID);
                        }
                    }
                    else
                    {
                        result = MirrorLoopCondition.ReflectionMirror;
                    }
                }
                else
                {
                    result = MirrorLoopCondition.AllMirror;
                }
            }
            else
            {
                result = MirrorLoopCondition.None;

                // Both endpoints of this edge are mapped, so the indexer finds the loop vertex in
                // inputToMirroredVertex.
                mirroredVertexIDs.Add(context.inputToMirroredVertex[loop.VertexID]);
                realVertexIDs.Add(loop.VertexID);

                if (face.IsUnwrapped)
                {
                    if (!context.newInnerMirrorUVs.TryGetValue(loop.UVID, out var mirroredInnerUVID))
                    {
                        mirroredInnerUVID = context.outEdMesh.CreateUV(loop.UV);
                        context.outEdMesh.UVPool.SetVertexID(mirroredInnerUVID, context.inputToMirroredVertex[loop.VertexID]);
                        context.newInnerMirrorUVs.Add(loop.UVID, mirroredInnerUVID);
                    }

                    mirroredUVIDs.Add(mirroredInnerUVID);
                    realUVIDs.Add(loop.UVID);
                }
            }

            return result;
        }

        private enum MirrorLoopCondition
        {
            None,
            AllMirror,            // 원본 루프와 미러된 루프 모두 미러된 상태
            IncidenceMirror,      // 일부 페이스가 미러 됨, 미러되지 않을 페이스 중 미러 평면과 교차되지 않은 루프가 있다.
            ReflectionMirror      // 일부 페이스가 미러됨, 미러되지 않는 페이스 중 미러 평면과 교차되는 루프가 있다.
        }
    }
}
