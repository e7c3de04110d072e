/*
 * Obsolete abstract base for array modifiers that keep a picking mesh and a selection built on it.
 * Entering the modifier initializes the picking mesh overlay and builds the modeler if the picking
 * mesh has no EdMesh yet. It then refreshes the EdMesh build version, rebuilds the picking mesh
 * and creates the selection. The editor meshes and the selection it reports come from the picking
 * mesh. Property changes other than selection mark the mesh dirty for a topology rebuild.
 */
using System;
using System.ComponentModel;
namespace Zenrovik.CyneZa.Runtime
{
    [Obsolete]
    public abstract class EdMeshArrayModifier : OperatorModifier
    {
        public enum ELengthType
        {
            Total,
            Interval
        }

        [UnityEngine.SerializeField]
        private LinearArrayPickingMesh pickingMesh = new LinearArrayPickingMesh();

        public LinearArrayPickingMesh PickingMesh
        {
            get
            {
                return pickingMesh;
            }
        }

        public ArraySelection ArraySelection { get; set; }

        protected override void OnEnter()
        {
            base.OnEnter();

            PickingMesh.InitOverlay();

            // A null EdMesh here is resolved by building the modeler first, so the next line can
            // dereference it.
            if (PickingMesh.GetEdMesh() == null)
            {
                GetModeler().Build(true);
            }

            PickingMesh.GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
            PickingMesh.Build();

            InitSelectionHighlight();
        }

        public override EditorMeshes GetEditorMeshes()
        {
            return PickingMesh.GetEditorMeshes();
        }

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            // Any non-default hint also gets Positions added; Default passes through unchanged.
            if (hint != EdBuildHint.Default)
            {
                hint |= EdBuildHint.Positions;
            }
        }

        protected void InitSelectionHighlight()
        {
            // Created lazily once. OnInitialize and OnAfterDeserialize set it to null, so it is
            // recreated against the current picking mesh.
            if (ArraySelection == null)
            {
                ArraySelection = new ArraySelection(PickingMesh);
                ArraySelection.SetModeler(GetModeler());
            }
        }

        public override EdElemSelection GetSelection()
        {
            return ArraySelection;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (GetModeler() == null)
            {
                return;
            }

            // A change of IsSelected alone does not dirty the mesh.
            if (e.PropertyName != nameof(IsSelected))
            {
                SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.Topology);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            ArraySelection = null;
            InitSelectionHighlight();

            PickingMesh.InitOverlay();
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // After deserialization the selection is dropped and the picking mesh invalidated.
            // OnEnter rebuilds both.
            ArraySelection = null;

            PickingMesh.Invalidate();
        }

        public EdMesh GetPickingMesh()
        {
            return pickingMesh.GetEdMesh();
        }
    }
}
