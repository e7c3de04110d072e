/*
 * Removes one manifold edge by deleting its two faces and rebuilding them as a single face around
 * the combined outline, optionally taking out the edge's endpoints afterwards. Before anything is
 * killed it records vertex and UV positions of both half outlines, because killing the faces can
 * kill those elements too; any that die are recreated from the saved values and their new IDs
 * patched into the outline. Every step runs as a child command through ExecuteAndAddCommand, in a
 * fixed order.
 */
using Zenrovik.CyneZa.Runtime;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace Zenrovik.CyneZa.Runtime
{
	public class TakeOutEdgeCommand : UMXCompositeCommand
	{
		[field: UnityEngine.SerializeField]
		public int SplitEdgeID {get;set;}
		
		[field: UnityEngine.SerializeField]
		public bool KillVertex {get;set;}

		/// <summary>
		/// Requests a full rebuild, since topology, positions and UVs all change.
		/// </summary>
		public override EdBuildHint BuildHint
		{
			get { return EdBuildHint.All; }
		}

		protected override void ExecuteCommandsImpl()
		{
			EdEdgeHelper edgeHelper = new EdEdgeHelper(this.GetEdMesh(), SplitEdgeID);
			
			var faceIDs = new List<int>();
			edgeHelper.GetRadialFaceIDs(out faceIDs);
			// Only an edge shared by exactly two faces is handled; otherwise nothing happens
			// beyond the assert.
			Debug.Assert(faceIDs.Count == 2);
			
			if (faceIDs.Count == 2)
			{
				// Must be manifold
				var vertices = new List<int>();
				var edges = new List<int>();
				var v0ID = edgeHelper.V0ID;
				var v1ID = edgeHelper.V1ID;
				
				var vertexPositions = new Dictionary<int, UnityEngine.Vector3>();
				var uvIDs = new List<int>();
				var uvsPositions = new Dictionary<int, UnityEngine.Vector2>();
				
				foreach (int faceID in faceIDs)
				{
					EdFaceHelper faceHelper = new EdFaceHelper(this.GetEdMesh(), faceID);
					
					// Don't mess up loop order. Order is important for prying edge.
					int loopID = faceHelper.FindLoopByEdgeID(edgeHelper.GetID());
					Debug.Assert(loopID != -1);
					EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
					// The loop on this edge starts at one endpoint, which becomes pV0, so each
					// half outline is gathered in its own face's winding.
					int pV0ID = loopHelper.VertexID == edgeHelper.V0ID ? edgeHelper.V0ID : edgeHelper.V1ID; 
					int pV1ID = loopHelper.VertexID == edgeHelper.V0ID ? edgeHelper.V1ID : edgeHelper.V0ID; 
					
					List<int> ignoredVertexIDs, ignoredEdgeIDs, tempUVPos;
					// Outputs the vertex, edge and UV IDs of this face's outline between the two
					// endpoints; the UV list may be null.
					faceHelper.GatherHalfFaceElements(pV0ID, pV1ID, out ignoredVertexIDs, out ignoredEdgeIDs, out tempUVPos);
					foreach (int id in ignoredVertexIDs)
					{
						// Positions are saved now because the faces are killed before the new face
						// is built.
						if(!vertexPositions.ContainsKey(id))
							vertexPositions.Add(id, this.GetEdMesh().VertexPool.GetPos(id));
					}
					if (tempUVPos != null)
					{
						foreach(int id in tempUVPos)
						{
							if(!uvsPositions.ContainsKey(id))
							{
								uvsPositions.Add(id, this.GetEdMesh().UVPool.GetUV(id));
							}
						}
					}
					
					// Here edges holds only the first face's edges; if the second face shares one,
					// that edge is killed instead and the command ends.
					foreach (int edgeID in edges)
					{
						if (ignoredEdgeIDs.Contains(edgeID))
						{
							KillEdgeCommand kCmd = new KillEdgeCommand();
							kCmd.ModelerMesh = this.GetModeler();
							kCmd.EdgeID = edgeID;
							this.ExecuteAndAddCommand(kCmd);
							return;
						}
					}
					
					// Don't want to repeate any vertices else we will double vert
					// So we build a unique list of edges
					for (int n = 1; n < ignoredEdgeIDs.Count; ++n)
						edges.Add(ignoredEdgeIDs[n]);
					
					// vertices must be unique across radial faces
					// but also must be in "face normal CW order"
					// Component list must always be in CW order of (v0, v1, v2, v3, ... , v0)
					// v0 and vN are your prying edge, and thus not duplicated.
					if (vertices.Count == 0)
					{
						// The first face contributes its whole outline, both endpoints included.
						vertices.AddRange(ignoredVertexIDs);
						if (tempUVPos != null)
							uvIDs.AddRange(tempUVPos);
					}
					else
					{
						// Later faces add only interior entries, skipping the first and last,
						// which are the shared endpoints; UV IDs are trimmed with the same indices
						// so both lists stay aligned.
						for (int n = 1; n < ignoredVertexIDs.Count - 1; ++n)
						{
							vertices.Add(ignoredVertexIDs[n]);
							if (tempUVPos != null)
								uvIDs.Add(tempUVPos[n]);
						}
					}
				}

				{
					{
						// Swizzle Indexes
						List<int> order = new List<int>(edges);
						// Rotates the list right by one: [e0, e1, e2] becomes [e2, e0, e1].
						int last = edges.Count - 1;
						for (int n = 0; n < edges.Count; ++n)
						{
							order[n] = edges[last];
							last = n;
						}
						edges = order;
					}
					if (faceIDs.Count > 0)
					{
						// Faces are reset to smoothing group 0 before being killed.
						UMXModelerCommandBase tempCmd = new SetSmoothingGroupCommand(
							new RenderableElemIDs(null, null, faceIDs, null, null), 0);
						tempCmd.ModelerMesh = this.GetModeler();
						this.ExecuteAndAddCommand(tempCmd);
						KillFacesCommand kfCmd = new KillFacesCommand();
						kfCmd.ModelerMesh = this.GetModeler();
						kfCmd.FaceIDs = faceIDs.ToArray();
						this.ExecuteAndAddCommand(kfCmd);
					
						// Cull vertices that are part of the face
						// If we want to create a replacement face, we need to create a vertex for everyone that was culled
						List<UnityEngine.Vector3> posList = new List<UnityEngine.Vector3>();
						List<int> posIDList = new List<int>();
						List<UnityEngine.Vector2> uvPosList = new List<UnityEngine.Vector2>();
						List<int> uvIDList = new List<int>();
						// Vertices that died with the faces are marked -1 and their saved
						// positions queued in outline order.
						for (int n = 0; n < vertices.Count; ++n)
						{
							if (!this.GetEdMesh().VertexPool.IsAlive(vertices[n]))
							{
								posList.Add(vertexPositions[vertices[n]]);
								posIDList.Add(vertices[n]);
								vertices[n] = -1;
							}
						}
						for (int n = 0; n < uvIDs.Count; ++n)
						{
							if (!this.GetEdMesh().UVPool.IsAlive(uvIDs[n]))
							{
								uvPosList.Add(uvsPositions[uvIDs[n]]);
								uvIDList.Add(uvIDs[n]);
								uvIDs[n] = -1;
							}
						}
						
						if (posList.Count > 0)
						{
							CreateVerticesCommand newVertsCmd = new CreateVerticesCommand(posList, null);
							newVertsCmd.ModelerMesh = this.GetModeler();
							this.ExecuteAndAddCommand(newVertsCmd);
							int newIdx = 0;
							// New IDs fill the -1 slots in the same order the positions were
							// queued.
							for (int n = 0; n < vertices.Count; ++n)
							{
								if (vertices[n] == -1)
								{
									vertices[n] = newVertsCmd.NewVertexIDs[newIdx];
									newIdx++;
								}
							}
							
							int foundIdx;
							
							// Endpoints are remapped as well so the optional take-out below
							// targets the recreated vertices.
							foundIdx = posIDList.IndexOf(v0ID);
							if (foundIdx != -1)
								v0ID = newVertsCmd.NewVertexIDs[foundIdx];
							
							foundIdx = posIDList.IndexOf(v1ID);
							if (foundIdx != -1)
								v1ID = newVertsCmd.NewVertexIDs[foundIdx];
						}
						
						if (uvIDList.Count > 0)
						{
							int newIdx = 0;
							// Each recreated UV is attached to the vertex at the same outline
							// index.
							for (int n = 0; n < uvIDs.Count; ++n)
							{
								if (uvIDs[n] == -1)
								{
									CreateUVCommand newUVcmd = new CreateUVCommand();
									newUVcmd.ModelerMesh = this.GetModeler();
									newUVcmd.UVPos = uvPosList[newIdx++];
									newUVcmd.VertexID = vertices[n];
									this.ExecuteAndAddCommand(newUVcmd);
									uvIDs[n] = newUVcmd.NewUVID;
								}
							}
						}
						
						// Cull, to ensure faces don't reference edges that don't exist
						for (int n = 0; n < edges.Count; ++n)
						{
							// Dead edges are passed as -1 so the new face does not reference them.
							if (!this.GetEdMesh().EdgePool.IsAlive(edges[n]))
								edges[n] = -1;
						}
					
						// The new face reuses the first face's ID and its cached plane.
						CreateFaceCommand cmd = new CreateFaceCommand(vertices, faceIDs[0], edges, this.GetEdMesh().MeshCache.GetPlane(faceIDs[0], false));
						cmd.ModelerMesh = this.GetModeler();
						// UVs are attached only when there is exactly one per vertex and none is
						// -1.
						cmd.UVIDs = uvIDs.Count != vertices.Count || uvIDs.Contains(-1) ? null : uvIDs.ToArray();
						this.ExecuteAndAddCommand(cmd);
						if (KillVertex)
						{
							// Kill the prying edge
							int[] vertexIDsToKill = new int[]{v0ID, v1ID};
							for (int i= 0; i < vertexIDsToKill.Length; i++)
							{
								int idToKill = vertexIDsToKill[i];
								
								EdVertexHelper vertexHelper = new EdVertexHelper(GetEdMesh(), idToKill);
								List<int> allEdgeIDs;
								vertexHelper.FindAllEdgeIDs(out allEdgeIDs);
								// Only an endpoint left with exactly two edges is taken out;
								// others are skipped.
								if(allEdgeIDs.Count != 2)
									continue;
								
								TakeOutVertexCommand vCmd = new TakeOutVertexCommand(idToKill);
								vCmd.ModelerMesh  = this.GetModeler();
								this.ExecuteAndAddCommand(vCmd);

								// Taking out a vertex can revive vertices under new IDs, so later
								// entries are remapped through ReviveVertexIDs to stay valid.
								for (int n2 = i + 1; n2 < vertexIDsToKill.Length; n2++)
								{
									int index = vCmd.ReviveVertexIDs.IndexOf(vertexIDsToKill[n2]);
									if(index != -1)
										vertexIDsToKill[n2] = vCmd.ReviveNewVertexIDs[index];
								}
							}
						}
					}
				}
			}
		}

		public TakeOutEdgeCommand()
		{
			
		}

		public TakeOutEdgeCommand(int inSplitEdgeID, bool inKillVertex)
		{
			SplitEdgeID = inSplitEdgeID;
			KillVertex = inKillVertex;
		}

    	public override void BackupData()
    	{
			// Backs up the split edge through EdMeshBackup.SaveEdge.
			EdMeshBackup.SaveEdge(SplitEdgeID, this.GetEdMesh());			
		}
	}
}
