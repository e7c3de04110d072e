/*
 * Copies a mirror modifier's settings into MessagePack fields and back. Vectors go through the
 * DataPackV0 Vector3 type, and PlaneRect is converted as a whole array. Serialize takes the
 * concrete MirrorModifier, while Deserialize takes the base UMXModifier and writes the same eight
 * values back.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using System;
    using UnityEngine;
    
    [MessagePackObject(false)]
    public struct MirrorModifierDataPack : UMXModifierDataPack
    {
        [Key(0)]
        public MirrorAxis mirrorAxis;
        [Key(1)]
        public bool flip;
        [Key(2)]
        public int angle;
        [Key(3)]
        public float distance;
        [Key(4)]
        public bool displayOverlayInSourceMesh;
        [Key(5)]
        public bool mirrorInit;
        [Key(6)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3 mirrorPlaneInitCenter;
        [Key(7)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3[] PlaneRect;

        public void Serialize(MirrorModifier modifier)
        {
            mirrorAxis = modifier.properties.mirrorAxis;
            flip = modifier.Flip;
            angle = modifier.Angle;
            distance = modifier.Distance;
            displayOverlayInSourceMesh = modifier.DisplayOverlayInSourceMesh;
            mirrorInit = modifier.mirrorInit;
            mirrorPlaneInitCenter = modifier.mirrorPlaneInitCenter;
            PlaneRect = Zenrovik.CyneZa.Runtime.DataPackV0.Vector3.Convert(modifier.PlaneRect);
        }

        /// <summary>
        /// Marked IgnoreMember, so it is not written; it names the modifier type this pack belongs
        /// to.
        /// </summary>
        [IgnoreMember]
        public Type ModifierType => typeof(MirrorModifier);

        public void Deserialize(UMXModifier modifier)
        {
            // If the modifier is not a MirrorModifier, the cast yields null and the writes below
            // throw.
            MirrorModifier param = modifier as MirrorModifier;
            UnityEngine.Debug.Assert(param);
            param.properties.mirrorAxis = mirrorAxis;
            param.Flip = flip;
            param.Angle = angle;
            param.Distance = distance;
            param.DisplayOverlayInSourceMesh = displayOverlayInSourceMesh;
            param.mirrorInit = mirrorInit;
            param.mirrorPlaneInitCenter = mirrorPlaneInitCenter;
            param.PlaneRect = Zenrovik.CyneZa.Runtime.DataPackV0.Vector3.Convert(PlaneRect);
        }
    }
}
