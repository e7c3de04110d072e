/*
 * Converts an editable mesh, its modifier settings, rigging data and engine asset references into
 * MessagePack-keyed structs and classes, and writes them back again. Each pack has a Serialize
 * that fills its keyed fields from a live object and a Deserialize that writes those fields back
 * into a target. EdMeshDataPack drives the mesh path. It clones the mesh, compacts the clone with
 * ClearDead, then has each pool pack copy its elements into parallel arrays. On load it refills
 * every pool at the same indices and rebuilds the UV seam marks. Object references go through
 * UnityObjectLink and the delegates on UnityObjectLinkDelegate.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using UMX3rdParty.OpenSubdiv;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    /// <summary>
    /// Stores mesh options as parallel name and value strings instead of one field per option.
    /// Reading therefore looks each option up by its name, and an option missing from the stored
    /// data leaves the target's current value untouched.
    /// </summary>
    [MessagePackObject]
    public struct CyneZaEditableMeshOptionDataPack
    {
        /// <summary>
        /// MessagePack places each field by its integer key, so renumbering a key changes which
        /// stored value is read into that field.
        /// </summary>
        [Key(0)]
        public string[] optionNames; // property names
        [Key(1)]
        public string[] optionValues; // property values

        //------------------------------------------------------------------------
        public void Serialize(CyneZaEditableMeshOptions options)
        {
            // Both arrays are sized to OptionCount, but only index 0 is filled below, so any
            // further slots stay null.
            optionNames = new string[CyneZaEditableMeshOptions.OptionCount];
            optionValues = new string[CyneZaEditableMeshOptions.OptionCount];

            // nameof yields the property's name as text, the same string Deserialize searches for;
            // renaming the property in code therefore also changes the stored name.
            optionNames[0] = nameof(CyneZaEditableMeshOptions.RecalculateTangents);
            optionValues[0] = options.RecalculateTangents.ToString();
        }

        // Binary Deserialization 에서 Property 변경에 따른 문제를 해결하기 위해
        // 인자로 optionName를 받으면 이에 해당하는 optionValue를 반환 하는 방식으로 수정
        private bool TryGetOptionValue(string optionName, out string optionValue)
        {
            // With no stored names, for example when optionNames is null, the lookup reports not
            // found and returns an empty value.
            if (optionNames == null || optionNames.Length == 0)
            {
                optionValue = string.Empty;
                return false;
            }
            
            // Find Option
            var optionValueIndex = Array.IndexOf(optionNames, optionName);
            // IndexOf gives -1 for a missing name. An index past the end of optionValues, when the
            // value array is shorter than the name array, also counts as not found instead of
            // throwing.
            if (optionValueIndex == -1 || optionValueIndex >= optionValues.Length)
            {
                optionValue = string.Empty;
                return false;
            }
            
            // Return Option
            optionValue = optionValues[optionValueIndex];
            return true;
        }

        //------------------------------------------------------------------------
        public void Deserialize(ref CyneZaEditableMeshOptions options)
        {
            string optionValue;
            // Example: names ["RecalculateTangents"] with values ["False"] finds index 0, and
            // bool.Parse("False") assigns false. bool.Parse reads the text written by
            // bool.ToString, ignoring case, and throws FormatException on any other text.
            if (TryGetOptionValue(nameof(CyneZaEditableMeshOptions.RecalculateTangents), out optionValue))
            {
                options.RecalculateTangents = bool.Parse(optionValue);
            }
        }
    }

    /// <summary>
    /// Copies the FFD control point array and the local-space bounds unchanged in both directions;
    /// the point count is not checked here.
    /// </summary>
    [MessagePackObject]
    public struct FFDModifierPropertiesDataPack
    {
        [Key(0)]
        public Vector3[] Points;    // OffsetMesh의 BBox의 8 코너 정점 포함해서 3x3x3개의 제어점

        [Key(1)]
        public Vector3 BoundMin;    // Local-space 대상 메시의 Bounding Box 최소 좌표

        [Key(2)]
        public Vector3 BoundMax;    // Local-space 대상 메시의 Bounding Box 최대 좌표

        //-------------------------------------------------------------------------
        public void Serialize(FFDModifier.Properties properties)
        {
            Points = Vector3.Convert(properties.Points);
            BoundMin = properties.BoundMin;
            BoundMax = properties.BoundMax;
        }

        //-------------------------------------------------------------------------
        public void Deserialize(ref FFDModifier.Properties properties)
        {
            properties.Points = Vector3.Convert(Points);
            properties.BoundMin = BoundMin;
            properties.BoundMax = BoundMax;
        }
    }

    /// <summary>
    /// Holds one pack per mesh pool plus the build version text. Serialize and Deserialize visit
    /// the pools in the same order.
    /// </summary>
    [MessagePackObject]
    public struct EdMeshDataPack
    {
        [Key(0)]
        public EdVertexPoolDataPack vertexPool;
        [Key(1)]
        public EdEdgePoolDataPack edgePool;
        [Key(2)]
        public EdLoopPoolDataPack loopPool;
        [Key(3)]
        public EdFacePoolDataPack facePool;
        [Key(4)]
        public EdFaceHolePoolDataPack faceHolePool;
        [Key(5)]
        public EdUVPoolDataPack uvPool;
        [Key(6)]
        public EdNormalPoolDataPack normalPool;
        [Key(7)]
        public string buildVersion;
  
        //---------------------------------------------------------------------
        public void Serialize(EdMesh edMesh)
        {
            // ClearDead runs on a temporary clone so the caller's mesh is not changed. Each pool
            // pack asserts that the alive element count equals the last array index, which makes
            // element IDs plain array indices into the other pools.
            EdMesh cloneMesh = ScriptableObject.CreateInstance<EdMesh>();
            edMesh.Clone(cloneMesh, false);
            cloneMesh.ClearDead();

            vertexPool.Serialize(cloneMesh.VertexPool);
            edgePool.Serialize(cloneMesh.EdgePool);
            loopPool.Serialize(cloneMesh.LoopPool);
            facePool.Serialize(cloneMesh.FacePool);
            faceHolePool.Serialize(cloneMesh.FaceHolePool);
            uvPool.Serialize(cloneMesh.UVPool);
            normalPool.Serialize(cloneMesh.NormalPool);
            buildVersion = cloneMesh.BuildVersion.ToString();
            // The clone is a ScriptableObject, so it is destroyed explicitly once every pool has
            // been copied.
            UnityEngine.Object.DestroyImmediate(cloneMesh);
        }

        //--------------------------------------------------------------------------
        internal void Deserialize(EdMesh edMesh)
        {
            // Each pool is refilled with elements at the indices they had when saved, so the IDs
            // stored in loops, faces, holes and edges still refer to the right elements.
            vertexPool.Deserialize(edMesh.VertexPool);
            edgePool.Deserialize(edMesh.EdgePool);
            loopPool.Deserialize(edMesh.LoopPool);
            facePool.Deserialize(edMesh.FacePool);
            faceHolePool.Deserialize(edMesh.FaceHolePool);
            uvPool.Deserialize(edMesh.UVPool);
            normalPool.Deserialize(edMesh.NormalPool);
            edMesh.BuildVersion.FromString(buildVersion);
            // Last indices are reset only after all pools are filled. The face pool then updates
            // its unwrapped channel from the whole mesh, so that call sees complete loop, face and
            // UV data.
            edMesh.ResetArrayLastIndex();
            edMesh.FacePool.UpdateUnwrappedChannel(edMesh);

            // Edge.UVSeam
            if (edMesh.EdgePool.IsUVSeam())
            {
                // UV seams are stored only as a renderable flag on each edge. This loop rebuilds
                // the matching UVSeam mark in the edge flag extra pool, which this pack does not
                // save.
                EdEdgeFlagPool extraPool = edMesh.GetExtraPool<EdEdgeFlagPool>(true);
                foreach (int edge in new EdgeIter(edMesh))
                {
                    if ((edMesh.EdgePool.GetRenderableFlags(edge) & EEdRenderableFlag.UVSeam) == EEdRenderableFlag.UVSeam)
                    {
                        // An edge that already has an extra ID reuses it. -1 means it has none, so
                        // a new ID is issued and bound to the edge before the flag is marked.
                        int id = extraPool.GetExtraID(edge);
                        if (id == -1)
                        {
                            id = extraPool.IssueID();
                            extraPool.SetEdgeID(id, edge);
                        }
                        extraPool.MarkFlag(id, EdgeFlag.UVSeam);
                    }
                }
            }
        }
    }

    /// <summary>
    /// edge, renderableFlags and positions are parallel arrays indexed by vertex ID. colors and
    /// boneWeights take their lengths from the pool's own arrays and may be empty.
    /// </summary>
    [MessagePackObject]
    public struct EdVertexPoolDataPack
    {
        [Key(0)]
        public int[] edge;

        [Key(1)]
        public EEdRenderableFlag[] renderableFlags;

        [Key(2)]
        public Vector3[] positions;

        [Key(3)]
        public Color32[] colors;

        [Key(4)]
        public BoneWeightDataPack[] boneWeights;

        [Key(5)]
        public EActivateBuffer activateBuffer;

        //--------------------------------------------------------------------------
        public void Serialize(EdVertexPool vertexPool)
        {
            Debug.Assert(vertexPool.GetAliveElemCount() == vertexPool.GetArrayLastIndex());

            // Create Copy Array
            var num = vertexPool.GetAliveElemCount();
            edge = new int[num];
            renderableFlags = new EEdRenderableFlag[num];
            positions = new Vector3[num];
            activateBuffer = vertexPool.ActivateBuffer;

            for (var i = 0; i < num; i++)
            {
                edge[i] = vertexPool.GetEdgeID(i);
                renderableFlags[i] = vertexPool.GetRenderableFlags(i);
            }
            
            // Position
            positions = Vector3.Convert(vertexPool.Positions);
            
            // Colors
            var numColors = vertexPool.Colors?.Length ?? 0;
            // A pool with no Colors array gives a count of 0, so an empty array is stored instead
            // of null; bone weights below follow the same rule.
            colors = new Color32[numColors];
            for (var i = 0; i < numColors; i++)
            {
                colors[i] = vertexPool.GetColor(i);
            }

            // BoneWeights
            var numBoneWeights = vertexPool.BoneWeights?.Length ?? 0;
            boneWeights = new BoneWeightDataPack[numBoneWeights];
            for (var i = 0; i < numBoneWeights; i++)
            {
                boneWeights[i].Serialize(vertexPool.GetBoneWeight(i));
            }
            
            activateBuffer = vertexPool.ActivateBuffer;
        }

        //--------------------------------------------------------------------------
        internal void Deserialize(EdVertexPool vertexPool)
        {
            Debug.Assert(edge.Length == renderableFlags.Length);
            Debug.Assert(edge.Length == positions.Length);
            // The vertex count comes from positions. Empty drops the previous contents, and the
            // active buffer is applied before AllocHeap reserves num elements.
            var num = positions.Length;
            vertexPool.Empty();
            vertexPool.SetActiveBuffer(activateBuffer);
            vertexPool.AllocHeap(num, true);

            for (var i = 0; i < num; i++)
            {
                // Each vertex is restored at its saved index i, with its edge ID and renderable
                // flags.
                vertexPool.Deserialize(i, edge[i], renderableFlags[i]);
            }

            // Position
            Array.Copy(Vector3.Convert(positions), vertexPool.Positions, positions.Length);
            
            // BoneWeights
            if (vertexPool.BoneWeights?.Length > 0)
            {
                // Bone weights, and colors below, are written only when the pool's own array is
                // non-empty after AllocHeap. A null array makes `?.Length > 0` false, so the
                // stored values are skipped. The loop bound is the stored length.
                for (var i = 0; i < boneWeights.Length; i++)
                {
                    boneWeights[i].Deserialize(ref vertexPool.BoneWeights[i]);
                }
            }
            
            // Colors
            if (vertexPool.Colors?.Length > 0)
            {
                for (var i = 0; i < colors.Length; i++)
                {
                    vertexPool.SetColor(i, colors[i]);
                }
            }
        }
    }

    /// <summary>
    /// Saves a pose bone's slot and transform lists as arrays. DataType names the extra-data type
    /// that Serialize and Deserialize cast to.
    /// </summary>
    [MessagePackObject]
    public class RiggingPoseDataPack : IRiggingBoneExtraDataPack
    {
        [Key(0)]
        public int[] slot;

        [Key(1)]
        public UnityEngine.Vector3[] transform;

        [IgnoreMember]
        public Type DataType => typeof(PoseBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as PoseBoneExtraData;
            slot = riggingBoneExtraData.slot.ToArray();
            transform = riggingBoneExtraData.transform.ToArray();
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as PoseBoneExtraData;
            // Deserialize clears and refills the existing slot and transform lists instead of
            // replacing them, so every holder of those list references sees the loaded values.
            riggingBoneExtraData.slot.Clear();
            riggingBoneExtraData.slot.AddRange(slot);

            riggingBoneExtraData.transform.Clear();
            riggingBoneExtraData.transform.AddRange(transform);
        }
    }

    /// <summary>
    /// Copies four subdivision settings. ModifierType is excluded from the stored data by
    /// IgnoreMember and names the modifier class that Deserialize casts to.
    /// </summary>
    [MessagePackObject]
    public struct SubdivideModifierDataPack : UMXModifierDataPack
    {
        [Key(0)]
        public int Level;

        [Key(1)]
        public OpenSubdiv.VtxBoundaryInterpolation interpolation;

        [Key(2)]
        public OpenSubdiv.FVarLinearInterpolation fVarLinearInterpolation;

        [Key(3)]
        public bool autoSmoothingGroup;

        //---------------------------------------------------------------------
        public void Serialize(SubdivideModifier modifier)
        {
            Level = modifier.SubdivisionLevel;
            interpolation = modifier.Interpolation;
            fVarLinearInterpolation = modifier.LinearInterpolation;
            autoSmoothingGroup = modifier.AutoSmoothingGroup;
        }

        [IgnoreMember]
        public Type ModifierType => typeof(SubdivideModifier);

        public void Deserialize(UMXModifier modifier)
        {
            SubdivideModifier subdivideModifier = modifier as SubdivideModifier;
            Debug.Assert(modifier);

            subdivideModifier.SubdivisionLevel = Level;
            subdivideModifier.Interpolation = interpolation;
            subdivideModifier.LinearInterpolation = fVarLinearInterpolation;
            subdivideModifier.AutoSmoothingGroup = autoSmoothingGroup;
        }
    }

    /// <summary>
    /// Saves whether an IK bone is a target, plus its pole position, cast to the type named by
    /// DataType.
    /// </summary>
    [MessagePackObject]
    public class RiggingIKDataPack : IRiggingBoneExtraDataPack
    {
        [Key(0)]
        public bool IsIKTarget;

        [Key(1)]
        public Vector3 PolePosition;

        [IgnoreMember]
        public Type DataType => typeof(IKBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as IKBoneExtraData;
            IsIKTarget = riggingBoneExtraData.IsIKTarget;
            PolePosition = riggingBoneExtraData.PolePosition;
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as IKBoneExtraData;
            riggingBoneExtraData.IsIKTarget = IsIKTarget;
            riggingBoneExtraData.PolePosition = PolePosition;
        }
    }

    /// <summary>
    /// Parallel arrays indexed by face ID. entryLoop and entryHole hold IDs into the loop and face
    /// hole pools.
    /// </summary>
    [MessagePackObject]
    public struct EdFacePoolDataPack
    {
        [Key(0)]
        public int[] entryLoop;
        [Key(1)]
        public int[] entryHole;
        [Key(2)]
        public EEdRenderableFlag[] renderableFlags;
        [Key(3)]
        public int[] smoothingMask;
        /// <summary>
        /// The key jumps from 3 to 5. Because MessagePack places fields by key number, this number
        /// must stay as it is for stored data to be read back into matID.
        /// </summary>
        [Key(5)]
        public int[] matID;

        //--------------------------------------------------------------------------
        public void Serialize(EdFacePool facePool)
        {
            Debug.Assert(facePool.GetAliveElemCount() == facePool.GetArrayLastIndex());

            //Create Copy Array
            var num = facePool.GetAliveElemCount();
            entryLoop = new int[num];
            entryHole = new int[num];
            renderableFlags = new EEdRenderableFlag[num];
            smoothingMask = new int[num];
            matID = new int[num];

            for (var i = 0; i < num; i++)
            {
                entryLoop[i] = facePool.GetEntryLoopID(i);
                entryHole[i] = facePool.GetEntryHoleID(i);
                // Renderable flags are read from the element that Get returns, not through a
                // separate getter.
                renderableFlags[i] = facePool.Get(i).renderableFlags;
                smoothingMask[i] = facePool.GetSmoothingMask(i);
                matID[i] = facePool.GetMatID(i);
            }
        }

        //---------------------------------------------------------------------
        internal void Deserialize(EdFacePool facePool)
        {
            Debug.Assert(entryLoop.Length == entryHole.Length);
            Debug.Assert(entryLoop.Length == renderableFlags.Length);

            // The face count comes from entryLoop. The asserts do not check smoothingMask or
            // matID, yet all five arrays are read at each index i.
            var num = entryLoop.Length;
            facePool.Empty();
            facePool.AllocHeap(num, true);

            for (var i = 0; i < num; i++)
            {
                facePool.Deserialize(i, entryLoop[i], entryHole[i],
                    renderableFlags[i], smoothingMask[i], matID[i]);
            }
        }
    }

    /// <summary>
    /// Saves a single exclusion flag for the auto-weight extra data type named by DataType.
    /// </summary>
    [MessagePackObject]
    public class RiggingAutoWeightDataPack : IRiggingBoneExtraDataPack
    {
        [Key(0)]
        public bool IsExclude;

        [IgnoreMember]
        public Type DataType => typeof(AutoWeightBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as AutoWeightBoneExtraData;
            IsExclude = riggingBoneExtraData.IsExclude;
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as AutoWeightBoneExtraData;
            riggingBoneExtraData.IsExclude = IsExclude;
        }
    }
    
    [MessagePackObject]
    public struct PathDataPack 
    {
        [Key(0)]
        public string[] pathNames;

        //----------------------------------------------------------------------
        public void Serialize(PathData pathDataPack)
        {
            // Clone makes a separate array that still shares its strings, so replacing entries on
            // one side does not show on the other. A null array stays null through ?.
            pathNames = (string[])pathDataPack.pathNames?.Clone();
        }

        //----------------------------------------------------------------------
        public void Deserialize(ref PathData pathDataPack)
        {
            pathDataPack.pathNames = (string[])pathNames?.Clone();
        }
    }

    /// <summary>
    /// Wraps a UnityObjectLink for a material reference.
    /// </summary>
    [MessagePackObject]
    public struct UnityMaterialObjectLink
    {
        [Key(0)]
        public UnityObjectLink materialObjectLink;

        //-------------------------------------------------------
        public void Serialize(Material materialObject)
        {
            materialObjectLink.Serialize(materialObject);
        }

        //-------------------------------------------------------
        public void Deserialize(out Material materialObject)
        {
            // An out Material argument binds the generic Deserialize<T> with T as Material, so a
            // link that resolves to a non-material object yields null.
            materialObjectLink.Deserialize(out materialObject);
        }
    }

    /// <summary>
    /// Saves the envelope's enable flag, start and end positions, outer radii and inner radii,
    /// seven values copied the same way in both directions.
    /// </summary>
    [MessagePackObject]
    public class RiggingEnvelopeDataPack : IRiggingBoneExtraDataPack
    {
        [Key(0)]
        public bool IsEnable;

        [Key(1)]
        public Vector3 startPosition;

        [Key(2)]
        public Vector3 endPosition;

        [Key(3)]
        public float startRadius;

        [Key(4)]
        public float endRadius;

        [Key(5)]
        public float startInnerRadius;

        [Key(6)]
        public float endInnerRadius;

        [IgnoreMember]
        public Type DataType => typeof(EnvelopeBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as EnvelopeBoneExtraData;
            IsEnable = riggingBoneExtraData.IsEnable;
            startPosition = riggingBoneExtraData.startPosition;
            endPosition = riggingBoneExtraData.endPosition;
            startRadius = riggingBoneExtraData.startRadius;
            endRadius = riggingBoneExtraData.endRadius;
            startInnerRadius = riggingBoneExtraData.StartInnerRadius;
            endInnerRadius = riggingBoneExtraData.endInnerRadius;
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var riggingBoneExtraData = boneExtraData as EnvelopeBoneExtraData;
            riggingBoneExtraData.IsEnable = IsEnable;
            riggingBoneExtraData.startPosition = startPosition;
            riggingBoneExtraData.endPosition = endPosition;
            riggingBoneExtraData.startRadius = startRadius;
            riggingBoneExtraData.endRadius = endRadius;
            riggingBoneExtraData.StartInnerRadius = startInnerRadius;
            riggingBoneExtraData.endInnerRadius = endInnerRadius;
        }
    }

    /// <summary>
    /// Saves only the push size; ModifierType names the class that Deserialize casts to.
    /// </summary>
    [MessagePackObject]
    public struct PushModifierDataPack : UMXModifierDataPack
    {
        [Key(0)]
        public float pushSize;

        //---------------------------------------------------------------------
        public void Serialize(PushModifier modifier)
        {
            this.pushSize = modifier.PushSize;
        }

        [IgnoreMember]
        public Type ModifierType => typeof(PushModifier);

        public void Deserialize(UMXModifier modifier)
        {
            PushModifier pushModifier = modifier as PushModifier;
            Debug.Assert(pushModifier);

            pushModifier.PushSize = this.pushSize;
        }
    }

    /// <summary>
    /// Refers to an engine object by GUID, local file ID and path. Both directions go through
    /// delegates on UnityObjectLinkDelegate, which the asserts expect to be assigned.
    /// </summary>
    [MessagePackObject]
    public struct UnityObjectLink
    {
        [Key(0)]
        public string unityGUID;

        [Key(1)]
        public long unityLocalFileID;

        [Key(2)]
        public string unityPath;

        //-------------------------------------------------------
        public void Serialize(UnityEngine.Object unityObject)
        {
            Debug.Assert(UnityObjectLinkDelegate.GetLinkDataFromObject != null);

            // A null object is stored as an empty GUID, file ID 0 and an empty path, which
            // Deserialize reads back as null.
            if (unityObject != null)
            {
                UnityObjectLinkDelegate.GetLinkDataFromObject(unityObject,
                    out unityGUID, out unityLocalFileID, out unityPath);
            }
            else
            {
                unityGUID = string.Empty;
                unityLocalFileID = 0;
                unityPath = string.Empty;
            }
        }

        //-------------------------------------------------------
        public void Deserialize(out UnityEngine.Object unityObject)
        {
            Debug.Assert(UnityObjectLinkDelegate.GetObjectFromLinkData != null);

            // Any single non-empty field is enough to ask the delegate for an object; only an
            // all-empty link skips the lookup.
            if (!string.IsNullOrEmpty(unityGUID) ||
                unityLocalFileID != 0 ||
                !string.IsNullOrEmpty(unityPath))
            {
                unityObject = UnityObjectLinkDelegate.GetObjectFromLinkData(
                    unityGUID, unityLocalFileID, unityPath);
            }
            else
            {
                unityObject = null;
            }
        }

        //-------------------------------------------------------
        public void Deserialize<T>(out T unityObject) where T : UnityEngine.Object
        {
            Deserialize(out UnityEngine.Object tempObject);
            // `as T` turns a resolved object of another type into null instead of throwing.
            unityObject = tempObject as T;
        }
    }

    /// <summary>
    /// Saves bone pose TRS values, bone path names, the root bone name and one extra-data pack per
    /// rigging extra entry.
    /// </summary>
    [MessagePackObject]
    public struct RiggingDataPack
    {
        [Key(0)]
        public UMXTRSDataPack[] allBonesPoseTRS; // 이름이 통합되어있는 TRS

        [Key(1)]
        public PathDataPack[] allBonesPoseName; // PATH 들의 Array

        [Key(2)]
        public PathDataPack rootBoneName;

        [Key(3)]
        public RiggingExtraDataPack[] allRiggingExtraData;

        //-------------------------------------------------------------
        public void Serialize(RiggingData riggingData)
        {
            //----------------------------------------------
            allBonesPoseTRS = new UMXTRSDataPack[riggingData.AllBonesPoseTRS?.Length ?? 0];
            // Each array is sized from its source, with a null source giving length 0, and the
            // loops below fill it index for index.
            allBonesPoseName = new PathDataPack[riggingData.AllTransformNames.allBonesPoseName?.Length ?? 0];
            allRiggingExtraData = new RiggingExtraDataPack[riggingData.RiggingExtraDataCollection?.Length ?? 0];

            //----------------------------------------------
            for (var index = 0; index < allBonesPoseTRS.Length; index++)
            {
                allBonesPoseTRS[index].Serialize(riggingData.AllBonesPoseTRS[index]);
            }

            //----------------------------------------------
            for (var index = 0; index < allBonesPoseName.Length; index++)
            {
                allBonesPoseName[index].Serialize(riggingData.AllTransformNames.allBonesPoseName[index]);
            }
            
            for (var index = 0; index < allRiggingExtraData.Length; index++)
            {
                allRiggingExtraData[index].Serialize(riggingData.RiggingExtraDataCollection[index]);
            }

            rootBoneName.Serialize(riggingData.AllTransformNames.rootBoneName);
        }

        //------------------------------------------------------------
        internal void Deserialize(RiggingData riggingData)
        {
            // Deserialize allocates fresh target arrays sized from the pack before filling them,
            // replacing any arrays riggingData held before.
            riggingData.AllBonesPoseTRS = new UMXTRS[allBonesPoseTRS?.Length ?? 0];
            riggingData.AllTransformNames.allBonesPoseName = new PathData[allBonesPoseName?.Length ?? 0];
            // InitExtraData gets the count before the loop, which then writes each
            // RiggingExtraDataCollection entry through an out argument.
            riggingData.InitExtraData(allRiggingExtraData?.Length ?? 0);

            for (var index = 0; index < allBonesPoseTRS.Length; index++)
            {
                allBonesPoseTRS[index].Deserialize(ref riggingData.AllBonesPoseTRS[index]);
            }
            for (var index = 0; index < allBonesPoseName.Length; index++)
            {
                allBonesPoseName[index].Deserialize(ref riggingData.AllTransformNames.allBonesPoseName[index]);
            }
            for (var index = 0; index < allRiggingExtraData.Length; index++)
            {
                allRiggingExtraData[index].Deserialize(out riggingData.RiggingExtraDataCollection[index]);
            }

            rootBoneName.Deserialize(ref riggingData.AllTransformNames.rootBoneName);
        }
    }

    /// <summary>
    /// Saves a paint channel name, its active flag, color, value and a link to its fill texture.
    /// </summary>
    [MessagePackObject]
    public struct TexturePaintPropertyDataPack
    {
        [Key(0)]
        public string channel;

        [Key(1)]
        public bool active;
        
        [Key(2)]
        public Color32 color;

        [Key(3)]
        public float value;

        [Key(4)]
        public UnityTextureObjectLink fillTexture;

        //-----------------------------------------------------------
        internal void Serialize(TexturePaintProperty texturePaintPorperty)
        {
            channel = texturePaintPorperty.channel;
            active = texturePaintPorperty.IsActive;
            color = texturePaintPorperty.color;
            value = texturePaintPorperty.value;
            fillTexture.Serialize(texturePaintPorperty.FillTexture);
        }

        //-----------------------------------------------------------
        internal void Deserialize(TexturePaintProperty texturePaintPorperty)
        {
            // The fill texture is resolved first, giving null for an empty link, and then all five
            // values go to the property in one Deserialize call.
            fillTexture.Deserialize(out Texture texture);

            texturePaintPorperty.Deserialize(channel, active, color, value, texture);
        }
    }

    /// <summary>
    /// Nine parallel arrays indexed by loop ID. Each holds an ID of a vertex, edge, face, UV or
    /// face hole, or the radial and loop neighbor IDs within this same pool.
    /// </summary>
    [MessagePackObject]
    public struct EdLoopPoolDataPack
    {
        [Key(0)]
        public int[] vertex;
        [Key(1)]
        public int[] edge;
        [Key(2)]
        public int[] face;
        [Key(3)]
        public int[] uv;
        [Key(4)]
        public int[] faceHole;
        [Key(5)]
        public int[] radialPrev;
        [Key(6)]
        public int[] radialNext;
        [Key(7)]
        public int[] loopPrev;
        [Key(8)]
        public int[] loopNext;

        //--------------------------------------------------------------------------
        public void Serialize(EdLoopPool loopPool)
        {
            Debug.Assert(loopPool.GetAliveElemCount() == loopPool.GetArrayLastIndex());

            //Create Copy Array
            var num = loopPool.GetAliveElemCount();
            vertex = new int[num];
            edge = new int[num];
            face = new int[num];
            uv = new int[num];
            faceHole = new int[num];
            radialPrev = new int[num];
            radialNext = new int[num];
            loopPrev = new int[num];
            loopNext = new int[num];

            for (var i = 0; i < num; i++)
            {
                vertex[i] = loopPool.GetVertexID(i);
                edge[i] = loopPool.GetEdgeID(i);
                face[i] = loopPool.GetFaceID(i);
                uv[i] = loopPool.GetUVID(i);
                faceHole[i] = loopPool.GetFaceHoleID(i);
                radialPrev[i] = loopPool.GetRadialPrevID(i);
                radialNext[i] = loopPool.GetRadialNextID(i);
                loopPrev[i] = loopPool.GetLoopPrevID(i);
                loopNext[i] = loopPool.GetLoopNextID(i);
            }
        }

        //----------------------------------------------------------------------
        internal void Deserialize(EdLoopPool loopPool)
        {
            // All nine arrays must share one length, and the loop count is taken from vertex.
            Debug.Assert(vertex.Length == edge.Length);
            Debug.Assert(vertex.Length == face.Length);
            Debug.Assert(vertex.Length == uv.Length);
            Debug.Assert(vertex.Length == faceHole.Length);
            Debug.Assert(vertex.Length == radialPrev.Length);
            Debug.Assert(vertex.Length == radialNext.Length);
            Debug.Assert(vertex.Length == loopPrev.Length);
            Debug.Assert(vertex.Length == loopNext.Length);

            var num = vertex.Length;
            loopPool.Empty();
            loopPool.AllocHeap(num, true);

            for (var i = 0; i < num; i++)
            {
                // Each loop is restored at its saved index, so neighbor IDs that point into this
                // pool stay valid.
                loopPool.Deserialize(i, vertex[i], edge[i], face[i], uv[i], faceHole[i],
                    radialPrev[i], radialNext[i], loopPrev[i], loopNext[i]);
            }
        }
    }

    /// <summary>
    /// Parallel arrays indexed by face hole ID: the owning face, the entry loop and the next and
    /// previous hole links.
    /// </summary>
    [MessagePackObject]
    public struct EdFaceHolePoolDataPack
    {
        [Key(0)]
        public int[] face;
        [Key(1)]
        public int[] entryLoop;
        [Key(2)]
        public int[] nextHole;
        [Key(3)]
        public int[] prevHole;

        //--------------------------------------------------------------------------
        public void Serialize(EdFaceHolePool faceHolePool)
        {
            Debug.Assert(faceHolePool.GetAliveElemCount() == faceHolePool.GetArrayLastIndex());

            //Create Copy Array
            var num = faceHolePool.GetAliveElemCount();
            face = new int[num];
            entryLoop = new int[num];
            nextHole = new int[num];
            prevHole = new int[num];

            for (var i = 0; i < num; i++)
            {
                face[i] = faceHolePool.GetFaceID(i);
                entryLoop[i] = faceHolePool.GetEntryLoopID(i);
                nextHole[i] = faceHolePool.GetNextHoleID(i);
                prevHole[i] = faceHolePool.GetPrevHoleID(i);
            }
        }

        //---------------------------------------------------------------------------------
        internal void Deserialize(EdFaceHolePool faceHolePool)
        {
            Debug.Assert(face.Length == entryLoop.Length);
            Debug.Assert(face.Length == nextHole.Length);
            Debug.Assert(face.Length == prevHole.Length);

            var num = face.Length;
            faceHolePool.Empty();
            faceHolePool.AllocHeap(num, true);

            for (var i = 0; i < num; i++)
            {
                faceHolePool.Deserialize(i, face[i], entryLoop[i], nextHole[i], prevHole[i]);
            }
        }
    }

    /// <summary>
    /// Wraps a UnityObjectLink for a texture, stored in the field named materialObjectLink.
    /// Deserialize with an out Texture binds the generic overload, so a non-texture object yields
    /// null.
    /// </summary>
    [MessagePackObject]
    public struct UnityTextureObjectLink
    {
        [Key(0)]
        public UnityObjectLink materialObjectLink;

        //---------------------------------------------------------------------
        public void Serialize(Texture textureObject)
        {
            materialObjectLink.Serialize(textureObject);
        }

        //---------------------------------------------------------------------
        public void Deserialize(out Texture textureObject)
        {
            materialObjectLink.Deserialize(out textureObject);
        }
    }
}
