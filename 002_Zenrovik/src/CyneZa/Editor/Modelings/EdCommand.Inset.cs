/*
 * Builds an inset of selected mesh faces as a staged shelf command. Assign stores the selection,
 * thickness and the Group and Bridge flags, and clears shelf stages when these change.
 * InitailizeShelf records each affected face's loops into flat parallel lists. KillElement removes
 * the faces and side edges being replaced when Bridge is on, and CreateElement makes the new
 * vertices, UVs, inset faces and bridging quads along with a base position and offset direction
 * for each. ModifyElement places them at base minus direction times Thickness, so it relies on
 * CreateElement's lists, which rely on InitailizeShelf's.
 */
using System;
using System.Collections.Generic;
using Linq = System.Linq.Enumerable;

using UnityEngine;
using MessagePack;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.CyneZa.Editor.Modelings
{
/// <summary>
/// Through IBoolean2DShelf the created inset faces are exposed via NewFaceIDs; every
/// IEdMeshShelfExecutor stage returns early unless IsThickness holds.
/// </summary>
public class InsetCommand : EdMeshShelfCommand, IEdMeshShelfExecutor, IBoolean2DShelf
{
	[field: SerializeField]
	public int[] FaceIDs { get; set; } = default;
	/// <summary>
	/// Signed offset distance; ModifyElement subtracts Thickness times each stored direction, so a
	/// negative value moves the inset the opposite way.
	/// </summary>
	[field: SerializeField]
	float Thickness { get; set; } = default!;
	[field: SerializeField]
	bool Group { get; set; } = default!;
	[field: SerializeField]
	bool Bridge { get; set; } = default!;
	/// <summary>
	/// After Group-mode initialisation this holds the number of connected face groups found, which
	/// equals the number of entries in FaceGroupUnwrapped.
	/// </summary>
	[field: SerializeField]
	public int GroupIndex { get; set; } = default!;
	/// <summary>
	/// Holds one entry per loop of every recorded face, concatenated; FaceVerticesCounts splits it,
	/// so counts [4, 3] mean face 0 uses entries 0 to 3 and face 1 entries 4 to 6. FaceLoopUVIDs
	/// and FaceLoopEnables use the same indexing.
	/// </summary>
	[field: SerializeField]
	public List<int> FaceLoopVertexIDs { get; set; } = new();
	[field: SerializeField]
	public List<int> FaceVerticesCounts { get; set; } = new();
	/// <summary>
	/// One plane normal per recorded face, indexed like FaceVerticesCounts.
	/// </summary>
	[field: SerializeField]
	public List<Vector3> FaceNormals { get; set; } = new();
	/// <summary>
	/// False where the loop's edge is a side edge inside a group; CreateElement builds bridges only
	/// along enabled loops.
	/// </summary>
	[field: SerializeField]
	public List<bool> FaceLoopEnables { get; set; } = new();
	/// <summary>
	/// Group number of each recorded face, used to index FaceGroupUnwrapped.
	/// </summary>
	[field: SerializeField]
	public List<int> FaceGroupIDs { get; set; } = new();
	[field: SerializeField]
	public List<bool> FaceGroupUnwrapped { get; set; } = new();
	[field: SerializeField]
	public List<int> RemakeFaceIDs { get; set; } = new();
	[field: SerializeField]
	public List<int> RemakeEdgeIDs { get; set; } = new();
	/// <summary>
	/// Non-border vertices whose surrounding faces are all selected; Group mode reuses them in the
	/// inset faces instead of copying them.
	/// </summary>
	[field: SerializeField]
	public List<int> InnerAliveVertexIDs { get; set; } = new();
	/// <summary>
	/// InsetVertexIDs, InsetVertexPoses and InsetVertexNormals are parallel by index: new vertex,
	/// base position and the offset vector scaled by Thickness.
	/// </summary>
	[field: SerializeField]
	public List<int> InsetVertexIDs { get; set; } = new();
	[field: SerializeField]
	public List<Vector3> InsetVertexPoses { get; set; } = new();
	[field: SerializeField]
	public List<Vector3> InsetVertexNormals { get; set; } = new();
	/// <summary>
	/// InsetUVIDs, InsetUVPoses and InsetUVDirections are parallel the same way for the new UVs.
	/// </summary>
	[field: SerializeField]
	public List<int> InsetUVIDs { get; set; } = new();
	[field: SerializeField]
	public List<int> FaceLoopUVIDs { get; set; } = new();
	[field: SerializeField]
	public List<Vector2> InsetUVPoses { get; set; } = new();
	[field: SerializeField]
	public List<Vector2> InsetUVDirections { get; set; } = new();
	[field: SerializeField]
	public List<int> InsetFaceIDs { get; set; } = new();

	/// <summary>
	/// The stage clears compare against the stored values, so they must run before the fields are
	/// overwritten. Face sets count as equal when the counts match and no old ID is missing from
	/// the new ones, so [1,2,3] followed by [3,2,1] changes nothing and only a thickness change
	/// then clears back to ModifyElement.
	/// </summary>
	public void Assign(IEnumerable<int> inFaceIDs, float inThickness, bool inGroup, bool inBridge)
	{
		if (Thickness != inThickness)
		{
			GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);
		}
		if ( this.FaceIDs == null ||
			Linq.Count(inFaceIDs) != this.FaceIDs.Length ||
			Linq.Any(Linq.Except(this.FaceIDs, inFaceIDs)) ||
			this.Group != inGroup ||
			this.Bridge != inBridge ||
			this.Thickness == 0 ||
			inThickness == 0 )
		{
			// A zero thickness before or after also forces this, because InitailizeShelf returned
			// without recording anything while Thickness was zero.
			GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
		}

		this.Thickness = inThickness;
		this.Group = inGroup;
		this.Bridge = inBridge;
		this.FaceIDs = Linq.ToArray(inFaceIDs);
	}
	
	/// <summary>
	/// At 0.001 or below, no stage records, kills, creates or moves anything.
	/// </summary>
	bool IsThickness => Mathf.Abs(this.Thickness) > 0.001f;
	
	bool IEdMeshShelfExecutor.IsShelfOnly => false;

	/// <summary>
	/// All inset faces are wrapped in a single-element jagged array.
	/// </summary>
	int[][] IBoolean2DShelf.NewFaceIDs => new [] {this.InsetFaceIDs.ToArray()};
	
	/// <summary>
	/// Rebuilds the recorded face data from the current mesh. The Inset lists are left for
	/// CreateElement to clear and fill.
	/// </summary>
	void IEdMeshShelfExecutor.InitailizeShelf()
	{
		if (!this.IsThickness)
		{
			return;
		}
		
		this.FaceLoopVertexIDs.Clear();
		this.FaceVerticesCounts.Clear();
		this.FaceNormals.Clear();
		this.InnerAliveVertexIDs.Clear();
		this.RemakeEdgeIDs.Clear();
		this.RemakeFaceIDs.Clear();
		this.FaceLoopUVIDs.Clear();
		this.FaceLoopEnables.Clear();
		this.FaceGroupIDs.Clear();
		this.FaceGroupUnwrapped.Clear();

		if (this.Group)
		{
			// Collects the edge IDs of all selected faces' loops, despite the name, together with
			// their vertices.
			var selFacesToCalcs = new HashSet<int>();
			var enabledVerts = new HashSet<int>();
			var faceToGroupNum = new Dictionary<int, int>();
			var queue = new Queue<int>();
			var singleFaces = new HashSet<int>();

			// 그룹 계산
			{
				this.GroupIndex = 0;
				foreach (var faceID in this.FaceIDs)
				{
					foreach (int i in new FaceLoopIter(this.GetShelf().GetEdMesh(), faceID, false))
					{
						var loop = new EdLoopHelper(this.GetShelf().GetEdMesh(), i);
						selFacesToCalcs.Add(loop.EdgeID);
						enabledVerts.Add(loop.VertexID);
					}

					// A face already reached by an earlier flood keeps that group; its edges and
					// vertices were still collected above, but no new group starts.
					if (faceToGroupNum.ContainsKey(faceID))
						continue;

					queue.Clear();
					queue.Enqueue(faceID);
					var faceCount = 0;

					// 페이스 그룹 기반 UV 그룹 판단용
					var isUVUnwrapped = new EdFaceHelper(this.GetShelf().GetEdMesh(), faceID);
					// The group counts as unwrapped only while every face reached is unwrapped and
					// lies on the first face's UV island; one mismatch drops UV handling for the
					// whole group.
					int uvIslandID = isUVUnwrapped.IsUnwrapped ? isUVUnwrapped.UVIslandID : -1;

					// Breadth-first walk over edge-adjacent faces, capped at 20000 steps, with the
					// assert flagging when the cap is reached.
					for (int i = 0; queue.Count > 0 && i < 20000; i++)
					{
						Debug.Assert(i < 19999);

						var currentFaceID = queue.Dequeue();
						if (faceToGroupNum.ContainsKey(currentFaceID))
							continue;
				
						faceToGroupNum.Add(currentFaceID, this.GroupIndex);
						faceCount++;

						var currentFaceHelper = new EdFaceHelper(this.GetShelf().GetEdMesh(), currentFaceID);
						currentFaceHelper.GatherAllEdgesAdjacentFaceIDs(out var nextFaces);

						if (uvIslandID != -1)
						{
							if (!currentFaceHelper.IsUnwrapped || currentFaceHelper.UVIslandID != uvIslandID)
							{
								uvIslandID = -1;
							}
						}

						// Dropping already grouped faces and keeping only selected ones confines
						// each group to connected selected faces.
						nextFaces.ExceptWith(faceToGroupNum.Keys);
						nextFaces.IntersectWith(FaceIDs);
						if (nextFaces.Count > 0)
						{
							foreach (var f in nextFaces)
							{
								queue.Enqueue(f);
							}
						}
					}
					if (faceCount == 1)
					{
						// 그룹에 페이스가 1개 였음
						singleFaces.Add(faceID);
					}
					this.FaceGroupUnwrapped.Add(uvIslandID != -1);
					this.GroupIndex++;
				}

				// 내부 버텍스 계산하기
				foreach(var vID in enabledVerts)
				{
					var vHelper = new EdVertexHelper(this.GetShelf().GetEdMesh(), vID);
					Debug.Assert(!vHelper.IsSingle());

					if (vHelper.IsBorder())
						continue;

					// 모든 페이스가 선택이면 오픈 버텍스가 아니다.
					vHelper.FindAllFaceIDs(out var allFaces);
					// Comparing the vertex's face count with how many of those faces are selected
					// tests that every face around it is selected; a single unselected neighbour
					// leaves it an outer vertex that gets copied.
					if (allFaces.Count == Linq.Count(Linq.Intersect(allFaces, this.FaceIDs)))
					{
						this.InnerAliveVertexIDs.Add(vID);
					}
				}

				// 사이드 엣지에 해당하는 버텍스 (내부 버텍스가 아닐경우)
				var innerVerts = new HashSet<int>(this.InnerAliveVertexIDs);
				var innerFaces = new HashSet<int>();
				// Side edges are the ones dropped when faces are rebuilt. An edge with exactly one
				// inner end is always taken. An edge with no inner end is taken only if it is not
				// a border and all its faces are selected. An edge with both ends inner is
				// skipped.
				foreach(var eID in selFacesToCalcs)
				{
					var edge = new EdEdgeHelper(this.GetShelf().GetEdMesh(), eID);

					// 인셋이면 두 버텍을 포함하지 않음
					if (innerVerts.Contains(edge.V0ID) ^ innerVerts.Contains(edge.V1ID))
					{
						edge.JoinAllFaceIDs(ref innerFaces);
						this.RemakeEdgeIDs.Add(eID);
					}
					else if (!edge.IsBorder())
					{
						if (!(innerVerts.Contains(edge.V0ID) || innerVerts.Contains(edge.V1ID)))
						{
							edge.FindAllFaceIDs(out var allFaces);
							
							// 모든 페이스가 선택이면 오픈 버텍스가 아니다.
							if (allFaces.Count == Linq.Count(Linq.Intersect(allFaces, this.FaceIDs)))
							{
								innerFaces.UnionWith(allFaces);
								this.RemakeEdgeIDs.Add(eID);
							}
						}
					}
				}

				// 사이드 엣지를 가지고 새로운 페이스 셋 만들기
				var sideEdges = new HashSet<int>(this.RemakeEdgeIDs);
				// Single-face groups have no side edges but must still be rebuilt.
				innerFaces.UnionWith(singleFaces);
				this.RemakeFaceIDs.AddRange(innerFaces);

				// 노말 벡터
				foreach (var faceID in this.RemakeFaceIDs)
				{
					// The face is backed up before its loops are recorded.
					this.GetShelf().BackupFace(faceID);
					var count = 0;
					var isUnwrap = this.GetShelf().GetEdMesh().FacePool.GetUnwrapFlag(faceID);
					foreach (int i in new FaceLoopIter(this.GetShelf().GetEdMesh(), faceID, false))
					{
						var loop = new EdLoopHelper(this.GetShelf().GetEdMesh(), i);
						this.FaceLoopVertexIDs.Add(loop.VertexID);
						this.FaceLoopUVIDs.Add(isUnwrap ? loop.UVID : -1);
						// Loops on side edges are disabled so no bridge is built across the inside
						// of a group.
						this.FaceLoopEnables.Add(!sideEdges.Contains(loop.EdgeID));
						count ++;
					}
					this.FaceGroupIDs.Add(faceToGroupNum[faceID]);
					this.FaceNormals.Add(this.GetShelf().GetEdMesh().MeshCache.GetPlane(faceID, false).Normal);
					this.FaceVerticesCounts.Add(count);
				}
			}
		}
		else
		{
			// Without grouping, each selected face is recorded whole and rebuilt on its own, with
			// no enables or group IDs.
			foreach (var faceID in this.FaceIDs)
			{
				this.GetShelf().BackupFace(faceID);
				var count = 0;
				var isUnwrap = this.GetShelf().GetEdMesh().FacePool.GetUnwrapFlag(faceID);
				foreach (int i in new FaceLoopIter(this.GetShelf().GetEdMesh(), faceID, false))
				{
					var loop = new EdLoopHelper(this.GetShelf().GetEdMesh(), i);
					this.FaceLoopVertexIDs.Add(loop.VertexID);
					this.FaceLoopUVIDs.Add(isUnwrap ? loop.UVID : -1);
					count ++;
				}
				this.FaceNormals.Add(this.GetShelf().GetEdMesh().MeshCache.GetPlane(faceID, false).Normal);
				this.FaceVerticesCounts.Add(count);
			}

			this.RemakeFaceIDs.AddRange(this.FaceIDs);
		}
	}

	/// <summary>
	/// Nothing is removed without Bridge. With it, the recorded faces are removed one by one and
	/// then from the BVH in one call. Side edges are removed only in Group mode, the only mode that
	/// records any.
	/// </summary>
	void IEdMeshShelfExecutor.KillElement()
	{
		if (!this.IsThickness)
		{
			return;
		}
		if (this.Bridge)
		{
			foreach(var faceID in this.RemakeFaceIDs)
			{
				this.GetShelf().KillOnlyFace(faceID);
			}

			// BVH로 프레임을 돌리는 놈들은 이놈이 마지막에 호출되어야 함.
			this.GetEdMesh().KillFacesBVH(Linq.ToList(this.RemakeFaceIDs));

			if (this.Group)
			{
				foreach (var edgeID in RemakeEdgeIDs)
				{
					this.GetShelf().KillOnlyEdge(edgeID);
				}
			}
		}
	}

	void IEdMeshShelfExecutor.CreateElement()
	{
		if (!this.IsThickness)
		{
			return;
		}
		
		this.CreateElement();
	}

	void IEdMeshShelfExecutor.ModifyElement()
	
	{
		if (!this.IsThickness)
		{
			return;
		}
		
		this.ModifyElement();
	}

	/// <summary>
	/// Sums the unit vectors to both neighbours to bisect the corner. When they nearly cancel
	/// (length 0.01 or less, as for three collinear points), it falls back to the prev-to-next
	/// direction crossed with the face normal.
	/// </summary>
	Vector3 GetInsetNormal(Vector3 prevPos, Vector3 pos, Vector3 nextPos, Vector3 normal)
	{
		// 인셋 방향이 틀리면, 버텍스 노말로도 계산해서 잡아준다.
		// 아니면 플랜의 방향으로 잡아준다.
		var delta = (prevPos - pos).normalized + (nextPos - pos).normalized;
		if (delta.magnitude > 0.01)
		{
			return delta.normalized;
		}
		else
		{
			// 일직선에 버텍스가 있는 케이스
			var tangeant = (nextPos - prevPos).normalized;
			var tmpNormal = Vector3.Cross(tangeant, normal);
			return tmpNormal;
		}
	}

	/// <summary>
	/// Returns the in-plane perpendicular of the edge as normal cross edge direction. A zero-length
	/// edge normalises to zero and yields zero.
	/// </summary>
	Vector3 GetInsetVertexNormal(Vector3 pos, Vector3 nextPos, Vector3 normal)
	{
		var delta = (nextPos - pos).normalized;
		if (delta.magnitude > 0.01)
		{
			return Vector3.Cross(normal, delta);
		}
		else
		{
			return Vector3.zero;
		}
	}
	
	void CreateElement()
	{
		this.InsetVertexIDs.Clear();
		this.InsetVertexPoses.Clear();
		this.InsetVertexNormals.Clear();
		this.InsetUVIDs.Clear();
		this.InsetUVPoses.Clear();
		this.InsetUVDirections.Clear();
		this.InsetFaceIDs.Clear();

		if (this.Group)
		{
			var faceCount = 0;
			var vIDs = new List<int>();
			var uvIDs = new List<int>();
			var insetoffsets = new List<Vector2>();
			var groupToVIDs = new Dictionary<int, Dictionary<int, int>>();
			var vertexNormals = new Dictionary<int, Vector3>();
			var vertexNormalTails = new Dictionary<int, Vector3>();
			
			// Inner vertices keep their original IDs in the inset faces; every other loop vertex
			// is replaced by a copy.
			var enabledVerts = new HashSet<int>(this.InnerAliveVertexIDs);

			var faceIDs = new List<int>();
			var faceUVIDs = new List<int>();
			var groupToUVIDs = new Dictionary<int, int>();
			var insetDirs = new Dictionary<int, Vector2>();
			var insetDirTails = new Dictionary<int, Vector2>();
			// 그룹 인셋 하기
			
			for (int f = 0; f < this.FaceVerticesCounts.Count; f++)
			{
				var count = this.FaceVerticesCounts[f];

				faceIDs.Clear();
				faceUVIDs.Clear();
				insetoffsets.Clear();

				var groupIndex = this.FaceGroupIDs[f];
				// UV data is created only when the face's whole group was found to be unwrapped.
				var isUnwrapped = this.FaceGroupUnwrapped[groupIndex];

				for (int i = 0; i < count; i++)
				{
					var vID = this.FaceLoopVertexIDs[faceCount + i];
					var uvID = this.FaceLoopUVIDs[faceCount + i];
					if (isUnwrapped)
					{
						insetoffsets.Add(this.GetShelf().GetEdMesh().UVPool.GetUV(uvID));
					}
					if (enabledVerts.Contains(vID))
					{
						faceIDs.Add(vID);
						if (isUnwrapped)
						{
							faceUVIDs.Add(uvID);
						}
					}
					// 페이스 그룹 버텍스가 이미 한개 이상의 페이스(이전의 그룹)에 속한 점이라면 해당 페이스그룹에 속하는 버텍스를 찾는다
					else if (groupToVIDs.TryGetValue(vID, out var indices))
					{
						// 그룹 버텍스가 없다면 만들어 준다.
						if (!indices.TryGetValue(groupIndex, out var newID))
						{
							// An outer vertex gets one copy per group, so faces of one group share
							// it while another group touching the same vertex gets its own.
							var pos = this.GetShelf().GetEdMesh().VertexPool.GetPos(vID);
							newID = this.GetShelf().CreateVertex(pos);
							indices.Add(groupIndex, newID);

							this.InsetVertexIDs.Add(newID);
							this.InsetVertexPoses.Add(pos);
							
							if (isUnwrapped)
							{
								Debug.Assert(uvID != -1);
								var uvPos = this.GetShelf().GetEdMesh().UVPool.GetUV(uvID);
								var uvpID = this.GetShelf().CreateUV(uvPos, newID);
								groupToUVIDs.Add(newID, uvpID);
								this.InsetUVIDs.Add(uvpID);
								this.InsetUVPoses.Add(uvPos);
							}
						}
						faceIDs.Add(newID);
						if (isUnwrapped)
						{
							Debug.Assert(groupToUVIDs.TryGetValue(newID, out var pos));
							faceUVIDs.Add(pos);
						}
					}
					// 페이스 그룹에 속하는 새로운 버텍스 맵을 추가한다.
					else
					{
						// The first time an outer vertex is met, its per-group map is started with
						// this group's copy.
						var pos = this.GetShelf().GetEdMesh().VertexPool.GetPos(vID);
						var newID = this.GetShelf().CreateVertex(pos);
						var vertMap = new Dictionary<int, int> {
							{ groupIndex, newID}
						};
						groupToVIDs.Add(vID, vertMap);
						this.InsetVertexIDs.Add(newID);
						this.InsetVertexPoses.Add(pos);
						faceIDs.Add(newID);
						
						if (isUnwrapped)
						{
							Debug.Assert(uvID != -1);
							var uvPos = this.GetShelf().GetEdMesh().UVPool.GetUV(uvID);
							var uvpID = this.GetShelf().CreateUV(uvPos, newID);
							groupToUVIDs.Add(newID, uvpID);
							this.InsetUVIDs.Add(uvpID);
							this.InsetUVPoses.Add(uvPos);
							faceUVIDs.Add(uvpID);
						}
					}
				}
				
				// Sums signed angles between consecutive UV edge vectors, which total about plus
				// or minus 360 for a simple loop; a positive total flips the UV inset side. UVs
				// (0,0), (1,0), (1,1), (0,1) turn +90 four times, so flip is true.
				var flip = false;

				if (isUnwrapped)
				{
					var lastIndex = insetoffsets.Count - 1;
					var prevDelta = insetoffsets[0] - insetoffsets[lastIndex];
					var turns = 0f;
					for (int i = 0; i < insetoffsets.Count; i++)
					{

						var edgeDelta = insetoffsets[(i + 1) % insetoffsets.Count] - insetoffsets[i];
						turns += Vector2.SignedAngle(prevDelta, edgeDelta);
						prevDelta = edgeDelta;
					}
					flip = turns > 0f;
				}
				for (int i = 0; i < count; i++)
				{
					if (this.FaceLoopEnables[faceCount + i])
					{
						vIDs.Clear();
						uvIDs.Clear();
						var prvIndex = (i + count - 1) % count;

						var prvVert = new EdVertexHelper(this.GetShelf().GetEdMesh(), this.FaceLoopVertexIDs[faceCount + prvIndex]);
						var curVert = new EdVertexHelper(this.GetShelf().GetEdMesh(), this.FaceLoopVertexIDs[faceCount + i]);
						// A bridge is needed only where at least one end of the edge was replaced
						// by a copy; an edge between two inner vertices keeps both original IDs
						// and gets nothing.
						if (prvVert.GetID() != faceIDs[prvIndex] || curVert.GetID() != faceIDs[i])
						{
							var normal = this.GetInsetVertexNormal(prvVert.Pos, curVert.Pos, this.FaceNormals[f]);
							var vNormal = normal.normalized;

							// The first edge leaving a copy fixes its head direction and the first
							// edge entering it fixes its tail direction; later edges do not
							// overwrite them.
							if (!vertexNormals.ContainsKey(faceIDs[prvIndex]))
							{
								vertexNormals.Add(faceIDs[prvIndex], vNormal);
							}
							if (!vertexNormalTails.ContainsKey(faceIDs[i]))
							{
								vertexNormalTails.Add(faceIDs[i], vNormal);
							}
							// The quad runs original prev, original current, copy of current, copy
							// of prev, so it spans the gap between the old edge and the inset
							// edge.
							vIDs.Add(prvVert.GetID());
							vIDs.Add(curVert.GetID());
							vIDs.Add(faceIDs[i]);
							vIDs.Add(faceIDs[prvIndex]);
							if (isUnwrapped)
							{
								var prvUVVert = new EdUVHelper(this.GetShelf().GetEdMesh(), this.FaceLoopUVIDs[faceCount + prvIndex]);
								var curUVVert = new EdUVHelper(this.GetShelf().GetEdMesh(), this.FaceLoopUVIDs[faceCount + i]);
								// The UV edge is turned 90 degrees and divided by the 3D edge
								// length, giving UV change per unit of Thickness; a UV edge of 0.2
								// on a 2-unit edge yields length 0.1.
								var insetDelta = Vector2.Perpendicular(curUVVert.UV - prvUVVert.UV);
								if (flip)
								{
									insetDelta = -insetDelta;
								}
								var tmpPos = curVert.Pos - prvVert.Pos;
								var uvDistance = tmpPos.magnitude;
								if (uvDistance > 1e-5f)
								{
									insetDelta = insetDelta / uvDistance;
								}
								insetDirs.Add(faceUVIDs[prvIndex], insetDelta);
								insetDirTails.Add(faceUVIDs[i], insetDelta);
								
								if (this.Bridge)
								{
									uvIDs.Add(this.FaceLoopUVIDs[faceCount + prvIndex]);
									uvIDs.Add(this.FaceLoopUVIDs[faceCount + i]);
									uvIDs.Add(faceUVIDs[i]);
									uvIDs.Add(faceUVIDs[prvIndex]);
									var bridgeFace = this.GetShelf().CreateFace(vIDs, uvIDs, -1, null, false, default);
									this.GetEdMesh().AddFaceBVH(bridgeFace);
								}
							}
							else if (this.Bridge)
							{
								var bridgeFace = this.GetShelf().CreateFace(vIDs, null, -1, null, false, default);
								this.GetEdMesh().AddFaceBVH(bridgeFace);
							}
						}
					}
				}
				// The inset face uses the mix of reused inner vertices and copies gathered above,
				// in loop order.
				if (isUnwrapped)
				{
					this.InsetFaceIDs.Add(this.GetShelf().CreateFace(faceIDs, faceUVIDs, -1, null, false, default));
				}
				else
				{
					this.InsetFaceIDs.Add(this.GetShelf().CreateFace(faceIDs, null, -1, null, false, default));
				}
				faceCount += count;
			}

			this.GetEdMesh().AddFaceBVH(Linq.ToList(this.InsetFaceIDs));
			
			// Each copy's offset bisects its head and tail perpendiculars, divided by its cosine
			// to the head, so each adjacent edge moves by Thickness. A right angle with (1,0,0)
			// and (0,1,0) gives (0.707,0.707,0) scaled by 1/0.707 to length 1.414; at 1e-5 or
			// below the bisector is kept unscaled.
			for (int i = 0; i < this.InsetVertexIDs.Count; i++)
			{
				var vID = this.InsetVertexIDs[i];
				var avgDir = vertexNormals[vID];
				// 끝부분 서로 마주보는 점이 면과 이루는 각도 * 역수를 해서 길이를 보정해줌
				var tailDir = vertexNormalTails[vID];
				var normal = (avgDir + tailDir).normalized;
				var lenPow2 = normal.magnitude != 0.0f ? Mathf.Abs(Vector3.Dot(avgDir, normal)) : 0.0f;
				if (lenPow2 > 1e-5f)
				{
					this.InsetVertexNormals.Add(normal * (1 / lenPow2));
				}
				else
				{
					this.InsetVertexNormals.Add(normal);
				}
			}
			// UV offsets use the negated direction of head plus tail at the average of their
			// lengths; head (0,0.5) and tail (0.5,0) give (-0.354,-0.354).
			for (int i = 0; i < this.InsetUVIDs.Count; i++)
			{
				var id = this.InsetUVIDs[i];
				var avgDir = insetDirs[id];
				var tailDir = insetDirTails[id];
				var lenBegin = avgDir.magnitude;
				var lenEnd = tailDir.magnitude;
				var delta = avgDir + tailDir;
				var normal = -delta.normalized * ((lenBegin + lenEnd) * 0.5f);
				this.InsetUVDirections.Add(normal);
			}
		}
		else
		{
			// 개별 인셋 하기
			var vertIndex = 0;
			var insetVerts = new List<int>();
			var insetUVs = new List<int>();
			for (int f = 0; f < this.FaceVerticesCounts.Count; f++)
			{
				// InitailizeShelf stored -1 for every loop of a face that is not unwrapped, so the
				// first loop decides.
				var isUnwrapped = this.FaceLoopUVIDs[vertIndex] != -1;
				var count = this.FaceVerticesCounts[f];
				
				// New vertices for the whole face; ModifyElement later sets their positions from
				// InsetVertexPoses.
				var insetVertIDs = this.GetShelf().CreateVertices(count);
				this.InsetVertexIDs.AddRange(insetVertIDs);
				int[] insetUVIDs = null;
				if (isUnwrapped)
				{
					var uvs = new Vector2[count];
					var center = Vector2.zero;
					var centerPos = Vector3.zero;
					for (int i = 0; i < count; i++)
					{
						uvs[i] = this.GetShelf().GetEdMesh().UVPool.GetUV(this.FaceLoopUVIDs[vertIndex + i]);
						center += uvs[i];
						centerPos += this.GetShelf().GetEdMesh().VertexPool.GetPos(this.FaceLoopVertexIDs[vertIndex + i]);
					}
					center /= count;
					centerPos /= count;
					for (int i = 0; i < count; i++)
					{
						var delta = this.GetShelf().GetEdMesh().VertexPool.GetPos(this.FaceLoopVertexIDs[vertIndex + i]) - centerPos;
						var distance = delta.magnitude;
						// Each UV moves relative to the UV centroid, divided by the vertex's 3D
						// distance to the face centroid; a UV 0.3 from its centroid on a vertex
						// 1.5 units out gives length 0.2 per unit of Thickness.
						this.InsetUVDirections.Add((center - uvs[i]) / distance);
					}
					// The new UVs start as copies of the original UVs.
					insetUVIDs = this.GetShelf().CreateUVs(uvs, insetVertIDs);
					
					this.InsetUVIDs.AddRange(insetUVIDs);
					this.InsetUVPoses.AddRange(uvs);
					this.InsetFaceIDs.Add(this.GetShelf().CreateFace(insetVertIDs, insetUVIDs, -1, null, false, default));
				}
				else
				{
					this.InsetFaceIDs.Add(this.GetShelf().CreateFace(insetVertIDs, null, -1, null, false, default));
				}
				
				// Prev, current and next slide along the loop starting at entries count-1, 0 and
				// 1.
				var prvIndex = count - 1;
				var prvVert = new EdVertexHelper(this.GetShelf().GetEdMesh(), this.FaceLoopVertexIDs[vertIndex + prvIndex]);
				var nextVert = new EdVertexHelper(this.GetShelf().GetEdMesh(), this.FaceLoopVertexIDs[vertIndex + 1]);
				var curVert = new EdVertexHelper(this.GetShelf().GetEdMesh(), this.FaceLoopVertexIDs[vertIndex + 0]);
				
				for (int i = 0; i < count; i++)
				{
					insetVerts.Clear();
					insetVerts.Add(prvVert.GetID());
					insetVerts.Add(curVert.GetID());
					insetVerts.Add(insetVertIDs[i]);
					insetVerts.Add(insetVertIDs[prvIndex]);

					this.InsetVertexPoses.Add(curVert.Pos);
					var normal = this.GetInsetVertexNormal(prvVert.Pos, curVert.Pos, this.FaceNormals[f]);
					var tailNormal = this.GetInsetVertexNormal(curVert.Pos, nextVert.Pos, this.FaceNormals[f]);
					var delta = (normal.normalized + tailNormal.normalized).normalized;
					var avgDir = normal.normalized;
					// 끝부분 서로 마주보는 점이 면과 이루는 각도 * 역수를 해서 길이를 보정해줌
					var lenPow2 = delta.magnitude != 0.0f ? Mathf.Abs(Vector3.Dot(avgDir, delta)) : 0.0f;
					if (lenPow2 > 1e-5f)
					{
						this.InsetVertexNormals.Add(delta * (1 / lenPow2));
					}
					else
					{
						this.InsetVertexNormals.Add(delta);
					}

					if (this.Bridge)
					{
						if (isUnwrapped)
						{
							insetUVs.Clear();
							insetUVs.Add(this.FaceLoopUVIDs[vertIndex + prvIndex]);
							insetUVs.Add(this.FaceLoopUVIDs[vertIndex + i]);
							insetUVs.Add(insetUVIDs[i]);
							insetUVs.Add(insetUVIDs[prvIndex]);
							
							var insetFace = this.GetShelf().CreateFace(insetVerts, insetUVs, -1, null, false, default);
							this.GetEdMesh().AddFaceBVH(insetFace);
						}
						else
						{
							var insetFace = this.GetShelf().CreateFace(insetVerts, null, -1, null, false, default);
							this.GetEdMesh().AddFaceBVH(insetFace);
						}
					}

					prvIndex = i;
					prvVert = curVert;
					curVert = nextVert;
					// The index wraps, so at i = 2 of a quad the next vertex returns to entry 0.
					nextVert = new EdVertexHelper(this.GetShelf().GetEdMesh(), this.FaceLoopVertexIDs[vertIndex + ((i + 2) % count)]);
				}
				vertIndex += count;
			}
			this.GetEdMesh().AddFaceBVH(Linq.ToList(this.InsetFaceIDs));
			foreach (var f in this.InsetFaceIDs)
			{
				Debug.Log($"[inset] {f}");
			}
			// The BVH is refit after the inset faces are added.
			this.GetEdMesh().Refitting();
		}
	}

	/// <summary>
	/// Each new vertex and UV is set to base minus direction times Thickness; with Thickness 0.1,
	/// base (1,0,0) and direction (0,0,1.414), the vertex goes to (1,0,-0.1414).
	/// </summary>
	void ModifyElement()
	{
		var meshHelper = this.GetShelf().GetEdMesh();
		for (int i = 0; i < this.InsetVertexIDs.Count; i++)
		{
			var vID = this.InsetVertexIDs[i];
			meshHelper.VertexPool.SetPos(vID, this.InsetVertexPoses[i] - this.InsetVertexNormals[i] * this.Thickness);
		}
		for (int i = 0; i < this.InsetUVIDs.Count; i++)
		{
			var uvID = this.InsetUVIDs[i];
			meshHelper.UVPool.SetUV(uvID, this.InsetUVPoses[i] - this.InsetUVDirections[i] * this.Thickness);
		}
	}
}
}
