/*
 * Stores an editable mesh asset (the serialized EdMesh) together with its element selection,
 * editor meshes and rigging data, and links them to a CyneZaEditableMesh modeller. Initialize
 * binds the selection, editor meshes and rigging to the modeller, then subscribes to the material
 * collection; Release removes that subscription. Three build versions are kept apart: the EdMesh's
 * own version, lastOperatedBuildVersion for the mesh last operated on, and a renderable version
 * kept on the modeller's SaveData or in a local fallback. InitVersion stamps the mesh version with
 * this asset's GUID before builds. Rigging is switched by a flag; RiggingActivate adds or removes
 * bone weights to match it, and events tell listeners what changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public partial class SourceMesh : ScriptableObject, IUMXBuildObject, ISerializationCallbackReceiver, IElemPickerMethods
    {
        // 저장될 EdMesh
        [SerializeField]
        private EdMesh edMesh;

        // 저장 되지 않는  operation 대상이 되는 mesh
        private EdMesh operatedEdMesh;

        /// <summary>
        /// FormerlySerializedAs lets assets that stored this value under the name given in the
        /// attribute still load into this field.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("lastOperatedBuidVersion")]
        private EdBuildVersion lastOperatedBuildVersion;

        /// <summary>
        /// Stays empty until InitVersion makes a GUID; it is serialized so the GUID stays with the
        /// asset, and OnDuplicate clears it so a copy gets a GUID of its own.
        /// </summary>
        [SerializeField] private string sourceGUID = string.Empty;

        /// <summary>
        /// Bound to the modeller and the EdMesh by Initialize and again by OnDuplicate; picking and
        /// editor face building read it through GetSelection.
        /// </summary>
        [SerializeField] private EdElemSelection elemSelection = new EdElemSelection();

        [SerializeField] public List<int> SelectedIDs = new List<int>();

        [SerializeField] public List<int> ExpandedIDs = new List<int>();

        /// <summary>
        /// Only the Get/Set/ResetOldRenderableMesh methods touch this serialized reference; the
        /// renderable mesh in live use comes from the modeller through GetRenderableMesh.
        /// </summary>
        [SerializeField] private RenderableMesh renderableMesh;

        public List<string> materialsPath = new List<string>();
        [SerializeField] private RiggingData riggingData = new RiggingData();

        [SerializeField] private bool enableRiggingData;

        [SerializeField] public int LastClickedID;
        [Obsolete] [SerializeField] public List<TexturePaintData> texturepaintdata = new List<TexturePaintData>();

        /// <summary>
        /// Not serialized, so it must be set by Initialize, SetModeler or OnDuplicate first; many
        /// members call GetModeler() without a null check and throw until it is set.
        /// </summary>
        private CyneZaEditableMesh Modeler;

        /// <summary>
        /// Holds edMesh only between PrepareSaveMesh and DoneSaveMesh; it is null at all other
        /// times.
        /// </summary>
        private EdMesh saveTemporary;
        /// <summary>
        /// Builds and caches the editor meshes, including the face mesh used for picking;
        /// InitMeshResources recreates it if it is null.
        /// </summary>
        private EditorMeshes editorMeshes = new EditorMeshes();
        public RiggingMeshRender riggingMeshRender = new RiggingMeshRender();

        /// <summary>
        /// Fallback store for RenderableBuildVersion when there is no modeller or the modeller has
        /// no SaveData.
        /// </summary>
        private EdBuildVersion buildRenderableTemp;

        /// <summary>
        /// Raised by OnSelectChanged after the bone tree selection is copied to the rigging
        /// renderer.
        /// </summary>
        public Action TreeViewSelectionChange;

        /// <summary>
        /// A private constructor keeps code outside this class from creating instances with new.
        /// </summary>
        private SourceMesh()
        {
        }

        /// <summary>
        /// Null when no modeller is set; CurrentMaterialIndex dereferences it without a check, so
        /// it needs a modeller.
        /// </summary>
        public MaterialCollection Materials => Modeler?.Materials;

        public int CurrentMaterialIndex
        {
            get => Materials.CurrentIndex;
            set => Materials.CurrentIndex = value;
        }

        /// <summary>
        /// Must be paired with DoneSaveMesh: while detached, the serialized field and GetEdMesh()
        /// are null. A second call before DoneSaveMesh finds edMesh null and leaves saveTemporary
        /// alone, so the mesh is still restored.
        /// </summary>
        public void PrepareSaveMesh()
        {
            if (edMesh != null)
            {
                saveTemporary = edMesh;
                edMesh = null;
            }
        }

        /// <summary>
        /// Restores the mesh only when PrepareSaveMesh actually moved one; without a prior call
        /// nothing changes.
        /// </summary>
        public void DoneSaveMesh()
        {
            if (saveTemporary != null)
            {
                edMesh = saveTemporary;
                saveTemporary = null;
            }
        }

        private void InitMeshResources()
        {
            if (editorMeshes == null)
            {
                editorMeshes = new EditorMeshes();
            }

            InitRiggingMeshResoruce();
        }

        /// <summary>
        /// Returns a reference into the EdMesh's BuildVersion, so RefreshVersion and the
        /// ModifierGUID assignment in InitVersion write to the EdMesh itself; it throws when edMesh
        /// is null.
        /// </summary>
        public ref EdBuildVersion MeshBuildVersion => ref GetEdMesh().BuildVersion;

        public ref EdBuildVersion OperatedBuildVersion => ref lastOperatedBuildVersion;

        public EdElemSelection ElemSelection => elemSelection;

        /// <summary>
        /// The steps run in a fixed order: the selection gets the modeller before the mesh,
        /// resources and rigging are prepared next, and the material handler is attached last. The
        /// null checks only log; execution continues and fails in the try block if a value is
        /// missing.
        /// </summary>
        internal void Initialize(CyneZaEditableMesh inModeler)
        {
            if (inModeler == null)
                throw new ArgumentNullException(nameof(inModeler));
            Modeler = inModeler;
            //메쉬 오리지널 데이터 초기화
            if (GetEdMesh() == null)
            {
                Debug.LogError("'GetEdMesh' 가 null 입니다. '프로그래머에게 즉시 알려주세요.'");
            }

            if (elemSelection == null)
            {
                Debug.LogError("'elemSelection' 가 null 입니다. '프로그래머에게 즉시 알려주세요.'");
            }

            // Counts finished stages so the log shows where a failure happened; for example, an
            // exception inside InitMeshResources leaves step at 2.
            int step = 0;
            try
            {
                //메쉬 구성요소 초기화
                elemSelection.SetModeler(inModeler);
                ++step;

                elemSelection.SetEdMesh(GetEdMesh());
                ++step;

                InitMeshResources();
                ++step;

                RiggingActivate();
                ++step;

                // Subscribed last, so a failure in an earlier step leaves no handler attached;
                // Release removes it.
                Modeler.Materials.CollectionChanged += Materials_CollectionChanged;
            }
            catch (Exception e)
            {
                Debug.LogError($"단서: {step}");
                Debug.LogError($"에러: {e}");
                Debug.LogError($"스택: {e.StackTrace}");
                throw e;
            }
        }


        private void Materials_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }

        /// <summary>
        /// Undoes the subscription made in Initialize; Modeler must still be set or this throws.
        /// </summary>
        internal void Release()
        {
            Modeler.Materials.CollectionChanged -= Materials_CollectionChanged;
        }

        public CyneZaEditableMesh GetModeler()
        {
            return Modeler;
        }

        /// <summary>
        /// Only replaces the reference; unlike Initialize it does not rebind the selection,
        /// resources or material handler.
        /// </summary>
        public void SetModeler(CyneZaEditableMesh inModeler)
        {
            Modeler = inModeler;
        }

        public bool CheckEdMesh()
        {
            return edMesh != null;
        }

        /// <summary>
        /// Creates an empty EdMesh only when none exists, so an existing mesh is never replaced.
        /// </summary>
        public void InitailizeEdMesh()
        {
            if (edMesh == null)
            {
                edMesh = CreateInstance<EdMesh>();
            }
        }

        public EdMesh GetEdMesh()
        {
            return edMesh;
        }

        public Transform GetTM()
        {
            return GetModeler().transform;
        }

        public RenderableMesh GetRenderableMesh()
        {
            return GetModeler().GetRenderableMesh();
        }

        //바뀐 시스템에서는 그 필요가 없지만 호환성을 위해 확인을 위해 남김
        internal RenderableMesh GetOldRenderableMesh()
        {
            return renderableMesh;
        }

        //바뀐 시스템에서는 그 필요가 없지만 호환성을 위해 확인을 위해 남김
        internal void ResetOldRenderableMesh()
        {
            renderableMesh = null;
        }

        internal void SetOldRenderableMesh(RenderableMesh renderableMesh)
        {
            this.renderableMesh = renderableMesh;
        }

        /// <summary>
        /// Returns null when no modeller is set, because of the null-conditional call.
        /// </summary>
        string GetRendererGUID()
        {
            return GetModeler()?.GetRendererGUID();
        }

        #region Build

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
        }

        /// <summary>
        /// Gives the value captured by the last GetPickingMesh call; before the first call it is
        /// false.
        /// </summary>
        bool IElemPickerMethods.ApplyAnimation => applyAnimation;

        /// <summary>
        /// Each flag is tested on its own, so a combined value runs every matching branch in this
        /// order: EdMesh, then RiggingTree, then Materials. For example, EdMesh|Materials refreshes
        /// the mesh version with the hint, updates loop positions, normals and UVs, then refreshes
        /// the modeller's materials. The EdMesh branch needs an EdMesh to exist.
        /// </summary>
        public void SetDirty(UMXCommandModificationType inModificationType, EdBuildHint inHint)
        {
            if ((inModificationType & UMXCommandModificationType.EdMesh) == UMXCommandModificationType.EdMesh)
            {
                MeshBuildVersion.RefreshVersion(inHint);
                GetEdMesh().UpdateAllLoopPosNormalUVs(inHint);
            }

            if ((inModificationType & UMXCommandModificationType.RiggingTree) == UMXCommandModificationType.RiggingTree)
            {
                OnRiggingActivated(EventArgs.Empty);
            }

            if ((inModificationType & UMXCommandModificationType.Materials) == UMXCommandModificationType.Materials)
            {
                GetModeler()?.RefreshMaterials();
            }
        }

        public EdElemSelection GetSelection()
        {
            return ElemSelection;
        }

        public EditorMeshes GetEditorMeshes()
        {
            return editorMeshes;
        }

        /// <summary>
        /// Both lists come from the EdMesh's MeshCache and throw when there is no EdMesh.
        /// </summary>
        public List<int> OnlyVertices => GetEdMesh().MeshCache.OnlyVertices;
        public List<int> OnlyEdges => GetEdMesh().MeshCache.OnlyEdges;

        public EdBuildVersion GetBuildVersion()
        {
            return GetEdMesh().BuildVersion;
        }

        /// <summary>
        /// The getter and setter test different conditions: the getter uses SaveData whenever it
        /// exists, while the setter writes to SaveData only when the chain through its
        /// RenderableBuildVersion gives a non-null value, and otherwise to buildRenderableTemp.
        /// </summary>
        public EdBuildVersion RenderableBuildVersion
        {
            get
            {
                if (GetModeler()?.SaveData == null)
                {
                    return buildRenderableTemp;
                }

                return GetModeler().SaveData.RenderableBuildVersion;
            }
            set
            {
                if (GetModeler()?.SaveData?.RenderableBuildVersion != null)
                {
                    GetModeler().SaveData.RenderableBuildVersion = value;
                }
                else
                {
                    buildRenderableTemp = value;
                }
            }
        }

        /// <summary>
        /// Maps each index in sourceMaterials to an index in this mesh's Materials, reusing a
        /// material already present and appending one that is not. A null entry is looked up as
        /// null and, if not found, appended as EditorMaterials.DefaultMaterial. Example: with
        /// Materials [A, B] and sources [B, C, C], B maps 0→1, C is appended and maps 1→2, and the
        /// second C is then found, so 2→2. It needs a modeller, because Materials is null without
        /// one.
        /// </summary>
        public Dictionary<int, int> JoinMaterial(List<Material> sourceMaterials)
        {
            var materialTranslateTable = new Dictionary<int, int>();
            for (int i = 0; i < sourceMaterials.Count; i++)
            {
                int sameMaterialIndex = Materials.IndexOf(sourceMaterials[i]);
                if (sameMaterialIndex != -1)
                {
                    materialTranslateTable.Add(i, sameMaterialIndex);
                    continue;
                }

                // The count is read before Add, so it is the index the new entry will get.
                int materialCount = Materials.Count;

                if (sourceMaterials[i] != null)
                {
                    Materials.Add(sourceMaterials[i]);
                }
                else
                {
                    Materials.Add(EditorMaterials.DefaultMaterial);
                }

                materialTranslateTable.Add(i, materialCount);
            }

            return materialTranslateTable;
        }
        
        /// <summary>
        /// Passes the modeller transform, both root bones and every bone's transform and pose TRS
        /// to the mesh cache, which recomputes its bone indices from them.
        /// </summary>
        public void UpdateBoneIndices()
        {
            GetEdMesh().MeshCache.UpdateBoneIndices(GetModeler().transform, RootBone, SkinedMeshRendererRootBone,
                RiggingData.AllBonesTransform, RiggingData.AllBonesPoseTRS);
        }

        /// <summary>
        /// Checks the renderable version against the last operated version and lets BuildCheck
        /// change the caller's hint by reference.
        /// </summary>
        public void UpdateBuildVersion(ref EdBuildHint inHint)
        {
            RenderableBuildVersion.BuildCheck(OperatedBuildVersion, ref inHint);
        }

        /// <summary>
        /// The operated mesh is set to the same EdMesh instance, not a copy, so later changes to it
        /// also change the serialized mesh.
        /// </summary>
        public void ComplieOperatedMesh(EdBuildHint inHint)
        {
            SetOperatedMesh(GetEdMesh());
            CompileRiggingMesh(inHint);
        }

        /// <summary>
        /// Runs only while rigging is enabled. It raises RiggingBindUpdated through
        /// UpdateRiggingMeshRender and marks the operated mesh as a rigging mesh when it has bone
        /// weights. operatedEdMesh must be set first, as ComplieOperatedMesh does.
        /// </summary>
        private void CompileRiggingMesh(EdBuildHint inHint)
        {
            if (EnableRiggingData)
            {
                UpdateRiggingMeshRender();
                EdMesh edMesh = operatedEdMesh;
                if (edMesh.IsBoneWeightsEnabled())
                {
                    edMesh.EnableBoneWeights();
                    edMesh.IsRiggingMesh = true;
                }
            }
        }

        public EdMesh GetOperatedEdMesh()
        {
            return operatedEdMesh;
        }

        public void SetOperatedMesh(EdMesh edMesh)
        {
            operatedEdMesh = edMesh;
        }

        /// <summary>
        /// Gives the source mesh its own build-version GUID (made once, kept with the object), so
        /// that a renderable mesh built from another mesh or from nothing counts as stale.
        /// </summary>
        public void InitVersion()
        {
            // The GUID is made only once, so repeated calls keep the same identity.
            if (string.IsNullOrEmpty(sourceGUID))
            {
                sourceGUID = Guid.NewGuid().ToString();
            }

            // Stamps the mesh only when one exists and its GUID differs, so calling this before
            // every build changes nothing after the first time.
            if (GetEdMesh() != null && MeshBuildVersion.ModifierGUID != sourceGUID)
            {
                MeshBuildVersion.ModifierGUID = sourceGUID;
            }
        }

        /// <summary>
        /// Called on the copy that Instantiate made for a cloned modeller: the copy takes its own
        /// EdMesh and GUID and binds its selection and rigging to the new owner.
        /// </summary>
        internal void OnDuplicate(CyneZaEditableMesh inModeler)
        {
            Modeler = inModeler;

            // The copy from Instantiate still points at the original's EdMesh; cloning into a new
            // instance stops the two assets from editing the same mesh.
            if (edMesh != null)
            {
                var clonedMesh = CreateInstance<EdMesh>();
                edMesh.Clone(clonedMesh, true);
                edMesh = clonedMesh;
            }

            // Clearing the GUID makes InitVersion create a new one and restamp the cloned mesh
            // with it.
            sourceGUID = string.Empty;
            InitVersion();

            // Rebinding after the clone makes the selection use the new EdMesh and not the
            // original's.
            elemSelection.SetModeler(inModeler);
            elemSelection.SetEdMesh(edMesh);

            // Bone transforms are moved to the new owner only when rigging is enabled; otherwise
            // the rigging data is left as copied.
            if (enableRiggingData)
            {
                riggingData.OnDuplicate(inModeler.transform);
            }
        }

        /// <summary>
        /// InitVersion runs first, so the GUID is part of the copied version. The chained
        /// assignment copies MeshBuildVersion into the operated mesh and lastOperatedBuildVersion.
        /// operatedEdMesh must be set or this throws.
        /// </summary>
        public void SetOperatedBuildVersion()
        {
            InitVersion();
            lastOperatedBuildVersion = operatedEdMesh.BuildVersion = MeshBuildVersion;
        }

        /// <summary>
        /// Unlike the overload with no arguments, this does not call InitVersion, so the given
        /// version is stored exactly as passed.
        /// </summary>
        public void SetOperatedBuildVersion(EdBuildVersion inVersion)
        {
            lastOperatedBuildVersion = operatedEdMesh.BuildVersion = inVersion;
        }

        /// <summary>
        /// Returns the cached face mesh without rebuilding it, unlike GetPickingMesh, and without a
        /// null check on the entry.
        /// </summary>
        public virtual Mesh GetFaceEditorMesh()
        {
            return editorMeshes.GetEditorMesh(EditorMeshes.EditorMeshIndex.Face).editorMesh;
        }

        /// <summary>
        /// Stamps the version GUID, then lets the modeller build, passing on whether the topology
        /// changed.
        /// </summary>
        public void Build(bool bTopologyChanged)
        {
            InitVersion();
            GetModeler().Build(bTopologyChanged);
        }

        /// <summary>
        /// Marks the EdMesh dirty with the hint first, refreshing its version and loop data, and
        /// then builds without a topology change.
        /// </summary>
        public void Build(EdBuildHint hint)
        {
            InitVersion();
            SetDirty(UMXCommandModificationType.EdMesh, hint);
            GetModeler().Build(false);
        }

        #endregion

        #region picking

        Transform IElemPickerMethods.GetTM()
        {
            return GetModeler().transform;
        }

        private bool applyAnimation;

        /// <summary>
        /// Rebuilds the face mesh from the current EdMesh and selection on every call, and records
        /// ApplyAnimation for the picker; returns null when the face entry is missing.
        /// </summary>
        public Mesh GetPickingMesh()
        {
            editorMeshes.BuildFace(GetEdMesh(), GetSelection());
            applyAnimation = editorMeshes.ApplyAnimation;
            return editorMeshes.GetEditorMesh(EditorMeshes.EditorMeshIndex.Face)?.editorMesh;
        }

        #endregion

        #region meshUsed

        /// <summary>
        /// False when there is no EdMesh; otherwise the EdMesh decides.
        /// </summary>
        internal bool IsUsed()
        {
            return edMesh != null && edMesh.IsUsed();
        }

        #endregion

        #region riggingData

        public RiggingData RiggingData => this.riggingData;

        public Transform RootBone => this.RiggingData?.RootBone;

        public Transform SkinedMeshRendererRootBone => this.RiggingData?.SkinnedMeshRendererRootBone;

        public bool EnableRiggingData => enableRiggingData;

        /// <summary>
        /// Does nothing when rigging is already enabled. The mesh is marked dirty before the flag
        /// is set. Transforms are then resolved from the stored bone names under the modeller, so
        /// RiggingActivate sees the flag on and adds bone weights if they are missing.
        /// </summary>
        public void LoadRiggingData()
        {
            if (!enableRiggingData)
            {
                SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.All);
                enableRiggingData = true;

                riggingData.InitTransformsFromBoneNames(GetModeler().transform);
                RiggingActivate();
                UpdateBoneData();
            }
        }

        public void InitRiggingTrasnform()
        {
            riggingData.InitRootBoneName(GetModeler().transform);
        }

        /// <summary>
        /// A null root bone or skinned-mesh root bone keeps the one already stored in the rigging
        /// data; like LoadRiggingData, it does nothing while rigging is enabled.
        /// </summary>
        public void EnableRigging(Transform inModelTransform, Transform inRootBone = null,
            Transform inSkinnedMeshRendererRootBoneRootBone = null)
        {
            if (!enableRiggingData)
            {
                SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.All);
                enableRiggingData = true;
                
                if (inRootBone == null)
                    inRootBone = riggingData.RootBone;
                if (inSkinnedMeshRendererRootBoneRootBone == null)
                    inSkinnedMeshRendererRootBoneRootBone = riggingData.SkinnedMeshRendererRootBone;

                riggingData.SetTranform(inModelTransform, inRootBone, inSkinnedMeshRendererRootBoneRootBone);
                RiggingActivate();
                UpdateBoneData();
            }
        }

        /// <summary>
        /// With the flag cleared, RiggingActivate clears the mesh's bone indices and turns its bone
        /// weights off.
        /// </summary>
        public void DisableRigging()
        {
            if (enableRiggingData)
            {
                SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.All);
                enableRiggingData = false;
                RiggingActivate();
                UpdateBoneData();
            }
        }

        /// <summary>
        /// Null when no bone is selected or the selected bone is not in AllBonesTransform.
        /// </summary>
        public Transform SelectedAllBone
        {
            get
            {
                int boneIndex = SelectedAllBoneIndex;
                if (boneIndex == -1)
                {
                    return null;
                }

                return RiggingData.AllBonesTransform[boneIndex];
            }
        }

        /// <summary>
        /// Searches every other bone and returns the first one that UMXUtility.MirrorBone pairs
        /// with the selected bone's name; returns null when nothing is selected or no bone matches.
        /// </summary>
        public Transform SelectSymmetricBone
        {
            get
            {
                int boneIndex = SelectedAllBoneIndex;
                if (boneIndex == -1)
                {
                    return null;
                }

                var boneName = this.RiggingData.AllBonesTransform[boneIndex].name;
                var index = -1;
                for (var i = 0; i < this.RiggingData.AllBonesTransform.Length; i++)
                {
                    if (i == boneIndex)
                    {
                        continue;
                    }

                    if (UMXUtility.MirrorBone(boneName, this.RiggingData.AllBonesTransform[i].name))
                    {
                        return this.RiggingData.AllBonesTransform[i];
                    }
                }

                if (index == -1)
                {
                    return null;
                }

                return this.RiggingData.AllBonesTransform[boneIndex];
            }
        }

        /// <summary>
        /// Looks up the first selected bone's transform in AllBonesTransform; gives -1 when nothing
        /// is selected, the array is null or the transform is not found. BoneTree must exist.
        /// </summary>
        public int SelectedAllBoneIndex
        {
            get
            {
                var selectedBones = this.RiggingData.BoneTree.SelectedBones;
                var boneIndex = -1;

                if (selectedBones.Any() && this.RiggingData.AllBonesTransform != null)
                {
                    boneIndex = Array.IndexOf(this.RiggingData.AllBonesTransform, selectedBones.First()?.transform);
                }

                return boneIndex;
            }
        }

        public RiggingMeshRender RiggingMeshRender => riggingMeshRender;

        public Transform RootBoneField => RootBone;

        //변경 되었을때
        public event EventHandler RiggingAcivate;

        //본의 태이블이 변경 되었을때
        public event EventHandler RiggingBindUpdated;

        /// <summary>
        /// Raised by SelectChanged; its handlers get null event args.
        /// </summary>
        public event EventHandler RiggingSelectionUpdated;
        public event EventHandler RiggingRootBoneChanged;

        /// <summary>
        /// Raised by SetBoneExcludeWeight and SetIKTarget with null event args, and only when the
        /// bone index is valid.
        /// </summary>
        public event EventHandler RiggingBoneExcludeWeightChanged;

        public event EventHandler RiggingBoneIKTargetChanged;

        public Transform SkinedMeshRendererRootBoneField => SkinedMeshRendererRootBone;

        /// <summary>
        /// Binds the rigging renderer to the modeller and invalidates it. It also subscribes to
        /// root-bone changes so RootBoneChanged can rebuild and notify.
        /// </summary>
        private void InitRiggingMeshResoruce()
        {
            this.RiggingMeshRender.SetModeler(GetModeler());
            this.RiggingMeshRender.Invalidate();
            this.RiggingData.RiggingRootBoneChanged += RiggingData_RiggingRootBoneChanged;
        }

        /// <summary>
        /// Rigging is brought in line with the flag before the build, and listeners are notified
        /// after it, so they see the built result.
        /// </summary>
        public void UpdateRiggingBuild(bool bTopologyChanged = false)
        {
            RiggingActivate();
            Build(bTopologyChanged);
            OnRiggingUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Handles two cases. When rigging is enabled but the mesh has no bone weights, it builds
        /// the bone tree and default poses if there are no bind bones, then sets the default weight
        /// and enables weights. When rigging is disabled, bone indices are always cleared and
        /// weights are disabled if present. When rigging is enabled and weights already exist,
        /// nothing happens.
        /// </summary>
        private void RiggingActivate()
        {
            bool bChanged = false;

            if (!GetEdMesh().IsBoneWeightsEnabled() && enableRiggingData)
            {
                if (GetEdMesh().MeshCache.BindBones == null || GetEdMesh().MeshCache.BindBones.Length == 0)
                {
                    this.RiggingData.SetTranform(GetModeler().transform, this.RiggingData.RootBone);
                    this.RiggingData.BuildBoneTree();
                    this.RiggingData.SetAllBones();
                    this.RiggingData.RebindDefaultPoses();
                }

                this.UpdateDefaultBindBoneWeight();
                GetEdMesh().EnableBoneWeights();
                OnRiggingActivated(EventArgs.Empty);
                bChanged = true;
            }

            if (!enableRiggingData)
            {
                GetEdMesh().MeshCache.ClearBoneIndices();

                if (GetEdMesh().IsBoneWeightsEnabled())
                {
                    GetEdMesh().DisableBoneWeights();
                    OnRiggingActivated(EventArgs.Empty);
                }

                // Set on every call while rigging is off, even when weights were already disabled,
                // so the renderer's bone tree is refreshed each time.
                bChanged = true;
            }

            if (bChanged)
            {
                UpdateBoneData();
            }
        }

        /// <summary>
        /// Clears the mesh's bone weights and the rigging data, then points the rigging back at the
        /// modeller transform with the current root bone, and notifies listeners.
        /// </summary>
        public void ClearRiggingData()
        {
            GetEdMesh().ClearBoneWeights();
            riggingData.ClearRiggingData();
            riggingData.SetTranform(GetModeler().transform, riggingData.RootBone);
            OnRiggingActivated(EventArgs.Empty);
        }

        private void RiggingData_RiggingRootBoneChanged(object sender, EventArgs e)
        {
            RootBoneChanged();
        }

        /// <summary>
        /// False when rigging is disabled, without asking the rigging data.
        /// </summary>
        public bool IsDetectRiggingChange()
        {
            return EnableRiggingData && this.RiggingData.IsDetectChange(GetModeler());
        }

        private void UpdateBoneData()
        {
            this.RiggingMeshRender.SetBoneTree(this.RiggingData.BoneTree);
        }

        /// <summary>
        /// Binds every vertex by default fully to the skinned-mesh-renderer root bone: if that bone
        /// has index 3, the default is boneIndex0 = 3, weight0 = 1, and the other three slots have
        /// index -1 and weight 0. Nothing changes when there is no EdMesh or the bone is not found.
        /// </summary>
        public void UpdateDefaultBindBoneWeight()
        {
            var boneIndex = this.RiggingData.GetBoneIndex(SkinedMeshRendererRootBoneField);
            if (GetEdMesh() != null && boneIndex > -1)
            {
                GetEdMesh().VertexPool.defaultBindBoneWeight = new BoneWeight()
                {
                    boneIndex0 = boneIndex,
                    boneIndex1 = -1,
                    boneIndex2 = -1,
                    boneIndex3 = -1,
                    weight0 = 1,
                    weight1 = 0,
                    weight2 = 0,
                    weight3 = 0,
                };
            }
        }

        /// <summary>
        /// Highlights the first given bone, or none for an empty sequence; the sequence is
        /// enumerated twice, by Any and First.
        /// </summary>
        public void SelectChanged(IEnumerable<Transform> bones)
        {
            if (bones.Any())
            {
                this.RiggingMeshRender.selectedBone = bones.First();
            }
            else
            {
                this.RiggingMeshRender.selectedBone = null;
            }

            RiggingSelectionUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// Writes to the rigging renderer of the modeller's SourceMesh; when symmetry is off, the
        /// highlight is cleared.
        /// </summary>
        public void UpdateSymmetry(bool symmetryMode)
        {
            GetModeler().SourceMesh.RiggingMeshRender.symmetricBone =
                symmetryMode ? SelectSymmetricBone : null;
        }

        /// <summary>
        /// False removes the AutoWeight extra data from the bone completely. True creates it with
        /// Init and IsExclude set, or sets IsExclude on an existing entry. Index -1 does nothing
        /// and raises no event.
        /// </summary>
        public void SetBoneExcludeWeight(int selectedBoneIndex, bool value)
        {
            if (this.RiggingData != null && selectedBoneIndex != -1)
            {
                if (value == false)
                {
                    this.RiggingData.RiggingExtraDataCollection[selectedBoneIndex]
                        .RemoveExtraData<AutoWeightBoneExtraData>();
                }
                else
                {
                    var extraData = this.RiggingData.RiggingExtraDataCollection[selectedBoneIndex]
                        .GetExtraData<AutoWeightBoneExtraData>();
                    if (extraData == null)
                    {
                        extraData = new AutoWeightBoneExtraData();

                        extraData.Init();
                        extraData.IsExclude = true;

                        this.RiggingData.RiggingExtraDataCollection[selectedBoneIndex].SetExtraData(extraData);
                    }
                    else
                    {
                        extraData.IsExclude = value;
                    }
                }

                RiggingBoneExcludeWeightChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// New IK data gets a pole position from the bone, its parent and its grandparent, so the
        /// bone needs two ancestors. The parent joint is projected onto the line from grandparent
        /// to bone. If the joint is off that line, the pole is half a unit from the joint, away
        /// from the line. Example: grandparent (0,2,0), parent (0,1,0.2), bone (0,0,0) projects to
        /// (0,1,0), so the pole is (0,1,0.7). Existing data only gets IsIKTarget updated; its pole
        /// is kept.
        /// </summary>
        public void SetIKTarget(Transform bone, bool value)
        {
            var selectedBoneIndex = Array.IndexOf(this.RiggingData.AllBonesTransform, bone);
            if (this.RiggingData != null && selectedBoneIndex != -1)
            {
                var ikBoneExtraData =
                    this.RiggingData.RiggingExtraDataCollection[selectedBoneIndex].GetExtraData<IKBoneExtraData>();
                if (ikBoneExtraData == null)
                {
                    var bTransform = this.RiggingData.AllBonesTransform[selectedBoneIndex];

                    ikBoneExtraData = new IKBoneExtraData();
                    ikBoneExtraData.IsIKTarget = value;

                    // 폴 포지션 찍기
                    var p1 = bTransform.parent.parent.position;
                    var p2 = bTransform.parent.position;
                    var p = bTransform.position;

                    var x = PointOnLine(p1, p, p2);

                    // For a straight chain, such as grandparent (0,2,0), parent (0,1,0) and bone
                    // (0,0,0), the distance is 0 and 0 > 1 is false, so Vector3.back is used and
                    // the pole is (0,1,-0.5).
                    var pp2 = p2 + ((Vector3.Distance(x, p2) < 0.01f)
                        ? (Mathf.Abs((p - p1).x) > Mathf.Abs((p2 - p1).y) ? Vector3.forward : Vector3.back)
                        : Vector3.Normalize(p2 - x)) * 0.5f;

                    ikBoneExtraData.polePosition = pp2;

                    this.RiggingData.RiggingExtraDataCollection[selectedBoneIndex].SetExtraData(ikBoneExtraData);
                }
                else
                {
                    ikBoneExtraData.IsIKTarget = value;
                }

                RiggingBoneIKTargetChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Projects p onto the line through p1 and p2 with t = dot(p−p1, d) / dot(d, d), where d =
        /// p2−p1. Example: p1 (0,0,0), p2 (2,0,0), p (1,1,0) gives t = 2/4 = 0.5, so the result is
        /// (1,0,0). When p1 equals p2, the denominator is zero and the float division gives NaN.
        /// </summary>
        static Vector3 PointOnLine(Vector3 p1, Vector3 p2, Vector3 p)
        {
            return p1 + (p2 - p1) * (Vector3.Dot(p - p1, p2 - p1) / Vector3.Dot(p2 - p1, p2 - p1));
        }

        public void UpdatetPolePosition(int selectedBoneIndex, Vector3 position)
        {
            if (this.RiggingData != null && selectedBoneIndex != -1)
            {
                var ikBoneExtraData =
                    this.RiggingData.RiggingExtraDataCollection[selectedBoneIndex].GetExtraData<IKBoneExtraData>();
            }
        }

        /// <summary>
        /// Reads the selection from the bone tree, unlike SelectChanged, which takes its bones as
        /// an argument, and raises TreeViewSelectionChange rather than RiggingSelectionUpdated.
        /// </summary>
        public void OnSelectChanged()
        {
            var selectedBone = this.RiggingData.BoneTree.SelectedBones;

            if (selectedBone.Any())
            {
                this.RiggingMeshRender.selectedBone = selectedBone.First().transform;
            }
            else
            {
                this.RiggingMeshRender.selectedBone = null;
            }

            TreeViewSelectionChange?.Invoke();
        }

        internal void OnRiggingActivated(EventArgs e)
        {
            RiggingAcivate?.Invoke(this, e);
        }

        private void OnRiggingUpdated(EventArgs e)
        {
            RiggingBindUpdated?.Invoke(this, e);
        }

        public void OnRootBoneChanged(EventArgs e)
        {
            RiggingRootBoneChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Rebuilds only when a root bone exists, but always raises RiggingRootBoneChanged.
        /// </summary>
        void RootBoneChanged()
        {
            if (RootBone != null)
            {
                UpdateRiggingBuild();
            }

            OnRootBoneChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds the rigging around the new root bones. Bind bone names are stored relative to
        /// sourceRootBone, default poses are rebound, and then the supplied poses replace them.
        /// Next the mesh's bind bone ids are reindexed and listeners are notified. Last, a valid
        /// humanoid Animator on the source root has its avatar copied into the bone extra data and
        /// rebuilt on the new root.
        /// </summary>
        public void UModelerizeBonesData(Transform sourceRootBone, Transform newRootbone, Transform newSkinnedMeshRootbone, Transform[] bindSourceBones, Matrix4x4[] bindPoses)
        {
            this.RiggingData.ClearRiggingData();

            this.RiggingData.SetTranform(GetModeler().transform, newRootbone.transform, newSkinnedMeshRootbone);
            this.RiggingData.BuildBoneTree();
            this.RiggingData.SetAllBones();
            // model에서 sourceRoot(sourceSkinnedMeshRoot) 를 기준으로 전부 결정.
            this.RiggingData.SetBindBonesName(sourceRootBone, bindSourceBones.ToList());
            
            BuildBindPoses();

            //Animator의 BindPose에 맵핑
            if (bindPoses != null && bindPoses.Length == bindSourceBones.Length)
            {
                var relativePath = new PathData[bindSourceBones.Length];
                for (var i = 0; i < relativePath.Length; i++)
                {
                    relativePath[i] = (PathData.GetRelativePath(sourceRootBone, bindSourceBones[i]));
                }

                SetPoseTRS(relativePath, bindPoses, bindSourceBones);
            }

            //bind 본 id 업데이트
            this.RiggingData.ReindexBindBones(GetEdMesh());
            OnRootBoneChanged(EventArgs.Empty);

            //아바타 데이터가 있으면 맵핑
            var sourceAnimator = sourceRootBone.GetComponent<UnityEngine.Animator>();
            if (sourceAnimator != null && sourceAnimator.avatar != null && sourceAnimator.avatar.isValid &&
                sourceAnimator.avatar.isHuman)
            {
                var humanAvatar = sourceAnimator.avatar;
                this.RiggingData.AvatarData.GetAvartaData(humanAvatar.humanDescription);

                for (int i = 0; i < humanAvatar.humanDescription.skeleton.Length; i++)
                {
                    var boneIndex = this.RiggingData.GetBoneIndex(humanAvatar.humanDescription.skeleton[i].name);
                    if (boneIndex == -1)
                    {
                        // A skeleton entry that matches no bone can still match the source root:
                        // "Armature(Clone)" with "(Clone)" removed equals a root named "Armature",
                        // so it maps to bone index 0. Other unmatched entries are skipped.
                        if (sourceRootBone.name == humanAvatar.humanDescription.skeleton[i].name.Replace("(Clone)", ""))
                            boneIndex = 0;
                        else
                            continue;
                    }

                    var skeleton = new AvatarSkeletonExtraData();
                    skeleton.GetAvatarSkeletonData(humanAvatar.humanDescription.skeleton[i]);
                    this.RiggingData.RiggingExtraDataCollection[boneIndex].SetExtraData(skeleton);
                }

                for (int i = 0; i < humanAvatar.humanDescription.human.Length; i++)
                {
                    // Human bone entries whose bone name is not found are skipped.
                    var boneIndex = this.RiggingData.GetBoneIndex(humanAvatar.humanDescription.human[i].boneName);
                    if (boneIndex != -1)
                    {
                        var headData = new AvatarHumanBoneExtraData();
                        headData.GetAvatarData(humanAvatar.humanDescription.human[i]);
                        this.RiggingData.RiggingExtraDataCollection[boneIndex].SetExtraData(headData);
                    }
                }

                // In this branch newRootbone must carry an Animator, and GetHumanDescription must
                // return a value, because both are used without a check.
                var animator = newRootbone.GetComponent<Animator>();
                var humanDesc = this.RiggingData.GetHumanDescription();
                animator.avatar = AvatarBuilder.BuildHumanAvatar(newRootbone.gameObject, humanDesc.Value);
                if (animator.avatar.isValid == false)
                {
                    Debug.LogWarning("Avatar is Invalied.");
                }
            }
        }

        /// <summary>
        /// These wrappers do nothing when RiggingData is null and otherwise pass straight to it.
        /// </summary>
        public void BuildBindPoses()
        {
            if (this.RiggingData != null)
            {
                this.RiggingData.RebindDefaultPoses();
            }
        }

        public void SetPoseTRS(PathData[] bonePathes, Matrix4x4[] defulatPoses, Transform[] bindSourceBones)
        {
            if (this.RiggingData != null)
            {
                this.RiggingData.SetPoseTRS(bonePathes, defulatPoses, bindSourceBones);
            }
        }

        public void ResetPoses()
        {
            if (this.RiggingData != null)
            {
                this.RiggingData.ResetPoses();
            }
        }

        /// <summary>
        /// Does no work itself beyond raising RiggingBindUpdated.
        /// </summary>
        public void UpdateRiggingMeshRender()
        {
            OnRiggingUpdated(EventArgs.Empty);
        }

        #endregion
    }
}
