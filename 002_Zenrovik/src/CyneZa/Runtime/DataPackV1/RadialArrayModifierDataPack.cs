/*
 * Adds the radial array modifier's settings to the shared modifier pack: axis, length type, batch
 * count, offset, angle, flip and rotation constraints. Both methods first run the base pack for
 * the common fields, then copy these seven values.
 */
using System;
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public class RadialArrayModifierDataPack : UMXModifierDataPack
    {
        /// <summary>
        /// Keys start at 4 because the base pack uses keys 0 to 3 and 100.
        /// </summary>
        [Key(4)] public RadialArrayModifier.ERotateAxis rotateAxis;
        [Key(5)] public LengthType lengthType;
        [Key(6)] public int batchCount;
        [Key(7)] public float offset;
        [Key(8)] public float angle;
        [Key(9)] public bool flip;
        [Key(10)] public bool rotationConstraints;
        public override void Serialize(OperatorModifier operatorModifier)
        {
            base.Serialize(operatorModifier);
            RadialArrayModifier modifier = operatorModifier as RadialArrayModifier;
            this.rotateAxis = modifier.RotateAxis;
            this.lengthType = modifier.LengthType;
            this.batchCount = modifier.BatchCount;
            this.offset = modifier.Offset;
            this.angle = modifier.Angle;
            this.flip = modifier.Flip;
            this.rotationConstraints = modifier.RotationConstraints;
        }

        /// <summary>
        /// Names the modifier type the stack creates before this pack fills it during Deserialize.
        /// </summary>
        [IgnoreMember]
        public override Type ModifierType => typeof(RadialArrayModifier);

        public override void Deserialize(OperatorModifier modifier)
        {
            base.Deserialize(modifier);
            RadialArrayModifier radialArrayModifier = modifier as RadialArrayModifier;
            Debug.Assert(radialArrayModifier);
            // Restored values are written directly into the modifier's properties fields, while
            // Serialize reads them through the modifier's properties such as RotateAxis.
            radialArrayModifier.properties.rotateAxis = this.rotateAxis;
            radialArrayModifier.properties.lengthType = this.lengthType;
            radialArrayModifier.properties.batchCount = this.batchCount;
            radialArrayModifier.properties.offset = this.offset;
            radialArrayModifier.properties.angle = this.angle;
            radialArrayModifier.properties.flip = this.flip;
            radialArrayModifier.properties.rotationConstraints = this.rotationConstraints;
        }
    }
}
