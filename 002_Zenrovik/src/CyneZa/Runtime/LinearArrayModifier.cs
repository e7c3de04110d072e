/*
 * Produces a linear array of the input mesh by passing its serialized properties to
 * ArrayModifierImpl.LinearArray, with the previous output mesh handed back in on each run. Each
 * editor property reads and writes one field of the Properties struct through SetField. A change
 * to Direction recomputes Length from the direction's magnitude. Any property change other than
 * selection marks the modifier dirty and queues a late rebuild of the modeler's source mesh.
 */
using System;
using System.ComponentModel;
using Zenrovik.UModeler.Models;
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    [UMXModifier()]
    [Priority(100)]
    [UMPropertyGroup]
    public class LinearArrayModifier : OperatorModifier
    {
        [Serializable]
        public struct Properties
        {
            public LengthType lengthType;

            public int batchCount;

            public Vector3 direction;

            public float length;
        }

        public Properties properties;

        /// <summary>
        /// Private and without SerializeField, so Unity does not serialize it; the first run after
        /// a reload passes null to LinearArray.
        /// </summary>
        private EdMesh edOutMesh;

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

        [UMProperty(DefaultValue = "1.0, 0.0, 0.0")]
        public Vector3 Direction
        {
            get
            {
                return properties.direction;
            }
            set
            {
                SetField(ref properties.direction, value);
            }
        }

        [BaseEditor]
        [UMProperty(DefaultValue = 1f)]
        [ValidationRange(0.01f, 1000f)]
        public float Length
        {
            get
            {
                return properties.length;
            }
            set
            {
                SetField(ref properties.length, value);
            }
        }

        [BaseEditor]
        [ValidationRange(2f, 1000f)]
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

        public Vector3 point = new Vector3();


        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            edOutMesh = ArrayModifierImpl.LinearArray(inputMesh, edOutMesh, properties);
            return edOutMesh;
        }

        /// <summary>
        /// Does the same work as the other overload; bTopologyChanged and hint are left untouched.
        /// </summary>
        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            edOutMesh = ArrayModifierImpl.LinearArray(inputMesh, edOutMesh, properties);
            return edOutMesh;
        }

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            if (hint != EdBuildHint.Default)
            {
                // Any non-default hint is widened to All; Default stays as it is.
                hint |= EdBuildHint.All;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (GetModeler() == null)
            {
                return;
            }

            if (e.PropertyName == nameof(Direction))
            {
                // With Interval, the direction's span is split over BatchCount - 1 gaps; otherwise
                // Length is the whole span. Example: Direction (3, 0, 4) has magnitude 5; with
                // BatchCount 6, Interval gives Length 1 and Total gives 5.
                int count = (LengthType == LengthType.Interval) ? BatchCount - 1: 1;
                Length = Direction.magnitude / count;
            }

            if (e.PropertyName != nameof(IsSelected))
            {
                SetDirty(false, EdBuildHint.All);
                // The rebuild of the source mesh is queued for later rather than run inside the
                // property change.
                UMXLateProcessor.EnqueueLateEdMeshBuilding(GetModeler(), GetModeler().SourceMesh, UMXCommandModificationType.EdMesh, EdBuildHint.Default);
            }
        }
    }
}
