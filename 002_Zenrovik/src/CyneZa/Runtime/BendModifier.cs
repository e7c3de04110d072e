/*
 * Mesh modifier that bends its input mesh, with all settings kept in one serializable Properties
 * struct. Both Operate overloads pass the input mesh, modifierMesh and those settings to
 * BendImpl.Bend and return its result, leaving bTopologyChanged and hint as passed in. Each public
 * property reads and writes one field of properties through SetField. InvokeBuild is tied to all
 * seven properties by DependencyProperty attributes; it marks the mesh dirty and asks the modeler
 * to rebuild.
 */
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    [UMXModifier(DocumentUrl = "modeling/bend-modifier"), Priority(10)]
    [global::Zenrovik.UModeler.Models.UMPropertyGroup]
    public class BendModifier : OperatorModifier
    {
        public enum EBendAxis
        {
            X,
            Y,
            Z,
        }

        /// <summary>
        /// Serialized bend settings; each public property in the Properties region wraps exactly
        /// one of these fields.
        /// </summary>
        [System.Serializable]
        public struct Properties
        {
            public float         Angle;
            public float         Direction;
            public EBendAxis     BendAxis;
            public bool          LimitEffect;
            public float         UpperLimit;
            public float         LowerLimit;
            public Vector3       Pivot;
        }

        public Properties properties;

      
        public BendModifier() { }

        /// <summary>
        /// Adds nothing to the hint.
        /// </summary>
        protected override void AdditionalCheck(ref EdBuildHint hint)
        { }
        
        /// <summary>
        /// Performs the same bend as the two-argument overload and never changes the ref
        /// parameters.
        /// </summary>
        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            return BendImpl.Bend(inputMesh, modifierMesh, properties);
        }

        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            return BendImpl.Bend(inputMesh, modifierMesh, properties);                            
        }

        #region Property Change

        /// <summary>
        /// Marks positions, UVs and structure dirty together, then builds without forcing; the
        /// build is skipped when GetModeler returns null.
        /// </summary>
        [global::Zenrovik.UModeler.Models.DependencyProperty(nameof(Angle))]
        [global::Zenrovik.UModeler.Models.DependencyProperty(nameof(Direction))]
        [global::Zenrovik.UModeler.Models.DependencyProperty(nameof(BendAxis))]
        [global::Zenrovik.UModeler.Models.DependencyProperty(nameof(LimitEffect))]
        [global::Zenrovik.UModeler.Models.DependencyProperty(nameof(UpperLimit))]
        [global::Zenrovik.UModeler.Models.DependencyProperty(nameof(LowerLimit))]
        [global::Zenrovik.UModeler.Models.DependencyProperty(nameof(Pivot))]
        [global::Zenrovik.UModeler.Models.SupressWarning]
        void InvokeBuild()
        {
            SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.Positions | EdBuildHint.UVs | EdBuildHint.Structure);
            GetModeler()?.Build(false);
        }
        #endregion

        #region Properties

        [global::Zenrovik.UModeler.Models.UMProperty(DefaultValue = 0f)]
        public float Angle
        {
            get => properties.Angle;
            // SetField takes the struct field by reference, so properties stays the single store
            // for every value.
            set => SetField(ref properties.Angle, value);
        }

        [global::Zenrovik.UModeler.Models.UMProperty(DefaultValue = 0f)]
        public float Direction
        {
            get => properties.Direction;
            set => SetField(ref properties.Direction, value);
        }

        /// <summary>
        /// The declared default is Y, while a default(Properties) struct holds the enum's zero
        /// value X until something sets it.
        /// </summary>
        [global::Zenrovik.UModeler.Models.UMProperty(DefaultValue = BendModifier.EBendAxis.Y)]
        [global::Zenrovik.UModeler.Models.SelectionGridEditor(ColumnCount = 3)]
        public EBendAxis BendAxis
        {
            get => properties.BendAxis;
            set => SetField(ref properties.BendAxis, value);
        }

        [global::Zenrovik.UModeler.Models.UMProperty(DefaultValue = false)]
        public bool LimitEffect
        {
            get => properties.LimitEffect;
            set => SetField(ref properties.LimitEffect, value);
        }

        [global::Zenrovik.UModeler.Models.UMProperty(DefaultValue = 0f)]
        public float UpperLimit
        {
            get => properties.UpperLimit;
            set => SetField(ref properties.UpperLimit, value);
        }

        [global::Zenrovik.UModeler.Models.UMProperty(DefaultValue = 0f)]
        public float LowerLimit
        {
            get => properties.LowerLimit;
            set => SetField(ref properties.LowerLimit, value);
        }

        /// <summary>
        /// The default is written as a comma-separated string of three components.
        /// </summary>
        [global::Zenrovik.UModeler.Models.UMProperty(DefaultValue = "0, 0, 0")]
        public Vector3 Pivot
        {
            get => properties.Pivot;
            set => SetField(ref properties.Pivot, value);
        }
        #endregion



    }
}
