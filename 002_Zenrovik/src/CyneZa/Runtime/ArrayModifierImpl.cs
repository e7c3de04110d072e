/*
 * Builds array copies of an EdMesh into an output mesh that starts as a clone of the input, so the
 * original geometry stays as the first instance. LinearArray and RadialArray share one copying
 * pass. For each extra instance they walk every input vertex, reach its edges through the disk
 * cycle and its faces through each edge, and recreate wire edges, faces and UVs at transformed
 * positions. Per-instance maps and sets let each input vertex, UV, edge and face produce at most
 * one copy per instance. They are cleared between instances, so instances never share elements.
 * The offset helpers compute one translation, and for radial also one rotation, per extra
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    internal class ArrayModifierImpl
    {
        /// <summary>
        /// Appends one translated copy of inEdMesh to outEdMesh for each value from
        /// CalculateLinearOffset, moving it along the normalized direction. It then refreshes loop
        /// positions and UVs and invalidates the cache. A given outEdMesh is reused, otherwise a
        /// new instance is created; either way Clone fills it before any copy is added.
        /// </summary>
        public static EdMesh LinearArray(EdMesh inEdMesh, EdMesh outEdMesh, LinearArrayModifier.Properties properties)
        {
            if (outEdMesh == null)
            {
                outEdMesh = ScriptableObject.CreateInstance<EdMesh>();
            }
            inEdMesh.Clone(outEdMesh, false);
            outEdMesh.DisableBoneWeights();

            // Normalizing means properties.direction only sets the heading and the distance comes
            // entirely from lengthList; a zero direction normalizes to zero, so every copy lands
            // on the original.
            var normalizeDir = properties.direction.normalized;
            var lengthList = CalculateLinearOffset(properties);

            // Planning to dispose after refactoring
            var newVertexIDMap = new Dictionary<int, int>();
            var newUVIDMap = new Dictionary<int, int>();
            var idPair = new Dictionary<int, (List<int> vertexIDs, List<int> uvIDs)>();
            var createdEdgeIDMap = new HashSet<int>();
            var createdFaceIDMap = new HashSet<int>();

            foreach (var length in lengthList)
            {
                // Clearing per instance is what separates the instances: without it
                // GetOrCreateVertex would hand back vertices made for the previous instance, and
                // later instances would reuse them instead of getting their own.
                newVertexIDMap.Clear();
                newUVIDMap.Clear();
                idPair.Clear();
                createdEdgeIDMap.Clear();
                createdFaceIDMap.Clear();
                foreach (var vertexID in new VertexIter(inEdMesh))
                {
                    EdVertexHelper vertex = new EdVertexHelper(inEdMesh, vertexID);
                    // Check floating Vertex
                    if (vertex.EdgeID == -1)
                    {
                        // A vertex with no edge can't be reached through the edge walk below, so
                        // it is copied here directly; it is not put in newVertexIDMap because no
                        // edge will ask for it.
                        outEdMesh.CreateVertex(vertex.Pos + normalizeDir * length);
                    }
                    foreach (var edgeID in new DiskEdgeIter(inEdMesh, vertexID))
                    {
                        var edge = new EdEdgeHelper(inEdMesh, edgeID);
                        // An edge is reached once from each of its endpoints; HashSet.Add returns
                        // false on the second visit, so each edge and its faces are handled once
                        // per instance.
                        if (createdEdgeIDMap.Add(edgeID))
                        {
                            var radFaceIter = new RadialFaceIter(inEdMesh, edgeID);
                            // Check if its an Edgeloop 
                            if (radFaceIter.Count() == 0)
                            {
                                // With no faces around it this is a wire edge, so only its
                                // endpoints and the edge are recreated; keying GetOrCreateVertex
                                // by the input vertex ID lets wire edges sharing an endpoint share
                                // the new vertex too.
                                var v0ID = EdMeshUtility.GetOrCreateVertex(inEdMesh, outEdMesh, newVertexIDMap, edge.V0ID, inEdMesh.VertexPool.GetPos(edge.V0ID) + normalizeDir * length);
                                var v1ID = EdMeshUtility.GetOrCreateVertex(inEdMesh, outEdMesh, newVertexIDMap, edge.V1ID, inEdMesh.VertexPool.GetPos(edge.V1ID) + normalizeDir * length);
                                outEdMesh.CreateEdge(v0ID, v1ID, -1, out _);
                            }
                            else
                            {
                                foreach (var faceID in radFaceIter)
                                {
                                    // A face is reached once for each of its edges (four times for
                                    // a quad), so this set lets only the first visit build it.
                                    if (!createdFaceIDMap.Contains(faceID))
                                    {
                                        createdFaceIDMap.Add(faceID);
                                        EdFaceHelper faceHelper = new EdFaceHelper(inEdMesh, faceID);
                                        var newLoopVertID = new List<int>();
                                        var newLoopUVID = new List<int>();
                                        // Walking the loops in order keeps the source face's
                                        // corner order in newLoopVertID and newLoopUVID, which
                                        // stay parallel because both are filled per loop.
                                        foreach (var loopID in new FaceLoopIter(inEdMesh, faceID, false))
                                        {
                                            EdLoopHelper loopHelper = new EdLoopHelper(inEdMesh, loopID);

                                            // Create new Vertex
                                            var newVertexID = EdMeshUtility.GetOrCreateVertex(inEdMesh, outEdMesh, newVertexIDMap, loopHelper.VertexID, inEdMesh.VertexPool.GetPos(loopHelper.VertexID) + normalizeDir * length);
                                            newLoopVertID.Add(newVertexID);

                                            // Create new UV
                                            if (faceHelper.IsUnwrapped)
                                            {
                                                // UVs are keyed by input UV ID, so corners that
                                                // shared a UV in the source share one new UV within
                                                // this instance, and split UVs stay split.
                                                if (!newUVIDMap.TryGetValue(loopHelper.UVID, out var newUVID))
                                                {
                                                    newUVID = outEdMesh.CreateUV(inEdMesh.UVPool.GetUV(loopHelper.UVID), -1);
                                                    newUVIDMap.Add(loopHelper.UVID, newUVID);
                                                }
                                                newLoopUVID.Add(newUVID);

                                                // Accumulate UV to VertexID
                                                var uv = new EdUVHelper(outEdMesh, newUVID);
                                                // Links the new UV to the vertex of the corner it
                                                // was just used for.
                                                uv.VertexID = newVertexID;
                                            }
                                        }

                                        // Create new Face
                                        var newFaceID = outEdMesh.CreateFace(newLoopVertID.ToArray(), newLoopUVID.Count > 0 ? newLoopUVID.ToArray() : null);
                                        // A face that is not unwrapped leaves newLoopUVID empty
                                        // and is created with null UVs; InheritFace then takes the
                                        // copy's face data from the source face.
                                        var newFaceHelper = new EdFaceHelper(outEdMesh, newFaceID);
                                        newFaceHelper.InheritFace(faceHelper);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs once after all instances rather than per face, refreshing loop positions and
            // UVs for everything added, and then the mesh cache is invalidated.
            outEdMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
            outEdMesh.InvalidateCache();

            return outEdMesh;
        }

        /// <summary>
        /// Same pass as LinearArray, but each extra instance is rotated about the chosen axis and
        /// translated onto a circle, using the per-instance offset and rotation from
        /// CalculateRadialOffset.
        /// </summary>
        public static EdMesh RadialArray(EdMesh inEdMesh, EdMesh outEdMesh, RadialArrayModifier.Properties properties)
        {
            if (outEdMesh == null)
            {
                outEdMesh = ScriptableObject.CreateInstance<EdMesh>();
            }
            inEdMesh.Clone(outEdMesh, false);
            outEdMesh.DisableBoneWeights();

            CalculateRadialOffset(properties, out var offsets, out var rotations);

            // Planning to dispose after refactoring
            var newVertexIDMap = new Dictionary<int, int>();
            var newUVIDMap = new Dictionary<int, int>();
            var idPair = new Dictionary<int, (List<int> vertexIDs, List<int> uvIDs)>();
            var createdEdgeIDMap = new HashSet<int>();
            var createdFaceIDMap = new HashSet<int>();

            for (int i = 0; i < offsets.Count; i++)
            {
                // Despite its name this is the full translation for instance i, not a unit
                // direction, and it is added unscaled after rotating.
                var normalizeDir = offsets[i];
                // Rotation constraints
                var rot = rotations[i];
                // With rotationConstraints set, copies keep the source orientation and only move
                // to their places on the circle.
                rot = properties.rotationConstraints ? Quaternion.identity : rot;

                newVertexIDMap.Clear();
                newUVIDMap.Clear();
                idPair.Clear();
                createdEdgeIDMap.Clear();
                createdFaceIDMap.Clear();
                foreach (var vertexID in new VertexIter(inEdMesh))
                {
                    EdVertexHelper vertex = new EdVertexHelper(inEdMesh, vertexID);
                    // Check floating Vertex
                    if (vertex.EdgeID == -1)
                    {
                        // Floating vertices get the same rotate-then-shift transform as every
                        // other vertex below, so they stay in step with the rest of the instance.
                        outEdMesh.CreateVertex(rot * vertex.Pos + normalizeDir);
                    }

                    foreach (var edgeID in new DiskEdgeIter(inEdMesh, vertexID))
                    {
                        var edge = new EdEdgeHelper(inEdMesh, edgeID);
                        if (createdEdgeIDMap.Add(edgeID))
                        {
                            var radFaceIter = new RadialFaceIter(inEdMesh, edgeID);
                            // Check if its an Edgeloop 
                            if (radFaceIter.Count() == 0)
                            {
                                var v0ID = EdMeshUtility.GetOrCreateVertex(inEdMesh, outEdMesh, newVertexIDMap, edge.V0ID, rot * inEdMesh.VertexPool.GetPos(edge.V0ID) + normalizeDir);
                                var v1ID = EdMeshUtility.GetOrCreateVertex(inEdMesh, outEdMesh, newVertexIDMap, edge.V1ID, rot * inEdMesh.VertexPool.GetPos(edge.V1ID) + normalizeDir);
                                outEdMesh.CreateEdge(v0ID, v1ID, -1, out _);
                            }
                            else
                            {
                                foreach (var faceID in radFaceIter)
                                {
                                    if (!createdFaceIDMap.Contains(faceID))
                                    {
                                        createdFaceIDMap.Add(faceID);
                                        EdFaceHelper faceHelper = new EdFaceHelper(inEdMesh, faceID);
                                        var newLoopVertID = new List<int>();
                                        var newLoopUVID = new List<int>();
                                        foreach (var loopID in new FaceLoopIter(inEdMesh, faceID, false))
                                        {
                                            EdLoopHelper loopHelper = new EdLoopHelper(inEdMesh, loopID);

                                            // Create new Vertex
                                            var newVertexID = EdMeshUtility.GetOrCreateVertex(inEdMesh, outEdMesh, newVertexIDMap, loopHelper.VertexID, rot * inEdMesh.VertexPool.GetPos(loopHelper.VertexID) + normalizeDir);
                                            newLoopVertID.Add(newVertexID);

                                            // Create new UV
                                            if (faceHelper.IsUnwrapped)
                                            {
                                                if (!newUVIDMap.TryGetValue(loopHelper.UVID, out var newUVID))
                                                {
                                                    newUVID = outEdMesh.CreateUV(inEdMesh.UVPool.GetUV(loopHelper.UVID), -1);
                                                    newUVIDMap.Add(loopHelper.UVID, newUVID);
                                                }
                                                newLoopUVID.Add(newUVID);

                                                // Accumulate UV to VertexID
                                                var uv = new EdUVHelper(outEdMesh, newUVID);
                                                uv.VertexID = newVertexID;
                                            }
                                        }

                                        // Create new Face
                                        var newFaceID = outEdMesh.CreateFace(newLoopVertID.ToArray(), newLoopUVID.Count > 0 ? newLoopUVID.ToArray() : null);
                                        var newFaceHelper = new EdFaceHelper(outEdMesh, newFaceID);
                                        newFaceHelper.InheritFace(faceHelper);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            outEdMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
            outEdMesh.InvalidateCache();
            return outEdMesh;
        }

        /// <summary>
        /// Returns the distance of each extra instance from the original, for instances 1 to
        /// batchCount-1. In Interval mode length is the step; otherwise it is the total span split
        /// into batchCount-1 steps. Example: batchCount 4 and length 3 give 3, 6, 9 in Interval
        /// mode and 1, 2, 3 otherwise. With batchCount 2, the single copy lands at the full length
        /// in both modes.
        /// </summary>
        private static List<float> CalculateLinearOffset(LinearArrayModifier.Properties properties)
        {
            var length = properties.lengthType == LengthType.Interval ? properties.length : properties.length / (properties.batchCount - 1);
            var lengthList = new List<float>();
            for (int i = 1; i < properties.batchCount; i++)
            {
                lengthList.Add(i * length);
            }
            return lengthList;
        }

        /// <summary>
        /// Circular offset vector for each degree based on base axis
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        private static void CalculateRadialOffset(RadialArrayModifier.Properties properties, out List<Vector3> offsets, out List<Quaternion> rotations)
        {
            // In Interval mode angle is the step between instances; otherwise the total sweep is
            // divided by batchCount, not batchCount-1. So a 360 sweep with batchCount 4 gives 90
            // degree steps and copies at 90, 180 and 270, with none landing on the original at
            // 360. flip reverses the turning direction.
            var angle = properties.lengthType == LengthType.Interval ? properties.angle : properties.angle / properties.batchCount;
            angle = properties.flip ? angle * -1 : angle;
            // Each axis is paired with a perpendicular up vector; scaled by properties.offset it
            // becomes the arm from the rotation center to the mesh origin.
            var up = Vector3.zero;
            var axis = Vector3.zero;
            switch (properties.rotateAxis)
            {
                case RadialArrayModifier.ERotateAxis.X:
                    axis = Vector3.right;
                    up = Vector3.up;
                    break;
                case RadialArrayModifier.ERotateAxis.Y:
                    axis = Vector3.up;
                    up = Vector3.forward;
                    break;
                case RadialArrayModifier.ERotateAxis.Z:
                    axis = Vector3.forward;
                    up = Vector3.right;
                    break;
            }
            up *= properties.offset;

            offsets = new List<Vector3>();
            rotations = new List<Quaternion>();
            for (int i = 1; i < properties.batchCount; i++)
            {
                // A vertex maps to rot*p + (rot*up - up), which equals rot*(p + up) - up, a
                // rotation about the point -up. Example: Y axis, offset 2, 90 degrees. up is
                // (0,0,2) and rotates to (2,0,0), so the offset is (2,0,-2) and the mesh origin
                // moves to a point 2 units from the center (0,0,-2).
                RotateVectorByDegree(up, axis, angle * i, out var rotated, out var rot);
                offsets.Add(rotated - up);
                rotations.Add(rot);
            }
        }

        /// <summary>
        /// Rotate vector by degree
        /// </summary>
        /// <param name="vector">target vecter</param>
        /// <param name="axis">rotation axis</param>
        /// <param name="degrees">rotate degrees</param>
        /// <param name="rotatedVector">rotated vector result</param>
        private static void RotateVectorByDegree(Vector3 vector, Vector3 axis, float degrees, out Vector3 rotatedVector,
            out Quaternion rotation)
        {
            // Quaternion.AngleAxis takes degrees, so the angles from properties are used as
            // degrees without conversion.
            rotation = Quaternion.AngleAxis(degrees, axis);
            rotatedVector = rotation * vector;
        }
    }
}
