/*
 * Converts editing objects (texture paint data and its layers, mesh modifiers, rigging bone extra
 * data, UV pools, source meshes, transforms and Unity object references) into MessagePack-marked
 * structs and classes, and back again. Each pack's Serialize copies values out of a live object,
 * and its Deserialize writes them into a new or supplied object. Packs nest and delegate downward:
 * TexturePaintDataPack passes its lists to UMXDataPackArraySerializer, and each
 * TexturePaintLayerDataPack fills its properties and bitmaps, while SourceMeshDataPack chains into
 * mesh and rigging packs. Rigging extra data is stored polymorphically, with a concrete pack
 * chosen per bone data type and rebuilt from the pack's DataType on load. The Key numbers fix each
 * field's position in the encoded data, so changing or reusing one alters what existing data
 * decodes into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    #region BackUp

    /// <summary> MessagePack용 TexturePaintData 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public struct TexturePaintDataPack
    {
        /// <summary>
        /// materialIndex also acts as a null marker: -1 means no paint data was present, and
        /// Deserialize returns null when it sees that value.
        /// </summary>
        [Runtime.MessagePack.Key(0)]
        public int materialIndex;
        [Runtime.MessagePack.Key(1)]
        public UnityMaterialObjectLink paintDataMaterial;
        [Runtime.MessagePack.Key(2)]
        public int resolution;
        [Runtime.MessagePack.Key(3)]
        public int selectedChannelIndex;
        [Runtime.MessagePack.Key(4)]
        public TexturePaintChannelDataPack[] textureChannel;
        [Runtime.MessagePack.Key(5)]
        public TextureBakeDataPack[] textureBakeData;
        [Runtime.MessagePack.Key(6)]
        public TexturePaintOutputDataPack[] textureOutputData;
        [Runtime.MessagePack.Key(7)]
        public TexturePaintLayerDataPack[] textureLayerData;
        [Runtime.MessagePack.Key(8)]
        public int[] layerOrder;

        /// <summary>
        /// A null source sets only the -1 marker and returns, leaving every other field at whatever
        /// the pack already held.
        /// </summary>
        internal void Serialize(TexturePaintData texturePaintData)
        {
            if (texturePaintData == null)
            {
                materialIndex = -1;
                return;
            }

            this.materialIndex = texturePaintData.materialIndex;
            paintDataMaterial.Serialize(texturePaintData.m_Material);
            resolution = texturePaintData.Resolution;
            selectedChannelIndex = texturePaintData.SelectedChannelIndex;
            materialIndex = texturePaintData.materialIndex;
            // The order array is cloned so later edits to the live layer order do not change the
            // pack.
            layerOrder = (int[])texturePaintData.m_LayerOrder.Clone();
            textureBakeData = new TextureBakeDataPack[texturePaintData.m_BakeTexture.Count];
            textureOutputData = new TexturePaintOutputDataPack[texturePaintData.m_Output.Count];
            textureLayerData = new TexturePaintLayerDataPack[texturePaintData.m_Layer.Count];

            // Each runtime list is turned into an array of its pack type, one element per entry,
            // by UMXDataPackArraySerializer.
            textureChannel = UMXDataPackArraySerializer.Serializer<TexturePaintChannelDataPack, TexturePaintChannel>(texturePaintData.m_Channel);
            textureBakeData = UMXDataPackArraySerializer.Serializer<TextureBakeDataPack, TextureBakeData>(texturePaintData.m_BakeTexture);
            textureOutputData = UMXDataPackArraySerializer.Serializer<TexturePaintOutputDataPack, TexturePaintOutput>(texturePaintData.m_Output);
            textureLayerData = UMXDataPackArraySerializer.Serializer<TexturePaintLayerDataPack, TexturePaintLayer>(texturePaintData.m_Layer);
        }

        /// <summary>
        /// Produces a newly created TexturePaintData that the caller owns, or null when the pack
        /// carries the -1 marker.
        /// </summary>
        internal void Deserialize(out TexturePaintData texturePaintData)
        {
            if (materialIndex == -1)
            {
                texturePaintData = null;
                return;
            }

            // ScriptableObject-derived types are created through CreateInstance rather than a
            // constructor.
            texturePaintData = ScriptableObject.CreateInstance<TexturePaintData>();

            texturePaintData.materialIndex = materialIndex;
            texturePaintData.SetResolution(resolution);
            texturePaintData.SelectedChannelIndex = selectedChannelIndex;
            paintDataMaterial.Deserialize(out texturePaintData.m_Material);
            // The stored array is assigned as is, so the loaded object and the pack share the same
            // layerOrder array.
            texturePaintData.m_LayerOrder = layerOrder;

            // The four lists are filled into the lists already present on the new object, before
            // any sorting or refreshing.
            UMXDataPackArraySerializer.Deserializer<TexturePaintChannelDataPack, TexturePaintChannel>(textureChannel, texturePaintData.m_Channel);
            UMXDataPackArraySerializer.Deserializer<TexturePaintLayerDataPack, TexturePaintLayer>(textureLayerData, texturePaintData.m_Layer);
            UMXDataPackArraySerializer.Deserializer<TextureBakeDataPack, TextureBakeData>(textureBakeData, texturePaintData.m_BakeTexture);
            UMXDataPackArraySerializer.Deserializer<TexturePaintOutputDataPack, TexturePaintOutput>(textureOutputData, texturePaintData.m_Output);

            // A List copy is made so IndexOf can look up each layer id's position in the saved
            // order.
            var layerOrderSort = new List<int>(layerOrder);
            // The comparer subtracts a's position from b's, so layers end up in reverse of
            // layerOrder. For example, order [5, 2, 9] sorts the layers as 9, 2, 5. An id missing
            // from the order has position -1 and sorts after all listed ids.
            texturePaintData.m_Layer.Sort((a, b) => { return layerOrderSort.IndexOf(b.id) - layerOrderSort.IndexOf(a.id); });

            // Refresh runs only after the lists are filled and sorted, so it sees the final
            // content and order.
            texturePaintData.Channels.Refresh();
            texturePaintData.Layers.Refresh();

            // Parent links are rebuilt from each layer's group id: 0 attaches the layer to
            // RootLayer, and any other value attaches it to the layer GetLayer returns for that
            // id. This runs after the refresh above.
            foreach (var layer in texturePaintData.Layers)
            {
                var parent = layer.Group == 0 ? texturePaintData.RootLayer : texturePaintData.GetLayer(layer.Group);
                layer.Parent = parent;
            }
        }
    }

    /// <summary> MessagePack용 UMXModifier의 상속클래스 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public class MirrorModifierDataPack : UMXModifierDataPack
    {
        /// <summary>
        /// Each modifier pack in this code numbers its own keys from 4 upward.
        /// </summary>
        [Runtime.MessagePack.Key(4)]
        public MirrorAxis mirrorAxis;
        [Runtime.MessagePack.Key(5)]
        public bool flip;
        [Runtime.MessagePack.Key(6)]
        public int angle;
        [Runtime.MessagePack.Key(7)]
        public float distance;
        [Runtime.MessagePack.Key(8)]
        public bool displayOverlayInSourceMesh;
        [Runtime.MessagePack.Key(9)]
        public bool mirrorInit;
        [Runtime.MessagePack.Key(10)]
        public Vector3 mirrorPlaneInitCenter;
        [Runtime.MessagePack.Key(11)]
        public Vector3[] PlaneRect;
        /// <summary>
        /// The origin type is reduced to a bool that is true only for World. On load, false becomes
        /// LocalObject.
        /// </summary>
        [Runtime.MessagePack.Key(12)]
        public bool LockWorldOrigin;

        /// <summary>
        /// The base fields are written first. The source is then expected to be a MirrorModifier,
        /// since the cast uses as and is followed directly by member access.
        /// </summary>
        public override void Serialize(OperatorModifier operatorModifier)
        {
            base.Serialize(operatorModifier);
            var mirrorModifier = operatorModifier as MirrorModifier;

            // Values are read through the modifier's accessors, while Deserialize writes them
            // straight into properties.
            mirrorAxis = mirrorModifier.properties.mirrorAxis;
            flip = mirrorModifier.Flip;
            angle = mirrorModifier.Angle;
            distance = mirrorModifier.Distance;
            displayOverlayInSourceMesh = mirrorModifier.DisplayOverlayInSourceMesh;
            mirrorInit = mirrorModifier.mirrorInit;
            mirrorPlaneInitCenter = mirrorModifier.mirrorPlaneInitCenter;
            // PlaneRect goes through Vector3.Convert in both directions to switch between the
            // modifier's form and the stored Vector3 array.
            PlaneRect = Vector3.Convert(mirrorModifier.PlaneRect);
            LockWorldOrigin = mirrorModifier.MirrorOriginType == MirrorOriginType.World;
        }

        /// <summary>
        /// IgnoreMember keeps this out of the encoded data. The property only reports which
        /// modifier class the pack maps to.
        /// </summary>
        [Zenrovik.CyneZa.Runtime.MessagePack.IgnoreMember]
        public override Type ModifierType { get { return typeof(MirrorModifier); } }

        public override void Deserialize(OperatorModifier modifier)
        {
            base.Deserialize(modifier);
            var mirrorModifier = modifier as MirrorModifier;
            // This checks, where Unity assertions are enabled, that the target really is a
            // MirrorModifier before its fields are overwritten.
            UnityEngine.Debug.Assert(mirrorModifier);
            mirrorModifier.properties.mirrorAxis = mirrorAxis;
            mirrorModifier.properties.flip = flip;
            mirrorModifier.properties.angle = angle;
            mirrorModifier.properties.distance = distance;
            mirrorModifier.properties.displayOverlayInSourceMesh = displayOverlayInSourceMesh;
            mirrorModifier.mirrorInit = mirrorInit;
            mirrorModifier.mirrorPlaneInitCenter = mirrorPlaneInitCenter;
            mirrorModifier.PlaneRect = Vector3.Convert(PlaneRect);
            mirrorModifier.MirrorOriginType = LockWorldOrigin ? MirrorOriginType.World : MirrorOriginType.LocalObject;
        }
    }

    /// <summary> MessagePack용 UMXTRS 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public struct UMXTRSDataPack
    {
        [Runtime.MessagePack.Key(0)]
        public Vector3 position;
        [Runtime.MessagePack.Key(1)]
        public Quaternion rotation;
        [Runtime.MessagePack.Key(2)]
        public Vector3 scale;

        /// <summary>
        /// Copies position, rotation and scale one to one. Deserialize takes the target by ref, so
        /// the caller's variable receives the values even when UMXTRS is a value type.
        /// </summary>
        public void Serialize(UMXTRS umxTRSData)
        {
            position = umxTRSData.position;
            rotation = umxTRSData.rotation;
            scale = umxTRSData.scale;
        }

        public void Deserialize(ref UMXTRS umxTRSData)
        {
            umxTRSData.position = position;
            umxTRSData.rotation = rotation;
            umxTRSData.scale = scale;
        }
    }

    /// <summary> MessagePack용 RiggingAutoWeightDataPack 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public class RiggingAutoWeightDataPack : IRiggingBoneExtraDataPack
    {
        [Runtime.MessagePack.Key(0)]
        public bool IsExclude;

        /// <summary>
        /// DataType names the runtime class that RiggingExtraDataPack.Deserialize creates through
        /// Activator.CreateInstance, so that class needs a public parameterless constructor.
        /// </summary>
        [Zenrovik.CyneZa.Runtime.MessagePack.IgnoreMember]
        public Type DataType => typeof(AutoWeightBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            var boneWeight = boneExtraData as AutoWeightBoneExtraData;
            IsExclude = boneWeight.IsExclude;
        }

        /// <summary>
        /// The ref object is only updated, not replaced. The caller must pass an
        /// AutoWeightBoneExtraData, such as the one created from DataType.
        /// </summary>
        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var boneWeight = boneExtraData as AutoWeightBoneExtraData;
            boneWeight.IsExclude = IsExclude;
        }
    }

    /// <summary> MessagePack용 EdUVPool 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public struct EdUVPoolDataPack
    {
        /// <summary> 버텍스 인덱스 </summary>
        [Runtime.MessagePack.Key(0)]
        public int[] vertex;
        /// <summary>텍스쳐 좌표</summary>
        [Runtime.MessagePack.Key(1)]
        public Vector2[] uvs;

        /// <summary>
        /// The assert requires the alive count to equal the last array index, meaning the live
        /// entries fill indices 0 to count-1 with no gaps. For example, 3 alive entries with last
        /// index 3 copy slots 0, 1 and 2.
        /// </summary>
        public void Serialize(EdUVPool uvPool)
        {
            UnityEngine.Debug.Assert(uvPool.GetAliveElemCount() == uvPool.GetArrayLastIndex());
            int aliveCount = uvPool.GetAliveElemCount();
            vertex = new int[aliveCount];
            uvs = new Vector2[aliveCount];

            // vertex[i] and uvs[i] form a pair taken from the same pool slot, so the two arrays
            // stay parallel.
            for (int i = 0; i < aliveCount; ++i)
            {
                vertex[i] = uvPool.GetVertexID(i);
                uvs[i] = uvPool.GetUV(i);
            }
        }

        /// <summary>
        /// The pool is emptied and allocated for exactly vertex.Length entries. Each pair is then
        /// written back at its original index, which rebuilds the gap-free layout Serialize
        /// required.
        /// </summary>
        internal void Deserialize(EdUVPool uvPool)
        {
            UnityEngine.Debug.Assert(vertex.Length == uvs.Length);
            UnityEngine.Debug.Assert(vertex.Length == uvs.Length);

            int aliveCount = vertex.Length;
            uvPool.Empty();
            uvPool.AllocHeap(aliveCount, true);

            for (int i = 0; i < aliveCount; ++i)
            {
                uvPool.Deserialize(i, vertex[i], uvs[i]);
            }
        }
    }

    /// <summary> MessagePack용 SourceMesh 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public struct SourceMeshDataPack
    {
        [Runtime.MessagePack.Key(0)]
        public EdMeshDataPack edMesh;
        [Runtime.MessagePack.Key(1)]
        public string lastOperatedBuildVersion;
        [Runtime.MessagePack.Key(2)]
        public bool enableRiggingData;
        [Runtime.MessagePack.Key(3)]
        public RiggingDataPack riggingData;

        /// <summary>
        /// The build version is stored as its ToString text and restored with FromString on load.
        /// </summary>
        public void Serialize(SourceMesh sourceMesh)
        {
            edMesh.Serialize(sourceMesh.GetEdMesh());
            lastOperatedBuildVersion = sourceMesh.OperatedBuildVersion.ToString();
            enableRiggingData = sourceMesh.EnableRiggingData;
            riggingData.Serialize(sourceMesh.RiggingData);
        }

        /// <summary>
        /// The order is: mesh, version, rigging data, rigging transform initialisation, then
        /// loading or disabling rigging according to the flag. Rigging data is restored even when
        /// disabled, so it is kept for a later enable.
        /// </summary>
        internal void Deserialize(SourceMesh sourceMesh)
        {
            edMesh.Deserialize(sourceMesh.GetEdMesh());
            sourceMesh.OperatedBuildVersion.FromString(lastOperatedBuildVersion);
            riggingData.Deserialize(sourceMesh.RiggingData);
            sourceMesh.InitRiggingTrasnform();
            if (enableRiggingData)
                sourceMesh.LoadRiggingData();
            else
                sourceMesh.DisableRigging();
        }
    }

    /// <summary> MessagePack용 RiggingAavatarSkeletonExtraDataPack 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public class RiggingAavatarSkeletonExtraDataPack : IRiggingBoneExtraDataPack
    {
        [Runtime.MessagePack.Key(0)]
        public UMXTRSDataPack avatarSkeletonTRS;

        [Zenrovik.CyneZa.Runtime.MessagePack.IgnoreMember]
        public Type DataType => typeof(AvatarSkeletonExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            var avatarSkeletonExtraData = boneExtraData as AvatarSkeletonExtraData;
            // The TRS is passed by ref into the extra data's field, so it is written in place on
            // load.
            avatarSkeletonTRS.Serialize(avatarSkeletonExtraData.avatarSkeletonLocalTRS);
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var avatarSkeletonExtraData = boneExtraData as AvatarSkeletonExtraData;
            avatarSkeletonTRS.Deserialize(ref avatarSkeletonExtraData.avatarSkeletonLocalTRS);
        }
    }

    /// <summary> MessagePack용 UMXModifier의 상속클래스 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public class FFD2x2x2ModifierDataPack : UMXModifierDataPack
    {
        /// <summary>
        /// All FFD settings travel in one nested properties pack instead of separate keys.
        /// </summary>
        [Runtime.MessagePack.Key(4)]
        public FFDModifierPropertiesDataPack properties;

        public override void Serialize(OperatorModifier operatorModifier)
        {
            base.Serialize(operatorModifier);
            var ffd = operatorModifier as FFD2x2x2Modifier;
            properties.Serialize(ffd.properties);
        }

        [Zenrovik.CyneZa.Runtime.MessagePack.IgnoreMember]
        public override Type ModifierType { get { return typeof(FFD2x2x2Modifier); } }

        public override void Deserialize(OperatorModifier modifier)
        {
            base.Deserialize(modifier);
            var ffd = modifier as FFD2x2x2Modifier;

            UnityEngine.Debug.Assert(ffd);

            // properties is passed by ref so the nested pack writes directly into the modifier's
            // own field.
            properties.Deserialize(ref ffd.properties);
        }
    }
    /// <summary> MessagePack용 TexturePaintLayerDataPack 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public struct TexturePaintLayerDataPack : UMXDataPackSerializer<TexturePaintLayer>
    {
        /// <summary>
        /// Normal and Decal are obsolete aliases with the same values as Paint (0) and Sticker (3),
        /// so older names map to the same stored numbers. Fill is 1 and Group is 2.
        /// </summary>
        public enum Type
        {
            [System.Obsolete("대신 Paint 사용")]
            Normal = Paint,

            Paint = 0,
            Fill,
            Group,

            [System.Obsolete("대신 Sticker 사용")]
            Decal = Sticker,
            Sticker = 3,
        }

        /// <summary>
        /// id is what layerOrder and other layers' group values refer to, so it must be kept stable
        /// across saving and loading.
        /// </summary>
        [Runtime.MessagePack.Key(0)]
        public int id;
        [Runtime.MessagePack.Key(1)]
        public Type type;
        [Runtime.MessagePack.Key(2)]
        public BlendType blendType;
        [Runtime.MessagePack.Key(3)]
        public string name;
        [Runtime.MessagePack.Key(4)]
        public int opacity;
        [Runtime.MessagePack.Key(5)]
        public bool visible;
        [Runtime.MessagePack.Key(6)]
        public int group;
        [Runtime.MessagePack.Key(7)]
        public TexturePaintPropertyDataPack[] texturePaintProperty;
        [Runtime.MessagePack.Key(8)]
        public Vector2 tiling;
        [Runtime.MessagePack.Key(9)]
        public Vector2 offset;
        [Runtime.MessagePack.Key(10)]
        public Vector3 decalNormal;
        [Runtime.MessagePack.Key(11)]
        public Vector3 decalSize;
        [Runtime.MessagePack.Key(12)]
        public float decalrotation;
        [Runtime.MessagePack.Key(13)]
        public Vector3 decalPosition;
        [Runtime.MessagePack.Key(14)]
        public Vector3 cameraPosition;
        [Runtime.MessagePack.Key(15)]
        public float decalSizeAspectRatio;
        [Runtime.MessagePack.Key(16)]
        public bool isMaskSelected;
        [Runtime.MessagePack.Key(17)]
        public Vector2[] wrapOffset;
        [Runtime.MessagePack.Key(18)]
        public TexturePaintBitmapDataPack[] bitmap;

        void UMXDataPackSerializer<TexturePaintLayer>.Serialize(TexturePaintLayer texturePaintLayer)
        {
            this.id = texturePaintLayer.id;
            // Both enums are converted by member name, not by number. A runtime name with no match
            // here leaves the field at its default, 0, because the TryParse result is not checked.
            System.Enum.TryParse<Type>(texturePaintLayer.type.ToString(), out this.type);
            System.Enum.TryParse<BlendType>(texturePaintLayer.blendtype.ToString(), out this.blendType);
            this.name = texturePaintLayer.name;
            this.opacity = texturePaintLayer.opacity;
            this.visible = texturePaintLayer.visible;
            this.group = texturePaintLayer.Group;
            this.tiling = texturePaintLayer.tiling;
            this.offset = texturePaintLayer.offset;
            this.decalNormal = texturePaintLayer.decalnormal;
            this.decalSize = texturePaintLayer.decalsize;
            this.decalrotation = texturePaintLayer.decalrotation;
            this.decalPosition = texturePaintLayer.decalposition;
            this.cameraPosition = texturePaintLayer.cameraposition;
            this.decalSizeAspectRatio = texturePaintLayer.decalSizeAspectRatio;
            this.isMaskSelected = texturePaintLayer.IsMaskSelected;
            this.wrapOffset = Vector2.Convert(texturePaintLayer.wrapoffset);
            // Both arrays are sized from the runtime lists and then filled element by element
            // below.
            this.bitmap = new TexturePaintBitmapDataPack[texturePaintLayer.bitmap.Count];
            this.texturePaintProperty = new TexturePaintPropertyDataPack[texturePaintLayer.TexturePaintProperty.Count];

            for (int i = 0; i < texturePaintLayer.TexturePaintProperty.Count; ++i)
            {
                texturePaintProperty[i].Serialize(texturePaintLayer.TexturePaintProperty[i]);
            }

            for (int i = 0; i < texturePaintLayer.bitmap.Count; ++i)
            {
                bitmap[i].Serialize(texturePaintLayer.bitmap[i]);
            }
        }

        void UMXDataPackSerializer<TexturePaintLayer>.Deserialize(out TexturePaintLayer texturePaintLayer)
        {
            // Deserialize always builds a fresh layer and maps the enums back by name, just as
            // Serialize did in the other direction.
            texturePaintLayer = new TexturePaintLayer();
            texturePaintLayer.id = id;
            System.Enum.TryParse(type.ToString(), out texturePaintLayer.type);
            System.Enum.TryParse(blendType.ToString(), out texturePaintLayer.blendtype);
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
            texturePaintLayer.wrapoffset = Vector2.Convert(wrapOffset);

            // The property list is cleared so only entries from the pack remain.
            texturePaintLayer.TexturePaintProperty.Clear();

            for (int i = 0; i < texturePaintProperty.Length; ++i)
            {
                TexturePaintProperty property = new TexturePaintProperty();
                texturePaintProperty[i].Deserialize(property);

                // For Paint layers, the decoded property is replaced by the shared brush-value
                // property found for its channel. Only the channel of the stored entry is used for
                // them.
                if (texturePaintLayer.type == TexturePaintLayer.Type.Paint)
                {
                    property = TexturePaintProperty.Find(TexturePaintProperty.BrushValue, property.channel, false);
                }

                texturePaintLayer.TexturePaintProperty.Add(property);
            }

            // Each bitmap is appended empty and then filled in place by the pack at the same
            // index.
            for (int i = 0; i < bitmap.Length; ++i)
            {
                texturePaintLayer.bitmap.Add(new TexturePaintBitmap());
                bitmap[i].Deserialize(texturePaintLayer.bitmap[i]);
            }

            // Both wrappers are refreshed only after their underlying lists are complete.
            texturePaintLayer.Properties.Refresh();
            texturePaintLayer.Bitmaps.Refresh();
        }
    }
    /// <summary> MessagePack용 UMXModifier의 상속클래스 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public class BendModifierDataPack : UMXModifierDataPack
    {
        [Runtime.MessagePack.Key(4)]
        public float Angle;
        [Runtime.MessagePack.Key(5)]
        public float Direction;
        [Runtime.MessagePack.Key(6)]
        public BendModifier.EBendAxis BendAxis;
        [Runtime.MessagePack.Key(7)]
        public bool LimitEffect;
        [Runtime.MessagePack.Key(8)]
        public float UpperLimit;
        [Runtime.MessagePack.Key(9)]
        public float LowerLimit;
        [Runtime.MessagePack.Key(10)]
        public Vector3 Pivot;

        /// <summary>
        /// Reads the bend settings through the modifier's accessors. Deserialize writes the same
        /// values into its properties.
        /// </summary>
        public override void Serialize(OperatorModifier operatorModifier)
        {
            base.Serialize(operatorModifier);
            var bendModifier = operatorModifier as BendModifier;
            Angle = bendModifier.Angle;
            Direction = bendModifier.Direction;
            BendAxis = bendModifier.BendAxis;
            LimitEffect = bendModifier.LimitEffect;
            UpperLimit = bendModifier.UpperLimit;
            LowerLimit = bendModifier.LowerLimit;
            Pivot = bendModifier.Pivot;

        }

        [Zenrovik.CyneZa.Runtime.MessagePack.IgnoreMember]
        public override Type ModifierType { get { return typeof(BendModifier); } }

        public override void Deserialize(OperatorModifier modifier)
        {
            base.Deserialize(modifier);
            var bendModifier = modifier as BendModifier;

            // Checks, where assertions are enabled, that the target is a BendModifier before its
            // properties are set.
            UnityEngine.Debug.Assert(bendModifier);

            bendModifier.properties.Angle = Angle;
            bendModifier.properties.Direction = Direction;
            bendModifier.properties.BendAxis = BendAxis;
            bendModifier.properties.LimitEffect = LimitEffect;
            bendModifier.properties.UpperLimit = UpperLimit;
            bendModifier.properties.LowerLimit = LowerLimit;
            bendModifier.properties.Pivot = Pivot;
        }
    }

    /// <summary> MessagePack용 RiggingExtraDataCollection 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public struct RiggingExtraDataPack
    {
        /// <summary>
        /// Holds one pack per bone extra data entry, each of the concrete type matching its runtime
        /// data.
        /// </summary>
        [Runtime.MessagePack.Key(0)]
        public IRiggingBoneExtraDataPack[] collections;

        /// <summary>
        /// A null Collections list produces an empty array. Each entry's runtime type picks its
        /// pack class, and an entry matching no case leaves its slot null.
        /// </summary>
        public void Serialize(RiggingExtraDataCollection riggingEnvelopeData)
        {
            int count = (riggingEnvelopeData.Collections == null) ? 0 : riggingEnvelopeData.Collections.Count;

            collections = new IRiggingBoneExtraDataPack[count];
            for (int i = 0; i < collections.Length; i++)
            {
                var dataCollection = riggingEnvelopeData.Collections[i];

                switch (dataCollection)
                {
                    case EnvelopeBoneExtraData _:
                        {
                            var dataPack = new RiggingEnvelopeDataPack();
                            collections[i] = dataPack;
                            dataPack.Serialize(dataCollection as EnvelopeBoneExtraData);
                            break;
                        }

                    case AutoWeightBoneExtraData _:
                        {
                            var dataPack = new RiggingAutoWeightDataPack();
                            collections[i] = dataPack;
                            dataPack.Serialize(dataCollection as AutoWeightBoneExtraData);
                            break;
                        }
                    case IKBoneExtraData _:
                        {
                            var dataPack = new RiggingIKDataPack();
                            collections[i] = dataPack;
                            dataPack.Serialize(dataCollection as IKBoneExtraData);
                            break;
                        }
                    case PoseBoneExtraData _:
                        {
                            var dataPack = new RiggingPoseDataPack();
                            collections[i] = dataPack;
                            dataPack.Serialize(dataCollection as PoseBoneExtraData);
                            break;
                        }
                    case AvatarHumanBoneExtraData _:
                        {
                            var dataPack = new RiggingAavatarHumanBoneExtraDataPack();
                            collections[i] = dataPack;
                            dataPack.Serialize(dataCollection as AvatarHumanBoneExtraData);
                            break;
                        }
                    case AvatarSkeletonExtraData _:
                        {
                            var dataPack = new RiggingAavatarSkeletonExtraDataPack();
                            collections[i] = dataPack;
                            dataPack.Serialize(dataCollection as AvatarSkeletonExtraData);
                            break;
                        }
                }
            }
        }

        public void Deserialize(out RiggingExtraDataCollection riggingEnvelopeData)
        {
            riggingEnvelopeData = new RiggingExtraDataCollection();
            // When collections is null, the lifted comparison with null is false, so the loop does
            // not run and the result is an empty collection.
            for (int i = 0; i < collections?.Length; i++)
            {
                // Null slots, such as those left by unmatched types in Serialize, are logged and
                // skipped instead of stopping the load.
                if (collections[i] == null)
                {
                    UnityEngine.Debug.LogError($"RiggingExtraDataPack is crashed.");
                    continue;
                }

                // The runtime object is created from the pack's DataType, filled by that same
                // pack, then registered through SetExtraData.
                var extraData = Activator.CreateInstance(collections[i].DataType) as IRiggingBoneExtraData;
                collections[i].Deserialize(ref extraData);
                riggingEnvelopeData.SetExtraData(extraData);
            }
        }
    }

    /// <summary> MessagePack용 RiggingAavatarHumanBoneExtraDataPack 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public class RiggingAavatarHumanBoneExtraDataPack : IRiggingBoneExtraDataPack
    {
        [Runtime.MessagePack.Key(0)]
        public int avatarHumanBoneIndex;
        [Runtime.MessagePack.Key(1)]
        public Vector3 Min;
        [Runtime.MessagePack.Key(2)]
        public Vector3 Max;
        [Runtime.MessagePack.Key(3)]
        public Vector3 Center;
        [Runtime.MessagePack.Key(4)]
        public float AxisLength;
        [Runtime.MessagePack.Key(5)]
        public bool UseDefaultValues;

        [Zenrovik.CyneZa.Runtime.MessagePack.IgnoreMember]
        public Type DataType => typeof(AvatarHumanBoneExtraData);

        /// <summary>
        /// Expects an AvatarHumanBoneExtraData and copies its bone index, bounds, centre, axis
        /// length and default-values flag field by field.
        /// </summary>
        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            var avatarHumanData = boneExtraData as AvatarHumanBoneExtraData;
            avatarHumanBoneIndex = avatarHumanData.avatarHumanBoneIndex;

            Min = avatarHumanData.Min;
            Max = avatarHumanData.Max;
            Center = avatarHumanData.Center;
            AxisLength = avatarHumanData.AxisLength;
            UseDefaultValues = avatarHumanData.UseDefaultValues;
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var avatarHumanData = boneExtraData as AvatarHumanBoneExtraData;
            avatarHumanData.avatarHumanBoneIndex = avatarHumanBoneIndex;
            avatarHumanData.Min = Min;
            avatarHumanData.Max = Max;
            avatarHumanData.Center = Center;
            avatarHumanData.AxisLength = AxisLength;
            avatarHumanData.UseDefaultValues = UseDefaultValues;
        }
    }

    /// <summary> MessagePack용 UnityObjectLink 데이터 </summary>
    [Zenrovik.CyneZa.Runtime.MessagePack.MessagePackObject()]
    public struct UnityObjectLink
    {
        /// <summary>
        /// A Unity object is identified by up to three values (GUID, local file id and path). These
        /// are resolved through delegates in UnityObjectLinkDelegate.
        /// </summary>
        [Runtime.MessagePack.Key(0)]
        public string unityGUID;
        [Runtime.MessagePack.Key(1)]
        public long unityLocalFileID;
        [Runtime.MessagePack.Key(2)]
        public string unityPath;

        /// <summary>
        /// GetLinkDataFromObject must be assigned before this is called. A null object is stored
        /// with all three fields cleared.
        /// </summary>
        public void Serialize(UnityEngine.Object unityObject)
        {
            UnityEngine.Debug.Assert(UnityObjectLinkDelegate.GetLinkDataFromObject != null);

            if (unityObject != null)
                UnityObjectLinkDelegate.GetLinkDataFromObject(unityObject, out unityGUID, out unityLocalFileID, out unityPath);
            else
            {
                unityGUID = string.Empty;
                unityLocalFileID = default;
                unityPath = string.Empty;
            }
        }

        public void Deserialize(out UnityEngine.Object unityObject)
        {
            UnityEngine.Debug.Assert(UnityObjectLinkDelegate.GetObjectFromLinkData != null);

            // The lookup runs if any one of the three fields is set. A link with all three fields
            // empty or default reads back as null without calling the delegate.
            if (!string.IsNullOrEmpty(unityGUID) || unityLocalFileID != default || !string.IsNullOrEmpty(unityPath))
            {
                var output = UnityObjectLinkDelegate.GetObjectFromLinkData(unityGUID, unityLocalFileID, unityPath);
                unityObject = output;
            }
            else
            {
                unityObject = null;
            }
        }

        /// <summary>
        /// This typed overload resolves the link as a plain Object first, then casts it with as, so
        /// an object of another type comes back as null.
        /// </summary>
        public void Deserialize<T>(out T unityObject) where T : UnityEngine.Object
        {
            Deserialize(out UnityEngine.Object output);
            unityObject = output as T;
        }
    }

    #endregion
}
