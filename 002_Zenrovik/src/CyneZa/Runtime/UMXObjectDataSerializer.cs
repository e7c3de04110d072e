/*
 * Converts a mesh's modifier stack to and from the byte stream in UMXObjectData, using
 * MessagePack. LoadObject sends versions 1 to 4 to older loaders and version 5 to the loader here.
 * Saving always writes version 5. Both directions go through UMXDataPack, which copies state
 * between the mesh and a MessagePack-ready object. A load finishes by marking all mesh cache hints
 * and initializing the source mesh.
 */
using Zenrovik.UModeler.Loggings;
using Zenrovik.CyneZa.Runtime.MessagePack;
using MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    public static class UMXObjectDataSerializer
    {
        public static void LoadObjectModifierStackV5(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            try
            {
                // Data is loaded only when it is present, valid, version 5 and a modifier stack
                // list. Anything else is ignored without a message.
                if ((objectData != null) && objectData.IsValidData && objectData.DataVersion == UMXObjectData.UMXObjectDataVersion.Version5 && objectData.DataType == UMXObjectData.UMXObjectDataType.UMXModifierStackList)
                {
                    LoadObjectModifierStackV5(modelerMesh, objectData.DataStream);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Failed Load Object {modelerMesh.name} {e}");
                Debug.LogError("Trace " + e.StackTrace);
            }
        }

        public static void LoadObjectModifierStackV5(CyneZaEditableMesh modelerMesh, byte[] dataStream)
        {
            UMLogger.Debug($"Load Stream {dataStream?.Length}", "UMXObjectData");
            // The stream is deserialized into a UMXDataPack, which then writes its contents into
            // the mesh passed by reference.
            var dataPack = MessagePackSerializer.Deserialize<UMXDataPack>(dataStream);
            dataPack.Deserialize(ref modelerMesh);

            // 에디트 메시 갱신
            modelerMesh.SourceMesh.GetEdMesh().MeshCache.MarkAllHintsAll();

            // Runs after the cache hints are marked, so initialization sees fully rebuilt data.
            modelerMesh.SourceMesh?.Initialize(modelerMesh);
        }

        public static void LoadObject(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            // Data of any other type, or a version not listed, is ignored.
            if (objectData.DataType == UMXObjectData.UMXObjectDataType.UMXModifierStackList)
            {
                switch (objectData.DataVersion)
                {
                    case UMXObjectData.UMXObjectDataVersion.Version1:
                        OldDataPack.UMXObjectDataSerializer.LoadObjectModifierStackV1(modelerMesh, objectData);
                        break;
                    case UMXObjectData.UMXObjectDataVersion.Version2:
                        OldDataPack.UMXObjectDataSerializer.LoadObjectModifierStackV2(modelerMesh, objectData);
                        break;
                    case UMXObjectData.UMXObjectDataVersion.Version3:
                        OldDataPack.UMXObjectDataSerializer.LoadObjectModifierStackV3(modelerMesh, objectData);
                        break;
                    case UMXObjectData.UMXObjectDataVersion.Version4:
                        OldDataPack.UMXObjectDataSerializer.LoadObjectModifierStackV4(modelerMesh, objectData);
                        break;
                    case UMXObjectData.UMXObjectDataVersion.Version5:
                        LoadObjectModifierStackV5(modelerMesh, objectData);
                        break;
                }
            }
        }
        /// <summary>
        /// With the default null objectData, this logs "Wrong Object Data" and returns false.
        /// </summary>
        public static bool SaveObjectModifierStack(CyneZaEditableMesh modelerMesh, UMXObjectData objectData = null)
        {
            return SaveObjectModifierStackV5(modelerMesh, objectData);
        }

        public static bool SaveObjectModifierStackV5(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            if (objectData == null)
            {
                Debug.LogError("Wrong Object Data");
                return false;
            }

            // A mesh with no SourceMesh cannot be saved. The guidance message is logged when the
            // stream is empty or the object is active in the hierarchy, and false is returned.
            if (modelerMesh.SourceMesh == null)
            {
                if (objectData == null || objectData.DataStream == null || objectData.DataStream.Length == 0)
                    Debug.LogError("A CyneZaEditableMesh was created using an unsupported method.\nTo add a new CyneZa object, use the New UModeler button in the top toolbar or Tools > CyneZa > New Object.\nTo use an existing mesh as a CyneZa, use UModelerize on an object with a MeshFilter or SkinnedMeshRenderer.");
                if (modelerMesh.gameObject.activeInHierarchy)
                    Debug.LogError("A CyneZaEditableMesh was created using an unsupported method.\nTo add a new CyneZa object, use the New UModeler button in the top toolbar or Tools > CyneZa > New Object.\nTo use an existing mesh as a CyneZa, use UModelerize on an object with a MeshFilter or SkinnedMeshRenderer.");
                return false;
            }

            try
            {
                // The type and version are written before the stream. If serialization throws,
                // they stay updated while DataStream keeps its earlier bytes.
                objectData.DataType = UMXObjectData.UMXObjectDataType.UMXModifierStackList;
                objectData.DataVersion = UMXObjectData.UMXObjectDataVersion.Version5;

                objectData.DataStream = SaveObjectModifierStackV5(modelerMesh);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Failed Save Object : {modelerMesh.name} / {e}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the bytes alone, without touching any UMXObjectData. The overload above stores
        /// them.
        /// </summary>
        public static byte[] SaveObjectModifierStackV5(CyneZaEditableMesh modelerMesh)
        {
            UMLogger.Debug("Save Stream " + modelerMesh?.name, "UMXObjectData");
            var dataPack = new UMXDataPack();
            dataPack.Serialize(modelerMesh);
            return MessagePackSerializer.Serialize(dataPack);
        }
    }
}
