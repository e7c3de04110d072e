/*
 * Creates a new scene object that holds a copy of a mesh reflected across a plane, and registers
 * its creation for undo. The pivot is reflected, rotation and scale are copied, and the source's
 * materials are added to the new list. Geometry comes from inEdMesh: each live vertex is visited,
 * vertices with no edge are recreated directly, and each edge and face reachable from a vertex is
 * rebuilt once, tracked by procEdges and procFaces. A UV map creates each source UV only once, and
 * the vertex map is shared by every GetOrCreateVertex call. The new mesh is built and its BVH
 * created before it is returned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class MirrorNewCyneZaEditableMeshUndoExecutor
	{
		public static CyneZaEditableMesh Mirror(CyneZaEditableMesh modelerMesh, EdMesh inEdMesh, PlaneEx inMirrorPlane)
		{
			Transform SelfTM = modelerMesh.SourceMesh.GetTM();
			//Make Object
			{
				EdMesh edMesh = modelerMesh.GetEdMesh();
				GameObject go = new GameObject(modelerMesh.gameObject.name + "[mirror]");
				Transform parent = modelerMesh.gameObject.transform.parent;
				// When the new object is not in the source's scene, it is parented under the
				// source object rather than under the source's parent.
				if (go.scene != modelerMesh.gameObject.scene)
				{
					parent = modelerMesh.gameObject.transform;
				}
				Vector3 newPivot = GetMirrorPivot(inMirrorPlane, modelerMesh.gameObject.transform.position);
				go.transform.position = newPivot;
				go.transform.rotation = modelerMesh.gameObject.transform.rotation;
				go.transform.localScale = modelerMesh.gameObject.transform.localScale;

				CyneZaEditableMesh newModelerMesh = go.AddComponent<CyneZaEditableMesh>();
				EdMesh newEdMesh = newModelerMesh.GetEdMesh();
				Transform newTM = newModelerMesh.SourceMesh.GetTM();
				newModelerMesh.Modifiers.CurrentIndex = -1;

				if (modelerMesh.Materials != null)
				{
					newModelerMesh.Materials.Clear();
					foreach (var mt in modelerMesh.Materials)
					{
						newModelerMesh.Materials.Add(mt);
					}
				}

				Dictionary<int, int> srcIDToDestIDVertexMap = new Dictionary<int, int>();
				Dictionary<int, int> srcIDToDestIDVertexUVMap = new Dictionary<int, int>();
				var procEdges = new HashSet<int>();
				var procFaces = new HashSet<int>();

				foreach (int vid in new VertexIter(inEdMesh))
				{
					if (!inEdMesh.VertexPool.IsAlive(vid))
					{
						continue;
					}

					var vertex = new EdVertexHelper(inEdMesh, vid);
					// A vertex with no edge has nothing to rebuild around it, so it is recreated
					// alone and is not entered in the vertex map.
					if (vertex.EdgeID == -1)
					{
						newEdMesh.CreateVertex(GetMirrorPos(inMirrorPlane, vertex.Pos, SelfTM, newTM));
					}
					else
					{
						foreach (int eid in new DiskEdgeIter(inEdMesh, vid))
						{
							var edgeForIteration = new EdEdgeHelper(inEdMesh, eid);

							// Comparing the counts before and after Add detects a first visit.
							// Example: edge 7 between vertices 1 and 2 is handled from vertex 1
							// and skipped from vertex 2.
							int procEdgeCount = procEdges.Count;
							procEdges.Add(eid);
							bool bAdded = (procEdgeCount != procEdges.Count);

							if (!bAdded)
							{
								continue;
							}

							var radialFaces = new RadialFaceIter(inEdMesh, eid);
							// An edge with no faces is rebuilt directly between its mirrored end
							// vertices.
							if (radialFaces.Count() == 0)
							{
								int v0ID = EdMeshUtility.GetOrCreateVertex(inEdMesh, newEdMesh, srcIDToDestIDVertexMap, edgeForIteration.V0ID, GetMirrorPos(inMirrorPlane, inEdMesh.VertexPool.GetPos(edgeForIteration.V0ID), SelfTM, newTM));
								int v1ID = EdMeshUtility.GetOrCreateVertex(inEdMesh, newEdMesh, srcIDToDestIDVertexMap, edgeForIteration.V1ID, GetMirrorPos(inMirrorPlane, inEdMesh.VertexPool.GetPos(edgeForIteration.V1ID), SelfTM, newTM));
								newEdMesh.CreateEdge(v0ID, v1ID, -1, out bool ret);
							}
							else
							{
								foreach (int fid in radialFaces)
								{
									// A face is reached once for each of its edges, so this set
									// limits it to a single copy.
									bool bAlreadyProcFace = procFaces.Contains(fid);

									if (bAlreadyProcFace)
									{
										continue;
									}

									procFaces.Add(fid);
									var faceForIteration = new EdFaceHelper(inEdMesh, fid);
									var vertexIDs = new List<int>();
									var uvIDs = new List<int>();
									foreach (int lid in new FaceLoopIter(inEdMesh, fid))
									{
										var loop = new EdLoopHelper(inEdMesh, lid);

										int newVertexID = EdMeshUtility.GetOrCreateVertex(inEdMesh, newEdMesh, srcIDToDestIDVertexMap, loop.VertexID, GetMirrorPos(inMirrorPlane, inEdMesh.VertexPool.GetPos(loop.VertexID), SelfTM, newTM));

										vertexIDs.Add(newVertexID);

										// UVs are carried over only for unwrapped faces; otherwise
										// uvIDs stays empty and CreateFace receives null.
										if (faceForIteration.IsUnwrapped)
										{
											int uvID;
											if (!srcIDToDestIDVertexUVMap.TryGetValue(loop.UVID, out uvID))
											{
												uvID = newEdMesh.CreateUV(inEdMesh.UVPool.GetUV(loop.UVID), -1);
												srcIDToDestIDVertexUVMap.Add(loop.UVID, uvID);
											}

											uvIDs.Add(uvID);
											var newLoop = new EdUVHelper(newEdMesh, uvID);
											// Binds the copied UV to the new vertex.
											newLoop.VertexID = newVertexID;
										}
									}
									// Reflection flips orientation, so reversing restores the
									// winding; both lists are reversed to keep them parallel.
									vertexIDs.Reverse();
									uvIDs.Reverse();

									int newFaceID = newEdMesh.CreateFace(vertexIDs.ToArray(), uvIDs.Count > 0 ? uvIDs.ToArray() : null);

									var newFace = new EdFaceHelper(newEdMesh, newFaceID);
									newFace.InheritFace(faceForIteration);
								} //foreach (int fid in radialFaces)
							}// else of ( radialFaces.Count() == 0)
						}//foreach (int eid in new DiskEdgeIter(inEdMesh, vid))
					}
				} //foreach (int vid in new VertexIter(inEdMesh))

				newEdMesh.InvalidateCache();
				newModelerMesh.Build(true);
				newEdMesh.BuildBVH();

				// Undo registration comes last, once the mesh is fully built.
				GameObjectDelegate.CreateObject(go, parent, true, "Mirror CyneZa Object");

				return newModelerMesh;
			}
		}

		/// <summary>
		/// Maps pos to world space through the fourth argument, reflects it, then maps it back
		/// through the inverse of the third argument. Example: Normal (1,0,0), Distance 2 and world
		/// point (5,0,0) give a distance of 3 and the point (-1,0,0).
		/// </summary>
		private static Vector3 GetMirrorPos(PlaneEx mirrorPlane, Vector3 pos, Transform toLocalTM, Transform toWorldTM)
		{
			Vector3 vWorldPos = ToWorldSpace(toWorldTM, pos);
			Vector3 outIWorldPos = vWorldPos - 2f * CalcDistanceToPoint(mirrorPlane, vWorldPos) * mirrorPlane.Normal;
			return ToLocalSpace(toLocalTM, outIWorldPos);
		}

		private static Vector3 GetMirrorPivot(PlaneEx mirrorPlane, Vector3 pos)
		{
			Vector3 outIWorldPos = pos - 2f * CalcDistanceToPoint(mirrorPlane, pos) * mirrorPlane.Normal;
			return outIWorldPos;
		}

		/// <summary>
		/// Signed distance, positive on the side Normal points toward; it is a true distance when
		/// Normal has unit length.
		/// </summary>
		private static float CalcDistanceToPoint(PlaneEx plane, Vector3 point)
		{
			return Vector3.Dot(plane.Normal, point) - plane.Distance;
		}

		private static Vector3 ToLocalSpace(Transform tm, Vector3 pos)
		{
			return tm.worldToLocalMatrix.MultiplyPoint(pos);
		}
		private static Vector3 ToWorldSpace(Transform tm, Vector3 pos)
		{
			return tm.localToWorldMatrix.MultiplyPoint(pos);
		}
	}
}
