/*
 * Mirrors the modeler's editable mesh across a plane as one step of a modifier stack, and keeps
 * the data used to draw and pick that plane. The axis, Y-angle and flip in the serialized
 * properties give the plane's normal. Distance places the plane in Local mode, and a stored center
 * point places it in World mode. Each Operate call refreshes the picking mesh, rebuilds the four
 * PlaneRect corners from the source bounds and hands the plane to MirrorImpl.Mirror. Property
 * changes and, in World mode, transform changes lead back to a rebuild.
 */
using System;
using System.Linq;
using Zenrovik.UModeler;
using Zenrovik.UModeler.Models;
using UnityEngine;
using UnityEngine.Serialization;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    [UMXModifier(DocumentUrl = "modeling/mirror-modifier")]
    [Priority(60)]
    [UMPropertyGroup]
    public class MirrorModifier : OperatorModifier
    {
        /// <summary>
        /// Makes ResetAABB compute mirrorPlaneInitCenter only once; OnPropertyChanged clears it
        /// when a null or empty property name arrives.
        /// </summary>
        [SerializeField] public bool mirrorInit = false;
        [SerializeField] public bool IsGrobal = false;
        
        /// <summary>
        /// Serialized backing store for the UMProperty wrappers at the end of the class;
        /// MirrorPlaneNormal, MirrorDistance and UpdateMirrorPlane read it directly.
        /// </summary>
        [Serializable]
        public struct Properties
        {
            public MirrorAxis mirrorAxis;
            public bool flip;
            [Range(0, 360)]
            public int angle;
            public float distance;
            public bool displayOverlayInSourceMesh;
            public MirrorOriginType mirrorOriginType;
        }        

        public Properties properties;        
        public MirrorPickingMesh PickingMesh
        {
            get { return pickingMesh; }
        }

        private MirrorPickingMesh pickingMesh = new MirrorPickingMesh();

        /// <summary>
        /// Output of the previous Operate call, passed back into MirrorImpl.Mirror and replaced by
        /// its result on the next call.
        /// </summary>
        private EdMesh edOutMesh;
        
        public EdElemSelection mirrorSelection = new EdElemSelection();
        /// <summary>
        /// Point the plane passes through in World mode, kept in the modeler's local space;
        /// ResetAABB sets it and UpdateMirrorPlane measures the bounds from it.
        /// </summary>
        [SerializeField] public Vector3 mirrorPlaneInitCenter = Vector3.zero;
        [SerializeField] public Vector3[] PlaneRect = new Vector3[4];

        #region Unserialized Methods
        public PlaneEx MirrorPlane
        {
            get { return new PlaneEx(MirrorPlaneNormal, MirrorDistance); }
        }

        public Vector3 MirrorPlaneNormal
        {
            get
            {  
                // Y ignores Angle; X and Z turn about the Y axis, so Angle 90 on X gives
                // Quaternion.Euler(0,90,0) * right = (0,0,-1).
                Vector3 normal = Vector3.right;
                switch (MirrorAxis)
                {
                    case MirrorAxis.X:
                        normal = Quaternion.Euler(0,Angle,0) * Vector3.right;
                        break;
                    case MirrorAxis.Y:
                        normal = Vector3.up;
                        break;
                    case MirrorAxis.Z:
                        normal = Quaternion.Euler(0,Angle,0) * Vector3.forward;
                        break;
                }

                if (Flip)
                {
                    normal = -normal;
                }

                // World mode turns the direction into local space; the matrix can carry scale, so
                // the result is normalized afterwards.
                if (properties.mirrorOriginType == MirrorOriginType.World)
                {
                    normal = GetModeler().gameObject.transform.worldToLocalMatrix.MultiplyVector(normal);
                }

                normal.Normalize();

                return normal;
            }
        }

        public Vector3 MirrorPlaneCenter
        {
            get
            {
                if (properties.mirrorOriginType == MirrorOriginType.World)
                    return mirrorPlaneInitCenter;
                else
                    return MirrorPlaneNormal * MirrorDistance;
            }
        }        

        public float MirrorDistance
        {
            get
            {
                // Flip negates both the normal and the distance, so normal * distance, the point
                // on the plane, stays put and only the facing reverses.
                float dist = Flip ? -Distance : Distance;

                // In World mode Distance is ignored, and projecting mirrorPlaneInitCenter on the
                // normal makes the plane pass through that point.
                if (properties.mirrorOriginType == MirrorOriginType.World)
                    return Vector3.Dot(MirrorPlaneNormal, mirrorPlaneInitCenter);
                else
                    return dist;
            }
        }
        #endregion

        #region Override Methods
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Removing first keeps the handler registered only once on the static event if
            // OnInitialize runs again.
            UMXCommandService.Executed -= UMXCommandService_Executed;
            UMXCommandService.Executed += UMXCommandService_Executed;
            GetModeler().OnTransform += OnTransform;
        }

        private void UMXCommandService_Executed(object sender, UMXCommandExecutedEventArgs e)
        {
            if (e.CommandName == "MovePivotCommand")
            {
                MovePivotCommand command = e.Command as MovePivotCommand;
                if (command.ModelerMesh == GetModeler())
                {
                    // Moving the pivot shifts the local origin, so Distance drops by the move
                    // along the normal to keep the plane where it was: a (2,0,0) move with normal
                    // (1,0,0) lowers Distance by 2.
                    Distance -= Vector3.Dot(command.NewPosition - command.OldPosition, MirrorPlaneNormal);
                }
            }
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            UMXCommandService.Executed -= UMXCommandService_Executed;
            GetModeler().OnTransform -= OnTransform;
        }

        public override EditorMeshes GetEditorMeshes()
        {
            return PickingMesh.GetEditorMeshes();
        }

        public override EdElemSelection GetSelection()
        {
            return mirrorSelection;
        }      

        public void UpdateMirrorPlane(EdMesh inputMesh)
        {
            if (GetModeler() == null)
                return;

            bool isEmptyMesh = inputMesh == null;

            var mesh = this;
            var bounds = CalculateBoundBox();

            var center = mirrorPlaneInitCenter;
            Vector3[] tanAxes = new Vector3[2];
            // For each axis, takes the farther of the two box faces from the center, so the
            // rectangle covers the whole box; bounds (-1,-2,0) to (3,2,1) around zero give
            // (3,2,1).
            Vector3 maxLength = new Vector3()
            {
                x = Mathf.Max(Mathf.Abs(center.x - bounds.Max.x), Mathf.Abs(center.x - bounds.Min.x)),
                y = Mathf.Max(Mathf.Abs(center.y - bounds.Max.y), Mathf.Abs(center.y - bounds.Min.y)),
                z = Mathf.Max(Mathf.Abs(center.z - bounds.Max.z), Mathf.Abs(center.z - bounds.Min.z))
            };
            
            // The two tangents span the plane before rotation: Y uses X and Z, Z uses X and Y, and
            // X or any other value uses Y and Z.
            if (mesh.properties.mirrorAxis == MirrorAxis.Y)
            {
                tanAxes[0] = Vector3.right * maxLength.x;
                tanAxes[1] = Vector3.forward * maxLength.z;    
            }
            else if (mesh.properties.mirrorAxis == MirrorAxis.Z)
            {
                tanAxes[0] = Vector3.right * maxLength.x;
                tanAxes[1] = Vector3.up * maxLength.y;
            }
            else
            {
                tanAxes[0] = Vector3.up * maxLength.y;
                tanAxes[1] = Vector3.forward * maxLength.z;
            }           
            
            // Corners run (-,-), (+,-), (+,+), (-,+), so consecutive entries share an edge; for
            // axis X with the lengths above, corner 0 is (0,-2,-1).
            mesh.PlaneRect[0] = -tanAxes[0] - tanAxes[1];
            mesh.PlaneRect[1] = tanAxes[0] - tanAxes[1];
            mesh.PlaneRect[2] = tanAxes[0] + tanAxes[1];
            mesh.PlaneRect[3] = -tanAxes[0] + tanAxes[1];

            // Applies the same rotation about Y that MirrorPlaneNormal uses for X and Z, so the
            // rectangle stays aligned with the turned normal.
            if ((this.properties.mirrorAxis == MirrorAxis.X || this.properties.mirrorAxis == MirrorAxis.Z) && this.properties.angle > 0)
            {
                Quaternion rotation = Quaternion.AngleAxis(this.properties.angle, Vector3.up);
                for (int index = 0; index < this.PlaneRect.Length; ++index)
                {
                    this.PlaneRect[index] = rotation * this.PlaneRect[index];
                }             
            }

            // The rectangle is built around the origin and then moved onto the plane along its
            // normal.
            Vector3 edgeBarycenter = MirrorPlaneNormal * MirrorDistance;
            for (int index = 0; index < this.PlaneRect.Length; ++index)
            {
                this.PlaneRect[index] += edgeBarycenter;
            }
        }        

        public void UpdateMirrorBuild()
        {
            if (GetModeler() == null)
                return;

            // Recomputes the plane rectangle, marks every build hint dirty, then queues a late
            // rebuild of the modeler's source mesh.
            UpdateMirrorPlane(null);
            SetDirty(false, EdBuildHint.All);
            UMXLateProcessor.EnqueueLateEdMeshBuilding(GetModeler(), GetModeler().SourceMesh, UMXCommandModificationType.EdMesh);
        }
        
        public void UpdateMirrorDistance()
        {   
        }

        public void ResetAABB()
        {
            if(!mirrorInit)
            {                
                CalculateBoundBox();

                // World mode stores where the world origin falls in local space, so the plane
                // passes through the world origin; Local mode uses the local origin.
                if (properties.mirrorOriginType == MirrorOriginType.World)
                    mirrorPlaneInitCenter = GetModeler().gameObject.transform.worldToLocalMatrix.MultiplyPoint(Vector3.zero);
                else
                    mirrorPlaneInitCenter = Vector3.zero;

                mirrorInit = true;
            }
        }

        public AABB CalculateBoundBox()
        {
            AABB aabb = new AABB();
            aabb.Reset();

            var source = GetModeler().SourceMesh;
            if (source != null)
            {
                aabb.Add(source.GetEdMesh().BoundBox);
            }
            
            Vector3 v2 = Vector3.zero;
            Vector3 aabbSize = aabb.GetSize();         
            // A flat or empty mesh has zero size on some axis, and each such axis gets a 0.00001
            // expansion so the box has extent there.
            if (aabbSize.x < Mathf.Epsilon) v2.x = 0.00001f;
            if (aabbSize.y < Mathf.Epsilon) v2.y = 0.00001f;
            if (aabbSize.z < Mathf.Epsilon) v2.z = 0.00001f;
            if (v2 != Vector3.zero) aabb.Expand(v2);

            return aabb;
        }
        #endregion

        #region Serialize Properties

        [SelectionGridEditor(ColumnCount = 3)]
        [UMProperty(DefaultValue = MirrorAxis.X)]
        public MirrorAxis MirrorAxis
        {
            get { return properties.mirrorAxis; }
            set { SetField(ref properties.mirrorAxis, value); }
        }

        [SelectionGridEditor(ColumnCount = 2)]
        [UMProperty(DefaultValue = MirrorOriginType.Local)]
        [AffectsSceneView]
        public MirrorOriginType MirrorOriginType
        {
            get { return properties.mirrorOriginType; }
            set { SetField(ref properties.mirrorOriginType, value); }
        }

        [UMProperty(DefaultValue = false)]
        public bool Flip
        {
            get { return properties.flip; }
            set { SetField(ref properties.flip, value); }
        }

        [AffectsSceneView]
        [UMProperty(DefaultValue = true)]
        public bool DisplayOverlayInSourceMesh
        {
            get { return properties.displayOverlayInSourceMesh; }
            set { SetField(ref properties.displayOverlayInSourceMesh, value); }
        }

        [UMProperty(DefaultValue = 0, DisplayName = "Angle along Y")]
        [ValidationRange(0, 360)]
        public int Angle
        {
            get { return properties.angle; }
            set { SetField(ref properties.angle, value); }
        }

       
        [UMProperty(DefaultValue = 0f)]        
        public float Distance
        {
            get { return properties.distance; }
            set { SetField(ref properties.distance, value); }
        }
        #endregion

        

        #region Command Overrides
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {           
            base.OnPropertyChanged(e);
            // Selection changes skip the rebuild, and every other property change rebuilds the
            // mirror.
            if (e.PropertyName != "IsSelected")
            {
                UpdateMirrorBuild();
            }

            // A null or empty name clears the init flag, so ResetAABB computes
            // mirrorPlaneInitCenter again.
            if (string.IsNullOrEmpty(e.PropertyName) == true)
            {
                mirrorInit = false;
                ResetAABB();
            }
        }

        protected override void OnTransformAllElement(Matrix4x4 applyMatrix4x4)
        {
            base.OnTransformAllElement(applyMatrix4x4);
        }
        #endregion

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            // Widens any change that includes positions to a full rebuild.
            if ((hint & EdBuildHint.Positions) == EdBuildHint.Positions)
            {
                hint = EdBuildHint.All;
            }
        }
        #region Modifier Operation
        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            // This overload always reports a topology change and refreshes positions and UVs,
            // whatever hint the caller passed.
            bool bTopologyChange = true;
            bTopologyChanged = bTopologyChanged || bTopologyChange;

            // Refreshes the picking data and the plane rectangle before mirroring.
            PickingMesh.SetEdMesh(this, inputMesh, GetSelection());
            UpdateMirrorPlane(inputMesh);
            edOutMesh = MirrorImpl.Mirror(GetModeler(), inputMesh, edOutMesh, MirrorPlane, false);

            edOutMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);

            return edOutMesh;
        }

        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {   
            PickingMesh.SetEdMesh(this, inputMesh, GetSelection());
            UpdateMirrorPlane(inputMesh);

            edOutMesh = MirrorImpl.Mirror(GetModeler(), inputMesh, edOutMesh, MirrorPlane, false);

            edOutMesh.UpdateAllLoopPosNormalUVs(hint);

            return edOutMesh;
        }        
        #endregion

        protected override void OnEnabled(EventArgs e)
        {
            base.OnEnabled(e);
            GetModeler().OnTransform += OnTransform;
        }

        private void OnTransform()
        {
            // Only World mode depends on the transform, because MirrorPlaneNormal goes through
            // worldToLocalMatrix there.
            if (properties.mirrorOriginType == MirrorOriginType.World)
                GetModeler().Build(true);
        }

        protected override void OnDisabled(EventArgs e)
        {
            base.OnDisabled(e);
            GetModeler().OnTransform -= OnTransform;   
        }
    }
}
