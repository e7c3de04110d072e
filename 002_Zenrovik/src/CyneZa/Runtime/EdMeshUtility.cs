/*
 * Static helpers for an editable polygon mesh whose vertices, edges, loops, faces, face holes and
 * UVs live in pools and refer to each other by integer ID, with -1 meaning no link. One group
 * builds 2D circle and arc points in a PlaneEx's coordinates and maps them back to 3D. Another
 * measures bounding boxes and moves vertex positions, and the methods that move vertices then
 * invalidate the mesh caches. Loop removal first splices the loop out of its edge's radial ring
 * and only then frees pool entries; the KillOnly variants free just the requested element and its
 * loops, leaving surrounding edges, vertices and UVs. ValidateCheck repairs dangling IDs, and the
 * rest group faces by normal angle or UV island and fit arcs through three points.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
namespace Zenrovik.CyneZa.Runtime
{
public class EdMeshUtility
{
    /// <summary>
    /// Returns segmentNum points spaced evenly around a full circle in the plane, starting one step
    /// after the cursor's snapped angle and ending on it. CreatePointsOnArc yields segmentNum + 1
    /// points whose first and last lie at the same angle (start and start + 2π), so the first is
    /// dropped. Example: segmentNum 4 and angle 0 give angles π/2, π, 3π/2, 2π. A passed
    /// outSegments list is cleared and filled in place. A negative segmentNum leaves the arc list
    /// empty, so RemoveAt(0) throws.
    /// </summary>
    public static List<Vector3> CreateDisk(Vector3 centerPos, float radius, int segmentNum, float angleSnap, PlaneEx plane,
       Vector3 cursorPos, List<Vector3> outSegments)
    {
        if (outSegments == null)
        {
            outSegments = new List<Vector3>();
        }
        else
        {
            outSegments.Clear();
        }

        var center = plane.ToPlaneCoord(centerPos);
        var ang = CalculateAngle(centerPos, cursorPos, plane, angleSnap);
        CreatePointsOnArc(radius, center, ang, Mathf.PI * 2, segmentNum, out List<Vector2> outPoints);

        outPoints.RemoveAt(0);

        foreach (var p in outPoints)
        {
            outSegments.Add(plane.FromPlaneCoord(p));
        }
        return outSegments;
    }

    /// <summary>
    /// Angle in radians, from -π to π, of the direction from the center to pos in plane
    /// coordinates, measured from the plane's +x axis. Acos of the dot with +x only spans 0 to π,
    /// so the value starts negated, and Line2D's signed distance from the x axis through the center
    /// decides the side and flips the sign back. A pos equal to the center normalizes to a zero
    /// vector whose dot is 0, giving ±π/2 before snapping.
    /// </summary>
    public static float CalculateAngle(Vector3 cetnerPos, Vector3 pos, PlaneEx plane, float angleSnap)
    {
        var center = plane.ToPlaneCoord(cetnerPos);
        var cursorPosP = plane.ToPlaneCoord(pos);
        var dir1 = (cursorPosP - center).normalized;
        var ang = -Mathf.Acos(Vector2.Dot(Vector2.right, dir1));
        var dividingLine = new Line2D(center, center + Vector2.right);

        if (dividingLine.CalcDistance(cursorPosP) < 0)
        {
            ang = -ang;
        }
        // Rounds to the nearest multiple of angleSnap by shifting half a step before Floor.
        // Example: angleSnap 0.785 (π/4) and ang 0.5 give Floor(1.137) = 1, so 0.785; ang 0.3
        // gives Floor(0.882) = 0, so 0. A zero or negative angleSnap leaves the angle as computed.
        if (angleSnap > 0)
        {
            ang = Mathf.Floor((ang + angleSnap * 0.5f) / angleSnap) * angleSnap;
        }
        return ang;
    }
    /// <summary>
    /// Writes segmentCount + 1 points from startRadian to startRadian + diffRadian inclusive, at
    /// equal steps of diffRadian / segmentCount, on a circle of the given radius around center. A
    /// negative diffRadian walks the circle the other way. Example: radius 1, center at the origin,
    /// start 0, diff π, 2 segments give (1,0), (0,1), (-1,0) up to float rounding.
    /// </summary>
    private static void CreatePointsOnArc(float radius, Vector2 center, float startRadian, float diffRadian,
        int segmentCount, out List<Vector2> outPoints)
    {
        outPoints = new List<Vector2>();
        for (int i = 0; i <= segmentCount; ++i)
        {
            var radian = startRadian + diffRadian * ((float)i / segmentCount);
            Vector2 offset = new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
            outPoints.Add(center + radius * offset);
        }
    }
    /// <summary>
    /// Collects the IDs yielded by an EdgeRingTracker and stops at the first repeated ID, so a
    /// closed ring is listed once. When more than two edges were found, the walk is redone from the
    /// last edge of the first walk, so the returned list begins where the first walk ended; two or
    /// fewer edges are returned as first found. Contains is a linear scan, so each walk is
    /// quadratic in the ring length. A passed list is cleared and reused.
    /// </summary>
    public static List<int> FindRingEdges(EdMesh edMesh, int edgeID, List<int> outRingEdgeIDs = null)
    {
        if(outRingEdgeIDs == null)
        {
            outRingEdgeIDs = new List<int>();
        }
        else
        {
            outRingEdgeIDs.Clear();
        }
        var tracker = new EdgeRingTracker(edMesh, edgeID);
        foreach (var v in tracker)
        {
            if (outRingEdgeIDs.Contains(v))
            {
                break;
            }

            outRingEdgeIDs.Add(v);
        }

        if (outRingEdgeIDs.Count > 2)
        {
            var lastID = outRingEdgeIDs[outRingEdgeIDs.Count - 1];

            outRingEdgeIDs.Clear();

            tracker = new EdgeRingTracker(edMesh, lastID);
            foreach (var v in tracker)
            {
                if (outRingEdgeIDs.Contains(v))
                {
                    break;
                }

                outRingEdgeIDs.Add(v);
            }
        }
        return outRingEdgeIDs;
    }
    /// <summary>
    /// Center of the world-space box with y taken from its bottom; CalculateTopCenter differs only
    /// in using Max.y. Example: Min (0,0,0) and Max (2,4,6) give (1,0,3) here and (1,4,3) for the
    /// top.
    /// </summary>
    public static Vector3 CalculateBottomCenter(CyneZaEditableMesh modelerMesh)
    {
        AABB worldAABB = CalculateWorldAABB(modelerMesh);
        var centerPos = (worldAABB.Min + worldAABB.Max) * 0.5f;
        return new Vector3(centerPos.x, worldAABB.Min.y, centerPos.z);
    }
    public static Vector3 CalculateTopCenter(CyneZaEditableMesh modelerMesh)
    {
        AABB worldAABB = CalculateWorldAABB(modelerMesh);
        var centerPos = (worldAABB.Min + worldAABB.Max) * 0.5f;
        return new Vector3(centerPos.x, worldAABB.Max.y, centerPos.z);
    }
    public static Vector3 CalculateCenter(CyneZaEditableMesh modelerMesh)
    {
        AABB worldAABB = CalculateWorldAABB(modelerMesh);
        return (worldAABB.Min + worldAABB.Max) * 0.5f;
    }
    /// <summary>
    /// Grows the box over every vertex of the source mesh's operated EdMesh after sending each
    /// position through localToWorldMatrix, so rotation and scale are reflected in a box fitted to
    /// the actual points. When the operated mesh is null, the box is returned as Reset left it.
    /// </summary>
    public static AABB CalculateWorldAABB(CyneZaEditableMesh modelerMesh)
    {
        AABB worldAABB = new AABB();
        worldAABB.Reset();

        EdMesh edMesh = modelerMesh.SourceMesh.GetOperatedEdMesh();
        if(edMesh != null)
        {
            foreach (var vId in new VertexIter(edMesh))
            {
                Vector3 pos = edMesh.VertexPool.GetPos(vId);
                worldAABB.Add(modelerMesh.transform.localToWorldMatrix.MultiplyPoint(pos));
            }
        }

        return worldAABB;
    }
    /// <summary>
    /// Box in the mesh's local space, with no transform applied, over the vertices the selection
    /// reports, read from GetEdMesh rather than the operated mesh used by CalculateWorldAABB. An
    /// empty selection returns the box as Reset left it.
    /// </summary>
    public static AABB CalculateLocalAABBWithSelection(CyneZaEditableMesh modelerMesh, EdElemSelection selection)
    {
        AABB localAABB = new AABB();
        localAABB.Reset();

        foreach (var vId in selection.GetSelectedVertexIDs())
        {
            EdVertexHelper helper = new EdVertexHelper(modelerMesh.GetEdMesh(), vId);
            localAABB.Add(helper.Pos);
        }

        return localAABB;
    }
    /// <summary>
    /// Moves the object's pivot to targetWorldPivotPos without moving any geometry in world space.
    /// Vertices are shifted by L⁻¹·T·L, where L is localToWorldMatrix and T translates by (position
    /// - target): a local point goes to world, moves by that offset, and returns to local. Once the
    /// transform moves by (target - position), the two shifts cancel. Example: with an identity
    /// transform and target (1,0,0), vertices move by (-1,0,0) locally and the transform moves to
    /// (1,0,0).
    /// </summary>
    public static void MovePivot(CyneZaEditableMesh modelerMesh, Vector3 targetWorldPivotPos)
    {
        MovePivot(modelerMesh?.SourceMesh?.GetEdMesh(),
            modelerMesh.transform.localToWorldMatrix,
            modelerMesh.transform.position,
            targetWorldPivotPos);

        // This is the same matrix the overload applies to the vertices, and the modifiers get it
        // too, so their elements stay aligned with the shifted vertices. It has to be formed
        // before transform.position is assigned, while localToWorldMatrix still holds the old
        // pivot.
        Matrix4x4 pivotMoveMat = Matrix4x4.TRS(
            modelerMesh.transform.position - targetWorldPivotPos, Quaternion.identity, Vector3.one);
        Matrix4x4 worldTransform = modelerMesh.transform.localToWorldMatrix.inverse * pivotMoveMat
            * modelerMesh.transform.localToWorldMatrix;

        var modifiers = modelerMesh.Modifiers;
        foreach (var mod in modifiers)
        {
            mod.TransformAllElement(worldTransform);
        }

        modelerMesh.transform.position = targetWorldPivotPos;

        // Moving the parent carries the children along by (target - position); applying
        // pivotMoveMat moves each child back by (position - target), so children keep their world
        // positions.
        if (modelerMesh.transform.childCount > 0)
        {
            for (int i = 0; i < modelerMesh.transform.childCount; ++i)
            {
                modelerMesh.transform.GetChild(i).position = pivotMoveMat.MultiplyPoint(modelerMesh.transform.GetChild(i).position);
            }
        }
    }
    /// <summary>
    /// Takes the matrix and position as values, so the vertex shift can be applied to a bare
    /// EdMesh. It rewrites only vertices and leaves the transform, modifiers and children to the
    /// caller.
    /// </summary>
    public static void MovePivot(EdMesh edMesh, Matrix4x4 localToWorldMatrix,
        Vector3 worldPosition, Vector3 targetWorldPivotPos)
    {
        Matrix4x4 pivotMoveMat = Matrix4x4.TRS(
            worldPosition - targetWorldPivotPos, Quaternion.identity, Vector3.one);
        Matrix4x4 worldTransform = localToWorldMatrix.inverse * pivotMoveMat * localToWorldMatrix;
        TransformMatrix4X4(edMesh, worldTransform);
    }
    /// <summary>
    /// Applies the matrix to every vertex position with MultiplyPoint, so translation is included.
    /// It then drops the mesh and face caches and flags positions for rebuild, so derived data is
    /// recomputed from the new positions. A null mesh does nothing.
    /// </summary>
    public static void TransformMatrix4X4(EdMesh edMesh, Matrix4x4 applyMatrix4x4)
    {
        if (edMesh != null)
        {
            foreach (var vId in new VertexIter(edMesh))
            {
                Vector3 originPos = edMesh.VertexPool.GetPos(vId);
                edMesh.VertexPool.SetPos(vId, applyMatrix4x4.MultiplyPoint(originPos));
            }

            edMesh.InvalidateCache();
            edMesh.MeshCache.InvalidateAllFaceCache();
            edMesh.MeshCache.MarkAllHints(EdBuildHint.Positions);
        }
    }

    /// <summary>
    /// Same pass as TransformMatrix4X4 with a plain offset added to each position, followed by the
    /// same cache invalidation.
    /// </summary>
    public static void TransformVector3(EdMesh edMesh, Vector3 move)
    {
        if (edMesh != null)
        {
            foreach (var vId in new VertexIter(edMesh))
            {
                Vector3 originPos = edMesh.VertexPool.GetPos(vId);
                edMesh.VertexPool.SetPos(vId, originPos + move);
            }

            edMesh.InvalidateCache();
            edMesh.MeshCache.InvalidateAllFaceCache();
            edMesh.MeshCache.MarkAllHints(EdBuildHint.Positions);
        }
    }
    /// <summary>
    /// Returns the first edge, in face0's edge order, that also bounds face1, or -1 when the faces
    /// share none. Every pair of edges is compared, so the cost is the product of the two edge
    /// counts; passing the same face twice returns its first edge.
    /// </summary>
    public static int FindSharedEdge(EdMesh edMesh, int faceID0, int faceID1)
    {
        foreach (var eId0 in new FaceEdgeIter(edMesh, faceID0, false))
        {
            foreach (var eId1 in new FaceEdgeIter(edMesh, faceID1, false))
            {
                if (eId0 == eId1)
                {
                    return eId0;
                }
            }
        }

        return -1;
    }
    /// <summary>
    /// Around vertexID, returns the first other edge that does not sit next to edgeID in any face.
    /// Every loop on each candidate is checked: if that loop's next or previous loop lies on
    /// edgeID, the two edges are neighbouring sides of one face. Example: at a vertex with four
    /// edges a, b, c, d and faces between neighbours, starting from a rejects b and d and returns
    /// c. At a vertex with three edges, each pair shares a face, so -1 is returned.
    /// </summary>
    public static int FindNextLoopEdge(EdMesh edMesh, int edgeID, int vertexID)
    {
        foreach (var dEId in new DiskEdgeIter(edMesh, vertexID))
        {
            if (edgeID != dEId)
            {
                /* This edge's pair is already in loop chain. */
                bool inChain = false;

                foreach (var lopId in new RadialLoopIter(edMesh, dEId))
                {
                    int nextNextlopEID = edMesh.LoopPool.GetEdgeID(edMesh.LoopPool.GetLoopNextID(lopId));
                    int prevPrevlopEID = edMesh.LoopPool.GetEdgeID(edMesh.LoopPool.GetLoopPrevID(lopId));

                    if (nextNextlopEID == edgeID || prevPrevlopEID == edgeID)
                    {
                        inChain = true;
                        break;
                    }
                }

                if (!inChain)
                {
                    return dEId;
                }
            }
        }
        return -1;
    }

    // The copy of vertexID in outEdMesh, made at pos with the vertex's bone weight and color on
    // the first call; vertexIDMap hands it back on the later ones.
    public static int GetOrCreateVertex(EdMesh inEdMesh, EdMesh outEdMesh, Dictionary<int, int> vertexIDMap, int vertexID, Vector3 pos)
    {
        if (!vertexIDMap.TryGetValue(vertexID, out var newVertexID))
        {
            newVertexID = outEdMesh.CreateVertex(pos);
            // Bone weights and colors are copied only when the source vertex pool has that buffer
            // enabled.
            if (inEdMesh.VertexPool.IsBoneWeightsBufferEnabled)
            {
                outEdMesh.VertexPool.SetBoneWeight(newVertexID, inEdMesh.VertexPool.GetBoneWeight(vertexID));
            }
            if (inEdMesh.VertexPool.IsColorsEnabled)
            {
                outEdMesh.VertexPool.SetColor(newVertexID, inEdMesh.VertexPool.GetColor(vertexID));
            }
            vertexIDMap.Add(vertexID, newVertexID);
        }
        return newVertexID;
    }

    /// <summary>
    /// Removes one loop and whatever becomes unused because of it. When the loop is alone in its
    /// edge's radial ring, no other face uses the edge. The edge is then detached from both
    /// vertices' disk cycles, each vertex left with no edge (EdgeID -1) is killed, and the edge is
    /// killed. Otherwise the loop is spliced out of the radial ring, and the edge's LoopID moves to
    /// the next radial loop if it pointed at this one.
    /// </summary>
    public static void KillLoop(EdMesh edMesh, int loopID)
    {
        var loopHelper = new EdLoopHelper(edMesh, loopID);
        var edgeHelper = new EdEdgeHelper(edMesh, loopHelper.EdgeID);

        if (loopHelper.RadialNextID == loopID)
        {
            var v0Helper = new EdVertexHelper(edMesh, edgeHelper.V0ID);
            var v1Helper = new EdVertexHelper(edMesh, edgeHelper.V1ID);

            edgeHelper.DeleteDiskEdge(edgeHelper.V0ID);
            if (v0Helper.EdgeID == -1)
            {
                edMesh.KillVertex(v0Helper.GetID());
            }
            edgeHelper.DeleteDiskEdge(edgeHelper.V1ID);
            if (v1Helper.EdgeID == -1)
            {
                edMesh.KillVertex(v1Helper.GetID());
            }
            edMesh.KillEdge(edgeHelper.GetID());
        }
        else
        {
            var radialPrevHelper = new EdLoopHelper(edMesh, loopHelper.RadialPrevID);
            var radialNextHelper = new EdLoopHelper(edMesh, loopHelper.RadialNextID);

            radialPrevHelper.RadialNextID = loopHelper.RadialNextID;
            radialNextHelper.RadialPrevID = loopHelper.RadialPrevID;

            if (edgeHelper.LoopID == loopID)
            {
                edgeHelper.LoopID = loopHelper.RadialNextID;
            }
        }

        // On each enabled UV channel, the loop's UV is detached first so that CountLoops no longer
        // counts this loop, and a UV no other loop uses is then killed. Example: a UV shared by
        // two loops survives the first KillLoop and is removed by the second.
        var lPool = edMesh.LoopPool;
        for (int i = 0; i < EdLoopPool.MaxUVChannel; ++i)
        {
            if (lPool.GetMultiUVEnabled(i))
            {
                int uvID = loopHelper.GetUVID(i);
                if (uvID != -1)
                {
                    var uvHelper = new EdUVHelper(edMesh, uvID);
                    loopHelper.SetUVID(-1, i);
                    if (uvHelper.CountLoops(i) == 0)
                    {
                        edMesh.KillUV(uvHelper.GetID());
                    }

                }
            }
        }

        // The loop entry is freed last, after every reference to it in the edge, the radial ring
        // and the UVs has been cleared.
        edMesh.KillLoop(loopID);
    }

    /// <summary>
    /// Deletes a face through KillLoop on each of its loops, so edges and vertices used only by
    /// this face go as well. The walk starts at the entry loop, reads each loop's next ID after
    /// killing it, and stops once that ID is the entry again; a face with one loop takes one pass.
    /// Loop and face hints are marked All in the mesh cache for each removed slot.
    /// </summary>
    public static void KillFace(EdMesh edMesh, int faceID)
    {
        int entryLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
        int loopID = entryLoopID;
        int nextLoopID = -1;

        while (entryLoopID != nextLoopID)
        {
            KillLoop(edMesh, loopID);
            edMesh.MeshCache.MarkHintLoop(loopID, EdLoopHint.All);
            nextLoopID = edMesh.LoopPool.GetLoopNextID(loopID);
            loopID = nextLoopID;
        }

        edMesh.KillFace(faceID);
        edMesh.MeshCache.MarkHintFace(faceID, EdFaceHint.All);
    }
    /// <summary>
    /// Deletes an edge together with every face and face hole that uses it, through the KillOnly
    /// variants, so the other edges and vertices of those faces remain. The edge is then taken out
    /// of both vertices' disk cycles and killed; its vertices stay even if they are left with no
    /// edges.
    /// </summary>
    public static void KillOnlyEdge(EdMesh edMesh, int edgeID)
    {
        EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, edgeID);

        if (edgeHelper.LoopID != -1)
        {
            foreach (var lopID in new RadialLoopIter(edMesh, edgeHelper.GetID()))
            {
                EdLoopHelper loopHelper = new EdLoopHelper(edMesh, lopID);
                if (edMesh.FacePool.IsAlive(loopHelper.FaceID))
                {
                    KillOnlyFace(edMesh, loopHelper.FaceID);
                }
                if (edMesh.FaceHolePool.IsAlive(loopHelper.FaceHoleID))
                {
                    KillOnlyHoleInFace(edMesh, loopHelper.FaceHoleID);
                }
            }
        }

        edgeHelper.DeleteDiskEdge(edgeHelper.V0ID);
        edgeHelper.DeleteDiskEdge(edgeHelper.V1ID);
        edMesh.KillEdge(edgeHelper.GetID());
    }
    /// <summary>
    /// Same radial splice as KillLoop, except that a loop alone on its edge only clears the edge's
    /// LoopID, so the edge and its vertices survive. UV references are left untouched.
    /// </summary>
    public static void KillOnlyLoop(EdMesh edMesh, int loopID)
    {
        var loopHelper = new EdLoopHelper(edMesh, loopID);
        var edgeHelper = new EdEdgeHelper(edMesh, loopHelper.EdgeID);

        if (loopHelper.RadialNextID == loopID)
        {
            edgeHelper.LoopID = -1;
        }
        else
        {
            var radialPrevHelper = new EdLoopHelper(edMesh, loopHelper.RadialPrevID);
            var radialNextHelper = new EdLoopHelper(edMesh, loopHelper.RadialNextID);

            radialPrevHelper.RadialNextID = loopHelper.RadialNextID;
            radialNextHelper.RadialPrevID = loopHelper.RadialPrevID;

            if (edgeHelper.LoopID == loopID)
            {
                edgeHelper.LoopID = loopHelper.RadialNextID;
            }
        }

        edMesh.KillLoop(loopID);
    }
    /// <summary>
    /// Removes a face's loops with KillOnlyLoop and then the face, leaving all its edges, vertices
    /// and UVs in the mesh.
    /// </summary>
    public static void KillOnlyFace(EdMesh edMesh, int faceID)
    {
        foreach (var v in new FaceLoopIter(edMesh, faceID, false))
        {
            KillOnlyLoop(edMesh, v);
        }

        edMesh.KillFace(faceID);
    }

    /// <summary>
    /// Removes a hole's loops with KillLoop, so edges, vertices and UVs used only by the hole are
    /// freed too, then kills the hole entry.
    /// </summary>
    public static void KillHoleInFace(EdMesh edMesh, int faceHoleID)
    {
        foreach (var lopID in new FaceHoleLoopIter(edMesh, faceHoleID))
        {
            KillLoop(edMesh, lopID);
        }

        edMesh.KillFaceHole(faceHoleID);
    }
    /// <summary>
    /// Hole counterpart of KillOnlyFace: loops are unlinked with KillOnlyLoop, and edges and
    /// vertices are kept.
    /// </summary>
    public static void KillOnlyHoleInFace(EdMesh edMesh, int faceHoleID)
    {
        foreach (var lopID in new FaceHoleLoopIter(edMesh, faceHoleID))
        {
            KillOnlyLoop(edMesh, lopID);
        }

        edMesh.KillFaceHole(faceHoleID);
    }
    /// <summary>
    /// Repairs references in passes. Each pass resets to -1 any link the target pool's IsValid
    /// rejects, and kills edges missing a vertex, loops missing a face, next or previous link,
    /// faces missing an entry loop, and UVs whose vertex is invalid. A kill can leave other links
    /// dangling, so passes repeat until one changes nothing or 100 have run. Returns true only when
    /// the first pass found nothing; after any repair, the build version is refreshed for all hints
    /// and false is returned.
    /// </summary>
    public static bool ValidateCheck(EdMesh edMesh)
    {
        bool needIgnoreEdge = true;
        for (var loop = 0; loop < 100; loop++)
        {
            var didSomething = false;

            foreach (var vID in new VertexIter(edMesh))
            {
                var vH = new EdVertexHelper(edMesh, vID);
                // A vertex EdgeID of -1 is allowed and means the vertex has no edge, whereas an
                // edge's V0 and V1 must be valid; resetting either one leads to the edge kill
                // below in the same pass.
                if (!edMesh.EdgePool.IsValid(vH.EdgeID) && vH.EdgeID != -1)
                {
                    Debug.LogError($"Vertex ({vID})'s Edge ({vH.EdgeID}) is invalid.");
                    vH.EdgeID = -1;
                    didSomething = true;
                }
            }

            foreach (var eID in new EdgeIter(edMesh))
            {
                var eH = new EdEdgeHelper(edMesh, eID);
                if (!edMesh.VertexPool.IsValid(eH.V0ID))
                {
                    Debug.LogError($"Edge ({eID})'s V0 ({eH.V0ID}) is invalid.");
                    eH.V0ID = -1;
                    didSomething = true;
                }

                if (!edMesh.VertexPool.IsValid(eH.V1ID))
                {
                    Debug.LogError($"Edge ({eID})'s V1 ({eH.V1ID}) is invalid.");
                    eH.V1ID = -1;
                    didSomething = true;
                }

                if (!edMesh.LoopPool.IsValid(eH.LoopID) && eH.LoopID != -1)
                {
                    Debug.LogError($"Edge ({eID})'s Loop ({eH.LoopID}) is invalid.");
                    eH.LoopID = -1;
                    didSomething = true;
                }

                if (!edMesh.EdgePool.IsValid(edMesh.EdgePool.GetV0DLNextEdgeID(eID)) &&
                    edMesh.EdgePool.GetV0DLNextEdgeID(eID) != -1)
                {
                    Debug.LogError($"Edge ({eID})'s V0DLNextEdge ({edMesh.EdgePool.GetV0DLNextEdgeID(eID)}) is invalid.");
                    edMesh.EdgePool.SetV0DLNextEdgeID(eID, -1);
                    didSomething = true;
                }

                if (!edMesh.EdgePool.IsValid(edMesh.EdgePool.GetV0DLPrevEdgeID(eID)) &&
                    edMesh.EdgePool.GetV0DLPrevEdgeID(eID) != -1)
                {
                    Debug.LogError($"Edge ({eID})'s V0DLPrevEdgeID ({edMesh.EdgePool.GetV0DLPrevEdgeID(eID)}) is invalid.");
                    edMesh.EdgePool.SetV0DLPrevEdgeID(eID, -1);
                    didSomething = true;
                }

                if (!edMesh.EdgePool.IsValid(edMesh.EdgePool.GetV1DLNextEdgeID(eID)) &&
                    edMesh.EdgePool.GetV1DLNextEdgeID(eID) != -1)
                {
                    Debug.LogError($"Edge ({eID})'s V1DLNextEdge ({edMesh.EdgePool.GetV1DLNextEdgeID(eID)}) is invalid.");
                    edMesh.EdgePool.SetV1DLNextEdgeID(eID, -1);
                    didSomething = true;
                }

                if (!edMesh.EdgePool.IsValid(edMesh.EdgePool.GetV1DLPrevEdgeID(eID)) &&
                    edMesh.EdgePool.GetV1DLPrevEdgeID(eID) != -1)
                {
                    Debug.LogError($"Edge ({eID})'s V1DLPrevEdgeID ({edMesh.EdgePool.GetV1DLPrevEdgeID(eID)}) is invalid.");
                    edMesh.EdgePool.SetV1DLPrevEdgeID(eID, -1);
                    didSomething = true;
                }

                if (eH.V0ID == -1 || eH.V1ID == -1)
                {
                    Debug.LogError($"Kill Edge ({eID})");
                    edMesh.EdgePool.Kill(eID);
                    didSomething = true;
                }
            }

            foreach(var id in new LoopIter(edMesh))
            {
                var lopH = new EdLoopHelper(edMesh, id);

                if (!edMesh.VertexPool.IsValid(lopH.VertexID))
                {
                    Debug.LogError($"Loop ({id})'s Vertex ({lopH.VertexID}) is invalid.");
                    lopH.VertexID = -1;
                    didSomething = true;
                }

                if (!edMesh.EdgePool.IsValid(lopH.EdgeID))
                {
                    Debug.LogError($"Loop ({id})'s Edge ({lopH.EdgeID}) is invalid.");
                    lopH.EdgeID = -1;
                    didSomething = true;
                }

                if(lopH.FaceID != -1)
                {
                    if (!edMesh.FacePool.IsValid(lopH.FaceID))
                    {
                        Debug.LogError($"Loop ({id})'s Face ({lopH.FaceID}) is invalid.");
                        lopH.FaceID = -1;
                        didSomething = true;
                    }
                    else
                    {
                        // Walks the face's next ring from its entry loop to confirm the loop
                        // really belongs to it. A loop claiming a face that does not contain it
                        // gets FaceID -1 and is then killed below in the same pass.
                        int entry = edMesh.FacePool.GetEntryLoopID(lopH.FaceID);
                        int curLoop = entry;
                        bool inFace = false;

                        do
                        {
                            if(curLoop != -1 && curLoop == id)
                            {
                                inFace = true;
                                break;
                            }

                            curLoop = edMesh.LoopPool.GetLoopNextID(curLoop);

                        } while (curLoop != entry);

                        if(!inFace)
                        {
                            Debug.LogError($"Loop ({id}) is not in Face ({lopH.FaceID}).");
                            lopH.FaceID = -1;
                            didSomething = true;
                        }
                    }
                }

                if (!edMesh.FaceHolePool.IsValid(lopH.FaceHoleID) && lopH.FaceHoleID != -1)
                {
                    Debug.LogError($"Loop ({id})'s FaceHole ({lopH.FaceHoleID}) is invalid.");
                    lopH.FaceHoleID = -1;
                    didSomething = true;
                }

                if (!edMesh.LoopPool.IsValid(lopH.LoopNextID) && lopH.LoopNextID != -1)
                {
                    Debug.LogError($"Loop ({id})'s LoopNextID ({lopH.LoopNextID}) is invalid.");
                    lopH.LoopNextID = -1;
                    didSomething = true;
                }

                if (!edMesh.LoopPool.IsValid(lopH.LoopPrevID) && lopH.LoopPrevID != -1)
                {
                    Debug.LogError($"Loop ({id})'s LoopPrevID ({lopH.LoopPrevID}) is invalid.");
                    lopH.LoopPrevID = -1;
                    didSomething = true;
                }

                if (!edMesh.LoopPool.IsValid(lopH.RadialPrevID) && lopH.RadialPrevID != -1)
                {
                    Debug.LogError($"Loop ({id})'s RadialPrevID ({lopH.RadialPrevID}) is invalid.");
                    lopH.RadialPrevID = -1;
                    didSomething = true;
                }

                if (!edMesh.LoopPool.IsValid(lopH.RadialNextID) && lopH.RadialNextID != -1)
                {
                    Debug.LogError($"Loop ({id})'s RadialNextID ({lopH.RadialNextID}) is invalid.");
                    lopH.RadialNextID = -1;
                    didSomething = true;
                }

                if(lopH.FaceID == -1 || lopH.LoopNextID == -1 || lopH.LoopPrevID == -1)
                {
                    Debug.LogError($"Kill Loop ({id})");
                    edMesh.LoopPool.Kill(id);
                    didSomething = true;
                }
            }

            foreach(var id in new FaceIter(edMesh))
            {
                var fH = new EdFaceHelper(edMesh, id);

                if (!edMesh.LoopPool.IsValid(fH.EntryLoopID))
                {
                    Debug.LogError($"Face ({id})'s EntryLoopID ({fH.EntryLoopID}) is invalid.");
                    fH.EntryLoopID = -1;
                    didSomething = true;
                }

                if (!edMesh.FaceHolePool.IsValid(fH.EntryHoleID) && fH.EntryHoleID != -1)
                {
                    Debug.LogError($"Face ({id})'s EntryHoleID ({fH.EntryHoleID}) is invalid.");
                    fH.EntryHoleID = -1;
                    didSomething = true;
                }

                // On an unwrapped face every loop needs a valid UV; a single missing UV clears
                // that loop's UV and turns off the whole face's unwrap flag.
                if (fH.IsUnwrapped)
                {
                    foreach (var lopID in new FaceLoopIter(edMesh, id, false))
                    {
                        var lH = new EdLoopHelper(edMesh, lopID);
                        if (!edMesh.UVPool.IsValid(lH.UVID))
                        {
                            Debug.LogError($"Loop ({lopID})'s UV ({lH.UVID}) is invalid.");
                            lH.UVID = -1;
                            edMesh.FacePool.SetUnwrapFlag(lH.FaceID, false);
                            didSomething = true;
                        }
                    }
                }

                if (fH.EntryLoopID == -1)
                {
                    Debug.LogError($"Kill Face ({id})");
                    edMesh.FacePool.Kill(id);
                    didSomething = true;
                }
            }

            foreach(var id in new UVIter(edMesh))
            {
                var uvH = new EdUVHelper(edMesh, id);

                if (!edMesh.VertexPool.IsValid(uvH.VertexID))
                {
                    Debug.LogError($"UV ({id})'s VertexID ({uvH.VertexID}) is invalid.");
                    uvH.VertexID = -1;
                    edMesh.UVPool.Kill(id);
                    didSomething = true;
                }
            }

            if (!didSomething)
            {
                break;
            }

            needIgnoreEdge = false;
        }

        if (!needIgnoreEdge)
        {
            edMesh.BuildVersion.RefreshVersion(EdBuildHint.All);
        }
        else
        {
            Debug.Log($"EdMesh is valid");
        }

        return needIgnoreEdge;
    }

    /// <summary>
    /// Split by face normal.
    /// </summary>
    /// <param name="FaceIDs">faces that want to be classify</param>
    /// <param name="normalAngle">threshold normal angle</param>
    /// <param name="smoothingGroup">smoothing group faces</param>
    /// <param name="notSmoothingFaces">adjacent faces, but not smoothing in a group faces</param>
    public static void SplitByFaceNormal(EdMesh edMesh, IEnumerable<int> FaceIDs, float normalAngle,
        ref List<List<int>> smoothingGroup, ref List<HashSet<int>> notSmoothingFaces)
    {
        // Flood-fills the given faces into groups. Each round takes any remaining face (HashSet
        // order), then adds, breadth first, edge-adjacent faces whose normal is within normalAngle
        // degrees of the face they were reached from. Because the test is against that neighbour
        // rather than the seed, gradual curves chain together: with a 10° limit, faces at 0°, 8°
        // and 16° form one group. Faces outside FaceIDs never join a group but can be listed as
        // non-smooth neighbours. Every grouped face gets smoothing group 0.
        var notConsideredFaces = new HashSet<int>(FaceIDs);
        // Caps the number of rounds; each round removes at least its seed from the set.
        for (int _ = 0; _ < 10000000; _++)
        {
            if (notConsideredFaces.Count <= 0)
            {
                break;
            }

            // pick first element to evaulate
            int faceID = notConsideredFaces.First();
            notConsideredFaces.Remove(faceID);
            edMesh.FacePool.SetSmoothingGroup(faceID, 0);

            List<int /* face ID */> group = new List<int>();
            HashSet<int /* face ID */> notSmoothFaceGroup = new HashSet<int>();

            Queue<int /* faceID */> path = new Queue<int>();
            path.Enqueue(faceID);

            // Caps the faces visited per group. Faces still queued when the cap is hit have
            // already left notConsideredFaces, so they end up in no group.
            for (int __ = 0; __ < EdLimitForDebug.SplitByFaceNormalGroupLimit; __++)
            {
                if (path.Count <= 0)
                {
                    break;
                }

                faceID = path.Dequeue();
                group.Add(faceID);
                if (notSmoothingFaces != null)
                {
                    // A face first recorded as a non-smooth neighbour can still join this group
                    // through another path; removing it here keeps the group's own faces out of
                    // its non-smooth set.
                    notSmoothFaceGroup.Remove(faceID);
                }

                EdFaceHelper faceHelper = new EdFaceHelper(edMesh, faceID);
                var normal = faceHelper.Plane.Normal;
                faceHelper.SmoothingGroup = 0;

                HashSet<int> edgeAdjacentFaceIDs;
                faceHelper.GatherAllEdgesAdjacentFaceIDs(out edgeAdjacentFaceIDs);
                foreach (int id in edgeAdjacentFaceIDs)
                {
                    var otherFace = new EdFaceHelper(edMesh, id);
                    if (Vector3.Angle(otherFace.Plane.Normal, normal) <= normalAngle)
                    {
                        // Only unassigned faces are queued, which both prevents revisits and keeps
                        // faces outside FaceIDs out of the group.
                        if (notConsideredFaces.Contains(id))
                        {
                            path.Enqueue(id);
                            notConsideredFaces.Remove(id);
                            edMesh.FacePool.SetSmoothingGroup(id, 0);
                        }
                    }
                    else if (notSmoothingFaces != null)
                    {
                        if (!group.Contains(id))
                        {
                            notSmoothFaceGroup.Add(id);
                        }
                    }
                }
            }

            if (group.Count >= 1)
            {
                smoothingGroup.Add(group);
                if (notSmoothingFaces != null)
                {
                    notSmoothingFaces.Add(notSmoothFaceGroup);
                }
            }
        }
    }

    /// <summary>
    /// Groups the given faces by their UV island ID on uvChannel and leaves out faces whose island
    /// is -1. Each inner array keeps the input order of its faces, while the order of the islands
    /// follows the dictionary's enumeration. Example: faces 3, 5 and 8 with islands 1, -1 and 1
    /// give one array {3, 8}.
    /// </summary>
    public static int[][] UVIslandizeFaces(EdMesh edMesh, IEnumerable<int> inSelectedFaceIDs, int uvChannel)
    {
        var islandized = new Dictionary<int, List<int>>();
        foreach (int fID in inSelectedFaceIDs)
        {
            EdFaceHelper faceHelper = new EdFaceHelper(edMesh, fID);

            if (faceHelper.GetUVIslandID(uvChannel) != -1)
            {
                if (!islandized.ContainsKey(faceHelper.GetUVIslandID(uvChannel)))
                {
                    islandized.Add(faceHelper.GetUVIslandID(uvChannel), new List<int>());
                }
                islandized[faceHelper.GetUVIslandID(uvChannel)].Add(fID);
            }
        }

        var outIslandFaces = new int[islandized.Count][];
        int index = 0;
        foreach (var v in islandized)
        {
            outIslandFaces[index] = v.Value.ToArray();
            index++;
        }

        return outIslandFaces;
    }


    /// <summary>
    /// Compute Circum center point, radius of circum center point
    /// </summary>
    /// <param name="v0">point0 of Triangle</param>
    /// <param name="v1">point1 of Triangle</param>
    /// <param name="v2">point2 of Triangle</param>
    /// <param name="out_radius">radius of circum center</param>
    /// <param name="out_center">circum center point</param>
    public static bool ComputeCircumCircleRadiusAndCenter(Vector2 v0, Vector2 v1, Vector2 v2, out float out_radius, out Vector2 out_center)
    {
        // c0 + c1 is the squared length of edge v0v1, and likewise cyclically, while the sum of
        // pairwise products equals four times the squared triangle area. The radius is therefore
        // abc / (4·area), and the center weights each vertex by its corner dot times the opposite
        // squared edge. Example: (0,0), (2,0), (0,2) give c = 0, 4, 4 and a sum of 16, so radius
        // √2 and center (1,1). Collinear or repeated points make the sum zero and return false.
        float c0 = Vector2.Dot(v2 - v0, v1 - v0);
        float c1 = Vector2.Dot(v2 - v1, v0 - v1);
        float c2 = Vector2.Dot(v0 - v2, v1 - v2);
        float c1_mul_c2 = c1 * c2;
        float c2_mul_c0 = c2 * c0;
        float c0_mul_c1 = c0 * c1;
        float sum_of_mul = c1_mul_c2 + c2_mul_c0 + c0_mul_c1;
        // float.Epsilon is the smallest positive float, so only an exact or denormal zero is
        // rejected; nearly collinear points still pass and yield a very large radius.
        if (Mathf.Abs(sum_of_mul) < float.Epsilon)
        {
            out_radius = 0;
            out_center = new Vector2();
            return false;
        }

        out_radius = Mathf.Sqrt((c0 + c1) * (c1 + c2) * (c2 + c0) / sum_of_mul) * 0.5f;
        out_center = (v0 * (c2_mul_c0 + c0_mul_c1) + v1 * (c0_mul_c1 + c1_mul_c2)
                      + v2 * (c1_mul_c2 + c2_mul_c0)) / (2 * sum_of_mul);
        return true;
    }  

    /// <summary>
    /// compute angle to radian (0 to 2PI range), from can be any vector at circle center
    /// </summary>
    public static float ComputeAngleOnDisc(Vector2 dir, Vector2 from)
    {
        // Both vectors are expected to be unit length, since Acos of their dot is taken as the
        // angle and spans only 0 to π. Line2D through the origin along -from splits the plane, and
        // a dir on its negative side is mirrored to 2π minus that angle, which covers the full
        // turn from 0 to 2π.
        var angle = Mathf.Acos(Vector2.Dot(from, dir));

        var dividingLine = new Line2D(Vector2.zero, -from);
        if (dividingLine.CalcDistance(dir) < 0)
        {
            // udpate radian angle
            angle = Mathf.PI * 2 - angle;
        }
        return angle;
    }

    public static float SquaredDistanceToPoint(Vector2 p0, Vector2 p1, Vector2 point)
    {
        // Computes the squared distance from point to the segment p0–p1, using the dot of the two
        // offsets to locate the projection. A projection at or before p0 uses the distance to p0,
        // one at or past p1 uses the distance to p1, and otherwise Pythagoras removes the
        // along-segment part. Example: p0 (0,0), p1 (4,0), point (1,3) give dot 4 and squared
        // length 16, so 10 - 16/16 = 9. A zero-length segment gives dot 0 and takes the first
        // branch, so there is no division by zero.
        Vector2 p0p1 = p1 - p0;
        Vector2 p0point = point - p0;
        float p0point_dot_p0p1 = Vector2.Dot(p0p1, p0point);
        if (p0point_dot_p0p1 <= 0)
        {
            return Vector2.Dot(p0point, p0point);
        }

        float magnitude_p0p1 = Vector2.Dot(p0p1, p0p1);
        if (p0point_dot_p0p1 >= magnitude_p0p1)
        {
            return Vector2.Dot(point - p1, point - p1);
        }

        return Vector2.Dot(p0point, p0point) - p0point_dot_p0p1 * p0point_dot_p0p1 / magnitude_p0p1;
    }

    public static bool CreateArc(
        Vector2 second, Vector2 first, Vector2 third,
        int segment_count, out List<Vector2> outPoints, out Vector2 circum_circle_center)
    {
        // compute radius, center of circum circle from three points.
        float radius = 0;
        // Fits a circle through the three points and returns segment_count + 1 points on the arc
        // between first and second that passes through third, ordered from second back to first by
        // the final Reverse. Fails with null points when the sum in
        // ComputeCircumCircleRadiusAndCenter is zero.
        if (!ComputeCircumCircleRadiusAndCenter(first, second, third, out radius, out circum_circle_center))
        {
            outPoints = null;
            return false;
        }

        // compute startAngle as anti-clock wised
        var startAngle = ComputeAngleOnDisc((first - circum_circle_center).normalized, Vector3.right);
        // arcAngle is the signed turn from first to second, between -2π and 2π. The second entry
        // reaches the same endpoint the other way round the circle: arcAngle - 2π when arcAngle is
        // positive, and arcAngle + 2π otherwise. Example: arcAngle π/2 gives candidates π/2 and
        // -3π/2.
        var arcAngle = ComputeAngleOnDisc((second - circum_circle_center).normalized, Vector3.right) - startAngle;
        // there are toTheRight and toTheLeft
        var diffAngles = new float[]
        {
                arcAngle,
                arcAngle > 0.0f ? -(Mathf.PI * 2 - arcAngle) : -(-Mathf.PI * 2 - arcAngle),
        };

        // Each direction is sampled coarsely with 4 segments. The direction whose polyline comes
        // nearest to third is chosen, with the closing chord from the last point back to the first
        // included in the test. Because the comparison is strict, the first direction is kept on
        // equal distances.
        var candidates = new List<Vector2>[2];
        var minSd = 30_000_000_000.0f;
        var selected = 0;
        for (int i = 0; i < 2; ++i)
        {
            CreatePointsOnArc(radius, circum_circle_center, startAngle, diffAngles[i], 4, out candidates[i]);
            for (int j = candidates[i].Count, k = 0; k < j; ++k)
            {
                var p0 = candidates[i][k];
                var p1 = candidates[i][(k + 1) % j];

                var sd = Mathf.Abs(SquaredDistanceToPoint(p0, p1, third));
                if (sd < minSd)
                {
                    selected = i;
                    minSd = sd;
                }
            }
        }




        // The chosen direction is resampled at the requested density.
        CreatePointsOnArc(radius, circum_circle_center, startAngle, diffAngles[selected], segment_count, out outPoints);
        outPoints.Reverse();

        return true;
    }
}
}
