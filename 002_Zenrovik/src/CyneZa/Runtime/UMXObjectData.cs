/*
 * Serialized asset that holds a modifier stack as a byte stream, with its materials, data type,
 * format version and the build version of its renderable. The enums tag the pools of an edit mesh
 * and the format versions. ModifierStackList_CurrentVersion equals Version5.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXObjectData : ScriptableObject
    {
        public enum UMXEdMeshPool
        {
            PoolEnd = -1,
            VertexPool = 0,
            EdgePool = 1,
            LoopPool = 2,
            FacePool = 3,
            FaceHolePool = 4,
            UVPool = 5,
            NormalPool = 6,
        }

        public enum UMXObjectDataType
        {
            UMXModifierStackList
        };

        public enum UMXObjectDataVersion
        {
            Version1 = 1,
            Version2 = 2,
            Version3 = 3,
            Version4 = 4,
            Version5 = 5,

            ModifierStackList_CurrentVersion = Version5
        }

        [SerializeField, HideInInspector]
        public UMXObjectDataType DataType;

        [SerializeField, HideInInspector]
        public UMXObjectDataVersion DataVersion;

        [SerializeField, HideInInspector]
        public List<Material> Materials;

        [SerializeField, HideInInspector]
        public byte[] DataStream;

        [SerializeField, HideInInspector]
        public EdBuildVersion RenderableBuildVersion;

        public bool IsValidData
        {
            // True only for a non-empty stream. A null DataStream throws here rather than reading
            // as invalid.
            get { return DataStream.Length > 0; }
        }
    }
}
