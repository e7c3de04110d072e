/*
 * For each offset and rotation pair, copies every edge in EdgeIDs. Both end vertices are
 * duplicated with CreateVertexCommand, joined by CreateEdgeCommand, and the new edge ID is
 * appended to ArrayEdgeIDs. arrayVertexIDDictionary is cleared per copy, so edges sharing a vertex
 * also share its duplicate within one copy. When SelectEdges is true, a selection command follows
 * each copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class RadialArrayEdgesCommand : UMXCompositeCommand
	{
		[field: SerializeField]
		public int[] EdgeIDs { get; set; }

		[field: SerializeField]
		public bool SelectEdges { get; set; } = true;

		[field: SerializeField]
		public List<int> ArrayEdgeIDs { get; private set; } = new List<int>();

		/// <summary>
		/// Paired by index with rotations, so rotations needs at least as many entries as offsets.
		/// </summary>
		private List<Vector3> offsets = new List<Vector3>();
		private List<Quaternion> rotations = new List<Quaternion>();
		private bool rotationConstraints;
		private Dictionary<int, int> arrayVertexIDDictionary = new Dictionary<int, int>();

		public RadialArrayEdgesCommand()
		{
		}

		public RadialArrayEdgesCommand(List<int> inEdgeIDs, List<Vector3> offsets, List<Quaternion> rotations, bool rotationConstraints, bool bInSelectEdges = true)
		{
			EdgeIDs = inEdgeIDs.ToArray();
			SelectEdges = bInSelectEdges;
			this.rotationConstraints = rotationConstraints;
			this.offsets = offsets;
			this.rotations = rotations;
		}

		protected override void ExecuteCommandsImpl()
		{
			for (int i = 0; i < offsets.Count; i++)
			{
				var offset = offsets[i];
				var rotation = rotations[i];
				// A fresh map per copy, so vertices are shared within one copy but never across
				// copies.
				arrayVertexIDDictionary.Clear();
				foreach (int edgeID in EdgeIDs)
				{
					EdEdgeHelper edgeHelper = new EdEdgeHelper(GetEdMesh(), edgeID);
					List<int> newVertexIDs = new List<int>();

					int vertex0ID = edgeHelper.V0ID;
					int vertex1ID = edgeHelper.V1ID;
					foreach (var vertexID in new int[] { vertex0ID, vertex1ID })
					{
						var newVertexID = ArrayVertex(vertexID, offset, rotation);
						newVertexIDs.Add(newVertexID);
					}

					var edgeCommand = new CreateEdgeCommand(newVertexIDs[0], newVertexIDs[1], Primitive.InvalidID)
					{
						ModelerMesh = GetModeler()
					};
					ExecuteAndAddCommand(edgeCommand);
					int newEdgeID = edgeCommand.NewEdgeID;
					ArrayEdgeIDs.Add(newEdgeID);
				}

				// ArrayEdgeIDs accumulates across iterations, so each selection covers every copy
				// made so far.
				if (SelectEdges)
				{
					RenderableElemIDs selectIDs = new RenderableElemIDs(null, ArrayEdgeIDs);
					ExecuteAndAddCommand(new ElemSelectionCommand(selectIDs)
					{
						ModelerMesh = GetModeler()
					});
				}
			}
		}

		private int ArrayVertex(int vertexID, Vector3 offset, Quaternion rotation)
		{
			// A vertex already duplicated in this copy returns its existing duplicate.
			if (!arrayVertexIDDictionary.TryGetValue(vertexID, out int newVertexID))
			{
				EdVertexHelper vertexHelper = new EdVertexHelper(GetEdMesh(), vertexID);
				// With rotationConstraints, only the offset applies: (1,0,0) plus offset (0,1,0)
				// gives (1,1,0). Otherwise, a 90° rotation about Y first maps (1,0,0) to (0,0,-1),
				// which gives (0,1,-1).
				var vertexCommand = new CreateVertexCommand
				{
					ModelerMesh = GetModeler(),
					Pos = rotationConstraints ? vertexHelper.Pos + offset : (rotation * vertexHelper.Pos + offset)
				};
				ExecuteAndAddCommand(vertexCommand);
				newVertexID = vertexCommand.NewVertexID;
				EdVertexHelper newVertex = new EdVertexHelper(GetEdMesh(), newVertexID);

				newVertex.InheritVertex(vertexHelper);
				arrayVertexIDDictionary.Add(vertexID, newVertexID);
			}
			return newVertexID;
		}
	}
}
