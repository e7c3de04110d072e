/*
 * Keeps a list of hotspot layouts for one asset, tracks which layout is selected and picks the
 * layout that best fits a face or group of faces. The selection is stored as a LayoutIndex value
 * rather than as a list position, so GetSelectedHotspotLayout resolves it through
 * FindHotspotByIndex. Changing the selection marks the asset dirty and raises
 * ModifiedHotspotLayout. The GetOptimalHotspotData overloads flatten the face outline onto a plane
 * and hand the outline points and their 2D bounds to each layout's GetOptimal. A layout that
 * passes is preferred over one that only has a marginal score.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.UI;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	[CreateAssetMenu(fileName = "CyneZaHotspot", menuName = "CyneZa/Hotspot Layout", order = 500)]
	public class CyneZaHotspot : ScriptableObject {

		[HideInInspector]
		[SerializeField]
		public string HotspotLabel = string.Empty;
		[HideInInspector]
		[SerializeField]
		public int HotspotIndexing;
		[HideInInspector]
		[SerializeField]
		public int SelectedHotspotLayout;
		[HideInInspector]
		[SerializeField]
		public float DefaultMagnification = 1f;
		[HideInInspector]
		[SerializeField]
		public List<HotspotLayout> hotspotLayouts = new List<HotspotLayout>();
		[HideInInspector]
		[SerializeField]
		public Texture2D previewTexture;

		/// <summary>
		/// Raised by UpdateHotspotLayout after the asset has been marked dirty, with this object as
		/// the sender.
		/// </summary>
		public event EventHandler ModifiedHotspotLayout;

		/// <summary>
		/// Notifies only when the value really changes, so setting the same index again marks
		/// nothing dirty. The argument is matched against LayoutIndex, not against a position in
		/// hotspotLayouts.
		/// </summary>
		public void SetSelectedHotspotLayout(int newIndex) {
			if (SelectedHotspotLayout != newIndex) {
				SelectedHotspotLayout = newIndex;
				UpdateHotspotLayout();
			}
		}


		/// <summary>
		/// Re-entrancy guard for UpdateHotspotLayout: while the event handlers run it is true, so a
		/// handler that calls UpdateHotspotLayout again gets a no-op instead of recursing.
		/// </summary>
		private bool updateChecker = false;
		public void UpdateHotspotLayout() {
			if (!updateChecker) {
				updateChecker = true;
				Zenrovik.UModeler.UI.Application.Current.SetDirty(this);
				ModifiedHotspotLayout?.Invoke(this, EventArgs.Empty);
				updateChecker = false;
			}
		}

		/// <summary>
		/// Returns the first layout whose LayoutIndex matches, or null when none does; the lookup
		/// methods below all rely on this null result.
		/// </summary>
		public HotspotLayout FindHotspotByIndex(int hotspotIndex) {
			return hotspotLayouts.Find((HotspotLayout a) => a.LayoutIndex == hotspotIndex);
		}

		public HotspotLayout FindHotspotByName(string layoutName) {
			return hotspotLayouts.Find((HotspotLayout a) => a.LayoutName == layoutName);
		}

		/// <summary>
		/// Uses the same filter as GetNamedHotspots, so entry i of both arrays refers to the same
		/// layout; layouts with a null or empty name are left out.
		/// </summary>
		public string[] GetNamedHotspotsString() {
			return hotspotLayouts.Where(a => { return !string.IsNullOrEmpty(a.LayoutName); }).Select(a => a.LayoutName).ToArray();
		}
		public HotspotLayout[] GetNamedHotspots() {
			return hotspotLayouts.Where(a => { return !string.IsNullOrEmpty(a.LayoutName); }).ToArray();
		}

		public HotspotLayout GetSelectedHotspotLayout() {
			return FindHotspotByIndex(SelectedHotspotLayout);
		}

		/// <summary>
		/// Works as an upsert keyed by LayoutIndex: an existing layout is updated in place through
		/// Copy, so references to it stay valid. Otherwise a Clone of backupData is appended, not
		/// the passed instance itself.
		/// </summary>
		internal void SetHotspotData(HotspotLayout backupData) {
			HotspotLayout layout = FindHotspotByIndex(backupData.LayoutIndex);
			if (layout != null) {
				layout.Copy(backupData);
			} else {
				hotspotLayouts.Add(backupData.Clone());
			}
		}

		internal void RemoveHotspotData(HotspotLayout backupData) {
			RemoveHotspotData(backupData.LayoutIndex);
		}

		/// <summary>
		/// An index with no matching layout is ignored silently.
		/// </summary>
		internal void RemoveHotspotData(int hotspotIndex) {
			HotspotLayout layout = FindHotspotByIndex(hotspotIndex);
			if (layout != null) {
				hotspotLayouts.Remove(layout);
			}
		}

		/// <summary>
		/// Single-face version. The face is viewed along its negated unit normal, and each distinct
		/// vertex is projected once to 2D. Every layout is then scored, and the first optimal
		/// layout in list order wins. Otherwise the layout with the highest marginal value wins.
		/// When the list is empty, it returns null with Rotation.All.
		/// </summary>
		public HotspotLayout GetOptimalHotspotData(EdMesh edMesh, int faceID, out IHotspotFilterRule.Rotation allowRotation) {
			List<HotspotLayout> optimalMapping = new List<HotspotLayout>();
			Dictionary<HotspotLayout, float> marginalMapping = new Dictionary<HotspotLayout, float>();
			Dictionary<HotspotLayout, IHotspotFilterRule.Rotation> filterMapping = new Dictionary<HotspotLayout, IHotspotFilterRule.Rotation>();

			AABB uvAABB = new AABB();
			uvAABB.Reset();

			// Maps vertex ID to its position in planeUV/planePos, so a vertex met by several loops
			// is added only once and the three collections stay index-aligned.
			Dictionary<int, int> outlineIndices = new Dictionary<int, int>();
			List<Vector2> planeUV = new List<Vector2>();
			List<Vector3> planePos = new List<Vector3>();

			Vector3 faceNormal = (new EdFaceHelper(edMesh, faceID)).Plane.Normal;
			faceNormal.Normalize();

			PlaneEx planeNormal = new PlaneEx(-faceNormal, 0);
			foreach (int loopID in new FaceLoopIter(edMesh, faceID)) {
				EdLoopHelper loopHelper = new EdLoopHelper(edMesh, loopID);

				if (!outlineIndices.TryGetValue(loopHelper.VertexID, out int result)) {
					Vector2 planeCoord = planeNormal.ToPlaneCoord(loopHelper.VertexPos);
					outlineIndices.Add(loopHelper.VertexID, planeUV.Count);
					planePos.Add(loopHelper.VertexPos);
					planeUV.Add(planeCoord);
					uvAABB.Add(planeCoord);
				}
			}

			var planePosArr = planePos.ToArray();
			var planeUVArr = planeUV.ToArray();

			// Every layout gets a rotation entry whether or not it passes, because the winner may
			// come from either the optimal or the marginal set.
			foreach (var hotspotData in hotspotLayouts) {
				float marginalValue = 0;
				if (hotspotData.GetOptimal(uvAABB, planePosArr, planeUVArr, outlineIndices.Values.ToArray(), planeNormal, DefaultMagnification, out allowRotation, ref marginalValue)) {
					filterMapping.Add(hotspotData, allowRotation);
					optimalMapping.Add(hotspotData);
				} else {
					filterMapping.Add(hotspotData, allowRotation);
					marginalMapping.Add(hotspotData, marginalValue);
				}
			}

			if (optimalMapping.Count > 0) {
				HotspotLayout layout = optimalMapping[0];
				allowRotation = filterMapping[layout];
				return layout;

			} else if (marginalMapping.Count > 0) {
				HotspotLayout layout = marginalMapping.OrderByDescending(a => a.Value).First().Key;
				allowRotation = filterMapping[layout];
				return layout;
			}
			allowRotation = IHotspotFilterRule.Rotation.All;
			return null;
		}

		/// <summary>
		/// Takes an outline that the caller has already projected. Unlike the single-face version,
		/// it picks among all optimal layouts through CyneZaHotspotUtility.RandomRange(0, count)
		/// instead of taking the first one.
		/// </summary>
		public HotspotLayout GetOptimalHotspotData(AABB uvAABB, List<Vector2> planeUV, List<Vector3> planePos, Dictionary<int, int> outlineIndices, PlaneEx planeNormal, out IHotspotFilterRule.Rotation allowRotation) {
			List<HotspotLayout> optimalMapping = new List<HotspotLayout>();
			Dictionary<HotspotLayout, float> marginalMapping = new Dictionary<HotspotLayout, float>();
			Dictionary<HotspotLayout, IHotspotFilterRule.Rotation> filterMapping = new Dictionary<HotspotLayout, IHotspotFilterRule.Rotation>();

			var planePosArr = planePos.ToArray();
			var planeUVArr = planeUV.ToArray();

			foreach (var hotspotData in hotspotLayouts) {
				float marginalValue = 0;

				if (hotspotData.GetOptimal(uvAABB, planePosArr, planeUVArr, outlineIndices.Values.ToArray(), planeNormal, DefaultMagnification, out allowRotation, ref marginalValue)) {
					filterMapping.Add(hotspotData, allowRotation);
					optimalMapping.Add(hotspotData);
				} else {
					filterMapping.Add(hotspotData, allowRotation);
					marginalMapping.Add(hotspotData, marginalValue);
				}
			}

			if (optimalMapping.Count > 0) {
				HotspotLayout layout = optimalMapping[CyneZaHotspotUtility.RandomRange(0, optimalMapping.Count)];
				allowRotation = filterMapping[layout];
				return layout;

			} else if (marginalMapping.Count > 0) {
				// The highest marginal value wins. When two layouts share that value, the one
				// OrderByDescending keeps first (dictionary order) is returned.
				HotspotLayout layout = marginalMapping.OrderByDescending(a => a.Value).First().Key;

				allowRotation = filterMapping[layout];
				return layout;
			}
			allowRotation = IHotspotFilterRule.Rotation.All;
			return null;
		}

		/// <summary>
		/// Multi-face version: the projection plane uses the normalized sum of the face normals.
		/// For example, normals (0,1,0) and (1,0,0) give about (0.707,0.707,0). Vertices shared
		/// between faces are projected only once.
		/// </summary>
		public HotspotLayout GetOptimalHotspotData(EdMesh edMesh, IEnumerable<int> faceIDs, out IHotspotFilterRule.Rotation allowRotation) {
			List<HotspotLayout> optimalMapping = new List<HotspotLayout>();
			Dictionary<HotspotLayout, float> marginalMapping = new Dictionary<HotspotLayout, float>();
			Dictionary<HotspotLayout, IHotspotFilterRule.Rotation> filterMapping = new Dictionary<HotspotLayout, IHotspotFilterRule.Rotation>();

			AABB uvAABB = new AABB();

			Dictionary<int, int> outlineIndices = new Dictionary<int, int>();
			List<Vector2> planeUV = new List<Vector2>();
			List<Vector3> planePos = new List<Vector3>();

			Vector3 faceNormal = Vector3.zero;

			foreach (int faceID in faceIDs) {
				EdFaceHelper edFaceHelper = new EdFaceHelper(edMesh, faceID);

				faceNormal += edFaceHelper.Plane.Normal;
			}
			faceNormal.Normalize();

			PlaneEx planeNormal = new PlaneEx(-faceNormal, 0);
			foreach (int faceID in faceIDs) {
				foreach (int loopID in new FaceLoopIter(edMesh, faceID)) {
					EdLoopHelper edLoopHelper = new EdLoopHelper(edMesh, loopID);
					if (!outlineIndices.TryGetValue(edLoopHelper.VertexID, out int result)) {
						Vector2 planeCoord = planeNormal.ToPlaneCoord(edLoopHelper.VertexPos);
						outlineIndices.Add(edLoopHelper.VertexID, planeUV.Count);
						planePos.Add(edLoopHelper.VertexPos);
						planeUV.Add(planeCoord);
						uvAABB.Add(planeCoord);
					}
				}
			}

			var planePosArr = planePos.ToArray();
			var planeUVArr = planeUV.ToArray();

			foreach (var hotspotData in hotspotLayouts) {
				float marginalValue = 0;
				if (hotspotData.GetOptimal(uvAABB, planePosArr, planeUVArr, outlineIndices.Values.ToArray(), planeNormal, DefaultMagnification, out allowRotation, ref marginalValue)) {
					filterMapping.Add(hotspotData, allowRotation);
					optimalMapping.Add(hotspotData);
				} else {
					filterMapping.Add(hotspotData, allowRotation);
					marginalMapping.Add(hotspotData, marginalValue);
				}
			}

			if (optimalMapping.Count > 0) {
				HotspotLayout layout = optimalMapping[CyneZaHotspotUtility.RandomRange(0, optimalMapping.Count)];
				allowRotation = filterMapping[layout];
				return layout;

			} else if (marginalMapping.Count > 0) {
				// When several marginal layouts share the top score, one of them is picked at
				// random instead of always the first.
				float optimalPriority = marginalMapping.OrderByDescending(a => a.Value).First().Value;
				var candidates = marginalMapping.Where(a => a.Value >= optimalPriority);
				HotspotLayout layout = candidates.ElementAt(CyneZaHotspotUtility.RandomRange(0, candidates.Count())).Key;
				allowRotation = filterMapping[layout];
				return layout;
			}
			allowRotation = IHotspotFilterRule.Rotation.All;
			return null;
		}


		public enum EHostspotElementType {
			None,
			UV,
			Hotspot,
		}
	}
}
