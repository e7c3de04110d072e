using System.Collections.Generic;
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
			if (outEdMesh == null)
			{
				outEdMesh = ScriptableObject.CreateInstance<EdMesh>();
			}


			// ParentFaceの重心位置に新しい点を作る
			Dictionary<int, int> dictFromCommonFaceIDToNewVertexIDs = new Dictionary<int, int>();
			foreach (int faceID in new FaceIter(inEdMesh))
			{
				EdFaceHelper faceHelper = new EdFaceHelper(inEdMesh, faceID);
				dictFromCommonFaceIDToNewVertexIDs[faceID] = outEdMesh.CreateVertex(faceHelper.AveragePos());
			}
			Dictionary<int, int> dictFromCommonEdgeIDToNewVertexIDs = new Dictionary<int, int>();
			// それぞれのedgeに新しい点を作る。
			foreach (int edgeID in new EdgeIter(inEdMesh))
			{
				EdEdgeHelper edgeHelper = new EdEdgeHelper(inEdMesh, edgeID);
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
					int n = loopedCrossingFaceVertexPositions.Count;
					float normalFactor = (n - 3f) / (float)n;
					float faceFactor = 1f / (float)n;
					float edgeFactor = 2f / (float)n;

					Vector3 newPos = normalFactor * vertexHelper.Pos + faceFactor * faceCGVPos + edgeFactor * edgeCGVPos;
					dictFromCommonVertexIDToNewVertexIDs.Add(vertexID, outEdMesh.CreateVertex(newPos));
				}
			}

			// ルールから新面を作る
			foreach (int faceID in new FaceIter(inEdMesh))
			{
				int cgVertexID = dictFromCommonFaceIDToNewVertexIDs[faceID];
				foreach (int loopID in new FaceLoopIter(inEdMesh, faceID))
				{
					EdLoopHelper loopHelper = new EdLoopHelper(inEdMesh, loopID);
					EdLoopHelper nextLoopHelper = new EdLoopHelper(inEdMesh, loopHelper.LoopNextID);
					int v0ID = cgVertexID;
					int v1ID = dictFromCommonEdgeIDToNewVertexIDs[loopHelper.EdgeID];
					int v2ID = dictFromCommonVertexIDToNewVertexIDs[loopHelper.VertexID];
					int v3ID = dictFromCommonEdgeIDToNewVertexIDs[nextLoopHelper.EdgeID];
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
		/// Subdivides through the native OpenSubdiv library into cache.edMesh. The first call (or
		/// the first after the cache was destroyed) hands the topology over and builds the output
		/// faces; later calls only refine the positions and UVs of the same topology.
		/// </summary>
		public static EdMesh SubdivideDLL(EdMesh inEdMesh, SubdivideModifierCache cache, int level,
			UMX3rdParty.OpenSubdiv.OpenSubdiv.VtxBoundaryInterpolation interpolation,
			UMX3rdParty.OpenSubdiv.OpenSubdiv.FVarLinearInterpolation fVarLinearInterpolation, bool autoSmoothingGroup)
		{
			var positions = new List<Vector3>();
			var vertexIndices = new Dictionary<int, int>();
			foreach (int vertexID in new VertexIter(inEdMesh))
			{
				vertexIndices[vertexID] = positions.Count;
				positions.Add(inEdMesh.VertexPool.GetPos(vertexID));
			}

			var uvs = new List<Vector2>();
			var uvIndices = new Dictionary<int, int>();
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
					int uvID = inEdMesh.LoopPool.GetUVID(loopID);
					if (!uvIndices.TryGetValue(uvID, out int uvIndex))
					{
						uvIndex = uvs.Count;
						uvIndices[uvID] = uvIndex;
						uvs.Add(uvID == -1 ? Vector2.zero : inEdMesh.UVPool.GetUV(uvID));
					}
					vertFaces.Add(vertexIndices[inEdMesh.LoopPool.GetVertexID(loopID)]);
					uvFaces.Add(uvIndex);
					count++;
				}
				vertsPerFace.Add(count);
			}

			var outMesh = cache.edMesh;
			if (cache.openSubdivID == -1)
			{
				int vertexCount = 0, uvCount = 0, faceCount = 0;
				cache.openSubdivID = UMX3rdParty.OpenSubdiv.OpenSubdiv.InitSubdivision(level, positions.Count, uvs.Count, faceIDs.Count,
					vertsPerFace.ToArray(), vertFaces.ToArray(), uvFaces.ToArray(), ref vertexCount, ref uvCount, ref faceCount,
					UMX3rdParty.OpenSubdiv.OpenSubdiv.SetOption(interpolation, fVarLinearInterpolation));
				cache.openSubdivVerticesSize = vertexCount;
				cache.openSubdivUVsSize = uvCount;
				cache.openSubdivVertices = new Vector3[vertexCount];
				cache.openSubdivUVs = new Vector2[uvCount];
				UMX3rdParty.OpenSubdiv.OpenSubdiv.UpdateSubdivisionVertexBuffer(cache.openSubdivID, positions.ToArray(), uvs.ToArray(), cache.openSubdivVertices, cache.openSubdivUVs);

				var outVertIndices = new int[faceCount * 4];
				var outUVIndices = new int[faceCount * 4];
				var outParentFaces = new int[faceCount];
				UMX3rdParty.OpenSubdiv.OpenSubdiv.UpdateSubdivisionIndexBuffer(cache.openSubdivID, outVertIndices, outUVIndices, outParentFaces);

				// The output IDs match the native indices: the mesh is emptied before this build.
				foreach (var pos in cache.openSubdivVertices)
					outMesh.CreateVertex(pos);
				foreach (var uv in cache.openSubdivUVs)
					outMesh.CreateUV(uv);
				for (int f = 0; f < faceCount; f++)
				{
					int parentFaceID = faceIDs[outParentFaces[f]];
					int newFaceID = outMesh.CreateFace(
						new[] { outVertIndices[f * 4], outVertIndices[f * 4 + 1], outVertIndices[f * 4 + 2], outVertIndices[f * 4 + 3] },
						new[] { outUVIndices[f * 4], outUVIndices[f * 4 + 1], outUVIndices[f * 4 + 2], outUVIndices[f * 4 + 3] });
					outMesh.FacePool.SetMatID(newFaceID, inEdMesh.FacePool.GetMatID(parentFaceID));
					outMesh.FacePool.SetSmoothingGroup(newFaceID, autoSmoothingGroup ? 1 : inEdMesh.FacePool.GetSmoothingMask(parentFaceID));
				}
			}
			else
			{
				UMX3rdParty.OpenSubdiv.OpenSubdiv.UpdateSubdivisionVertexBuffer(cache.openSubdivID, positions.ToArray(), uvs.ToArray(), cache.openSubdivVertices, cache.openSubdivUVs);
				for (int i = 0; i < cache.openSubdivVertices.Length; i++)
					outMesh.VertexPool.SetPos(i, cache.openSubdivVertices[i]);
				for (int i = 0; i < cache.openSubdivUVs.Length; i++)
					outMesh.UVPool.SetUV(i, cache.openSubdivUVs[i]);
			}
			return outMesh;
		}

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
