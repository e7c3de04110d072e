/*
 * Keeps an editable mesh on a scene object and turns it into the rendered mesh. When the component
 * is enabled and the activation check passes, it attaches the material collection, creates the
 * source mesh and modifier stack if they are absent, restores them from the saved object data, and
 * builds. Build compares the build versions of the source mesh, each enabled operator modifier and
 * the rendered output. It recompiles the modifier stack and rewrites the renderable mesh only when
 * one of them is out of date. The source mesh, modifier stack, material list and per-slot
 * texture-paint data are shared state that loading, saving, cloning, enabling and disabling all
 * read or swap, and PrepareSave must always be paired with PostSave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenrovik.UModeler;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.UI;
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable 0414, 0110, 0108

namespace Zenrovik.CyneZa.Runtime
{
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [AddComponentMenu("")]
    public partial class CyneZaEditableMesh : MonoBehaviour, ISerializationCallbackReceiver, INotifyPropertyChanged
    {
        #region Static Construct
        /// <summary>
        /// Signature of the static hook that SetDirty calls after every modification, with the mesh
        /// and the modification flags.
        /// </summary>
        public delegate void EdMeshModifiedDelegate(EdMesh edMesh, UMXCommandModificationType modificationType);
        /// <summary>
        /// Signature of the static activation check; IsCheckActivate returns false for every
        /// instance while no handler of this type is assigned.
        /// </summary>
        public delegate bool ActivateModelerDelegate(CyneZaEditableMesh modeler);
        #endregion

        #region Static Event
        /// <summary>
        /// Raised from Awake, with the component as sender, for every instance that passes the
        /// activation check.
        /// </summary>
        public static event EventHandler Awaked;
        /// <summary>
        /// Raised from OnDestroy for activated instances, before any disposal work runs.
        /// </summary>
        public static event EventHandler Destoyed;
        #endregion

        #region Event
        /// <summary>
        /// Raised at the end of RunEnable, after loading and painting setup.
        /// </summary>
        public event EventHandler Enabled;
        /// <summary>
        /// Raised from OnDisable, from OnDestroy's disposal path when still enabled, and from
        /// InvokeRefresh.
        /// </summary>
        public event EventHandler Disabled;
        /// <summary>
        /// Raised by InvokeEnteredEventHandler after the current modifier has entered.
        /// </summary>
        public event EventHandler Entered;
        public event EventHandler Exited;
        /// <summary>
        /// Raised from OnDestroy's disposal path and from InvokeRefresh.
        /// </summary>
        public event EventHandler Disposed;
        /// <summary>
        /// Raised only at the end of a Build that actually rebuilt the renderable mesh.
        /// </summary>
        public event EventHandler Built;
        /// <summary>
        /// Fed by the property object through InvokePropertyChangedEvent, which the constructor
        /// subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Fields
        /// <summary>
        /// Set by RunEnable and cleared by OnDisable or OnDestroy; OnDisable does its release work
        /// only while this is true, so a second disable does not release again.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// When true, OnDestroy runs its full disposal path even if the scene is not closing.
        /// </summary>
        internal bool isPrefabInternal = false;

        /// <summary>
        /// Set once OnDestroy has disposed the property object and unregistered this instance.
        /// </summary>
        internal bool isDisposedInternal = false;

        /// <summary>
        /// Returns the serialized list field itself, not a copy.
        /// </summary>
        public List<Material> MaterialsList => materials;


        /// <summary>
        /// Unity deserialization overwrites the constructor's fresh GUID with the saved one, so
        /// this identifier persists across reloads; ID parses it.
        /// </summary>
        public string GUID => guid;

        internal bool isDetectRiggingChanged = false;

        #endregion

        #region Internal Field
        /// <summary>
        /// Returns a reference to the serialized field, so callers can replace the hotspot object
        /// in place.
        /// </summary>
        public ref CyneZaHotspot HotspotObject => ref hotspotObject;
        #endregion

        #region Local Settngs Fields
        [SerializeField]
        private bool isRiggingEnabled;

        [SerializeField]
        private bool isPaintingEnabled;

        /// <summary>
        /// Output mesh wrapper; RunEnable replaces it with a new instance on each enable, and
        /// GetRenderableMesh initialises it when it has no shared mesh.
        /// </summary>
        [SerializeField]
        private RenderableMesh renderableMesh;

        /// <summary>
        /// Holds the editable mesh together with its selection, materials, rigging data and build
        /// versions; it is null after ResetSourceMesh and between PrepareSave and PostSave.
        /// </summary>
        [SerializeReference]
        private SourceMesh sourceMesh;

        /// <summary>
        /// Per-object options; Build reads RecalculateTangents from here.
        /// </summary>
        [SerializeField]
        public CyneZaEditableMeshOptions localOptions;
        #endregion

        #region Internal Serialize Fields

        [SerializeField]
        internal CyneZaHotspot hotspotObject;

        /// <summary>
        /// The hotspot layout and UV channels that the hotspot UVs were last built for; Update
        /// follows the layout's changes while the modeller uses it.
        /// </summary>
        private CyneZaHotspot takenHotspot;
        private byte takenHotspotChannel;
        #endregion

        #region   SaveData
        /// <summary>
        /// Snapshot that LoadUMXObjectData restores from; when it is non-null, loading runs and its
        /// DataVersion selects the older-format migration steps.
        /// </summary>
        [SerializeReference]
        private UMXObjectData saveData;
        public UMXObjectData SaveData 
        {
            get { return this.saveData; }
            // Only when no save data is held yet and a source mesh exists does the incoming data
            // take the source mesh's renderable build version; replacing existing data, or
            // assigning before a source mesh exists, leaves the value's version untouched.
            set
            {
                if (this.saveData == null && value != null && this.SourceMesh != null)
                {
                    var renderableVersion = this.SourceMesh.RenderableBuildVersion;
                    value.RenderableBuildVersion = renderableVersion;
                }

                this.saveData = value;
            }
        }
        /// <summary>
        /// Set by SetDirty and by every Build that actually rebuilds; nothing in this class clears
        /// it.
        /// </summary>
        [field: SerializeField]
        public bool IsDirtySaveData { get; set; } = false;
        #endregion

        #region Local Settings Properties

        /// <summary>
        /// Written through the property object, whose PropertyChanged this component forwards;
        /// RunEnable instead writes the field directly.
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            private set { this.obj.SetField(ref this.isEnabled, value); }
        }

        public bool IsRiggingEnabled
        {
            get { return this.isRiggingEnabled; }
            set { this.obj.SetField(ref this.isRiggingEnabled, value); }
        }

        public bool IsPaintingEnabled
        {
            get { return this.isPaintingEnabled; }
            private set { this.obj.SetField(ref this.isPaintingEnabled, value); }
        }

        /// <summary>
        /// Wraps the serialized material list that the constructor passes in.
        /// </summary>
        public MaterialCollection Materials => this.materialCollection;

        public UMXModifierCollection Modifiers => this.modifierStack;

        public TexturePaintDataCollection PaintingDatas => this.paintingDataCollection;

        #endregion

        #region Local Setting Private Data
        [SerializeField]
        private string currentEditor = string.Empty;
        #endregion

        #region CyneZaEditableMesh Temp Private Data
        /// <summary>
        /// One builder per component; Build uses it to write the operated mesh into the renderable
        /// mesh.
        /// </summary>
        private readonly UMXBuilder builder = new UMXBuilderBasic();

        #endregion
        #region Internal Serialize Fields
        /// <summary>
        /// Internal Data for Enable Materials
        /// </summary>
        [SerializeField]
        private List<Material> materials = new List<Material>();

        [SerializeField]
        public List<string> materialsPath = new List<string>();

        /// <summary>
        /// Keeps the material collection's selected index while the component is disabled:
        /// OnDisable copies it out, RunEnable restores it, and the CurrentIndex change handler
        /// keeps it current; -1 means no selection.
        /// </summary>
        [SerializeField]
        private int currentMaterialIndex = -1;

        /// <summary>
        /// Identifier handed to the renderable mesh; GetRendererGUID creates it on first request
        /// and OnClone renews it, so a copy does not share its original's value.
        /// </summary>
        [SerializeField]
        private string sourceMeshRendererGUID = string.Empty;

        [SerializeField]
        private string guid = string.Empty;

        #endregion

        #region Internal Public Serialize Fields
        /// <summary>
        /// One entry per material slot, matched by index in RenderMaterials and padded in
        /// LoadUMXObjectData; entries may be null.
        /// </summary>
        [SerializeField]
        public List<TexturePaintData> texturepaintdata = new List<TexturePaintData>();

        /// <summary>
        /// Build, CompileModifiers and GetCollapseMesh all walk this stack from the last element to
        /// the first, so higher indices are applied first.
        /// </summary>
        [SerializeField, FormerlySerializedAs("modifierStack")]
        private UMXModifierCollection modifierStack;

        private List<TexturePaintData> texturepaintdataSaveTemporary = new List<TexturePaintData>();

        /// <summary>
        /// Invoked from Update once per transform change.
        /// </summary>
        public Action OnTransform;

        /// <summary>
        /// Static and shared by all instances; IsCheckActivate consults it.
        /// </summary>
        public static ActivateModelerDelegate CheckActivateDelegate;

        /// <summary>
        /// Static hook invoked by SetDirty on every call, whatever the flags are.
        /// </summary>
        public static EdMeshModifiedDelegate OnEdMeshModifiedDelegate;

        /// <summary>
        /// Set by PrepareSave once it has moved the references aside; PostSave restores the
        /// pushed references only while it is set.
        /// </summary>
        private bool isStackSaving = false;

        /// <summary>
        /// Hold the references that PrepareSave moved out of the serialized fields until PostSave
        /// puts them back.
        /// </summary>
        private SourceMesh sourceMeshPush = null;
        private UMXModifierCollection modifierStackPush = null;

        #region Private ReadOnlys
        /// <summary>
        /// Last activation result seen by CheckPrefabChanged; it starts false, so the first enable
        /// of an activated instance counts as a change.
        /// </summary>
        private bool IsObjectCheckActivate;
        private readonly PropertiesObject obj;
        private readonly MaterialCollection materialCollection;
        private readonly TexturePaintDataCollection paintingDataCollection;

        /// <summary>
        /// Runs for each instance Unity creates, before serialized values are applied: it routes
        /// the property object's notifications to PropertyChanged, wraps the material list and
        /// painting data in collections, and generates a GUID that deserialization may later
        /// replace.
        /// </summary>
        public CyneZaEditableMesh()
        {
            this.obj = new PropertiesObject(this);
            this.obj.Initialize();
            this.obj.PropertyChanged += this.InvokePropertyChangedEvent;

            this.materialCollection = new MaterialCollection(this, this.materials);
            this.paintingDataCollection = new TexturePaintDataCollection(this);

            // Formats the GUID with its default ToString, the hyphenated 36-character form that ID
            // parses back.
            this.guid = string.Format("{0}", Guid.NewGuid());

            UMLogger.Debug(string.Format("{0}: {1} : {2}", nameof(CyneZaEditableMesh), this.guid, this.GetHashCode()), nameof(CyneZaEditableMesh));
        }

        /// <summary>
        /// Linear scan over every loaded component of this type; FindObjectsOfType skips inactive
        /// objects, so those are never found and null is returned.
        /// </summary>
        public static CyneZaEditableMesh FindByInstanceID(int instanceID)
        {
            CyneZaEditableMesh[] modelers = FindObjectsOfType<CyneZaEditableMesh>();
            for (int i = 0; i < modelers.Length; i++)
            {
                if (modelers[i].GetInstanceID() == instanceID)
                    return modelers[i];
            }

            return null;
        }
        #endregion
        #endregion

        #region Public Methods (2)

        /// <summary>
        /// Parses the stored string on every call; Guid.Parse throws FormatException when the
        /// string is not a valid GUID.
        /// </summary>
        public Guid ID
        {
            get { return Guid.Parse(this.guid); }
        }

        public SourceMesh SourceMesh => sourceMesh;

        /// <summary>
        /// Only drops the reference, so a later LoadUMXObjectData that passes its checks creates a
        /// fresh source mesh.
        /// </summary>
        public void ResetSourceMesh()
        {
            this.sourceMesh = null;
        }

        public EdMesh GetEdMesh()
        {
            return this.SourceMesh?.GetEdMesh();
        }

        /// <summary>
        /// The current modifier's own selection wins when it has one; otherwise the source mesh's
        /// selection is returned, or null when there is no source mesh.
        /// </summary>
        public EdElemSelection GetSelection()
        {
            var modifier = this.Modifiers?.CurrentItem;
            if (modifier != null && modifier.GetSelection() != null)
            {
                return modifier.GetSelection();
            }

            return this.SourceMesh?.ElemSelection;
        }

        /// <summary>
        /// Skips the lazy initialisation and old-mesh cleanup that GetRenderableMesh performs.
        /// </summary>
        public RenderableMesh GetRawRenderableMesh()
        {
            return this.renderableMesh;
        }

        public RenderableMesh GetRenderableMesh()
        {
            // The old renderable mesh is read before the initialisation below and reset only when
            // it still holds a shared mesh.
            var oldRenderableMesh = this.SourceMesh?.GetOldRenderableMesh();

            // 새로 add되는 경우
            if (this.renderableMesh.SharedMesh == null)
                this.renderableMesh.Init(this, this.GetRendererGUID());

            if (oldRenderableMesh?.SharedMesh != null)
                this.SourceMesh.ResetOldRenderableMesh();

            return this.renderableMesh;
        }

        public UMXBuilder GetBuilder()
        {
            return this.builder;
        }

        #endregion

        #region Public Methods (5)
        /// <summary>
        /// Writes each raw list element back through the collection's indexer, so the collection's
        /// assignment logic runs for every slot; both are indexed up to the collection's Count.
        /// </summary>
        public void RefreshMaterials()
        {
            for (var i = 0; i < this.Materials.Count; i++)
                this.Materials[i] = this.materials[i];
        }

        public void EnableRigging(bool enable)
        {
            this.IsRiggingEnabled = enable;
        }

        public void EnablePainting(bool enable)
        {
            this.IsPaintingEnabled = enable;
        }

        /// <summary>
        /// Always marks save data dirty and always notifies the static hook; only when the flags
        /// contain the EdMesh bit is the current modifier dirtied with the given hint. Example:
        /// EdMesh combined with other bits passes the mask test, while other bits alone skip the
        /// modifier but still fire the hook.
        /// </summary>
        public void SetDirty(UMXCommandModificationType modificationType, EdBuildHint buildHint, EdMesh edMesh)
        {
            IsDirtySaveData = true;

            if (modificationType != UMXCommandModificationType.None &&
                 ((modificationType & UMXCommandModificationType.EdMesh) == UMXCommandModificationType.EdMesh))
            {
                this.modifierStack?.CurrentItem?.SetDirty(false, buildHint);
            }

            OnEdMeshModifiedDelegate?.Invoke(edMesh, modificationType);
        }

        /// <summary>
        /// Called from the Unity deserialization callback; when the source mesh reports a usable
        /// mesh, it re-links the mesh's iterator cache to that mesh and forwards the notification
        /// to the current selection.
        /// </summary>
        protected virtual void OnAfterDeserialize()
        {
            if (SourceMesh?.CheckEdMesh() == true)
            {
                GetEdMesh().EdMeshIteratorCache.SetEdMesh(GetEdMesh());
                GetSelection().OnAfterDeserialize();
            }
        }

        protected virtual void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Unity's overloaded equality makes this != null false for a destroyed component, so a
        /// destroyed instance reports inactive before the delegate is called.
        /// </summary>
        public bool IsCheckActivate()
        {
            if (CyneZaEditableMesh.CheckActivateDelegate == null)
                return false;

            
            return (this != null) && (this.gameObject != null) && CheckActivateDelegate.Invoke(this);
        }

        /// <summary>
        /// Replaces the renderable mesh with a new instance; GetRenderableMesh initialises it on
        /// next use if its shared mesh is null.
        /// </summary>
        public void InitRenderableMesh()
        {
            this.renderableMesh = new RenderableMesh();
        }

        public void ResetRendererGUID()
        {
            this.sourceMeshRendererGUID = Guid.NewGuid().ToString();
        }

        public int GetCurrentMaterialIndex()
        {
            return this.currentMaterialIndex;
        }

        /// <summary>
        /// Creates an identifier the first time one is requested and returns the same value
        /// afterwards.
        /// </summary>
        public string GetRendererGUID()
        {
            if (string.IsNullOrEmpty(this.sourceMeshRendererGUID))
                this.ResetRendererGUID();

            return this.sourceMeshRendererGUID;
        }

        public void SetRendererGUID(string inSourceMeshRendererGUID)
        {
            this.sourceMeshRendererGUID = inSourceMeshRendererGUID;
        }
        #endregion

        #region Methods (9)

        /// <summary>
        /// Sets up this copy from the source component: it clears save data so loading will not
        /// restore the original's snapshot, instantiates its own source mesh, takes a new renderer
        /// GUID before duplicating the renderable mesh, and lets the source mesh and modifiers
        /// rebind to this owner.
        /// </summary>
        internal virtual void OnClone(CyneZaEditableMesh sourceModelerMesh)
        {
            UMLogger.Debug(string.Format("{0}: {1} : {2}", nameof(OnClone), this.guid, this.GetHashCode()), nameof(CyneZaEditableMesh));

            this.saveData = null;

            if (sourceModelerMesh.SourceMesh != null)
            {
                // Instantiate produces a separate object, so edits to this copy's source mesh go
                // to its own instance.
                this.sourceMesh = UnityEngine.Object.Instantiate(sourceModelerMesh.SourceMesh);
                // The new GUID must exist before DuplicateRenderableMesh, which passes it on.
                this.ResetRendererGUID();
                this.DuplicateRenderableMesh(sourceModelerMesh);

                this.sourceMesh.OnDuplicate(this);
                this.Modifiers.OnDuplicate(this);

                // Before each entry is instantiated, the original's preview brush is flushed into
                // its textures and bitmap layers, so the copy carries the painted state; null
                // entries stay null to keep slot indices aligned with materials.
                if (0 < sourceModelerMesh.texturepaintdata.Count)
                {
                    var cloned = new List<TexturePaintData>();
                    for (int i = 0; i < sourceModelerMesh.texturepaintdata.Count; i++)
                    {
                        if (sourceModelerMesh.texturepaintdata[i] != null)
                        {
                            sourceModelerMesh.texturepaintdata[i].UpdateAllTextureWithPreviewBrush();
                            sourceModelerMesh.texturepaintdata[i].ClearPrewviewBrush();
                            sourceModelerMesh.texturepaintdata[i].UpdateBitmapLayer();

                            cloned.Add(UnityEngine.Object.Instantiate(sourceModelerMesh.texturepaintdata[i]));
                            cloned[i].UpdateLinkSync(this);

                        }
                        else
                            cloned.Add(null);
                    }
                    // The existing list is cleared and refilled from the copies rather than
                    // reassigned.
                    this.texturepaintdata.Clear();
                    for (int i = 0; i < cloned.Count; i++)
                    {
                        this.texturepaintdata.Add(cloned[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Goes through GetRenderableMesh, so the target is initialised before the source's data is
        /// duplicated into it.
        /// </summary>
        public void DuplicateRenderableMesh(CyneZaEditableMesh sourceModelerMesh)
        {
            var renderableMesh = this.GetRenderableMesh();
            renderableMesh?.Duplicate(this, sourceModelerMesh, this.GetRendererGUID());

        }

        /// <summary>
        /// Returns true when a rebuild is needed and fills the hint. The rendered version is
        /// checked against the operated version first, and a mismatch stops the search there.
        /// Otherwise enabled operator modifiers are checked from last to first, each one's input
        /// version against the running version, which then becomes that modifier's output. The
        /// operated version is checked last against the final output. Example: with modifiers A at
        /// index 0 and B at index 1, the checks are mesh vs B's input, B's output vs A's input,
        /// then operated vs A's output.
        /// </summary>
        private bool CheckRenderableBuild(out EdBuildHint hint)
        {
            hint = EdBuildHint.None;

            if (this.SourceMesh.RenderableBuildVersion.BuildCheck(this.SourceMesh.OperatedBuildVersion, ref hint))
                return true;

            var meshBuildVersion = this.SourceMesh.MeshBuildVersion;
            var sourceExportBuiltVersion = this.SourceMesh.OperatedBuildVersion;
            var operatorModifiers = this.Modifiers.OfType<OperatorModifier>().Reverse().ToList();

            foreach (var operatorModifier in operatorModifiers)
            {
                if (operatorModifier.IsEnabled == true)
                {
                    // The hint is reassigned to each modifier's own hint before its check, so a
                    // hint from an earlier check that passed is not carried forward.
                    hint = operatorModifier.BuildHint;
                    if (meshBuildVersion.BuildCheck(operatorModifier.InBuildVersion, ref hint))
                    {
                        return true;
                    }
                    else
                    {
                        meshBuildVersion = operatorModifier.BuildVersion;
                    }
                }
            }

            return sourceExportBuiltVersion.BuildCheck(meshBuildVersion, ref hint);
        }

        /// <summary>
        /// Returns a new EdMesh with the modifiers from the end of the stack down to modifierIndex
        /// applied to a clone of the editable mesh. With no modifiers it returns a plain clone
        /// without a BVH, and an out-of-range index logs an error and returns null. Example: with
        /// three modifiers and index 1, modifiers 2 and then 1 are applied, and modifier 0 is
        /// skipped.
        /// </summary>
        public EdMesh GetCollapseMesh(int modifierIndex)
        {
            if (Modifiers.Count == 0)
            {
                EdMesh collapsedEdMesh = ScriptableObject.CreateInstance<EdMesh>();
                this.GetEdMesh().Clone(collapsedEdMesh, false);
                collapsedEdMesh.BuildAdjacency();
                collapsedEdMesh.ClearDead();
                return collapsedEdMesh;
            }

            if (modifierIndex < 0 || modifierIndex >= Modifiers.Count)
            {
                Debug.LogError("Wrong modifierIndex.", this.gameObject);
                return null;
            }
            else
            {
                EdMesh mesh = ScriptableObject.CreateInstance<EdMesh>();
                this.GetEdMesh().Clone(mesh, false);

                for (int n = Modifiers.Count - 1; n >= modifierIndex; n--)
                {
                    UMXModifier modifier = Modifiers[n];
                    if (modifier.IsEnabled == true)
                    {
                        var operatorModifier = modifier as OperatorModifier;
                        if (operatorModifier != null)
                        {
                            // Each operator runs with its cache cleared, topology marked as
                            // changed and every build hint set; Operate may return a different
                            // instance, so mesh is reassigned.
                            bool topologyChanged = true;
                            EdBuildHint hint = EdBuildHint.All;

                            operatorModifier.ResetCache();
                            mesh = operatorModifier.Operate(mesh, ref topologyChanged, ref hint);
                        }
                    }
                }

                mesh.BuildAdjacency();
                mesh.ClearDead();
                mesh.BuildBVH();

                return mesh;
            }
        }

        /// <summary>
        /// The order matters: the source build version is refreshed first, then the operated mesh
        /// is compiled with the resulting hint and that version recorded, and then each operator
        /// modifier runs from last to first, all sharing the same hint.
        /// </summary>
        private void CompileModifiers()
        {
            var hint = EdBuildHint.None;
            this.SourceMesh.UpdateBuildVersion(ref hint);
            this.SourceMesh.ComplieOperatedMesh(hint);
            this.SourceMesh.SetOperatedBuildVersion();

            var operatorModifiers = this.Modifiers.OfType<OperatorModifier>().Reverse().ToList();

            foreach (var operatorModifier in operatorModifiers)
            {
                operatorModifier.OperateSource(ref hint, this.SourceMesh);
            }
        }

        /// <summary>
        /// Does nothing unless activated, and returns early when the version check finds nothing
        /// stale; otherwise it compiles the modifiers, writes materials and geometry into the
        /// renderable mesh, optionally recalculates tangents, and raises Built.
        /// </summary>
        public void Build(bool bTopologyChanged = false)
        {
            if (IsCheckActivate() == false)
                return;

            // Check Detect Rigging Change
            if (SourceMesh.GetEdMesh().IsBoneWeightsEnabled() && SourceMesh.RiggingData.IsDetectChange(this))
            {
                SourceMesh.GetEdMesh().EnableBoneWeights();
                SourceMesh.GetEdMesh().IsRiggingMesh = true;

                // A topology change requests every build hint; otherwise the hint starts empty.
                EdBuildHint hint = bTopologyChanged ? EdBuildHint.All : EdBuildHint.None;
                this.SourceMesh.UpdateBuildVersion(ref hint);
                SourceMesh.UpdateBoneIndices();

            }

            // Marks the source mesh dirty for a full rebuild before the version check.
            if (bTopologyChanged)
                SourceMesh.SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.All);

            EdBuildHint renderableBuildHint;
            // When nothing is stale it returns here, without setting the save-data flag or raising
            // Built.
            if (!CheckRenderableBuild(out renderableBuildHint))
            {
                UMLogger.Debug(string.Format("{0}: {1} : {2} : {3}", nameof(Build), this.guid,this.GetHashCode(), "Buid Pass."), nameof(Build));
                return;
            }

            this.IsDirtySaveData = true;

            // Bone indices are refreshed before compiling whenever the hint includes weight or
            // transform changes.
            if (renderableBuildHint.CheckHint(EdBuildHint.Weight) || renderableBuildHint.CheckHint(EdBuildHint.Transform))
            {
                SourceMesh.UpdateBoneIndices();
            }

            this.CompileModifiers();

            // Materials are assigned to the renderable mesh before its geometry is written.
            this.GetRenderableMesh()
                .SetMaterials(this.Materials.ToArray());

            // The operated mesh's caches are updated before the builder reads it.
            this.SourceMesh.GetOperatedEdMesh().MeshCache.UpdateAllCache();

            this.GetBuilder()
                .WriteRenderableMesh(this.SourceMesh.GetOperatedEdMesh(), this.GetRenderableMesh());

            if (this.localOptions.RecalculateTangents)
            {
                RenderableMesh renderableMesh = this.GetRenderableMesh();
                renderableMesh?.SharedMesh?.RecalculateTangents();
            }

            // Recording the operated version as rendered means the next CheckRenderableBuild
            // starts from matching versions.
            SourceMesh.RenderableBuildVersion = SourceMesh.OperatedBuildVersion;

            this.OnBuilt(EventArgs.Empty);
        }

        #region TexturePaint Compatibility

        /// <summary>
        /// Returns a copy, so changes to the array do not reach the list.
        /// </summary>
        public TexturePaintData[] TexturePaintDataArray
        {
            get { return texturepaintdata.ToArray(); }
        }

        /// <summary>
        /// TexturePaint Material을 반영한 현재 MaterialList입니다.
        /// 읽기 전용입니다. Material을 변경 할 경우 OnTexturePaintDataPush를 호출하세요.
        /// </summary>
        public Material[] RenderMaterials
        {
            get
            {
                // Starts from a copy of the material list and, for each slot whose paint data has
                // ShowMaterial set, substitutes that data's current material; slots past either
                // list's end keep the plain material. Example: three materials and two paint
                // entries with only entry 1 showing give material 0, paint material 1, material 2.
                List<Material> renderMaterials = new List<Material>(this.MaterialsList);

                for (int i = 0; i < renderMaterials.Count && i < texturepaintdata.Count; i++)
                {
                    if (texturepaintdata[i]?.ShowMaterial == true)
                        renderMaterials[i] = texturepaintdata[i].CurrentMaterial;
                }

                return renderMaterials.ToArray();
            }
        }


        /// <summary>
        /// MaterialList를 변경하기 직전 호출되어야 합니다. Back Material을 모델러 MeshRenderer에 반영합니다.
        /// </summary>
        public void OnTexturePaintDataPush()
        {
            // The renderer gets a fresh array of the plain materials only when there is at least
            // one material; every non-null paint entry then runs its pre-save step either way.
            if (this.MaterialsList != null && this.MaterialsList.Count > 0)
            {
                if (this.GetRenderableMesh()?.MeshRendererInst != null)
                {
                    this.GetRenderableMesh().MeshRendererInst.sharedMaterials
                        = new List<Material>(this.MaterialsList).ToArray();
                }
            }

            for (int i = 0; i < texturepaintdata.Count; i++)
            {
                if (texturepaintdata[i] != null)
                {
                    texturepaintdata[i].OnPreSave();
                }
            }
        }

        /// <summary>
        /// The same flush that OnClone performs, limited to non-null entries that are active.
        /// </summary>
        public void UpdatePaintTextureData()
        {
            for (int i = 0; i < texturepaintdata.Count; i++)
            {
                if (texturepaintdata[i] != null && texturepaintdata[i].IsActivate)
                {
                    texturepaintdata[i].UpdateAllTextureWithPreviewBrush();
                    texturepaintdata[i].ClearPrewviewBrush();
                    texturepaintdata[i].UpdateBitmapLayer();
                }
            }
        }

        /// <summary>
        /// Texture Paint 컨트롤 에서 MaterialList를 변경한 이후 호출 되어야 합니다. Fore Material을 모델러 MeshRenderer에 반영합니다.
        /// </summary>
        public void OnTexturePaintDataPop()
        {
            // Skipped while the component is disabled, so a disabled object keeps whatever
            // materials its renderer already has.
            if ((this.GetRenderableMesh()?.MeshRendererInst != null && this.enabled))
            {
                this.GetRenderableMesh().MeshRendererInst.sharedMaterials = this.RenderMaterials;
            }
        }

        /// <summary>
        /// Counterpart of the pre-save step in OnTexturePaintDataPush; it runs for every non-null
        /// entry.
        /// </summary>
        public void OnTexturePaintPostSave()
        {
            for (int i = 0; i < texturepaintdata.Count; i++)
            {
                if (texturepaintdata[i] != null)
                {
                    texturepaintdata[i].OnPostSave();
                }
            }
        }
        #endregion
        /// <summary>
        /// Moves the source mesh and modifier stack out of their serialized fields, so anything
        /// serializing the component in between sees them as null, and PostSave must follow to put
        /// them back. A second call before PostSave returns at once, so the pushed references are
        /// not overwritten with null.
        /// </summary>
        public void PrepareSave()
        {
            if (this.isStackSaving)
                return;

            this.sourceMeshPush = this.sourceMesh;
            this.sourceMesh = null;
            this.isStackSaving = true;

            if (this.modifierStack != null)
            {
                this.modifierStackPush = this.modifierStack;
                this.modifierStack = null;
            }
        }


        public void PostSave()
        {
            if (!this.isStackSaving)
                return;

            this.sourceMesh = this.sourceMeshPush;
            this.sourceMeshPush = null;
            this.isStackSaving = false;

            this.modifierStack = this.modifierStackPush;
            this.modifierStackPush = null;
        }

        /// <summary>
        /// Enabled 될 때 한번 더 load 될 수 있습니다. 중첩되지 않는 조건에서만 사용하세요.
        /// </summary>
        public void LoadUMXObjectData()
        {
            // Loading proceeds only when the instance is activated, the modifier stack is absent
            // or reports it has not loaded, and the source mesh is absent or its EdMesh is not yet
            // in use.
            if (this.IsCheckActivate()
                && (this.modifierStack == null || !this.modifierStack.CheckLoadObject())
                && (this.SourceMesh == null || !this.SourceMesh.GetEdMesh().IsUsed()))
            {
                // A missing source mesh or stack is created empty first, so LoadObject always has
                // targets to fill.
                if (this.SourceMesh == null)
                {
                    this.sourceMesh = ScriptableObject.CreateInstance<SourceMesh>();
                    this.sourceMesh.SetModeler(this);
                }

                if (this.modifierStack == null)
                {
                    this.modifierStack = new UMXModifierCollection();
                }

                // With save data the component is restored from it and then built; without it,
                // only the paint data is padded to match the materials.
                if (saveData != null)
                {
                    var backupPaintDatas = default(TexturePaintData[]);

                    // For data version 4 or lower, the paint data present before loading is kept
                    // aside, so it can replace what LoadObject produces if that turns out
                    // unusable.
                    if (saveData.DataVersion <= UMXObjectData.UMXObjectDataVersion.Version4)
                        backupPaintDatas = this.texturepaintdata.ToArray();

                    UMXObjectDataSerializer.LoadObject(this, saveData);

                    // DataVersion 5에서 처리할 수 있도록 로직이 추가되었기에 해당 로직의 사용 조건은 수정된 것임.
                    // UModeler만 TexturePaintData가 존재하는 경우에만 판단하도록 수정.
                    if (backupPaintDatas!=null && 0<backupPaintDatas.Length && -1== Array.IndexOf(backupPaintDatas, null))
                    {
                        bool isTexturePaintDataValid = true;
                        foreach (var texturePaintData in this.texturepaintdata)
                        {
                            if(texturePaintData==null || texturePaintData.Material==null)
                            {
                                isTexturePaintDataValid = false;
                                break;
                            }
                        }

                        if(isTexturePaintDataValid==false)
                        {
                            this.texturepaintdata.Clear();

                            for (int i = 0; i < backupPaintDatas.Length; i++)
                            {
                                backupPaintDatas[i].UpdateLinkSync(this);

                                var channelIndex = backupPaintDatas[i].SelectedChannelIndex;

                                var curChannelIndex = backupPaintDatas[i].Channels.CurrentIndex;

                                var curLayerIndex = backupPaintDatas[i].Layers.CurrentIndex;

                                // The selections are cleared before Refresh and then set back to
                                // their previous indices, so each list ends up refreshed with the
                                // same selection as before.
                                backupPaintDatas[i].Channels.CurrentIndex = -1;
                                backupPaintDatas[i].Layers.CurrentIndex = -1;

                                backupPaintDatas[i].Channels.Refresh();
                                backupPaintDatas[i].Layers.Refresh();

                                backupPaintDatas[i].Channels.CurrentIndex = curChannelIndex;
                                backupPaintDatas[i].Layers.CurrentIndex = curLayerIndex;

                                backupPaintDatas[i].SelectedChannelIndex = channelIndex;

                                texturepaintdata.Add(backupPaintDatas[i]);
                            }
                        }

                       
                    }

                    // If the bone tree does not validate, rigging is reloaded from this transform,
                    // bound bones are reindexed against the mesh and the tree is rebuilt from the
                    // root bone; the rigging render helper receives the tree in either case.
                    if(this.SourceMesh.EnableRiggingData)
                    {
                        if (!this.SourceMesh.RiggingData.BoneTree.IsValidate())
                        {
                            this.SourceMesh.RiggingData.LoadRiggingData(this.transform);
                            this.SourceMesh.RiggingData.ReindexBindBones(this.SourceMesh.GetEdMesh());
                            this.SourceMesh.RiggingData.BoneTree.BuildBoneTree(this.SourceMesh.RiggingData.RootBone);
                        }
                        this.SourceMesh.RiggingMeshRender.SetBoneTree(this.SourceMesh.RiggingData.BoneTree);
                    }

                    // Pads paint data with empty instances up to the saved material count, so
                    // every material slot has an entry; extra entries are never removed. Example:
                    // three saved materials and one entry add two empty entries.
                    if (saveData.Materials?.Count > 0 && this.texturepaintdata?.Count != saveData.Materials?.Count)
                    {
                        Debug.LogWarning("There is no texture painting data. Restoring as empty data.", this);
                        for (int i = this.texturepaintdata.Count; i < saveData.Materials.Count; i++)
                        {
                            this.texturepaintdata.Add(ScriptableObject.CreateInstance<TexturePaintData>());
                        }
                    }

                    // For version 4 or lower, the source mesh's materials are rebuilt from the
                    // saved list, with null entries replaced by the default material; the old
                    // current index is restored only if it is still in range. Example: index 2
                    // with two saved materials leaves the index at -1.
                    if (this.saveData.DataVersion <= UMXObjectData.UMXObjectDataVersion.Version4 && this.saveData.Materials != null)
                    {
                        if (this.SourceMesh?.Materials != null)
                        {
                            var currentIndex = this.SourceMesh.Materials.CurrentIndex;
                            this.SourceMesh.Materials.CurrentIndex = -1;
                            this.SourceMesh.Materials.Clear();
                            foreach (var material in this.saveData.Materials)
                            {
                                this.SourceMesh.Materials.Add(material != null ? material : EditorMaterials.DefaultMaterial);
                            }

                            if (0 <= currentIndex && currentIndex < this.SourceMesh.Materials.Count)
                            {
                                this.SourceMesh.Materials.CurrentIndex = currentIndex;
                            }

                            this.GetRenderableMesh().UpdateMeshRenderer();
                        }
                    }

                    if (GetEdMesh() != null)
                    {
                        // Per-loop data is refreshed for the position and UV hints before the
                        // build below.
                        GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions| EdBuildHint.UVs);
                    }

                    this.Build();
                }
                else if (this.Materials?.Count > 0 && this.texturepaintdata?.Count != this.Materials?.Count)
                {
                    Debug.LogWarning("There is no texture painting data. Restoring as empty data.", this);
                    for (int i = this.texturepaintdata.Count; i < this.Materials.Count; i++)
                    {
                        this.texturepaintdata.Add(ScriptableObject.CreateInstance<TexturePaintData>());
                    }
                }
            }


            // This check runs after the load block whether or not loading happened, so an already
            // loaded object still gets its bone tree validated and handed to the rigging render
            // helper.
            if (this.SourceMesh?.EnableRiggingData == true)
            {
                if (!this.SourceMesh.RiggingData.BoneTree.IsValidate())
                {
                    this.SourceMesh.RiggingData.LoadRiggingData(this.transform);
                    this.SourceMesh.RiggingData.ReindexBindBones(this.SourceMesh.GetEdMesh());
                    this.SourceMesh.RiggingData.BoneTree.BuildBoneTree(this.SourceMesh.RiggingData.RootBone);
                }
                this.SourceMesh.RiggingMeshRender.SetBoneTree(this.SourceMesh.RiggingData.BoneTree);
            }


        }
        #endregion
        #region INITIALIZE
        /// <summary>
        /// Does nothing unless activated; otherwise it calls Initailize when there is no source
        /// mesh, raises Awaked, and unregisters before registering, so the instance is registered
        /// only once.
        /// </summary>
        void Awake()
        {

            UMLogger.Debug(string.Format("{0}: {1} : {2}: Active{3}", nameof(Awake), this.guid, this.GetHashCode(), this.IsCheckActivate()), nameof(CyneZaEditableMesh));

            if (this.IsCheckActivate() == false)
                return;

            if (this.SourceMesh == null)
                this.Initailize();

            this.OnAwaked(EventArgs.Empty);

            if (CyneZaEditableMeshEvents.Contains(this))
                CyneZaEditableMeshEvents.Unregister(this);

            CyneZaEditableMeshEvents.Register(this);
        }

        /// <summary>
        /// Creates what a new modeller lacks (the source mesh with its EdMesh, the modifier stack)
        /// and binds the source mesh and the modifiers to this component; RunEnable calls it on
        /// every enable, paired with the releases in OnDisable.
        /// </summary>
        public void Initailize()
        {
            if (this.sourceMesh == null)
            {
                this.sourceMesh = ScriptableObject.CreateInstance<SourceMesh>();
            }
            this.sourceMesh.SetModeler(this);
            this.sourceMesh.InitailizeEdMesh();

            if (this.modifierStack == null)
            {
                this.modifierStack = new UMXModifierCollection();
            }

            this.sourceMesh.Initialize(this);
            this.modifierStack.Initialize(this);
        }

        /// <summary>
        /// Guarantees at least one material slot by adding the default material and selecting it.
        /// </summary>
        void Start()
        {
            if (this.IsCheckActivate() == false)
                return;

            if (this.Materials.Count == 0)
            {
                this.Materials.Add(EditorMaterials.DefaultMaterial);
                this.Materials.CurrentIndex = 0;
            }
        }

        void OnEnable()
        {
            UMLogger.Debug("OnEnable: " + guid, nameof(CyneZaEditableMesh));

            // The change check runs before the activation gate, so an instance that has just lost
            // activation is still unregistered.
            if (this.CheckPrefabChanged())
            {
                this.PrefabStatusChange();
                CyneZaEditableMeshEvents.PrefabStatusChange(this);
            }

            if (this.IsCheckActivate() == false)
                return;

            this.RunEnable();
        }

        /// <summary>
        /// Reports whether the activation result differs from the last one seen, and stores the new
        /// result when it does.
        /// </summary>
        bool CheckPrefabChanged()
        {
            if (this.IsCheckActivate() != this.IsObjectCheckActivate)
            {
                this.IsObjectCheckActivate = this.IsCheckActivate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A deactivated instance is unregistered; an activated one is unregistered and then
        /// registered again, so it is never registered twice.
        /// </summary>
        void PrefabStatusChange()
        {
            if (!this.IsCheckActivate())
            {
                if (CyneZaEditableMeshEvents.Contains(this))
                    CyneZaEditableMeshEvents.Unregister(this);
            }
            else
            {
                if (CyneZaEditableMeshEvents.Contains(this))
                    CyneZaEditableMeshEvents.Unregister(this);
                CyneZaEditableMeshEvents.Register(this);
            }
        }

        /// <summary>
        /// The order matters: the renderable mesh is replaced first when activated, the material
        /// collection is attached with the saved index restored and its handler subscribed, then
        /// Initailize and loading run, and the Enabled events come last. Painting setup waits for a
        /// delayed call when the editor paint material is not yet available.
        /// </summary>
        public void RunEnable()
        {
            this.isEnabled = true;

            if (this.IsCheckActivate())
            {
                this.InitRenderableMesh();
            }

            this.materialCollection.Attach();
            this.materialCollection.CurrentIndex =this.currentMaterialIndex;
            this.materialCollection.PropertyChanged += this.MaterialCollection_PropertyChanged;

            this.Initailize();
            this.LoadUMXObjectData();


            if (TexturePaintData.GetEditorMaterial() != null)
            {
                this.paintingDataCollection.Initialize(this);
            }
            else
            {
                Zenrovik.UModeler.UI.Application.Current.SetDelayCall(Current_DelayCall);
            }

            this.OnEnabled(EventArgs.Empty);
            CyneZaEditableMeshEvents.InvokeEnabledEvent(this);
        }

        private void Current_DelayCall()
        {
            this.paintingDataCollection.Initialize(this);
        }

        public void TurnOn()
        {
            this.RunEnable();
        }

        /// <summary>
        /// Clearing hasChanged after the callback makes each transform change invoke OnTransform
        /// once.
        /// </summary>
        void Update()
        {
            if (this.transform.hasChanged)
            {
                this.OnTransform?.Invoke();
                this.transform.hasChanged = false;
            }

            // A modeller that takes a hotspot layout (or other channels) rebuilds its hotspot
            // UVs, and again whenever the layout changes.
            if (this.hotspotObject != this.takenHotspot || this.localOptions.AutoHotspotChannel != this.takenHotspotChannel)
            {
                if (this.takenHotspot != null)
                    this.takenHotspot.ModifiedHotspotLayout -= this.HotspotObject_ModifiedHotspotLayout;
                this.takenHotspot = this.hotspotObject;
                this.takenHotspotChannel = this.localOptions.AutoHotspotChannel;
                if (this.takenHotspot != null)
                    this.takenHotspot.ModifiedHotspotLayout += this.HotspotObject_ModifiedHotspotLayout;
                this.HotspotObject_ModifiedHotspotLayout(this, EventArgs.Empty);
            }
        }

        private void HotspotObject_ModifiedHotspotLayout(object sender, EventArgs e)
        {
            if (this != null && this.SourceMesh != null)
                UMXLateProcessor.EnqueueLateEdMeshBuilding(this, this.SourceMesh, UMXCommandModificationType.EdMesh, EdBuildHint.Positions | EdBuildHint.UVs);
        }
        #endregion

        #region OnDestoyed
        void OnDisable()
        {
            UMLogger.Debug(string.Format("{0}: {1}: {2}: Active{3}", nameof(OnDisable), this.guid, this.GetHashCode(), this.IsCheckActivate()), nameof(CyneZaEditableMesh));

            if (!this.IsCheckActivate() && !this.IsEnabled)
                return;

            if (!this.IsEnabled)
                return;

            this.IsCheckActivate();

            // Paint data, modifiers and the source mesh are released before the material
            // collection is detached.
            this.paintingDataCollection.Release();
            this.modifierStack.Release();
            this.sourceMesh?.Release();

            // The handler is unsubscribed before the index is reset to -1 below, so the reset does
            // not overwrite the saved index; the current value is captured first, which lets
            // RunEnable restore it.
            this.materialCollection.PropertyChanged -= this.MaterialCollection_PropertyChanged;
            this.currentMaterialIndex = this.materialCollection.CurrentIndex;
            this.materialCollection.CurrentIndex = -1;
            this.materialCollection.Detach();

            this.IsEnabled = false;

            this.OnDisabled(EventArgs.Empty);
            CyneZaEditableMeshEvents.InvokeDisabledEvent(this);
        }

        /// <summary>
        /// For activated instances it marks every modifier selection dirty and raises Destoyed.
        /// Full disposal runs only while the scene is closing or for prefab-internal instances: it
        /// raises Disabled if the instance is still enabled, detaches and disposes the property
        /// object, unregisters, and raises Disposed.
        /// </summary>
        void OnDestroy()
        {
            UMLogger.Debug("OnDestroy: " + this.guid, nameof(CyneZaEditableMesh));

            if (this.IsCheckActivate() == false )
                return;

            this.ElementSelectionChanged();

            this.OnDestroyed(EventArgs.Empty);

            //if close scene or prefab instance variable is true
            if (CyneZaEditableMeshEvents.IsClosing || this.isPrefabInternal)
            {
                if (this.IsEnabled)
                {
                    this.IsEnabled = false;

                    this.OnDisabled(EventArgs.Empty);
                    CyneZaEditableMeshEvents.InvokeDisabledEvent(this);
                }

                this.isDisposedInternal = true;
                

                this.obj.PropertyChanged -= this.InvokePropertyChangedEvent;
                this.obj.Dispose();

                CyneZaEditableMeshEvents.Unregister(this);

                this.Disposed?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Collider
        /// <summary>
        /// Returns the existing collider if there is one, so repeated calls never add a second one.
        /// </summary>
        public MeshCollider CreateMeshCollider()
        {
            MeshCollider collider = this.gameObject.GetComponent<MeshCollider>() as MeshCollider;
            if (collider == null)
            {
                collider = this.gameObject.AddComponent<MeshCollider>();
            }

            return collider;
        }

        /// <summary>
        /// DestroyImmediate is used because the component also runs in edit mode.
        /// </summary>
        public void DestroyMeshCollider()
        {
            MeshCollider collider = this.gameObject.GetComponent<MeshCollider>() as MeshCollider;
            if (collider != null)
            {
                UnityEngine.Object.DestroyImmediate(collider);
            }
        }

        /// <summary>
        /// Only updates a collider that already exists and never adds one. The collider mesh is
        /// cleared first, then set from the mesh filter, or failing that from the skinned renderer,
        /// only when not every triangle is degenerate, so a fully degenerate mesh leaves the
        /// collider empty.
        /// </summary>
        public void UpdateMeshCollider()
        {
            if (this.gameObject != null && this.GetEdMesh() != null)
            {
                MeshCollider collider = this.gameObject.GetComponent<MeshCollider>() as MeshCollider;
                if (collider != null)
                {
                    MeshFilter filter = this.gameObject.GetComponent<MeshFilter>() as MeshFilter;
                    if (filter != null)
                    {
                        collider.sharedMesh = null;
                        if (this.GetEdMesh() != null && this.GetEdMesh().CheckAllDegenerateTriangles() == false)
                        {
                            collider.sharedMesh = filter.sharedMesh;
                        }
                    }
                    else
                    {
                        SkinnedMeshRenderer skin = this.gameObject.GetComponent<SkinnedMeshRenderer>() as SkinnedMeshRenderer;
                        if (skin != null)
                        {
                            collider.sharedMesh = null;
                            if (this.GetEdMesh() != null && this.GetEdMesh().CheckAllDegenerateTriangles() == false)
                            {
                                collider.sharedMesh = skin.sharedMesh;
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Event
        protected void OnAwaked(EventArgs e)
        {
            Awaked?.Invoke(this, e);
        }

        protected void OnDestroyed(EventArgs e)
        {
            Destoyed?.Invoke(this, e);
        }

        /// <summary>
        /// Virtual raisers, so a subclass can add behaviour around each instance event.
        /// </summary>
        protected virtual void OnEnabled(EventArgs e)
        {
            Enabled?.Invoke(this, e);
        }

        protected virtual void OnDisabled(EventArgs e)
        {
            Disabled?.Invoke(this, e);
        }

        protected virtual void OnEntered(EventArgs e)
        {
            Entered?.Invoke(this, e);
        }

        protected virtual void OnExited(EventArgs e)
        {
            Exited?.Invoke(this, e);
        }

        protected virtual void OnBuilt(EventArgs e)
        {
            Built?.Invoke(this, e);
        }
        #endregion

        #region ISerializationCallbackReceiver Implementation
        /// <summary>
        /// Explicit interface members route Unity's callbacks to the protected virtual methods.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            this.OnBeforeSerialize();
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            UMLogger.Debug(string.Format("{0} : {1} : {2}", nameof(ISerializationCallbackReceiver.OnAfterDeserialize), this.guid, this.GetHashCode()), nameof(CyneZaEditableMesh));
            this.OnAfterDeserialize();
        }
        #endregion

        #region PropertyChanged
        
        /// <summary>
        /// The current modifier enters before Entered is raised, so listeners see it already
        /// entered.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal void InvokeEnteredEventHandler()
        {
            this.Modifiers.CurrentItem?.Enter();
            this.OnEntered(EventArgs.Empty);
        }

        /// <summary>
        /// The current modifier exits before Exited is raised.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal void InvokeExitEventHandler()
        {
            this.Modifiers.CurrentItem?.Exit();
            this.OnExited(EventArgs.Empty);
        }


        /// <summary>
        /// Raises Disabled when enabled, unregisters and raises Disposed, but unlike OnDestroy's
        /// disposal path it leaves IsEnabled and the property object untouched.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal void InvokeRefresh()
        {
            if (this.IsEnabled)
            {
                this.OnDisabled(EventArgs.Empty);
                CyneZaEditableMeshEvents.InvokeDisabledEvent(this);
            }

            CyneZaEditableMeshEvents.Unregister(this);

            this.Disposed?.Invoke(this, EventArgs.Empty);

        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only CurrentIndex changes are mirrored into the serialized index that survives
        /// disabling.
        /// </summary>
        private void MaterialCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentIndex")
            {
                this.currentMaterialIndex = this.materialCollection.CurrentIndex;
            }
        }

        public string CurrentEditor
        {
            get { return this.currentEditor; }
            set { this.obj.SetStringField(ref this.currentEditor, value, nameof(CurrentEditor)); }
        }

        /// <summary>
        /// Marks each non-null modifier's selection dirty; the source mesh's own selection is not
        /// included.
        /// </summary>
        public void ElementSelectionChanged()
        {
            foreach (var modifier in this.modifierStack)
            {
                if (modifier != null)
                {
                    modifier.GetSelection()?.SetDirty();
                }
            }
        }
        
        /// <summary>
        /// Wraps the property name from the property object into event args and raises
        /// PropertyChanged.
        /// </summary>
        protected void InvokePropertyChangedEvent(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
