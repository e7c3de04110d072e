/*
 * Performs boolean operations (intersection, union, difference) on editable meshes. Both operands
 * are baked into world space and shifted so their combined bounds center on the origin. Each is
 * then clipped against a BSP tree of the other, and the two clipped meshes are welded into one.
 * When given intersect-face sets, Join inserts shared edge vertices and merges coplanar cut faces.
 * The result is shifted back, moved into the first object's local space, and has dead elements
 * cleared. The second mesh's material IDs are remapped into the first mesh's growing material
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	public class EdMeshBooleanImpl {
		/// <summary>
		/// Resets the mesh's forms to the world coordinate system.
		/// </summary>
		/// <param name="modeler"></param>
		/// <returns></returns>
		public static EdMesh ResetForm(CyneZaEditableMesh modeler) {
			// Bakes the object's local-to-world transform into the collapsed mesh, so both
			// operands of a boolean share one coordinate system before any BSP test.
			EdMesh mesh = modeler.GetCollapseMesh(0);
			var worldMatrix = modeler.gameObject.transform.localToWorldMatrix;
			EdMeshUtility.TransformMatrix4X4(mesh, worldMatrix);
			return mesh;
		}

		/// <summary>
		/// Center the meshes at the world origin.
		/// To avoid calculation accuracy, ensure calculation program
		/// </summary>
		/// <param name="modelerA"></param>
		/// <param name="modelerB"></param>
		/// <param name="modelerAMesh"></param>
		/// <param name="modelerBMesh"></param>
		/// <returns></returns>
		public static Vector3 ResetForms(CyneZaEditableMesh modelerA, CyneZaEditableMesh modelerB, out EdMesh modelerAMesh, out EdMesh modelerBMesh) {
			modelerAMesh = ResetForm(modelerA);
			modelerBMesh = ResetForm(modelerB);

			// The center of the box enclosing both meshes is subtracted from each, so clipping
			// runs near the origin where float precision is best. The returned center lets callers
			// shift the result back. Example: A spans x 100..102 and B spans x 101..104, so center
			// x is 102 and the meshes then span -2..0 and -1..2.
			var boundBoxB = modelerBMesh.BoundBox;
			var boundBoxA = modelerAMesh.BoundBox;
			boundBoxB.Add(boundBoxA);
			var center = boundBoxB.GetCenter();
			EdMeshUtility.TransformVector3(modelerAMesh, -center);
			EdMeshUtility.TransformVector3(modelerBMesh, -center);
			return center;
		}

		/// <summary>
		/// Common area
		/// </summary>
		/// <param name="modelerA"></param>
		/// <param name="modelerB"></param>
		/// <param name="materials"></param>
		/// <returns></returns>
		public static EdMesh Intersection(CyneZaEditableMesh modelerA, CyneZaEditableMesh modelerB, out List<Material> materials) {
			// Starts from A's materials; JoinMaterial appends B's missing materials to this same
			// list, so the out list matches the remapped material IDs.
			materials = new List<Material>(modelerA.Materials);
			var center = ResetForms(modelerA, modelerB, out var modelerAMesh, out var modelerBMesh);
			//Create a BSP tree
			var bspTreeB = CreateBSPTree(modelerBMesh);
			var intersectFaces1 = new HashSet<int>();
			var clipMeshA = ClipMesh(modelerAMesh, bspTreeB, false, false, true, intersectFaces1);
			var bspTreeA = CreateBSPTree(modelerAMesh);
			var intersectFaces2 = new HashSet<int>();
			var clipMeshB = ClipMesh(modelerBMesh, bspTreeA, false, false, true, intersectFaces2);

			var materialOffsets = JoinMaterial(materials, modelerB.SourceMesh.Materials.ToList());

			// Join works in the centered frame, so the center is added back first and only then
			// converted into A's local space.
			var m = Join(clipMeshA, clipMeshB, materialOffsets, intersectFaces1, intersectFaces2);
			EdMeshUtility.TransformVector3(m, center);
			EdMeshUtility.TransformMatrix4X4(m, modelerA.gameObject.transform.worldToLocalMatrix);
			MeshUVCleaning(m);
			return m;
		}

		/// <summary>
		/// Union
		/// </summary>
		/// <param name="modelerA"></param>
		/// <param name="modelerB"></param>
		/// <param name="materials"></param>
		/// <returns></returns>
		public static EdMesh Union(CyneZaEditableMesh modelerA, CyneZaEditableMesh modelerB, out List<Material> materials) {
			materials = new List<Material>(modelerA.Materials);
			var center = ResetForms(modelerA, modelerB, out var modelerAMesh, out var modelerBMesh);
			//Create a BSP tree
			var bspTreeB = CreateBSPTree(modelerBMesh);
			var intersectFaces1 = new HashSet<int>();
			// Both operands use clipInner true, so faces away from the other solid are kept whole.
			// The two calls differ only in includeOnPolygon (true for A, false for B), which
			// changes how pieces lying on the other surface are passed to ClipPolygon.
			var clipMeshA = ClipMesh(modelerAMesh, bspTreeB, true, false, true, intersectFaces1);
			var bspTreeA = CreateBSPTree(modelerAMesh);
			var intersectFaces2 = new HashSet<int>();
			var clipMeshB = ClipMesh(modelerBMesh, bspTreeA, true, false, false, intersectFaces2);

			var materialOffsets = JoinMaterial(materials, modelerB.SourceMesh.Materials.ToList());

			var m = Join(clipMeshA, clipMeshB, materialOffsets, intersectFaces1, intersectFaces2);
			EdMeshUtility.TransformVector3(m, center);
			EdMeshUtility.TransformMatrix4X4(m, modelerA.gameObject.transform.worldToLocalMatrix);
			MeshUVCleaning(m);
			return m;
		}

		/// <summary>
		/// Variant used for repeated unions: edMesh is taken as already in world space and is not
		/// transformed. Only the target modeler is baked, and both meshes are centered on their
		/// joint bounds as in ResetForms.
		/// </summary>
		public static Vector3 ResetForm(EdMesh edMesh, CyneZaEditableMesh targetModeler, out EdMesh modelerAMesh, out EdMesh modelerBMesh) {
			modelerAMesh = edMesh;
			modelerBMesh = ResetForm(targetModeler);

			var boundBoxB = modelerBMesh.BoundBox;
			var boundBoxA = modelerAMesh.BoundBox;
			boundBoxB.Add(boundBoxA);
			var center = boundBoxB.GetCenter();
			EdMeshUtility.TransformVector3(modelerAMesh, -center);
			EdMeshUtility.TransformVector3(modelerBMesh, -center);
			return center;
		}

		/// <summary>
		/// Join two or more meshes.
		/// </summary>
		/// <param name="modelers"></param>
		/// <param name="materials"></param>
		/// <returns></returns>
		public static EdMesh Union(CyneZaEditableMesh[] modelers, out List<Material> materials) {
			// Needs at least two modelers, since indexes 0 and 1 are read unconditionally; the
			// first pair goes through the full Join and CleanupMesh path.
			materials = new List<Material>(modelers[0].Materials);
			var center = ResetForms(modelers[0], modelers[1], out var modelerAMesh, out var modelerBMesh);
			//Create a BSP tree
			var bspTreeB = CreateBSPTree(modelerBMesh);
			var intersectFaces1 = new HashSet<int>();
			var clipMeshA = ClipMesh(modelerAMesh, bspTreeB, true, false, true, intersectFaces1);
			var bspTreeA = CreateBSPTree(modelerAMesh);
			var intersectFaces2 = new HashSet<int>();
			var clipMeshB = ClipMesh(modelerBMesh, bspTreeA, true, false, false, intersectFaces2);

			var materialOffsets = JoinMaterial(materials, modelers[1].SourceMesh.Materials.ToList());

			var m = Join(clipMeshA, clipMeshB, materialOffsets, intersectFaces1, intersectFaces2);
			EdMeshUtility.TransformVector3(m, center);
			EdMeshUtility.TransformMatrix4X4(m, modelers[0].gameObject.transform.worldToLocalMatrix);
			MeshUVCleaning(m);
			// Each further modeler is unioned into the running result. m sits in modelers[0]'s
			// local space, so it is first moved back to world space. Later operands use no
			// intersect-face sets and are appended with EdMesh.Join instead of the static Join, so
			// no coplanar face merging happens for them.
			for (int i = 2; i < modelers.Length; i++) {
				EdMeshUtility.TransformMatrix4X4(m, modelers[0].gameObject.transform.localToWorldMatrix);
				center = ResetForm(m, modelers[i], out modelerAMesh, out modelerBMesh);
				bspTreeB = CreateBSPTree(modelerBMesh);
				clipMeshA = ClipMesh(modelerAMesh, bspTreeB, true, false, true);
				bspTreeA = CreateBSPTree(modelerAMesh);
				clipMeshB = ClipMesh(modelerBMesh, bspTreeA, true, false, false);

				materialOffsets = JoinMaterial(materials, modelers[i].SourceMesh.Materials.ToList());

				clipMeshA.Join(clipMeshB, materialOffsets, Matrix4x4.identity);
				EdMeshUtility.TransformVector3(clipMeshA, center);
				EdMeshUtility.TransformMatrix4X4(clipMeshA, modelers[0].gameObject.transform.worldToLocalMatrix);
				MeshUVCleaning(clipMeshA);
				m = clipMeshA;
			}

			return m;
		}

		/// <summary>
		/// Difference
		/// </summary>
		/// <param name="modelerA"></param>
		/// <param name="modelerB"></param>
		/// <param name="materials"></param>
		/// <returns></returns>
		public static EdMesh Difference(CyneZaEditableMesh modelerA, CyneZaEditableMesh modelerB, out List<Material> materials) {
			materials = new List<Material>(modelerA.Materials);
			var center = ResetForms(modelerA, modelerB, out var modelerAMesh, out var modelerBMesh);
			//Create a BSP tree
			var bspTreeB = CreateBSPTree(modelerBMesh);
			var intersectFaces1 = new HashSet<int>();
			// A keeps its part outside B, while B (clipInner false) keeps only its part inside A.
			var clipMeshA = ClipMesh(modelerAMesh, bspTreeB, true, false, true, intersectFaces1);
			var bspTreeA = CreateBSPTree(modelerAMesh);
			var intersectFaces2 = new HashSet<int>();
			var clipMeshB = ClipMesh(modelerBMesh, bspTreeA, false, false, false, intersectFaces2);
			// The kept part of B is reversed so its faces point into the cavity it now bounds in
			// A.
			Flip(clipMeshB);

			var materialOffsets = JoinMaterial(materials, modelerB.SourceMesh.Materials.ToList());

			var m = Join(clipMeshA, clipMeshB, materialOffsets, intersectFaces1, intersectFaces2);
			EdMeshUtility.TransformVector3(m, center);
			EdMeshUtility.TransformMatrix4X4(m, modelerA.gameObject.transform.worldToLocalMatrix);
			MeshUVCleaning(m);
			return m;
		}

		public static BSPTree CreateBSPTree(EdMesh edMesh) {
			var bspTree = new BSPTree();
			bspTree.Create(edMesh);
			return bspTree;
		}

		/// <summary>
		/// Builds a new mesh from the faces of sourceMesh as filtered and cut by bspTree; flip
		/// reverses each output face's winding. Cut faces are added to intersectFaces when the set
		/// is given.
		/// </summary>
		public static EdMesh ClipMesh(EdMesh sourceMesh, BSPTree bspTree, bool clipInner, bool flip, bool includeOnPolygon, HashSet<int> intersectFaces = null) {
			var targetMesh = ScriptableObject.CreateInstance<EdMesh>();
			// Keyed by source vertex or UV ID and shared across all faces, so uncut faces that
			// share source vertices also share them in the target.
			var vertexMap = new Dictionary<int, int>();
			var uvMap = new Dictionary<int, int>();
			var tempIDs = new List<int>();
			var vertices = new List<int>();
			var uvIDs = new List<int>();
			var newVertexIDs = new List<int>();
			var newUVIDs = new List<int>();
			var aabb = new AABB();
			foreach (int faceID in new FaceIter(sourceMesh)) {
				// Becomes false if any loop of the face has no UV; the face is then built with an
				// empty UV list.
				bool unwrapChecker = true;
				aabb.Reset();
				vertices.Clear();
				uvIDs.Clear();
				foreach (var loopID in EdMeshIter.FaceLoop(sourceMesh, faceID)) {
					int edgeID = sourceMesh.LoopPool.GetEdgeID(loopID);
					var loop = new EdLoopHelper(sourceMesh, loopID);
					vertices.Add(loop.VertexID);
					uvIDs.Add(loop.UVID);
					aabb.Add(loop.VertexPos);
					if (loop.UVID == -1) {
						unwrapChecker = false;
					}
				}

				// A face whose bounds miss the tree cannot be cut. With clipInner it is copied
				// whole, otherwise it is dropped.
				if (!bspTree.Intersects(aabb)) {
					if (!clipInner) {
						continue;
					}

					newVertexIDs.Clear();
					newUVIDs.Clear();
					for (int i = 0; i < vertices.Count; i++) {
						int newVertexID = CreateVertex(sourceMesh, vertices[i], targetMesh, vertexMap);
						newVertexIDs.Add(newVertexID);

						if (unwrapChecker) {
							newUVIDs.Add(CreateUV(sourceMesh, uvIDs[i], targetMesh, uvMap, newVertexID));
						}
					}

					if (flip) {
						newVertexIDs.Reverse();
						newUVIDs.Reverse();
					}

					//Delete the duplicate points
					for (int i = 0; i < newVertexIDs.Count; i++) {
						int next = i + 1;
						if (next >= newVertexIDs.Count) {
							next = 0;
						}
						// Delete if identical points exist
						if (newVertexIDs[i] == newVertexIDs[next]) {
							newVertexIDs.RemoveAt(i);
							i--;
						}
					}

					for (int i = 0; i < newUVIDs.Count; i++) {
						int next = i + 1;
						if (next >= newUVIDs.Count) {
							next = 0;
						}
						// Delete if identical points exist
						if (newUVIDs[i] == newUVIDs[next]) {
							newUVIDs.RemoveAt(i);
							i--;
						}
					}

					// Not generated if there are fewer than three points.
					if (newVertexIDs.Count > 2
						&& (newUVIDs.Count == 0 || newVertexIDs.Count == newUVIDs.Count)) {
						var sourceFace = new EdFaceHelper(sourceMesh, faceID);
						int targetFaceID = targetMesh.CreateFace(newVertexIDs.ToArray(), newUVIDs.ToArray());
						var targetFace = new EdFaceHelper(targetMesh, targetFaceID);
						targetFace.InheritFace(sourceFace);
					}
				} else {
					var poly = new List<Vector3>();
					var uvs = new List<Vector2>();
					for (int i = 0; i < vertices.Count; i++) {
						poly.Add(sourceMesh.VertexPool.GetPos(vertices[i]));
						if (unwrapChecker) {
							uvs.Add(sourceMesh.UVPool.GetUV(uvIDs[i]));
						} else {
							// Zero UVs only fill the list so ClipPolygon gets one UV per point;
							// they are never written to the target because unwrapChecker stays
							// false.
							uvs.Add(Vector2.zero);
						}
					}

					// tempIDs holds polygons as a count followed by that many point indices,
					// starting with the whole face. Example: a triangle gives [3,0,1,2].
					// ClipPolygon rewrites it into the resulting pieces in the same layout.
					// Indices at or above vn name points it appended to poly and uvs.
					int vn = poly.Count;
					tempIDs.Clear();
					tempIDs.Add(vn);
					for (int i = 0; i < vn; i++) {
						tempIDs.Add(i);
					}

					bspTree.ClipPolygon(poly, uvs, tempIDs, clipInner, includeOnPolygon);

					// Keyed by the polygon-local index, so pieces of the same face share their cut
					// points. Cut points of different faces are welded later in Join by position.
					var vertexMap2 = new Dictionary<int, int>();
					var uvMap2 = new Dictionary<int, int>();
					int tidx = 0;
					while (tidx < tempIDs.Count) {
						int count = tempIDs[tidx];
						newVertexIDs.Clear();
						newUVIDs.Clear();
						for (var i = 0; i < count; i++) {
							var k = tempIDs[tidx + 1 + i];
							// Reuse if already created in the point map
							if (!vertexMap2.TryGetValue(k, out int newVertexID)) {
								// Original corners go through the face-independent vertexMap, so
								// they stay shared with neighbouring faces.
								if (k < vn) {
									// Reuse if originally registered
									newVertexID = CreateVertex(sourceMesh, vertices[k], targetMesh, vertexMap);
									vertexMap2.Add(k, newVertexID);
									if (unwrapChecker) {
										uvMap2.Add(k, CreateUV(sourceMesh, uvIDs[k], targetMesh, uvMap, newVertexID));
									}
								} else {
									// Create a new point
									newVertexID = targetMesh.CreateVertex(poly[k]);
									vertexMap2.Add(k, newVertexID);
									if (unwrapChecker) {
										var newUVID = targetMesh.CreateUV(uvs[k]);
										uvMap2.Add(k, newUVID);
										targetMesh.UVPool.SetVertexID(newUVID, newVertexID);
									}
								}
							}
							newVertexIDs.Add(newVertexID);
							if (unwrapChecker) {
								// Safe lookup: unwrapChecker is fixed for the whole face, so every
								// k reaching here got a uvMap2 entry above.
								newUVIDs.Add(uvMap2[k]);
							}
						}
						if (flip) {
							newVertexIDs.Reverse();
							newUVIDs.Reverse();
						}

						//Delete the duplicate points
						for (var i = 0; i < newVertexIDs.Count; i++) {
							var next = i + 1;
							if (next >= newVertexIDs.Count) {
								next = 0;
							}
							// Delete if identical points exist
							if (newVertexIDs[i] == newVertexIDs[next]) {
								newVertexIDs.RemoveAt(i);
								i--;
							}
						}
						for (var i = 0; i < newUVIDs.Count; i++) {
							var next = i + 1;
							if (next >= newUVIDs.Count) {
								next = 0;
							}
							// Delete if identical points exist
							if (newUVIDs[i] == newUVIDs[next]) {
								newUVIDs.RemoveAt(i);
								i--;
							}
						}

						//Not generated if there are fewer than three points.
						if (newVertexIDs.Count > 2) {
							if (newUVIDs.Count == 0 || newVertexIDs.Count == newUVIDs.Count) {
								var sourceFace = new EdFaceHelper(sourceMesh, faceID);
								int targetFaceID = targetMesh.CreateFace(newVertexIDs.ToArray(), newUVIDs.ToArray());
								var targetFace = new EdFaceHelper(targetMesh, targetFaceID);
								targetFace.InheritFace(sourceFace);
								intersectFaces?.Add(targetFaceID);
							}
						}
						// Advance in order, starting with the number of points before the cut face, followed by the cut vertex.
						tidx += 1 + count;
					}
				}
			}
			return targetMesh;
		}

		/// <summary>
		/// Adds m1 unchanged and m2 with its material IDs remapped into one mesh, welding vertices
		/// by position within 0.001. Each side also gets the vertices the other mesh has inside its
		/// edges. The intersect-face IDs are translated into that mesh's IDs. CleanupMesh then
		/// copies it into the returned mesh, and the intermediate is destroyed.
		/// </summary>
		public static EdMesh Join(EdMesh m1, EdMesh m2, Dictionary<int, int> materialOffset, HashSet<int> intersectFace1, HashSet<int> intersectFace2) {
			var m3 = ScriptableObject.CreateInstance<EdMesh>();
			var vertexMap = new VertexMap();
			var uvMap1 = new Dictionary<int, int>();
			var uvMap2 = new Dictionary<int, int>();
			var intersectFaces3 = new HashSet<int>();
			AddMeshData(m1, m3, vertexMap, uvMap1, new FindVertexOnEdge(m2), null, intersectFace1, intersectFaces3);
			AddMeshData(m2, m3, vertexMap, uvMap2, new FindVertexOnEdge(m1), materialOffset, intersectFace2, intersectFaces3);
			var targetMesh = ScriptableObject.CreateInstance<EdMesh>();
			CleanupMesh(m3, targetMesh, intersectFaces3);
			UnityEngine.Object.DestroyImmediate(m3);
			return targetMesh;
		}

		/// <summary>
		/// Adds data to match data. 
		/// </summary>
		/// <param name="sourceMesh"></param>
		/// <param name="targetMesh"></param>
		/// <param name="vertexMap"></param>
		/// <param name="uvMap"></param>
		/// <param name="findVertexOnEdge"></param>
		/// <param name="materialOffset"></param>
		/// <param name="intersectFace1"></param>
		/// <param name="intersectFaces"></param>
		static void AddMeshData(EdMesh sourceMesh, EdMesh targetMesh,
			VertexMap vertexMap, Dictionary<int, int> uvMap,
			FindVertexOnEdge findVertexOnEdge, Dictionary<int, int> materialOffset,
			HashSet<int> intersectFace1, HashSet<int> intersectFaces) {
			foreach (var faceID in new FaceIter(sourceMesh)) {
				var vertices = new List<int>();
				var uvs = new List<int>();
				// Reserve uv
				bool unwrapChecker = true;
				foreach (var loopID in EdMeshIter.FaceLoop(sourceMesh, faceID)) {
					var loop = new EdLoopHelper(sourceMesh, loopID);
					var position = loop.VertexPos;
					// If not already present in the vertex map
					if (!vertexMap.TryGetValue(position, out var vertexID)) {
						vertexID = targetMesh.CreateVertex(position);
						vertexMap.SetVertexID(vertexID, position);
					}
					// If this point does not exist
					if (!vertices.Contains(vertexID)) {
						vertices.Add(vertexID);
						if (loop.UVID != -1 && sourceMesh.UVPool.IsValid(loop.UVID)) {
							var uvID = CreateUV(sourceMesh, loop.UVID, targetMesh, uvMap, vertexID);
							uvs.Add(uvID);
						} else {
							uvs.Add(-1);
							unwrapChecker = false;
						}
					}
				}
				if (vertices.Count > 2) {
					var clipped = intersectFace1 ==null?false: intersectFace1.Contains(faceID);
					// If edge vertex search is set
					if (findVertexOnEdge != null) {
						// Splits T-junctions: any vertex of the other mesh lying strictly inside
						// an edge is inserted after v1, in order of distance from p1. Its UV is
						// interpolated by the projected parameter. Example: p1=(0,0,0),
						// p2=(2,0,0), UVs (0,0) to (1,0), point (0.5,0,0) gives d=0.25 and UV
						// (0.25,0).
						for (int j = 0; j < vertices.Count; j++) {
							int v1 = vertices[j];
							int v2 = vertices[(j + 1) % vertices.Count];
							var p1 = targetMesh.VertexPool.GetPos(v1);
							var p2 = targetMesh.VertexPool.GetPos(v2);
							var edgeVertexPositions = new List<Vector3>();
							if (findVertexOnEdge.FindEdgeVertex(p1, p2, edgeVertexPositions)) {
								var uv1 = uvs[j] != -1 ? targetMesh.UVPool.GetUV(uvs[j]) : Vector2.zero;
								var uv2 = uvs[(j + 1) % uvs.Count] != -1 ? targetMesh.UVPool.GetUV(uvs[(j + 1) % uvs.Count]) : Vector2.zero;
								int offset = j + 1;
								foreach (var cp in edgeVertexPositions) {
									if (!vertexMap.TryGetValue(cp, out var vertexID)) {
										vertexID = targetMesh.CreateVertex(cp);
										vertexMap.SetVertexID(vertexID, cp);
									}
									if (!vertices.Contains(vertexID)) {
										vertices.Insert(offset, vertexID);
										if (uvs[j] != -1 && uvs[(j + 1) % uvs.Count] != -1) {
											var d = Vector3.Dot(p2 - p1, cp - p1) / Vector3.Dot(p2 - p1, p2 - p1);
											var cuv = Vector2.Lerp(uv1, uv2, d);
											var cuvID = targetMesh.CreateUV(cuv);
											targetMesh.UVPool.SetVertexID(cuvID, vertexID);
											uvs.Insert(offset, cuvID);
										} else {
											uvs.Insert(offset, -1);
											unwrapChecker = false;
										}
										offset++;
										// A face that received edge vertices is treated as cut, so
										// CleanupMesh may merge it with coplanar neighbours.
										clipped = true;
									}
								}
								// Advances j by the number of positions found, so the scan resumes
								// past the inserted vertices instead of re-testing the new
								// sub-edges.
								j += edgeVertexPositions.Count;
							}
						}
					}

					int matID = sourceMesh.FacePool.GetMatID(faceID);
					// Without a map the source material ID is kept. With one, an ID that has no
					// entry falls back to material 0.
					if (materialOffset != null
						&& !materialOffset.TryGetValue(
							sourceMesh.FacePool.GetMatID(faceID), out matID)) {
						matID = 0;
					}
					// A single missing UV on any corner drops UVs for the whole face.
					var targetFaceID = targetMesh.CreateFace(vertices.ToArray(), unwrapChecker ? uvs.ToArray() : null);
					var targetFace = new EdFaceHelper(targetMesh, targetFaceID);
					var sourceFace = new EdFaceHelper(sourceMesh, faceID);
					targetMesh.FacePool.SetMatID(targetFaceID, matID);
					targetFace.InheritFace(sourceFace);
					if (clipped) {
						intersectFaces?.Add(targetFaceID);
					}
				}
			}
		}

		/// <summary>
		/// Create a new UV
		/// </summary>
		/// <param name="mesh"></param>
		/// <param name="uvId"></param>
		/// <param name="newMesh"></param>
		/// <param name="table"></param>
		/// <param name="vidx"></param>
		/// <returns></returns>
		static int CreateUV(EdMesh mesh, int uvId, EdMesh newMesh, Dictionary<int, int> table, int vidx) {
			// Memoized per source UV ID. The vertex link is set only when the UV is first created;
			// later calls with the same uvId return it unchanged, even for another vertex.
			if (!table.TryGetValue(uvId, out var newUvId)) {
				var id = newMesh.CreateUV(mesh.UVPool.GetUV(uvId), -1);
				newMesh.UVPool.SetVertexID(id, vidx);
				table.Add(uvId, id);
				return id;
			}

			return newUvId;
		}

		/// <summary>
		/// Create a new vertex.
		/// </summary>
		/// <param name="mesh"></param>
		/// <param name="vertexId"></param>
		/// <param name="newMesh"></param>
		/// <param name="table"></param>
		/// <returns></returns>
		static int CreateVertex(EdMesh mesh, int vertexId, EdMesh newMesh, Dictionary<int, int> table) {
			// Memoized per source vertex ID, so each source vertex yields at most one target
			// vertex per table.
			if (!table.TryGetValue(vertexId, out var newVertexId)) {
				var vid = newMesh.CreateVertex(mesh.VertexPool.GetPos(vertexId));
				table.Add(vertexId, vid);
				return vid;
			}

			return newVertexId;
		}

		static void TransformVertex(EdMesh mesh, Matrix4x4 matrix) {
			foreach (var vertexID in new VertexIter(mesh)) {
				// MultiplyPoint3x4 applies the affine part only, with no projective divide.
				mesh.VertexPool.SetPos(vertexID, matrix.MultiplyPoint3x4(mesh.VertexPool.GetPos(vertexID)));
			}
		}

		public static void Flip(EdMesh edMesh) {
			foreach (var faceId in new FaceIter(edMesh)) {
				var faceHelper = new EdFaceHelper(edMesh, faceId);
				faceHelper.Flip();
			}
		}

		/// <summary>
		/// Materialize the material list.
		/// </summary>
		/// <param name="alreadyMaterials"></param>
		/// <param name="addMaterials"></param>
		/// <returns></returns>
		public static Dictionary<int, int> JoinMaterial(List<Material> alreadyMaterials, List<Material> addMaterials) {
			// Maps each index of addMaterials to an index in alreadyMaterials, appending materials
			// not yet present. Example: already [M1,M2], add [M2,null,M3] gives {0:1, 1:2, 2:3},
			// and the list becomes [M1,M2,Default,M3]. Each null appends its own default entry.
			var materialOffset = new Dictionary<int, int>();

			for (int i = 0; i < addMaterials.Count; i++) {
				int result = alreadyMaterials.IndexOf(addMaterials[i]);
				// Exists in material
				if (result != -1) {
					materialOffset.Add(i, result);
				}
				// Need to add
				else {
					int index = alreadyMaterials.Count;
					if (addMaterials[i] != null) {
						alreadyMaterials.Add(addMaterials[i]);
					} else {
						alreadyMaterials.Add(EditorMaterials.DefaultMaterial);
					}
					materialOffset.Add(i, index);
				}
			}
			return materialOffset;
		}

		public static void MeshUVCleaning(EdMesh edMesh) {
			// The boolean operations call this last, after the result is back in local space.
			edMesh.ClearDead();
		}

		/// <summary>
		/// Delete vertices in the same plane and integrate into a plane.
		/// Join triangles with shared edges if not intersecting faces.
		/// </summary>
		/// <param name="sourceMesh"></param>
		/// <param name="targetMesh"></param>
		/// <param name="intersectFaces"></param>
		static void CleanupMesh(EdMesh sourceMesh, EdMesh targetMesh, HashSet<int> intersectFaces) {
			// The face and vertex-ID snapshots fix an index order that normalIds, deadFaces and
			// the merge loop all share.
			var faces = new List<int>();
			var vertices = new List<int[]>();
			foreach (int faceID in new FaceIter(sourceMesh)) {
				faces.Add(faceID);
				var p = new List<int>();
				foreach (int loopID in EdMeshIter.FaceLoop(sourceMesh, faceID)) {
					var loop = new EdLoopHelper(sourceMesh, loopID);
					p.Add(loop.VertexID);
				}
				vertices.Add(p.ToArray());
			}
			// Groups faces by unit normal, reusing VertexMap as a tolerant lookup on the normal
			// vector. normalIds[i] holds the index of the first face with that normal. A face with
			// no three non-collinear points gets a zero normal and is dropped.
			var normalIds = new int[faces.Count];
			var deadFaces = new bool[faces.Count];
			var sameVertexTable = new VertexMap();
			for (int i = 0; i < faces.Count; i++) {
				var faceNormal = CalcFaceNormal(sourceMesh, faces[i]);
				if (faceNormal == Vector3.zero) {
					deadFaces[i] = true;
					continue;
				}
				if (!sameVertexTable.TryGetValue(faceNormal, out int vertId)) {
					sameVertexTable.SetVertexID(i, faceNormal);
					vertId = i;
				}
				normalIds[i] = vertId;
			}

			var vertexMap = new Dictionary<int, int>();
			var uvMap = new Dictionary<int, int>();
			for (int i = 0; i < faces.Count; i++) {
				if (deadFaces[i]) {
					continue;
				}

				var faceID = faces[i];
				// p1 tracks source vertex IDs in the same order as newVertexIDs and newUVIDs.
				// Lookups such as p1.IndexOf to index newUVIDs depend on all three being inserted
				// at the same positions.
				var p1 = new List<int>(vertices[i]);
				var newVertexIDs = new List<int>();
				var newUVIDs = new List<int>();
				bool unwrapChecker = true;
				foreach (var loopID in EdMeshIter.FaceLoop(sourceMesh, faceID)) {
					var loop = new EdLoopHelper(sourceMesh, loopID);
					unwrapChecker = AddNewVertex(sourceMesh, targetMesh, vertexMap, uvMap, newVertexIDs, newUVIDs, unwrapChecker, loop, -1);
				}

				// Only cut faces are merged, and only with other cut faces whose normal falls in
				// the same group.
				if (intersectFaces != null && intersectFaces.Contains(faceID)) {
					for (int j = i + 1; j < faces.Count; j++) {
						if (deadFaces[j] || normalIds[i] != normalIds[j]) {
							continue;
						}
						var faceID2 = faces[j];
						if (!intersectFaces.Contains(faceID2)) {
							continue;
						}
						var p2 = vertices[j];
						if (!TryMergeFace(p1, p2, out int v1, out int v2)) {
							continue;
						}
						// The shared edge's endpoints must have UVs on both faces within 0.001 of
						// each other, or none on either; otherwise merging would create a texture
						// seam inside one face.
						bool connectable = true;
						foreach (var loopID in EdMeshIter.FaceLoop(sourceMesh, faceID2)) {
							var loop = new EdLoopHelper(sourceMesh, loopID);
							if (loop.VertexID != v1 && loop.VertexID != v2) {
								continue;
							}
							var uisv = newUVIDs[p1.IndexOf(loop.VertexID == v1 ? v1 : v2)];
							if (uisv != -1 || loop.UVID != -1) {
								if (uisv == -1 || loop.UVID == -1) {
									connectable = false;
									break;
								}
								var diff = UnityEngine.Vector2.Distance(targetMesh.UVPool.GetUV(uisv), loop.UV);
								if (diff > 0.001f) {
									connectable = false;
									break;
								}
							}
						}
						if (!connectable) {
							continue;
						}
						//Surfaces can be merged if they exist

						int insertIndex = p1.IndexOf(v1);
						int facestart2 = Array.IndexOf(p2, v1);

						bool hasIntersectSurface = false;
						for (int k = 1; k < p2.Length; k++) {
							if (p2[(facestart2 + k) % p2.Length] == v2) {
								break;
							}
							var vid = p2[(facestart2 + k) % p2.Length];
							if (p1.Contains(vid)) {
								hasIntersectSurface = true;
								break;
							}
						}
						if (hasIntersectSurface) {
							continue;
						}
						for (int k = 1; k < p2.Length; k++) {
							if (p2[(facestart2 + k) % p2.Length] == v2) {
								break;
							}
							var vid = p2[(facestart2 + k) % p2.Length];
							foreach (var loopID in EdMeshIter.FaceLoop(sourceMesh, faceID2)) {
								var loop = new EdLoopHelper(sourceMesh, loopID);
								if (loop.VertexID != vid) {
									continue;
								}
								unwrapChecker = AddNewVertex(sourceMesh, targetMesh, vertexMap, uvMap, newVertexIDs, newUVIDs, unwrapChecker, loop, insertIndex + 1);
								p1.Insert(insertIndex + 1, vid);
								insertIndex++;
								break;
							}
						}
						deadFaces[j] = true;
						// After a merge the grown face may share edges with faces already passed,
						// so the scan restarts at i+1.
						j = i;
					}
				}

				int matID = sourceMesh.FacePool.GetMatID(faceID);
				int targetFaceID = targetMesh.CreateFace(newVertexIDs.ToArray(), unwrapChecker ? newUVIDs.ToArray() : null);
				var targetFace = new EdFaceHelper(targetMesh, targetFaceID);
				var sourceFace = new EdFaceHelper(sourceMesh, faceID);
				targetMesh.FacePool.SetMatID(targetFaceID, matID);
				targetFace.InheritFace(sourceFace);
				// Faces built here may be merged polygons with more than three corners, so each is
				// given a triangles hint.
				targetMesh.MeshCache.MarkHintFace(targetFaceID, EdFaceHint.Triangles);
			}
		}

		/// <summary>
		/// Maps by source vertex ID rather than position, since the input was already welded in
		/// Join. index -1 appends and any other value inserts, applied equally to the vertex and UV
		/// lists so they stay aligned. Returns false once a loop lacks a valid UV.
		/// </summary>
		static bool AddNewVertex(EdMesh sourceMesh, EdMesh targetMesh, Dictionary<int, int> vertexMap, Dictionary<int, int> uvMap, List<int> newVertexIDs, List<int> newUVIDs, bool unwrapChecker, EdLoopHelper loop, int index = -1) {
			var position = loop.VertexPos;
			if (!vertexMap.TryGetValue(loop.VertexID, out var vertexID)) {
				vertexID = targetMesh.CreateVertex(position);
				vertexMap[loop.VertexID] = vertexID;
			}
			if (index == -1) {
				newVertexIDs.Add(vertexID);
			} else {
				newVertexIDs.Insert(index, vertexID);
			}
			int targetUVID = -1;
			if (loop.UVID != -1 && sourceMesh.UVPool.IsValid(loop.UVID)) {
				targetUVID = CreateUV(sourceMesh, loop.UVID, targetMesh, uvMap, vertexID);
			} else {
				unwrapChecker = false;
			}
			if (index == -1) {
				newUVIDs.Add(targetUVID);
			} else {
				newUVIDs.Insert(index, targetUVID);
			}
			return unwrapChecker;
		}

		/// <summary>
		/// Determine if two surfaces can be combined.
		/// </summary>
		/// <param name="face1"></param>
		/// <param name="face2"></param>
		/// <returns></returns>
		private static bool TryMergeFace(IList<int> face1, IList<int> face2, out int v1, out int v2) {
			v1 = -1;
			v2 = -1;
			// Looks for an edge i1 to i2 in face1 that face2 runs as i2 to i1, meaning both faces
			// share it with the same winding.
			for (int i = 0; i < face1.Count; i++) {
				var i1 = face1[i];
				var i2 = face1[(i + 1) % face1.Count];
				for (int j = 0; j < face2.Count; j++) {
					var i3 = face2[j];
					var i4 = face2[(j + 1) % face2.Count];
					if (i1 == i4 && i2 == i3) {
						// unify direction
						for (int a = 1; a < face1.Count && a < face2.Count; a++) {
							if (face1[(i - a + face1.Count) % face1.Count] != face2[(j + 1 + a) % face2.Count]) {
								break;
							}
							return false;
						}
						for (int a = 1; a < face1.Count && a < face2.Count; a++) {
							if (face1[(i + 1 + a) % face1.Count] != face2[(j - 1 - a + face2.Count) % face2.Count]) {
								break;
							}
							return false;
						}
						v1 = i1;
						v2 = i2;
						return true;
					}
				}
			}
			return false;
		}

		private static Vector3 CalcFaceNormal(EdMesh sourceMesh, int faceID) {
			var p = new List<Vector3>();
			foreach (var loopID in EdMeshIter.FaceLoop(sourceMesh, faceID)) {
				var loop = new EdLoopHelper(sourceMesh, loopID);
				var position = loop.VertexPos;
				// Avoid intercepting three points in a linear line
				if (p.Count == 2 && IsStraightLine(p[0], p[1], position)) {
					continue;
				}
				p.Add(position);
				if (p.Count == 3) {
					break;
				}
			}
			if (p.Count < 3) {
				return Vector3.zero;
			}
			// Example: (0,0,0), (1,0,0), (0,1,0) give the normal (0,0,1); the reverse winding
			// gives (0,0,-1), so opposite faces fall in different groups.
			return Vector3.Cross(p[1] - p[0], p[2] - p[0]).normalized;
		}

		const float Epsilon = 0.0001f;

		// Is the point on the line
		private static bool IsStraightLine(Vector3 p1, Vector3 p2, Vector3 p3) {
			// Point on a straight line
			var d = p1 + (p2 - p1) * (Vector3.Dot(p3 - p1, p2 - p1) / Vector3.Dot(p2 - p1, p2 - p1));
			return Vector3.Distance(d, p3) < Epsilon;
		}

		/// <summary>
		/// Look for edge vertices.
		/// Join would otherwise have to check every new vertex against every edge, which wastes a lot of CPU.
		/// </summary>
		private class FindVertexOnEdge {
			/// <summary>
			/// Per-face bounds of the other mesh, index-aligned with faces, let FindEdgeVertex skip
			/// faces whose boxes miss the edge.
			/// </summary>
			readonly List<int> faces;
			readonly List<Bounds> bounds;
			readonly EdMesh mesh;
			const float Epsilon = 0.00001f;

			public FindVertexOnEdge(EdMesh mesh) {
				faces = new List<int>();
				bounds = new List<Bounds>();
				this.mesh = mesh;
				foreach (var faceID in new FaceIter(mesh)) {
					var b = new Bounds();
					bool first = true;
					foreach (var loopID in EdMeshIter.FaceLoop(mesh, faceID)) {
						var loop = new EdLoopHelper(mesh, loopID);
						var position = loop.VertexPos;
						if (first) {
							b = new Bounds(position, Vector3.zero);
							first = false;
							continue;
						}
						b.Encapsulate(position);
					}
					faces.Add(faceID);
					bounds.Add(b);
				}
			}

			public bool FindEdgeVertex(Vector3 p1, Vector3 p2, List<Vector3> positions) {
				var b1 = new Bounds(p1, Vector3.zero);
				var result = new List<Vector3>();
				var ids = new List<int>();
				b1.Encapsulate(p2);
				// Grows the edge box by Epsilon so axis-aligned edges, whose box is flat, still
				// overlap face bounds that touch them.
				b1.Expand(Epsilon);
				for (int i = 0; i < bounds.Count; i++) {
					if (!b1.Intersects(bounds[i])) {
						continue;
					}

					int faceID = faces[i];
					foreach (var loopID in EdMeshIter.FaceLoop(mesh, faceID)) {
						var loop = new EdLoopHelper(mesh, loopID);
						var position = loop.VertexPos;
						if (!IsPointOnSegment(position, p1, p2)) {
							continue;
						}
						// Endpoints and points within about 0.00001 of either end are left out, so
						// only vertices strictly inside the edge are reported. Each vertex is
						// reported once, by ID and by position.
						if (position == p1 || position == p2) {
							continue;
						}
						if (ids.Contains(loop.VertexID)) {
							continue;
						}
						if (result.Contains(position)) {
							continue;
						}

						ids.Add(loop.VertexID);

						float d = Vector3.Dot(p2 - p1, position - p1) / Vector3.Dot(p2 - p1, p2 - p1);
						if (d <= Epsilon || d >= 0.99999f) {
							continue;
						}
						result.Add(position);
					}
				}
				if (result.Count > 0) {
					result.Sort((v1, v2) => {
						return Vector3.Distance(v1, p1).CompareTo(Vector3.Distance(v2, p1));
					});
					positions.AddRange(result);
					return true;
				}
				return false;
			}

			bool IsPointOnSegment(Vector3 point, Vector3 p1, Vector3 p2) {
				var d1 = Vector3.Distance(p1, p2);
				var d2 = Vector3.Distance(point, p1);
				var d3 = Vector3.Distance(point, p2);
				// Uses the triangle inequality: |point-p1| + |point-p2| equals |p1-p2| only on the
				// segment. Example: p1=(0,0,0), p2=(2,0,0), point (1,0.001,0) gives a sum of about
				// 2.000001, within Epsilon.
				return Mathf.Abs(d2 + d3 - d1) < Epsilon;
			}
		}

		/// <summary>
		/// Data that maps vertex IDs by coordinates.
		/// </summary>
		private class VertexMap {
			/// <summary>
			/// Positions are bucketed into cells of 1/1024 units. Each cell chain is a linked list
			/// through nextVertex, starting at the index stored in head.
			/// </summary>
			private const float Epsilon = 0.001f;
			private const float CellScale = 1024;
			readonly Dictionary<uint, int> head = new Dictionary<uint, int>();
			readonly List<Vector3> vertices = new List<Vector3>();
			readonly List<int> nextVertex = new List<int>();
			readonly List<int> ids = new List<int>();

			public bool TryGetValue(Vector3 v, out int id) {
				var c = Cell(v);
				// r is ceil(0.001*1024) = 2, so 5x5x5 = 125 cells are searched. That covers every
				// position within Epsilon of v, including matches across cell borders.
				int r = Mathf.CeilToInt(Epsilon * CellScale);
				for (int x = c.x - r; x <= c.x + r; x++) {
					for (int y = c.y - r; y <= c.y + r; y++) {
						for (int z = c.z - r; z <= c.z + r; z++) {
							if (head.TryGetValue(Hash(new Vector3Int(x, y, z)), out int eid)) {
								while (eid != -1) {
									// Different cells can hash into the same chain, so candidates
									// are compared by actual position rather than trusted by
									// bucket.
									if (IsEqual(vertices[eid], v)) {
										id = ids[eid];
										return true;
									}
									eid = nextVertex[eid];
								}
							}
						}
					}
				}
				id = -1;
				return false;
			}

			public void SetVertexID(int id, Vector3 v) {
				var h = Hash(v);
				if (!head.TryGetValue(h, out int eid)) {
					eid = -1;
				}

				// New entries go in front of the chain, so a lookup returns the most recently
				// added matching position in a cell first.
				nextVertex.Add(eid);
				vertices.Add(v);
				ids.Add(id);
				head[h] = nextVertex.Count - 1;
			}

			private static uint Hash(Vector3 v) {
				return Hash(Cell(v));
			}

			private static Vector3Int Cell(Vector3 v) {
				return new Vector3Int(Mathf.RoundToInt(v.x * CellScale), Mathf.RoundToInt(v.y * CellScale), Mathf.RoundToInt(v.z * CellScale));
			}

			private static uint Hash(Vector3Int v) {
				return (uint)v.x * 73856093 ^ (uint)v.y * 19349663 ^ (uint)v.z * 83492791;
			}

			private static bool IsEqual(Vector3 va, Vector3 vb) {
				var d = vb - va;
				const float e = Epsilon * Epsilon;
				// Accepts a pair only when the full distance is below Epsilon; the per-axis checks
				// alone would allow a diagonal offset up to about 1.7 times that.
				return
					Mathf.Abs(d.x) < Epsilon &&
					Mathf.Abs(d.y) < Epsilon &&
					Mathf.Abs(d.z) < Epsilon &&
					d.sqrMagnitude < e;
			}
		}
	}
}
