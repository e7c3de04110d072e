/*
 * Subdivides an EdMesh in the Catmull-Clark manner in two ways. Subdivide computes it in managed
 * code: one point per face, edge and non-single vertex, then one quad per face corner, plus two
 * edges through the edge point of each single edge. SubdivideDLL hands the work to the OpenSubdiv
 * library through a SubdivideModifierCache. A run without a library handle sends the topology and
 * builds the output faces; a run with one only resends positions and UVs and moves the existing
 * output vertices and UVs. Both read inEdMesh and write into a separate output mesh.
 */
using System.Collections.Generic;
using System.Linq;
using UMX3rdParty.OpenSubdiv;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class SubdivideImpl
	{
		/// <summary>
		/// inEdMeshを細分割する。outEdMeshが指定されていれば使って、指定されていなければインスタンスを作って使う。
		/// </summary>
		/// <param name="inEdMesh"></param>
		/// <param name="outEdMesh"></param>
		/// <returns></returns>
		public static EdMesh Subdivide(EdMesh inEdMesh, EdMesh outEdMesh = null)
		{
			// A new EdMesh is made only when none is passed; a passed mesh is not cleared here.
			if (outEdMesh == null)
			{
				outEdMesh = ScriptableObject.CreateInstance<EdMesh>();
			}


			// ParentFaceの重心位置に新しい点を作る
			Dictionary<int, int> dictFromCommonFaceIDToNewVertexIDs = new Dictionary<int, int>();
			foreach (int faceID in new FaceIter(inEdMesh))
			{
				EdFaceHelper faceHelper = new EdFaceHelper(inEdMesh, faceID);
				// Face point: average position of the face's vertices.
				dictFromCommonFaceIDToNewVertexIDs[faceID] = outEdMesh.CreateVertex(faceHelper.AveragePos());
			}
			Dictionary<int, int> dictFromCommonEdgeIDToNewVertexIDs = new Dictionary<int, int>();
			// それぞれのedgeに新しい点を作る。
			foreach (int edgeID in new EdgeIter(inEdMesh))
			{
				EdEdgeHelper edgeHelper = new EdEdgeHelper(inEdMesh, edgeID);
				// Border or single edges get their midpoint. Other edges average both ends and the
				// face points of every face around them; an edge between two faces averages 4
				// points.
				if (edgeHelper.IsBorder() || edgeHelper.IsSingle())
				{
					dictFromCommonEdgeIDToNewVertexIDs.Add(edgeID, outEdMesh.CreateVertex(edgeHelper.MiddlePos()));
				}
				else
				{
					// Average CG
					List<Vector3> loopedVertexPositions = new List<Vector3>();
					foreach (int faceID in new RadialFaceIter(inEdMesh, edgeID))
					{
						// Face points already exist in outEdMesh, so their positions are read from
						// there.
						EdVertexHelper vert = new EdVertexHelper(outEdMesh, dictFromCommonFaceIDToNewVertexIDs[faceID]);
						loopedVertexPositions.Add(vert.Pos);
					}
					loopedVertexPositions.Add(edgeHelper.V0Pos);
					loopedVertexPositions.Add(edgeHelper.V1Pos);
					dictFromCommonEdgeIDToNewVertexIDs.Add(edgeID, outEdMesh.CreateVertex(AveragePos(loopedVertexPositions)));
				}
			}
			Dictionary<int, int> dictFromCommonVertexIDToNewVertexIDs = new Dictionary<int, int>();
			foreach (int vertexID in new VertexIter(inEdMesh))
			{
				EdVertexHelper vertexHelper = new EdVertexHelper(inEdMesh, vertexID);
				// A border vertex averages the midpoints of its border or single edges with
				// itself; with two such edges that is (m1 + m2 + P) / 3.
				if (vertexHelper.IsBorder())
				{
					List<Vector3> loopedVertexPositions = new List<Vector3>();
					foreach (int edgeID in new DiskEdgeIter(inEdMesh, vertexID))
					{
						EdEdgeHelper edgeHelper = new EdEdgeHelper(inEdMesh, edgeID);
						if (edgeHelper.IsBorder() || edgeHelper.IsSingle())
						{
							loopedVertexPositions.Add(edgeHelper.MiddlePos());
						}
					}
					loopedVertexPositions.Add(vertexHelper.Pos);
					dictFromCommonVertexIDToNewVertexIDs.Add(vertexID, outEdMesh.CreateVertex(AveragePos(loopedVertexPositions)));
				}
				else if (!vertexHelper.IsSingle())
				{
					List<Vector3> loopedCrossingEdgeCentralPositions = new List<Vector3>();
					foreach (int edgeID in new DiskEdgeIter(inEdMesh, vertexID))
					{
						EdEdgeHelper edgeHelper = new EdEdgeHelper(inEdMesh, edgeID);
						loopedCrossingEdgeCentralPositions.Add(edgeHelper.MiddlePos());
					}
					Vector3 edgeCGVPos = AveragePos(loopedCrossingEdgeCentralPositions);

					// A face touches the vertex through two of its edges, so the set keeps each
					// face point to one entry.
					HashSet<int> loopedFaceIDs = new HashSet<int>();
					List<Vector3> loopedCrossingFaceVertexPositions = new List<Vector3>();
					foreach (int edgeID in new DiskEdgeIter(inEdMesh, vertexID))
					{
						foreach (var faceID in new RadialFaceIter(inEdMesh, edgeID))
						{
							if (!loopedFaceIDs.Contains(faceID))
							{
								loopedCrossingFaceVertexPositions.Add(outEdMesh.VertexPool.GetPos(dictFromCommonFaceIDToNewVertexIDs[faceID]));
								loopedFaceIDs.Add(faceID);
							}
						}
					}
					Vector3 faceCGVPos = AveragePos(loopedCrossingFaceVertexPositions);
					// n is the number of distinct faces around the vertex. For n = 4 the weights
					// are 1/4 for the old position, 1/4 for the face-point average and 1/2 for the
					// edge-midpoint average; they always sum to 1.
					int n = loopedCrossingFaceVertexPositions.Count;
					float normalFactor = (n - 3f) / n;
					float faceFactor = 1f / n;
					float edgeFactor = 2f / n;

					Vector3 newPos = normalFactor * vertexHelper.Pos + faceFactor * faceCGVPos + edgeFactor * edgeCGVPos;
					dictFromCommonVertexIDToNewVertexIDs.Add(vertexID, outEdMesh.CreateVertex(newPos));
				}
			}

			// ルールから新面を作る
			foreach (int faceID in new FaceIter(inEdMesh))
			{
				int cgVertexID = dictFromCommonFaceIDToNewVertexIDs[faceID];
				// Each loop gives a quad of face point, the edge point of this loop's edge, this
				// loop's vertex point and the edge point of the next loop's edge, so a face with k
				// loops yields k quads.
				foreach (int loopID in new FaceLoopIter(inEdMesh, faceID))
				{
					EdLoopHelper loopHelper = new EdLoopHelper(inEdMesh, loopID);
					EdLoopHelper nextLoopHelper = new EdLoopHelper(inEdMesh, loopHelper.LoopNextID);
					int v0ID = cgVertexID;
					int v1ID = dictFromCommonEdgeIDToNewVertexIDs[loopHelper.EdgeID];
					int v2ID = dictFromCommonVertexIDToNewVertexIDs[loopHelper.VertexID];
					int v3ID = dictFromCommonEdgeIDToNewVertexIDs[nextLoopHelper.EdgeID];
					// No UVs are passed, so the managed path builds faces without UVs.
					outEdMesh.CreateFace(
						new int[] { v0ID, v1ID, v2ID, v3ID },
						null
					);
				}
			}
			// Singleなedgeに関して、小さいfaceを作る。
			foreach (int edgeID in new EdgeIter(inEdMesh))
			{
				EdEdgeHelper edgeHelper = new EdEdgeHelper(inEdMesh, edgeID);
				// A single edge has no faces to split, so it becomes two edges that meet at its
				// edge point.
				if (edgeHelper.IsSingle())
				{
					bool edgeFlag;
					outEdMesh.CreateEdge(dictFromCommonVertexIDToNewVertexIDs[edgeHelper.V0ID], dictFromCommonEdgeIDToNewVertexIDs[edgeID], -1, out edgeFlag);
					outEdMesh.CreateEdge(dictFromCommonEdgeIDToNewVertexIDs[edgeID], dictFromCommonVertexIDToNewVertexIDs[edgeHelper.V1ID], -1, out edgeFlag);
				}
			}
			// 完成。
			return outEdMesh;
		}

		/// <summary>
		/// Subdivides inEdMesh level times through the native OpenSubdiv library (Catmull-Clark) into
		/// cache.edMesh. The first run, or one after the cache was reset, sends the faces' outer loops
		/// and UV channel 0 to the library and builds the quads of the finest level, each with its
		/// base face's material, its UVs where the base face is unwrapped, and its base face's
		/// smoothing group (group 1 for all when autoSmoothingGroup). Later runs only send the
		/// positions and UVs again and move the built vertices and UVs. Level 0 gives a copy of the
		/// input.
		/// </summary>
		public static EdMesh SubdivideDLL(EdMesh inEdMesh, SubdivideModifierCache cache, int level, OpenSubdiv.VtxBoundaryInterpolation interpolation, OpenSubdiv.FVarLinearInterpolation fVarLinearInterpolation, bool autoSmoothingGroup)
		{
			// Level 0 or below skips the library and leaves the cache's handle and buffers as they
			// are.
			if (level <= 0)
			{
				return inEdMesh.Clone(cache.edMesh);
			}

			// Base vertices and UVs in the order of their pools; loops of faces that are not unwrapped
			// point at one extra UV after the others.
			var vertexIndices = new Dictionary<int, int>();
			var positions = new List<Vector3>();
			foreach (int vertexID in new VertexIter(inEdMesh))
			{
				vertexIndices.Add(vertexID, positions.Count);
				positions.Add(inEdMesh.VertexPool.GetPos(vertexID));
			}
			var uvIndices = new Dictionary<int, int>();
			var uvs = new List<Vector2>();
			foreach (int uvID in new UVIter(inEdMesh))
			{
				uvIndices.Add(uvID, uvs.Count);
				uvs.Add(inEdMesh.UVPool.GetUV(uvID));
			}
			// Example: with 10 UVs in the pool, this zero UV is index 10, the one used by loops
			// whose UV ID is not in uvIndices.
			uvs.Add(Vector2.zero);

			if (cache.openSubdivID == -1)
			{
				// faceIDs keeps the base face order, so a face index returned by the library maps
				// back to an EdMesh face ID.
				var faceIDs = new List<int>();
				var vertsPerFace = new List<int>();
				var vertFaces = new List<int>();
				var uvFaces = new List<int>();
				foreach (int faceID in new FaceIter(inEdMesh))
				{
					faceIDs.Add(faceID);
					int count = 0;
					foreach (int loopID in new FaceLoopIter(inEdMesh, faceID))
					{
						var loopHelper = new EdLoopHelper(inEdMesh, loopID);
						vertFaces.Add(vertexIndices[loopHelper.VertexID]);
						// A loop whose UV ID is not in the pool map falls back to the extra zero
						// UV, so every face corner sends a UV index.
						uvFaces.Add(uvIndices.TryGetValue(loopHelper.GetUVID(0), out int uvIndex) ? uvIndex : uvs.Count - 1);
						count++;
					}
					vertsPerFace.Add(count);
				}

				int vertCount = 0, uvCount = 0, faceCount = 0;
				// The three ref counts come back from the library as the sizes of the refined
				// vertex, UV and face data.
				cache.openSubdivID = OpenSubdiv.InitSubdivision(level, positions.Count, uvs.Count, faceIDs.Count, vertsPerFace.ToArray(), vertFaces.ToArray(), uvFaces.ToArray(),
					ref vertCount, ref uvCount, ref faceCount, OpenSubdiv.SetOption(interpolation, fVarLinearInterpolation));
				if (cache.openSubdivID == -1)
				{
					// On failure cache.edMesh is returned as it is; openSubdivID stays -1, so the
					// next call tries again.
					return cache.edMesh;
				}
				cache.openSubdivVerticesSize = vertCount;
				cache.openSubdivUVsSize = uvCount;
				cache.openSubdivVertices = new Vector3[vertCount];
				cache.openSubdivUVs = new Vector2[uvCount];
				OpenSubdiv.UpdateSubdivisionVertexBuffer(cache.openSubdivID, positions.ToArray(), uvs.ToArray(), cache.openSubdivVertices, cache.openSubdivUVs);

				// Refined faces are quads with 4 indices each: face f reads entries 4f to 4f+3, so
				// face 2 reads 8 to 11.
				var outVertIndices = new int[faceCount * 4];
				var outUVIndices = new int[faceCount * 4];
				var outParentFaces = new int[faceCount];
				OpenSubdiv.UpdateSubdivisionIndexBuffer(cache.openSubdivID, outVertIndices, outUVIndices, outParentFaces);

				EdMesh outEdMesh = cache.edMesh;
				// Every refined vertex and UV is created in library order before the faces that
				// use them.
				int[] newVertexIDs = cache.openSubdivVertices.Select(pos => outEdMesh.CreateVertex(pos)).ToArray();
				int[] newUVIDs = cache.openSubdivUVs.Select(uv => outEdMesh.CreateUV(uv)).ToArray();
				for (int f = 0; f < faceCount; f++)
				{
					int parentFaceID = faceIDs[outParentFaces[f]];
					bool unwrapped = inEdMesh.FacePool.GetUnwrappedChannel(parentFaceID, 0);
					int[] quad = Enumerable.Range(f * 4, 4).Select(i => newVertexIDs[outVertIndices[i]]).ToArray();
					// UVs are created for all refined points, but only quads whose base face is
					// unwrapped on channel 0 use them.
					int[] quadUVs = unwrapped ? Enumerable.Range(f * 4, 4).Select(i => newUVIDs[outUVIndices[i]]).ToArray() : null;
					int newFaceID = outEdMesh.CreateFace(quad, quadUVs);
					outEdMesh.FacePool.SetMatID(newFaceID, inEdMesh.FacePool.GetMatID(parentFaceID));
					// With autoSmoothingGroup every quad gets group 1; otherwise it takes its base
					// face's smoothing mask.
					outEdMesh.FacePool.SetSmoothingGroup(newFaceID, autoSmoothingGroup ? 1 : inEdMesh.FacePool.GetSmoothingMask(parentFaceID));
				}
			}
			else
			{
				// Same topology as the run that built cache.edMesh: its vertices and UVs were made in
				// the library's order, so their IDs are the library's indices.
				OpenSubdiv.UpdateSubdivisionVertexBuffer(cache.openSubdivID, positions.ToArray(), uvs.ToArray(), cache.openSubdivVertices, cache.openSubdivUVs);
				for (int i = 0; i < cache.openSubdivVerticesSize; i++)
				{
					// Moves the output vertex at ID i to library index i, relying on the ID match
					// stated above.
					cache.edMesh.VertexPool.SetPos(i, cache.openSubdivVertices[i]);
				}
				for (int i = 0; i < cache.openSubdivUVsSize; i++)
				{
					cache.edMesh.UVPool.SetUV(i, cache.openSubdivUVs[i]);
				}
			}
			return cache.edMesh;
		}

		/// <summary>
		/// Arithmetic mean of the positions; an empty list gives Vector3.zero instead of dividing
		/// by zero.
		/// </summary>
		static Vector3 AveragePos(List<Vector3> positions)
		{
			Vector3 pos = Vector3.zero;
			foreach (Vector3 p in positions)
			{
				pos += p;
			}
			if (positions.Count > 0)
			{
				return pos / positions.Count;
			}
			return Vector3.zero;
		}
	}
}
