/*
 * Builds a thickened shell from an input mesh into a cached output mesh. Each input vertex gets an
 * inner copy pushed against its vertex normal and an outer copy pushed along it, every face is
 * duplicated on both sides, and border edges are bridged by strips of quads. When the topology has
 * changed, the output is rebuilt and a per-vertex table of created IDs is saved in the cache.
 * Otherwise that table is reused and only positions are recomputed, which depends on an earlier
 * rebuild with the same input vertex layout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ShellImpl
    {
        /// <summary>
        /// Writes into shellCache.edMesh and returns it; the inner and outer amounts are stored in
        /// the cache on every call.
        /// </summary>
        internal static EdMesh Shell(EdMesh inEdMesh, ShellModifierCache shellCache, bool bTopologyChanged, float outerAmount, float innerAmount, int segments)
        {
            EdMesh outEdMesh = null;
            ShellVertex[] shellVertices = null;
            Debug.Assert(shellCache?.edMesh != null);
            if (shellCache?.edMesh != null)
            {
                outEdMesh = shellCache.edMesh;
                shellVertices = shellCache.shellVertices;
                shellCache.innerAmount = innerAmount;
                shellCache.outerAmount = outerAmount;
            }
            // With zero segments, or with no alive vertices or faces, the output is a plain clone
            // of the input with bone weights disabled.
            if (segments == 0 || inEdMesh.VertexPool.GetAliveElemCount() == 0 || inEdMesh.FacePool.GetAliveElemCount() == 0)
            {
                inEdMesh.Clone(outEdMesh, false);
                outEdMesh.DisableBoneWeights();
                return outEdMesh;
            }

            // Negative segment counts are treated as one.
            if (segments <= 0)
            {
                segments = 1;
            }

            if (bTopologyChanged)
            {
                // Indexed by input vertex ID and sized to the pool capacity, so dead slots keep
                // default entries.
                shellVertices = new ShellVertex[inEdMesh.VertexPool.Positions.Length];
                ShellUV[] shellUVs = new ShellUV[inEdMesh.UVPool.UVs.Length];
                outEdMesh.Empty();
                int totalBorderCount = 0;

                foreach (var v in new VertexIter(inEdMesh))
                {
                    var vertex = new EdVertexHelper(inEdMesh, v);
                    shellVertices[v].vertexID = v;
                    shellVertices[v].normal = vertex.GetVertexNormal();
                    if (vertex.IsBorder())
                        totalBorderCount++;
                }

                // Reserves two vertices per input slot plus segments - 1 interior vertices per
                // border vertex; for example, 10 slots, 4 border vertices and 3 segments reserve
                // 20 + 8 = 28.
                int outVertexCount = inEdMesh.VertexPool.Positions.Length * 2;
                outEdMesh.VertexPool.AllocHeap(outVertexCount + totalBorderCount * (segments - 1), true);
                int borderCount = 0;

                foreach (var v in new VertexIter(inEdMesh))
                {
                    var vertex = new EdVertexHelper(inEdMesh, v);
                    Vector3 vertexPos = vertex.Pos;
                    Vector3 outerPos = vertexPos + shellVertices[v].normal * outerAmount;
                    Vector3 innerPos = vertexPos - shellVertices[v].normal * innerAmount;
                    shellVertices[v].outerVertexID = outEdMesh.CreateVertex(outerPos);
                    shellVertices[v].innerVertexID = outEdMesh.CreateVertex(innerPos);
                    if (vertex.IsBorder())
                    {
                        // The border chain runs from the inner vertex at index 0 to the outer
                        // vertex at index segments, with evenly spaced new vertices between them.
                        // With 3 segments and an inner-to-outer distance of 0.3, the interior
                        // vertices sit 0.1 and 0.2 from the inner one.
                        shellVertices[v].borderVertexID = new int[segments + 1];
                        Vector3 step = (outerPos - innerPos) / segments;
                        shellVertices[v].borderVertexID[0] = shellVertices[v].innerVertexID;
                        for (int i = 1; i < segments; i++)
                        {
                            shellVertices[v].borderVertexID[i] = outEdMesh.CreateVertex(innerPos + step * i);
                        }

                        shellVertices[v].borderVertexID[segments] = shellVertices[v].outerVertexID;
                        borderCount++;
                    }
                }

                // Each UV attached to a vertex is duplicated for the inner side, the outer side
                // and each interior border vertex, all with the same coordinates, so the side
                // strips reuse the original texture position.
                foreach (var loopUV in new UVIter(inEdMesh))
                {
                    var uv = new EdUVHelper(inEdMesh, loopUV);
                    if (uv.VertexID != -1)
                    {
                        shellUVs[loopUV].uvID = loopUV;
                        shellUVs[loopUV].innerUVID = outEdMesh.CreateUV(uv.UV, -1);
                        shellUVs[loopUV].outerUVID = outEdMesh.CreateUV(uv.UV, -1);
                        outEdMesh.UVPool.SetVertexID(shellUVs[loopUV].innerUVID, shellVertices[uv.VertexID].innerVertexID);
                        outEdMesh.UVPool.SetVertexID(shellUVs[loopUV].outerUVID, shellVertices[uv.VertexID].outerVertexID);
                        if (shellVertices[uv.VertexID].borderVertexID != null)
                        {
                            shellUVs[loopUV].borderUVID = new int[shellVertices[uv.VertexID].borderVertexID.Length];
                            shellUVs[loopUV].borderUVID[0] = shellUVs[loopUV].innerUVID;
                            // Length - 1 equals segments, so only interior entries get new UVs;
                            // the two ends reuse the inner and outer UVs.
                            for (int i = 1; i < shellUVs[loopUV].borderUVID.Length - 1; i++)
                            {
                                shellUVs[loopUV].borderUVID[i] = outEdMesh.CreateUV(uv.UV, -1);
                                outEdMesh.UVPool.SetVertexID(shellUVs[loopUV].borderUVID[i], shellVertices[uv.VertexID].borderVertexID[i]);
                            }

                            shellUVs[loopUV].borderUVID[segments] = shellUVs[loopUV].outerUVID;
                        }
                    }
                }

                // Reused across faces to avoid per-face allocation, and cleared at the start of
                // each face.
                List<int> innerVertexs = new List<int>();
                List<int> outerVertexs = new List<int>();
                List<int> innerUVs = new List<int>();
                List<int> outerUVs = new List<int>();

                foreach (var f in new FaceIter(inEdMesh))
                {
                    innerVertexs.Clear();
                    outerVertexs.Clear();
                    innerUVs.Clear();
                    outerUVs.Clear();
                    var faceHelper = new EdFaceHelper(inEdMesh, f);
                    foreach (var v in new FaceVertexIter(inEdMesh, f))
                    {
                        innerVertexs.Add(shellVertices[v].innerVertexID);
                        outerVertexs.Add(shellVertices[v].outerVertexID);
                    }

                    if (faceHelper.IsUnwrapped)
                    {
                        foreach (var v in new FaceUVIter(inEdMesh, f))
                        {
                            innerUVs.Add(shellUVs[v].innerUVID);
                            outerUVs.Add(shellUVs[v].outerUVID);
                        }
                    }

                    // Reversing the inner ring flips its winding so the inner face points the
                    // opposite way to the outer one; the UVs are reversed with it so they stay
                    // paired with their vertices.
                    innerVertexs.Reverse();
                    innerUVs.Reverse();

                    // Faces that are not unwrapped pass null UVs.
                    var inFaceIndex = outEdMesh.CreateFace(innerVertexs.ToArray(), innerUVs.Count > 0 ? innerUVs.ToArray() : null);
                    var outFaceIndex = outEdMesh.CreateFace(outerVertexs.ToArray(), outerUVs.Count > 0 ? outerUVs.ToArray() : null);

                    var outInFace = new EdFaceHelper(outEdMesh, inFaceIndex);
                    var outOutFace = new EdFaceHelper(outEdMesh, outFaceIndex);

                    outInFace.InheritFace(faceHelper);
                    outOutFace.InheritFace(faceHelper);

                    // Each border edge of the face gets a strip of quads, built from the border
                    // chains of its two end vertices and, on unwrapped faces, from the UV chains
                    // of the previous loop and this loop.
                    foreach (var loop in new FaceLoopIter(inEdMesh, f))
                    {
                        var loopHelper = new EdLoopHelper(inEdMesh, loop);
                        var edgeHelper = new EdEdgeHelper(inEdMesh, loopHelper.EdgeID);
                        if (edgeHelper.IsBorder())
                        {
                            int[] borderUV0 = null;
                            int[] borderUV1 = null;
                            if (faceHelper.IsUnwrapped)
                            {
                                borderUV0 = shellUVs[loopHelper.GetPrevLoopUVID()].borderUVID;
                                borderUV1 = shellUVs[loopHelper.UVID].borderUVID;
                            }

                            CreateBorderFace(outEdMesh, segments, faceHelper,
                                shellVertices[edgeHelper.GetAnotherVID(loopHelper.VertexID)].borderVertexID,
                                shellVertices[loopHelper.VertexID].borderVertexID,
                                borderUV0,
                                borderUV1
                                );
                        }
                    }

                    // Holes are recreated on both the inner and outer faces from the inner and
                    // outer vertex rings. Border edges on a hole ring get strips too, with the
                    // chain arguments in the opposite order to the outer boundary and no UVs.
                    foreach (var holeInFace in new FaceHoleInFaceIter(inEdMesh, f))
                    {
                        List<int> aVertexIDs = new List<int>();
                        List<int> bVertexIDs = new List<int>();
                        foreach (var loop in new FaceHoleLoopIter(inEdMesh, holeInFace))
                        {
                            var loopHelper = new EdLoopHelper(inEdMesh, loop);
                            var edgeHelper = new EdEdgeHelper(inEdMesh, loopHelper.EdgeID);
                            aVertexIDs.Add(shellVertices[loopHelper.VertexID].innerVertexID);
                            bVertexIDs.Add(shellVertices[loopHelper.VertexID].outerVertexID);

                            if (edgeHelper.IsBorder())
                            {
                                CreateBorderFace(outEdMesh, segments, faceHelper,
                                    shellVertices[loopHelper.VertexID].borderVertexID,
                                    shellVertices[edgeHelper.GetAnotherVID(loopHelper.VertexID)].borderVertexID,
                                    null,
                                    null
                                    );
                            }
                        }

                        ReservedEdgeLoopIDs emptyReservedEdgeLoopIDs = new ReservedEdgeLoopIDs(new int[0], new int[0]);
                        outEdMesh.CreateFaceHole(aVertexIDs.ToArray(), null, -1, inFaceIndex, emptyReservedEdgeLoopIDs, out _, out _);
                        outEdMesh.CreateFaceHole(bVertexIDs.ToArray(), null, -1, outFaceIndex, emptyReservedEdgeLoopIDs, out _, out _);

                    }
                }

                // Saved so that later calls without a topology change can move the same output
                // vertices.
                shellCache.shellVertices = shellVertices;
            }
            else
            {
                // Reuse path: shellVertices and the output vertex IDs must come from an earlier
                // rebuild.
                Vector3[] inPositions = inEdMesh.VertexPool.Positions;
                Vector3[] outPositions = outEdMesh.VertexPool.Positions;

                foreach (var v in new VertexIter(inEdMesh))
                {
                    var vertex = new EdVertexHelper(inEdMesh, v);
                    shellVertices[v].normal = vertex.GetVertexNormal();
                    // A normal shorter than 0.2 is only logged; the vertex is still offset along
                    // it.
                    if (shellVertices[v].normal.magnitude < 0.2f)
                    {
                        Debug.LogWarning($"{v} is normal error");
                    }
                }

                for (int i = 0; i < shellVertices.Length; i++)
                {
                    // Picks the slots that the rebuild filled, whose stored vertex ID equals their
                    // own index.
                    if (shellVertices[i].vertexID == i)
                    {
                        Vector3 vPos = inPositions[shellVertices[i].vertexID];
                        Vector3 normal = shellVertices[i].normal;
                        Vector3 outerPos = vPos + normal * outerAmount;
                        Vector3 innerPos = vPos - normal * innerAmount;
                        outPositions[shellVertices[i].innerVertexID] = innerPos;
                        outPositions[shellVertices[i].outerVertexID] = outerPos;
                        if (shellVertices[i].borderVertexID != null)
                        {
                            // Only interior chain entries are moved here; the chain ends are the
                            // inner and outer vertices already written above.
                            Vector3 step = (outerPos - innerPos) / segments;
                            for (int j = 1; j < segments; j++)
                            {
                                outPositions[shellVertices[i].borderVertexID[j]] = innerPos + step * j;
                            }
                        }
                    }
                }

                // Positions were written straight into the pool array, so loop-level positions,
                // normals and UVs are refreshed afterwards.
                outEdMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
            }

            return outEdMesh;
        }



        /// <summary>
        /// Emits one quad per segment, with corners chain0[i], chain1[i], chain1[i+1] and
        /// chain0[i+1] for segment i, so 2 segments give two stacked quads from inner to outer. UVs
        /// are used only when the parent is unwrapped and both UV chains are given. Each quad
        /// inherits the parent face's attributes.
        /// </summary>
        internal static void CreateBorderFace(EdMesh outEdMesh, int segments, EdFaceHelper parentFace, int[] borderVertex0, int[] borderVertex1, int[] borderUV0 = null, int[] borderUV1 = null)
        {
            // These arrays are refilled for every segment instead of being allocated per quad.
            int[] vertices = new int[4];
            int[] uvIDs = new int[4];
            bool useUVs = parentFace.IsUnwrapped && borderUV0 != null && borderUV1 != null;
            for (int i = 0; i < segments; i++)
            {
                vertices[0] = borderVertex0[i];
                vertices[1] = borderVertex1[i];
                vertices[2] = borderVertex1[i + 1];
                vertices[3] = borderVertex0[i + 1];
                if (useUVs)
                {
                    uvIDs[0] = borderUV0[i];
                    uvIDs[1] = borderUV1[i];
                    uvIDs[2] = borderUV1[i + 1];
                    uvIDs[3] = borderUV0[i + 1];
                }

                int faceIndex = outEdMesh.CreateFace(vertices, useUVs ? uvIDs : null);
                EdFaceHelper faceHelper = new EdFaceHelper(outEdMesh, faceIndex);
                faceHelper.InheritFace(parentFace);
            }
        }

    }

}
