/*
 * Converts mesh-editing, modifier, rigging and texture-paint data between stored forms and live
 * runtime objects. The OldDataPack types are Unity-serialized field holders. Their Deserialize
 * methods copy stored values into an existing runtime object, and some arrays are handed over by
 * reference rather than copied. The DataPackV1 types carry MessagePack integer keys and work in
 * both directions. Serialize reads a live pool, modifier or rigging object into flat parallel
 * arrays or plain fields. Deserialize empties and reallocates pools before writing each slot back
 * by index, and the modifier packs call their base class before handling their own fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime
{
    namespace OldDataPack
    {
        /// <summary>
        /// Loads legacy rigging data into a RiggingData. FormerlySerializedAs lets Unity read
        /// values saved under the older field names. Renaming a field again needs another such
        /// attribute, or existing assets load that field as empty.
        /// </summary>
        [System.Serializable]
        public class DataStructureRiggingData
        {
            [SerializeField]
            [UnityEngine.Serialization.FormerlySerializedAs("bindAllPosesTRS")]
            public DataStructureUMXTRS[] AllBonesPoseTRS;

            [SerializeField]
            [UnityEngine.Serialization.FormerlySerializedAs("bindAllTransform")]
            Transform[] allBonesTransform;

            [SerializeField]
            [UnityEngine.Serialization.FormerlySerializedAs("riggingEnvelopes")]
            DataStructureRiggingEnvelopeData[] allRiggingEnvelopes;
                          
            [SerializeField]
            [UnityEngine.Serialization.FormerlySerializedAs("bindAllPosesNames")]
            public DataStructurePathData[] allBonesPoseName;

            public RiggingAllTransformPathData AllTransformNames;

            [SerializeField]
            public DataStructurePathData rootBoneName;

            [SerializeField]
            [UnityEngine.Serialization.FormerlySerializedAs("bindPoses")]
            public Matrix4x4[] bindBonesPose;

            [SerializeField]
            [UnityEngine.Serialization.FormerlySerializedAs("boneNames")]
            public DataStructurePathData[] bindBonesName;

            /// <summary>
            /// Fills riggingData in a fixed order: root names, bind bone names, pose transforms and
            /// names, then the derived transform setup. A null pose or name array becomes a
            /// zero-length array on the target, and its copy loop runs zero times.
            /// </summary>
            public void Deserialize(RiggingData riggingData)
            {
                // Both root-name slots receive the same pathNames array reference, so a change
                // made through one slot is visible through the other.
                rootBoneName.Deserialize(ref riggingData.rootBoneName);
                rootBoneName.Deserialize(ref riggingData.AllTransformNames.rootBoneName);
                // When bindBonesName is null, the target's existing bindBonesName is left as it
                // was rather than cleared.
                if (bindBonesName != null)
                {
                    riggingData.bindBonesName = new PathData[bindBonesName.Length];
                    for (int i = 0; i < bindBonesName.Length; ++i)
                        bindBonesName[i].Deserialize(ref riggingData.bindBonesName[i]);
                }
                riggingData.AllBonesPoseTRS = new UMXTRS[AllBonesPoseTRS?.Length ?? 0];
                riggingData.AllTransformNames.allBonesPoseName = new PathData[allBonesPoseName?.Length ?? 0];

                // InitExtraData is called before the TRS loop with the pose count, or 0 when
                // AllBonesPoseTRS is null. For example, 3 stored poses pass 3 here, and the loop
                // then fills slots 0 to 2.
                riggingData.InitExtraData(AllBonesPoseTRS?.Length ?? 0);

                for (int i = 0; i < (AllBonesPoseTRS?.Length ?? 0); ++i)
                    AllBonesPoseTRS[i].Deserialize(ref riggingData.AllBonesPoseTRS[i]);
                for (int i = 0; i < (allBonesPoseName?.Length ?? 0); ++i)
                    allBonesPoseName[i].Deserialize(ref riggingData.AllTransformNames.allBonesPoseName[i]);

                // Runs last, after both name arrays on the target have been written. Moving it
                // earlier would run it before the loaded names are in place.
                riggingData.InitTransformsFromBoneNames();
            }
        }

        [System.Serializable]
        public class DataStructureUMXModifierCollection
        {
            [SerializeReference]
            List<int> modifierList = new List<int>();
            [SerializeField]
            public int currentIndex = -1;
        }

        [System.Serializable]
        public class DataStructureRiggingAllTransformPathData
        {
            [SerializeField]
            public PathData[] allBonesPoseName;
            [SerializeField]
            public PathData rootBoneName;
        }

        [System.Serializable]
        public class DataStructureEdBuildVersion
        {
            public string ModifierGUID;
            public int PosVersion;
            public int ColorVersion;
            public int UVVersion;
            public int NormalVersion;
            public int IndexVersion;
            public int BoneWeightVersion;

            /// <summary>
            /// Copies the GUID and version counters one field at a time into destVersion. It is
            /// passed by ref so the writes reach the caller's variable even when EdBuildVersion is
            /// a value type.
            /// </summary>
            public void Deserialize(ref EdBuildVersion destVersion)
            {
                destVersion.ModifierGUID = ModifierGUID;
                destVersion.PosVersion = PosVersion;
                destVersion.ColorVersion = ColorVersion;
                destVersion.UVVersion = UVVersion;
                destVersion.IndexVersion = IndexVersion;
                destVersion.BoneWeightVersion = BoneWeightVersion;
                
            }
        }

        public class DataStructureFFDModifier : DataStructureOperatorModifier
        {
            [System.Serializable]
            public struct Properties
            {
                public Vector3[] Points;
                public Vector3 BoundMin, BoundMax;
            }

            [Serializable]
            public struct DataStructureFFDCageMesh
            {
                public struct InstanceIDCage
                {
                    public int instanceID;
                }

                public InstanceIDCage ffdModifier;
                public InstanceIDCage mesh;
            }
            [SerializeField]
            public Properties properties;

            [SerializeField]
            public DataStructureFFDCageMesh cageMesh;

            /// <summary>
            /// The as-cast yields null for any other modifier type. Debug.Assert flags that case,
            /// and without it the property writes below would throw.
            /// </summary>
            public override void Deserialize(UMXModifier modifier)
            {
                FFDModifier ffdModifier = modifier as FFDModifier;
                Debug.Assert(ffdModifier);

                // Points is assigned by reference, so afterward the modifier and this holder share
                // one array; the two bounds are value copies.
                ffdModifier.properties.Points = properties.Points;
                ffdModifier.properties.BoundMax = properties.BoundMax;
                ffdModifier.properties.BoundMin = properties.BoundMin;
            }
        }

        /// <summary>
        /// Holds a path as an array of names. Deserialize hands over the same array reference, not
        /// a copy.
        /// </summary>
        [System.Serializable]
        public struct DataStructurePathData
        {
            [SerializeField] public string[] pathNames;

            public void Deserialize(ref PathData source)
            {
                source.pathNames = pathNames;
            }
        }

        [System.Serializable]
        public class DataStructureMirrorModifier : DataStructureOperatorModifier
        {
            [Serializable]
            public struct Properties
            {
                public MirrorAxis mirrorAxis;
                public bool flip;
                public int angle;
                public float distance;
                public bool displayOverlayInSourceMesh;
            }

            [SerializeField]
            public bool mirrorInit;
            [SerializeField]
            public Vector3 mirrorPlaneInitCenter = Vector3.zero;
            /// <summary>
            /// Starts as four zero vectors. Deserialize assigns this array itself to the modifier,
            /// so the two share it.
            /// </summary>
            [SerializeField]
            public Vector3[] PlaneRect = new Vector3[4];

            public Properties properties;

            /// <summary>
            /// Copies the init flag, plane centre and rectangle, then each mirror property one by
            /// one. A modifier of another type makes the cast null and the first write throw.
            /// </summary>
            public override void Deserialize(UMXModifier modifier)
            {
                MirrorModifier mirrorModifier = modifier as MirrorModifier;
                Debug.Assert(mirrorModifier);
                mirrorModifier.mirrorInit = mirrorInit;
                mirrorModifier.mirrorPlaneInitCenter = mirrorPlaneInitCenter;
                mirrorModifier.PlaneRect = PlaneRect;
                mirrorModifier.properties.mirrorAxis = properties.mirrorAxis;
                mirrorModifier.properties.flip = properties.flip;
                mirrorModifier.properties.angle = properties.angle;
                mirrorModifier.properties.distance = properties.distance;
                mirrorModifier.properties.displayOverlayInSourceMesh = properties.displayOverlayInSourceMesh;                
            }
        }

        [System.Serializable]
        public class DataStructureShellModifier : DataStructureOperatorModifier
        {
            /// <summary>
            /// These initializers only apply to newly created holders. Unity overwrites them with
            /// the stored values when an asset is loaded.
            /// </summary>
            [SerializeField]
            public float innerAmount = 0.001f;
            [SerializeField]
            public float outerAmount = 0.001f;
            [SerializeField]
            public int segments = 1;
            [SerializeField]
            public bool previewOverlay = false;
            
            public override void Deserialize(UMXModifier modifier)
            {
                ShellModifier shellModifier = modifier as ShellModifier;
                Debug.Assert(shellModifier);
                shellModifier.innerAmount = innerAmount;
                shellModifier.outerAmount = outerAmount;
                shellModifier.segments = segments;
                shellModifier.previewOverlay = previewOverlay;
            }
        }

        [System.Serializable]
        public class DataStructureFFDCageMesh
        {
            [SerializeField]
            public EdMesh mesh;
            [SerializeField]
            public FFDModifier ffdModifier;
        }

        /// <summary>
        /// Defaults to active, white, value 1 and no fill texture when a holder is created rather
        /// than loaded.
        /// </summary>
        [System.Serializable]
        public class DataStructureTexturePaintProperty
        {
            public bool active = true;
            public string channel;
            public UnityEngine.Color color = UnityEngine.Color.white;
            public float value = 1;
            public UnityEngine.Texture filltexture = null;
            /// <summary>
            /// Passes all five stored values to the target's own Deserialize in a single call
            /// instead of setting fields here.
            /// </summary>
            internal void Deserialize(TexturePaintProperty texturePaintPorperty)
            {
                texturePaintPorperty.Deserialize(channel, active, color, value, filltexture);
            }
        }

        [System.Serializable]
        public class DataStructureSubdivideModifier : DataStructureOperatorModifier
        {
            [SerializeField]
            public int Level;
            [SerializeField]
            public UMX3rdParty.OpenSubdiv.OpenSubdiv.VtxBoundaryInterpolation interpolation = UMX3rdParty.OpenSubdiv.OpenSubdiv.VtxBoundaryInterpolation.EdgeOnly;
            [SerializeField]
            public UMX3rdParty.OpenSubdiv.OpenSubdiv.FVarLinearInterpolation fVarLinearInterpolation;
            [SerializeField]
            public bool autoSmoothingGroup = true;

            /// <summary>
            /// All four subdivision settings go to the modifier in one SetModifierData call rather
            /// than as separate field writes.
            /// </summary>
            public override void Deserialize(UMXModifier modifier)
            {
                SubdivideModifier subdivideModifier = modifier as SubdivideModifier;
                Debug.Assert(subdivideModifier);
                subdivideModifier.SetModifierData(Level, interpolation, fVarLinearInterpolation, autoSmoothingGroup);
            }
        }

        [System.Serializable]
        public class DataStructureBendModifier : DataStructureOperatorModifier
        {
            public enum EBendAxis
            {
                X, Y, Z
            }

            [Serializable]
            public struct Properties
            {
                public float Angle;
                public float Direction;
                public EBendAxis BendAxis;
                public bool LimitEffect;
                public float UpperLimit, LowerLimit;
                public Vector3 Pivot;
            }

            public Properties properties;

            public override void Deserialize(UMXModifier modifier)
            {
                BendModifier bendModifier = modifier as BendModifier;
                Debug.Assert(bendModifier);
                bendModifier.properties.Angle = properties.Angle;
                bendModifier.properties.Direction = properties.Direction;
                // The axis is converted by numeric value, not by name. X, Y and Z are 0, 1 and 2
                // here, so Y (1) becomes whichever BendModifier.EBendAxis member has value 1.
                // Reordering either enum changes this mapping.
                bendModifier.properties.BendAxis = (BendModifier.EBendAxis)properties.BendAxis;
                bendModifier.properties.LimitEffect = properties.LimitEffect;
                bendModifier.properties.UpperLimit = properties.UpperLimit;
                bendModifier.properties.LowerLimit = properties.LowerLimit;
                bendModifier.properties.Pivot = properties.Pivot;
            }
        }

        [System.Serializable]
        public class DataStructureTextureBakeData
        {
            public string name = "";
            public ChannelFormat channelFormat = ChannelFormat.RGB8;
            public byte[] bitmap_image = new byte[0];
            internal void Deserialize(TextureBakeData textureBakeData)
            {
                textureBakeData.name = name;
                // Converts channelFormat by member name: ToString gives the name and TryParse
                // looks it up on the target field's enum. The bool result is ignored, so a name
                // the target lacks leaves the field at its zero default. An undefined value prints
                // as a number, which TryParse also accepts.
                Enum.TryParse(channelFormat.ToString(), out textureBakeData.channelFormat);
                textureBakeData.bitmap_image = bitmap_image;
            }
        }
        [System.Serializable]
        public class DataStructureTexturePaintBitmap
        {
            public string channel = "";
            public byte[] bitmap_image = new byte[0];
            /// <summary>
            /// The bitmap bytes are shared by reference with the target, not duplicated.
            /// </summary>
            internal void Deserialize(TexturePaintBitmap textureBakeData)
            {
                textureBakeData.channel = channel;
                textureBakeData.bitmap_image = bitmap_image;
            }
        }

        [System.Serializable]
        public class DataStructureTexturePaintOutput
        {
            public string shaderval;
            public Texture output;
            internal void Deserialize(TexturePaintOutput texturePaintOutputData)
            {
                texturePaintOutputData.shaderval = shaderval;
                texturePaintOutputData.output = output;
            }
        }

        /// <summary>
        /// ScriptableObject holding a whole paint setup. Deserialize rebuilds runtime layers,
        /// channels, bake textures and outputs from it, in list order.
        /// </summary>
        [System.Serializable]
        public class DataStructureTexturePaintData : ScriptableObject
        {
            public int materialIndex;
            public Material m_Material;					
            public int resolution;
            public int selectedChannel;
            public List<DataStructureTexturePaintChannel> m_Channel;
            public List<DataStructureTextureBakeData> m_BakeTexture;
            public List<DataStructureTexturePaintOutput> m_Output;
            public List<DataStructureTexturePaintLayer> m_Layer;			
            public int[] m_LayerOrder;

            internal void Deserialize(TexturePaintData loadPaintData)
            {
                // InitData runs before any list is appended to. The loops below call Add on
                // loadPaintData's lists, so those lists must exist by then, and any entries
                // already in them stay ahead of the loaded ones.
                loadPaintData.InitData(resolution, selectedChannel);

                loadPaintData.materialIndex = materialIndex;
                loadPaintData.m_Material = m_Material;                
                // m_LayerOrder is shared by reference with the target, not copied.
                loadPaintData.m_LayerOrder = m_LayerOrder;
                // Each of the four source lists is read through .Count, so a null m_Layer,
                // m_Channel, m_BakeTexture or m_Output throws at its loop.
                for (int i = 0; i < m_Layer.Count; ++i)
                {
                    var layer = new TexturePaintLayer();
                    this.m_Layer[i].Deserialize(layer);
                    loadPaintData.m_Layer.Add(layer);
                }
                for (int i = 0; i < m_Channel.Count; i++)
                {
                    TexturePaintChannel channel;                    
                    // Channels are produced through an out parameter, so the channel holder
                    // creates each runtime channel itself.
                    m_Channel[i].Deserialize(out channel);
                    loadPaintData.m_Channel.Add(channel);
                }
                for (int i = 0; i < m_BakeTexture.Count; i++)
                {
                    var bakedata = new TextureBakeData();
                    this.m_BakeTexture[i].Deserialize(bakedata);
                    loadPaintData.m_BakeTexture.Add(bakedata);
                }
                for (int i = 0; i < m_Output.Count; i++)
                {
                    var paintoutput = new TexturePaintOutput();
                    this.m_Output[i].Deserialize(paintoutput);
                    loadPaintData.m_Output.Add(paintoutput);
                }                
                // Both refreshes run only after every list has been filled, so they work on the
                // complete loaded set.
                loadPaintData.Channels.Refresh();                
                loadPaintData.Layers.Refresh();
            }
        }
    }


    namespace DataPackV1
    {
        /// <summary>
        /// With MessagePack integer keys, each Key number fixes a value's position in the packed
        /// data. Changing or reusing a key stops existing packs from reading back into the same
        /// fields.
        /// </summary>
        [MessagePackObject(false)]
        public struct TexturePaintChannelDataPack : UMXDataPackSerializer<TexturePaintChannel>
        {
            public enum PixelFormat
            {
                RGB24,
                RGBA32,
                R8,
            }

            [Key(0)]
            public string name;
            [Key(1)]
            public ChannelFormat channelFormat;
            [Key(2)]
            public string shaderval;
            [Key(3)]
            public ChannelMask channelmask;
            [Key(4)]
            public Color32 backgroundColor;
            /// <summary>
            /// Explicit interface implementation, reachable only through
            /// UMXDataPackSerializer&lt;TexturePaintChannel&gt;. Calling it through the interface
            /// on this struct works on a boxed copy, so the filled fields live in that box, not in
            /// the original variable.
            /// </summary>
            void UMXDataPackSerializer<TexturePaintChannel>.Serialize(TexturePaintChannel texturePaintChannel)
            {
                name = texturePaintChannel.name;
                // Both enums are converted by member name through ToString and TryParse. The bool
                // result is ignored, so a name missing from the pack's enum leaves the field at
                // its zero default.
                Enum.TryParse(texturePaintChannel.channelFormat.ToString(), out channelFormat);
                shaderval = texturePaintChannel.shaderval;
                Enum.TryParse(texturePaintChannel.channelmask.ToString(), out channelmask);
                backgroundColor = texturePaintChannel.BackgroundColor;                
            }
            void UMXDataPackSerializer<TexturePaintChannel>.Deserialize(out TexturePaintChannel texturePaintChannel)
            {                
                // Names are resolved against the Runtime enums. A name not found there leaves the
                // local at its default value, and the channel is still built with it.
                Enum.TryParse(this.channelFormat.ToString(), out Zenrovik.CyneZa.Runtime. ChannelFormat tex_channelFormat);
                Enum.TryParse(this.channelmask.ToString(), out Zenrovik.CyneZa.Runtime.ChannelMask tex_channelmask);
                texturePaintChannel = new TexturePaintChannel()
                {
                    name = this.name,
                    channelFormat = tex_channelFormat,
                    shaderval = this.shaderval,
                    channelmask = tex_channelmask,
                    BackgroundColor = this.backgroundColor,                    
                };
            }
        }

        /// <summary>
        /// Stores an edge pool as parallel arrays, where index i in every array describes the edge
        /// held in slot i.
        /// </summary>
        [MessagePackObject(false)]
        public struct EdEdgePoolDataPack
        {
            [Key(0)] public int[] v0;
            [Key(1)] public int[] v1;
            [Key(2)] public int[] loop;
            [Key(3)] public int[] v0DLPrevEdge;
            [Key(4)] public int[] v0DLNextEdge;
            [Key(5)] public int[] v1DLPrevEdge;
            [Key(6)] public int[] v1DLNextEdge;
            [Key(7)] public EEdRenderableFlag[] renderableFlags;

            public void Serialize(EdEdgePool edgePool)
            {
                // The loop reads slots 0 to count-1 only, where count is the alive count. The
                // assert requires that count to equal GetArrayLastIndex, so any slot at or beyond
                // count is not stored silently.
                Debug.Assert(edgePool.GetAliveElemCount() == edgePool.GetArrayLastIndex());
                int count = edgePool.GetAliveElemCount();
                v0 = new int[count];
                v1 = new int[count];
                loop = new int[count];
                v0DLPrevEdge = new int[count];
                v0DLNextEdge = new int[count];
                v1DLPrevEdge = new int[count];
                v1DLNextEdge = new int[count];
                renderableFlags = new EEdRenderableFlag[count];

                for (int i = 0; i < count; ++i)
                {
                    v0[i] = edgePool.GetV0ID(i);
                    v1[i] = edgePool.GetV1ID(i);
                    loop[i] = edgePool.GetLoopID(i);
                    v0DLPrevEdge[i] = edgePool.GetV0DLPrevEdgeID(i);
                    v0DLNextEdge[i] = edgePool.GetV0DLNextEdgeID(i);
                    v1DLPrevEdge[i] = edgePool.GetV1DLPrevEdgeID(i);
                    v1DLNextEdge[i] = edgePool.GetV1DLNextEdgeID(i);
                    // Flags are not read from the pool; every edge is written with None.
                    renderableFlags[i] = EEdRenderableFlag.None;
                }
            }

            /// <summary>
            /// Rebuilds the pool so that slot i holds exactly the values stored at index i of each
            /// array.
            /// </summary>
            internal void Deserialize(EdEdgePool edgePool)
            {
                // The asserts check that the seven int arrays agree in length. renderableFlags is
                // not checked but is indexed up to count as well, so it must be at least as long
                // as v0.
                Debug.Assert(v0.Length == v1.Length);
                Debug.Assert(v0.Length == loop.Length);
                Debug.Assert(v0.Length == v0DLPrevEdge.Length);
                Debug.Assert(v0.Length == v0DLNextEdge.Length);
                Debug.Assert(v0.Length == v1DLPrevEdge.Length);
                Debug.Assert(v0.Length == v1DLNextEdge.Length);

                int count = v0.Length;
                // Empty runs before AllocHeap, so the pool starts with nothing and is then
                // allocated for count elements before the per-slot writes.
                edgePool.Empty();
                edgePool.AllocHeap(count, true);

                for (int i = 0; i < count; ++i)
                {
                    edgePool.Deserialize(i, v0[i], v1[i], loop[i],
                        v0DLPrevEdge[i], v0DLNextEdge[i], v1DLPrevEdge[i], v1DLNextEdge[i],
                        renderableFlags[i]);
                }
            }
        }

        /// <summary>
        /// Stores custom normals as two parallel arrays: loopIDs[i] and customNormals[i] together
        /// describe entry i of the pool.
        /// </summary>
        [MessagePackObject(false)]
        public class EdCustomNormalPoolDataPack : EdExtraPoolDataPack
        {
            [Key(0)]
            public int[] loopIDs;
            [Key(1)]
            public Quaternion[] customNormals;

            /// <summary>
            /// Names the pool class this pack belongs to. The as-casts in Serialize and Deserialize
            /// assume a pool of that type.
            /// </summary>
            public override Type GetPoolType()
            {
                return typeof(EdCustomNormalPool);
            }

            public override void Serialize(EdExtraPool pool)
            {
                // The assert reads the base pool before the cast. If pool is another EdExtraPool
                // type, the cast gives null and the array reads below throw.
                Debug.Assert(pool.GetAliveElemCount() == pool.GetArrayLastIndex());
                EdCustomNormalPool customNomralPool = pool as EdCustomNormalPool;
                int count = customNomralPool.GetAliveElemCount();

                loopIDs = new int[count];
                customNormals = new Quaternion[count];

                for (int i = 0; i < count; ++i)
                {
                    loopIDs[i] = customNomralPool.CustomNormals[i].loopID;
                    customNormals[i] = customNomralPool.CustomNormals[i].customNormal;
                }
            }

            /// <summary>
            /// Empties the pool, allocates count entries, then writes each pair into slot i. A pack
            /// with zero entries leaves the pool empty.
            /// </summary>
            public override void Deserialize(EdExtraPool pool)
            {
                EdCustomNormalPool customNomralPool = pool as EdCustomNormalPool;
                Debug.Assert(loopIDs.Length == customNormals.Length);
                int count = loopIDs.Length;

                customNomralPool.Empty();
                customNomralPool.AllocHeap(count, true);
                for (int i = 0; i < count; ++i)
                {
                    customNomralPool.Deserialize(i, loopIDs[i], customNormals[i]);
                }
            }
        }

        /// <summary>
        /// Stores face colors as two parallel arrays: faceIDs[i] and faceColors[i] together
        /// describe entry i of the pool.
        /// </summary>
        [MessagePackObject(false)]
        public class EdFaceColorPoolDataPack : EdExtraPoolDataPack
        {
            [Key(0)]
            public int[] faceIDs;
            [Key(1)]
            public Color32[] faceColors;

            public override Type GetPoolType()
            {
                return typeof(EdFaceColorPool);
            }

            public override void Serialize(EdExtraPool pool)
            {
                // Only slots 0 to the alive count minus one are read. The assert ties that count
                // to GetArrayLastIndex, and a pool of another type makes the cast null.
                Debug.Assert(pool.GetAliveElemCount() == pool.GetArrayLastIndex());
                EdFaceColorPool faceColorPool = pool as EdFaceColorPool;
                int count = faceColorPool.GetAliveElemCount();

                faceIDs = new int[count];
                faceColors = new Color32[count];

                for (int i = 0; i < count; ++i)
                {
                    faceIDs[i] = faceColorPool.FaceColors[i].faceID;
                    faceColors[i] = faceColorPool.FaceColors[i].color32;
                }
            }

            /// <summary>
            /// Same sequence as the custom-normal pack: empty, allocate count entries, then write
            /// pair i into slot i.
            /// </summary>
            public override void Deserialize(EdExtraPool pool)
            {
                EdFaceColorPool faceColorPool = pool as EdFaceColorPool;
                Debug.Assert(faceIDs.Length == faceColors.Length);
                int count = faceIDs.Length;

                faceColorPool.Empty();
                faceColorPool.AllocHeap(count, true);
                for (int i = 0; i < count; ++i)
                {
                    faceColorPool.Deserialize(i, faceIDs[i], faceColors[i]);
                }
            }
        }

        [MessagePackObject(false)]
        public struct FFDModifierPropertiesDataPack
        {
            [Key(0)]
            public Vector3[] Points;
            [Key(1)]
            public Vector3 BoundMin;
            [Key(2)]
            public Vector3 BoundMax;

            /// <summary>
            /// Points converts through Vector3.Convert in both directions, while the two bounds are
            /// assigned directly.
            /// </summary>
            public void Serialize(FFDModifier.Properties properties)
            {
                Points = Vector3.Convert(properties.Points);
                BoundMin = properties.BoundMin;
                BoundMax = properties.BoundMax;
            }

            /// <summary>
            /// Takes properties by ref, so the writes land in the caller's storage even when
            /// Properties is a value type.
            /// </summary>
            public void Deserialize(ref FFDModifier.Properties properties)
            {
                properties.Points = Vector3.Convert(Points);
                properties.BoundMin = BoundMin;
                properties.BoundMax = BoundMax;
            }
        }

        /// <summary>
        /// Stores a vertex pool. Edge IDs, flags and positions follow the alive count. Colors and
        /// bone weights are sized by the pool's own arrays, which may have other lengths or be
        /// empty.
        /// </summary>
        [MessagePackObject(false)]
        public struct EdVertexPoolDataPack
        {
            [Key(0)] public int[] edge;
            [Key(1)] public EEdRenderableFlag[] renderableFlags;
            [Key(2)] public Vector3[] positions;
            [Key(3)] public Color32[] colors;
            [Key(4)] public BoneWeightDataPack[] boneWeights;
            [Key(5)] public EActivateBuffer activateBuffer;

            public void Serialize(EdVertexPool vertexPool)
            {
                // The assert requires the alive count to equal GetArrayLastIndex; only slots 0 to
                // that count minus one are read for edges and flags.
                Debug.Assert(vertexPool.GetAliveElemCount() == vertexPool.GetArrayLastIndex());

                int count = vertexPool.GetAliveElemCount();
                edge = new int[count];
                renderableFlags = new EEdRenderableFlag[count];
                positions = new Vector3[count];
                activateBuffer = vertexPool.ActivateBuffer;

                for (int i = 0; i < count; ++i)
                {
                    edge[i] = vertexPool.GetEdgeID(i);
                    renderableFlags[i] = vertexPool.GetRenderableFlags(i);
                }

                positions = Vector3.Convert(vertexPool.Positions);

                // A null Colors or BoneWeights array is stored as an empty array, so Deserialize
                // later finds zero entries rather than null.
                int colorCount = vertexPool.Colors?.Length ?? 0;
                int boneWeightCount = vertexPool.BoneWeights?.Length ?? 0;

                colors = new Color32[colorCount];
                for (int i = 0; i < colorCount; ++i)
                {
                    colors[i] = vertexPool.GetColor(i);
                }

                boneWeights = new BoneWeightDataPack[boneWeightCount];
                for (int i = 0; i < boneWeightCount; ++i)
                {
                    boneWeights[i].Serialize(vertexPool.GetBoneWeight(i));
                }
                activateBuffer = vertexPool.ActivateBuffer;
            }

            /// <summary>
            /// SetActiveBuffer runs after Empty and before AllocHeap. Colors and bone weights are
            /// written back only when the pool has a matching non-empty array after allocation.
            /// When it does not, the packed values for that array are not applied.
            /// </summary>
            internal void Deserialize(EdVertexPool vertexPool)
            {
                Debug.Assert(edge.Length == renderableFlags.Length);
                Debug.Assert(edge.Length == positions.Length);

                // count comes from positions, and the asserts tie edge and renderableFlags to that
                // length.
                int count = positions.Length;

                vertexPool.Empty();
                vertexPool.SetActiveBuffer(activateBuffer);
                vertexPool.AllocHeap(count, true);

                for (int i = 0; i < count; ++i)
                {
                    vertexPool.Deserialize(i, edge[i], renderableFlags[i]);
                }

                // Copies positions.Length converted positions into the pool's own array, which
                // must hold at least that many elements.
                Array.Copy(Vector3.Convert(positions), vertexPool.Positions, positions.Length);
                // The lifted comparison is false when BoneWeights is null, because a null length
                // compared with 0 is false. The loop then runs over the pack's length, so the pool
                // array must hold at least boneWeights.Length entries; the same holds for colors
                // below.
                if (vertexPool.BoneWeights?.Length > 0)
                {
                    for (int i = 0; i < boneWeights.Length; ++i)
                    {
                        boneWeights[i].Deserialize(ref vertexPool.BoneWeights[i]);
                    }
                }
                if (vertexPool.Colors?.Length > 0)
                {
                    for (int i = 0; i < colors.Length; ++i)
                    {
                        vertexPool.SetColor(i, colors[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Keys start at 4. Under MessagePack integer keys, base and derived members share one key
        /// space, so these numbers must stay clear of the base class's keys.
        /// </summary>
        [MessagePackObject(false)]
        public class ShellModifierDataPack : UMXModifierDataPack
        {
            [Key(4)]
            public float innerAmount;
            [Key(5)]
            public float outerAmount;
            [Key(6)]
            public int segments;
            [Key(7)]
            public bool previewOverlay;

            /// <summary>
            /// base.Serialize runs first, then this class copies its four fields. A modifier of
            /// another type makes the cast null and the first read throw.
            /// </summary>
            public override void Serialize(OperatorModifier operatorModifier)
            {
                base.Serialize(operatorModifier);

                ShellModifier shellModifier = operatorModifier as ShellModifier;
                innerAmount = shellModifier.innerAmount;
                outerAmount = shellModifier.outerAmount;
                segments = shellModifier.segments;
                previewOverlay = shellModifier.previewOverlay;
            }

            /// <summary>
            /// IgnoreMember keeps this computed type property out of the packed data.
            /// </summary>
            [IgnoreMember]
            public override Type ModifierType => typeof(ShellModifier);

            /// <summary>
            /// Mirrors Serialize: the base fields are restored first, then the four shell values.
            /// </summary>
            public override void Deserialize(OperatorModifier modifier)
            {
                base.Deserialize(modifier);

                ShellModifier shellModifier = modifier as ShellModifier;
                Debug.Assert(shellModifier);
                shellModifier.innerAmount = innerAmount;
                shellModifier.outerAmount = outerAmount;
                shellModifier.segments = segments;
                shellModifier.previewOverlay = previewOverlay;
            }
        }

        /// <summary>
        /// Carries the eight avatar tuning values to and from riggingData.AvatarData, one key per
        /// value.
        /// </summary>
        [MessagePackObject(false)]
        public struct RiggingAvatarDataPack
        {
            [Key(0)]
            public float upperArmTwist;
            [Key(1)]
            public float lowerArmTwist;
            [Key(2)]
            public float upperLegTwist;
            [Key(3)]
            public float lowerLegTwist;
            [Key(4)]
            public float armStretch;
            [Key(5)]
            public float legStretch;
            [Key(6)]
            public float feetSpacing;
            [Key(7)]
            public bool hasTranslationDoF;

            public void Serialize(RiggingData riggingData)
            {
                upperArmTwist = riggingData.AvatarData.upperArmTwist;
                lowerArmTwist = riggingData.AvatarData.lowerArmTwist;
                upperLegTwist = riggingData.AvatarData.upperLegTwist;
                lowerLegTwist = riggingData.AvatarData.lowerLegTwist;
                armStretch = riggingData.AvatarData.armStretch;
                legStretch = riggingData.AvatarData.legStretch;
                feetSpacing = riggingData.AvatarData.feetSpacing;
                hasTranslationDoF = riggingData.AvatarData.hasTranslationDoF;
            }

            /// <summary>
            /// Takes riggingData by ref, so the writes reach the caller's variable even when
            /// RiggingData is a value type.
            /// </summary>
            public void Deserialize(ref RiggingData riggingData)
            {
                riggingData.AvatarData.upperArmTwist = upperArmTwist;
                riggingData.AvatarData.lowerArmTwist = lowerArmTwist;
                riggingData.AvatarData.upperLegTwist = upperLegTwist;
                riggingData.AvatarData.lowerLegTwist = lowerLegTwist;
                riggingData.AvatarData.armStretch = armStretch;
                riggingData.AvatarData.legStretch = legStretch;
                riggingData.AvatarData.feetSpacing = feetSpacing;
                riggingData.AvatarData.hasTranslationDoF = hasTranslationDoF;
            }
        }

        /// <summary>
        /// Packs an FFD3x3x3Modifier's properties through the nested FFDModifierPropertiesDataPack
        /// stored under key 4.
        /// </summary>
        [MessagePackObject(false)]
        public class FFD3x3x3ModifierDataPack : UMXModifierDataPack
        {
            [Key(4)]
            public FFDModifierPropertiesDataPack properties;

            public override void Serialize(OperatorModifier operatorModifier)
            {
                base.Serialize(operatorModifier);

                FFD3x3x3Modifier ffdModifier = operatorModifier as FFD3x3x3Modifier;
                // properties is a struct field of this class, so Serialize fills the pack's own
                // field in place rather than a temporary copy.
                properties.Serialize(ffdModifier.properties);
            }

            [IgnoreMember]
            public override Type ModifierType => typeof(FFD3x3x3Modifier);

            public override void Deserialize(OperatorModifier modifier)
            {
                base.Deserialize(modifier);

                FFD3x3x3Modifier ffdModifier = modifier as FFD3x3x3Modifier;
                Debug.Assert(ffdModifier);

                // Passing ffdModifier.properties by ref hands over the modifier's field itself, so
                // the nested pack writes straight into it.
                properties.Deserialize(ref ffdModifier.properties);
            }
        }
    }
}
