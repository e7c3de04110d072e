/*
 * Builds and draws overlay meshes for a mesh editor: vertex, edge and face layers for the 3D view,
 * and vertex, edge and face layers for a UV view, each stored in one EditorMesh slot of
 * editorMeshes. Every private Build* method compares the slot's stored build version, selection
 * version and highlight ID with the EdMesh and EdElemSelection. It then rewrites only what the
 * resulting hint or flags call for: indices, positions, UVs or colors. Render and UVRender first
 * reset the highlight IDs that the current highlight mode does not use, then build and draw each
 * layer enabled in drawMode or uvDrawMode. When EditorMaterials.GeometryShadersSupported is set,
 * the *Geometry variants emit one vertex per element with Points or Lines topology; otherwise each
 * element is expanded into four vertex copies forming a quad. The settings setters reset every
 * slot's selection version so colors and thicknesses are rebuilt on the next build.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;


namespace Zenrovik.CyneZa.Runtime
{
	public class EditorMeshes
	{
		/// <summary>
		/// Bit flags, so drawMode and uvDrawMode can enable several layers at once; the highlight
		/// switches in Render and UVRender treat the value as a single flag.
		/// </summary>
		[Flags]
		public enum DrawMode{
			None = 0,
			Vertex = 1 << 0,
			Edge = 1 << 1,
			Face = 1 << 2,
		}

		/// <summary>
		/// Index into editorMeshes; AllOverlayMeshCount comes last and sizes that array, giving six
		/// slots.
		/// </summary>
		public enum EditorMeshIndex {
			Vertex = 0,
			Edge,
			Face,
			UVVertex,
			UVEdge,
			UVFace,
			AllOverlayMeshCount
		}

		/// <summary>
		/// Edge builders write twice this value into the x of the edge geometry UVs;
		/// SelectedWireframeThick is used the same way for selected and highlighted edges.
		/// </summary>
		public float WireframeThick;
		public float SelectedWireframeThick;
		public Color EdgeColor;
		public Color VertexColor;
		public Color HighlightColor;
		public Color SelectedColor;
		public Color SeamColor;
		public Color SharpEdgeColor;
		/// <summary>
		/// Sent to the vertex material as _VertexSize on every DrawVertex call.
		/// </summary>
		public float VertexOverlaySize;
		/// <summary>
		/// When set, vertex colors come from SoftSelectionColor, and the edge and face builders
		/// carry soft-selection weights in the y of their geometry UVs.
		/// </summary>
		public bool SoftSelection;
		public bool DisplayUVSeam;
		public bool DisplaySharpEdge;
		/// <summary>
		/// When set, the 3D builders read positions from cache.GetAniamtedVertexPositions instead
		/// of VertexPool.Positions.
		/// </summary>
		public bool ApplyAnimation;
		[Obsolete] public bool HideEdge;
		[Obsolete] public bool HideVertex;
		[Obsolete] public bool XRayMode;
		/// <summary>
		/// Colors read by the UV builders: the shared color marks elements listed by the selection
		/// as shared, and the highlight color wins over every other.
		/// </summary>
		public Color UVVertexColor;
		public Color UVEdgeColor;
		public Color UVFaceColor;
		public Color UVSelectedColor;
		public Color UVHighlitedColor;
		public Color UVSeamColor;
		public Color UVSharedColor;
		/// <summary>
		/// Written into the x of the UV edge geometry UVs; the selected thickness replaces it for
		/// highlighted and selected loops.
		/// </summary>
		public float UVWireframeThickness;
		public float UVSelectedWireframeThickness;
		public float UVVertexOverlaySize;
		/// <summary>
		/// Layers that Build and Render produce in the 3D view; set by SetMode and changed by
		/// ReplaceMode.
		/// </summary>
		DrawMode drawMode;
		/// <summary>
		/// Selects which highlight IDs Render keeps; when it is exactly Vertex, BuildEdge and
		/// BuildEdgeGeometry also skip coloring selected edges.
		/// </summary>
		DrawMode highlightMode;
		/// <summary>
		/// Layers on which soft selection is shown; SetMode resets it to all three.
		/// </summary>
		public DrawMode softSelectionMode;
		/// <summary>
		/// UV-view counterparts of drawMode and highlightMode, set only through SetUVMode.
		/// </summary>
		DrawMode uvDrawMode;
		DrawMode uvHighlightMode;
		/// <summary>
		/// One slot per EditorMeshIndex; filled by Init and set to null again by Destroy.
		/// </summary>
		EditorMesh[] editorMeshes = new EditorMesh[(int)EditorMeshIndex.AllOverlayMeshCount];

		public bool isInitialize;
		/// <summary>
		/// Static fallback used when no selection is given; because it is static, highlight IDs
		/// that Render writes into it are shared by every EditorMeshes instance.
		/// </summary>
		private static EdElemSelection nullSelection = new EdElemSelection();
		/// <summary>
		/// Mesh and selection from the last Build(edMesh, edElemSelection) call, reused by the
		/// parameterless Build.
		/// </summary>
		EdMesh edMesh;
		EdElemSelection edElemSelection;

		/// <summary>
		/// Computes the change flags the UV builders need. Selection and highlight differ when the
		/// stored versions or IDs no longer match. A change of the current material index or of the
		/// UV channel filter forces hint to All, and the new value is written back into editorMesh
		/// at once, so the next call sees it as current.
		/// </summary>
		private void BuildUVVersionChecker(EditorMesh editorMesh, EdElemSelection edElemSelection, int highlightID, out EdBuildHint hint, out bool updateSelection, out bool updateHightlight, out int selectedMaterial)
		{
			hint = EdBuildHint.None;
			updateSelection = editorMesh.SelectionVersion != edElemSelection.SelectionVersion;
			updateHightlight = editorMesh.HighlightID != highlightID;
			selectedMaterial = edElemSelection.GetCurrentMaterialIndex();
			if (editorMesh.EditorMeshCheckSelectedMaterial != selectedMaterial)
			{
				hint = EdBuildHint.All;
				editorMesh.EditorMeshCheckSelectedMaterial = selectedMaterial;
			}
			if(editorMesh.EditorMeshCheckUVChannelFilter != edElemSelection.UVChannel)
			{
				hint = EdBuildHint.All;
				editorMesh.EditorMeshCheckUVChannelFilter = edElemSelection.UVChannel;
			}

		}

		/// <summary>
		/// Builds the UV vertex overlay without geometry shaders: every loop gets four vertices,
		/// one copy in each block of countVertex, and two triangles join them into a quad. With 10
		/// loops, loop 3 uses vertices 3, 13, 23 and 33, and its triangles are (3,13,23) and
		/// (3,23,33).
		/// </summary>
		private void BuildUVVertex (EdMesh edMesh, EditorMesh editorVertexMesh, EdElemSelection edElemSelection) 
		{
			EdBuildHint hint;
			bool checkSelection;
			bool checkHighlight;
			int selectedMaterial;
			BuildUVVersionChecker (editorVertexMesh, edElemSelection, edElemSelection.HighlightUVID, out hint, out checkSelection,out checkHighlight,out selectedMaterial);
			// Because | binds tighter than && and does not short-circuit, this reads
			// editorVertexMesh != null && (BuildCheck | checkSelection | checkHighlight), and
			// BuildCheck always runs and updates hint by ref even when only the selection or
			// highlight changed.
			if(editorVertexMesh != null && editorVertexMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight)
			{
				var cache = edMesh.MeshCache;
				// The cache is refreshed before its loop arrays are read below.
				cache.UpdateCache (EdBuildHint.None);
				// A using declaration, so the scope is disposed when the enclosing block is left,
				// including through the early return below.
				using var collectionScope = new CollectionCacheScope ();
				{
					var uvChannel = editorVertexMesh.EditorMeshCheckUVChannelFilter;
					// Rebuilding indices clears the mesh, which drops its colors, so colors must
					// be rewritten as well; a changed highlight also needs new colors.
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					// One slot per loop in the cache; the quad expansion needs four times as many
					// vertices, e.g. 10 loops give 40.
					int countVertex = cache.LoopPositions.Length;
					int countArray = countVertex * 4;
					if (hint.CheckHint (EdBuildHint.Indices))
					{
						editorVertexMesh.editorMesh.Clear ();
						// 16-bit indices are used while the vertex count stays below 65535; for
						// example 20000 loops give 80000 vertices and switch to 32-bit.
						editorVertexMesh.editorMesh.indexFormat = countArray < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					// With the channel disabled the mesh is emptied and the method returns before
					// the versions are stored, so the next call checks again.
					if (!cache.IsUVEnable (uvChannel)) 
					{
						editorVertexMesh.editorMesh.Clear ();
						return;	
					}

					if (hint.CheckHint (EdBuildHint.Positions)) 
					{
						// No mesh data is written into these positions; where each loop sits is
						// given by its UVs in channel 0.
						var points = CollectionCacheManager.GetVector3Array (countArray);
						editorVertexMesh.editorMesh.SetVertices (points, 0,countArray);
					}

					if (hint.CheckHint (EdBuildHint.UVs))
					{
						// All four blocks receive the same loop UVs, so each corner of a loop's
						// quad starts from that loop's UV.
						foreach (var fc in new FaceIter (edMesh))
						{
							var uvs = CollectionCacheManager.GetVector2Array (countArray);
							Array.Copy (cache.LoopUVs[uvChannel], uvs, countVertex);
							Array.Copy (cache.LoopUVs[uvChannel], 0, uvs, countVertex, countVertex);
							Array.Copy (cache.LoopUVs[uvChannel], 0, uvs, countVertex * 2, countVertex);
							Array.Copy (cache.LoopUVs[uvChannel], 0, uvs, countVertex * 3, countVertex);
							editorVertexMesh.editorMesh.SetUVs (0,uvs, 0, countArray);
						}
					}

					// Order of precedence for each loop: highlighted UV, then selected UV, then
					// shared UV, then the plain vertex color.
					if(checkSelection)
					{
						var colors = CollectionCacheManager.GetColor32Array (countArray);
						var vertexColor = UVVertexColor;
						var selectedColor = UVSelectedColor;
						var sharedColor = UVSharedColor;
						// Storing the highlight here makes the next highlight comparison match, so
						// an unchanged highlight does not trigger another rebuild.
						editorVertexMesh.HighlightID = edElemSelection.HighlightUVID;

						// Everything starts transparent, so loops of faces skipped below (not
						// unwrapped in this channel or on another material) stay invisible.
						colors.Fill(new Color32(0,0,0,0),0,countArray);
						// Copied into a HashSet so the per-loop Contains checks are hash lookups.
						var selectedUvs = new HashSet<int> (edElemSelection.GetSelectedUVIDs ());
						var selectedShareds = edElemSelection.SelectedSharedUVIDs;
						foreach (var fc in new FaceIter (edMesh))
						{
							var faceHelper = new EdFaceHelper (edMesh, fc);
							if(!faceHelper.GetUnwrappedChannel (uvChannel))
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {fc}'s MaterialID is undifined.");
							}

							// A selected material of -1 shows every face; otherwise only faces
							// with that material ID are colored. A face with MatID -1 is only
							// shown in the show-all case.
							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								foreach (int lp in new FaceAndHoleLoopIter (edMesh, fc))
								{
									var pp = new EdLoopHelper (edMesh, lp);
									if (editorVertexMesh.HighlightID == pp.GetUVID (uvChannel)) {
										colors[lp] = UVHighlitedColor;
										colors[lp + countVertex] = UVHighlitedColor;
										colors[lp + countVertex * 2] = UVHighlitedColor;
										colors[lp + countVertex * 3] = UVHighlitedColor;
									} else if (selectedUvs.Contains (pp.GetUVID (uvChannel))) {
										colors[lp] = selectedColor;
										colors[lp + countVertex] = selectedColor;
										colors[lp + countVertex * 2] = selectedColor;
										colors[lp + countVertex * 3] = selectedColor;

									} else if (selectedShareds.Contains (pp.GetUVID (uvChannel))) {
										colors[lp] = sharedColor;
										colors[lp + countVertex] = sharedColor;
										colors[lp + countVertex * 2] = sharedColor;
										colors[lp + countVertex * 3] = sharedColor;
									} else {
										colors[lp] = vertexColor;
										colors[lp + countVertex] = vertexColor;
										colors[lp + countVertex * 2] = vertexColor;
										colors[lp + countVertex * 3] = vertexColor;
									}
								}
							}
						}

						editorVertexMesh.editorMesh.SetColors (colors, 0, colors.Length);
					}

					// The corner offsets depend only on the block layout, so they are written only
					// together with the indices.
					if (hint.CheckHint (EdBuildHint.Indices))
					{
						var geomUv = CollectionCacheManager.GetVector2Array (countArray);
						// Block 0 gets (-1,-1), block 1 (1,-1), block 2 (1,1) and block 3 (-1,1):
						// the four corners of each loop's quad, read from UV channel 2.
						geomUv.Fill (new Vector2 (-1,-1),0,countVertex);
						geomUv.Fill (new Vector2 (1,-1),countVertex,countVertex);
						geomUv.Fill (new Vector2 (1,1),countVertex * 2,countVertex);
						geomUv.Fill (new Vector2 (-1,1),countVertex * 3,countVertex);
						var indices = CollectionCacheManager.GetIntArray (countVertex * 6);
						var cnt = 0;
						// Only live loops get triangles, six indices each, so dead loop slots keep
						// vertices but are never drawn.
						foreach(var fc in new LoopIter(edMesh))
						{
							indices[cnt] = fc;
							cnt++;
							indices[cnt] = fc + countVertex;
							cnt++;
							indices[cnt] = fc + countVertex * 2;
							cnt++;
							indices[cnt] = fc;
							cnt++;
							indices[cnt] = fc + countVertex * 2;
							cnt++;
							indices[cnt] = fc + countVertex * 3;
							cnt++;
						}
						editorVertexMesh.editorMesh.SetUVs (2,geomUv, 0, countArray);
						editorVertexMesh.editorMesh.SetIndices (indices, 0, cnt, MeshTopology.Triangles, 0);
					}
					// Recording both versions is what lets the next call skip the parts that did
					// not change.
					editorVertexMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorVertexMesh.edBuildVersion = edMesh.BuildVersion;
				}

			}
		}

		/// <summary>
		/// Geometry-shader variant of the UV vertex overlay: one vertex per loop slot using the
		/// cache's loop positions and UVs, drawn as points, with the same coloring rules as the
		/// quad version.
		/// </summary>
		private void BuildUVVertexGeometry (EdMesh edMesh, EditorMesh editorVertexMesh, EdElemSelection edElemSelection)
		{
			EdBuildHint hint;
			bool checkSelection;
			bool checkHighlight;
			int selectedMaterial;
			BuildUVVersionChecker (editorVertexMesh, edElemSelection, edElemSelection.HighlightUVID, out hint, out checkSelection,out checkHighlight,out selectedMaterial);
			if(editorVertexMesh != null && editorVertexMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight)
			{
				var cache = edMesh.MeshCache;
				cache.UpdateCache (EdBuildHint.None);
				var uvChannel = editorVertexMesh.EditorMeshCheckUVChannelFilter;
				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					int countVertex = cache.LoopPositions.Length;
					// Same early exit as the quad version: the mesh is emptied and the versions
					// are not stored.
					if (!cache.IsUVEnable (uvChannel)) 
					{
						editorVertexMesh.editorMesh.Clear ();
						return;	
					}


					if (hint.CheckHint (EdBuildHint.Indices))
					{
						editorVertexMesh.editorMesh.Clear ();
						// Here the vertex count equals the loop count, since there is no fourfold
						// expansion.
						editorVertexMesh.editorMesh.indexFormat = countVertex < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (hint.CheckHint (EdBuildHint.Positions)) 
					{
						editorVertexMesh.editorMesh.SetVertices (cache.LoopPositions, 0, countVertex);
					}

					if (hint.CheckHint (EdBuildHint.UVs)) 
					{
						if (cache.IsUVEnable (uvChannel)) 
						{
							editorVertexMesh.editorMesh.SetUVs (0,cache.LoopUVs[uvChannel], 0, countVertex);
						}
						else 
						{
							editorVertexMesh.editorMesh.uv = null;
						}
					}

					if(checkSelection)
					{
						var colors = CollectionCacheManager.GetColor32Array (countVertex);
						var vertexColor = UVVertexColor;
						var selectedColor = UVSelectedColor;
						var sharedColor = UVSharedColor;
						editorVertexMesh.HighlightID = edElemSelection.HighlightUVID;

						// Loops of faces that fail the channel or material test keep this
						// transparent color.
						colors.Fill(new Color32(0,0,0,0),0,countVertex);
						var selectedUvs = new HashSet<int> (edElemSelection.GetSelectedUVIDs ());
						var selectedShareds = edElemSelection.SelectedSharedUVIDs;
						foreach (var fc in new FaceIter (edMesh))
						{
							var faceHelper = new EdFaceHelper (edMesh, fc);
							if(!faceHelper.GetUnwrappedChannel (uvChannel))
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {fc}'s MaterialID is undifined.");
							}

							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								foreach (int lp in new FaceAndHoleLoopIter (edMesh, fc))
								{
									var lpHelper = new EdLoopHelper (edMesh, lp);
									// Same precedence as the quad version: highlight, selected,
									// shared, then plain.
									if (editorVertexMesh.HighlightID == lpHelper.GetUVID (uvChannel)) {
										colors[lp] = UVHighlitedColor;
									} else if (selectedUvs.Contains (lpHelper.GetUVID (uvChannel))) {
										colors[lp] = selectedColor;
									} else if (selectedShareds.Contains (lpHelper.GetUVID (uvChannel))) {
										colors[lp] = sharedColor;
									} else {
										colors[lp] = vertexColor;
									}

								}
							}
						}
						editorVertexMesh.editorMesh.SetColors (colors, 0, countVertex);
					}
					
					if (hint.CheckHint (EdBuildHint.Indices))
					{
						// Sized by the live loop count; each index is a loop ID, because vertex
						// slots are addressed by loop ID.
						var indices = CollectionCacheManager.GetIntArray (edMesh.LoopPool.GetAliveElemCount ());

						int cnt = 0;
						foreach(var fc in new LoopIter(edMesh))
						{
							indices[cnt] = fc;
							cnt++;
						}

						editorVertexMesh.editorMesh.SetIndices (indices, 0,cnt, MeshTopology.Points,0);
					}

					editorVertexMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorVertexMesh.edBuildVersion = edMesh.BuildVersion;
				}
			}
		}

		/// <summary>
		/// Builds the UV edge overlay without geometry shaders: each loop owns a quad for the edge
		/// between its UV and the previous loop's UV. Blocks 0 and 1 sit at the current UV and
		/// blocks 2 and 3 at the previous one, while UV channel 2 stores the opposite end with a
		/// side sign in z.
		/// </summary>
		private void BuildUVEdge (EdMesh edMesh, EditorMesh editorEdgeMesh, EdElemSelection edElemSelection) {
			EdBuildHint hint;
			bool checkSelection;
			bool checkHighlight;
			int selectedMaterial;
			BuildUVVersionChecker (editorEdgeMesh, edElemSelection, edElemSelection.HighlightUVLoopID, out hint, out checkSelection,out checkHighlight,out selectedMaterial);
			if(editorEdgeMesh != null && editorEdgeMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight)
			{
				var cache = edMesh.MeshCache;
				cache.UpdateCache (EdBuildHint.None);
				var uvChannel = editorEdgeMesh.EditorMeshCheckUVChannelFilter;

				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					if (!cache.IsUVEnable (uvChannel))
					{
						editorEdgeMesh.editorMesh.Clear ();
						return;
					}
					// Here the slot count comes from the channel's UV array rather than from
					// LoopPositions.
					int countVertex = cache.LoopUVs[uvChannel].Length;
					int countArray = countVertex * 4;

					
					if (hint.CheckHint (EdBuildHint.Indices))
					{
						editorEdgeMesh.editorMesh.Clear ();
						editorEdgeMesh.editorMesh.indexFormat = countArray < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (hint.CheckHint (EdBuildHint.Positions)) 
					{
						var points = CollectionCacheManager.GetVector3Array (countArray);
						editorEdgeMesh.editorMesh.SetVertices (points, 0,countArray);
					}

					if (hint.CheckHint (EdBuildHint.UVs))
					{
						var uvs = CollectionCacheManager.GetVector2Array (countArray);
						var geomUVs = CollectionCacheManager.GetVector3Array (countArray);
						foreach(var lp in new LoopIter(edMesh)) 
						{
							var lpHelper = new EdLoopHelper (edMesh, lp);
							// Loops with no UV ID in this channel are skipped, so their slots are
							// left as the pooled array gave them.
							if (lpHelper.GetUVID (uvChannel) == -1)
								continue;
							var current = lpHelper.GetUV (uvChannel);
							// Despite the variable name, this is the previous loop's UV, so each
							// quad spans the edge that ends at this loop.
							var next = lpHelper.GetPrevLoopUV (uvChannel);
							uvs[lp] = current;
							uvs[lp + countVertex] = current;
							uvs[lp + countVertex * 2] = next;
							uvs[lp + countVertex * 3] = next;
							geomUVs[lp] = next;
							geomUVs[lp + countVertex] = next;
							geomUVs[lp + countVertex * 2] = current;
							geomUVs[lp + countVertex * 3] = current;

							// The z values 1, -1, -1, 1 mark which side of the edge line each
							// corner lies on; for loop 5 with 10 slots that is vertices 5, 15, 25
							// and 35.
							geomUVs[lp].z = 1;
							geomUVs[lp + countVertex].z = -1;
							geomUVs[lp + countVertex * 2].z = -1;
							geomUVs[lp + countVertex * 3].z = 1;
						}

						editorEdgeMesh.editorMesh.SetUVs (0,uvs, 0, countArray);
						editorEdgeMesh.editorMesh.SetUVs (2,geomUVs, 0, countArray);
					}

					if(checkSelection)
					{
						// Colors go to the mesh colors and thickness goes to UV channel 3: x is
						// the width, and y is 0 for normal edges and 0.1 for selected or
						// highlighted ones.
						var colors = CollectionCacheManager.GetColor32Array (countArray);
						var geomUvs = CollectionCacheManager.GetVector2Array (countArray);

						colors.Fill (new Color32 (0, 0, 0, 0), 0, countArray);
						geomUvs.Fill (new Vector2 (UVWireframeThickness, 0), 0, countArray);

						var selectedUV = new Vector2(UVSelectedWireframeThickness,0.1f);
						editorEdgeMesh.HighlightID = edElemSelection.HighlightUVLoopID;
						// Shared loops only change color; only highlighted and selected loops also
						// get the selected thickness.
						var selectedEdgeUV = edElemSelection.SelectedSharedLoopIDs;
						var selectedLoops = new HashSet<int> (edElemSelection.GetSelectedLoopIDs ());
						// Duplicate loop IDs count as selected, so they get both the selected
						// color and the selected thickness.
						selectedLoops.UnionWith (edElemSelection.SelectedDuplicateLoopIDs);
						foreach(var fc in new FaceIter(edMesh))
						{
							var faceHelper = new EdFaceHelper (edMesh, fc);
							if(!faceHelper.GetUnwrappedChannel (uvChannel))
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {fc}'s MaterialID is undifined.");
							}

							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								foreach (int lp in new FaceAndHoleLoopIter (edMesh, fc))
								{			
									// For edges the highlight is compared with the loop ID itself,
									// not with a UV ID.
									if (lp == editorEdgeMesh.HighlightID) {
										colors[lp] = UVHighlitedColor;
										colors[lp + countVertex] = UVHighlitedColor;
										colors[lp + countVertex * 2] = UVHighlitedColor;
										colors[lp + countVertex * 3] = UVHighlitedColor;

										geomUvs[lp] = selectedUV;
										geomUvs[lp + countVertex] = selectedUV;
										geomUvs[lp + countVertex * 2] = selectedUV;
										geomUvs[lp + countVertex * 3] = selectedUV;
									} else if (selectedLoops.Contains (lp)) {
										colors[lp] = UVSelectedColor;
										colors[lp + countVertex] = UVSelectedColor;
										colors[lp + countVertex * 2] = UVSelectedColor;
										colors[lp + countVertex * 3] = UVSelectedColor;

										geomUvs[lp] = selectedUV;
										geomUvs[lp + countVertex] = selectedUV;
										geomUvs[lp + countVertex * 2] = selectedUV;
										geomUvs[lp + countVertex * 3] = selectedUV;
									} else if (selectedEdgeUV.Contains (lp)) {
										colors[lp] = UVSharedColor;
										colors[lp + countVertex] = UVSharedColor;
										colors[lp + countVertex * 2] = UVSharedColor;
										colors[lp + countVertex * 3] = UVSharedColor;
									} else {
										colors[lp] = UVEdgeColor;
										colors[lp + countVertex] = UVEdgeColor;
										colors[lp + countVertex * 2] = UVEdgeColor;
										colors[lp + countVertex * 3] = UVEdgeColor;
									}
								}
							}
						}

						editorEdgeMesh.editorMesh.SetColors (colors, 0, countArray);
						editorEdgeMesh.editorMesh.SetUVs (3, geomUvs, 0, countArray);
					}

					// Only faces that pass the channel and material tests get triangles, so edges
					// of other faces are not drawn even though their vertices were written.
					if (hint.CheckHint (EdBuildHint.Indices))
					{
						var cnt = 0;
						var indices = CollectionCacheManager.GetIntArray (countVertex * 6);
						foreach(var fc in new FaceIter(edMesh))
						{
							var faceHelper = new EdFaceHelper (edMesh, fc);
							if(!faceHelper.GetUnwrappedChannel (uvChannel))
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {fc}'s MaterialID is undifined.");
							}

							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								foreach (int lp in new FaceAndHoleLoopIter (edMesh, fc)) {

									// The two triangles (lp, lp+n, lp+2n) and (lp+2n, lp+n, lp+3n)
									// cover the loop's quad; with n = 10 and lp = 5 that is
									// (5,15,25) and (25,15,35).
									indices[cnt] = lp;
									cnt++;
									indices[cnt] = lp + countVertex;
									cnt++;
									indices[cnt] = lp + countVertex * 2;
									cnt++;

									indices[cnt] = lp + countVertex * 2;
									cnt++;
									indices[cnt] = lp + countVertex;
									cnt++;
									indices[cnt] = lp + countVertex * 3;
									cnt++;		 
								}
							}
						}

						editorEdgeMesh.editorMesh.SetIndices (indices, 0, cnt, MeshTopology.Triangles, 0);
					}

					editorEdgeMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorEdgeMesh.edBuildVersion = edMesh.BuildVersion;
				}
			}
		}

		/// <summary>
		/// Geometry-shader variant of the UV edge overlay: each loop has two vertex slots, lp and
		/// lp + countVertex, both holding its own UV. Each line joins slot lp to the second slot of
		/// the previous loop in the ring, and the lines are drawn with Lines topology.
		/// </summary>
		private void BuildUVEdgeGeometry (EdMesh edMesh, EditorMesh editorEdgeMesh, EdElemSelection edElemSelection)
		{
			EdBuildHint hint;
			bool checkSelection;
			bool checkHighlight;
			int selectedMaterial;
			BuildUVVersionChecker (editorEdgeMesh, edElemSelection, edElemSelection.HighlightUVLoopID, out hint, out checkSelection,out checkHighlight,out selectedMaterial);
			if(editorEdgeMesh != null && editorEdgeMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight)
			{
				var cache = edMesh.MeshCache;
				cache.UpdateCache (EdBuildHint.None);
				var uvChannel = editorEdgeMesh.EditorMeshCheckUVChannelFilter;

				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					if (!cache.IsUVEnable (uvChannel))
					{
						editorEdgeMesh.editorMesh.Clear ();
						return;
					}
					// Guards against a channel reported as enabled whose UV array is missing: the
					// error is logged and the mesh emptied.
					if (cache.LoopUVs[uvChannel] == null) {
						Debug.LogError ("Crash Mesh Cache in UVChannels");
						editorEdgeMesh.editorMesh.Clear ();
						return;
					}
					int countVertex = cache.LoopUVs[uvChannel].Length;
					// Two slots per loop, e.g. 12 loop UVs give 24 vertices.
					int countArray = countVertex * 2;

					if (hint.CheckHint (EdBuildHint.Indices))
					{
						editorEdgeMesh.editorMesh.Clear ();
						editorEdgeMesh.editorMesh.indexFormat = countArray < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (hint.CheckHint (EdBuildHint.Positions)) 
					{
						var points = CollectionCacheManager.GetVector3Array (countArray);
						editorEdgeMesh.editorMesh.SetVertices (points, 0,countArray);
					}

					if (hint.CheckHint (EdBuildHint.UVs))
					{
						var uvs = CollectionCacheManager.GetVector2Array (countArray);

						// Both halves hold the same loop UVs, so a loop's second slot sits at the
						// same UV as its first.
						Array.Copy (cache.LoopUVs[uvChannel], uvs, countVertex);
						Array.Copy (cache.LoopUVs[uvChannel], 0, uvs, countVertex, countVertex);
						editorEdgeMesh.editorMesh.SetUVs (0,uvs, 0, countArray);
					}

					if(checkSelection)
					{
						var colors = CollectionCacheManager.GetColor32Array (countArray);
						var geomUvs = CollectionCacheManager.GetVector2Array (countArray);

						colors.Fill (new Color32 (0, 0, 0, 0), 0, countArray);
						geomUvs.Fill (new Vector2 (UVWireframeThickness, 0), 0, countArray);

						var selectedUV = new Vector2(UVSelectedWireframeThickness,0.1f);
						editorEdgeMesh.HighlightID = edElemSelection.HighlightUVLoopID;
						var selectedEdgeUV = edElemSelection.SelectedSharedLoopIDs;
						var selectedLoops = new HashSet<int> (edElemSelection.GetSelectedLoopIDs ());
						selectedLoops.UnionWith (edElemSelection.SelectedDuplicateLoopIDs);

						foreach(var fc in new FaceIter(edMesh))
						{
							var faceHelper = new EdFaceHelper (edMesh, fc);
							if(!faceHelper.GetUnwrappedChannel (uvChannel))
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {fc}'s MaterialID is undifined.");
							}

							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								// Starting from the entry loop's predecessor makes the first
								// loop's line close the ring back to the last loop.
								int lpPrevID = edMesh.LoopPool.GetLoopPrevID(edMesh.FacePool.GetEntryLoopID (fc));
								foreach (int lp in new FaceLoopIter (edMesh, fc,false))
								{
									if (lp == editorEdgeMesh.HighlightID) {
										colors[lp] = UVHighlitedColor;
										// The color belongs to the line that ends at lp, so it is
										// also written into the previous loop's second slot, the
										// other endpoint of that line.
										colors[lpPrevID + countVertex] = UVHighlitedColor;
										geomUvs[lp] = selectedUV;
										geomUvs[lpPrevID + countVertex] = selectedUV;
									}else if (selectedLoops.Contains (lp)) {
										colors[lp] = UVSelectedColor;
										colors[lpPrevID + countVertex] = UVSelectedColor;
										geomUvs[lp] = selectedUV;
										geomUvs[lpPrevID + countVertex] = selectedUV;
									}else if (selectedEdgeUV.Contains (lp)) {
										colors[lp] = UVSharedColor;
										colors[lpPrevID + countVertex] = UVSharedColor;
									} else {
										colors[lp] = UVEdgeColor;
										colors[lpPrevID + countVertex] = UVEdgeColor;
									}
									// Advancing the predecessor keeps each line paired with the
									// loop just before it.
									lpPrevID = lp;
								}

								// Each hole is its own ring, so the predecessor restarts from the
								// hole's entry loop.
								foreach (int hole in new FaceHoleInFaceIter(edMesh,fc)) {
									lpPrevID = edMesh.LoopPool.GetLoopPrevID(edMesh.FaceHolePool.GetEntryLoopID (hole));
									foreach (int lp in new FaceHoleLoopIter(edMesh,hole)) {									
										if (lp == editorEdgeMesh.HighlightID) {
											colors[lp] = UVHighlitedColor;
											colors[lpPrevID + countVertex] = UVHighlitedColor;
											geomUvs[lp] = selectedUV;
											geomUvs[lpPrevID + countVertex] = selectedUV;
										}else if (selectedLoops.Contains (lp)) {
											colors[lp] = UVSelectedColor;
											colors[lpPrevID + countVertex] = UVSelectedColor;
											geomUvs[lp] = selectedUV;
											geomUvs[lpPrevID + countVertex] = selectedUV;
										}else if (selectedEdgeUV.Contains (lp)) {
											colors[lp] = UVSharedColor;
											colors[lpPrevID + countVertex] = UVSharedColor;
										} else {
											colors[lp] = UVEdgeColor;
											colors[lpPrevID + countVertex] = UVEdgeColor;
										}
										lpPrevID = lp;
									}
								}
							}
						}

						editorEdgeMesh.editorMesh.SetColors (colors, 0, countArray);
						// In this variant the thickness values go to UV channel 2, not channel 3.
						editorEdgeMesh.editorMesh.SetUVs (2, geomUvs, 0, countArray);
					}

					if (hint.CheckHint (EdBuildHint.Indices))
					{
						int cnt = 0;
						// Two indices per loop, which matches countArray.
						var indices = CollectionCacheManager.GetIntArray (countArray);
						foreach(var fc in new FaceIter(edMesh))
						{
							var faceHelper = new EdFaceHelper (edMesh, fc);
							if(!faceHelper.GetUnwrappedChannel (uvChannel))
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {fc}'s MaterialID is undifined.");
							}

							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								// Example: a face with loops 4, 7 and 9 in order and 20 slots
								// gives the lines (4,29), (7,24) and (9,27), each running from a
								// loop's UV to the previous loop's UV.
								var curLpID = edMesh.LoopPool.GetLoopPrevID(edMesh.FacePool.GetEntryLoopID (fc));
								foreach (int lp in new FaceLoopIter (edMesh, fc,false))
								{
									indices[cnt] = lp;
									cnt++;
									indices[cnt] = curLpID + countVertex;
									cnt++;
									curLpID = lp;
								}

								foreach (int hole in new FaceHoleInFaceIter(edMesh,fc)) {
									curLpID = edMesh.LoopPool.GetLoopPrevID(edMesh.FaceHolePool.GetEntryLoopID (hole));
									foreach (int lp in new FaceHoleLoopIter(edMesh,hole)) {									
										indices[cnt] = lp;
										cnt++;
										indices[cnt] = curLpID + countVertex;
										cnt++;
										curLpID = lp;
									}
								}
							}
						}


						editorEdgeMesh.editorMesh.SetIndices (indices, 0, cnt, MeshTopology.Lines, 0);
					}
					editorEdgeMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorEdgeMesh.edBuildVersion = edMesh.BuildVersion;
				}
			}
		}

		/// <summary>
		/// Builds the UV face overlay: one vertex per loop at its cached position with the
		/// channel's loop UVs in UV channel 0. Faces are colored as selected or plain, and the
		/// cached triangles of faces passing the channel and material filters are drawn.
		/// </summary>
		private void BuildUVFace(EdMesh edMesh, EditorMesh editorUVFaceMesh, EdElemSelection edElemSelection)
		{
			EdBuildHint hint;
			bool checkSelection;
			bool checkHighlight;
			int selectedMaterial;
			BuildUVVersionChecker (editorUVFaceMesh, edElemSelection, edElemSelection.HighlightUVFaceID, out hint, out checkSelection,out checkHighlight,out selectedMaterial);
			// Unlike the other UV builders, this also checks edMesh for null;
			// BuildUVVersionChecker has already run above.
			if(edMesh != null &&  editorUVFaceMesh != null && editorUVFaceMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight)
			{
				var cache = edMesh.MeshCache;
				cache.UpdateCache(EdBuildHint.None);
				var uvChannel = editorUVFaceMesh.EditorMeshCheckUVChannelFilter;
				using var collectionScope = new CollectionCacheScope();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					if (!cache.IsUVEnable (uvChannel))
					{
						editorUVFaceMesh.editorMesh.Clear ();
						return;
					}

					if (hint.CheckHint (EdBuildHint.Indices))
					{
						editorUVFaceMesh.editorMesh.Clear ();
						// The vertex count is the loop count, so the index format depends on it
						// directly.
						editorUVFaceMesh.editorMesh.indexFormat = cache.LoopPositions.Length < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (hint.CheckHint (EdBuildHint.Positions)) 
					{
						editorUVFaceMesh.editorMesh.SetVertices(cache.LoopPositions, 0,cache.LoopPositions.Length);
					}

					if (hint.CheckHint (EdBuildHint.UVs)) 
					{
						editorUVFaceMesh.editorMesh.SetUVs (0, cache.LoopUVs[uvChannel], 0, cache.LoopUVs[uvChannel].Length);
					}

					if(checkSelection)
					{
						var lpCount = cache.LoopPositions.Length;
						var colors = CollectionCacheManager.GetColor32Array (lpCount);
						// Loops of faces outside the filter stay transparent.
						colors.Fill (new Color32 (0, 0, 0, 0), 0, lpCount);

						var selectedLoops = new HashSet<int> (edElemSelection.GetSelectedLoopIDs ());

						foreach(var fc in new FaceIter(edMesh))
						{
							var faceHelper = new EdFaceHelper (edMesh, fc);
							if(!faceHelper.GetUnwrappedChannel (uvChannel))
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {fc}'s MaterialID is undifined.");
							}

							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								foreach (int lp in new FaceAndHoleLoopIter (edMesh, fc))
								{
									// The selected color only appears while UVRender has put the
									// selection into UV face mode; otherwise every shown face uses
									// the plain face color.
									if (edElemSelection.IsUVFaceSelection && selectedLoops.Contains (lp)) {
										colors[lp] = UVSelectedColor;
									} else {
										colors[lp] = UVFaceColor;
									}
								}
							}
						}

						if (checkSelection)
						{
							checkHighlight = false;
							// A highlight ID that is not a live face becomes -1 and paints
							// nothing; the highlight is written after the selection colors, so it
							// wins.
							editorUVFaceMesh.HighlightID = edMesh.FacePool.IsAlive (edElemSelection.HighlightUVFaceID) ? edElemSelection.HighlightUVFaceID : -1;
							if (editorUVFaceMesh.HighlightID != -1)
							{
								foreach (int lp in new FaceAndHoleLoopIter (edMesh, editorUVFaceMesh.HighlightID))
								{
									colors[lp] = UVHighlitedColor;
								}
							}
						}

						editorUVFaceMesh.editorMesh.SetColors (colors, 0, lpCount);
					}

					if (hint.CheckHint (EdBuildHint.Indices))
					{
						// Two passes: the first collects the faces that pass the filter and adds
						// up their triangle counts to size the index array, and the second copies
						// each face's triangle indices.
						int triCount = 0;
						var uvChannelFilter = editorUVFaceMesh.EditorMeshCheckUVChannelFilter;
						var faceIDList = CollectionCacheManager.GetElemIDTypeList ();
						// Walks every face slot up to the last index, skipping dead ones.
						for(var i=0;i<edMesh.FacePool.GetArrayLastIndex();i++)
						{
							var faceHelper = new EdFaceHelper (edMesh, i);
							if (!faceHelper.IsAlive)
								continue;

							if (faceHelper.MatID == -1) {
								Debug.LogWarning ($"Face {i}'s MaterialID is undifined.");
							}

							if (faceHelper.MatID == selectedMaterial || selectedMaterial == -1) {
								if (faceHelper.GetUnwrappedChannel (uvChannelFilter)) {
									faceIDList.Add (i);
									triCount += edMesh.MeshCache.GetTriangleCount (edMesh, i);
								}
							}
						}

						var indices = CollectionCacheManager.GetIntArray(triCount*3);
						int encodeIndex = 0;
						for (int i = 0; i < faceIDList.Count; i++)
						{
							var faceIndex = faceIDList[i];
							var triangleCount = edMesh.MeshCache.GetTriangleCount(edMesh, faceIndex);
							if (triangleCount == 0)
								continue;
							// Writes the face's triangle indices starting at encodeIndex and
							// returns how many it wrote, which moves the write position forward.
							var indexCount = edMesh.MeshCache.GetTriangeIndexRange (faceIndex, ref indices, encodeIndex);
							encodeIndex += indexCount;
						}

						editorUVFaceMesh.editorMesh.SetIndices (indices, 0, triCount * 3, MeshTopology.Triangles, 0);
					}

					editorUVFaceMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorUVFaceMesh.edBuildVersion = edMesh.BuildVersion;
					// Storing the raw highlight value, rather than the -1 used above for a dead
					// face, makes the next highlight comparison match, so a stale ID does not
					// force a rebuild on every call.
					editorUVFaceMesh.HighlightID = edElemSelection.HighlightUVFaceID;
				}
			}
		}

		/// <summary>
		/// The first call creates the EditorMesh objects; later calls only replace meshes that are
		/// null.
		/// </summary>
		public void Init()
		{
			if (!isInitialize) {
				isInitialize = true;
				for (var i = 0; i < editorMeshes.Length; i++) {
					editorMeshes [i] = new EditorMesh ();
				}
			} else {
				for (var i = 0; i < editorMeshes.Length; i++) {
					// A Mesh that Unity has destroyed compares equal to null, so such meshes are
					// replaced here too.
					if (editorMeshes [i].editorMesh == null) {
						editorMeshes [i].editorMesh = new Mesh ();
					}
				}
			}
		}

		/// <summary>
		/// Destroys every mesh immediately, empties the slots and clears the flag, so the next Init
		/// allocates fresh EditorMesh objects.
		/// </summary>
		public void Destroy()
		{
            if (isInitialize)
            {
                isInitialize = false;

                for (int i = 0; i < editorMeshes.Length; i++)
                {
                    if (editorMeshes[i] != null && editorMeshes[i].editorMesh != null)
                    {
                        UnityEngine.Object.DestroyImmediate (editorMeshes[i].editorMesh);
                    }
                    editorMeshes[i] = null;
                }
            }
		} 

		/// <summary>
		/// Initializes on demand, so callers may ask for a slot before any build.
		/// </summary>
		public EditorMesh GetEditorMesh(EditorMeshIndex editorIndex)
		{
			if (!isInitialize) {
				Init ();
			}
			return editorMeshes [(int)editorIndex];
		}

		/// <summary>
		/// Maps a weight to a red-green-blue ramp, with red at weight 1 and blue at weight 0; alpha
		/// is alpha × 255.
		/// </summary>
		private Color32 SoftSelectionColor(float weight, float alpha)
		{
			// Weight 1 gives index 0 and weight 0 gives 512, so each color channel below is a
			// clamped function of this index.
			int colorIndex = (int)((1f - weight) * 512);
			// Weight 1 → (255,0,0); 0.75 → index 128 → (255,128,0); 0.5 → index 256 →
			// (128,255,128); 0 → index 512 → (0,0,255).
			return new Color32 ((byte)Mathf.Clamp(384 - colorIndex,0,255), (byte)Mathf.Clamp(256 - Mathf.Abs(colorIndex - 256),0,255), (byte)Mathf.Clamp(384 - Mathf.Abs(colorIndex - 512),0,255), (byte)(alpha * 255));
		}

		/// <summary>
		/// Compares all incoming values with the current ones before assigning; any difference
		/// resets the selection version of every slot so colors and thicknesses are rebuilt.
		/// </summary>
		public void SetOverlaySettings (Color vertexColor, Color edgeColor, Color highlightColor, Color selectedColor, Color seamColor, Color sharpEdgeColor, float wireframeThick, float selectedWireframeThick, float vertexOverlaySize, bool softSelection, bool displayUVSeam, bool displaySharpEdge, bool applyAnimation)
		{
			if(VertexColor != vertexColor || EdgeColor != edgeColor || HighlightColor != highlightColor || 
				SelectedColor != selectedColor || SeamColor != seamColor || SharpEdgeColor != sharpEdgeColor || 
				WireframeThick != wireframeThick || SelectedWireframeThick != selectedWireframeThick || 
				VertexOverlaySize != vertexOverlaySize || SoftSelection != softSelection || DisplayUVSeam != displayUVSeam ||
				DisplaySharpEdge != displaySharpEdge || ApplyAnimation != applyAnimation)
			{
				ResetSelectVersion();
			}
			VertexColor = vertexColor;
			EdgeColor = edgeColor;
			HighlightColor = highlightColor;
			SelectedColor = selectedColor;
			SeamColor = seamColor;
			SharpEdgeColor = sharpEdgeColor;
			WireframeThick = wireframeThick;
			SelectedWireframeThick = selectedWireframeThick;
			VertexOverlaySize = vertexOverlaySize;
			SoftSelection = softSelection;
			DisplayUVSeam = displayUVSeam;
			DisplaySharpEdge = displaySharpEdge;
			ApplyAnimation = applyAnimation;
		}

		/// <summary>
		/// Same pattern for the UV overlay values: any change forces the slots to rebuild colors on
		/// their next build.
		/// </summary>
		public void SetUVOverlaySettings (Color uvVertexColor, Color uvEdgeColor, Color uvFaceColor, Color uvSelectedColor, Color uvHighlitedColor, Color uvSeamColor, Color uvSharedColor, float uvWireframeThickness, float uvSelectedWireframeThickness, float uvVertexOverlaySize) 
		{
			if(
			UVVertexColor != uvVertexColor ||
			UVEdgeColor != uvEdgeColor ||
			UVFaceColor != uvFaceColor ||
			UVSelectedColor != uvSelectedColor ||
			UVHighlitedColor != uvHighlitedColor ||
			UVSeamColor != uvSeamColor ||
			UVSharedColor != uvSharedColor ||
			UVWireframeThickness != uvWireframeThickness ||
			UVSelectedWireframeThickness != uvSelectedWireframeThickness ||
			UVVertexOverlaySize != uvVertexOverlaySize)
			{
				ResetSelectVersion();
			}

			UVVertexColor = uvVertexColor;
			UVEdgeColor = uvEdgeColor;
			UVFaceColor = uvFaceColor;
			UVSelectedColor = uvSelectedColor;
			UVHighlitedColor = uvHighlitedColor;
			UVSeamColor = uvSeamColor;
			UVSharedColor = uvSharedColor;
			UVWireframeThickness = uvWireframeThickness;
			UVSelectedWireframeThickness = uvSelectedWireframeThickness;
			UVVertexOverlaySize = uvVertexOverlaySize;
		}

		/// <summary>
		/// Skips null slots, which exist after Destroy.
		/// </summary>
		void ResetSelectVersion()
		{
			foreach (var editorMesh in editorMeshes) {
				if (editorMesh != null) {
					editorMesh.ResetSelectVersion ();
				}
			}
		}

		/// <summary>
		/// Sets the editor mode.
		/// </summary>
		/// <param name="drawMode">Draw mode.</param>
		/// <param name="highlightMode">Highlight mode. This highlight mode hides selections that can not be selected.</param>
		internal void SetMode(DrawMode drawMode, DrawMode highlightMode = EditorMeshes.DrawMode.None)
		{
			// Also resets softSelectionMode to all three layers, so SetSoftSelection must be
			// called after this to narrow it.
			this.drawMode = drawMode;
			this.highlightMode = highlightMode;
			softSelectionMode = DrawMode.Vertex | DrawMode.Edge | DrawMode.Face;
		}

		/// <summary>
		/// Sets the soft selection mode.
		/// </summary>
		/// <param name="softSelection">Soft selection.</param>
		internal void SetSoftSelection(DrawMode softSelection = EditorMeshes.DrawMode.Vertex | EditorMeshes.DrawMode.Edge | EditorMeshes.DrawMode.Face)
		{
			softSelectionMode = softSelection;
		}

		/// <summary>
		/// Replaces the editor mode.
		/// </summary>
		/// <param name="addDrawMode">Add draw mode.</param>
		/// <param name="removeDrawMode">Remove draw mode.</param>
		internal void ReplaceMode(DrawMode addDrawMode, DrawMode removeDrawMode)
		{
			// Adding happens first and removing second, so a flag present in both ends up cleared:
			// Vertex|Edge plus Face minus Edge gives Vertex|Face.
			drawMode |= addDrawMode;
			drawMode &= ~removeDrawMode;
		}

		internal void SetUVMode(DrawMode drawMode, DrawMode highlightMode)
		{
			uvDrawMode = drawMode;
			uvHighlightMode = highlightMode;
		}

		/// <summary>
		/// A null mesh keeps the previously stored one, while a null selection falls back to the
		/// shared nullSelection.
		/// </summary>
		public void Build (EdMesh edMesh, EdElemSelection edElemSelection) {
			if (edMesh != null) {
				this.edMesh = edMesh;
			}
			if (edElemSelection != null) {
				this.edElemSelection = edElemSelection;
			} else {
				this.edElemSelection = nullSelection;
			}
			Build ();
		}


		/// <summary>
		/// Builds every enabled layer without drawing; if no mesh has ever been given, the assert
		/// in this branch fails and logs, then the method returns.
		/// </summary>
		public void Build () {
			if (edMesh == null)
			{
				Debug.Assert (edMesh != null && edElemSelection != null);
				return;
			}

			if (drawMode.HasFlag (DrawMode.Face)) {
				BuildFace (edMesh,edElemSelection);
			}
			if (drawMode.HasFlag (DrawMode.Edge)) {
				BuildEdge (edMesh,edElemSelection);
			}

			if (drawMode.HasFlag (DrawMode.Vertex)) {
				BuildVertex (edMesh,edElemSelection);
			}

			// UV layers follow uvDrawMode and are built in the order face, edge, vertex.
			if (uvDrawMode.HasFlag (DrawMode.Face)) {
				BuildUVFace (edMesh,edElemSelection);
			}

			if (uvDrawMode.HasFlag (DrawMode.Edge)) {
				BuildUVEdge (edMesh,edElemSelection);
			}

			if (uvDrawMode.HasFlag (DrawMode.Vertex)) {
				BuildUVVertex (edMesh,edElemSelection);
			}
		}

		/// <summary>
		/// Init runs first so the slot exists; the shader capability chooses between one point per
		/// vertex and four-vertex quads.
		/// </summary>
		public void BuildVertex (EdMesh edMesh, EdElemSelection edElemSelection) {
			Init ();
			if (EditorMaterials.GeometryShadersSupported) {
				BuildVertexGeometry (edMesh,editorMeshes [(int)EditorMeshIndex.Vertex],edElemSelection);
			} else {
				BuildVertex (edMesh,editorMeshes [(int)EditorMeshIndex.Vertex],edElemSelection);
			}
		}

		public void BuildEdge (EdMesh edMesh, EdElemSelection edElemSelection) {
			Init ();
			if (EditorMaterials.GeometryShadersSupported) {
				// Edge selection colors are suppressed only when highlightMode is exactly Vertex.
				BuildEdgeGeometry (edMesh,editorMeshes [(int)EditorMeshIndex.Edge],edElemSelection,highlightMode == DrawMode.Vertex);
			} else {
				BuildEdge (edMesh,editorMeshes [(int)EditorMeshIndex.Edge],edElemSelection,highlightMode == DrawMode.Vertex);
			}
		}

		public void BuildFace (EdMesh edMesh, EdElemSelection edElemSelection) {
			Init ();
			BuildFace (edMesh,editorMeshes [(int)EditorMeshIndex.Face],edElemSelection);
		}

		public void BuildUVVertex(EdMesh edMesh, EdElemSelection edElemSelection) 
		{
			Init ();
			if (EditorMaterials.GeometryShadersSupported) {
				BuildUVVertexGeometry (edMesh,editorMeshes [(int)EditorMeshIndex.UVVertex],edElemSelection);
			} else {
				BuildUVVertex (edMesh,editorMeshes [(int)EditorMeshIndex.UVVertex],edElemSelection);
			}
		}

		public void BuildUVEdge(EdMesh edMesh, EdElemSelection edElemSelection)
		{
			Init ();
			if (EditorMaterials.GeometryShadersSupported) {
				BuildUVEdgeGeometry (edMesh,editorMeshes [(int)EditorMeshIndex.UVEdge],edElemSelection);
			} else {
				BuildUVEdge (edMesh,editorMeshes [(int)EditorMeshIndex.UVEdge],edElemSelection);
			}
		}

		public void BuildUVFace(EdMesh edMesh, EdElemSelection edElemSelection)
		{
			Init ();
			BuildUVFace (edMesh,editorMeshes [(int)EditorMeshIndex.UVFace],edElemSelection);
		}

		/// <summary>
		/// Writes into the given selection: it resets the highlight IDs that highlightMode does not
		/// use, then builds and draws each enabled layer in the order face, edge, vertex.
		/// </summary>
		public void Render(Matrix4x4 tm, EdMesh edMesh, EdElemSelection edElemSelection) 
		{
			// A null selection falls back to the shared nullSelection, so the highlight resets
			// below land on that static object.
			if (edElemSelection == null) {
				edElemSelection = nullSelection;
			}

			// A value that combines several flags matches no case, and then no highlight ID is
			// reset.
			switch(highlightMode)
			{
			case DrawMode.None:
				edElemSelection.HighlightVertexID = -1;
				edElemSelection.HighlightEdgeID = -1;
				edElemSelection.HighlightFaceID = -1;
				break;

			case DrawMode.Vertex:
				edElemSelection.HighlightEdgeID = -1;
				edElemSelection.HighlightFaceID = -1;
				break;

			case DrawMode.Edge:
				edElemSelection.HighlightVertexID = -1;
				edElemSelection.HighlightFaceID = -1;
				break;

			case DrawMode.Face:
				edElemSelection.HighlightVertexID = -1;
				edElemSelection.HighlightEdgeID = -1;
				break;
			}

			// Each layer is rebuilt, or left as is when nothing changed, right before it is drawn.
			if (drawMode.HasFlag(DrawMode.Face)) {
				BuildFace (edMesh,edElemSelection);
				DrawFace (tm);
			}

			if (drawMode.HasFlag(DrawMode.Edge)) {
				BuildEdge (edMesh,edElemSelection);
				DrawEdge (tm);
			}

			if (drawMode.HasFlag(DrawMode.Vertex)) {
				BuildVertex (edMesh,edElemSelection);
				DrawVertex (tm);
			}
		}

		private void DrawVertex (Matrix4x4 transformMatrix) {
			Init ();
			var material = EditorMaterials.VertexShaderMaterial;
			// The material is shared, so the size is set again on every draw.
			material.SetFloat ("_VertexSize", VertexOverlaySize);
			editorMeshes [(int)EditorMeshIndex.Vertex].DrawMesh (transformMatrix, material, CompareFunction.LessEqual, CullMode.Off);
		}

		private void DrawEdge (Matrix4x4 transformMatrix) {
			Init ();
			var material = EditorMaterials.EdgeShaderMaterial;
			editorMeshes [(int)EditorMeshIndex.Edge].DrawMesh (transformMatrix, material, CompareFunction.LessEqual, CullMode.Off);
		}

		private void DrawFace (Matrix4x4 transformMatrix) {
			Init ();
			var material = EditorMaterials.FaceShaderMaterial;
			editorMeshes [(int)EditorMeshIndex.Face].DrawMesh (transformMatrix, material, CompareFunction.LessEqual, CullMode.Off);
		}

		/// <summary>
		/// Besides resetting the unused UV highlight IDs, the switch sets IsUVFaceSelection, which
		/// BuildUVFace reads to decide whether selected faces get the selected color; combined
		/// flags land in default and turn face selection off.
		/// </summary>
		public void UVRender(Matrix4x4 tm,Rect viewPort, EdMesh edMesh, EdElemSelection edElemSelection)
		{
			switch (uvHighlightMode) {
			case DrawMode.None:
				edElemSelection.HighlightUVID = -1;
				edElemSelection.HighlightUVLoopID = -1;
				edElemSelection.HighlightUVFaceID = -1;
				edElemSelection.IsUVFaceSelection = false;
				break;
			case DrawMode.Vertex:
				edElemSelection.HighlightUVLoopID = -1;
				edElemSelection.HighlightUVFaceID = -1;
				edElemSelection.IsUVFaceSelection = false;
				break;
			case DrawMode.Edge:
				edElemSelection.HighlightUVID = -1;
				edElemSelection.HighlightUVFaceID = -1;
				edElemSelection.IsUVFaceSelection = false;
				break;
			case DrawMode.Face:
				edElemSelection.IsUVFaceSelection = true;
				edElemSelection.HighlightUVID = -1;
				edElemSelection.HighlightUVLoopID = -1;
				break;
			default:
				edElemSelection.IsUVFaceSelection = false;
				break;
			}

			// UV layers are drawn in the order face, edge, vertex, each right after its build.
			if (uvDrawMode.HasFlag (DrawMode.Face)) {
				BuildUVFace (edMesh,edElemSelection);
				DrawUVFace (tm);
			}

			if (uvDrawMode.HasFlag (DrawMode.Edge)) {
				BuildUVEdge (edMesh,edElemSelection);
				DrawUVEdge (tm,viewPort);
			}

			if (uvDrawMode.HasFlag (DrawMode.Vertex)) {
				BuildUVVertex (edMesh,edElemSelection);
				DrawUVVertex (tm,viewPort);
			}
		}

		/// <summary>
		/// Reuses the UV edge slot with a painting material; the selection comes from the stored
		/// field, not from a parameter, and a null field is replaced by nullSelection.
		/// </summary>
		public void UVPaintingRender(Matrix4x4 transformMatrix,Vector2 viewSize, EdMesh edMesh, Color edgeColor,float thickness )
		{
			if (edElemSelection == null) {
				edElemSelection = nullSelection;
			}

			BuildUVEdge (edMesh,edElemSelection);
			DrawUVPaintingEdge (transformMatrix,viewSize,edgeColor,thickness);
		}

		private void DrawUVVertex(Matrix4x4 transformMatrix,Rect viewPort) {
			Init ();
			var material = EditorMaterials.UVVertexShaderMaterial;
			material.SetFloat ("_VertexSize", UVVertexOverlaySize);
			// The view size is passed as _OrthoParams so the material receives the viewport
			// dimensions.
			material.SetVector ("_OrthoParams", new Vector4(viewPort.width,viewPort.height,0,0));
			editorMeshes [(int)EditorMeshIndex.UVVertex].DrawMesh (transformMatrix, material, CompareFunction.LessEqual, CullMode.Off);
		}

		private void DrawUVEdge(Matrix4x4 transformMatrix, Rect viewPort) {
			Init ();
			var material = EditorMaterials.UVEdgeShaderMaterial;
			material.SetVector ("_OrthoParams", new Vector4(viewPort.width-viewPort.x,viewPort.height-viewPort.y,0,0));
			editorMeshes [(int)EditorMeshIndex.UVEdge].DrawMesh (transformMatrix, material, CompareFunction.LessEqual, CullMode.Off);
		}

		private void DrawUVPaintingEdge(Matrix4x4 transformMatrix, Vector2 viewSize, Color edgeColor,float thickness ) {
			Init ();
			var material = EditorMaterials.UVEdgePaintingShaderMaterial;
			material.SetVector ("_OrthoParams", viewSize);
			material.SetColor ("_EdgeWireframeColor", edgeColor);
			material.SetFloat ("_EdgeThickness", thickness);
			// CompareFunction.Always draws the painting edges regardless of depth, unlike the
			// other overlays, which use LessEqual.
			editorMeshes [(int)EditorMeshIndex.UVEdge].DrawMesh (transformMatrix, material,CompareFunction.Always, CullMode.Off);
		}

		private void DrawUVFace(Matrix4x4 transformMatrix) {
			Init ();
			var material = EditorMaterials.UVFaceShaderMaterial;
			editorMeshes [(int)EditorMeshIndex.UVFace].DrawMesh (transformMatrix, material, CompareFunction.LessEqual, CullMode.Off);
		}
	
		/// <summary>
		/// Positions are rewritten when the hint has Positions, Transform or Weight set.
		/// </summary>
		static bool UpdateAnimationOverlay (EdBuildHint hint) {
			return hint.CheckHint (EdBuildHint.Positions) || hint.CheckHint (EdBuildHint.Transform) || hint.CheckHint (EdBuildHint.Weight);
		}

		/// <summary>
		/// Builds the 3D vertex overlay without geometry shaders: each vertex slot gets four
		/// copies, one per block of countVertex, forming a quad. Corner offsets go in UV channel 0,
		/// and soft-selection, selection and highlight colors go in the mesh colors.
		/// </summary>
		private void BuildVertex (EdMesh edMesh, EditorMesh editorVertexMesh, EdElemSelection edElemSelection) {
			EdBuildHint hint = EdBuildHint.None;
			bool checkSelection = editorVertexMesh.SelectionVersion != edElemSelection.SelectionVersion;
			bool checkHighlight = editorVertexMesh.HighlightID != edElemSelection.HighlightVertexID;
			if (editorVertexMesh != null && editorVertexMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight) {
				var cache = edMesh.MeshCache;
				cache.UpdateCache (EdBuildHint.None);

				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					// Counts vertex slots up to the last index, dead ones included, because colors
					// and positions are addressed by vertex ID.
					int countVertex = edMesh.VertexPool.GetArrayLastIndex ();
					int countArray = countVertex * 4;

					if (hint.CheckHint (EdBuildHint.Indices)) {
						editorVertexMesh.editorMesh.Clear ();
						editorVertexMesh.editorMesh.indexFormat = countArray < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (UpdateAnimationOverlay (hint)) {
						var points = CollectionCacheManager.GetVector3Array (countArray);
						var vertexPos = edMesh.VertexPool.Positions;
						if (ApplyAnimation) {
							vertexPos = cache.GetAniamtedVertexPositions;
						}
						// All four blocks hold the same position; for 8 slots, vertex 2 sits at 2,
						// 10, 18 and 26.
						Array.Copy (vertexPos, points, countVertex);
						Array.Copy (vertexPos, 0, points, countVertex, countVertex);
						Array.Copy (vertexPos, 0, points, countVertex * 2, countVertex);
						Array.Copy (vertexPos, 0, points, countVertex * 3, countVertex);
						editorVertexMesh.editorMesh.SetVertices (points, 0, countArray);
					}

					if (checkSelection) {
						var colors = CollectionCacheManager.GetColor32Array (countArray);
						var selectedColor = SelectedColor;

						// Soft selection starts everything at the weight-0 color, then paints each
						// soft-selected vertex with the color of its weight.
						if (SoftSelection && softSelectionMode.HasFlag (DrawMode.Vertex)) {
							Color32 minSoftWeight = SoftSelectionColor(0, VertexColor.a);
							colors.Fill(minSoftWeight, 0, countArray);

							// Outside rigging selection, hard-selected vertices show the weight-1
							// color of the ramp instead of SelectedColor.
							if (!edElemSelection.IsRiggingSelection) {
								selectedColor = SoftSelectionColor (1f, VertexColor.a);
							}
							if(edElemSelection.GetSoftSelectedDistance().Count != 0)
							{
								foreach (var item in edElemSelection.GetSoftSelectedDistance()) {
									var vertID = item.Key;
									var color = SoftSelectionColor (item.Value, VertexColor.a);
									colors [vertID] = color;
									colors [vertID + countVertex] = color;
									colors [vertID + countVertex * 2] = color;
									colors [vertID + countVertex * 3] = color;
								}
							}
						} else {
							colors.Fill(VertexColor,0,countArray);
						}

						// Hard-selected vertices are painted after the soft weights, so they
						// override them.
						foreach (var vertID in edElemSelection.GetSelectedVertexIDs ()) {
							colors [vertID] = selectedColor;
							colors [vertID + countVertex] = selectedColor;
							colors [vertID + countVertex * 2] = selectedColor;
							colors [vertID + countVertex * 3] = selectedColor;
						}

						// The highlight is drawn last, and only for a live vertex; otherwise the
						// stored ID becomes -1.
						editorVertexMesh.HighlightID = edMesh.VertexPool.IsAlive (edElemSelection.HighlightVertexID) ? edElemSelection.HighlightVertexID : -1;
						if (editorVertexMesh.HighlightID != -1) {
							var hlVertID = editorVertexMesh.HighlightID;
							colors [hlVertID] = HighlightColor;
							colors [hlVertID + countVertex] = HighlightColor;
							colors [hlVertID + countVertex * 2] = HighlightColor;
							colors [hlVertID + countVertex * 3] = HighlightColor;
						}

						editorVertexMesh.editorMesh.SetColors (colors, 0, countArray);
					}

					if (hint.CheckHint (EdBuildHint.Indices) ) {
						var geomUv = CollectionCacheManager.GetVector2Array (countArray);
						geomUv.Fill (new Vector2 (-1, -1), 0, countVertex);
						geomUv.Fill (new Vector2 (1, -1), countVertex, countVertex);
						geomUv.Fill (new Vector2 (1, 1), countVertex * 2, countVertex);
						geomUv.Fill (new Vector2 (-1, 1), countVertex * 3, countVertex);
						
						// Only live vertices get triangles, six indices each, and the index count
						// passed below matches this size.
						var indices = CollectionCacheManager.GetIntArray (edMesh.VertexPool.GetAliveElemCount () * 6);
						int cnt = 0;
						foreach (var fec in new VertexIter (edMesh)) {
							indices[cnt] = fec;
							cnt++;
							indices[cnt] = fec + countVertex;
							cnt++;
							indices[cnt] = fec + countVertex * 2;
							cnt++;

							indices[cnt] = fec;
							cnt++;
							indices[cnt] = fec + countVertex * 2;
							cnt++;
							indices[cnt] = fec + countVertex * 3;
							cnt++;
						}

						editorVertexMesh.editorMesh.SetUVs (0,geomUv, 0, countArray);
						editorVertexMesh.editorMesh.SetIndices (indices, 0, edMesh.VertexPool.GetAliveElemCount () * 6, MeshTopology.Triangles, 0);
					}

					editorVertexMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorVertexMesh.edBuildVersion = edMesh.BuildVersion;
				}
			}
		}

		/// <summary>
		/// Geometry-shader variant: one vertex per position slot, drawn as points, with the same
		/// color precedence: soft weights, then selected, then highlight.
		/// </summary>
		private void BuildVertexGeometry (EdMesh edMesh, EditorMesh editorVertexMesh, EdElemSelection edElemSelection) {
			EdBuildHint hint = EdBuildHint.None;
			bool checkSelection = editorVertexMesh.SelectionVersion != edElemSelection.SelectionVersion;
			bool checkHighlight = editorVertexMesh.HighlightID != edElemSelection.HighlightVertexID;
			var cache = edMesh.MeshCache;

			if (editorVertexMesh != null && editorVertexMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight) 
			{
				cache.UpdateCache (EdBuildHint.None);
				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					if (hint.CheckHint (EdBuildHint.Indices))
					{
						editorVertexMesh.editorMesh.Clear ();
						// The index format depends on the number of position slots, since each
						// point is one vertex.
						editorVertexMesh.editorMesh.indexFormat = edMesh.VertexPool.Positions.Length < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					// The vertex count is always the full Positions length, whether or not
					// animated positions are used.
					if (UpdateAnimationOverlay (hint)) {						
						if (ApplyAnimation) {
							editorVertexMesh.editorMesh.SetVertices (cache.GetAniamtedVertexPositions, 0, edMesh.VertexPool.Positions.Length);
						} else {
							editorVertexMesh.editorMesh.SetVertices (edMesh.VertexPool.Positions, 0, edMesh.VertexPool.Positions.Length);
						}
					}

					if (checkSelection) {
						var colors = CollectionCacheManager.GetColor32Array (edMesh.VertexPool.Positions.Length);
						var selectedColor = SelectedColor;

						if (SoftSelection && softSelectionMode.HasFlag (DrawMode.Vertex)) {
							colors.Fill (SoftSelectionColor (0, VertexColor.a), 0, edMesh.VertexPool.Positions.Length);
							if (!edElemSelection.IsRiggingSelection) {
								selectedColor = SoftSelectionColor (1f, VertexColor.a);
							}
							if(edElemSelection.GetSoftSelectedDistance().Count != 0)
							{
								foreach (var item in edElemSelection.GetSoftSelectedDistance()) {
									var vertID = item.Key;
									var color = SoftSelectionColor (item.Value, VertexColor.a);
									colors [vertID] = color;
								}
							}
						} else {
							colors.Fill(VertexColor,0,edMesh.VertexPool.Positions.Length);
						}

						foreach (var vertID in edElemSelection.GetSelectedVertexIDs ()) {
							colors [vertID] = selectedColor;
						}

						editorVertexMesh.HighlightID = edMesh.VertexPool.IsAlive (edElemSelection.HighlightVertexID) ? edElemSelection.HighlightVertexID : -1;
						if (editorVertexMesh.HighlightID != -1) {
							colors [editorVertexMesh.HighlightID] = HighlightColor;
						}

						editorVertexMesh.editorMesh.SetColors (colors, 0, edMesh.VertexPool.Positions.Length);
					}

					if (hint.CheckHint (EdBuildHint.Indices) ) {
						// Each live vertex ID is one point index.
						var indices = CollectionCacheManager.GetIntArray(edMesh.VertexPool.GetAliveElemCount ());

						int cnt = 0;
						foreach (var fec in new VertexIter (edMesh)) {
							indices[cnt] = fec;
							cnt++;
						}
						editorVertexMesh.editorMesh.SetIndices (indices, 0, edMesh.VertexPool.GetAliveElemCount (), MeshTopology.Points, 0);
					}

					editorVertexMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorVertexMesh.edBuildVersion = edMesh.BuildVersion;
				}
			}
		}

		/// <summary>
		/// Builds the 3D edge overlay without geometry shaders: edge slot e owns vertices 4e to
		/// 4e+3. The first two sit at V0 and the last two at V1, while UV channel 2 holds the
		/// opposite end with a side sign in w. Colors go to the mesh colors, and thickness and
		/// soft-selection weight go to UV channel 0.
		/// </summary>
		private void BuildEdge (EdMesh edMesh, EditorMesh editorEdgeMesh, EdElemSelection edElemSelection, bool hideEdgeSelection) {
			EdBuildHint hint = EdBuildHint.None;
			bool checkSelection = editorEdgeMesh.SelectionVersion != edElemSelection.SelectionVersion;
			bool checkHighlight = editorEdgeMesh.HighlightID != edElemSelection.HighlightEdgeID;
			if (editorEdgeMesh != null && editorEdgeMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight) {
				var cache = edMesh.MeshCache;
				cache.UpdateCache (EdBuildHint.None);

				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					// Four vertices per edge slot, dead slots included, because colors and
					// positions are addressed by edge ID.
					int countVertex = edMesh.EdgePool.GetArrayLastIndex () * 4;

					if (hint.CheckHint (EdBuildHint.Indices)) {
						editorEdgeMesh.editorMesh.Clear ();
						editorEdgeMesh.editorMesh.indexFormat = countVertex < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (UpdateAnimationOverlay (hint)) {
						var points = CollectionCacheManager.GetVector3Array (countVertex);
						var uvs = CollectionCacheManager.GetVector4Array (countVertex);
						
						var vertexPos = edMesh.VertexPool.Positions;
						if (ApplyAnimation) {
							vertexPos = cache.GetAniamtedVertexPositions;
						}

						foreach (int edID in new EdgeIter(edMesh)) 
						{
							var edgeHelper = new EdEdgeHelper (edMesh, edID);
							points[edID * 4]     = vertexPos[edgeHelper.V0ID];
							points[edID * 4 + 1] = vertexPos[edgeHelper.V0ID];
							points[edID * 4 + 2] = vertexPos[edgeHelper.V1ID];
							points[edID * 4 + 3] = vertexPos[edgeHelper.V1ID];

							uvs[edID * 4]     = vertexPos[edgeHelper.V1ID];
							uvs[edID * 4 + 1] = vertexPos[edgeHelper.V1ID];
							uvs[edID * 4 + 2] = vertexPos[edgeHelper.V0ID];
							uvs[edID * 4 + 3] = vertexPos[edgeHelper.V0ID];

							// The w signs 1, -1, -1, 1 put corners 0 and 3 on one side of the edge
							// and corners 1 and 2 on the other.
							uvs[edID * 4].w =  1;
							uvs[edID * 4 + 1].w = -1;
							uvs[edID * 4 + 2].w = -1;
							uvs[edID * 4 + 3].w = 1;
						}

						editorEdgeMesh.editorMesh.SetVertices (points, 0, countVertex);
						editorEdgeMesh.editorMesh.SetUVs (2, uvs, 0, countVertex);
					}

					if (checkSelection) {
						var colors = CollectionCacheManager.GetColor32Array (countVertex);
						var geomUvs = CollectionCacheManager.GetVector2Array (countVertex);

						colors.Fill (EdgeColor, 0, countVertex);
						// In the geometry UVs, x is twice the thickness and y is a selection
						// value: -1 means no soft weight, and under soft selection selected edges
						// get 1.
						var selectedUv = new Vector2 (SelectedWireframeThick * 2, -1);

						var softSelectedDist = edElemSelection.GetSoftSelectedDistance ();
						// With soft selection, unselected edges start at y = 0 instead of -1.
						if (SoftSelection) {
							selectedUv.y = 1;
							geomUvs.Fill (new Vector2 (WireframeThick * 2, 0), 0, countVertex);
						} else {
							geomUvs.Fill (new Vector2 (WireframeThick * 2, -1), 0, countVertex);
						}

						// Seam and sharp flags come from an optional extra pool; edges flagged as
						// both end up with the sharp color because it is written second.
						if (DisplayUVSeam) {
							var pool = edMesh.GetExtraPool<EdEdgeFlagPool> (false);
							if (pool != null) {
								foreach (int extID in new ExtraPoolIter<EdEdgeFlagPool> (edMesh)) {
									var extData = pool.Get (extID);
									if ((extData.edgeFlag & EdgeFlag.UVSeam) == EdgeFlag.UVSeam) {
										var edgeID = extData.edgeID * 4;
										colors [edgeID] = SeamColor;
										// The += inside the index moves to the next of the edge's
										// four slots before each write.
										colors [edgeID += 1] = SeamColor;
										colors [edgeID += 1] = SeamColor;
										colors [edgeID += 1] = SeamColor;
									}
								}
							}
						}

						if (DisplaySharpEdge) {							
							var pool = edMesh.GetExtraPool<EdEdgeFlagPool> (false);
							if (pool != null) {
								foreach (int extID in new ExtraPoolIter<EdEdgeFlagPool> (edMesh)) {
									var extData = pool.Get (extID);
									if ((extData.edgeFlag & EdgeFlag.Sharp) == EdgeFlag.Sharp) {										
										var edgeID = extData.edgeID * 4;
										colors [edgeID] = SharpEdgeColor;
										colors [edgeID += 1] = SharpEdgeColor;
										colors [edgeID += 1] = SharpEdgeColor;
										colors [edgeID += 1] = SharpEdgeColor;
									}
								}
							}
						}

						// Selection is painted over seam and sharp colors.
						if (!hideEdgeSelection) {
							foreach (var edgeID in edElemSelection.GetSelectedEdgeIDs ()) {
								var ei = edgeID * 4;
								colors [ei] = SelectedColor;
								geomUvs [ei] = selectedUv;
								ei++;
								colors [ei] = SelectedColor;
								geomUvs [ei] = selectedUv;
								ei++;
								colors [ei] = SelectedColor;
								geomUvs [ei] = selectedUv;
								ei++;
								colors [ei] = SelectedColor;
								geomUvs [ei] = selectedUv;
							}
						}

						// For edges affected by soft selection, each end's y becomes the vertex's
						// soft distance. Failing that, a hard-selected vertex gets
						// selectionSoftWeight, and any other vertex gets 0.
						if (softSelectedDist.Count() > 0) {
							//when softselection works with other selection mode, astrix instraction have to work like other selction mode.
							float selectionSoftWeight = 1f;
							// Hard-selected vertices count as fully weighted unless soft selection
							// excludes the vertex layer or the selection is a rigging selection.
							if (SoftSelection && !softSelectionMode.HasFlag (DrawMode.Vertex)) {
								selectionSoftWeight = 0f;
							}
							if (edElemSelection.IsRiggingSelection) {
								selectionSoftWeight = 0f;
							}


							var selectedVertexHash = new HashSet<int> (edElemSelection.GetSelectedVertexIDs ());
							foreach (var edgeID in edElemSelection.AffectSoftSelectionEdgeIDs) {
								var edgeHelper = new EdEdgeHelper (edMesh, edgeID);
								var edi0 = edgeID * 4;
								var edi1 = edi0 + 2;
								if (softSelectedDist.TryGetValue (edgeHelper.V0ID, out var dist)) {
									geomUvs [edi0].y = dist;
									geomUvs [edi0 + 1].y = dist;
								} else {
									geomUvs [edi0].y = selectedVertexHash.Contains (edgeHelper.V0ID) ? selectionSoftWeight : 0;
									geomUvs [edi0 + 1].y = selectedVertexHash.Contains (edgeHelper.V0ID) ? selectionSoftWeight : 0;
								}

								if (softSelectedDist.TryGetValue (edgeHelper.V1ID, out var dist1)) {
									geomUvs [edi1].y = dist1;
									geomUvs [edi1 + 1].y = dist1;
								} else {
									geomUvs [edi1].y = selectedVertexHash.Contains (edgeHelper.V1ID) ? selectionSoftWeight : 0;
									geomUvs [edi1 + 1].y = selectedVertexHash.Contains (edgeHelper.V1ID) ? selectionSoftWeight : 0;
								}
							}
						}

						// The highlight is written last, so it overrides seam, sharp, selection
						// and soft values, but only for a live edge.
						editorEdgeMesh.HighlightID = edMesh.EdgePool.IsAlive (edElemSelection.HighlightEdgeID) ? edElemSelection.HighlightEdgeID : -1;
						if (editorEdgeMesh.HighlightID != -1) {
							int id = editorEdgeMesh.HighlightID * 4;
							colors [id] = HighlightColor;
							geomUvs [id] = selectedUv;
							id++;
							colors [id] = HighlightColor;
							geomUvs [id] = selectedUv;
							id++;
							colors [id] = HighlightColor;
							geomUvs [id] = selectedUv;
							id++;
							colors [id] = HighlightColor;
							geomUvs [id] = selectedUv;
						}

						editorEdgeMesh.editorMesh.SetColors (colors, 0, countVertex);
						editorEdgeMesh.editorMesh.SetUVs (0,geomUvs, 0, countVertex);
					}

					if (hint.CheckHint (EdBuildHint.Indices) ) {
						int cnt = 0;
						// Six indices per edge slot; only live edges are filled, and cnt limits
						// what is passed.
						var indices = new int[countVertex * 6 / 4];
						foreach (var fec in new EdgeIter (edMesh)) {
							// For edge 3 this gives the triangles (12,13,14) and (13,14,15).
							indices[cnt]     = fec * 4;
							indices[cnt + 1] = fec * 4 + 1;
							indices[cnt + 2] = fec * 4 + 2;
							indices[cnt + 3] = fec * 4 + 1;
							indices[cnt + 4] = fec * 4 + 2;
							indices[cnt + 5] = fec * 4 + 3;
							
							cnt += 6;
						}
						editorEdgeMesh.editorMesh.SetIndices (indices, 0, cnt, MeshTopology.Triangles, 0);
					}

					editorEdgeMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorEdgeMesh.edBuildVersion = edMesh.BuildVersion;
				}
			}
		}


		/// <summary>
		/// Geometry-shader variant of the 3D edge overlay: edge slot e owns vertices 2e (at V0) and
		/// 2e+1 (at V1), drawn as lines, with the same color precedence as the quad version.
		/// </summary>
		private void BuildEdgeGeometry (EdMesh edMesh, EditorMesh editorEdgeMesh, EdElemSelection edElemSelection, bool hideEdgeSelection) {
			EdBuildHint hint = EdBuildHint.None;
			bool checkSelection = editorEdgeMesh.SelectionVersion != edElemSelection.SelectionVersion;
			bool checkHighlight = editorEdgeMesh.HighlightID != edElemSelection.HighlightEdgeID;

			if (editorEdgeMesh != null && editorEdgeMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight) 
			{
				var cache = edMesh.MeshCache;
				cache.UpdateCache (EdBuildHint.None);

				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					int countVertex = edMesh.EdgePool.GetArrayLastIndex() * 2;
					if (hint.CheckHint (EdBuildHint.Indices)) {
						editorEdgeMesh.editorMesh.Clear ();
						editorEdgeMesh.editorMesh.indexFormat = countVertex < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (UpdateAnimationOverlay (hint)) {
						var points = CollectionCacheManager.GetVector3Array (countVertex);
						var vertexPos = edMesh.VertexPool.Positions;
						if (ApplyAnimation) {
							vertexPos = cache.GetAniamtedVertexPositions;
						}

						foreach (int edID in new EdgeIter(edMesh)) 
						{
							var edgeHelper = new EdEdgeHelper (edMesh, edID);
							points[edID * 2]     = vertexPos[edgeHelper.V0ID];
							points[edID * 2 + 1] = vertexPos[edgeHelper.V1ID];
						}

						editorEdgeMesh.editorMesh.SetVertices (points, 0, countVertex);
					}

					if (checkSelection) {
						var colors = CollectionCacheManager.GetColor32Array (countVertex);
						var geomUvs = CollectionCacheManager.GetVector2Array (countVertex);
						colors.Fill (EdgeColor, 0, countVertex);
						// Here every edge starts at y = -1; only the selected value switches to 1
						// under soft selection.
						geomUvs.Fill (new Vector2 (WireframeThick * 2, -1), 0, countVertex);
						var selectedUv = new Vector2 (SelectedWireframeThick * 2, -1);
						var softSelectedDist = edElemSelection.GetSoftSelectedDistance ();
						if (SoftSelection) {
							selectedUv.y = 1;
						}

						if (DisplayUVSeam) {
							var pool = edMesh.GetExtraPool<EdEdgeFlagPool> (false);
							if (pool != null) {
								foreach (int extID in new ExtraPoolIter<EdEdgeFlagPool>(edMesh)) {
									var extData = pool.Get (extID);
									if ((extData.edgeFlag & EdgeFlag.UVSeam) == EdgeFlag.UVSeam) {
										var edgeID = extData.edgeID * 2;
										var edgeID2 = edgeID + 1;
										colors [edgeID] = SeamColor;
										colors [edgeID2] = SeamColor;
									}
								}
							}
						}

						if (DisplaySharpEdge) {							
							var pool = edMesh.GetExtraPool<EdEdgeFlagPool>(false);
							if (pool != null) {								
								foreach (int extID in new ExtraPoolIter<EdEdgeFlagPool> (edMesh)) {
									var extData = pool.Get (extID);
									if ((extData.edgeFlag & EdgeFlag.Sharp) == EdgeFlag.Sharp) {									
										var edgeID = extData.edgeID * 2;
										var edgeID2 = edgeID + 1;
										colors [edgeID] = SharpEdgeColor;
										colors [edgeID2] = SharpEdgeColor;
									}
								}
							}
						}

						if (!hideEdgeSelection) {
							foreach (var edgeID in edElemSelection.GetSelectedEdgeIDs ()) {
								var ei = edgeID * 2;
								var ei1 = ei + 1;
								colors [ei] = SelectedColor;
								colors [ei1] = SelectedColor;
								geomUvs [ei] = selectedUv;
								geomUvs [ei1] = selectedUv;
							}
						}

						if (softSelectedDist.Count() > 0) {
							//when softselection works with other selection mode, astrix instraction have to work like other selction mode.
							float selectionSoftWeight = 1f;
							if (SoftSelection && !softSelectionMode.HasFlag (DrawMode.Vertex)) {
								selectionSoftWeight = 0;
							}
							if (edElemSelection.IsRiggingSelection) {
								selectionSoftWeight = 0f;
							}
							if (edElemSelection.IsRiggingSelection) {
								selectionSoftWeight = 0f;
							}
							var selectedVertexHash = new HashSet<int> (edElemSelection.GetSelectedVertexIDs ());
							foreach (var edgeID in edElemSelection.AffectSoftSelectionEdgeIDs) {
								var edgeHelper = new EdEdgeHelper (edMesh, edgeID);
								var edi0 = edgeID * 2;
								var edi1 = edi0 + 1;
								// The soft distance of each endpoint goes into its own vertex, so
								// the weight can differ along the line.
								if (softSelectedDist.TryGetValue (edgeHelper.V0ID, out var dist)) {
									geomUvs [edi0].y = dist;
								} else {
									geomUvs [edi0].y = selectedVertexHash.Contains (edgeHelper.V0ID) ? selectionSoftWeight : 0;
								}

								if (softSelectedDist.TryGetValue (edgeHelper.V1ID, out var dist1)) {
									geomUvs [edi1].y = dist1;
								} else {
									geomUvs [edi1].y = selectedVertexHash.Contains (edgeHelper.V1ID) ? selectionSoftWeight : 0;
								}
							}
						}

						// Only a live edge is highlighted; both of its vertices take the highlight
						// color and thickness.
						editorEdgeMesh.HighlightID = edMesh.EdgePool.IsAlive (edElemSelection.HighlightEdgeID) ? edElemSelection.HighlightEdgeID : -1;
						if (editorEdgeMesh.HighlightID != -1) {
							int id = editorEdgeMesh.HighlightID * 2;
							int id1 = id + 1;
							colors [id] = HighlightColor;
							colors [id1] = HighlightColor;
							geomUvs [id] = selectedUv;
							geomUvs [id1] = selectedUv;
						}

						editorEdgeMesh.editorMesh.SetColors (colors, 0, countVertex);
						editorEdgeMesh.editorMesh.SetUVs (0, geomUvs, 0, countVertex);
					}

					if (hint.CheckHint (EdBuildHint.Indices) ) {
						int cnt = 0;
						// Two indices per edge slot, filled only for live edges.
						var indices = CollectionCacheManager.GetIntArray(countVertex);
						foreach (var fec in new EdgeIter (edMesh)) {
							indices[cnt]     = fec * 2;
							indices[cnt + 1] = fec * 2 + 1;						
							cnt += 2;
						}
						editorEdgeMesh.editorMesh.SetIndices (indices, 0, cnt, MeshTopology.Lines, 0);
					}

					editorEdgeMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorEdgeMesh.edBuildVersion = edMesh.BuildVersion;
				}
			}
		}

		/// <summary>
		/// Builds the 3D face overlay with one vertex per loop. UV channel 2 carries the overlay
		/// color, and UV channel 0 carries a selection value in y. The mesh colors carry each
		/// face's encoded index, written when the indices are rebuilt.
		/// </summary>
		private void BuildFace (EdMesh edMesh, EditorMesh editorFaceMesh, EdElemSelection edElemSelection) {
	
			var hint = EdBuildHint.None;
			bool checkSelection = editorFaceMesh.SelectionVersion != edElemSelection.SelectionVersion;
			bool checkHighlight = edElemSelection.HighlightFaceID != editorFaceMesh.HighlightID;
			if (edMesh != null && editorFaceMesh != null && editorFaceMesh.edBuildVersion.BuildCheck (edMesh.BuildVersion, ref hint) | checkSelection | checkHighlight) {
				var cache = edMesh.MeshCache;
				cache.UpdateCache (EdBuildHint.None);

				using var collectionScope = new CollectionCacheScope ();
				{
					checkSelection |= hint.CheckHint (EdBuildHint.Indices);
					checkSelection |= checkHighlight;
					int countVertex = cache.LoopPositions.Length;
					if (hint.CheckHint (EdBuildHint.Indices)) {
						editorFaceMesh.editorMesh.Clear ();						
						editorFaceMesh.editorMesh.indexFormat = countVertex < ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32;
					}

					if (UpdateAnimationOverlay (hint)) {
						if (ApplyAnimation) 
						{							
							// With animation, each loop takes its vertex's animated position;
							// without animated data, the cached loop positions are used.
							var vertexWeightPos = cache.GetAniamtedVertexPositions;
							if(vertexWeightPos != null)
							{
								var loopPool = edMesh.LoopPool;
								// The delegate handles one range of loop slots at a time and
								// writes only indices inside that range.
								var partitioner = Partitioner.Create(0, countVertex);
								var loopWeightPosition = CollectionCacheManager.GetVector3Array (countVertex);
								UMXParallel.ForEach(partitioner,
									(range, loopState) => {
										for (int i = range.Item1; i < range.Item2; i++) { 
											// Dead loop slots are set to the origin.
											if (!loopPool.IsAlive (i)) {
												loopWeightPosition [i] = Vector3.zero;
												continue;
											}

											var vertID = loopPool.GetVertexID (i);
											loopWeightPosition [i] =  vertexWeightPos [vertID];
										}
									});
								editorFaceMesh.editorMesh.SetVertices (loopWeightPosition, 0, countVertex);
							}
							else
							{
								editorFaceMesh.editorMesh.SetVertices (cache.LoopPositions, 0, countVertex);
							}
						} else {
							editorFaceMesh.editorMesh.SetVertices (cache.LoopPositions, 0, countVertex);
						}
					}

					if (checkSelection) {
						// Overlay colors are kept as Vector4 in UV channel 2 because the mesh
						// colors hold the face encoding.
						var colors = CollectionCacheManager.GetVector4Array (countVertex);
						var geomUvs = CollectionCacheManager.GetVector2Array (countVertex);
						Vector4 selectedColor;
						var softSelectedDist = edElemSelection.GetSoftSelectedDistance ();
						float selection = -1f;
						// Under soft selection, unselected loops get the weight-0 ramp color with
						// a quarter of the selected alpha and y = 0, and selected faces get y = 1.
						if (SoftSelection) {
							selectedColor = edElemSelection.IsRiggingSelection ? SelectedColor : (Color)SoftSelectionColor(1, SelectedColor.a * 0.25f);
							Vector4 ssColor = (Color)SoftSelectionColor(0, SelectedColor.a * 0.25f);
							colors.Fill (ssColor,0,countVertex);
							geomUvs.Fill (new Vector2 (0,0),0,countVertex);
							selection = 1f;
						} else {
							selectedColor = SelectedColor;
							selectedColor.w *= 0.25f;
							colors.Fill(Vector4.zero,0,countVertex);
							geomUvs.Fill(new Vector2 (0, -1), 0, countVertex);
						}

						foreach (var faceID in edElemSelection.GetSelectedFaceIDs ()) {
							// Dead faces in the selection are skipped.
							if (edMesh.FacePool.GetElemHeaderRef (faceID).alive == false)
								continue;
							foreach (var lpID in new FaceLoopIter(edMesh,faceID,false)) {
								colors [lpID] = selectedColor;
								geomUvs [lpID].y = selection;
							}

							foreach (var fcih in new FaceHoleInFaceIter(edMesh,faceID))
							{
								foreach (var lpID in new FaceHoleLoopIter(edMesh,fcih)) {
									colors [lpID] = selectedColor;
									geomUvs [lpID].y = selection;
								}
							}
						}

						// Loops of faces affected by soft selection get a faint black and carry
						// their vertex's soft distance, or the hard-selection weight, in y.
						if(softSelectedDist.Count() > 0)
						{
							//when softselection works with other selection mode, astrix instraction have to work like other selction mode.
							var selectedVertexHash = new HashSet<int> (edElemSelection.GetSelectedVertexIDs ());
							var ssColor = new Vector4(0f, 0f, 0f, 0.25f);
							var selectionSoftWeight = 1f;
							if (SoftSelection && !softSelectionMode.HasFlag (DrawMode.Vertex)) {
								selectionSoftWeight = 0f;
							}
							if (edElemSelection.IsRiggingSelection) {
								selectionSoftWeight = 0f;
							}
							if (edElemSelection.IsRiggingSelection) {
								selectionSoftWeight = 0f;
							}
							foreach (var faceID in edElemSelection.AffectSoftSelectionFaceIDs) {
								foreach (var lpID in new FaceLoopIter(edMesh,faceID,false)) {
									var lpHelper = new EdLoopHelper (edMesh, lpID);
									colors [lpID] = ssColor;
									if (softSelectedDist.TryGetValue (lpHelper.VertexID, out var dist)) {
										geomUvs [lpID].y = dist;
									} else {
										geomUvs [lpID].y = selectedVertexHash.Contains (lpHelper.VertexID) ? selectionSoftWeight : 0;
									}

								}

								foreach (var fcih in new FaceHoleInFaceIter(edMesh,faceID))
								{
									foreach (var lpID in new FaceHoleLoopIter(edMesh,fcih)) {
										EdLoopHelper lpHelper = new EdLoopHelper (edMesh, lpID);
										colors [lpID] = ssColor;
										if (softSelectedDist.TryGetValue (lpHelper.VertexID, out var dist)) {
											geomUvs [lpID].y = dist;
										} else {
											geomUvs [lpID].y = selectedVertexHash.Contains (lpHelper.VertexID) ? selectionSoftWeight : 0;
										}
									}
								}
							}
						}

						// The highlight face is painted last at a quarter of its alpha; its y
						// stays -1 where it was -1 and otherwise becomes 0.
						if (checkSelection)
						{
							checkHighlight = false;
							editorFaceMesh.HighlightID = edMesh.FacePool.IsAlive (edElemSelection.HighlightFaceID) ? edElemSelection.HighlightFaceID : -1;
							if (editorFaceMesh.HighlightID != -1)
							{
								Vector4 highlightColor = HighlightColor;
								highlightColor.w *=  0.25f;
								foreach (var lp in new FaceLoopIter(edMesh, editorFaceMesh.HighlightID,false))
								{
									colors[lp] = highlightColor;
									geomUvs[lp].y = geomUvs[lp].y == -1? -1 : 0;
								}
								foreach (var fcih in new FaceHoleInFaceIter(edMesh,editorFaceMesh.HighlightID))
								{
									foreach (var lpID in new FaceHoleLoopIter(edMesh,fcih)) {
										colors[lpID] = highlightColor;
										geomUvs[lpID].y = geomUvs[lpID].y == -1? -1 : 0;
									}
								}
							}
						}

						editorFaceMesh.editorMesh.SetUVs (2, colors, 0, countVertex);
						editorFaceMesh.editorMesh.SetUVs (0, geomUvs, 0, countVertex);
					}

					// Two passes over the face slots: the first totals live triangles to size the
					// index array, and the second copies each face's triangle indices and tags its
					// vertices.
					if (hint.CheckHint (EdBuildHint.Indices)) {
						int cnt = 0;

						var colors = CollectionCacheManager.GetColor32Array (countVertex);
						colors.Fill(new Color32(0,0,0,0),0,countVertex);

						for(int i=0;i<edMesh.FacePool.GetArrayLastIndex();i++) {
							if (edMesh.FacePool.GetElemHeaderRef (i).alive) {
								cnt += edMesh.MeshCache.GetTriangleCount (edMesh, i);
							}
						}
						var indices = CollectionCacheManager.GetIntArray(cnt*3);
						int encodeIndex = 0;
						for (int i = 0; i < edMesh.FacePool.GetArrayLastIndex(); i++)
						{
							if (edMesh.FacePool.GetElemHeaderRef (i).alive==false) {
								continue;
							}
							var triangleCount = edMesh.MeshCache.GetTriangleCount(edMesh, i);
							if (triangleCount == 0)
								continue;
							var indexCount = edMesh.MeshCache.GetTriangeIndexRange (i, ref indices, encodeIndex);
							// The encoded number is the face index plus one; every vertex used by
							// the face's triangles gets it as its mesh color.
							var encodeColor = Triangulator.EncodeRGBA (((uint)(i+1)));
							for(int index = encodeIndex; index < encodeIndex + indexCount;index++)
							{
								colors[indices[index]] = encodeColor;
							}
							encodeIndex += indexCount;
						}
						editorFaceMesh.editorMesh.SetColors (colors, 0, countVertex);
						editorFaceMesh.editorMesh.SetIndices (indices, 0, cnt * 3, MeshTopology.Triangles, 0);
						
					}

					editorFaceMesh.SelectionVersion = edElemSelection.SelectionVersion;
					editorFaceMesh.edBuildVersion = edMesh.BuildVersion;
					// As in BuildUVFace, storing the raw highlight ID keeps a dead highlight face
					// from forcing a rebuild on every call.
					editorFaceMesh.HighlightID = edElemSelection.HighlightFaceID;
				}
			}
		}
	}
}
