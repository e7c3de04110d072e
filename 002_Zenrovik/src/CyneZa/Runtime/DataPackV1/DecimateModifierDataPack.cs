/*
 * Copies the settings of a decimate modifier into numbered pack keys and back, after the base pack
 * has handled its own part. Serialize reads the settings straight off the modifier, while
 * Deserialize writes them into the modifier's properties object instead. The two methods therefore
 * touch different members of the modifier.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public class DecimateModifierDataPack : UMXModifierDataPack
    {
        [Key(4)] public bool PreserveBorderEdges;
        [Key(5)] public bool PreserveUVSeamEdges;
        [Key(6)] public bool PreserveUVFoldoverEdges;
        [Key(7)] public bool EnableSmartLink;
        [Key(8)] public int MaxIterationCount;
        [Key(9)] public float Agressiveness;
        [Key(10)] public float Ratio;
        /// <summary>
        /// Key 11 is declared last, but its key number, not declaration order, fixes where it sits
        /// in the packed data.
        /// </summary>
        [Key(11)] public bool PreserveSurfaceCurvature;
        public override void Serialize(OperatorModifier operatorModifier)
        {
            // The base call runs first, so the base pack's fields are filled before these
            // settings.
            base.Serialize(operatorModifier);
            var decMofidifier = operatorModifier as DecimateModifier;

            this.PreserveBorderEdges = decMofidifier.PreserveBorderEdges;
            this.PreserveUVSeamEdges = decMofidifier.PreserveUVSeamEdges;
            this.PreserveUVFoldoverEdges = decMofidifier.PreserveUVFoldoverEdges;
            this.PreserveSurfaceCurvature = decMofidifier.PreserveSurfaceCurvature;
            this.EnableSmartLink = decMofidifier.EnableSmartLink;
            this.MaxIterationCount = decMofidifier.MaxIterationCount;
            this.Agressiveness = decMofidifier.Agressiveness;
            this.Ratio = decMofidifier.Ratio;
        }

        /// <summary>
        /// The packer ignores this; it tells callers which modifier type the pack restores.
        /// </summary>
        [IgnoreMember]
        public override System.Type ModifierType => typeof(Runtime.DecimateModifier);

        public override void Deserialize(OperatorModifier modifier)
        {
            base.Deserialize(modifier);
            var decMofidifier = modifier as DecimateModifier;
            // The assert reports a modifier of another type, for which the cast gives null.
            UnityEngine.Debug.Assert(decMofidifier);
            decMofidifier.properties.PreserveBorderEdges = this.PreserveBorderEdges;
            decMofidifier.properties.PreserveUVSeamEdges = this.PreserveUVSeamEdges;
            decMofidifier.properties.PreserveUVFoldoverEdges = this.PreserveUVFoldoverEdges;
            decMofidifier.properties.PreserveSurfaceCurvature = this.PreserveSurfaceCurvature;
            decMofidifier.properties.EnableSmartLink = this.EnableSmartLink;
            decMofidifier.properties.MaxIterationCount = this.MaxIterationCount;
            decMofidifier.properties.Agressiveness = this.Agressiveness;
            decMofidifier.properties.Ratio = this.Ratio;
        }
    }
}
