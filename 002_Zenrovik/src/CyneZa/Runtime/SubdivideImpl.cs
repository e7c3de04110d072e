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
