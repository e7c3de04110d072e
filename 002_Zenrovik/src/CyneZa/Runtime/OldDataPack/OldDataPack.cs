/*
 * Restores an editable mesh, its source-mesh settings, rigging, texture paint layers and modifier
 * stack from older binary packs held in a UMXObjectData byte stream. Each pack reader reads a
 * fixed sequence from one BinaryReader: an int32 version, length-prefixed JSON blocks, modifier
 * records, the source-mesh JSON, then tagged element pools, and for version 4 a texture paint
 * section. JSON blocks are overwritten into the DataStructure* types defined here, whose
 * Deserialize methods copy their fields into the live runtime objects. Order matters: the source
 * mesh is configured before its pools load, bone indices are remapped after the vertex pool
 * exists, and modifiers are inserted only after SourceMesh.Initialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MessagePack;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Zenrovik.CyneZa.Runtime.OldDataPack

{
    /// <summary>
    /// Serializable snapshot of one texture paint channel as stored in older JSON; Deserialize
    /// builds a new TexturePaintChannel from it.
    /// </summary>
    [Serializable]
    public class DataStructureTexturePaintChannel
    {
        public Color backgroundColor;
        public Texture png;
        public string name = string.Empty;
        public ChannelFormat channelFormat = ChannelFormat.RGB8;
        public string shaderval = "_MainTex";
        public ChannelMask channelmask = ChannelMask.RGB;

        /// <summary>
        /// Creates a new TexturePaintChannel from the name, shader property, background color,
        /// format and mask. Format and mask pass through their member names with Enum.TryParse; if
        /// parsing fails, the out value is the enum's default (value 0).
        /// </summary>
        public void Deserialize(out TexturePaintChannel texturePaintChannel)
        {

            Enum.TryParse(channelFormat.ToString(), out ChannelFormat channelmodelform);
            Enum.TryParse(channelmask.ToString(), out ChannelMask maskmodel);

            texturePaintChannel = new TexturePaintChannel()
            {
                name = this.name,
                channelFormat = channelmodelform,
                shaderval = this.shaderval,
                channelmask = maskmodel,
                BackgroundColor = backgroundColor
            };
        }

        public enum PixelFormat
        {
            RGB24, // non-alpha texture
            RGBA32, // alpha texture
            R8, // R only texture
        }
    }

    /// <summary>
    /// Position, rotation and scale of a transform as stored in old data.
    /// </summary>
    [Serializable]
    public struct DataStructureUMXTRS
    {
        [SerializeField] 
        public Vector3 position;
        
        [SerializeField] 
        public Quaternion rotation;
        
        [SerializeField] 
        public Vector3 scale;

        /// <summary>
        /// Writes all three values into the UMXTRS the caller passes by ref, so the caller's own
        /// value is updated.
        /// </summary>
        internal void Deserialize(ref UMXTRS uMXTRS)
        {
            uMXTRS.position = position;
            uMXTRS.rotation = rotation;
            uMXTRS.scale = scale;
        }
    }


    /// <summary>
    /// JSON-backed ScriptableObject mirroring an old source mesh; the loaders create it with
    /// ScriptableObject.CreateInstance, fill it with JsonUtility.FromJsonOverwrite, then call
    /// Deserialize on the live SourceMesh.
    /// </summary>
    [Serializable]
    public class DataStructureSourceMesh : ScriptableObject
    {
        [SerializeField] 
        private string sourceGUID = string.Empty;

        /// <summary>
        /// FormerlySerializedAs lets data written under the name lastOperatedBuidVersion also fill
        /// this field.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("lastOperatedBuidVersion")]
        private DataStructureEdBuildVersion lastOperatedBuildVersion = new DataStructureEdBuildVersion();

        [SerializeField] 
        private EdElemSelection elemSelection = new EdElemSelection();

        [SerializeField] 
        private EdMesh edMesh;

        [SerializeField] 
        private RenderableMesh renderableMesh;

        public List<string> materialsPath = new List<string>();

        [SerializeField] 
        private bool enableRiggingData;

        [SerializeField] 
        private DataStructureRiggingData riggingData = new DataStructureRiggingData();

        [SerializeField] 
        public List<int> SelectedIDs = new List<int>();

        [SerializeField] 
        public int LastClickedID;

        [SerializeField] public List<int> ExpandedIDs = new List<int>();

        /// <summary>
        /// Each entry is relinked to the modeler and then moved into the modeler's list during
        /// Deserialize.
        /// </summary>
        public List<TexturePaintData> texturepaintdata = new List<TexturePaintData>();
        /// <summary>
        /// Copies the old settings into sourceMesh in dependency order: build version, old
        /// renderable mesh, rigging on or off, rigging data, selection state, and last the
        /// modeler's texture paint list.
        /// </summary>
        internal void Deserialize(SourceMesh sourceMesh)
        {
            
            lastOperatedBuildVersion.Deserialize(ref sourceMesh.OperatedBuildVersion);
            sourceMesh.SetOldRenderableMesh(renderableMesh);
            if (enableRiggingData)
            {
                sourceMesh.EnableRigging(sourceMesh.GetModeler().transform, null,null);
                
            }
            else
            {
                sourceMesh.DisableRigging();
            }
            // The model transform is set after EnableRigging or DisableRigging has run and before
            // riggingData.Deserialize, so it is in place whichever branch was taken.
            sourceMesh.RiggingData.modelTransform = sourceMesh.GetModeler().transform;
            riggingData.Deserialize(sourceMesh.RiggingData);
            sourceMesh.SelectedIDs = SelectedIDs;
            sourceMesh.LastClickedID = LastClickedID;
            sourceMesh.ExpandedIDs = ExpandedIDs;

            // The modeler's list is emptied first, so it ends up holding only these entries. When
            // texturepaintdata is null, `i < null` is false and the loop does not run. A null
            // element skips UpdateLinkSync through ?. but is still added.
            sourceMesh.GetModeler().texturepaintdata.Clear();
            for (int i = 0; i <texturepaintdata?.Count; i++)
            {
                texturepaintdata[i]?.UpdateLinkSync(sourceMesh.GetModeler());
                sourceMesh.GetModeler().texturepaintdata.Add(texturepaintdata[i]);
            }
#pragma warning restore 618

        }
    }

    /// <summary>
    /// Static readers for the older pack layouts. Each entry point that takes UMXObjectData wraps
    /// its bytes in a MemoryStream and logs any exception instead of rethrowing, so a failure
    /// partway leaves whatever was applied before it.
    /// </summary>
    public static class UMXObjectDataSerializer
    {
        #region Data Deserializer

        /// <summary>
        /// Version 3 reader that ignores the first JSON block; nothing happens unless objectData is
        /// non-null and IsValidData is true.
        /// </summary>
        public static void UMXObjectDataOldDeserializer(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            try
            {
                if (objectData != null && objectData.IsValidData)
                {
                    // Disposing the BinaryReader also disposes the MemoryStream over DataStream.
                    // Any exception, including EndOfStreamException from a short stream, is caught
                    // below and only its message is logged.
                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(objectData.DataStream)))
                        UMXObjectDataOldDeserializer(modelerMesh, binaryReader);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed Load Object {e.Message}");
            }
        }

        /// <summary>
        /// Layout read here, every length an int32: version (expected 3), a skipped JSON block, a
        /// modifier count, then per modifier a type index, a length and JSON text, then the
        /// source-mesh JSON, then the pools. ReadChars takes a character count, so each length
        /// counts characters decoded with the reader's encoding (UTF-8 for the wrappers'
        /// constructor), not bytes. Debug.Assert only logs on a mismatch and reading continues.
        /// </summary>
        public static void UMXObjectDataOldDeserializer(CyneZaEditableMesh modelerMesh, BinaryReader binaryReader)
        {
            int packVersion = binaryReader.ReadInt32();
            Debug.Assert(packVersion == 3);     // PackV3

            int dataStructureSourceJsonLen = binaryReader.ReadInt32();
            // Skip
            string temp = new string(binaryReader.ReadChars(dataStructureSourceJsonLen));
 
            {
                int modifierLen = binaryReader.ReadInt32();
                // The two lists grow together and are later read at the same index.
                List<string> insertModifierTypes = new List<string>();
                List<string> insertModifierDataStructureStrings = new List<string>();
                for (int i = 0; i < modifierLen; i++)
                {
                    // Every record is consumed even when its index has no known type, keeping the
                    // stream aligned; only recognized records are kept, so list position i can be
                    // lower than the record's place in the stream. Example: stored indices 1, 9, 2
                    // keep Mirror at position 0 and Push at position 1.
                    Type tempModifierType = GetModifierType(binaryReader.ReadInt32());
                    int len = binaryReader.ReadInt32();
                    string buf = new string(binaryReader.ReadChars(len));
                    if (tempModifierType != null)
                    {
                        // Types are kept as assembly-qualified names because
                        // DeserializeInsertModifier takes the type as a string.
                        insertModifierTypes.Add(tempModifierType.AssemblyQualifiedName);
                        insertModifierDataStructureStrings.Add(buf);
                    }

                }

                int len3 = binaryReader.ReadInt32();
                string buf3 = new string(binaryReader.ReadChars(len3));
                DataStructureSourceMesh dataStructureSourceMesh = ScriptableObject.CreateInstance<DataStructureSourceMesh>();
                JsonUtility.FromJsonOverwrite(buf3, dataStructureSourceMesh);
                dataStructureSourceMesh.Deserialize(modelerMesh.SourceMesh);

                // Pools are read from the current position until PoolEnd or the end of the stream;
                // ConvertRiggingData remaps the bone indices just loaded into the vertex pool, so
                // it must follow LoadEdMesh.
                LoadEdMesh(modelerMesh.SourceMesh?.GetEdMesh(), binaryReader);
                ConvertRiggingData(modelerMesh.SourceMesh );

                {
                    modelerMesh.SourceMesh.GetEdMesh().MeshCache.MarkAllHintsAll();
                }

                modelerMesh.SourceMesh?.Initialize(modelerMesh);

                // Modifiers are inserted only after Initialize, at position i among the kept
                // records, and their JSON is written straight onto the inserted UMXModifier.
                for (int i = 0; i < insertModifierTypes.Count; i++)
                {
                    var insertedModifier =
                        modelerMesh.Modifiers.DeserializeInsertModifier(modelerMesh, i, insertModifierTypes[i]);
                    
                    JsonUtility.FromJsonOverwrite(insertModifierDataStructureStrings[i], insertedModifier);
                }
            }
        }

        /// <summary>
        /// Empties the mesh, then reads tagged pools one at a time. A null edMesh reads nothing and
        /// leaves the reader where it was.
        /// </summary>
        public static void LoadEdMesh(EdMesh edMesh, BinaryReader reader)
        {
            // EdMesh
            
            if (edMesh != null)
            {
                edMesh.Empty();

                // Example: a stream holding a vertex pool, an edge pool and PoolEnd makes three
                // LoadPool calls, the last returning false.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    if (LoadPool(edMesh, reader) == false)
                        break;
                }
            }
        }

        /// <summary>
        /// Remaps each vertex's bone indices from the old bind-bone order to positions in
        /// AllTransformNames and refreshes the bone pose data, only when rigging is enabled and an
        /// EdMesh exists; a null sourceMesh only logs an error.
        /// </summary>
        public static void ConvertRiggingData(SourceMesh sourceMesh)
        {
            if (sourceMesh != null)
            {
                if (sourceMesh.EnableRiggingData && sourceMesh.GetEdMesh() != null)
                {
                    // Key is the old bind index, value is where that bone's name sits in
                    // AllTransformNames. Example, if IndexOf returns the zero-based position:
                    // bindBonesName Hip, Spine with AllTransformNames ordered Root, Hip, Spine
                    // gives {0→1, 1→2}.
                    Dictionary<int, int> tempForNewBoneList =
                        new Dictionary<int, int>(sourceMesh.RiggingData.bindBonesName.Length);

                    for (int i = 0; i < sourceMesh.RiggingData.bindBonesName.Length; i++)
                    {
                        tempForNewBoneList.Add(i, sourceMesh.RiggingData.AllTransformNames
                            .IndexOf(sourceMesh.RiggingData.bindBonesName[i]));
                    }

                    for (int i = 0; i < sourceMesh.RiggingData.AllBonesPoseTRS.Length; i++)
                    {
                        // Each pose entry gets the matrix from the modeler's local space into that
                        // bone's local space: the modeler's localToWorld applied first, then the
                        // bone's worldToLocal. AllBonesTransform must have at least as many
                        // entries as AllBonesPoseTRS.
                        sourceMesh.RiggingData.AllBonesPoseTRS[i].GetTransformData(
                            sourceMesh.RiggingData.AllBonesTransform[i].worldToLocalMatrix *
                            sourceMesh.GetModeler().transform.localToWorldMatrix);
                    }

                    EdMesh edMesh = sourceMesh.GetEdMesh();

                    // Every vertex from VertexIter is visited. -1 marks an empty slot and stays
                    // -1; an index with no key in the map (at or above bindBonesName.Length, or
                    // another negative value) is kept as is. Example with the map above: indices
                    // (1, 0, -1, 5) become (2, 1, -1, 5).
                    foreach (var v in new VertexIter(edMesh))
                    {
                        EdVertexHelper vertex = new EdVertexHelper(edMesh, v);
                        var bw = vertex.BoneWeight;
                        bw.boneIndex0 = (bw.boneIndex0 != -1 && tempForNewBoneList.ContainsKey(bw.boneIndex0))
                            ? tempForNewBoneList[bw.boneIndex0]
                            : bw.boneIndex0;
                        bw.boneIndex1 = (bw.boneIndex1 != -1 && tempForNewBoneList.ContainsKey(bw.boneIndex1))
                            ? tempForNewBoneList[bw.boneIndex1]
                            : bw.boneIndex1;
                        bw.boneIndex2 = (bw.boneIndex2 != -1 && tempForNewBoneList.ContainsKey(bw.boneIndex2))
                            ? tempForNewBoneList[bw.boneIndex2]
                            : bw.boneIndex2;
                        bw.boneIndex3 = (bw.boneIndex3 != -1 && tempForNewBoneList.ContainsKey(bw.boneIndex3))
                            ? tempForNewBoneList[bw.boneIndex3]
                            : bw.boneIndex3;
                        vertex.BoneWeight = bw;
                    }
                }
            }
            else
            {
                Debug.LogError("There is no sourceMesh!");
            }
        }

        /// <summary>
        /// Reads one int32 tag; PoolEnd returns false to stop LoadEdMesh. A known tag reads its
        /// pool. A tag matching no case consumes only its four bytes and returns true, so the next
        /// four bytes are read as another tag.
        /// </summary>
        private static bool LoadPool(EdMesh edMesh, BinaryReader reader)
        {
            UMXObjectData.UMXEdMeshPool poolType = (UMXObjectData.UMXEdMeshPool) reader.ReadInt32();

            if (poolType == UMXObjectData.UMXEdMeshPool.PoolEnd)
                return false;

            switch (poolType)
            {
                case UMXObjectData.UMXEdMeshPool.VertexPool:
                    LoadVertexPool(edMesh, reader);
                    break;
                case UMXObjectData.UMXEdMeshPool.EdgePool:
                    LoadEdgePool(edMesh, reader);
                    break;
                case UMXObjectData.UMXEdMeshPool.LoopPool:
                    LoadLoopPool(edMesh, reader);
                    break;
                case UMXObjectData.UMXEdMeshPool.FacePool:
                    LoadFacePool(edMesh, reader);
                    break;
                case UMXObjectData.UMXEdMeshPool.FaceHolePool:
                    LoadFaceHolePool(edMesh, reader);
                    break;
                case UMXObjectData.UMXEdMeshPool.UVPool:
                    LoadUVPool(edMesh, reader);
                    break;
                case UMXObjectData.UMXEdMeshPool.NormalPool:
                    LoadNormalPool(edMesh, reader);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Layout after the tag: int32 count, int32 active-buffer mode, then count records of id
        /// (int32), alive (one-byte bool), edge (int32) and flags (int32), followed by separate
        /// blocks of positions (3 floats each), colors (4 floats) and bone weights (4 ints then 4
        /// floats). Example: count 2 reads 8 + 26 + 24 bytes, plus 32 with colors and 64 with bone
        /// weights.
        /// </summary>
        public static void LoadVertexPool(EdMesh edMesh, BinaryReader reader)
        {
            var size = reader.ReadInt32();
            var activeBuffer = (EActivateBuffer) reader.ReadInt32();
            var vertexPool = edMesh.VertexPool;
            // The color and bone-weight blocks are read only when the pool reports them enabled,
            // so the stream must hold exactly the blocks the pool expects or every later read
            // shifts.
            vertexPool.SetActiveBuffer(activeBuffer);
            // The arrays are fetched after these two calls and written at indices 0 to count-1,
            // which relies on AllocHeap providing at least count entries.
            vertexPool.AllocHeap(size, true);
            vertexPool.SetArrayValidSize(size);


            var vertexes = vertexPool.Vertices;
            var headers = vertexPool.Headers;
            for (var i = 0; i < size; ++i)
            {
                headers[i].id = reader.ReadInt32();
                headers[i].alive = reader.ReadBoolean();
                vertexes[i].edge = reader.ReadInt32();
                vertexes[i].renderableFlags = (EEdRenderableFlag) reader.ReadInt32();
            }

            var positions = vertexPool.Positions;
            for (var i = 0; i < size; ++i)
            {
                positions[i].x = reader.ReadSingle();
                positions[i].y = reader.ReadSingle();
                positions[i].z = reader.ReadSingle();
            }

            if (vertexPool.IsColorsEnabled == true)
            {
                var colors = vertexPool.Colors;
                for (var i = 0; i < size; ++i)
                {
                    colors[i].r = reader.ReadSingle();
                    colors[i].g = reader.ReadSingle();
                    colors[i].b = reader.ReadSingle();
                    colors[i].a = reader.ReadSingle();
                }
            }

            if (vertexPool.IsBoneWeightsBufferEnabled == true)
            {
                var boneWeights = vertexPool.BoneWeights;
                for (var i = 0; i < size; ++i)
                {
                    boneWeights[i].boneIndex0 = reader.ReadInt32();
                    boneWeights[i].boneIndex1 = reader.ReadInt32();
                    boneWeights[i].boneIndex2 = reader.ReadInt32();
                    boneWeights[i].boneIndex3 = reader.ReadInt32();
                    boneWeights[i].weight0 = reader.ReadSingle();
                    boneWeights[i].weight1 = reader.ReadSingle();
                    boneWeights[i].weight2 = reader.ReadSingle();
                    boneWeights[i].weight3 = reader.ReadSingle();
                }
            }
        }

        /// <summary>
        /// Edge record: id, alive (one byte), both vertex ids, a loop id, the previous and next
        /// edge links around v0 and around v1, then flags; 37 bytes per edge.
        /// </summary>
        public static void LoadEdgePool(EdMesh edMesh, BinaryReader reader)
        {
            var size = reader.ReadInt32();
            edMesh.EdgePool.AllocHeap(size, true);
            edMesh.EdgePool.SetArrayValidSize(size);


            var edges = edMesh.EdgePool.Edges;
            var headers = edMesh.EdgePool.Headers;
            for (var i = 0; i < size; ++i)
            {
                headers[i].id = reader.ReadInt32();
                headers[i].alive = reader.ReadBoolean();
                edges[i].v0 = reader.ReadInt32();
                edges[i].v1 = reader.ReadInt32();
                edges[i].loop = reader.ReadInt32();
                edges[i].v0DLPrevEdge = reader.ReadInt32();
                edges[i].v0DLNextEdge = reader.ReadInt32();
                edges[i].v1DLPrevEdge = reader.ReadInt32();
                edges[i].v1DLNextEdge = reader.ReadInt32();
                edges[i].renderableFlags = (EEdRenderableFlag) reader.ReadInt32();
            }
        }

        /// <summary>
        /// Loop record: id, alive, then vertex, edge, face, uv and face-hole ids followed by radial
        /// and in-face previous and next links, all int32; 41 bytes per loop.
        /// </summary>
        public static void LoadLoopPool(EdMesh edMesh, BinaryReader reader)
        {
            var size = reader.ReadInt32();
            edMesh.LoopPool.AllocHeap(size, true);
            edMesh.LoopPool.SetArrayValidSize(size);

            var loops = edMesh.LoopPool.Loops;
            var headers = edMesh.LoopPool.Headers;
            for (var i = 0; i < size; ++i)
            {
                headers[i].id = reader.ReadInt32();
                headers[i].alive = reader.ReadBoolean();
                loops[i].vertex = reader.ReadInt32();
                loops[i].edge = reader.ReadInt32();
                loops[i].face = reader.ReadInt32();
                loops[i].uv = reader.ReadInt32();
                loops[i].faceHole = reader.ReadInt32();
                loops[i].radialPrev = reader.ReadInt32();
                loops[i].radialNext = reader.ReadInt32();
                loops[i].loopPrev = reader.ReadInt32();
                loops[i].loopNext = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Face record: id, alive, entry loop, entry hole, flags, smoothing mask, a one-byte
        /// unwrapped flag and material id; 26 bytes per face.
        /// </summary>
        public static void LoadFacePool(EdMesh edMesh, BinaryReader reader)
        {
            var size = reader.ReadInt32();
            edMesh.FacePool.AllocHeap(size, true);
            edMesh.FacePool.SetArrayValidSize(size);


            var faces = edMesh.FacePool.Faces;
            var headers = edMesh.FacePool.Headers;
            for (var i = 0; i < size; ++i)
            {
                headers[i].id = reader.ReadInt32();
                headers[i].alive = reader.ReadBoolean();
                faces[i].entryLoop = reader.ReadInt32();
                faces[i].entryHole = reader.ReadInt32();
                faces[i].renderableFlags = (EEdRenderableFlag) reader.ReadInt32();
                faces[i].smoothingMask = reader.ReadInt32();
                // The stored bool becomes byte 1 for true and 0 for false.
                faces[i].unwrappedChannel = (byte) (reader.ReadBoolean() ? 1 : 0);
                faces[i].matID = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Face-hole record: id, alive, owning face, entry loop, then next and previous hole; 21
        /// bytes each.
        /// </summary>
        public static void LoadFaceHolePool(EdMesh edMesh, BinaryReader reader)
        {
            var size = reader.ReadInt32();
            edMesh.FaceHolePool.AllocHeap(size, true);
            edMesh.FaceHolePool.SetArrayValidSize(size);


            var faceHoles = edMesh.FaceHolePool.FaceHoles;
            var headers = edMesh.FaceHolePool.Headers;
            for (var i = 0; i < size; ++i)
            {
                headers[i].id = reader.ReadInt32();
                headers[i].alive = reader.ReadBoolean();
                faceHoles[i].face = reader.ReadInt32();
                faceHoles[i].entryLoop = reader.ReadInt32();
                faceHoles[i].nextHole = reader.ReadInt32();
                faceHoles[i].prevHole = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Layout: count, then per UV an id, alive and vertex id (9 bytes), then a separate block
        /// of two floats per UV. Example: 3 UVs read 4 + 27 + 24 bytes.
        /// </summary>
        private static void LoadUVPool(EdMesh edMesh, BinaryReader reader)
        {
            int size = reader.ReadInt32();
            edMesh.UVPool.AllocHeap(size, true);
            edMesh.UVPool.SetArrayValidSize(size);

            EdUV[] uvs = edMesh.UVPool.EdUVs;
            EdElemHeader[] headers = edMesh.UVPool.Headers;
            for (int i = 0; i < size; ++i)
            {
                headers[i].id = reader.ReadInt32();
                headers[i].alive = reader.ReadBoolean();
                uvs[i].vertex = reader.ReadInt32();
            }

            Vector2[] uvsPos = edMesh.UVPool.UVs;
            for (int i = 0; i < size; ++i)
            {
                uvsPos[i].x = reader.ReadSingle();
                uvsPos[i].y = reader.ReadSingle();
            }
        }

        /// <summary>
        /// Layout: count, then per normal an id, alive and loop id, then a separate block of four
        /// floats per normal in x, y, z, w order.
        /// </summary>
        public static void LoadNormalPool(EdMesh edMesh, BinaryReader reader)
        {
            var size = reader.ReadInt32();
            edMesh.NormalPool.AllocHeap(size, true);
            edMesh.NormalPool.SetArrayValidSize(size);


            var normals = edMesh.NormalPool.EdNormals;
            {
                var headers = edMesh.NormalPool.Headers;
                for (var i = 0; i < size; ++i)
                {
                    headers[i].id = reader.ReadInt32();
                    headers[i].alive = reader.ReadBoolean();
                    normals[i].loopID = reader.ReadInt32();
                }
            }

            {
                var normal = edMesh.NormalPool.Normals;
                for (var i = 0; i < size; ++i)
                {
                    normal[i].x = reader.ReadSingle();
                    normal[i].y = reader.ReadSingle();
                    normal[i].z = reader.ReadSingle();
                    normal[i].w = reader.ReadSingle();
                }
            }
        }

        /// <summary>
        /// Reads nothing from objectData and only logs an error with the mesh name.
        /// </summary>
        public static void LoadObjectModifierStackV2(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            Debug.LogError($"Failed Load Object {modelerMesh.name}");
        }

        /// <summary>
        /// Version 2 layout with no version number: modifier-stack JSON written straight onto
        /// modelerMesh.Modifiers, the source-mesh JSON, then the pools. No per-modifier records are
        /// read, and unlike the version 3 and 4 readers it does not call MarkAllHintsAll before
        /// Initialize.
        /// </summary>
        public static void LoadObjectModifierStackV2(CyneZaEditableMesh modelerMesh, BinaryReader binaryReader)
        {

            int modifierBufferLen = binaryReader.ReadInt32();
            char[] modifierBuf = new char[modifierBufferLen];
            modifierBuf = binaryReader.ReadChars(modifierBufferLen);
            JsonUtility.FromJsonOverwrite(new string(modifierBuf), modelerMesh.Modifiers);

            int sourceMeshBufferLen = binaryReader.ReadInt32();
            char[] sourceMeshBuf = new char[sourceMeshBufferLen];
            sourceMeshBuf = binaryReader.ReadChars(sourceMeshBufferLen);
            DataStructureSourceMesh dataStructureSourceMesh = ScriptableObject.CreateInstance<DataStructureSourceMesh>();
            JsonUtility.FromJsonOverwrite(new string(sourceMeshBuf), dataStructureSourceMesh);
            dataStructureSourceMesh.Deserialize(modelerMesh.SourceMesh);

            LoadEdMesh(modelerMesh.SourceMesh?.GetEdMesh(), binaryReader);
            ConvertRiggingData(modelerMesh.SourceMesh);            

            modelerMesh.SourceMesh?.Initialize(modelerMesh);
        }
        #endregion

        #region UMXObjectData Ver4 DeSerialize
        /// <summary>
        /// Version 4 wrapper with the same null, validity and exception handling as the version 3
        /// entry points.
        /// </summary>
        public static void LoadObjectModifierStackV4(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            try
            {
                if (objectData != null && objectData.IsValidData)
                {
                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(objectData.DataStream)))
                        LoadObjectModifierStackV4(modelerMesh, binaryReader);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed Load Object {e.Message}");
            }

        }

        /// <summary>
        /// Same opening as the version 3 reader (skipped JSON, modifier records, source-mesh JSON,
        /// pools), then a texture paint section before Initialize. Each kept modifier also
        /// remembers its stored type index, because the matching DataStructure class is chosen by
        /// that index and not by list position.
        /// </summary>
        public static void LoadObjectModifierStackV4(CyneZaEditableMesh modelerMesh, BinaryReader binaryReader)
        {
            int packVersion = binaryReader.ReadInt32();
            Debug.Assert(packVersion == 4);     // PackV4

            int dataStructureSourceJsonLen = binaryReader.ReadInt32();
            // Skip
            string temp = new string(binaryReader.ReadChars(dataStructureSourceJsonLen));

            {
                int modifierLen = binaryReader.ReadInt32();
                List<string> insertModifierTypes = new List<string>();
                List<int> insertModifierIndexs = new List<int>();
                List<string> insertModifierDataStructureStrings = new List<string>();
                for (int i = 0; i < modifierLen; i++)
                {
                    int modifierIndex = binaryReader.ReadInt32();

                    Type tempModifierType = GetModifierType(modifierIndex);

                    int len = binaryReader.ReadInt32();
                    string buf = new string(binaryReader.ReadChars(len));
                    if (tempModifierType != null)
                    {
                        insertModifierTypes.Add(tempModifierType.AssemblyQualifiedName);
                        insertModifierDataStructureStrings.Add(buf);
                        insertModifierIndexs.Add(modifierIndex);
                    }
                }

                int len3 = binaryReader.ReadInt32();
                string buf3 = new string(binaryReader.ReadChars(len3));
                DataStructureSourceMesh dataStructureSourceMesh = ScriptableObject.CreateInstance<DataStructureSourceMesh>();
                JsonUtility.FromJsonOverwrite(buf3, dataStructureSourceMesh);
                dataStructureSourceMesh.Deserialize(modelerMesh.SourceMesh);

                LoadEdMesh(modelerMesh.SourceMesh?.GetEdMesh(), binaryReader);
                ConvertRiggingData(modelerMesh.SourceMesh);

                // The texture paint count follows the pools, so here the pool section has to end
                // with a PoolEnd tag; stopping at the end of the stream would make this ReadInt32
                // throw, which the wrapper logs.
                int bufferOfTexturePaintLen = binaryReader.ReadInt32();

                //texture paint save load
                if (bufferOfTexturePaintLen > 0)
                {
                    // The list is cleared only when the count is above zero. Each entry is an
                    // int32 length followed by that many characters; a length of 0 or less reads
                    // nothing more and adds nothing.
                    modelerMesh.texturepaintdata.Clear();

                    for (int j = 0; j < bufferOfTexturePaintLen; j++)
                    {
                        int textureLen = binaryReader.ReadInt32();
                        if (textureLen > 0)
                        {
                            string strTextureBuff = new string(binaryReader.ReadChars(textureLen));
                            // Each entry becomes a new TexturePaintData filled through the
                            // DataStructureTexturePaintData type, relinked to modelerMesh, then
                            // appended.
                            TexturePaintData texturePaintData = ScriptableObject.CreateInstance<TexturePaintData>();
                            
                            DeserializeTextureDataStructure(strTextureBuff, texturePaintData);
                            texturePaintData.UpdateLinkSync(modelerMesh);
                            modelerMesh.texturepaintdata.Add(texturePaintData);
                        }
                    }
                }

                {
                    modelerMesh.SourceMesh.GetEdMesh().MeshCache.MarkAllHintsAll();
                }

                modelerMesh.SourceMesh?.Initialize(modelerMesh);

                //modifier part
                {
                    for (int i = 0; i < insertModifierTypes.Count; i++)
                    {
                        var insertedModifier =
                            modelerMesh.Modifiers.DeserializeInsertModifier(modelerMesh, i, insertModifierTypes[i]);

                        // Position i decides where the modifier is inserted, while
                        // insertModifierIndexs[i] picks the DataStructure class, so stored indices
                        // 5, 6 and 7 share one FFD data class yet create different FFD modifier
                        // types.
                        DeserializeModifierDataStructureType(insertModifierIndexs[i], insertModifierDataStructureStrings[i], insertedModifier);
                    }
                }
            }
        }



        /// <summary>
        /// Parses one texture paint JSON string into a fresh DataStructureTexturePaintData and lets
        /// it copy its fields into loadPaintData.
        /// </summary>
        private static void DeserializeTextureDataStructure(string texturePaintJsonData, TexturePaintData loadPaintData)
        {
            DataStructureTexturePaintData opaintdata = ScriptableObject.CreateInstance<DataStructureTexturePaintData>();
            JsonUtility.FromJsonOverwrite(texturePaintJsonData, opaintdata);
            opaintdata.Deserialize(loadPaintData);

        }
        //The index numbers must be fixed in the UMXModifierList array.
        internal static string[] UMXModifierDataStructureList =
        {
            "DataStructureBendModifier", // 0:Bend
            "DataStructureMirrorModifier", // 1:Mirror
            "DataStructurePushModifier", // 2:Push
            "DataStructureShellModifier", // 3:Shell
            "DataStructureSubdivideModifier", // 4: Subdivide
            "DataStructureFFDModifier", // 5: FFD3x3x3
            "DataStructureFFDModifier", // 6: FFD2x2x2
            "DataStructureFFDModifier"// 7: FFD4x4x4
            
        };

        /// <summary>
        /// Stored modifier indices resolve against this array and, at the same position, against
        /// UMXModifierDataStructureList; for example index 5 is FFD3x3x3, 6 is FFD2x2x2 and 7 is
        /// FFD4x4x4.
        /// </summary>
        internal static Type[] UMXModifierList =
        {
            typeof(BendModifier),
            typeof(MirrorModifier),
            typeof(PushModifier),
            typeof(ShellModifier),
            typeof(SubdivideModifier),
            typeof(FFD3x3x3Modifier),
            typeof(FFD2x2x2Modifier),
            typeof(FFD4x4x4Modifier)
        };

        /// <summary>
        /// Creates the data object by its class name from UMXModifierDataStructureList[index],
        /// overwrites it with the JSON, and lets it apply itself to insertedModifier. The index is
        /// not range-checked here; the version 4 reader passes only indices that GetModifierType
        /// accepted.
        /// </summary>
        internal static void DeserializeModifierDataStructureType(int index, string modifierJsons,
            UMXModifier insertedModifier)
        {
            DataStructureOperatorModifier datastructureoperatormodifier = ScriptableObject.CreateInstance(UMXModifierDataStructureList[index]) as DataStructureOperatorModifier;
            JsonUtility.FromJsonOverwrite(modifierJsons, datastructureoperatormodifier);
            datastructureoperatormodifier.Deserialize(insertedModifier);
        }
        #endregion

        #region UMXObjectDataPack3
        /// <summary>
        /// Like the version 2 overload taking UMXObjectData, only logs an error with the mesh name.
        /// </summary>
        public static void LoadObjectModifierStackV1(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            Debug.LogError($"Failed Load Object {modelerMesh.name}");
        }

        /// <summary>
        /// Reads nothing, so the reader position is unchanged.
        /// </summary>
        public static void LoadObjectModifierStackV1(CyneZaEditableMesh modelerMesh, BinaryReader binaryReader)
        {
        }
        #endregion
        #region UMXObjectDataPack3
        /// <summary>
        /// Returns the position of the modifier's exact runtime type in UMXModifierList, or -1;
        /// types are compared with ==, so a subclass of a listed type does not match.
        /// </summary>
        internal static int ModifierIndexOf(UMXModifier modifier)
        {
            for (int i = 0; i < UMXModifierList.Length; i++)
                if (modifier.GetType() == UMXModifierList[i])
                    return i;
            return -1;
        }

        /// <summary>
        /// Returns null for any index outside 0 to Length-1, such as -1 or 8, which makes the
        /// readers skip that record.
        /// </summary>
        internal static Type GetModifierType(int index)
        {
            if (index < 0 || UMXModifierList.Length <= index)
                return null;
            return UMXModifierList[index];
        }

        /// <summary>
        /// Version 3 wrapper with the same null, validity and exception handling.
        /// </summary>
        public static void LoadObjectModifierStackV3(CyneZaEditableMesh modelerMesh, UMXObjectData objectData)
        {
            try
            {
                if (objectData != null && objectData.IsValidData)
                {
                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(objectData.DataStream)))
                        LoadObjectModifierStackV3(modelerMesh, binaryReader);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed Load Object {e.Message}");
            }

        }

        /// <summary>
        /// Unlike UMXObjectDataOldDeserializer, the first JSON block is applied to
        /// modelerMesh.Modifiers instead of skipped, and pose names stored directly on RiggingData
        /// are moved into AllTransformNames before the pools load.
        /// </summary>
        public static void LoadObjectModifierStackV3(CyneZaEditableMesh modelerMesh, BinaryReader binaryReader)
        {
            int packVersion = binaryReader.ReadInt32();
            Debug.Assert(packVersion == 3);     // PackV3

            int modifierDataStructureJsonLen = binaryReader.ReadInt32();
            {
                JsonUtility.FromJsonOverwrite(new string(binaryReader.ReadChars(modifierDataStructureJsonLen)),
                    modelerMesh.Modifiers);
            }

            {
                int modifierLen = binaryReader.ReadInt32();
                List<string> insertModifierTypes = new List<string>();
                List<string> insertModifierDataStructureStrings = new List<string>();
                for (int i = 0; i < modifierLen; i++)
                {
                    Type tempModifierType = GetModifierType(binaryReader.ReadInt32());
                    int len = binaryReader.ReadInt32();
                    string buf = new string(binaryReader.ReadChars(len));
                    if (tempModifierType != null)
                    {
                        insertModifierTypes.Add(tempModifierType.AssemblyQualifiedName);
                        insertModifierDataStructureStrings.Add(buf);
                    }

                }

                int len3 = binaryReader.ReadInt32();
                string buf3 = new string(binaryReader.ReadChars(len3));
                DataStructureSourceMesh dataStructureSourceMesh =
                    ScriptableObject.CreateInstance<DataStructureSourceMesh>();
                JsonUtility.FromJsonOverwrite(buf3, dataStructureSourceMesh);
                dataStructureSourceMesh.Deserialize(modelerMesh.SourceMesh);

                // Old ParnetSkeleton binary Out
                if (modelerMesh.SourceMesh.RiggingData.allBonesPoseName != null &&
                    modelerMesh.SourceMesh.RiggingData.allBonesPoseName.Length > 0)
                {
                    // Runs only when allBonesPoseName has entries. The root bone name and pose
                    // names are copied into AllTransformNames before ConvertRiggingData looks
                    // names up there, and the old field is then set to null.
                    modelerMesh.SourceMesh.RiggingData.AllTransformNames.rootBoneName =
                        modelerMesh.SourceMesh.RiggingData.rootBoneName;
                    modelerMesh.SourceMesh.RiggingData.AllTransformNames.allBonesPoseName =
                        modelerMesh.SourceMesh.RiggingData.allBonesPoseName;
                    modelerMesh.SourceMesh.RiggingData.allBonesPoseName = null;
                }

                LoadEdMesh(modelerMesh.SourceMesh?.GetEdMesh(), binaryReader);
                ConvertRiggingData(modelerMesh.SourceMesh);


                {
                    modelerMesh.SourceMesh.GetEdMesh().MeshCache.MarkAllHintsAll();
                }

                modelerMesh.SourceMesh?.Initialize(modelerMesh);

                for (int i = 0; i < insertModifierTypes.Count; i++)
                {
                    var insertedModifier =
                        modelerMesh.Modifiers.DeserializeInsertModifier(modelerMesh, i, insertModifierTypes[i]);

                    // As in UMXObjectDataOldDeserializer, the JSON is overwritten directly onto
                    // the inserted modifier rather than through a DataStructure class.
                    JsonUtility.FromJsonOverwrite(insertModifierDataStructureStrings[i], insertedModifier);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Base for per-modifier data objects created by class name in
    /// DeserializeModifierDataStructureType; each subclass holds its modifier's fields and applies
    /// them in Deserialize.
    /// </summary>
    public abstract class DataStructureOperatorModifier : ScriptableObject
    {
        [SerializeField] 
        public bool isEnabled = true;

        [SerializeField] 
        public bool isObjectMode;

        /// <summary>
        /// Each instance starts with a fresh GUID string; JSON that contains modifierID replaces
        /// it, since FromJsonOverwrite writes only fields present in the text.
        /// </summary>
        [SerializeField] 
        public string modifierID = string.Format("{0}", Guid.NewGuid());

        [SerializeField] 
        public EdBuildVersion buildVersion;
        [SerializeField] 
        public EdBuildVersion inBuildVersion;

        
        public abstract void Deserialize(UMXModifier modifier);
    }
    
    /// <summary>
    /// Serializable snapshot of one paint layer with its properties and bitmaps; Deserialize copies
    /// it into a live TexturePaintLayer.
    /// </summary>
    [Serializable]
    public class DataStructureTexturePaintLayer
    {
        public int id;

        public Type type;

        /// <summary>
        /// Decal and Normal share the numbers of Sticker and Paint, so a stored number for either
        /// name loads as the same member.
        /// </summary>
        public enum Type
        {
            Paint,
            Fill,
            Group,
            Sticker,

            [Obsolete("대신 Sticker 사용")] Decal = Sticker,

            [Obsolete("대신 Paint 사용")] Normal = Paint,
        }

        public BlendType blendType;

        public string name;

        public int opacity;

        public bool visible;

        public int group;

        public List<DataStructureTexturePaintProperty> texturePaintProperty;

        public Vector2 tiling;

        public Vector2 offset;

        public Vector3 decalNormal;

        public Vector3 decalSize;

        public float decalrotation;

        public Vector3 decalPosition;

        public Vector3 cameraPosition;

        public float decalSizeAspectRatio;

        public bool isMaskSelected;

        public Vector2[] wrapOffset;

        public List<DataStructureTexturePaintBitmap> bitmap;

        #region Deserialize
        /// <summary>
        /// Enum fields convert by member name through Enum.TryParse, so the target enums need
        /// matching names; on failure the target field gets its default value. Refresh runs on
        /// Properties and Bitmaps only after both lists are filled.
        /// </summary>
        internal void Deserialize(TexturePaintLayer texturePaintLayer)
        {
            texturePaintLayer.id = id;
            Enum.TryParse(type.ToString(), out texturePaintLayer.type);
            Enum.TryParse(blendType.ToString(), out texturePaintLayer.blendtype);
            texturePaintLayer.name = name;
            texturePaintLayer.opacity = opacity;
            texturePaintLayer.visible = visible;
            texturePaintLayer.Group = group;
            texturePaintLayer.tiling = tiling;
            texturePaintLayer.offset = offset;
            texturePaintLayer.decalnormal = decalNormal;
            texturePaintLayer.decalsize = decalSize;
            texturePaintLayer.decalrotation = decalrotation;
            texturePaintLayer.decalposition = decalPosition;
            texturePaintLayer.cameraposition = cameraPosition;
            texturePaintLayer.decalSizeAspectRatio = decalSizeAspectRatio;
            texturePaintLayer.IsMaskSelected = isMaskSelected;
            texturePaintLayer.wrapoffset = wrapOffset;

            // Clearing first means each TexturePaintProperty appended in the loop sits at index i,
            // where the next line fills it.
            texturePaintLayer.TexturePaintProperty.Clear();

            for (int i = 0; i < texturePaintProperty.Count; i++)
            {
                texturePaintLayer.TexturePaintProperty.Add(new TexturePaintProperty());
                texturePaintProperty[i].Deserialize(texturePaintLayer.TexturePaintProperty[i]);
            }

            for (int i = 0; i < bitmap.Count; i++)
            {
                texturePaintLayer.bitmap.Add(new TexturePaintBitmap());
                bitmap[i].Deserialize(texturePaintLayer.bitmap[i]);
            }

            texturePaintLayer.Properties.Refresh();
            texturePaintLayer.Bitmaps.Refresh();
        }

        #endregion
    }

    /// <summary>
    /// Data object for PushModifier; Deserialize passes pushSize, which stays 0.001 when the JSON
    /// has no pushSize field.
    /// </summary>
    [Serializable]
    public class DataStructurePushModifier : DataStructureOperatorModifier
    {
        [SerializeField] 
        public float pushSize = 0.001f;

        public override void Deserialize(UMXModifier modifier)
        {
            var push = modifier as PushModifier;
            Debug.Assert(push != null, "push != null");
            push.SetModifierData(pushSize);
        }
    }
}
