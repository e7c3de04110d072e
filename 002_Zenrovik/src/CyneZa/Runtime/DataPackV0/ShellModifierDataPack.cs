/*
 * Copies a shell modifier's inner and outer amounts, segment count and overlay flag into
 * MessagePack fields and back. Deserialize accepts the base UMXModifier.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using System;
    using UnityEngine;
    
    [MessagePackObject(false)]
    public struct ShellModifierDataPack : UMXModifierDataPack
    {
        [Key(0)]
        public float innerAmount;
        [Key(1)]
        public float outerAmount;
        [Key(2)]
        public int segments;
        [Key(3)]
        public bool previewOverlay;

        public void Serialize(ShellModifier modifier)
        {
            this.innerAmount = modifier.innerAmount;
            this.outerAmount = modifier.outerAmount;
            this.segments = modifier.segments;
            this.previewOverlay = modifier.previewOverlay;
        }

        /// <summary>
        /// Ignored by MessagePack; it names the modifier type this pack belongs to.
        /// </summary>
        [IgnoreMember]
        public Type ModifierType => typeof(ShellModifier);

        public void Deserialize(UMXModifier modifier)
        {
            // A modifier that isn't a ShellModifier casts to null, and the first field write then
            // throws.
            ShellModifier obj = modifier as ShellModifier;
            Debug.Assert(obj);
            obj.innerAmount = this.innerAmount;
            obj.outerAmount = this.outerAmount;
            obj.segments = this.segments;
            obj.previewOverlay = this.previewOverlay;
        }
    }
}
