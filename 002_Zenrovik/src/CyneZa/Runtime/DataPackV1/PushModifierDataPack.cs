/*
 * Packs the push size of a push modifier after the base pack fields, and restores it the same way.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public class PushModifierDataPack : UMXModifierDataPack
    {
        [Key(4)] public float pushSize;
        public override void Serialize(OperatorModifier operatorModifier)
        {
            base.Serialize(operatorModifier);
            var pushModifier = operatorModifier as PushModifier;

            this.pushSize = pushModifier.PushSize;
        }

        /// <summary>
        /// Left out of the packed data; it names the modifier type this pack rebuilds.
        /// </summary>
        [IgnoreMember]
        public override System.Type ModifierType => typeof(Runtime.PushModifier);

        public override void Deserialize(OperatorModifier modifier)
        {
            base.Deserialize(modifier);
            var pushModifier = modifier as PushModifier;
            UnityEngine.Debug.Assert(pushModifier);
            // The size is restored through SetPushSize rather than a direct field write, after the
            // base data.
            pushModifier.SetPushSize(this.pushSize);
        }
    }
}
