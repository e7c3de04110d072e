/*
 * Abstract cage-based modifier that deforms an input mesh through a lattice of CageSegment cubed
 * control points. Operate calls Init, copies the cage mesh's current control points into the
 * serialized properties, and passes input, points and bounds to FFDImpl.ExecuteFFD. Init creates
 * default points from the input's bounding box when no points are saved yet. When a cage mesh
 * already exists, Init instead pulls the edited points from it, so the cage mesh is where user
 * edits live. The selection object is not serialized and is rebuilt lazily. Transforms are applied
 * to both the cage and the stored bounds.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Zenrovik.CyneZa.Runtime
{
	public abstract class FFDModifier : OperatorModifier
	{
		/// <summary>
		/// Points per axis. DefaultPoints divides by segment-1, so this must be at least 2.
		/// </summary>
		public abstract int CageSegment { get; }
		public FFDCageMesh CageMesh { get { return cageMesh; } }
		[SerializeField] private FFDCageMesh cageMesh = new FFDCageMesh();
		[Serializable]
		public struct Properties
		{
			[HideInInspector] public Vector3[] Points;
			[HideInInspector] public Vector3 BoundMin;
			[HideInInspector] public Vector3 BoundMax;
		}

		public FFDCageMeshSelection CageMeshSelection {
			get; set;
		}

		[SerializeField] public Properties properties;
		/// <summary>
		/// Kept from the last Init so ResetProperties can rebuild from the same mesh; it is null
		/// until Operate has run once.
		/// </summary>
		EdMesh inputMesh;

		protected FFDModifier() { }

		public override EdElemSelection GetSelection() {
			return CageMeshSelection;
		}

		public EdMesh GetPickingMesh() {
			return CageMesh.GetEdMesh();
		}

		public override EditorMeshes GetEditorMeshes()
		{
			return CageMesh.GetEditorMeshes();
		}

		protected override void OnEnter()
		{
			base.OnEnter();
			CageMesh.InitOverlay();
			CageMesh.SetModifier(this);
			if (CageMesh.GetEdMesh() == null) {
				// The lines after this dereference the cage mesh, so this full build is expected
				// to have created it through Operate.
				GetModeler().Build(true);
			}
			CageMesh.GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
			CageMesh.Build();
			InitSeletionHighlight();
		}

		private void Init(EdMesh inputMesh) {
			this.inputMesh = inputMesh;
			// Default points are generated only when nothing was saved, so serialized edits
			// survive a reload.
			if (properties.Points == null || properties.Points.Length == 0) {
				InitCageMeshProperties(GetBound(this.inputMesh));
			}
			if (CageMesh.GetEdMesh() == null) {
				CageMesh.Init(properties.Points, CageSegment, this);
			} else {
				CageMesh.CopyControlPoints(ref properties.Points);	
			}
			CageMesh.InitOverlay();
			CageMesh.Build();

			InitSeletionHighlight();
		}

		private void InitSeletionHighlight() {
			if (CageMeshSelection == null) {
				CageMeshSelection = new FFDCageMeshSelection(this.CageMesh);
				CageMeshSelection.SetModeler(GetModeler());
			}
		}
		
		private void InitCageMeshProperties(Bounds bound) {
			properties.BoundMin = bound.min;
			properties.BoundMax = bound.max;
			properties.Points = DefaultPoints(properties.BoundMin,properties.BoundMax, CageSegment);
			CageMesh.Init(properties.Points, CageSegment, this);
		}

		private Vector3[] DefaultPoints(Vector3 boundMin, Vector3 boundMax, int segment) {
			// Indices run x fastest, then z, then y. For segment 3 and i = 5: x = 5 % 3 = 2
			// (factor 1), z = (5/3) % 3 = 1 (factor 0.5), y = (5/3/3) % 3 = 0. For i = 10: x = 1,
			// z = 0, y = 1.
			Vector3[] points = new Vector3[segment*segment*segment];

			for(int i=0;i<points.Length;i++) {
				points[i] = new Vector3(
					Mathf.Lerp(boundMin.x, boundMax.x, ((i%segment)/(segment-1f))),
					Mathf.Lerp(boundMin.y, boundMax.y, (((i/segment)/segment)%segment)/(segment-1f)),
					Mathf.Lerp(boundMin.z, boundMax.z, (((i/segment)%segment)/(segment-1f)))
				);
			}
			return points;
		}
		
		private Bounds GetBound(EdMesh edMesh) {
			Bounds bound = new Bounds();
			int cnt = 0;
			VertexIter vertIter = new VertexIter(edMesh);
			foreach(var vertexID in vertIter) {
				Vector3 pos = edMesh.VertexPool.GetPos(vertexID);
				// The box is seeded from the first vertex with zero size, so the origin is not
				// included by accident. An empty mesh yields a default zero-size box at the
				// origin.
				if(cnt++ == 0) {
					bound = new Bounds(pos, Vector3.zero);
				} else {
					bound.Encapsulate(pos);
				}
			}
			return bound;
		}
        
        public void ResetProperties()
        {
			// Clearing the points makes Init regenerate a fresh lattice from the cached input
			// mesh's bounds; inputMesh must already be set.
			properties.Points = null;
			Init(inputMesh);
            CageMesh.GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
			CageMesh.Build();
            GetEditorMeshes().SetMode(EditorMeshes.DrawMode.Vertex, EditorMeshes.DrawMode.Vertex);
            CageMesh.UpdateSelection(GetSelection());
            GetModeler().SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.MeshAll, GetModeler().GetEdMesh());
            GetModeler().Build(false);
        }

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            if (hint != EdBuildHint.Nothing)
            {
                // Any rebuild of this modifier also requests positions, since the deformation
                // moves vertices.
                hint |= EdBuildHint.Positions;
            }
        }

        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            Init(inputMesh);
        	// Init has already synced points; this copies them again before running the
        	// deformation. The topology flag and hint are not changed.
        	if (CageMesh.GetEdMesh() != null)
			{
				CageMesh.CopyControlPoints(ref properties.Points);	
			}
            return FFDImpl.ExecuteFFD(inputMesh, modifierMesh, CageSegment, this.properties);
        }

        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            Init(inputMesh);
            if (CageMesh.GetEdMesh() != null)
            {
                CageMesh.CopyControlPoints(ref properties.Points);
            }
            return FFDImpl.ExecuteFFD(inputMesh, modifierMesh, CageSegment, this.properties);
        }

        protected override void OnAfterDeserialize() {
			base.OnAfterDeserialize();
			// The selection is dropped so InitSeletionHighlight recreates it, and the cage is
			// invalidated and reattached to this modifier.
			CageMeshSelection = null;
			CageMesh.Invalidate();
			CageMesh.SetModifier(this);
		}

        protected override void OnInitialize() {
			base.OnInitialize();
			CageMesh.SetModifier(this);
			CageMeshSelection = null;
			InitSeletionHighlight();
			CageMesh.InitOverlay();
		}

		protected override void OnTransformAllElement(Matrix4x4 applyMatrix4x4)
		{
			base.OnTransformAllElement(applyMatrix4x4);
			EdMeshUtility.TransformMatrix4X4(CageMesh.GetEdMesh(), applyMatrix4x4);
			CageMesh.GetEdMesh().InvalidateCache();
			CageMesh.CopyControlPoints(ref properties.Points);
			// Min and max alone cannot give the new box once a rotation is involved, so all eight
			// corners are transformed and enclosed. For example, a 90 degree turn about Y maps x
			// in [0,2], z in [0,1] to x in [0,1], z in [-2,0].
			Bounds b = new Bounds (applyMatrix4x4.MultiplyPoint (properties.BoundMax), Vector3.zero);
			b.Encapsulate (applyMatrix4x4.MultiplyPoint (new Vector3 (properties.BoundMax.x, properties.BoundMin.y, properties.BoundMax.z)));
			b.Encapsulate (applyMatrix4x4.MultiplyPoint (new Vector3 (properties.BoundMax.x, properties.BoundMax.y, properties.BoundMin.z)));
			b.Encapsulate (applyMatrix4x4.MultiplyPoint (new Vector3 (properties.BoundMax.x, properties.BoundMin.y, properties.BoundMin.z)));
			b.Encapsulate (applyMatrix4x4.MultiplyPoint (new Vector3 (properties.BoundMin.x, properties.BoundMax.y, properties.BoundMax.z)));
			b.Encapsulate (applyMatrix4x4.MultiplyPoint (new Vector3 (properties.BoundMin.x, properties.BoundMin.y, properties.BoundMax.z)));
			b.Encapsulate (applyMatrix4x4.MultiplyPoint (new Vector3 (properties.BoundMin.x, properties.BoundMax.y, properties.BoundMin.z)));
			b.Encapsulate (applyMatrix4x4.MultiplyPoint (new Vector3 (properties.BoundMin.x, properties.BoundMin.y, properties.BoundMin.z)));
			properties.BoundMax = b.max;
			properties.BoundMin = b.min;
			CageMesh.Build();
		}
	}
}
