/*
 * Keeps the paint state of one model material: channels, a tree of layers with per-layer bitmaps
 * and masks, and an undo list of History records. Each edit goes through AddCommand and is applied
 * by DoAction. UpdateHistory moves the applied position either by running records forward or by
 * rebuilding affected layers from their latest Snapshot or ClearColor keyframe. Layer pixels live
 * in render textures keyed by strings. UpdateTexture composites them per channel,
 * GetResolveTexture packs channels that share a shader property, and ApplyMaterial binds the
 * results to a cloned material. Init must run before painting, ReleaseTexture writes pixels back
 * into the serialized PNGs, and every GPU pass shares one editor material whose parameters persist
 * between passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenrovik.UModeler;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.Extensions;
using Zenrovik.CyneZa.Runtime.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// A ScriptableObject, so layers, channels and history serialize with the asset. The
    /// serialization callbacks keep the flat layer list and the layer tree consistent,
    /// INotifyPropertyChanged reports edits to bound views, and IServiceProvider hands out the
    /// Modeler.
    /// </summary>
    [Serializable]
    public class TexturePaintData : ScriptableObject, ISerializationCallbackReceiver, INotifyPropertyChanged, IServiceProvider
    {
        /// <summary>
        /// Candidate formats for single-channel textures, handed in this order to
        /// GetSupportRenderTextureFormat.
        /// </summary>
        static RenderTextureFormat[] R8RenderFormats = new RenderTextureFormat[]
        {
            RenderTextureFormat.R8, RenderTextureFormat.ARGB32,
        };
        /// <summary>
        /// Default stands for "not resolved yet"; R8RenderFormat replaces it on first use, and the
        /// result is shared by all instances.
        /// </summary>
        static RenderTextureFormat r8RenderFormat = RenderTextureFormat.Default;

        /// <summary>
        /// Property setters go through SetField on this object; its PropertyChanged is forwarded to
        /// this class's own event by the constructor.
        /// </summary>
        readonly PropertiesObject obj;
        /// <summary>
        /// Index into Modeler.Materials for the source material, and also the submesh index passed
        /// to DrawMeshNow when painting, dilating and filling polygons.
        /// </summary>
        public int materialIndex = 0;
        /// <summary>
        /// Receives exported textures in SetOutputTexture; the live painting view uses
        /// cloneMaterial instead.
        /// </summary>
        public Material m_Material;

        /// <summary>
        /// Also decides in ReleaseTexture whether the composited render textures are kept, because
        /// a shown material still samples them.
        /// </summary>
        bool showMaterial = false;
        public Material Material
        {
            get
            {
                // Builds the clone from the model's material the first time it is read after
                // ResetMaterial or Init, so channel additions and removals take effect on the next
                // read.
                if (cloneMaterial == null && modeler != null)
                {
                    Material = modeler.Materials[materialIndex];
                }

                return cloneMaterial;
            }
            set
            {
                Material src = value;

                // The previous clone is destroyed before it is replaced, so repeated assignments
                // do not leave orphaned hidden materials behind.
                if (cloneMaterial)
                {
                    DestroyImmediate(cloneMaterial);
                }

                if (src != null)
                {
                    cloneMaterial = new Material(src);
                    // Removes HideInInspector from HideAndDontSave: the clone is neither saved nor
                    // listed in the hierarchy, but it can still be inspected.
                    cloneMaterial.hideFlags = HideFlags.HideAndDontSave & (~HideFlags.HideInInspector);
                    cloneMaterial.name = src.name;

                    // Tiling, offset and tint are reset so the painted textures map one-to-one
                    // onto the UVs, untinted, whatever the source material used.
                    cloneMaterial.mainTextureScale = Vector2.one;
                    cloneMaterial.mainTextureOffset = Vector2.zero;
                    cloneMaterial.color = Color.white;

                    // Binds the live packed textures and enables the shader keywords for every
                    // shader property in use.
                    ApplyMaterial(cloneMaterial, true);
                }
                else
                {
                    cloneMaterial = null;
                }
            }
        }

        /// <summary>
        /// Only drops the reference; the Material getter builds a fresh clone on its next read.
        /// </summary>
        public void ResetMaterial()
        {
            cloneMaterial = null;
        }

        public Material CurrentMaterial
        {
            get { return Material; }
        }

        public bool ShowMaterial
        {
            get { return showMaterial; }
            set { obj.SetField(ref showMaterial, value); }
        }

        bool enablePainting = true;

        public bool EnablePainting
        {
            get { return enablePainting; }
            set { obj.SetField(ref enablePainting, value); }
        }

        /// <summary>
        /// Format used for R8 channels and masks. It is resolved once through R8RenderFormats and
        /// then cached in r8RenderFormat.
        /// </summary>
        static RenderTextureFormat R8RenderFormat
        {
            get {
                if (r8RenderFormat == RenderTextureFormat.Default) {
                    r8RenderFormat = RenderTextureCustomShader.GetSupportRenderTextureFormat(R8RenderFormats);
                }
                return r8RenderFormat;
            }
        }

        /// <summary>
        /// Edge length in pixels of every square layer and channel texture; GetRenderTexture uses
        /// it whenever a size of 0 is requested.
        /// </summary>
        [SerializeField]
        int resolution = 512;
        public int Resolution
        {
            get {
                return resolution;
            }
            // Outside code changes the size through ChangeResolution, with history, or
            // SetResolution, without it.
            private set { obj.SetField(ref resolution, value); }
        }

        [SerializeField]
        bool heightAsNormal = false;

        /// <summary>
        /// When set, GetResolveTexture and the Preview material use a normal map baked from the
        /// Height channel with HeightAsNormalStrength in place of the raw height.
        /// </summary>
        public bool HeightAsNormal
        {
            get { return heightAsNormal; }
            set { obj.SetField(ref heightAsNormal, value); }
        }

        [SerializeField]
        float heightAsNormalStrength = 1.0f;
        public float HeightAsNormalStrength
        {
            get { return heightAsNormalStrength; }
            set { obj.SetField(ref heightAsNormalStrength, value); }
        }

        internal void InitData(int resolution, int selectedChannel) {
        }

        /// <summary>
        /// With no channels there is nothing to resample, so the field is set directly and no
        /// history is kept. Otherwise a ChangeResolution record is added and executed; it resamples
        /// every texture and can be undone.
        /// </summary>
        public void ChangeResolution(int newresolution)
        {
            if (m_Channel.Count == 0)
            {
                resolution = newresolution;
            }
            else
            {
                AddCommand(new History() { command = Command.ChangeResolution, size = newresolution });
            }

            // Raised on both paths, so bound views refresh whichever branch ran.
            InvokePropertyChangedEvent("Resolution");
        }

        /// <summary>
        /// Edge length of the downscaled copies kept in previewTexture. Copies are only made while
        /// this is below resolution, e.g. 2048 against 4096.
        /// </summary>
        int previewResolution = (1024 * 2);
        /// <summary>
        /// Changing it destroys the existing copies so UpdatePreview recreates them at the new
        /// size.
        /// </summary>
        public int PreviewResolution { get { return previewResolution; } set { previewResolution = value; DestroyAndClearTextures(previewTexture); } }

        /// <summary>
        /// Index into Channels, or -1 for none; serialized so the selection survives a reload.
        /// </summary>
        [SerializeField]
        int selectedChannel = -1;

        /// <summary>
        /// Layer id, not a list index, of the current layer. Layers_PropertyChanged keeps it in
        /// step with Layers.CurrentItem, and every brush entry point targets it.
        /// </summary>
        int selectedLayer;

        public int[] selectedLayers;

        /// <summary>
        /// Number of history records currently applied. Records at or after it form the redo tail
        /// that the next AddCommand discards.
        /// </summary>
        [SerializeField]
        int historyPos;

        /// <summary>
        /// Shared material for the hidden painter shader; GetEditorMaterial creates it on demand.
        /// </summary>
        static Material _material;

        static Texture _whitetexture;

        /// <summary>
        /// Set after deserialization. The full history is replayed once a Modeler is assigned,
        /// because strokes need its mesh to be redrawn.
        /// </summary>
        bool historyNeedsExecuteAll;

        /// <summary>
        /// Hold the real history while OnPreSave has swapped in an empty list; OnPostSave puts them
        /// back.
        /// </summary>
        List<History> historyBak;

        int historyPosBak;

        /// <summary>
        /// Serialized channel list that the constructor hands to Channels.
        /// </summary>
        public List<TexturePaintChannel> m_Channel = new List<TexturePaintChannel>();
        public List<TextureBakeData> m_BakeTexture = new List<TextureBakeData>();
        /// <summary>
        /// Pairs of shader property and exported texture, at most one per property.
        /// SetOutputTexture fills it, and ApplyMaterial reads it when binding outputs.
        /// </summary>
        public List<TexturePaintOutput> m_Output = new List<TexturePaintOutput>();

        /// <summary>
        /// Destroys every value immediately and empties the map. The keys are not destroyed, so in
        /// the preview and thumbnail maps the full-size source textures survive.
        /// </summary>
        void DestroyAndClearTextures<T>(Dictionary<T, RenderTexture> textures) {
            foreach (var kv in textures) {
                DestroyImmediate(kv.Value);
            }
            textures.Clear();
        }

        /// <summary>
        /// Composites once more, then encodes every layer bitmap back into its serialized PNG so
        /// the pixels persist, and frees previews and thumbnails.
        /// </summary>
        public void ReleaseTexture() {
            activate = false;
            UpdateAllTexture(false);
            UpdateBitmapLayer();
            DestroyAndClearTextures(previewTexture);
            DestroyAndClearTextures(thumbnailTexture);
            // Composited textures stay alive while ShowMaterial is on, because the displayed
            // material still samples them.
            if(!ShowMaterial) {
                DestroyAndClearTextures(renderTextures);
            }
        }

        /// <summary>
        /// Mesh used for 3D brushes, decals and dilation; null while no Modeler is attached.
        /// </summary>
        UnityEngine.Mesh m_Mesh { get { return Modeler?.GetRenderableMesh().SharedMesh; } }
        private EdMesh m_EdMesh { get { return Modeler.GetEdMesh(); } }

        /// <summary>
        /// Maps a source texture to a copy that UpdateThumbnail refreshes; only entries already
        /// present are updated.
        /// </summary>
        Dictionary<RenderTexture, RenderTexture> thumbnailTexture = new Dictionary<RenderTexture, RenderTexture>();
        /// <summary>
        /// Maps a full-size texture to its PreviewResolution copy; UpdatePreview creates entries on
        /// demand.
        /// </summary>
        Dictionary<RenderTexture, RenderTexture> previewTexture = new Dictionary<RenderTexture, RenderTexture>();

        Dictionary<string, RenderTexture> renderTextures = new Dictionary<string, RenderTexture>();

        /// <summary>
        /// Flat serialized list of all layers. Nesting is stored through each layer's Group id and
        /// rebuilt under RootLayer after load.
        /// </summary>
        public List<TexturePaintLayer> m_Layer = new List<TexturePaintLayer>();

        /// <summary>
        /// Unserialized top of the layer tree; layers whose Group is 0 hang under it.
        /// </summary>
        public TexturePaintLayer RootLayer { get; } = new TexturePaintLayer() { type = TexturePaintLayer.Type.Group };

        public TexturePaintChannelCollection Channels { get; }

        /// <summary>
        /// Layer ids in reversed pre-order of the tree, rebuilt before each composite; Insert reads
        /// it to order siblings.
        /// </summary>
        public int[] m_LayerOrder = { };

        /// <summary>
        /// Undo list. When the list is empty, HistoryAdd puts a SetResolution record first, so a
        /// replay from index 0 starts at the recorded size.
        /// </summary>
        [SerializeField]
        List<History> history = new List<History>();

        /// <summary>
        /// Strokes shown while hovering or dragging but not committed. DrawBitmap applies them only
        /// to temporary copies, and ClearPrewviewBrush drops them.
        /// </summary>
        List<History> previewBrush = new List<History>();

        /// <summary>
        /// Wires change notification and the collection wrappers. It subscribes to the layers
        /// present at construction; layers added later are subscribed in AddNewLayer and AddLayer.
        /// </summary>
        TexturePaintData()
        {
            obj = new PropertiesObject(this);
            obj.PropertyChanged += InvokePropertyChangedEvent;
            // RootLayer is never serialized, so it gets its owner here.
            RootLayer.PaintData = this;
            Layers = new SelectableObservableCollection<TexturePaintLayer>(m_Layer);
            Channels = new TexturePaintChannelCollection(m_Channel);
            Layers.PropertyChanged += Layers_PropertyChanged;
            Channels.PropertyChanged += Channels_PropertyChanged;
            // Any property change on these layers recomposites everything through
            // Layer_PropertyChanged.
            foreach (var item in Layers) {
                item.PropertyChanged += this.Layer_PropertyChanged;
            }
        }

        public SelectableObservableCollection<TexturePaintLayer> Layers { get; }

        public TexturePaintChannel SelectedChannel
        {
            get
            {
                // Returns null when nothing is selected.
                if (selectedChannel != -1)
                {
                    return Channels[selectedChannel];
                }

                return null;
            }
            set
            {
                // Rejects channels that are not in Channels, so this setter never stores an index
                // outside the list.
                if (value != null && Channels.IndexOf(value) == -1)
                {
                    throw new ArgumentException(string.Format("Channel '{0}' is not included in '{1}'.", value, "Channels"), "value");
                }

                var newindex = value != null ? Channels.IndexOf(value) : -1;
                if (selectedChannel != newindex)
                {
                    selectedChannel = newindex;
                    // Keeps the brush settings pointing at the same channel by name, or at an
                    // empty name when cleared.
                    PaintBrushSettings.SelectedChannel = newindex != -1 ? Channels[newindex].name : string.Empty;
                    InvokePropertyChangedEvent("SelectedChannel");
                }
            }
        }

        /// <summary>
        /// Sets the size with no history, no resampling and no event. Existing textures keep their
        /// size until something recreates them.
        /// </summary>
        public void SetResolution(int inResolution) {
            this.resolution = inResolution;
        }

        /// <summary>
        /// Unlike SelectedChannel, the setter stores the index as given, with no range check, event
        /// or brush-settings update.
        /// </summary>
        public int SelectedChannelIndex
        {
            get { return selectedChannel; }
            set { selectedChannel = value; }
        }

        /// <summary>
        /// Counts stroke, decal and polygon records for a layer since its latest AddLayer or
        /// Snapshot, scanning the whole history. A null channel counts every channel of the layer.
        /// Example: Snapshot, 3 brushes, Snapshot, 2 brushes gives 2.
        /// </summary>
        int CountDrawCommand(int layerid, string channel)
        {
            int count = 0;
            for (int i = 0; i < history.Count; i++) {
                TexturePaintData.History item = history[i];
                if (item.layerid != layerid) {
                    continue;
                }
                if (channel != null && item.channel != channel) {
                    continue;
                }

                // A keyframe restarts the count, because replay starts from it.
                if (item.command == TexturePaintData.Command.AddLayer || item.command == TexturePaintData.Command.Snapshot) {
                    count = 0;
                }
                else if(
                    item.command == TexturePaintData.Command.DrawBrush || 
                    item.command == TexturePaintData.Command.DrawBrush2D ||
                    item.command == TexturePaintData.Command.EraseBrush ||
                    item.command == TexturePaintData.Command.EraseBrush2D ||
                    item.command == TexturePaintData.Command.DrawDecal ||
                    item.command == TexturePaintData.Command.DrawDecal2D ||
                    item.command == TexturePaintData.Command.FillPolygon
                ) {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Snapshot thresholds. A layer is checked once it has more than _maxstack strokes in
        /// total, and each of its channels is snapshotted only if that channel alone has at least
        /// _minstack.
        /// </summary>
        static int _minstack = 16;
        static int _maxstack = 48;

        /// <summary>
        /// Limits how many strokes a rebuild must replay. Example: 50 strokes, 40 on Albedo and 10
        /// on Normal, exceed 48, so Albedo gets a Snapshot while Normal, below 16, does not. The
        /// mask is checked the same way.
        /// </summary>
        public void CheckSnapshot(int layerid) {
            if (CountDrawCommand(layerid, null) > _maxstack) {

                for (int i = 0; i < m_Channel.Count; i++) {
                    string channel = m_Channel[i].name;
                    // Only channels that already have a render texture for this layer are
                    // considered.
                    if (HasRenderTexture(layerid, channel)) {
                        AddSnapshot(layerid, channel);
                    }
                }

                if (HasRenderTexture(layerid, "mask")) {
                    AddSnapshot(layerid, "mask");
                }
            }
        }

        /// <summary>
        /// Reads the layer channel's current pixels into a PNG and records them as a Snapshot.
        /// Executing that record redraws the same image, so the visible result does not change.
        /// </summary>
        internal void AddSnapshot(int layerid, string channel) {
            if (CountDrawCommand(layerid, channel) >= _minstack) {
                byte[] tempimage = EncodePng(GetRenderTexture(layerid, channel), false);
                AddSnapshot(layerid, channel, tempimage);
            }
        }

        /// <summary>
        /// Attaches the model and restores PaintData back-references on layers, their direct
        /// children and channels; deeper descendants are not visited here.
        /// </summary>
        public void UpdateLinkSync(CyneZaEditableMesh modeler) {
            this.modeler = modeler;
            foreach (var item in Layers) {
                item.PaintData = this;
                foreach (var c in item.Childs) {
                    c.PaintData = this;
                }
            }
            foreach (var c in Channels) {
                c.PaintData = this;
            }
        }

        CyneZaEditableMesh modeler;
        public CyneZaEditableMesh Modeler
        {
            get { return modeler; }
            // Assigning a model completes a replay that OnAfterDeserialize deferred.
            internal set {
                this.modeler = value;
                if (historyNeedsExecuteAll) {
                    historyNeedsExecuteAll = false;
                    UpdateHistory(HistoryPos, true);
                }
            }
        }

        /// <summary>
        /// Distinct shader properties in channel order. Channels that share one property, such as
        /// maps packed into components of one texture, yield a single entry.
        /// </summary>
        public string[] ShaderVariablesInUse
        {
            get
            {
                var r = new List<string>();

                for (int i = 0; i < m_Channel.Count; i++)
                {
                    if (r.IndexOf(m_Channel[i].shaderval) == -1)
                    {
                        r.Add(m_Channel[i].shaderval);
                    }
                }

                return r.ToArray();
            }
        }

        /// <summary>
        /// Reading Material may first build the clone, which already calls the private overload.
        /// </summary>
        public void ApplyMaterial()
        {
            if (m_Channel.Count == 0)
            {
                return;
            }

            ApplyMaterial(Material, true);
        }

        /// <summary>
        /// With rendertarget true, the live packed textures are bound and the matching shader
        /// keywords enabled. With false, only exported textures from m_Output are bound, and
        /// properties without one keep their current texture.
        /// </summary>
        private void ApplyMaterial(Material material, bool rendertarget)
        {
            if (m_Channel.Count == 0)
            {
                return;
            }

            // Keywords are only ever enabled here. A removed channel relies on ResetMaterial and a
            // fresh clone built from the source material.
            foreach (var shaderval in ShaderVariablesInUse)
            {
                if (rendertarget)
                {
                    if (shaderval == "_MetallicGlossMap")
                    {
                        material.EnableKeyword("_METALLICGLOSSMAP");
                        material.EnableKeyword("_METALLICSPECGLOSSMAP");
                    }

                    if (shaderval == "_MaskMap")
                    {
                        material.EnableKeyword("_MASKMAP");
                        // The metallic and smoothness remap ranges are set to the full 0..1 span.
                        material.SetFloat("_MetallicRemapMin", 0.0f);
                        material.SetFloat("_MetallicRemapMax", 1.0f);
                        material.SetFloat("_SmoothnessRemapMin", 0.0f);
                        material.SetFloat("_SmoothnessRemapMax", 1.0f);
                    }

                    if (shaderval == "_BumpMap" || shaderval == "_NormalMap")
                    {
                        material.EnableKeyword("_NORMALMAP");
                    }

                    if (shaderval == "_ParallaxMap")
                    {
                        material.EnableKeyword("_PARALLAXMAP");
                    }

                    if (shaderval == "_SpecularMap")
                    {
                        material.EnableKeyword("_SPECMAP");
                    }

                    if (shaderval == "_EmissionMap")
                    {
                        material.EnableKeyword("_EMISSION");
                    }

                    if (shaderval == "_OcclusionMap")
                    {
                        material.EnableKeyword("_OCCLUSIONMAP");
                    }

                    // GetResolveTexture rebuilds the packed texture on each call, so binding it
                    // also refreshes its content.
                    material.SetTexture(shaderval, this.GetResolveTexture(shaderval, true));
                }
                else
                {
                    // Exported textures come from m_Output; a property with no export leaves the
                    // material untouched.
                    var tex = GetOutputTexture(shaderval);

                    if (tex != null)
                    {
                        material.SetTexture(shaderval, tex);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the entry for shaderval in place or appends one, so each property has at most
        /// one output. m_Material receives the texture as well.
        /// </summary>
        public void SetOutputTexture(string shaderval, Texture texture)
        {
            m_Material?.SetTexture(shaderval, texture);

            for (int i = 0; i < m_Output.Count; i++)
            {
                if (m_Output[i].shaderval == shaderval)
                {
                    m_Output[i].output = texture;
                    return;
                }
            }

            m_Output.Add(new TexturePaintOutput() { shaderval = shaderval, output = texture });
        }

        /// <summary>
        /// Null when no output was exported for the property.
        /// </summary>
        public Texture GetOutputTexture(string shaderval)
        {
            for (int i = 0; i < m_Output.Count; i++)
            {
                if (m_Output[i].shaderval == shaderval)
                {
                    return m_Output[i].output;
                }
            }

            return null;
        }

        static RenderTexture GetTemporaryRenderTexture(int width, int height, RenderTextureFormat textureFormat, bool linear = false)
        {
            return GetTemporaryRenderTexture(width, height, 0, textureFormat, linear);
        }

        /// <summary>
        /// linear selects Linear read/write, otherwise sRGB. Callers must return the texture
        /// through ReleaseTemporaryRenderTexture.
        /// </summary>
        static RenderTexture GetTemporaryRenderTexture(int width, int height, int depth, RenderTextureFormat textureFormat, bool linear = false)
        {
            return RenderTexture.GetTemporary(width, height, depth, textureFormat, linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB);
        }

        private static void ReleaseTemporaryRenderTexture(RenderTexture renderTextureContainer)
        {
            RenderTexture.ReleaseTemporary(renderTextureContainer);
        }

        /// <summary>
        /// _AlphaType 1 tells the copy pass that the source holds a single channel, as masks and
        /// grayscale maps do.
        /// </summary>
        private static void CopyTexture(Texture src, RenderTexture dest, bool singleChannel)
        {
            using (var ctx = new TextureRenderingHelper()) {
                ctx.SetFloat("_AlphaType", singleChannel ? 1 : 0);
                ctx.Blit(src, dest, EditorMaterialPass.CopyValue);
            }
        }

        /// <summary>
        /// Fills rt with color through the Clear pass of the shared editor material; ClearLayer
        /// records reach it.
        /// </summary>
        private static void ClearTexture(RenderTexture rt, Color color)
        {
            using (var ctx = new TextureRenderingHelper()) {
                ctx.SetColor("_Color", color);
                ctx.Blit(null, rt, EditorMaterialPass.Clear);
            }
        }

        /// <summary>
        /// Combines one channel texture (blend) with the packed result so far (target) into dest.
        /// mask carries a 0 or 1 per RGBA component, and channelType says whether blend is read as
        /// one channel or as RGB.
        /// </summary>
        private static void TextureComposite(RenderTexture target, RenderTexture blend, RenderTexture dest, int channelType, Vector4 mask)
        {
            using (var ctx = new TextureRenderingHelper()) {
                ctx.SetTexture("_MainTex", blend);
                ctx.SetTexture("_SrcTex", target);
                ctx.SetFloat("_ChannelType", channelType);
                ctx.SetVector("_Mask", mask);
                ctx.Blit(blend, dest, EditorMaterialPass.TextureComposite);
            }
        }

        /// <summary>
        /// Blends a layer texture over target into dest using blendmode, tiling and offset for the
        /// layer texture, a color that carries the opacity, and an optional mask. _MaskTexType
        /// records whether a mask was given, because the shared material otherwise keeps the last
        /// texture set.
        /// </summary>
        private static void LayerComposite(Texture target, Texture blend, RenderTexture dest, BlendType blendmode, Vector4 tilingoffset, Color color, Texture masktex)
        {
            using (var ctx = new TextureRenderingHelper()) {
                ctx.SetTexture("_MainTex", blend);
                ctx.SetTexture("_BlendMainTex2", target);
                ctx.SetFloat("_BlendMode", (int)blendmode);
                ctx.SetVector("_TilingOffset", tilingoffset);
                ctx.SetColor("_Color", color);
                ctx.SetFloat("_MaskTexType", masktex != null ? 1.0f : 0.0f);
                ctx.SetTexture("_MaskTex", masktex);
                ctx.Blit(blend, dest, EditorMaterialPass.LayerComposite);
            }
        }

        /// <summary>
        /// Refreshes a thumbnail copy only if one is registered for tex.
        /// </summary>
        private void UpdateThumbnail(RenderTexture tex, bool singleChannel)
        {
            RenderTexture thumb;
            if (thumbnailTexture.TryGetValue(tex, out thumb)) {
                CopyTexture(tex, thumb, singleChannel);
            }
        }

        /// <summary>
        /// Returns a copy downscaled to PreviewResolution when that is smaller than resolution,
        /// otherwise tex itself. With create, the copy is made on first use and filled by the
        /// recursive call; without it, a missing copy means tex is returned.
        /// </summary>
        public RenderTexture UpdatePreview(RenderTexture tex, bool singleChannel, bool create = false)
        {
            if (PreviewResolution < this.resolution) {
                RenderTexture thumb;
                if (previewTexture.TryGetValue(tex, out thumb)) {
                    CopyTexture(tex, thumb, singleChannel);
                    return thumb;
                }
                else if (create) {
                    // The copy uses the default format, not the format of tex.
                    thumb = new RenderTexture(this.PreviewResolution, this.PreviewResolution, 0);
                    previewTexture.Add(tex, thumb);
                    return UpdatePreview(tex, singleChannel, false);
                }
            }
            return tex;
        }

        /// <summary>
        /// Maps a standard channel name to a shader property. Normal depends on the render
        /// pipeline, and unknown names give an empty string.
        /// </summary>
        public static string DefaultShaderValue(string channel)
        {
            if (channel == "Albedo") {
                return "_MainTex";
            }
            else if (channel == "Metallic") {
                return "_MetallicGlossMap";
            }
            else if (channel == "Smoothness") {
                return "_SmoothnessTex";
            }
            else if (channel == "Normal") {
                if (MaterialSettings.GetRenderpipeMode() == MaterialSettings.UnityRenderpipeMode.BuiltIn) {
                    return "_BumpMap";
                }
                else {
                    return "_NormalMap";
                }
                
            }
            else if (channel == "Emission") {
                return "_EmissionMap";
            }
            else if (channel == "Occlusion") {
                return "_OcclusionMap";
            }
            else if (channel == "Height") {
                return "_ParallaxMap";
            }


            return "";
        }

        /// <summary>
        /// Encodes the source material's texture for shaderval as a PNG at the current resolution,
        /// scaled by the blit. Returns null when the material lacks the property or has no texture
        /// there. Modeler must be set.
        /// </summary>
        public byte[] GetBitmapFromBaseMaterial(string shaderval) {

            var mtl = Modeler.Materials[materialIndex];

            var tex = mtl != null && mtl.HasProperty(shaderval) ? mtl.GetTexture(shaderval) : null;

            if (tex != null) {

                // The blit changes the active render texture, so it is saved here and restored
                // after encoding.
                var rt_bak = RenderTexture.active;

                var tempTexture = GetTemporaryRenderTexture(resolution, resolution, 0, RenderTextureFormat.ARGB32, false);

                Graphics.Blit(tex, tempTexture);

                var img = EncodePng(tempTexture);

                RenderTexture.active = rt_bak;

                ReleaseTemporaryRenderTexture(tempTexture);

                return img;
            }

            return null;
        }

        /// <summary>
        /// Restores a channel together with one prepared property per layer. properties must hold
        /// at least Layers.Count entries, in layer order.
        /// </summary>
        public void InsertNewChannel(int index, TexturePaintChannel channel, TexturePaintProperty[] properties)
        {
            channel.PaintData = this;
            Channels.Insert(index, channel);

            for (int i = 0; i < Layers.Count; i++)
            {
                var pro = properties[i];
                Layers[i].InsertProperty(index, channel, pro);
            }
        }

        public TexturePaintChannel AddNewChannel(string name, string shaderval) {
            return InsertNewChannel(Channels.Count, name, shaderval);
        }

        /// <summary>
        /// Creates a channel using the format from DefaultChannel and a neutral background: mid
        /// gray for Albedo, (0.5, 0.5, 1) for Normal and Height, black otherwise. No history record
        /// is added.
        /// </summary>
        public TexturePaintChannel InsertNewChannel(int index, string name, string shaderval)
        {
            var channelFormat = TexturePaintChannel.DefaultChannel(name);

            Color backgroundColor = Color.black;
            if (name == "Albedo") {
                backgroundColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
            else if (name == "Normal") {
                backgroundColor = new Color(0.5f, 0.5f, 1.0f, 1.0f);
            }
            else if (name == "Height") {
                backgroundColor = new Color(0.5f, 0.5f, 1.0f, 1.0f);
            }

            // Single-channel L8 channels write only the A component of their packed texture; all
            // others write every component.
            TexturePaintChannel newChannel = new TexturePaintChannel {
                name = name,
                channelFormat = channelFormat,
                shaderval = shaderval,
                channelmask = channelFormat == ChannelFormat.L8 ? ChannelMask.A : ChannelMask.All,
                BackgroundColor = backgroundColor,
                PaintData = this,
            };
            Channels.Insert(index, newChannel);

            foreach (var layer in Layers)
            {
                layer.InsertProperty(index, newChannel);
            }

            // The clone is rebuilt on its next read, so the new property gets bound.
            ResetMaterial();

            return newChannel;
        }

        /// <summary>
        /// With stackhistory the removal is recorded, and DoAction calls back here with false. The
        /// direct path strips the channel's property from every layer, then removes the channel and
        /// clears its back-reference. Always returns true.
        /// </summary>
        public bool RemoveChannel(string channel, bool stackhistory)
        {
            ResetMaterial();
            if (stackhistory) {
                AddCommand(new History() { command = Command.RemoveChannel, channel = channel });
            }
            else {
                for (int i = 0; i < Channels.Count; i++) {
                    var ch = Channels[i];
                    if (ch.name == channel) {
                        foreach (var item in Layers) {
                            item.RemoveProperty(Channels[i]);
                        }

                        Channels.RemoveAt(i);
                        ch.PaintData = null;
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the texture for one shader property by compositing, in channel order, every
        /// channel that feeds it. With preview it returns the downscaled copy when previews are in
        /// use.
        /// </summary>
        public RenderTexture GetResolveTexture(string shaderval, bool preview)
        {
            RenderTexture tex = null;

            for (int i = 0; i < m_Channel.Count; i++)
            {
                if (m_Channel[i].shaderval == shaderval)
                {
                    var asnormal = m_Channel[i].name == "Height" && HeightAsNormal;
                    var texRgb = GetChannelTexture(asnormal ? "Height@baked_normal" : m_Channel[i].name);
                    var channelmask = (int)m_Channel[i].channelmask;

                    // Fetched and cleared to opaque black at the first matching channel of each
                    // call, so the packed texture is rebuilt from scratch every time and unused
                    // components read 0 with alpha 1.
                    if (tex == null)
                    {
                        // Linear read/write is requested when the channel texture is not sRGB; the
                        // flag only matters when the texture is first created.
                        tex = GetRenderTexture(shaderval + "@shaderval", RenderTextureFormat.ARGB32, 0, !texRgb.sRGB);
                        Clear(tex, new Color(0, 0, 0, 1));
                    }

                    var tempTexture = GetTemporaryRenderTexture(resolution, resolution, RenderTextureFormat.ARGB32, false);

                    // L8 channels are read as a single value, except Height when it stands in as a
                    // baked normal, which is RGB.
                    int mode = m_Channel[i].channelFormat == ChannelFormat.L8 && !asnormal ? (int)TexturePaintChannel.PixelFormat.R8 : (int)TexturePaintChannel.PixelFormat.RGB24;
                    // Mask bits 1, 2, 4 and 8 select x, y, z and w. For example, channelmask 8
                    // gives (0, 0, 0, 1) and channelmask 7 gives (1, 1, 1, 0).
                    TextureComposite(tex, texRgb, tempTexture, mode, new Vector4((channelmask & 1) == 0 ? 0 : 1, (channelmask & 2) == 0 ? 0 : 1, (channelmask & 4) == 0 ? 0 : 1, (channelmask & 8) == 0 ? 0 : 1));
                    // The composite goes through a temporary, so tex is never read and written by
                    // the same pass.
                    Graphics.Blit(tempTexture, tex);

                    ReleaseTemporaryRenderTexture(tempTexture);
                }
            }

            // Only a preview request returns the downscaled copy; otherwise the full texture is
            // returned.
            if (PreviewResolution < this.resolution) {
                if (preview) {
                    return UpdatePreview(tex, false, true);
                }
            }

            return tex;
        }

        /// <summary>
        /// Returns the cached composite for a channel, or null for an unknown name. It does not
        /// recomposite; UpdateTexture does that. R8 channels also refresh their thumbnail copy on
        /// each call.
        /// </summary>
        public RenderTexture GetChannelTexture(string channel, bool preview = false)
        {
            // 리백된 HEIGHT 노말은 블르딩 문제로 마지막에 베이킹한다.
            // @baked_normal 은 HEIGHT고 리매핑되고 노말벡터로 변경된 텍스쳐에 붙혀진 별칭이다.
            if (channel == "Height@baked_normal") {
                // Rebuilt from the current Height composite on every request, in linear space,
                // with the strength taken from HeightAsNormalStrength.
                var bakeRt = GetRenderTexture(channel, RenderTextureFormat.ARGB32, 0, true);
                var heightRt = GetChannelTexture("Height");
                using (var ctx = new TextureRenderingHelper()) {
                    ctx.SetTexture("_MainTex", heightRt);
                    ctx.SetFloat("_Strength", HeightAsNormalStrength);
                    ctx.Blit(heightRt, bakeRt, EditorMaterialPass.NormalBake);
                }
                return bakeRt;
            }

            for (int i = 0; i < m_Channel.Count; i++) {
                if (m_Channel[i].name == channel) {
                    var format = GetTextureFormat(channel);
                    // R8 channels use the resolved single-channel format; others use ARGB32.
                    RenderTexture dest = GetRenderTexture(channel, format == TexturePaintChannel.PixelFormat.R8 ? R8RenderFormat : RenderTextureFormat.ARGB32, 0);

                    if (format == TexturePaintChannel.PixelFormat.R8) {
                        UpdateThumbnail(dest, true);
                    }
                    
                    if (preview) {
                        return UpdatePreview(dest, format == TexturePaintChannel.PixelFormat.R8);
                    }
                    else {
                        return dest;
                    }
                }
            }

            return null;
        }

        internal bool HasRenderTexture(int layerid, string channel)
        {
            return renderTextures.ContainsKey(layerid + "#" + channel);
        }

        /// <summary>
        /// Keyed "layerid#channel". Masks use the single-channel format and other bitmaps BGRA32,
        /// and the texture is created at resolution on first request.
        /// </summary>
        public RenderTexture GetRenderTexture(int layerid, string channel, bool linear = false)
        {
            bool isMask = channel == "mask";
            string id = layerid + "#" + channel;
            return GetRenderTexture(id, isMask ? R8RenderFormat : RenderTextureFormat.BGRA32, 0, linear);
        }

        /// <summary>
        /// Covers the whole layer with a color, or with a tiled texture tinted by it; without a
        /// fill texture the white texture gives a flat color. R8 channels use the scalar value as
        /// gray, and all four components are scaled by alpha, e.g. value 0.8 at 50% opacity gives
        /// (0.4, 0.4, 0.4, 0.5).
        /// </summary>
        private RenderTexture FillLayer(TexturePaintProperty property, string channel, TexturePaintLayer l, bool thumnnail, RenderTexture src, float alpha, RenderTexture dest)
        {
            var tex1 = property.filltexture == null ? WhiteTexture : property.filltexture;
            var fillcolor = GetTextureFormat(channel) == TexturePaintChannel.PixelFormat.R8 ? new Color(property.value, property.value, property.value, 1) : property.color;
            var tiling = l.tiling;
            var offset = l.offset;

            // Thumbnails ignore the layer mask and the blend mode, so they show the layer's own
            // content.
            RenderTexture tex2 = thumnnail ? null : GetBitmap(l, "mask") == null ? null : GetRenderTexture(l.id, "mask");

            LayerComposite(src, tex1, dest, !thumnnail ? l.blendtype : BlendType.Normal, new Vector4(tiling.x, tiling.y, offset.x, offset.y), new Color(fillcolor.r * alpha, fillcolor.g * alpha, fillcolor.b * alpha, fillcolor.a * alpha), tex2);

            return dest;
        }

        /// <summary>
        /// Draws a sticker layer from the placement stored on the layer rather than from a bitmap.
        /// </summary>
        private RenderTexture DrawSticker(bool thumnnail, TexturePaintLayer l, TexturePaintProperty property, string channel, float alpha, RenderTexture src, RenderTexture dest)
        {
            RenderTexture tex2 = thumnnail ? null : GetBitmap(l, "mask") == null ? null : GetRenderTexture(l.id, "mask");
            // With Normal blending the decal is painted straight onto src, with opacity folded
            // into the color alpha, and src itself is returned. The caller sees no new buffer and
            // keeps its buffer order.
            if (thumnnail || l.blendtype == BlendType.Normal) {
                var fillcolor = property.color;
                // Single-channel targets take the scalar value as gray.
                if (CountChannel(channel) == 1) {
                    fillcolor = new Color(property.value, property.value, property.value, 1);
                }

                if (!thumnnail) {
                    fillcolor = new Color(fillcolor.r, fillcolor.g, fillcolor.b, fillcolor.a * alpha);
                }

                var settings = new BrushSettings.Builder()
                    .SetCameraPosition(l.cameraposition)
                    .SetCameraDirection(l.cameradirection)
                    .SetFrontOnly(true)
                    .SetIso(l.iso)
                    .Build();
                DrawDecalInternal(src, settings, l.decalposition, l.decalnormal, l.decalrotation, l.decalsize, fillcolor, property.filltexture, tex2, GetMesh(), materialIndex);
                return src;
            }
            else {
                // Other blend modes need the decal on its own first. It is painted onto a
                // transparent temporary, then blended onto src into dest with the layer's mode and
                // opacity.
                RenderTexture tempTexture = GetTemporaryRenderTexture(src.width, src.height, src.format);
                Clear(tempTexture, new Color(0, 0, 0, 0));

                var fillcolor = CountChannel(channel) == 1 ? new Color(property.value, property.value, property.value, 1) : new Color(property.color.r, property.color.g, property.color.b, property.color.a);
                var settings = new BrushSettings.Builder()
                    .SetCameraPosition(l.cameraposition)
                    .SetCameraDirection(l.cameradirection)
                    .SetFrontOnly(true)
                    .SetIso(l.iso)
                    .Build();
                DrawDecalInternal(tempTexture, settings, l.decalposition, l.decalnormal, l.decalrotation, l.decalsize, fillcolor, property.filltexture, tex2, GetMesh(), materialIndex);

                LayerComposite(src, tempTexture, dest, l.blendtype, new Vector4(1, 1, 0, 0), new Color(1, 1, 1, alpha), tex2);

                ReleaseTemporaryRenderTexture(tempTexture);
            }

            return dest;
        }
        /// <summary>
        /// Composites a group's visible direct children onto a transparent buffer, then blends that
        /// result onto src with the group's mode, opacity and mask. Nested groups recurse through
        /// DrawLayerInternal.
        /// </summary>
        private RenderTexture DrawGroup(TexturePaintLayer l, RenderTexture src, string channel, RenderTexture dest, bool previewbrush, bool thumnnail, float alpha)
        {
            List<int> order = new List<int>();
            // Refreshes m_LayerOrder from the current tree so Insert orders the children as they
            // are displayed.
            m_LayerOrder = GetLayers(RootLayer).Reverse().Select(item => item.id).ToArray();
            // Not recursive: only direct children are listed, because child groups draw their own
            // subtrees.
            Insert(order, l.id, false);

            var buf1 = GetTemporaryRenderTexture(src.width, src.height, RenderTextureFormat.ARGB32);
            Clear(buf1, new Color(0, 0, 0, 0));

            var temp = buf1;
            int count = 0;
            for (int i = 0; i < order.Count; i++) {
                var item = GetLayer(order[i]);
                if (item.visible) {
                    // Ping-pong between buf1 and dest. Each layer reads the latest result and
                    // writes into the other buffer, or returns its input unchanged when it draws
                    // nothing.
                    temp = DrawLayerInternal(item, channel, temp, temp == buf1 ? dest : buf1, false, previewbrush);
                    count++;
                }
            }

            RenderTexture tex2 = GetBitmap(l, "mask") == null ? null : GetRenderTexture(l.id, "mask");
            // The group result goes into whichever buffer does not hold the children. If that is
            // buf1, it is copied to dest below, so dest always ends with the output.
            LayerComposite(src, temp, temp == buf1 ? dest : buf1, thumnnail ? BlendType.Normal : l.blendtype, new Vector4(1, 1, 0, 0), new Color(1, 1, 1, alpha), tex2);

            if(temp != buf1) {
                Graphics.Blit(buf1, dest);
            }

            ReleaseTemporaryRenderTexture(buf1);

            return dest;
        }

        /// <summary>
        /// Blends a painted layer's bitmap onto src. Pending preview strokes for this layer and
        /// channel are drawn onto a temporary copy, so the stored pixels and history stay
        /// untouched; without any, the bitmap is used directly.
        /// </summary>
        private RenderTexture DrawBitmap(TexturePaintLayer l, string channel, bool thumnnail, RenderTexture src, float alpha, RenderTexture dest)
        {
            var mask = thumnnail ? null : GetBitmap(l, "mask") == null ? null : GetRenderTexture(l.id, "mask");
            RenderTexture tex = null;
            RenderTexture brush = GetRenderTexture(l.id, channel);
            for (int i = 0; i < previewBrush.Count; i++) {
                History item = previewBrush[i];
                if (item.layerid != l.id || item.channel != channel) {
                    continue;
                }

                // The copy is made only when the first matching preview stroke is found.
                if (tex == null) {
                    tex = GetTemporaryRenderTexture(brush.width, brush.height, brush.format);
                    Graphics.Blit(brush, tex);
                }

                if (item.command == Command.DrawBrush || item.command == Command.DrawBrush2D) {
                    var settings = new BrushSettings.Builder()
                        .SetCameraPosition(item.cameraposition)
                        .SetCameraDirection(item.cameradirection)
                        .SetCameraUp(item.cameraup)
                        .SetBrushShape(item.brushshape)
                        .SetHardness(item.hardness)
                        .SetTextureSpace(item.command == Command.DrawBrush2D)
                        .SetIso(item.iso)
                        .SetFrontOnly(item.frontonly)
                        .Build();
                    DrawBrushArrayToTexture(tex, settings, item.position, item.brushsize, item.colors, GetMesh(), materialIndex);
                }
                else if (item.command == Command.DrawDecal) {
                    var settings = new BrushSettings.Builder()
                        .SetCameraPosition(item.cameraposition)
                        .SetCameraDirection(item.cameradirection)
                        .SetFrontOnly(item.frontonly)
                        .SetIso(item.iso)
                        .Build();
                    for (int j = 0; j < item.position.Length; j++) {
                        DrawDecalInternal(tex, settings, item.position[j], item.normal, item.rotation, item.decalsize, item.color, item.texture, null, GetMesh(), materialIndex);
                    }
                }
                else if (item.command == Command.DrawDecal2D) {
                    for (int j = 0; j < item.position.Length; j++) {
                        DrawDecal2DInternal(tex, item.position[j], item.rotation, item.decalsize.x, item.texture, item.color, null);
                    }
                }
            }

            // Opacity goes into all four color components.
            LayerComposite(src, tex != null ? tex : brush, dest, thumnnail ? BlendType.Normal : l.blendtype, new Vector4(1, 1, 0, 0), new Color(alpha, alpha, alpha, alpha), mask);

            if (tex != null)
            {
                ReleaseTemporaryRenderTexture(tex);
            }

            return dest;
        }

        /// <summary>
        /// Dispatches by layer type and returns the texture that holds the result. Returning src
        /// means nothing was drawn, and callers must keep using src rather than swap buffers. Fill
        /// and Sticker layers draw only when their property for the channel is active; painted
        /// layers draw only when they have a bitmap for the channel.
        /// </summary>
        private RenderTexture DrawLayerInternal(TexturePaintLayer l, string channel, RenderTexture src, RenderTexture dest, bool thumnnail, bool previewbrush = false)
        {
            // Opacity is a percentage clamped to 0..1, e.g. 75 gives 0.75; thumbnails always use
            // full opacity.
            float alpha = thumnnail ? 1 : Mathf.Clamp01(l.opacity / 100.0f);
            // Fully transparent layers are skipped without touching dest.
            if (alpha == 0) {
                return src;
            }

            if (l.type == TexturePaintLayer.Type.Fill)
            {
                var property = TexturePaintProperty.Find(l.Properties, channel);
                if (property != null && property.IsActive)
                {
                    return FillLayer(property, channel, l, thumnnail, src, alpha, dest);
                }
            }
            else if (l.type == TexturePaintLayer.Type.Sticker)
            {
                var property = TexturePaintProperty.Find(l.Properties, channel);
                if (property != null && property.IsActive) {
                    return DrawSticker(thumnnail, l, property, channel, alpha, src, dest);
                }
            }
            else if (l.type == TexturePaintLayer.Type.Group)
            {
                return DrawGroup(l, src, channel, dest, previewbrush, thumnnail, alpha);
            }
            else
            {
                if (GetBitmap(l, channel) != null)
                {
                    return DrawBitmap(l, channel, thumnnail, src, alpha, dest);
                }
            }

            return src;
        }

        /// <summary>
        /// Renders one layer alone over the thumbnail background into a cached square texture of
        /// the given size, under key "layerid#thumbnail", so a different size recreates it.
        /// Single-channel content is drawn into a temporary first and then copied in single-channel
        /// mode.
        /// </summary>
        public RenderTexture GetLayerThumbnail(int layerid, string channel, int size)
        {
            RenderTexture tex = GetRenderTexture(layerid + "#thumbnail", RenderTextureFormat.ARGB32, size);
            var singleChannel = CountChannel(channel) == 1;

            RenderTexture buff = singleChannel ? GetTemporaryRenderTexture(tex.width, tex.height, RenderTextureFormat.ARGB32) : tex;
            using (var ctx = new TextureRenderingHelper()) {
                var l = GetLayer(layerid);

                // The background is drawn at full resolution, and the layer composite writes
                // straight into the thumbnail-size buffer.
                RenderTexture tempTexture = GetTemporaryRenderTexture(resolution, resolution, RenderTextureFormat.ARGB32);

                ctx.Blit(null, tempTexture, EditorMaterialPass.ThumbnailBackground);
                // When the layer draws nothing, the background alone is copied.
                if (DrawLayerInternal(l, channel, tempTexture, buff, true) == tempTexture) {
                    Graphics.Blit(tempTexture, buff);
                }

                ReleaseTemporaryRenderTexture(tempTexture);

                if (buff != tex) {
                    CopyTexture(buff, tex, true);
                    ReleaseTemporaryRenderTexture(buff);
                }
            }

            return tex;
        }

        /// <summary>
        /// Copies the layer's mask in single-channel mode into a cached "layerid#thumbnailmask"
        /// texture of the given size.
        /// </summary>
        public RenderTexture GetLayerMaskThumbnail(int layerid, int size)
        {
            RenderTexture tex = GetRenderTexture(layerid + "#thumbnailmask", RenderTextureFormat.ARGB32, size);

            RenderTexture tex1 = GetRenderTexture(layerid, "mask");
            if (tex1 != null) {
                CopyTexture(tex1, tex, true);
                return tex;
            }

            return tex;
        }

        /// <summary>
        /// Returns the cached texture for id or creates one; a size of 0 means resolution.
        /// texFormat and linear apply only on creation, and a size of 0 never resizes a texture
        /// that already exists.
        /// </summary>
        public RenderTexture GetRenderTexture(string id, RenderTextureFormat texFormat, int size, bool linear = false)
        {
            RenderTexture temp;
            if (!renderTextures.TryGetValue(id, out temp)) {

                if (size == 0) {
                    size = resolution;
                }

                temp = new RenderTexture(size, size, 0, texFormat, linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB);
                temp.name = id;
                renderTextures.Add(id, temp);
            }
            else if(size != 0 && temp.width != size) {
                // A nonzero size that differs from the cached width destroys the texture and
                // creates a new one, so its pixels are lost.
                DestroyImmediate(temp);
                renderTextures.Remove(id);
                return GetRenderTexture(id, texFormat, size, linear);
            }

            return temp;
        }

        /// <summary>
        /// Picks random ids until one is unused. Random.Range with int arguments excludes max, so
        /// ids fall in 1..59998, and the guard throws once that many layers exist, before the loop
        /// could run forever.
        /// </summary>
        public int GenerateNewLayerID()
        {
            const int min = 1;
            const int max = 59999;

            // With min 1 and max 59999 the limit is 59998 layers, the number of possible ids.
            if (Layers.Count >= max - min) {
                throw new InvalidOperationException("No more layers can be created.");
            }

            System.Func<int> randomid = () =>
            {
                return UnityEngine.Random.Range(min, max);
            };

            int layerid = randomid();
            while (Layers.Any(item => item.id == layerid)) {
                layerid = randomid();
            }

            return layerid;
        }

        /// <summary>
        /// Appends the ids of layers whose Group equals group: first in m_LayerOrder order, then,
        /// in m_Layer order, any that order lacks. With recur, a group's descendants come before
        /// the group itself. Example: tree A, G(B, C) gives m_LayerOrder C, B, G, A, so group 0
        /// yields G then A, and the first child is composited last, on top.
        /// </summary>
        void Insert(List<int> order, int group, bool recur)
        {
            for (int i = 0; i < m_LayerOrder.Length; i++) {
                TexturePaintLayer l = GetLayer(m_LayerOrder[i]);
                if (l == null) {
                    continue;
                }
                if (l.Group == group) {
                    if (l.type == TexturePaintLayer.Type.Group) {
                        if (recur)
                            Insert(order, l.id, true);
                    }
                    order.Add(m_LayerOrder[i]);
                }
            }
            for (int i = 0; i < m_Layer.Count; i++) {
                TexturePaintLayer l = m_Layer[i];
                if (l.Group == group) {
                    if (order.IndexOf(l.id) == -1) {
                        if (l.type == TexturePaintLayer.Type.Group) {
                            if (recur)
                                Insert(order, l.id, true);
                        }
                        order.Add(l.id);
                    }
                }
            }
        }

        /// <summary>
        /// Same ordering as the id overload, but collects the layer objects.
        /// </summary>
        void Insert(List<TexturePaintLayer> order, int group, bool recur)
        {
            for (int i = 0; i < m_LayerOrder.Length; i++) {
                var l = GetLayer(m_LayerOrder[i]);
                if (l == null) {
                    continue;
                }
                if (l.Group == group) {
                    if (l.type == TexturePaintLayer.Type.Group) {
                        if (recur)
                            Insert(order, l.id, true);
                    }
                    order.Add(l);
                }
            }
            for (int i = 0; i < m_Layer.Count; i++) {
                var l = m_Layer[i];
                if (l.Group == group) {
                    if (order.IndexOf(l) == -1) {
                        if (l.type == TexturePaintLayer.Type.Group) {
                            if (recur)
                                Insert(order, l.id, true);
                        }
                        order.Add(l);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a layer with a property for every current channel, adds it to Layers, attaches it
        /// under its group at insertIndex and subscribes to its changes.
        /// </summary>
        TexturePaintLayer AddNewLayer(int layerid, TexturePaintLayer.Type layertype, string layername, BlendType blendtype, Color color, int @group, int insertIndex) {

            var g = group == 0 ? RootLayer : GetLayer(@group);

            var layer = new TexturePaintLayer();

            // An id of 0 draws a random one in 1..65534.
            layer.id = layerid == 0 ? UnityEngine.Random.Range(1, 65535) : layerid;
            layer.type = layertype;
            layer.blendtype = blendtype;
            layer.name = layername;
            layer.Group = group;
            layer.PaintData = this;
            Layers.Add(layer);
            layer.AddProperty(Channels.ToArray());
            layer.SetParent(g, insertIndex);
            layer.PropertyChanged += this.Layer_PropertyChanged;

            return layer;
        }

        /// <summary>
        /// Any property change on any layer recomposites every channel and redraws all thumbnails.
        /// </summary>
        void Layer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAllTexture(true);
            UpdateAllThumbnail();
        }

        /// <summary>
        /// Raises HistoryPos only when the value actually changes.
        /// </summary>
        public int HistoryPos
        {
            get { return historyPos; }
            private set
            {
                if (historyPos != value)
                {
                    historyPos = value;
                    InvokePropertyChangedEvent("HistoryPos");
                }
            }
        }

        private UnityEngine.Mesh GetMesh()
        {
            return m_Mesh;
        }

        /// <summary>
        /// Creates the shared painter material on first use. It returns null while the shader
        /// cannot be found, and Clear checks for that.
        /// </summary>
        public static Material GetEditorMaterial()
        {
            if (_material == null)
            {
                Shader shader = Shader.Find("Hidden/CyneZa_TexturePainter");
                if (shader != null)
                {
                    _material = new Material(shader);
                }
            }

            return _material;
        }

        /// <summary>
        /// 2x2 opaque white texture. It stands in for a missing fill or decal texture, so the tint
        /// color alone shows.
        /// </summary>
        static Texture WhiteTexture
        {
            get
            {
                if (_whitetexture == null)
                {
                    var bak = RenderTexture.active;
                    var tex = new Texture2D(2, 2);
                    tex.SetPixels(new Color[] { Color.white, Color.white, Color.white, Color.white });
                    tex.Apply();
                    RenderTexture.active = bak;
                    _whitetexture = tex;
                }

                return _whitetexture;
            }
        }

        /// <summary>
        /// Moves the applied position to pos. Going forward, records are executed one by one. Going
        /// backward, nothing is inverted: each touched layer is rebuilt by replaying its records up
        /// to pos from the latest keyframe. Composites are refreshed at the end.
        /// </summary>
        public void UpdateHistory(int pos, bool force_exec = false)
        {
            if (pos < 0) {
                return;
            }

            // Full rebuild, e.g. after load: every layer named before pos is replayed. historyPos
            // marks the end of the range whose structural changes are reverted.
            if (force_exec) {
                var layers = new List<int>();
                for (int i = 0; i < pos; i++) {
                    if (layers.IndexOf(history[i].layerid) == -1) {
                        layers.Add(history[i].layerid);
                    }
                }

                for (int i = 0; i < layers.Count; i++) {
                    ExecHistory(layers[i], 0, pos, historyPos, true);
                }

                HistoryPos = pos;
            }
            else if (pos < historyPos) {
                // Undo collects the layers touched by the records being dropped; a resolution
                // change marks every painted layer.
                var layers = new List<int>();
                bool resized = false;
                for (int i = pos; i < historyPos; i++) {
                    History item = history[i];
                    if (item.layerid != 0 && layers.IndexOf(item.layerid) == -1) {
                        layers.Add(item.layerid);
                    }
                    else if (item.command == Command.ChangeResolution) {
                        resized = true;
                        foreach (var layer in m_Layer) {
                            if (layer.type == TexturePaintLayer.Type.Normal && layers.IndexOf(layer.id) == -1) {
                                layers.Add(layer.id);
                            }
                        }
                    }
                }

                for (int i = 0; i < layers.Count; i++) {
                    ExecHistory(layers[i], 0, pos, historyPos, resized);
                }

                HistoryPos = pos;
            }
            else if (pos > historyPos) {
                // Redo executes the records from historyPos up to pos in order.
                while (pos > historyPos) {
                    DoAction(history[historyPos]);
                    HistoryPos++;
                }
            }

            UpdateAllTexture(false);
        }

        /// <summary>
        /// Rebuilds one layer for undo. Each of its channels is replayed from its latest keyframe
        /// before end, but only if a dropped record between end and current touched that channel or
        /// the resolution, or force_exec is set. Afterwards, structural records being dropped are
        /// reverted.
        /// </summary>
        private void ExecHistory(int layerid, int begin, int end, int current, bool force_exec)
        {
            var starts = new Dictionary<string, int>();
            for (int i = 0; i < end; i++) {
                History item = history[i];
                // Structural records carry no pixels, so they never start a channel's replay.
                if (item.layerid == layerid
                    && item.command != Command.AddLayer
                    && item.command != Command.RemoveLayer
                    && item.command != Command.ChageLayerGroupAndOrder
                    && item.command != Command.DuplicateLayer
                    && item.command != Command.MergeGroup
                    && item.command != Command.SetResolution) {
                    // The first record of a channel is its start until a later keyframe replaces
                    // it. Example: ClearColor at 2, brush at 5, Snapshot at 9 and brush at 12 with
                    // end 14 give start 9.
                    if (!starts.ContainsKey(item.channel)) {
                        starts.Add(item.channel, i);
                    }
                    else if (item.command == Command.Snapshot || item.command == Command.ClearColor) {
                        starts[item.channel] = i;
                    }
                }
            }

            // A mask or layer removed in the dropped range is recreated (a mask black, a layer from
            // its record) before the pixel replay, so the replay has a texture to draw into.
            for (int i = end; i < current; i++) {
                History item = history[i];
                if (item.command == Command.RemoveMask) {
                    CreateMask(item.layerid, Color.black, null, false);
                }
                else if (item.command == Command.RemoveLayer && GetLayer(item.layerid) == null) {
                    AddNewLayer(item.layerid, item.layertype, item.layername, BlendType.Normal, item.color, item.group, item.current_order);
                }
            }

            // Channels untouched by the dropped records keep their current pixels.
            foreach (var kv in starts) {
                bool exec = force_exec;
                for (int i = end; i < current; i++) {
                    History item = history[i];
                    if (item.layerid == layerid && item.channel == kv.Key) {
                        exec = true;
                        break;
                    }
                    if (item.layerid == layerid && item.command == Command.ChangeResolution) {
                        exec = true;
                        break;
                    }
                    if (item.layerid == layerid && item.command == Command.RemoveLayer) {
                        exec = true;
                        break;
                    }
                }

                if (exec) {
                    ExecHistory(layerid, kv.Key, kv.Value, end);
                }
            }

            // Structural reverts run after the pixel replay: added or duplicated layers and created
            // masks are removed, and moved or removed layers go back to their old group and index.
            for (int i = end; i < current; i++) {
                History item = history[i];
                if (item.command == Command.AddLayer || item.command == Command.DuplicateLayer) {
                    RemoveLayer(item.layerid, false);
                }
                else if (item.command == Command.CreateMask) {
                    RemoveMaskInternal(item.layerid);
                }
                else if (item.command == Command.ChageLayerGroupAndOrder) {
                    var l = GetLayer(item.layerid);
                    if (l != null) {
                        var g = item.oldgroup == 0 ? RootLayer : GetLayer(item.oldgroup);
                        l.Group = item.oldgroup;
                        l.Parent = null;
                        l.SetParent(g, item.current_order);
                    }
                }
                else if (item.command == Command.RemoveLayer) {
                    var l = GetLayer(item.layerid);
                    var g = item.group == 0 ? RootLayer : GetLayer(item.group);
                    l.Parent = null;
                    l.SetParent(g, item.current_order);
                }
            }
        }

        /// <summary>
        /// Replays one layer channel from begin to end. If the first record is not a keyframe, the
        /// texture is cleared to black first, so strokes do not pile onto stale pixels.
        /// </summary>
        private void ExecHistory(int layerid, string channel, int begin, int end)
        {
            for (int i = begin; i < end; i++) {
                History item = history[i];
                if (item.layerid == layerid && item.channel == channel) {
                    if (i == begin && item.command != Command.ClearColor && item.command != Command.Snapshot) {
                        Clear(layerid, channel, Color.black);
                    }
                    DoAction(item);
                }
            }
        }

        /// <summary>
        /// Records and executes an AddLayer. Ids must be in 1..59998, the range GenerateNewLayerID
        /// produces.
        /// </summary>
        public void AddLayer(TexturePaintLayer.Type layertype, int layerid, string name, Color color, int group, int index)
        {
            if (layerid < 1 || layerid >= 59999) {
                throw new ArgumentOutOfRangeException("layerid", "The value of 'layerid' must be greater than 0 or less than 59999.");
            }

            AddCommand(new History() { command = Command.AddLayer, layertype = layertype, layerid = layerid, layername = name, color = color, group = group, index = index });

            // A Sticker layer also gets an initial DrawDecal on Albedo with a default placement:
            // at the origin, facing up, unit size, in the layer color. This gives the sticker a
            // recorded placement from the start.
            if (layertype == TexturePaintLayer.Type.Sticker) {
                var history = new History();
                history.command = Command.DrawDecal;
                history.channel = "Albedo";
                history.layerid = layerid;
                history.cameraposition = Vector3.zero;
                history.cameradirection = Vector3.forward;
                history.position = new Vector3[] { Vector3.zero };
                history.rotation = 0;
                history.normal = Vector3.up;
                history.decalsize = Vector3.one;
                history.texture = null;
                history.color = color;
                history.frontonly = true;
                history.iso = false;
                AddCommand(history);
            }
        }

        /// <summary>
        /// Adds an existing layer directly, without history, using the given properties or defaults
        /// for every channel; its parent comes from its Group.
        /// </summary>
        public void AddLayer(TexturePaintLayer layer, TexturePaintProperty[] properties = null) {

            var group = layer.Group == 0 ? RootLayer : GetLayer(layer.Group);

            layer.PaintData = this;
            Layers.Add(layer);
            layer.Parent = group;
            if (properties == null) {
                layer.AddProperty(Channels.ToArray());
            }
            else
            {
                layer.Properties.AddRange(properties);
            }
            layer.PropertyChanged += this.Layer_PropertyChanged;
        }

        /// <summary>
        /// Records the move together with the layer's current index and group, so undo can put it
        /// back. nextitem is the target index in the new parent.
        /// </summary>
        public void ChangeLayerGroupAndOrder(int layerid, int group, int nextitem)
        {
            var l = GetLayer(layerid);
            var g = group != 0 ? GetLayer(group) : RootLayer;

            var current_order = l.Parent.Childs.IndexOf(l);
            AddCommand(new History() { command = Command.ChageLayerGroupAndOrder, layerid = layerid, group = @group, nextitem = nextitem, current_order = current_order, oldgroup = l.Group });
        }

        /// <summary>
        /// Records a removal using a position supplied by the caller instead of reading it from the
        /// tree.
        /// </summary>
        public void RemoveLayer(int layerid, int current_group, int current_order) {
            TexturePaintLayer l = GetLayer(layerid);
            History history = new History { command = Command.RemoveLayer, layerid = l.id, layertype = l.type, layername = l.name, group = current_group, current_order = current_order, color = Color.black };
            AddCommand(history);
        }

        /// <summary>
        /// With stackhistory, the layer's current group and index are recorded for undo, and
        /// DoAction calls back with false. The direct path unsubscribes the layer, drops its
        /// channel properties, removes it from Layers and detaches it. Its render textures stay in
        /// renderTextures.
        /// </summary>
        public void RemoveLayer(int layerid, bool stackhistory)
        {
            if (stackhistory) {
                TexturePaintLayer l = GetLayer(layerid);
                var index = l.Parent.Childs.IndexOf(l);
                History history = new History { command = Command.RemoveLayer, layerid = l.id, layertype = l.type, layername = l.name, group = l.Group, current_order = index, color = Color.black };
                AddCommand(history);

            }
            else {

                GetEditorMaterial();

                for (int i = 0; i < Layers.Count; i++) {
                    var item = Layers[i];
                    if (item.id == layerid) {

                        item.PropertyChanged -= Layer_PropertyChanged;

                        item.RemoveProperty(Channels.ToArray());
                        Layers.RemoveAt(i);
                        item.PaintData = null;
                        item.Parent = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gives a layer a mask filled with c, or with the decoded images. With stackhistory, a
        /// CreateMask record is followed either by a Snapshot, not executed because the image is
        /// restored below, or by an executed ClearColor. The path without history is how undo
        /// recreates a removed mask.
        /// </summary>
        public void CreateMask(int layerid, Color c, byte[] images, bool stackhistory) {
            if (stackhistory) {
                this.AddCommand(new History { command = Command.CreateMask, channel = "mask", layerid = layerid });
                if (images != null) {
                    AddCommand(new History { command = Command.Snapshot, channel = "mask", layerid = layerid, bitmap_image = images, size = resolution }, false);
                }
                else {
                    AddCommand(new History { command = Command.ClearColor, channel = "mask", layerid = layerid, color = c, size = resolution });
                }
            }

            // The create flag follows stackhistory. On the recorded path, the executed CreateMask
            // record has already added the bitmap entry.
            this.GetBitmap(layerid, "mask", stackhistory);
            RenderTexture rt = GetRenderTexture(layerid, "mask");
            if (images != null) {
                RestoreSnapshot(layerid, "mask", images);
                return;
            }
            // Runs after any executed ClearColor, which forces alpha to 0, so the mask ends up
            // holding c including its alpha.
            Clear(rt, c);
        }

        /// <summary>
        /// Removes the first mask bitmap entry of the layer; the mask render texture is left in
        /// renderTextures.
        /// </summary>
        void RemoveMaskInternal(int layerid) {
            TexturePaintLayer l = GetLayer(layerid);
            if (l != null) {
                for (int j = 0; j < l.Bitmaps.Count; j++) {
                    if (l.Bitmaps[j].channel == "mask") {
                        l.Bitmaps.RemoveAt(j);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// With stackhistory the record is added and executed; otherwise the entry is removed at
        /// once.
        /// </summary>
        public void RemoveMask(int layerid, bool stackhistory) {
            if (stackhistory) {
                History history = new History { command = Command.RemoveMask, layerid = layerid, channel = "mask" };
                AddCommand(history);
            }
            else {
                RemoveMaskInternal(layerid);
            }
        }

        /// <summary>
        /// Finds an earlier record that a new stamp can join. It works only at the tip of history,
        /// or in previewBrush, and scans back through the trailing run of records with the same
        /// command. It returns the newest record whose layer, channel, camera, iso, hardness and
        /// front-only flag all match; a different command ends the search.
        /// </summary>
        private History FindCommand(Command command, bool previewbrush, int layerid, string channel, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, bool frontonly)
        {
            List<History> his;
            if (previewbrush) {
                his = previewBrush;
            }
            else {
                // Once undo has moved the position, new stamps never merge into records that might
                // be dropped.
                if (history.Count == 0 || history.Count != HistoryPos) {
                    return null;
                }

                his = history;
            }

            for (int i = his.Count - 1; i >= 0; i--) {
                History item = his[i];
                if (item.command != command) {
                    break;
                }

                if (item.channel == channel && item.layerid == layerid && item.cameraposition == cameraposition && item.cameradirection == cameradirection && item.iso == iso && item.hardness == hardness && item.frontonly == frontonly) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Extends a matching stroke record instead of adding a new one. The record briefly holds
        /// only the new stamp, so DoAction draws just that, and then it gets the full arrays back.
        /// Example: a record with 3 positions plus one stamp draws 1 and ends with 4. Returns false
        /// when nothing matches.
        /// </summary>
        private bool CombineCommand(Command command, bool previewbrush, int layerid, string channel, Vector3 brushposition, float brushsize, Color brushcolor, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, bool frontonly)
        {
            var last = FindCommand(command, previewbrush, layerid, channel, hardness, cameraposition, cameradirection, iso, frontonly);
            if (last != null) {
                var positions = new List<Vector3>(last.position);
                var sizes = new List<float>(last.brushsize);
                var colors = new List<Color>(last.colors);
                positions.Add(brushposition);
                sizes.Add(brushsize);
                colors.Add(brushcolor);
                last.position = new Vector3[] { brushposition };
                last.brushsize = new float[] { brushsize };
                last.colors = new Color[] { brushcolor };
                DoAction(last);

                last.position = positions.ToArray();
                last.brushsize = sizes.ToArray();
                last.colors = colors.ToArray();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Array form of the merge: the new arrays are drawn alone, then appended to the record.
        /// </summary>
        private bool CombineCommand(Command command, bool previewbrush, int layerid, string channel, Vector3[] brushposition, float[] brushsize, Color[] brushcolor, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, bool frontonly)
        {
            var last = FindCommand(command, previewbrush, layerid, channel, hardness, cameraposition, cameradirection, iso, frontonly);
            if (last != null) {
                var positions = new List<Vector3>(last.position);
                var sizes = new List<float>(last.brushsize);
                var colors = new List<Color>(last.colors);
                positions.AddRange(brushposition);
                sizes.AddRange(brushsize);
                colors.AddRange(brushcolor);
                last.position = brushposition;
                last.brushsize = brushsize;
                last.colors = brushcolor;
                DoAction(last);

                last.position = positions.ToArray();
                last.brushsize = sizes.ToArray();
                last.colors = colors.ToArray();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Broadcasts one size and one color to every new position with FillArray, then draws and
        /// appends them.
        /// </summary>
        private bool CombineCommand(Command command, bool previewbrush, int layerid, string channel, Vector3[] brushposition, float brushsize, Color brushcolor, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, bool frontonly)
        {
            var last = FindCommand(command, previewbrush, layerid, channel, hardness, cameraposition, cameradirection, iso, frontonly);
            if (last != null) {
                var positions = new List<Vector3>(last.position);
                var sizes = new List<float>(last.brushsize);
                var colors = new List<Color>(last.colors);
                last.position = brushposition;
                last.brushsize = FillArray(brushsize, brushposition.Length);
                last.colors = FillArray(brushcolor, brushposition.Length);
                DoAction(last);


                positions.AddRange(last.position);
                sizes.AddRange(last.brushsize);
                colors.AddRange(last.colors);
                last.position = positions.ToArray();
                last.brushsize = sizes.ToArray();
                last.colors = colors.ToArray();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records one 3D stamp, merges it into the previous stroke when combinable, or queues it
        /// as a preview. Layers without a bitmap for the channel are skipped, so TestBrush must
        /// create bitmaps beforehand.
        /// </summary>
        private void DrawBrush(int layerid, string channel, Vector3 brushposition, float brushsize, BrushShape brushshape, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, Vector3 cameraup, bool erasebrush, Color color, bool previewbrush, bool combinable = false) {
            if (this.GetBitmap(layerid, channel, false) == null) {
                return;
            }

            if(combinable) {
                if (CombineCommand(erasebrush ? Command.EraseBrush : Command.DrawBrush, previewbrush, layerid, channel, brushposition, brushsize, color, hardness, cameraposition, cameradirection, iso, true)) {
                    return;
                }
            }

            var command = new History { 
                command = erasebrush ? Command.EraseBrush : Command.DrawBrush, channel = channel, layerid = layerid, cameraposition = cameraposition, cameradirection = cameradirection,
                position = new Vector3[] { brushposition }, cameraup = cameraup, brushsize = new float[] { brushsize }, brushshape = brushshape, size = brushsize, hardness = hardness, colors = new Color[] { color },
                frontonly = true, iso = iso
            };

            if (previewbrush) {
                previewBrush.Add(command);
                return;
            }

            this.AddCommand(command);
        }

        /// <summary>
        /// Same as DrawBrush for a batch of stamps that share one color; brushsize must have as
        /// many entries as brushposition.
        /// </summary>
        private void DrawBrushArray(int layerid, string channel, Vector3[] brushposition, float[] brushsize, BrushShape brushshape, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, Vector3 cameraup, bool erasebrush, Color color, bool previewbrush, bool combinable = false)
        {
            if (this.GetBitmap(layerid, channel, false) == null) {
                return;
            }
            var colors = FillArray(color, brushposition.Length);

            if (combinable) {
                if (CombineCommand(erasebrush ? Command.EraseBrush : Command.DrawBrush, previewbrush, layerid, channel, brushposition, brushsize, colors, hardness, cameraposition, cameradirection, false, true)) {
                    return;
                }
            }

            History history = new History
            {
                command = erasebrush ? Command.EraseBrush : Command.DrawBrush, channel = channel, layerid = layerid,
                cameraposition = cameraposition, cameradirection = cameradirection, position = brushposition, cameraup = cameraup,
                brushsize = brushsize, brushshape = brushshape, hardness = hardness, colors = colors,
                frontonly = true, iso = iso
            };
            if (previewbrush)
            {
                previewBrush.Add(history);
            }
            else
            {
                AddCommand(history);
            }
        }

        /// <summary>
        /// Records one 3D decal. It has no bitmap check, because sticker layers draw from their
        /// stored placement instead of pixels.
        /// </summary>
        private void DrawDecal(int layerid, string channel, Vector3 brushposition, Vector3 normal, float rotation, Vector3 size, Vector3 cameraposition, Vector3 cameradirection, bool iso, Texture texture, Color color, bool previewbrush, bool combinable)
        {
            History decal = new History { command = Command.DrawDecal, channel = channel, layerid = layerid, cameraposition = cameraposition, cameradirection = cameradirection, position = new Vector3[] { brushposition }, rotation = rotation, normal = normal, decalsize = size, texture = texture, color = color, frontonly = true };

            if (previewbrush)
            {
                previewBrush.Add(decal);
            }
            else
            {
                if (combinable)
                {
                    // On a Sticker layer, a combinable decal replaces the last record when it
                    // targets the same layer and channel, since a sticker keeps only its latest
                    // placement. The replacement is executed, and HistoryPos and the redo tail are
                    // left as they were.
                    if (history.Count != 0)
                    {
                        History last = history[history.Count - 1];
                        if (last.command == decal.command
                            && last.channel == decal.channel
                            && last.layerid == decal.layerid
                        )
                        {
                            var l = GetLayer(decal.layerid);
                            if (l != null && l.type == TexturePaintLayer.Type.Sticker)
                            {
                                history[history.Count - 1] = decal;
                                DoAction(decal);
                                return;
                            }
                        }
                    }
                }
                this.AddCommand(decal);
            }
        }

        /// <summary>
        /// Records UV-space decals that share one rotation and size. The camera fields get fixed
        /// values because texture-space drawing involves no camera.
        /// </summary>
        private void DrawDecal2D(int layerid, string channel, Vector3[] brushpositions, float rotation, float size, Texture texture, Color color, bool previewbrush, bool combinable)
        {
            if (this.GetBitmap(layerid, channel, false) == null) {
                return;
            }
            History history = new History { command = Command.DrawDecal2D, channel = channel, layerid = layerid, position = brushpositions, rotation = rotation, texture = texture, color = color,
                decalsize = Vector3.one * size, cameraposition = Vector3.back, frontonly = false, iso = false
            };
            if (previewbrush)
            {
                previewBrush.Add(history);
            }
            else
            {
                this.AddCommand(history);
            }
        }

        /// <summary>
        /// Returns an array holding len copies of v; a len of 0 gives an empty array.
        /// </summary>
        private static T[] FillArray<T>(T v, int len) {
            var colors = new T[len];
            for (int i = 0; i < len; i++) {
                colors[i] = v;
            }

            return colors;
        }

        /// <summary>
        /// Records UV-space stamps. Merging matches on the fixed 2D camera values, so successive 2D
        /// strokes with the same hardness on one layer and channel can join.
        /// </summary>
        private void DrawBrush2D(int layerid, string channel, Vector3[] brushpositions, float brushsize, BrushShape brushshape, float hardness, bool erasebrush, Color color, bool previewbrush, bool combinable)
        {
            if (this.GetBitmap(layerid, channel, false) == null) {
                return;
            }

            if (combinable) {
                if (CombineCommand(erasebrush ? Command.EraseBrush2D : Command.DrawBrush2D, previewbrush, layerid, channel, brushpositions, brushsize, color, hardness, Vector3.back, Vector3.forward, false, false)) {
                    return;
                }
            }

            var history = new History
            {
                command = erasebrush ? Command.EraseBrush2D : Command.DrawBrush2D, channel = channel, layerid = layerid,
                position = brushpositions, brushsize = FillArray(brushsize, brushpositions.Length), colors = FillArray(color, brushpositions.Length), brushshape = brushshape, size = brushsize, hardness = hardness,
                cameraposition = Vector3.back, cameradirection = Vector3.forward, frontonly = false, iso = false
            };

            if (previewbrush)
            {
                previewBrush.Add(history);
            }
            else
            {
                this.AddCommand(history);
            }
        }

        /// <summary>
        /// Records the copy: layerid holds the new id and index the source id, as DoAction expects.
        /// </summary>
        public void DuplicateLayer(int layerid, int newlayerid, int group) {
            History history = new History { command = Command.DuplicateLayer, layerid = newlayerid, index = layerid, group = group };
            this.AddCommand(history);
        }

        /// <summary>
        /// Records a merge, with layerid as the source and index as the destination layer id.
        /// </summary>
        public void MergeGroup(int newlayerid, int layerid) {
            History history = new History { command = Command.MergeGroup, layerid = layerid, index = newlayerid };
            this.AddCommand(history);
        }

        public void TestBrush()
        {
            TestBrush(selectedLayer, PaintBrushSettings.SelectedChannel == "mask");
        }

        /// <summary>
        /// Makes sure the target layer has bitmaps for the mask, or for every active brush channel,
        /// before strokes arrive, since the draw helpers skip layers without one. Missing bitmaps
        /// are created with a recorded ClearColor.
        /// </summary>
        public void TestBrush(int layer, bool mask)
        {
            if (mask)
            {
                this.GetBitmap(layer, PaintBrushSettings.SelectedChannel, true);
            }
            else
            {
                foreach (TexturePaintProperty item in TexturePaintProperty.BrushValue.Where(item => item.IsActive))
                {
                    this.GetBitmap(layer, item.channel, true);
                }
            }
        }

        /// <summary>
        /// Drops pending preview strokes; committed history is unaffected.
        /// </summary>
        public void ClearPrewviewBrush()
        {
            previewBrush.Clear();
        }

        /// <summary>
        /// Entry point for one brush dab on the selected layer. Mask painting uses the mask value
        /// as gray with brush opacity as alpha; otherwise each active brush property with an
        /// existing channel gets its own record. Decals are used when the property has a fill
        /// texture or the layer is a Sticker, and texturespace picks UV-space drawing. Erasing the
        /// mask goes through the channel branch.
        /// </summary>
        public void DrawBrush(Vector3 brushposition, Vector3 normal, float rotation, Vector3 size, float brushsize, BrushShape brushshape, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, Vector3 cameraup, bool erasebrush, bool texturespace, bool previewbrush, bool combinable)
        {
            float opacity = PaintBrushSettings.ActualOpacity;

            if ((PaintBrushSettings.SelectedChannel == "mask" && !erasebrush))
            {
                float maskV = PaintBrushSettings.MaskValue;
                var color = new Color(maskV, maskV, maskV, opacity);

                if (!texturespace)
                {
                    DrawBrush(selectedLayer, "mask", brushposition, brushsize, brushshape, hardness, cameraposition, cameradirection, iso, cameraup, false, color, previewbrush, combinable);
                }
                else
                {
                    DrawBrush2D(selectedLayer, "mask", new Vector3[] { brushposition }, brushsize, brushshape, hardness, false, color, previewbrush, combinable);
                }
                // The mask affects every channel, so all composites are rebuilt.
                this.UpdateAllTexture(false);
            }
            else
            {
                foreach (TexturePaintProperty item in TexturePaintProperty.BrushValue.Where(item => item.IsActive && FindChannel(item.channel) != null))
                {
                    // R8 channels paint the scalar value as gray, and opacity scales alpha only,
                    // e.g. value 0.6 at opacity 0.5 gives (0.6, 0.6, 0.6, 0.5).
                    var color = GetTextureFormat(item.channel) == TexturePaintChannel.PixelFormat.R8 ? new Color(item.value, item.value, item.value, 1) : item.color;
                    color.a *= opacity;

                    var layer = GetLayer(selectedLayer);
                    // Sticker layers always take the decal path, because they store a placement
                    // instead of pixels.
                    if (!erasebrush && (item.filltexture != null || layer.type == TexturePaintLayer.Type.Sticker)) {
                        if (!texturespace) {
                            DrawDecal(selectedLayer, item.channel, brushposition, normal, rotation, size, cameraposition, cameradirection, iso, item.filltexture, color, previewbrush, combinable);
                        }
                        else {
                            DrawDecal2D(selectedLayer, item.channel, new Vector3[] { brushposition }, rotation, brushsize, item.filltexture, color, previewbrush, combinable);
                        }
                    }
                    else
                    {
                        if (!texturespace)
                        {
                            DrawBrush(selectedLayer, item.channel, brushposition, brushsize, brushshape, hardness, cameraposition, cameradirection, iso, cameraup, erasebrush, color, previewbrush, combinable);
                        }
                        else
                        {
                            DrawBrush2D(selectedLayer, item.channel, new Vector3[] { brushposition }, brushsize, brushshape, hardness, erasebrush, color, previewbrush, combinable);
                        }
                    }

                    // Only this channel's composite, preview and packed texture are refreshed.
                    this.UpdateTexture(item.channel);
                }
            }
        }

        /// <summary>
        /// Batch version of DrawBrush for 3D stamps. The decal branch adds one record per position,
        /// with that position's own normal and size, so normal and size must be as long as
        /// brushposition.
        /// </summary>
        public void DrawBrushArray3D(Vector3[] brushposition, Vector3[] normal, float rotation, Vector3[] size, float[] brushsize, BrushShape brushshape, float hardness, Vector3 cameraposition, Vector3 cameradirection, bool iso, Vector3 cameraup, bool erasebrush, bool previewbrush, bool combinable)
        {
            float opacity = PaintBrushSettings.ActualOpacity;

            if ((PaintBrushSettings.SelectedChannel == "mask" && !erasebrush))
            {
                float maskV = PaintBrushSettings.MaskValue;
                var color = new Color(maskV, maskV, maskV, opacity);

                DrawBrushArray(selectedLayer, "mask", brushposition, brushsize, brushshape, hardness, cameraposition, cameradirection, iso, cameraup, false, color, previewbrush, combinable);

                this.UpdateAllTexture(false);
            }
            else
            {
                foreach (TexturePaintProperty item in TexturePaintProperty.BrushValue.Where(item => item.IsActive && FindChannel(item.channel) != null))
                {
                    var color = GetTextureFormat(item.channel) == TexturePaintChannel.PixelFormat.R8 ? new Color(item.value, item.value, item.value, 1) : item.color;
                    color.a *= opacity;

                    var layer = GetLayer(selectedLayer);
                    if (!erasebrush && (item.filltexture != null || layer.type == TexturePaintLayer.Type.Sticker)) {
                        for (int i = 0; i < brushposition.Length; i++) {
                            DrawDecal(selectedLayer, item.channel, brushposition[i], normal[i], rotation, size[i], cameraposition, cameradirection, iso, item.filltexture, color, previewbrush, combinable);
                        }
                    }
                    else {
                        DrawBrushArray(selectedLayer, item.channel, brushposition, brushsize, brushshape, hardness, cameraposition, cameradirection, iso, cameraup, erasebrush, color, previewbrush, combinable);
                    }

                    this.UpdateTexture(item.channel);
                }
            }
        }

        /// <summary>
        /// Puts the display material into the model's slot: the painting clone for Regular,
        /// otherwise one of the preview materials with _Type set to the mode. Does nothing before
        /// the clone exists.
        /// </summary>
        public void UpdateMaterial(Material[] Materials, MaterialType type)
        {
            if (cloneMaterial == null)
                return;

            int i = materialIndex;

            if (type == MaterialType.Regular)
            {
                Materials[i] = Material;
            }
            else
            {
                // Texture-only modes use texturePreviewMaterial; the other modes use
                // previewMaterial.
                Materials[i] = type == MaterialType.TextureColor || type == MaterialType.TextureSingleChannel || type == MaterialType.UV ? texturePreviewMaterial : previewMaterial;

                previewMaterial.SetFloat("_Type", (float)type);

                texturePreviewMaterial.SetFloat("_Type", (float)type);

                if (type == MaterialType.Preview)
                {
                    Vector4 v = Vector4.zero;
                    Vector4 v2 = Vector4.zero;

                    // Preview mode binds every standard channel from the _preview_tex pairs and
                    // flags the present ones in _Mask and _Mask2. The flag index is the pair index
                    // minus one, so Albedo is never flagged, Metallic through Emission map to
                    // _Mask.x through w, and Normal and Height map to _Mask2.x and y.
                    for (int j = 0; j < _preview_tex.Length; j += 2)
                    {
                        var ch = _preview_tex[j + 0];
                        var channelShaderVal = _preview_tex[j + 1];

                        RenderTexture tex = GetChannelTexture(ch);

                        int num = (j / 2) - 1;

                        // With HeightAsNormal, the baked normal goes to the preceding pair's
                        // property, which is Normal's, and sets Normal's flag, _Mask2.x.
                        if (tex != null && ch == "Height" && HeightAsNormal) {
                            var resolve = GetChannelTexture("Height@baked_normal");
                            var shaderidx = j - 2;
                            previewMaterial.SetTexture(_preview_tex[shaderidx + 1], resolve);
                            num = (shaderidx / 2) - 1;
                        }
                        else {
                            previewMaterial.SetTexture(channelShaderVal, tex);
                        }

                        if (tex != null && num >= 0)
                        {
                            if (num < 4) {
                                v[num] = 1f;
                            }
                            else {
                                v2[num - 4] = 1f;
                            }
                        }
                    }
                    previewMaterial.SetVector("_Mask", v);
                    previewMaterial.SetVector("_Mask2", v2);
                }
            }
        }

        /// <summary>
        /// previewMaterial gets the white texture when none is given; texturePreviewMaterial gets
        /// the value as is, null included.
        /// </summary>
        public void SetPreviewTexture(Texture tex)
        {
            previewMaterial.SetTexture("_TexOnly", tex == null ? WhiteTexture : tex);
            texturePreviewMaterial.SetTexture("_MainTex", tex);
        }

        /// <summary>
        /// The packed texture for a shader property at full resolution, encoded as PNG.
        /// </summary>
        public byte[] EncodeBitmap(string shaderval)
        {
            return EncodePng(GetResolveTexture(shaderval, false));
        }

        /// <summary>
        /// Single-channel composites are expanded into an ARGB32 copy before encoding.
        /// </summary>
        public byte[] EncodeChannel(string channel)
        {
            var src = GetChannelTexture(channel);

            if (CountChannel(channel) == 1) {
                var tempTexture = GetTemporaryRenderTexture(src.width, src.height, RenderTextureFormat.ARGB32, !src.sRGB);
                CopyTexture(src, tempTexture, true);
                var img = EncodePng(tempTexture);
                ReleaseTemporaryRenderTexture(tempTexture);
                return img;
            }

            return EncodePng(src);
        }

        /// <summary>
        /// Writes one TIFF layer per drawn layer, visiting top-level layers in composite order,
        /// bottom first, and descending into groups. The caller owns the returned writer.
        /// </summary>
        public TiffWriter EncodeTiffWithLayer(string channel) {
            var tiff = new TiffWriter();
            tiff.Open(resolution, resolution);

            m_LayerOrder = GetLayers(RootLayer).Reverse().Select(item => item.id).ToArray();
            var order = new List<int>();
            Insert(order, 0, false);

            for (int i = 0; i < order.Count; i++) {
                var layer = GetLayer(order[i]);
                DrawLayerIntoTiff(layer, channel, tiff);
            }

            return tiff;
        }

        /// <summary>
        /// Renders one layer over transparency at full resolution, reads it back, flips it
        /// vertically and un-premultiplies it. Hidden or fully transparent layers are skipped.
        /// Groups add their children individually, so the group's own blend and opacity are not
        /// applied.
        /// </summary>
        private void DrawLayerIntoTiff(TexturePaintLayer l, string channel, TiffWriter tiff) {
            float alpha = Mathf.Clamp01(l.opacity / 100.0f);
            if (alpha == 0) {
                return;
            }

            if (!l.visible) {
                return;
            }

            if (l.type == TexturePaintLayer.Type.Group) {
                List<int> order = new List<int>();
                Insert(order, l.id, false);

                for (int i = 0; i < order.Count; i++) {
                    var item = GetLayer(order[i]);
                    DrawLayerIntoTiff(item, channel, tiff);
                }
            }
            else {

                var property = TexturePaintProperty.Find(l.Properties, channel);
                // Painted layers are rendered even without an active property; Fill and Sticker
                // layers need one.
                if (l.type == TexturePaintLayer.Type.Normal || (property != null && property.IsActive)) {
                    var rt_bak = RenderTexture.active;
                    var src = GetTemporaryRenderTexture(resolution, resolution, RenderTextureFormat.ARGB32);
                    var dest = GetTemporaryRenderTexture(resolution, resolution, RenderTextureFormat.ARGB32);
                    Clear(src, new Color(0, 0, 0, 0));

                    // ReadPixels reads the active render texture, so the texture holding the
                    // result is made active.
                    RenderTexture.active = DrawLayerInternal(l, channel, src, dest, false);

                    Texture2D tex = new Texture2D(resolution, resolution);
                    tex.ReadPixels(new Rect(0, 0, resolution, resolution), 0, 0);
                    tex.Apply();

                    var pixels = tex.GetPixels();

                    Color32[] pixels32 = new Color32[pixels.Length];
                    bool bFlipV = true;

                    for (int i = 0; i < pixels.Length; i++) {
                        // Reads rows bottom-up; with resolution 4, i 0 reads pixel 12 and i 4
                        // reads pixel 8.
                        Color a = pixels[bFlipV ? i % resolution + ((resolution - 1) - (i / resolution)) * resolution : i];

                        // Zero alpha yields transparent black instead of dividing by zero.
                        if (a.a == 0) {
                            pixels32[i] = new Color(0, 0, 0, 0);
                        }
                        else {
                            // Divides color by alpha, so (0.25, 0, 0, 0.5) becomes (0.5, 0, 0,
                            // 0.5).
                            pixels32[i] = new Color(Mathf.Clamp01(a.r / a.a), Mathf.Clamp01(a.g / a.a), Mathf.Clamp01(a.b / a.a), a.a);
                        }
                    }
                    tiff.AddImage(0, 0, pixels32, resolution, resolution, l.name, true);

                    RenderTexture.active = rt_bak;
                    ReleaseTemporaryRenderTexture(src);
                    ReleaseTemporaryRenderTexture(dest);
                    DestroyImmediate(tex);
                }
            }
        }

        /// <summary>
        /// Reads a render texture back through a temporary Texture2D, encodes it as PNG and
        /// restores the previously active render texture.
        /// </summary>
        static byte[] EncodePng(RenderTexture texture, bool usecopy = false) {
            var bak = RenderTexture.active;

            // The copy path reads into RGB24 without alpha; the default path keeps RGBA32.
            if (usecopy) {
                var tempTexture = GetTemporaryRenderTexture(texture.width, texture.height, RenderTextureFormat.ARGB32);
                CopyTexture(texture, tempTexture, true);
                RenderTexture.active = texture;

                var t2d = new Texture2D(texture.width, texture.height, TextureFormat.RGB24, false);
                t2d.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0, false);
                t2d.Apply();
                var img = t2d.EncodeToPNG();

                RenderTexture.active = bak;

                ReleaseTemporaryRenderTexture(tempTexture);
                DestroyImmediate(t2d);

                return img;
            }
            else {
                RenderTexture.active = texture;
                var t2d = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
                t2d.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0, false);
                t2d.Apply();

                var img = t2d.EncodeToPNG();

                RenderTexture.active = bak;

                DestroyImmediate(t2d);

                return img;
            }
        }

        /// <summary>
        /// Recomposites one channel into rt: the background color first, then visible top-level
        /// layers in order, bottom first, each reading the previous result. previewbrush includes
        /// pending preview strokes.
        /// </summary>
        void UpdateTexture(RenderTexture rt, string channel, bool previewbrush = false)
        {
            var bak = RenderTexture.active;

            var mtl = GetEditorMaterial();
            var ch = FindChannel(channel);
            var bgcolor = ch.BackgroundColor;

            Clear(rt, bgcolor);
            
            // Solo mode draws only the selected layer over the background.
            if (PaintBrushSettings.IsSolo) {
                var l = GetLayer(selectedLayer);
                if (l != null) {
                    RenderTexture buf1 = GetTemporaryRenderTexture(rt.width, rt.height, RenderTextureFormat.ARGB32);
                    Clear(buf1, bgcolor);
                    // buf1 holds the background as input and the result goes into rt. If the layer
                    // draws nothing, rt already holds the cleared background.
                    DrawLayerInternal(l, channel, buf1, rt, false, previewbrush);
                    ReleaseTemporaryRenderTexture(buf1);
                }
            }
            else {
                List<int> order = new List<int>();
                // Refreshes m_LayerOrder from the tree so Insert follows the current sibling
                // order.
                m_LayerOrder = GetLayers(RootLayer).Reverse().Select(item => item.id).ToArray();
                Insert(order, 0, false);

                var buf1 = GetTemporaryRenderTexture(rt.width, rt.height, RenderTextureFormat.ARGB32);

                var temp = rt;
                for (int i = 0; i < order.Count; i++) {
                    var item = GetLayer(order[i]);
                    if (item.visible) {
                        // The first layer reads rt and writes buf1, and the roles swap only when a
                        // layer actually draws.
                        temp = DrawLayerInternal(item, channel, temp, temp == rt ? buf1 : rt, false, previewbrush);
                    }
                }

                // Makes sure the final composite ends in rt.
                if (temp == buf1) {
                    Graphics.Blit(buf1, rt);
                }

                ReleaseTemporaryRenderTexture(buf1);
            }

            RenderTexture.active = bak;
        }

        void UpdateTextureWithPreviewBrush(RenderTexture rt, string channel)
        {
            UpdateTexture(rt, channel, true);
        }

        /// <summary>
        /// Encodes every layer bitmap, the mask included, from its render texture back into the
        /// serialized PNG field.
        /// </summary>
        public void UpdateBitmapLayer()
        {
            for (int i = 0; i < m_Layer.Count; i++)
            {
                for (int j = 0; j < m_Layer[i].Bitmaps.Count; j++)
                {
                    var tex = GetRenderTexture(m_Layer[i].id, m_Layer[i].Bitmaps[j].channel);
                    m_Layer[i].Bitmaps[j].bitmap_image = EncodePng(tex);
                }
            }
        }

        /// <summary>
        /// 3 for RGB channels and 1 for R8 ones, the mask included.
        /// </summary>
        public int CountChannel(string channel)
        {
            var r = GetTextureFormat(channel);
            return r != TexturePaintChannel.PixelFormat.R8 ? 3 : 1;
        }

        /// <summary>
        /// Records and executes a Snapshot of the given image at the current resolution.
        /// </summary>
        public void AddSnapshot(int layerid, string channel, byte[] bitmap_image)
        {
            AddCommand(new History { command = Command.Snapshot, layerid = layerid, channel = channel, bitmap_image = bitmap_image, size = resolution });
        }

        /// <summary>
        /// Decodes each layer's stored PNG into its render texture, scaled by the blit, then
        /// recomposites.
        /// </summary>
        void LoadBitmap()
        {
            for (int i = 0; i < m_Layer.Count; i++)
            {
                for (int j = 0; j < m_Layer[i].Bitmaps.Count; j++)
                {
                    RenderTexture rt = GetRenderTexture(m_Layer[i].id, m_Layer[i].Bitmaps[j].channel);

                    var bitmap = m_Layer[i].Bitmaps[j];

                    // Entries no longer than a PNG header are treated as empty and leave the
                    // texture as it was created.
                    if (bitmap.bitmap_image != null && bitmap.bitmap_image.Length > GPUMemoryMananger.Texture2DContainer.Texture2DInformation.pngHeader.Length)
                    {
                        Texture2D tex = new Texture2D(2, 2);
                        tex.LoadImage(bitmap.bitmap_image);
                        Graphics.Blit(tex, rt);
                        DestroyImmediate(tex);
                    }
                }
            }

            UpdateAllTexture(false);
        }

        /// <summary>
        /// Fills target with color using pass 10 of the editor material. When the material, its
        /// shader or that pass is unavailable, target is left unchanged. The active render texture
        /// is restored either way.
        /// </summary>
        public static void Clear(RenderTexture target, Color color)
        {
            var bak = RenderTexture.active;

            var mat = GetEditorMaterial();
            // Pass index 10 must exist and be enabled before it is used.
            if (mat != null && mat.shader != null && mat.shader.isSupported && 10 < mat.shader.passCount &&  mat.GetShaderPassEnabled(mat.GetPassName(10)))
            {  
                mat.SetColor("_ClearColor", color);
                Graphics.Blit(null, target, mat, 10);
            }

            RenderTexture.active = bak;
        }

        /// <summary>
        /// Clears a layer channel's texture, creating the texture if needed.
        /// </summary>
        void Clear(int layer, string channel, Color c) {
            Clear(GetRenderTexture(layer, channel), c);
        }

        /// <summary>
        /// True between Init and ReleaseTexture.
        /// </summary>
        bool activate = false;
        public bool IsActivate
        {
            get { return activate; }
        }

        /// <summary>
        /// Working copy of the model's material, built by the Material setter.
        /// </summary>
        Material cloneMaterial;

        /// <summary>
        /// Visualization materials that UpdateMaterial swaps into the model's slot; Init creates
        /// them once.
        /// </summary>
        Material previewMaterial;

        Material texturePreviewMaterial;

        /// <summary>
        /// Prepares for painting. It marks the data active and builds the preview materials. Then
        /// it either replays the existing history over the stored bitmaps and returns false, or
        /// seeds history with one unexecuted Snapshot per stored bitmap, loads them and returns
        /// true.
        /// </summary>
        public bool Init(SourceMesh sourceMesh, Material preview, Material preview2)
        {
            activate = true;

            this.ResetMaterial();

            if (previewMaterial == null) {
                // With a render pipeline asset, the supplied materials are copied. The built-in
                // pipeline uses the hidden preview shader and gets its texture-only material just
                // below.
                if (GraphicsSettings.currentRenderPipeline != null) {
                    previewMaterial = new Material(preview);
                    previewMaterial.hideFlags = HideFlags.HideAndDontSave & (~HideFlags.HideInInspector);

                    texturePreviewMaterial = new Material(preview2);
                    texturePreviewMaterial.hideFlags = HideFlags.HideAndDontSave & (~HideFlags.HideInInspector);

                }
                else {
                    Shader standardUnlit = Shader.Find("Hidden/CyneZa_TexturePaintPreview");
                    previewMaterial = new Material(standardUnlit);
                    previewMaterial.hideFlags = HideFlags.HideAndDontSave & (~HideFlags.HideInInspector);
                }
            }
            if(texturePreviewMaterial == null) {
                Shader standardUnlitTexOnly = Shader.Find("Hidden/CyneZa_TexturePaintPreviewTexOnly");
                texturePreviewMaterial = new Material(standardUnlitTexOnly);
                texturePreviewMaterial.SetFloat("_Type", (float)MaterialType.Regular);
                texturePreviewMaterial.hideFlags = HideFlags.HideAndDontSave & (~HideFlags.HideInInspector);
            }

            // Stored bitmaps are loaded first, then the whole history up to HistoryPos is replayed
            // on top of them.
            if (history.Count > 0) {
                LoadBitmap();
                UpdateHistory(HistoryPos, true);
                return false;
            }

            var mat = GetEditorMaterial();

            var bak = RenderTexture.active;

            for (int i = 0; i < m_Layer.Count; i++)
            {
                for (int j = 0; j < m_Layer[i].Bitmaps.Count; j++)
                {
                    var bitmap = m_Layer[i].Bitmaps[j];
                    // Snapshots are added without executing, because LoadBitmap below draws the
                    // same images. They give undo a keyframe to rebuild from.
                    AddCommand(new History { command = Command.Snapshot, layerid = m_Layer[i].id, channel = bitmap.channel, bitmap_image = bitmap.bitmap_image, size = resolution }, false); 
                }
            }

            UpdateAllTexture(false);

            LoadBitmap();

            return true;
        }

        /// <summary>
        /// Appends a record after discarding the redo tail, moves HistoryPos to the end and
        /// executes the record unless excute is false.
        /// </summary>
        private void AddCommand(History h, bool excute = true) {
            // Before a new Snapshot is added, older Snapshots of the same layer and channel are
            // thinned: the first and the newest are kept, and those between them become Nop with
            // their image dropped. Example: snapshots at 3, 10, 20 and 30 leave 3 and 30.
            if(h.command == Command.Snapshot) {
                int last = -1;
                int lastcachepos = -1;
                for (int i = 0; i < historyPos && i < history.Count; i++) {
                    if (history[i].layerid == h.layerid && history[i].channel == h.channel && history[i].command == Command.Snapshot) {
                        if (last == -1) {
                            lastcachepos = i;
                        }
                        else {
                            if (last != lastcachepos) {
                                history[last].command = Command.Nop;
                                history[last].layerid = 0;
                                history[last].channel = "";
                                history[last].bitmap_image = null;
                            }
                        }
                        last = i;
                    }
                }
            }

            // 히스토리 초기화.
            while (history.Count > historyPos) {
                // Records past the applied position are dropped, so redo is lost once a new edit
                // is made.
                history.RemoveAt(historyPos);
            }

            // Creating a missing bitmap here adds a ClearColor record through a nested AddCommand,
            // so that record lands before the stroke and acts as its keyframe.
            if (h.command == Command.DrawBrush || h.command == Command.DrawBrush2D || h.command == Command.DrawDecal || h.command == Command.DrawDecal2D || h.command == Command.EraseBrush || h.command == Command.EraseBrush2D) {
                // Load이 완료되었으나, 레이어 비트맵이 생성이 되지 안은 경우 생성하기위해서 Restore에 넣어둠.
                this.GetBitmap(h.layerid, h.channel, true);
            }

            HistoryAdd(h);

            HistoryPos = history.Count;

            if (excute)
                DoAction(h);
        }

        /// <summary>
        /// In an empty history a SetResolution record goes first, so a replay from index 0 starts
        /// at the recorded size.
        /// </summary>
        private void HistoryAdd(History h)
        {
            if (history.Count == 0)
            {
                history.Add(new History { command = Command.SetResolution, size = resolution });
            }

            history.Add(h);
        }

        /// <summary>
        /// Records a PNG to overlay onto a layer channel; the image is decoded when the record
        /// runs.
        /// </summary>
        public void DrawTexture(int layerid, string channel, byte[] bitmap_image) {
            AddCommand(new History { command = Command.Draw2Texture, channel = channel, layerid = layerid, bitmap_image = bitmap_image });
        }

        /// <summary>
        /// Overlays the texture, then refreshes the layer and mask thumbnails, the composite of the
        /// channel chosen by LayerFilter, and the parent group's thumbnail.
        /// </summary>
        private void DrawTextureInternal(int layerid, string channel, Texture texture) {
            if (this.GetBitmap(layerid, channel, false) == null) {
                return;
            }
            DrawTextureInternal(GetRenderTexture(layerid, channel), texture);
            GetLayerThumbnail(layerid, PaintBrushSettings.LayerFilter, 128);

            if (channel == "mask") {
                GetLayerMaskThumbnail(layerid, 128);
            }

            UpdateTexture(PaintBrushSettings.LayerFilter);

            var ch = GetChannelTexture(PaintBrushSettings.LayerFilter);
            var format = GetTextureFormat(PaintBrushSettings.LayerFilter);
            UpdateThumbnail(ch, format == TexturePaintChannel.PixelFormat.R8);
            UpdatePreview(ch, format == TexturePaintChannel.PixelFormat.R8);

            var l = GetLayer(layerid);
            if (l.Group != 0) {
                GetLayerThumbnail(l.Group, PaintBrushSettings.LayerFilter, 128);
            }
        }

        /// <summary>
        /// Draws texture over target with the TextureOverlay pass.
        /// </summary>
        static public void DrawTextureInternal(RenderTexture target, Texture texture) {
            using (var ctx = new TextureRenderingHelper()) {
                ctx.SetInt("_SrcBlend", 1);
                ctx.SetInt("_SrcAlphaBlend", 1);
                ctx.SetTexture("_MainTex", texture);
                ctx.Blit(texture, target, EditorMaterialPass.TextureOverlay);
            }
        }

        /// <summary>
        /// Applies one record to the live state. It runs both when recording and during replay, so
        /// each case must give the same result when run again from a keyframe.
        /// </summary>
        private void DoAction(History h) {
            switch (h.command) {
                default:
                    break;
                case Command.AddLayer:
                    // Skips ids that already exist, so a replayed AddLayer does not create a
                    // second layer.
                    if (GetLayer(h.layerid) == null) {
                        AddNewLayer(h.layerid, h.layertype, h.layername, BlendType.Normal, h.color, h.group, h.index);
                    }
                    break;
                case Command.RemoveLayer:
                    RemoveLayer(h.layerid, false);
                    break;
                case Command.AddChannel:
                    ResetMaterial();
                    break;
                case Command.RemoveChannel:
                    RemoveChannel(h.channel, false);
                    ResetMaterial();
                    break;
                case Command.CreateMask:
                    // Creates the mask bitmap without recording a ClearColor, since this code
                    // already runs inside history.
                    this.GetBitmap(h.layerid, "mask", true, false);
                    break;
                case Command.RemoveMask:
                    RemoveMaskInternal(h.layerid);
                    break;
                case Command.DrawBrush:
                case Command.DrawBrush2D:
                    {
                        if (this.GetBitmap(h.layerid, h.channel, false) != null) {
                            var brush = GetRenderTexture(h.layerid, h.channel);
                            var setting = new BrushSettings.Builder()
                                .SetCameraPosition(h.cameraposition)
                                .SetCameraDirection(h.cameradirection)
                                .SetCameraUp(h.cameraup)
                                .SetBrushShape(h.brushshape)
                                .SetHardness(h.hardness)
                                .SetTextureSpace(h.command == Command.DrawBrush2D)
                                .SetIso(h.iso)
                                .SetFrontOnly(h.frontonly)
                                .Build();
                            // Draws every stamp of the record in batches, then refreshes the
                            // thumbnails and the composite of the LayerFilter channel.
                            DrawBrushArrayToTexture(brush, setting, h.position, h.brushsize, h.colors, GetMesh(), materialIndex);

                            GetLayerThumbnail(h.layerid, PaintBrushSettings.LayerFilter, 128);

                            if (h.channel == "mask") {
                                GetLayerMaskThumbnail(h.layerid, 128);
                            }

                            UpdateTexture(PaintBrushSettings.LayerFilter);

                            var tex = GetChannelTexture(PaintBrushSettings.LayerFilter);
                            if (tex != null) {
                                var format = GetTextureFormat(PaintBrushSettings.LayerFilter);
                                UpdateThumbnail(tex, format == TexturePaintChannel.PixelFormat.R8);
                                UpdatePreview(tex, format == TexturePaintChannel.PixelFormat.R8);
                            }

                            var l = GetLayer(h.layerid);
                            if (l.Group != 0) {
                                GetLayerThumbnail(l.Group, PaintBrushSettings.LayerFilter, 128);
                            }
                        }
                    }
                    break;
                case Command.EraseBrush:
                case Command.EraseBrush2D:
                    {
                        if (this.GetBitmap(h.layerid, h.channel, false) != null) {
                            var brush = GetRenderTexture(h.layerid, h.channel);
                            // Erase stamps are drawn one at a time, each with its own size and
                            // color.
                            for (int i = 0; i < h.position.Length; i++) {
                                var setting = new BrushSettings.Builder()
                                .SetCameraPosition(h.cameraposition)
                                .SetCameraDirection(h.cameradirection)
                                .SetCameraUp(h.cameraup)
                                .SetHardness(h.hardness)
                                .SetFrontOnly(h.frontonly)
                                .SetTextureSpace(h.command == Command.EraseBrush2D)
                                .SetIso(h.iso)
                                .SetBrushShape(h.brushshape)
                                .Build();
                                EraseBrush(brush, setting, h.position[i], h.brushsize[i], h.colors[i], GetEditorMaterial(), GetMesh(), materialIndex);
                            }

                            GetLayerThumbnail(h.layerid, PaintBrushSettings.LayerFilter, 128);
                            if (h.channel == "mask") {
                                GetLayerMaskThumbnail(h.layerid, 128);
                            }
                        }
                    }
                    break;
                case Command.DrawDecal:
                    {
                        var l = GetLayer(h.layerid);
                        if (l != null) {
                            // Stickers only store their placement on the layer; DrawSticker paints
                            // them during compositing. The depth goes directly into decalsize.z.
                            if (l.type == TexturePaintLayer.Type.Sticker) {
                                l.StickerWidth = h.decalsize.x;
                                l.StickerHeight = h.decalsize.y;
                                l.decalsize.z = h.decalsize.z;
                                l.StickerNormal = h.normal;
                                l.StickerRotation = h.rotation;
                                l.StickerPosition = h.position[0];
                                l.cameraposition = h.cameraposition;
                                l.cameradirection = h.cameradirection;
                                l.iso = h.iso;
                            }
                            else {
                                // On painted layers a DrawDecal record stamps its decal at every
                                // position into the bitmap.
                                if (this.GetBitmap(h.layerid, h.channel, false) != null) {
                                    var brush = GetRenderTexture(h.layerid, h.channel);
                                    for (int i = 0; i < h.position.Length; i++) {
                                        var settings = new BrushSettings.Builder()
                                        .SetCameraPosition(h.cameraposition)
                                        .SetCameraDirection(h.cameradirection)
                                        .SetFrontOnly(h.frontonly)
                                        .SetIso(h.iso)
                                        .Build();
                                        DrawDecalInternal(brush, settings, h.position[i], h.normal, h.rotation, h.decalsize, h.color, h.texture, null, GetMesh(), materialIndex);
                                    }
                                }
                            }
                        }

                        break;
                    }
                case Command.DrawDecal2D:
                    // UV-space decals apply only to painted layers.
                    if (GetLayer(h.layerid).type == TexturePaintLayer.Type.Normal) {
                        if (this.GetBitmap(h.layerid, h.channel, false) != null) {
                            var brush = GetRenderTexture(h.layerid, h.channel);
                            for (int i = 0; i < h.position.Length; i++) {
                                DrawDecal2DInternal(brush, h.position[i], h.rotation, h.decalsize.x, h.texture, h.color, null);
                            }
                        }
                    }
                    break;
                case Command.FillPolygon:
                    if (this.GetBitmap(h.layerid, h.channel, false) != null) {
                        // meshmode picks the rendered mesh as the polygon source, otherwise the
                        // editable mesh.
                        var mesh = h.meshmode ? new MeshSelection(m_Mesh, this.materialIndex) : new MeshSelection(m_EdMesh, this.materialIndex);

                        // polygonlist is baked into a mask texture before the color is drawn or
                        // erased.
                        mesh.BakePolygonMaskTexture(h.polygonlist);

                        var rt = GetRenderTexture(h.layerid, h.channel);

                        if (!h.erasemode) {
                            mesh.DrawColor(GetEditorMaterial(), rt, h.color);
                        }
                        else {
                            mesh.EraseColor(GetEditorMaterial(), rt);
                        }

                        // Mask edits affect every channel, so all composites are rebuilt; a
                        // channel edit refreshes only that channel.
                        if (h.channel != "mask") {
                            UpdateTexture(h.channel);
                            GetLayerThumbnail(this.selectedLayer, h.channel, 128);
                            var tex = GetChannelTexture(h.channel);
                            UpdateThumbnail(tex, true);
                            UpdatePreview(tex, true);
                        }
                        else {
                            GetLayerMaskThumbnail(h.layerid, 128);
                            UpdateAllTexture(false);
                        }

                        mesh.Dispose();
                    }
                    break;
                case Command.Draw2Texture:
                    {
                        // LoadImage resizes the 2x2 placeholder to the decoded image.
                        var texture = new Texture2D(2, 2);
                        texture.LoadImage(h.bitmap_image);
                        this.DrawTextureInternal(h.layerid, h.channel, texture);
                        DestroyImmediate(texture);
                        break;
                    }
                case Command.ClearColor:
                    {
                        var l = GetLayer(h.layerid);
                        if (l == null) {
                            break;
                        }
                        TexturePaintBitmap tx = GetBitmap(l, h.channel);
                        if (tx == null) {
                            tx = CreateBitmap(h.channel);
                            l.Bitmaps.Add(tx);
                        }

                        // Alpha is forced to 0, so the cleared layer is transparent while keeping
                        // the recorded RGB.
                        Clear(GetRenderTexture(h.layerid, h.channel), new Color(h.color.r, h.color.g, h.color.b, 0.0f));

                        // A record made at another resolution resamples every texture to its size.
                        if (h.size != resolution) {
                            this.Resolution = (int)h.size;
                            ChangeResolutionInternal(this.Resolution);
                        }
                    }
                    break;
                case Command.Snapshot:
                    {
                        RestoreSnapshot(h.layerid, h.channel, h.bitmap_image, true);

                        if (h.size != resolution) {
                            this.Resolution = (int)h.size;
                            ChangeResolutionInternal(this.Resolution);
                        }
                    }
                    break;
                case Command.ChageLayerGroupAndOrder:
                    {
                        var l = GetLayer(h.layerid);
                        if (l != null) {
                            var prevparent = l.Parent;
                            var newparent = h.group == 0 ? RootLayer : GetLayer(h.group);

                            l.Group = h.group;
                            // Moving to another parent inserts the layer at nextitem; within the
                            // same parent, the child moves from current_order to nextitem.
                            if (prevparent != newparent) {
                                l.SetParent(newparent, h.nextitem);
                                break;
                            }
                            else {
                                newparent.Childs.Move(h.current_order, h.nextitem);
                            }
                        }
                    }
                    break;
                case Command.DuplicateLayer:
                    {
                        // h.index holds the source layer id and h.layerid the new one.
                        var l = GetLayer(h.index);
                        if (l != null) {
                            var nelayerid = h.layerid;
                            var current_group = h.group;
                            // The copy is inserted at the source's index within the group.
                            var current_order = (current_group == 0 ? RootLayer : GetLayer(current_group)).Childs.IndexOf(l);

                            var nelayer = AddNewLayer(nelayerid, l.type, l.name + " (Duplicate)", l.blendtype, Color.white, h.group, current_order);
                            nelayer.blendtype = l.blendtype;
                            nelayer.opacity = l.opacity;
                            foreach (var item in l.TexturePaintProperty) {
                                var o = TexturePaintProperty.Find(nelayer.TexturePaintProperty, item.channel);
                                if (o != null) {
                                    o.Color = item.color;
                                    o.Value = item.value;
                                    o.FillTexture = item.filltexture;
                                }
                            }
                            

                            if (l.type == TexturePaintLayer.Type.Normal) {
                                for (int i = 0; i < m_Channel.Count; i++) {
                                    string ch = m_Channel[i].name;
                                    var tex = GetRenderTexture(l.id, ch);
                                    if (tex != null) {
                                        // Pixels are copied by a PNG round trip; R8 channels go
                                        // through the copy path of EncodePng.
                                        var img = EncodePng(tex, GetTextureFormat(ch) == TexturePaintChannel.PixelFormat.R8);
                                        RestoreSnapshot(nelayerid, ch, img, true);
                                    }
                                }
                            }
                            else if (l.type == TexturePaintLayer.Type.Sticker) {
                                nelayer.tiling = l.tiling;
                                nelayer.offset = l.offset;
                                nelayer.decalnormal = l.decalnormal;
                                nelayer.decalsize = l.decalsize;
                                nelayer.decalrotation = l.decalrotation;
                                nelayer.decalposition = l.decalposition;
                                nelayer.cameraposition = l.cameraposition;
                                nelayer.cameradirection = l.cameradirection;
                                nelayer.iso = l.iso;
                            }

                            // The mask is copied the same way when the source has one.
                            if (GetBitmap(l, "mask") != null) {
                                var rt = GetRenderTexture(l.id, "mask");
                                if (rt != null) {
                                    var img = EncodePng(rt, true);
                                    RestoreSnapshot(nelayerid, "mask", img, true);
                                }
                            }
                        }
                    }
                    break;
                case Command.MergeGroup:
                    {
                        // h.index is the destination layer id and h.layerid the source.
                        var dest = GetLayer(h.index);
                        var src = GetLayer(h.layerid);

                        for (int i = 0; i < m_Channel.Count; i++) {
                            string ch = m_Channel[i].name;
                            var tex = GetRenderTexture(src.id, ch);
                            if (tex != null) {
                                var isR8 = GetTextureFormat(ch) == TexturePaintChannel.PixelFormat.R8;
                                // Each channel of the source is rendered into the shared "@rgb"
                                // scratch texture at full opacity with Normal blending, as for
                                // thumbnails, and then stored into the destination as a snapshot.
                                tex = GetRenderTexture("@rgb", isR8 ? R8RenderFormat : RenderTextureFormat.ARGB32, 0);

                                // A float temporary receives the layer composite before it is
                                // copied back into the scratch texture.
                                RenderTexture buf1 = GetTemporaryRenderTexture(tex.width, tex.height, RenderTextureFormat.ARGBFloat, false);
                                Clear(tex, Color.black);
                                var temp = DrawLayerInternal(src, ch, tex, buf1, true);
                                if (temp == buf1) {
                                    Graphics.Blit(buf1, tex);
                                }

                                ReleaseTemporaryRenderTexture(buf1);

                                var img = EncodePng(tex, GetTextureFormat(ch) == TexturePaintChannel.PixelFormat.R8);
                                RestoreSnapshot(dest.id, ch, img, true);
                            }
                        }

                        var mask = GetBitmap(src, "mask") == null ? null : GetRenderTexture(src.id, "mask");
                        if (mask != null) {
                            var img = EncodePng(mask, true);
                            RestoreSnapshot(dest.id, "mask", img, true);
                        }
                    }
                    break;
                case Command.SetResolution:
                    {
                        this.Resolution = (int)h.size;
                    }
                    break;
                case Command.ChangeResolution:
                    {
                        this.Resolution = (int)h.size;
                        ChangeResolutionInternal(this.Resolution);
                    }
                    break;
                case Command.TextureDilation:
                    // The sign of size carries clearedge: 8 dilates by 8 passes after clearing
                    // outside the mesh, while -8 dilates by 8 without clearing.
                    TextureDilationInternal(h.layerid, h.channel, (int)Mathf.Abs(h.size), h.size > 0);
                    break;
                case Command.ClearLayer:
                    ClearLayerInternal(h.layerid, h.channel, h.color);
                    break;
                case Command.Nop:
                    break;
            }
        }

        /// <summary>
        /// Resamples a layer's channel and its mask to the new size by blitting into new textures,
        /// swaps them into renderTextures and destroys the old ones. GetRenderTexture creates
        /// missing textures at the current resolution first.
        /// </summary>
        void ChangeResolutionInternal(int resolution, int layerid, string channel) {
            var src = GetRenderTexture(layerid, channel);
            var mask = GetRenderTexture(layerid, "mask");

            if (src != null) {
                SetRenderTexture(layerid, channel, ChangeTextureSize(src, resolution));
                DestroyImmediate(src);
            }

            if (mask != null) {
                SetRenderTexture(layerid, "mask", ChangeTextureSize(mask, resolution));
                DestroyImmediate(mask);
            }
        }

        /// <summary>
        /// Resamples every layer texture and every channel composite, then recreates the packed
        /// textures at the new size and rebinds the material.
        /// </summary>
        void ChangeResolutionInternal(int resolution) {
            for (int i = 0; i < m_Channel.Count; i++) {
                string ch = m_Channel[i].name;
                foreach (var layer in m_Layer) {
                    ChangeResolutionInternal(resolution, layer.id, ch);
                }

                var format = GetTextureFormat(ch);
                var tex = GetRenderTexture(ch, format == TexturePaintChannel.PixelFormat.R8 ? R8RenderFormat : RenderTextureFormat.ARGB32, 0);
                SetRenderTexture(ch, ChangeTextureSize(tex, resolution));
                DestroyImmediate(tex);
            }

            foreach (var item in ShaderVariablesInUse) {
                // The size mismatch makes GetRenderTexture recreate each packed texture empty.
                GetRenderTexture(item + "@shaderval", RenderTextureFormat.ARGB32, resolution);
            }

            // Rebinding goes through GetResolveTexture, which refills the packed textures just
            // recreated.
            ApplyMaterial();
        }

        /// <summary>
        /// Scaled copy with the same format and name; the caller destroys src.
        /// </summary>
        RenderTexture ChangeTextureSize(RenderTexture src, int size) {
            var tex = new RenderTexture(size, size, 0, src.format);
            tex.name = src.name;
            Graphics.Blit(src, tex);
            return tex;
        }

        void SetRenderTexture(int layerid, string channel, RenderTexture tex) {
            string id = layerid + "#" + channel;
            SetRenderTexture(id, tex);
        }

        /// <summary>
        /// Only existing keys are replaced; for an unknown id the texture is not registered.
        /// </summary>
        void SetRenderTexture(string id, RenderTexture tex) {
            if (renderTextures.ContainsKey(id)) {
                tex.name = id;
                renderTextures[id] = tex;
            }
        }

        /// <summary>
        /// Makes sure the bitmap entry exists without recording history, then decodes the PNG and
        /// blits it, scaled, into the layer texture.
        /// </summary>
        void RestoreSnapshot(int layerid, string channel, byte[] bitmap_image, bool create = false) {
            if (this.GetBitmap(layerid, channel, true, false) == null) {
                return;
            }

            RenderTexture rt = GetRenderTexture(layerid, channel);
            // A null or empty image leaves the pixels as they were.
            if (bitmap_image != null && bitmap_image.Length != 0) {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bitmap_image);
                Graphics.Blit(tex, rt);
                DestroyImmediate(tex);
            }
        }

        /// <summary>
        /// Linear search by id; returns null when absent.
        /// </summary>
        public TexturePaintLayer GetLayer(int layerid)
        {
            for (int i = 0; i < Layers.Count; i++)
            {
                if (Layers[i].id == layerid)
                {
                    return Layers[i];
                }
            }

            return null;
        }

        public TexturePaintLayer GetSelectedLayer()
        {
            return GetLayer(selectedLayer);
        }

        /// <summary>
        /// First bitmap entry for the channel, or null; a null layer also gives null.
        /// </summary>
        static TexturePaintBitmap GetBitmap(TexturePaintLayer layer, string channel)
        {
            if (layer == null)
            {
                return null;
            }
            for (int i = 0; i < layer.Bitmaps.Count; i++)
            {
                if (layer.Bitmaps[i].channel == channel)
                {
                    return layer.Bitmaps[i];
                }
            }

            return null;
        }

        public bool HasChannel(int layerid, string channel) {
            TexturePaintLayer layer = GetLayer(layerid);
            if (layer == null || GetBitmap(layer, channel) == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds a layer's bitmap entry and, with create, adds a missing one. Returns null for an
        /// unknown layer.
        /// </summary>
        TexturePaintBitmap GetBitmap(int layerid, string channel, bool create, bool stackhistory = true)
        {
            TexturePaintLayer layer = GetLayer(layerid);
            if (layer == null)
            {
                return null;
            }

            TexturePaintBitmap re = GetBitmap(layer, channel);
            if (re == null)
            {
                if (create)
                {
                    re = CreateBitmap(channel);
                    layer.Bitmaps.Add(re);
                    // A new entry records an unexecuted black ClearColor, which marks where that
                    // channel's replay starts. Callers that are already replaying pass
                    // stackhistory false.
                    if (stackhistory) {
                        AddCommand(new History { command = Command.ClearColor, layerid = layerid, channel = channel, size = resolution, color = Color.black }, false);
                    }
                }
            }

            return re;
        }

        public TexturePaintChannel FindChannel(string channel)
        {
            for (int i = 0; i < Channels.Count; i++)
            {
                if (Channels[i].name == channel)
                {
                    return Channels[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The mask is always R8, and a known channel reports its own format. Unknown names fall
        /// back to RGB24 for Albedo, Normal and Emission and to R8 otherwise.
        /// </summary>
        public TexturePaintChannel.PixelFormat GetTextureFormat(string channel)
        {
            if (channel == "mask") return TexturePaintChannel.PixelFormat.R8;

            for (int i = 0; i < Channels.Count; i++)
            {
                if (Channels[i].name == channel)
                {
                    return Channels[i].format;
                }
            }

            if (channel == "Albedo" || channel == "Normal" || channel == "Emission") {
                return TexturePaintChannel.PixelFormat.RGB24;
            }

            return TexturePaintChannel.PixelFormat.R8;
        }

        /// <summary>
        /// New entries hold no image until UpdateBitmapLayer encodes one.
        /// </summary>
        TexturePaintBitmap CreateBitmap(string channel)
        {
            return new TexturePaintBitmap { channel = channel };
        }

        /// <summary>
        /// Recomposites every channel, refreshes thumbnails, previews and packed textures, then
        /// raises Updated.
        /// </summary>
        public void UpdateAllTexture(bool dirty)
        {
            for (int i = 0; i < m_Channel.Count; i++)
            {
                string channel = m_Channel[i].name;
                var tex = GetChannelTexture(channel);

                UpdateTexture(tex, channel);

                var format = GetTextureFormat(channel);
                UpdateThumbnail(tex, format == TexturePaintChannel.PixelFormat.R8);
                UpdatePreview(tex, format == TexturePaintChannel.PixelFormat.R8);
            }

            foreach (var item in ShaderVariablesInUse) {
                // Called for its side effect of rebuilding each packed texture.
                var t = GetResolveTexture(item, true);
            }

            OnUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Like UpdateAllTexture, but it includes pending preview strokes and skips thumbnails and
        /// the Updated event.
        /// </summary>
        public void UpdateAllTextureWithPreviewBrush() {

            for (int i = 0; i < m_Channel.Count; i++) {
                string channel = m_Channel[i].name;
                var tex = GetChannelTexture(channel);
                UpdateTextureWithPreviewBrush(tex, channel);
                var format = GetTextureFormat(channel);
                UpdatePreview(tex, format == TexturePaintChannel.PixelFormat.R8);
            }

            foreach (var item in ShaderVariablesInUse) {
                var t = GetResolveTexture(item, true);
            }
        }

        /// <summary>
        /// Redraws each layer's thumbnail at 128 pixels for the channel chosen by LayerFilter.
        /// </summary>
        public void UpdateAllThumbnail()
        {
            for (int i = 0; i < m_Layer.Count; i++)
            {
                GetLayerThumbnail(m_Layer[i].id, PaintBrushSettings.LayerFilter, 128);
            }
        }

        public void UpdateThumbnail(int layerid, string channel)
        {
            for (int i = 0; i < m_Layer.Count; i++)
            {
                if (m_Layer[i].id == layerid)
                {
                    GetLayerThumbnail(m_Layer[i].id, channel, 128);
                }
            }
        }

        /// <summary>
        /// Recomposites one named channel, its preview and its packed shader texture; unknown names
        /// do nothing.
        /// </summary>
        void UpdateTexture(string channel)
        {
            for (int i = 0; i < Channels.Count; i++)
            {
                if (m_Channel[i].name == channel)
                {
                    var shaderval = m_Channel[i].shaderval;
                    RenderTexture tex = GetChannelTexture(channel);

                    UpdateTexture(tex, channel);

                    var format = GetTextureFormat(channel);
                    UpdatePreview(tex, format == TexturePaintChannel.PixelFormat.R8);

                    GetResolveTexture(shaderval, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Records one dilation for the mask alone when the mask is selected, otherwise one for
        /// each active brush channel.
        /// </summary>
        public void TextureDilation(int layerid, int dilationpixel)
        {
            if (PaintBrushSettings.SelectedChannel == "mask")
            {
                this.AddCommand(new History() { command = Command.TextureDilation, layerid = layerid, size = dilationpixel, channel = "mask" });
            }
            else
            {
                foreach (var item in TexturePaintProperty.BrushValue.Where(item => item.IsActive))
                {
                    this.AddCommand(new History() { command = Command.TextureDilation, layerid = layerid, size = dilationpixel, channel = item.channel });
                }
            }
        }

        /// <summary>
        /// Spreads painted pixels outward. A coverage mask is drawn by the SolidColorMasking pass
        /// over the mesh, and pixels outside it can be cleared first. The DilationPixel pass then
        /// runs dilationpixel times, and ApplyDilation combines the original, the mask and the
        /// grown result.
        /// </summary>
        private void TextureDilationInternal(int layerid, string channel, int dilationpixel = 8, bool clearedge = true)
        {
            RenderTexture rt = GetRenderTexture(layerid, channel);
            var m_Mesh = GetMesh();
            using (var ctx = new TextureRenderingHelper()) {

                // The mask is rendered by drawing the mesh submesh into a single-channel
                // temporary.
                RenderTexture mask = GetTemporaryRenderTexture(rt.width, rt.height, 0, R8RenderFormat);
                Graphics.SetRenderTarget(mask);
                ctx.SetPass(EditorMaterialPass.SolidColorMasking);
                Graphics.DrawMeshNow(m_Mesh, Matrix4x4.identity, materialIndex);

                RenderTexture buf1 = GetTemporaryRenderTexture(rt.width, rt.height, 0, RenderTextureFormat.ARGB32);
                RenderTexture buf2 = GetTemporaryRenderTexture(rt.width, rt.height, 0, RenderTextureFormat.ARGB32);

                // clearedge keeps only the pixels inside the mesh coverage before growing.
                if (clearedge) {
                    ctx.SetTexture("_MaskTex", mask);
                    ctx.SetTexture("_MainTex", rt);
                    ctx.Blit(rt, buf1, EditorMaterialPass.Masking);
                }
                else {
                    Graphics.Blit(rt, buf1);
                }

                RenderTexture buff = buf1;
                // Ping-pong: with 3 passes the result moves buf1 to buf2 to buf1 to buf2, so buff
                // ends on buf2 and final uses buf1.
                for (int i = 0; i < dilationpixel; i++) {
                    var dest = buff == buf1 ? buf2 : buf1;
                    ctx.SetTexture("_MainTex", buff);
                    ctx.Blit(buff, dest, EditorMaterialPass.DilationPixel);
                    buff = dest;
                }

                // final is always the buffer that does not hold the grown result.
                var final = buff == buf1 ? buf2 : buf1;
                ctx.SetTexture("_MaskTex", mask);
                ctx.SetTexture("_DilationTex", buff);
                ctx.SetTexture("_MainTex", rt);
                ctx.Blit(rt, final, EditorMaterialPass.ApplyDilation);

                // The result is copied back, so rt keeps its own format and its entry in
                // renderTextures.
                Graphics.Blit(final, rt);

                ReleaseTemporaryRenderTexture(buf2);
                ReleaseTemporaryRenderTexture(buf1);
                ReleaseTemporaryRenderTexture(mask);
            }
        }

        /// <summary>
        /// Records a clear to the given color of the mask, or of every active brush channel.
        /// </summary>
        public void ClearLayer(int layerid, string channel, Color color)
        {
            if (channel == "mask") {
                this.AddCommand(new History() { command = Command.ClearLayer, layerid = layerid, channel = channel, color = color });
            }
            else {
                foreach (var item in TexturePaintProperty.BrushValue.Where(item => item.IsActive)) {
                    this.AddCommand(new History() { command = Command.ClearLayer, layerid = layerid, channel = item.channel, color = color });
                }
            }
        }

        /// <summary>
        /// Fills the layer channel's texture with the color through ClearTexture.
        /// </summary>
        private void ClearLayerInternal(int layerid, string channel, Color color) {
            ClearTexture(GetRenderTexture(layerid, channel), color);
        }

        /// <summary>
        /// Draws one brush stamp into target with alpha blending. In texture space it is a
        /// full-screen pass over the texture; otherwise the submesh is drawn into target with the
        /// paint pass.
        /// </summary>
        public static void DrawBrushToTexture(RenderTexture target, BrushSettings settings, Vector3 position, float brushsize, Color brushcolor, Mesh mesh, int materialIndex, float w = 1, float h = 1)
        {
            using (var ctx = new TextureRenderingHelper()) {
                ctx.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                ctx.SetInt("_SrcAlphaBlend", (int)BlendMode.One);
                ctx.SetVector("_BrushPosition", position);
                ctx.SetFloat("_BrushRadius", brushsize);
                ctx.SetVector("_CameraPosition", settings.CameraPosition);
                ctx.SetVector("_CameraDirection", settings.CameraDirection);
                ctx.SetFloat("_Iso", settings.Iso ? 1 : 0);
                ctx.SetFloat("_BrushShape", (int)settings.BrushShape);
                ctx.SetVector("_CameraUp", settings.CameraUp);
                ctx.SetFloat("_BrushHardness", settings.Hardness);
                ctx.SetColor("_BrushColor", brushcolor);
                ctx.SetFloat("_UVSpace", settings.TextureSpace ? 1.0f : 0.0f);
                ctx.SetVector("_TextureSpace", new Vector2(w, h));
                ctx.SetFloat("_FrontOnly", settings.FrontOnly ? 1f : 0f);

                // Texture-space stamps need no mesh, so they use a blit.
                if (settings.TextureSpace) {
                    ctx.Blit(null, target, EditorMaterialPass.PaintBrush);
                }
                else {
                    Graphics.SetRenderTarget(target);
                    ctx.SetPass(EditorMaterialPass.PaintBrush);
                    Graphics.DrawMeshNow(mesh, Matrix4x4.identity, materialIndex);
                }
            }
        }

        /// <summary>
        /// Stamps per draw. The shared arrays always have this length, so every upload to the
        /// material has the same size.
        /// </summary>
        const int BrushArrayMax = 64;
        /// <summary>
        /// Static buffers reused by every DrawBrushArrayToTexture call.
        /// </summary>
        static float[] _size = new float[BrushArrayMax];
        static Vector4[] _position = new Vector4[BrushArrayMax];
        static Color[] _color = new Color[BrushArrayMax];
        /// <summary>
        /// Pairs of channel name and preview shader property. The pair index also picks the flag
        /// bit in UpdateMaterial, so the order matters.
        /// </summary>
        static string[] _preview_tex = new string[]
        {
            "Albedo", "_MainTex",
            "Metallic", "_MetallicTex",
            "Smoothness", "_SmoothnessTex",
            "Occlusion", "_OcclusionTex",
            "Emission", "_EmissionTex",
            "Normal", "_NormalTex",
            "Height", "_HeightTex",
        };
        /// <summary>
        /// Draws many stamps in batches of BrushArrayMax through the shared static arrays; for
        /// example, 150 stamps make batches of 64, 64 and 22. size and colors must be at least as
        /// long as position.
        /// </summary>
        private static void DrawBrushArrayToTexture(RenderTexture target, BrushSettings settings, IList<Vector3> position, IList<float> size, IList<Color> colors, Mesh mesh, int materialIndex, float w = 1, float h = 1)
        {
            using (var ctx = new TextureRenderingHelper()) {
                // One for both source factors here, unlike the SrcAlpha factor of the single-stamp
                // path.
                ctx.SetInt("_SrcBlend", (int)BlendMode.One);
                ctx.SetInt("_SrcAlphaBlend", (int)BlendMode.One);
                ctx.SetVector("_CameraPosition", settings.CameraPosition);
                ctx.SetVector("_CameraDirection", settings.CameraDirection);
                ctx.SetFloat("_Iso", settings.Iso ? 1 : 0);
                ctx.SetFloat("_BrushShape", (int)settings.BrushShape);
                ctx.SetVector("_CameraUp", settings.CameraUp);
                ctx.SetFloat("_BrushHardness", settings.Hardness);
                ctx.SetFloat("_UVSpace", settings.TextureSpace ? 1.0f : 0.0f);
                ctx.SetVector("_TextureSpace", new Vector2(w, h));
                ctx.SetFloat("_FrontOnly", settings.FrontOnly ? 1f : 0f);

                // Each batch copies up to 64 stamps into the front of the arrays.
                for (int i = 0; i < position.Count; i += BrushArrayMax) {
                    int c = Mathf.Min(BrushArrayMax, position.Count - i);
                    for (int n = 0; n < c; n++) {
                        _position[n] = position[i + n];
                        _size[n] = size[i + n];
                        _color[n] = colors[i + n];
                    }

                    ctx.SetVectorArray("_BrushPositionArray", _position);
                    ctx.SetFloatArray("_BrushRadiusArray", _size);
                    ctx.SetColorArray("_BrushColorArray", _color);
                    // _BrushCount gives how many slots the current batch filled; slots after that
                    // keep values from earlier batches.
                    ctx.SetInt("_BrushCount", c);

                    if (settings.TextureSpace) {
                        ctx.Blit(null, target, EditorMaterialPass.PaintBrushArray);
                    }
                    else {
                        Graphics.SetRenderTarget(target);
                        ctx.SetPass(EditorMaterialPass.PaintBrushArray);
                        Graphics.DrawMeshNow(mesh, Matrix4x4.identity, materialIndex);
                    }
                }
            }
        }
        /// <summary>
        /// Same stamp setup as DrawBrushToTexture, but with Zero as both source blend factors.
        /// </summary>
        private static void EraseBrush(RenderTexture target, BrushSettings settings, Vector3 position, float brushsize, Color color, Material material, Mesh mesh, int materialIndex)
        {
            using (var ctx = new TextureRenderingHelper()) {
                ctx.SetInt("_SrcBlend", (int)BlendMode.Zero);
                ctx.SetInt("_SrcAlphaBlend", (int)BlendMode.Zero);
                ctx.SetVector("_BrushPosition", position);
                ctx.SetFloat("_BrushRadius", brushsize);
                ctx.SetFloat("_BrushShape", (int)settings.BrushShape);
                ctx.SetVector("_CameraPosition", settings.CameraPosition);
                ctx.SetVector("_CameraDirection", settings.CameraDirection);
                ctx.SetFloat("_Iso", settings.Iso ? 1 : 0);
                ctx.SetVector("_CameraUp", settings.CameraUp);
                ctx.SetFloat("_BrushHardness", settings.Hardness);
                ctx.SetColor("_BrushColor", color);
                ctx.SetFloat("_UVSpace", settings.TextureSpace ? 1.0f : 0.0f);
                ctx.SetVector("_TextureSpace", Vector2.one);
                ctx.SetFloat("_FrontOnly", settings.FrontOnly ? 1f : 0f);

                if (settings.TextureSpace) {
                    ctx.Blit(null, target, EditorMaterialPass.PaintBrush);
                }
                else {

                    Graphics.SetRenderTarget(target);
                    ctx.SetPass(EditorMaterialPass.PaintBrush);
                    Graphics.DrawMeshNow(mesh, Matrix4x4.identity, materialIndex);
                }
            }
        }

        /// <summary>
        /// Projects a decal from the camera onto the mesh. The decal frame is built from normal and
        /// rotation, and each axis is divided by size, so the shader receives inverse-scaled axes;
        /// e.g. size.x 2 gives a tangent of length 0.5.
        /// </summary>
        private static void DrawDecalInternal(RenderTexture target, BrushSettings settings, Vector3 position, Vector3 normal, float rotation, Vector3 size, Color color, Texture srctexture, Texture masktexture, Mesh mesh, int materialIndex) {
            using (var ctx = new TextureRenderingHelper()) {

                normal = Vector3.Normalize(normal);
                // Crossing with right when the normal is near vertical keeps the cross product
                // from collapsing toward zero.
                Vector3 tangent = Vector3.Normalize(Vector3.Cross(normal, Mathf.Abs(normal.y) > 0.9f ? Vector3.right : Vector3.up));
                Vector3 bitangent = Vector3.Cross(normal, tangent);
                // Recomputed so that tangent, bitangent and normal are mutually perpendicular.
                tangent = Vector3.Cross(normal, bitangent);

                // The factor turns rotation into the radian angle that Mathf.Cos and Mathf.Sin
                // expect.
                float angle = Mathf.Deg2Rad * rotation;
                float cT = Mathf.Cos(angle);
                float sT = Mathf.Sin(angle);

                // Rotates the frame around the normal by that angle.
                Vector3 T = tangent * cT - bitangent * sT;
                Vector3 B = tangent * sT + bitangent * cT;

                ctx.SetVector("_BrushPosition", position);
                ctx.SetVector("_CameraPosition", settings.CameraPosition);
                ctx.SetVector("_CameraDirection", settings.CameraDirection);
                ctx.SetFloat("_Iso", settings.Iso ? 1 : 0);
                // The binormal is passed negated.
                ctx.SetVector("_BrushTangent", T / size.x);
                ctx.SetVector("_BrushBinormal", -B / size.y);
                ctx.SetVector("_BrushNormal", normal / size.z);
                ctx.SetColor("_BrushColor", color);
                ctx.SetFloat("_UVSpace", 0.0f);
                ctx.SetFloat("_FrontOnly", settings.FrontOnly ? 1f : 0f);
                ctx.SetTexture("_MainTex", srctexture == null ? WhiteTexture : srctexture);
                ctx.SetFloat("_MaskTexType", masktexture != null ? 1.0f : 0.0f);
                ctx.SetTexture("_MaskTex", masktexture);

                Graphics.SetRenderTarget(target);
                ctx.SetPass(EditorMaterialPass.DecalPaint);
                Graphics.DrawMeshNow(mesh, Matrix4x4.identity, materialIndex);
            }
        }

        /// <summary>
        /// UV-space decal drawn with a full-screen pass; its axes are rotated and scaled by 1/size.
        /// </summary>
        private static void DrawDecal2DInternal(RenderTexture target, Vector2 position, float rotation, float size, Texture srctexture, Color color, Texture masktexture)
        {
            using (var ctx = new TextureRenderingHelper()) {
                float angle = Mathf.Deg2Rad * rotation;
                float cT = Mathf.Cos(angle);
                float sT = Mathf.Sin(angle);

                // With size 0.25 the axes have length 4.
                Vector3 T = new Vector3(cT, sT, 0) * (1 / size);
                Vector3 B = new Vector3(-sT, cT, 0) * (1 / size);

                ctx.SetVector("_BrushPosition", position);
                ctx.SetVector("_BrushTangent", -T);
                ctx.SetVector("_BrushBinormal", B);
                ctx.SetColor("_BrushColor", color);
                ctx.SetFloat("_UVSpace", 1);
                ctx.SetFloat("_FrontOnly", 0);
                ctx.SetTexture("_MainTex", srctexture == null ? WhiteTexture : srctexture);
                ctx.SetFloat("_MaskTexType", masktexture != null ? 1.0f : 0.0f);
                ctx.SetTexture("_MaskTex", masktexture);
                ctx.Blit(null, target, EditorMaterialPass.DecalPaint);
            }
        }

        /// <summary>
        /// Records and executes one polygon fill.
        /// </summary>
        private void DrawPolygon(int layerid, string channel, byte[] polygonlist, Color color, bool erasemode, bool meshmode) {
            AddCommand(new History { command = Command.FillPolygon, channel = channel, layerid = layerid, polygonlist = polygonlist, color = color, frontonly = true, erasemode = erasemode, meshmode = meshmode });
        }

        /// <summary>
        /// Fills the given polygons on the selected layer at full opacity. For the mask, an erase
        /// paints black with erasemode off. For channels, each active brush property gets its own
        /// record with the erasemode given.
        /// </summary>
        public void DrawPolygon(byte[] polygonlist, bool erasemode, bool meshmode)
        {
            var channel = PaintBrushSettings.SelectedChannel;

            float opacity = 1;

            if (PaintBrushSettings.SelectedChannel == "mask") {
                float maskV = PaintBrushSettings.MaskValue;
                // Mask erasing is done by painting black.
                var color = erasemode ? new Color(0, 0, 0, 1) : new Color(maskV, maskV, maskV, opacity);
                DrawPolygon(selectedLayer, "mask", polygonlist, color, false, meshmode);
            }
            else {
                foreach (TexturePaintProperty item in TexturePaintProperty.BrushValue.Where(item => item.IsActive && FindChannel(item.channel) != null)) {
                    var color = GetTextureFormat(item.channel) == TexturePaintChannel.PixelFormat.R8 ? new Color(item.value, item.value, item.value, 1) : item.color;
                    color.a *= opacity;

                    DrawPolygon(selectedLayer, item.channel, polygonlist, color, erasemode, meshmode);
                }
            }
        }

        /// <summary>
        /// Swaps the history out so the saved asset carries none. OnPostSave must follow to put it
        /// back.
        /// </summary>
        public void OnPreSave()
        {
            historyBak = history;
            historyPosBak = historyPos;
            history = new List<History>();
            historyPos = 0;
        }

        /// <summary>
        /// Restores what OnPreSave set aside; calling it without OnPreSave first would set history
        /// to null.
        /// </summary>
        public void OnPostSave()
        {
            history = historyBak;
            historyPos = historyPosBak;
        }

        /// <summary>
        /// Mirrors the collection's current index into selectedChannel, with no event and no
        /// brush-settings update.
        /// </summary>
        void Channels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentIndex") {
                selectedChannel = Channels.CurrentIndex;
            }
        }

        /// <summary>
        /// Stores the current layer's id, or 0 when no layer is current.
        /// </summary>
        void Layers_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentIndex") {
                selectedLayer = Layers.CurrentItem != null ? Layers.CurrentItem.id : 0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after UpdateAllTexture finishes recompositing.
        /// </summary>
        public event EventHandler Updated;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnUpdated(EventArgs e)
        {
            Updated?.Invoke(this, e);
        }

        protected void InvokePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Depth-first pre-order: each child, then its descendants. For A, G(B, C) it yields A, G,
        /// B, C.
        /// </summary>
        IEnumerable<TexturePaintLayer> GetLayers(TexturePaintLayer layer)
        {
            foreach (var item in layer.Childs) {
                yield return item;
                foreach (var child in GetLayers(item)) {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Moves each layer in Layers to its index in childList, so the flat list follows the given
        /// order.
        /// </summary>
        public void Sort(IList<TexturePaintLayer> childList)
        {
            foreach (var item in childList) {
                int from = Layers.IndexOf(item);
                int to = childList.IndexOf(item);
                if (from != to) {
                    Layers.Move(from, to);
                }
            }
        }

        /// <summary>
        /// Orders the serialized flat list like the tree before saving.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            var layers = GetLayers(RootLayer).ToList();
            Sort(layers);
        }

        /// <summary>
        /// Rebuilds parent links from Group ids and restores the current layer and channel, then
        /// defers history replay until a Modeler is set.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            Layers.Refresh();
            foreach (var item in Layers) {
                var parent = item.Group == 0 ? RootLayer : GetLayer(item.Group);
                item.Parent = parent;
            }

            // Handlers are detached while the selection is restored, so the restore does not
            // overwrite the stored selection fields.
            Layers.PropertyChanged -= Layers_PropertyChanged;
            Layers.CurrentItem = GetLayer(selectedLayer);
            Layers.PropertyChanged += Layers_PropertyChanged;

            Channels.Refresh();
            Channels.PropertyChanged -= Channels_PropertyChanged;
            Channels.CurrentIndex = selectedChannel;
            Channels.PropertyChanged += Channels_PropertyChanged;

            // Pixel replay needs the model's mesh, so it waits for the Modeler setter.
            historyNeedsExecuteAll = true;
        }

        /// <summary>
        /// Serves only CyneZaEditableMesh, by returning Modeler; other types give null.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(CyneZaEditableMesh)) {
                return Modeler;
            }

            return null;
        }

        /// <summary>
        /// Scope for one GPU pass on the shared editor material. Construction saves the active
        /// render texture and pushes an orthographic matrix; Dispose pops the matrix and restores
        /// the render target. Values set through it stay on the shared material afterwards, so a
        /// value a pass leaves unset keeps what the previous pass wrote.
        /// </summary>
        private class TextureRenderingHelper : IDisposable
        {
            RenderTexture bak;
            Material material;
            bool matrixHold;

            public TextureRenderingHelper(bool matrixHold = true)
            {
                bak = RenderTexture.active;
                material = TexturePaintData.GetEditorMaterial();
                this.matrixHold = matrixHold;
                GL.PushMatrix();
                GL.LoadOrtho();
            }

            public void SetFloat(string name, float value)
            {
                material.SetFloat(name, value);
            }

            public void SetFloatArray(string name, float[] value)
            {
                material.SetFloatArray(name, value);
            }

            public void SetTexture(string name, Texture value)
            {
                material.SetTexture(name, value);
            }

            public void SetVector(string name, Vector4 value)
            {
                material.SetVector(name, value);
            }

            public void SetVectorArray(string name, Vector4[] value)
            {
                material.SetVectorArray(name, value);
            }

            public void SetInt(string name, int value)
            {
                material.SetInt(name, value);
            }

            public void SetColor(string name, Color value)
            {
                material.SetColor(name, value);
            }

            public void SetColorArray(string name, Color[] value)
            {
                material.SetColorArray(name, value);
            }

            public void Blit(Texture src, RenderTexture dest, EditorMaterialPass pass)
            {
                Graphics.Blit(src, dest, material, (int)pass);
            }

            public void SetPass(EditorMaterialPass pass)
            {
                material.SetPass((int)pass);
            }

            /// <summary>
            /// Restores the render target that was active when the scope began.
            /// </summary>
            public void Dispose()
            {
                if (matrixHold) {
                    GL.PopMatrix();
                }
                Graphics.SetRenderTarget(bak);
            }
        }

        /// <summary>
        /// One serialized undo record. Fields are shared between commands, and only those a command
        /// reads are set. size is a resolution for Snapshot, ClearColor and the resolution records,
        /// a brush size for brushes and a signed pixel count for TextureDilation. index is an
        /// insert index for AddLayer and a layer id for DuplicateLayer and MergeGroup.
        /// </summary>
        [Serializable]
        private class History
        {
            public Command command;
            public Color color;
            public int layerid;
            public string layername;
            public string channel;
            public TexturePaintLayer.Type layertype;
            public Vector3 cameraposition;
            public Vector3 cameradirection;
            public bool iso;
            public Vector3 cameraup;
            public BrushShape brushshape;
            /// <summary>
            /// Stamp centers: world positions for 3D commands, texture-space positions for 2D ones.
            /// </summary>
            public Vector3[] position;
            public Vector2[] points;
            /// <summary>
            /// Per-stamp sizes and colors, parallel to position.
            /// </summary>
            public float[] brushsize;
            public Color[] colors;
            public float rotation;
            public Vector3 normal;
            public Vector3 decalsize;
            public Texture texture;
            public float size;
            public float hardness;
            public bool frontonly;
            public bool erasemode;
            public bool meshmode;
            /// <summary>
            /// PNG data for Snapshot and Draw2Texture; thinned snapshots set it to null.
            /// </summary>
            public byte[] bitmap_image;
            public int current_order;
            public int group;
            public int nextitem;
            public int oldgroup;
            public int index;
            public Matrix4x4 tm;
            public byte[] polygonlist;
            public Rect rect = Rect.zero;
        }

        /// <summary>
        /// Stroke parameters that are read-only from outside; only the nested Builder sets them.
        /// </summary>
        public class BrushSettings
        {
            public BrushShape BrushShape { get; private set; }

            public float Hardness { get; private set; }

            public Vector3 CameraPosition { get; private set; }

            public Vector3 CameraDirection { get; private set; }

            public Vector3 CameraUp { get; private set; }

            public bool TextureSpace { get; private set; }

            public bool Iso { get; private set; }

            public bool FrontOnly { get; private set; }

            /// <summary>
            /// Each draw call builds a fresh settings object through a new builder.
            /// </summary>
            public class Builder
            {
                private readonly BrushSettings _settings = new BrushSettings();

                public Builder SetBrushShape(BrushShape shape)
                {
                    _settings.BrushShape = shape;
                    return this;
                }

                public Builder SetHardness(float hardness)
                {
                    _settings.Hardness = hardness;
                    return this;
                }

                public Builder SetCameraPosition(Vector3 position)
                {
                    _settings.CameraPosition = position;
                    return this;
                }

                public Builder SetCameraDirection(Vector3 direction)
                {
                    _settings.CameraDirection = direction;
                    return this;
                }

                public Builder SetCameraUp(Vector3 up)
                {
                    _settings.CameraUp = up;
                    return this;
                }

                public Builder SetTextureSpace(bool textureSpace)
                {
                    _settings.TextureSpace = textureSpace;
                    return this;
                }

                public Builder SetIso(bool iso)
                {
                    _settings.Iso = iso;
                    return this;
                }

                public Builder SetFrontOnly(bool frontOnly)
                {
                    _settings.FrontOnly = frontOnly;
                    return this;
                }

                /// <summary>
                /// Returns the instance being built, not a copy, so later setter calls on the same
                /// builder would change it.
                /// </summary>
                public BrushSettings Build()
                {
                    return _settings;
                }
            }
        }

        /// <summary>
        /// These values are stored in serialized history, so existing numbers must keep their
        /// meaning.
        /// </summary>
        private enum Command
        {
            AddLayer = 0,
            RemoveLayer = 1,
            CreateMask = 2,
            RemoveMask = 3,
            AddChannel = 4,
            RemoveChannel = 5,
            Snapshot = 6,
            ClearColor = 7,
            DrawBrush = 8,
            EraseBrush = 9,
            DrawBrush2D = 10,
            EraseBrush2D = 11,
            DrawDecal = 12,
            DrawDecal2D = 13,
            FillPolygon = 14,
            Nop = 15,
            ChageLayerGroupAndOrder = 16,
            DuplicateLayer = 17,
            MergeGroup = 18,
            SetResolution = 19,
            ChangeResolution = 20,
            TextureDilation = 21,
            Draw2Texture = 22,
            ClearLayer = 23,
        }
    }
}
