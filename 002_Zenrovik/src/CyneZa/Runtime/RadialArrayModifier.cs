/*
 * Modifier that turns its input mesh into a radial array by passing all settings as one Properties
 * struct to ArrayModifierImpl.RadialArray. Each public property reads and writes one field of that
 * struct through SetField, and any property change other than IsSelected marks the modifier dirty
 * and queues a late rebuild of the modeler's source mesh. Any non-zero build hint is widened to a
 * full rebuild. The axis helpers map the chosen rotation axis to a unit vector and a color.
 */
using UnityEngine;

using Zenrovik.UModeler.Models;
using System.ComponentModel;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    [UMXModifier]
    [Priority(110)]
    [UMPropertyGroup]
    public class RadialArrayModifier : OperatorModifier
    {
        /// <summary>
        /// Serialized settings handed to RadialArray as a whole; the UMProperty wrappers below
        /// declare their defaults and their ValidationRange limits.
        /// </summary>
        [System.Serializable]
        public struct Properties
        {
            public ERotateAxis rotateAxis;
            public LengthType lengthType;
            public int batchCount;
            public float offset;
            public float angle;
            public bool flip;
            public bool rotationConstraints;
        }

        public enum ERotateAxis
        {
            X, Y, Z
        }
        
        
        public Properties properties;
        
        /// <summary>
        /// Previous output, handed back to RadialArray on the next run.
        /// </summary>
        EdMesh edOutMesh;
        
        [UMProperty(DefaultValue = LengthType.Total)]
        public LengthType LengthType
        {
            get
            {
                return properties.lengthType;
            }
            set
            {
                SetField(ref properties.lengthType, value);
            }
        }

        [SelectionGridEditor(ColumnCount = 3)]
        [UMProperty(DefaultValue = ERotateAxis.X)]
        public ERotateAxis RotateAxis { 
            get
            {
                return properties.rotateAxis;
            }
            set
            {
                SetField(ref properties.rotateAxis, value);
            }
        }

        [UMProperty(DefaultValue=0f)]
        public float Offset
        {
            get
            {
                return properties.offset;
            }
            set
            {
                SetField(ref properties.offset, value);
            }
        }

        [ValidationRange(0, 360)]
        [UMProperty(DefaultValue = 360f)]
        public float Angle
        {
            get
            {
                return properties.angle;
            }
            set
            {
                SetField(ref properties.angle, value);
            }
        }

        [UMProperty(DefaultValue=false)]
        public bool Flip
        {
            get
            {
                return properties.flip;
            }
            set
            {
                SetField(ref properties.flip, value);
            }
        }

        [UMProperty(DefaultValue=true)]
        public bool RotationConstraints
        {
            get
            {
                return properties.rotationConstraints;
            }
            set
            {
                SetField(ref properties.rotationConstraints, value);
            }
        }

        [ValidationRange(2, 1000)]
        [BaseEditor]
        [UMProperty(DefaultValue = 2)]
        public int BatchCount
        {
            get
            {
                return properties.batchCount;
            }
            set
            {
                SetField(ref properties.batchCount, value);
            }
        }

        /// <summary>
        /// Indexed by ERotateAxis, so X, Y and Z map to right, up and forward and to red, green and
        /// blue.
        /// </summary>
        Vector3[] AxisVectors = new Vector3[] { Vector3.right, Vector3.up, Vector3.forward };
        Color[] AxisColors = new Color[] { Color.red, Color.green, Color.blue };

        public Vector3 CurrentAxisVector { get { return AxisVectors[(int)RotateAxis]; } }
        public Color CurrentAxisColor { get { return AxisColors[(int)RotateAxis]; } }
        /// <summary>
        /// The next axis in X, Y, Z order, wrapping around: X gives up, Y gives forward, Z gives
        /// right.
        /// </summary>
        public Vector3 CurrentRightVector { get { return AxisVectors[((int)RotateAxis + 1) % 3]; } }
        public Color CurrentRIghtColor { get { return AxisColors[((int)RotateAxis + 1) % 3]; } }

        public Vector3 pivot = Vector3.zero;

        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            // The world origin expressed in the modeler's local space, refreshed on every Operate
            // call.
            this.pivot = GetModeler().gameObject.transform.worldToLocalMatrix.MultiplyPoint(Vector3.zero); 

            edOutMesh = ArrayModifierImpl.RadialArray(inputMesh, edOutMesh, properties);
            
            return edOutMesh;
        }

        /// <summary>
        /// Does the same work as the other overload; bTopologyChanged and hint are left as passed
        /// in.
        /// </summary>
        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            this.pivot = GetModeler().gameObject.transform.worldToLocalMatrix.MultiplyPoint(Vector3.zero);

            edOutMesh = ArrayModifierImpl.RadialArray(inputMesh, edOutMesh, properties);

            return edOutMesh;
        }

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            // Any change at all becomes a full rebuild, while a zero hint stays zero.
            if (hint != 0)
            {
                hint = hint | EdBuildHint.All;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            
            // Without a modeler there is no source mesh to rebuild, so only the base handling
            // runs.
            if (GetModeler() == null) return;
            
            // IsSelected changes skip both the dirty mark and the queued rebuild.
            if (e.PropertyName != "IsSelected")
            {
                SetDirty();
                UMXLateProcessor.EnqueueLateEdMeshBuilding(GetModeler(), GetModeler().SourceMesh);
            }
        }

    }
}
