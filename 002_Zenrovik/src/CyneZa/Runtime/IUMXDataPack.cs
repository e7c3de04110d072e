/*
 * Polymorphic data-pack contracts for the editable mesh, its modifiers and rigging bone extras.
 * Each Union attribute ties an integer tag to one concrete pack type, so serialized data records
 * which type to rebuild. Tags must stay unique within an interface and keep their type for stored
 * data to read back.
 */
using UnityEngine;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime
{
    [Union(0, typeof(DataPackV0.CyneZaEditableMeshDataPack))]
    [Union(1, typeof(DataPackV1.CyneZaEditableMeshDataPack))]
    public interface CyneZaEditableMeshDataPack
    {
        /// <summary>
        /// The mesh is passed by ref, so an implementation may replace the caller's instance, not
        /// only fill it.
        /// </summary>
        void Deserialize(ref CyneZaEditableMesh modelerMesh);
        void Serialize(CyneZaEditableMesh modelerMesh);
    }
}

namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    [Union(0, typeof(DataPackV0.BendModifierDataPack))]
    [Union(1, typeof(DataPackV0.FFD2x2x2ModifierDataPack))]
    [Union(2, typeof(DataPackV0.FFD3x3x3ModifierDataPack))]
    [Union(3, typeof(DataPackV0.FFD4x4x4ModifierDataPack))]
    [Union(4, typeof(DataPackV0.MirrorModifierDataPack))]
    [Union(5, typeof(DataPackV0.PushModifierDataPack))]
    [Union(6, typeof(DataPackV0.ShellModifierDataPack))]
    [Union(7, typeof(DataPackV0.SubdivideModifierDataPack))]
    public interface UMXModifierDataPack
    {
        System.Type ModifierType { get; }
        void Deserialize(UMXModifier modifier);
    }

    [Union(0, typeof(RiggingEnvelopeDataPack))]
    [Union(1, typeof(RiggingAutoWeightDataPack))]
    [Union(2, typeof(RiggingIKDataPack))]	
    [Union(3, typeof(RiggingPoseDataPack))]
    public interface IRiggingBoneExtraDataPack
    {
        System.Type DataType { get; }
        void Deserialize(ref IRiggingBoneExtraData boneExtraData);
    }
}
