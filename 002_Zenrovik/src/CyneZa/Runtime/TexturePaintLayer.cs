/*
 * Holds one layer of a texture paint stack: its name, blend mode, opacity and visibility, fill
 * tiling and offset, and sticker size, rotation and placement. Property setters write through a
 * shared PropertiesObject whose change notices are forwarded as this layer's PropertyChanged
 * event. Layers form a tree: assigning Parent is checked so no cycle can form, the layer is taken
 * out of the old parent's child list while that link still exists, and it is put into the new
 * parent's list afterwards. Per-channel paint properties sit in a collection, and edits to them
 * refresh thumbnails and textures on the attached paint data. After Unity deserializes the layer,
 * the bitmap and property wrappers are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;
using Zenrovik.CyneZa.Runtime.Collections;
using Zenrovik.CyneZa.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    [UMPropertyGroup]
    [UMStaticProperty(typeof(PaintBrushSettings), nameof(ProjectionType))]
    public class TexturePaintLayer : INotifyPropertyChanged, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Built over this instance in the constructor; every MVVM setter below goes through it,
        /// and its PropertyChanged is re-raised as this layer's own event.
        /// </summary>
        private readonly PropertiesObject obj;

        /// <summary>
        /// Key this layer uses with paintData to find its channels, thumbnails and render textures.
        /// </summary>
        public int id;
        public string name = "";
        public Type type;
        public BlendType blendtype;
        public int opacity = 100;
        public bool visible = true;
        [SerializeField]
        private int group;
        [SerializeField]
        private TexturePaintData paintData;
        /// <summary>
        /// Backing list wrapped by Properties; Unity fills it on load, so Properties has to be
        /// refreshed in OnAfterDeserialize.
        /// </summary>
        public List<TexturePaintProperty> TexturePaintProperty = new List<TexturePaintProperty>();
        public Vector2 tiling = Vector2.one;
        public Vector2 offset = Vector2.zero;
        public Vector3 decalnormal = Vector3.up;
        public Vector3 decalsize = Vector3.one;
        public float decalrotation;
        public Vector3 decalposition = Vector3.zero;
        public Vector3 cameraposition = Vector3.zero;
        public Vector3 cameradirection = Vector3.forward;
        public bool iso;
        [SerializeField]
        private bool isMaskSelected;
        /// <summary>
        /// Private and without SerializeField, so Unity does not save this link; the tree is kept
        /// in memory through Parent and childList.
        /// </summary>
        private TexturePaintLayer parent;
        /// <summary>
        /// Width divided by height while the aspect constraint is on, and 0 while it is off. A 4 by
        /// 2 sticker stores 2.
        /// </summary>
        public float decalSizeAspectRatio = 1f;

        public Vector2[] wrapoffset = new Vector2[0];

        /// <summary>
        /// Changed only by the Parent callbacks below, so it stays in step with each child's parent
        /// field; Childs exposes it.
        /// </summary>
        private readonly ObservableCollection<TexturePaintLayer> childList = new ObservableCollection<TexturePaintLayer>();

        public BindableCollection<TexturePaintBitmap> Bitmaps { get; }

        public List<TexturePaintBitmap> bitmap = new List<TexturePaintBitmap>();

        public TexturePaintPropertyCollection Properties { get; }

        public TexturePaintLayerCollection Childs { get; }

        /// <summary>
        /// Position in the new parent's child list used on the next Parent change; -1 means append,
        /// and it is reset after each use.
        /// </summary>
        private int insertionIndex = -1;

        /// <summary>
        /// Wraps the backing lists so the collection views and the serialized fields share the same
        /// storage.
        /// </summary>
        public TexturePaintLayer()
        {
            obj = new PropertiesObject(this);
            obj.PropertyChanged += InvokePropertyChangedEvent;

            Childs = new TexturePaintLayerCollection(this, childList);
            Bitmaps = new BindableCollection<TexturePaintBitmap>(bitmap);
            Properties = new TexturePaintPropertyCollection(TexturePaintProperty);
            foreach (var item in Properties)
            {
                item.PropertyChanged += PaintProperty_PropertyChanged;
            }
        }

        /// <summary>
        /// Paint layers ignore the given property and insert the shared brush property for the
        /// channel's name. Other layer types insert the given instance. The layer subscribes in
        /// both cases so that edits refresh textures.
        /// </summary>
        internal void InsertProperty(int index, TexturePaintChannel channel, TexturePaintProperty property)
        {
            if (type == Type.Paint)
            {
                TexturePaintProperty prop = Zenrovik.CyneZa.Runtime.TexturePaintProperty.BrushProperties[channel.name];
                Properties.Insert(index, prop);
                prop.PropertyChanged += PaintProperty_PropertyChanged;
            }
            else
            {
                Properties.Insert(index, property);
                property.PropertyChanged += PaintProperty_PropertyChanged;
            }
        }

        /// <summary>
        /// Non-paint layers get an active clone of the channel's default property, so later edits
        /// do not alter the defaults shared by all layers.
        /// </summary>
        internal void InsertProperty(int index, TexturePaintChannel channel)
        {
            if (type == Type.Paint)
            {
                TexturePaintProperty prop = Zenrovik.CyneZa.Runtime.TexturePaintProperty.BrushProperties[channel.name];
                Properties.Insert(index, prop);
                prop.PropertyChanged += PaintProperty_PropertyChanged;
            }
            else
            {
                TexturePaintProperty prop = Zenrovik.CyneZa.Runtime.TexturePaintProperty.DefaultProperties[channel.name].Clone();
                prop.IsActive = true;
                Properties.Insert(index, prop);
                prop.PropertyChanged += PaintProperty_PropertyChanged;
            }
        }

        /// <summary>
        /// Each channel is inserted at its own index from 0 up, so the given order ends up at the
        /// front of the list. With [A] present, adding B and C gives [B, C, A].
        /// </summary>
        internal void AddProperty(params TexturePaintChannel[] channels)
        {
            for (int i = 0; i < channels.Length; i++)
            {
                InsertProperty(i, channels[i]);
            }
        }

        /// <summary>
        /// Unsubscribes before removing so a removed property no longer triggers texture updates. A
        /// missing channel is logged and the loop goes on with the rest.
        /// </summary>
        internal void RemoveProperty(params TexturePaintChannel[] channels)
        {
            foreach (TexturePaintChannel channel in channels)
            {
                if (Properties.Contains(channel.name))
                {
                    Properties[channel.name].PropertyChanged -= PaintProperty_PropertyChanged;
                    Properties.Remove(channel.name);
                }
                else
                {
                    UMLogger.Error("there is no '" + channel.name + "' in " + name);
                }
            }
        }

        /// <summary>
        /// Checks only the direct parent link, not grandparents.
        /// </summary>
        public bool IsParentOf(TexturePaintLayer paintLayer)
        {
            if (paintLayer == null)
            {
                throw new ArgumentNullException("paintLayer");
            }

            return this == paintLayer.parent;
        }

        /// <summary>
        /// Answers from paintLayer's child list rather than this layer's parent field; the two
        /// agree while parent changes go through Parent.
        /// </summary>
        public bool IsChildOf(TexturePaintLayer paintLayer)
        {
            if (paintLayer == null)
            {
                throw new ArgumentNullException("paintLayer");
            }

            return paintLayer.Childs.Contains(this);
        }

        /// <summary>
        /// Walks upward from paintLayer's parent, so a layer is never its own ancestor. With A
        /// above B above C, A.IsAncestorOf(C) visits B and then A and returns true.
        /// </summary>
        public bool IsAncestorOf(TexturePaintLayer paintLayer)
        {
            if (paintLayer == null)
            {
                throw new ArgumentNullException("paintLayer");
            }

            TexturePaintLayer t = paintLayer.parent;

            while (t != null)
            {
                if (t == this) return true;
                t = t.parent;
            }

            return false;
        }


        /// <summary>
        /// Walks upward from this layer's own parent until it reaches paintLayer or runs out of
        /// parents.
        /// </summary>
        public bool IsDescendantOf(TexturePaintLayer paintLayer)
        {
            if (paintLayer == null)
            {
                throw new ArgumentNullException("paintLayer");
            }

            var t = parent;

            while (t != null)
            {
                if (t == paintLayer) return true;
                t = t.parent;
            }

            return false;
        }

        #region MVVM-Model
        public string Name
        {
            get => name;
            set => obj.SetStringField(ref name, value, nameof(Name));
        }

        public BlendType BlendType
        {
            get => blendtype;
            set => obj.SetField(ref blendtype, value, nameof(BlendType));
        }

        public bool IsVisible
        {
            get => visible;
            set => obj.SetField(ref visible, value, nameof(IsVisible));
        }

        public int Opacity
        {
            get => opacity;
            set => obj.SetField(ref opacity, value, nameof(Opacity));
        }

        [UMProperty(Category = "Fill")]
        [AffectsSceneView]
        [AffectsPainting2D]
        public Vector2 Tiling
        {
            get => tiling;
            set => obj.SetField(ref tiling, value, nameof(Tiling));
        }

        [UMProperty(Category = "Fill")]
        [AffectsSceneView]
        [AffectsPainting2D]
        public Vector2 Offset
        {
            get => offset;
            set => obj.SetField(ref offset, value, nameof(Offset));
        }

        [UMProperty(DisplayName = "Width", Category = "Sticker", DefaultValue = 1f)]
        [AffectsSceneView]
        [AffectsPainting2D]
        [ValidationRange(0.001f, 1000f)]
        [BaseEditor]
        public float StickerWidth
        {
            get => decalsize.x;
            // The value is written straight into decalsize.x by ref, because a Vector3 held in a
            // field can't be changed through a property copy.
            set => obj.SetField(ref decalsize.x, value, nameof(StickerWidth));
        }

        /// <summary>
        /// Reads and writes the global brush setting, so every layer reports the same projection
        /// type.
        /// </summary>
        public ProjectionType ProjectionType
        {
            get => PaintBrushSettings.ProjectionType;
            set => PaintBrushSettings.ProjectionType = value;
        }

        [UMProperty(DisplayName = "Height", Category = "Sticker", DefaultValue = 1f)]
        [AffectsSceneView]
        [AffectsPainting2D]
        [ValidationRange(0.001f, 1000f)]
        [BaseEditor]
        public float StickerHeight
        {
            get => decalsize.y;
            set => obj.SetField(ref decalsize.y, value, nameof(StickerHeight));
        }

        [UMProperty(DisplayName = "Constrain Aspect Ratio", Category = "Sticker", DefaultValue = true)]
        public bool StickerSizeConstrainAspectRatio
        {
            // Stores the current width-to-height ratio when turned on and 0 when turned off. The
            // event is raised by hand because this field is not set through SetField.
            get => decalSizeAspectRatio != 0;
            set
            {
                decalSizeAspectRatio = value ? decalsize.x / decalsize.y : 0;
                InvokePropertyChangedEvent(nameof(StickerSizeConstrainAspectRatio));
            }
        }

        /// <summary>
        /// Keeps the ratio while the height changes: with a ratio of 2, a new height of 3 sets the
        /// width to 6. The width field is written directly and only its change event is raised.
        /// </summary>
        [OnPropertyChanged(nameof(StickerHeight))]
        private void OnStickerHeightPropertyChanged()
        {
            if (decalSizeAspectRatio != 0)
            {
                decalsize.x = decalsize.y * decalSizeAspectRatio;
                InvokePropertyChangedEvent(nameof(StickerWidth));
            }
        }

        /// <summary>
        /// The mirror of the height handler: with a ratio of 2, a new width of 5 sets the height to
        /// 2.5.
        /// </summary>
        [OnPropertyChanged(nameof(StickerWidth))]
        private void OnStickerWidthPropertyChanged()
        {
            if (decalSizeAspectRatio != 0)
            {
                decalsize.y = decalsize.x / decalSizeAspectRatio;
                InvokePropertyChangedEvent(nameof(StickerHeight));
            }
        }

        [UMProperty(DisplayName = "Depth", Category = "Sticker")]
        [AffectsSceneView]
        [ValidationRange(0.01f, 1000f)]
        [BaseEditor]
        public float StickerDepth
        {
            get => decalsize.z;
            set => obj.SetField(ref decalsize.z, value, nameof(StickerDepth));
        }

        [UMProperty(DisplayName = "Rotation", Category = "Sticker")]
        [AffectsSceneView]
        public float StickerRotation
        {
            get => decalrotation;
            set => obj.SetField(ref decalrotation, value, nameof(StickerRotation));
        }

        [UMProperty(DisplayName = "Direction", Category = "Sticker")]
        [AffectsSceneView]
        public Vector3 StickerNormal
        {
            get => decalnormal;
            set => obj.SetField(ref decalnormal, value, nameof(StickerNormal));
        }

        [UMProperty(DisplayName = "Position", Category = "Sticker")]
        [AffectsSceneView]
        public Vector3 StickerPosition
        {
            get => decalposition;
            set => obj.SetField(ref decalposition, value, nameof(StickerPosition));
        }

        public int Group
        {
            get => group;
            set => obj.SetField(ref group, value, nameof(Group));
        }

        /// <summary>
        /// Asks paintData whether a "mask" channel exists under this layer's id, so PaintData must
        /// be assigned first.
        /// </summary>
        public bool HasMask => paintData.HasChannel(id, "mask");

        public bool IsMaskSelected
        {
            get => isMaskSelected;
            set => obj.SetField(ref isMaskSelected, value, nameof(IsMaskSelected));
        }

        public Vector2[] Wrapoffset
        {
            get => wrapoffset;
            set => obj.SetField(ref wrapoffset, value, nameof(Wrapoffset));
        }

        public TexturePaintLayer Parent
        {
            get => parent;
            internal set => obj.SetField(ref parent, value, nameof(Parent));
        }

        /// <summary>
        /// The index is stored before Parent is assigned because the changed callback reads it;
        /// pass -1 to append.
        /// </summary>
        public void SetParent(TexturePaintLayer parent, int insertionIndex)
        {
            this.insertionIndex = insertionIndex;
            Parent = parent;
        }

        #endregion

        #region MVVM-Validate
        /// <summary>
        /// Rejects this layer itself and any of its descendants, either of which would make a loop.
        /// Null is allowed and detaches the layer. If A is above B, setting A.Parent to B throws.
        /// </summary>
        [OnPropertyValidate(nameof(Parent))]
        protected virtual void OnParentValidate(TexturePaintLayer value)
        {
            if(value == this)
            {
                throw new ArgumentException("You can't set yourself as a parent.", nameof(value));
            }
            if (value != null && value.IsDescendantOf(this))
            {
                throw new ArgumentException("You can't set a child as its own parent.", nameof(value));
            }
        }
        #endregion

        #region MVVM-Callback
        /// <summary>
        /// Runs while parent still points to the old parent, which is the only moment the layer can
        /// be removed from that parent's list.
        /// </summary>
        [OnPropertyChanging(nameof(Parent))]
        private void OnParentPropertyChanging()
        {
            if (parent != null)
            {
                parent.childList.Remove(this);
            }
        }

        /// <summary>
        /// Places the layer into the new parent's list at the stored index, then resets the index
        /// so a later change appends by default.
        /// </summary>
        [OnPropertyChanged(nameof(Parent))]
        private void OnParentPropertyChanged()
        {
            if (parent != null)
            {
                if (insertionIndex == -1)
                {
                    parent.childList.Add(this);
                }
                else
                {
                    parent.childList.Insert(insertionIndex, this);
                }

                insertionIndex = -1;
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        internal TexturePaintData PaintData
        {
            get => paintData;
            set => paintData = value;
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected void InvokePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Does nothing while no paint data is attached. The thumbnail is refreshed only when the
        /// brush layer filter shows the changed channel, but all textures are always updated.
        /// </summary>
        private void PaintProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (paintData == null)
            {
                return;
            }

            if (sender is TexturePaintProperty property)
            {
                if(PaintBrushSettings.LayerFilter == property.channel)
                    paintData.UpdateThumbnail(id, property.channel);
                paintData.UpdateAllTexture(true);
            }
        }

        /// <summary>
        /// Resolver handed to Properties.Refresh: for paint layers it swaps each deserialized
        /// instance for the shared brush property of the same channel.
        /// </summary>
        private TexturePaintProperty GetProperty(TexturePaintProperty property)
        {
            if (type == Type.Paint)
            {
                return Zenrovik.CyneZa.Runtime.TexturePaintProperty.BrushProperties[property.channel];
            }
            else
            {
                return property;
            }
        }

        public RenderTexture GetBitmap(string channel)
        {
            return paintData.GetRenderTexture(id, channel, false);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Unity has just refilled the backing lists, so the bitmap and property wrappers are
        /// rebuilt over them.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            Bitmaps.Refresh();
            Properties.Refresh(GetProperty);
            foreach (var item in Properties)
            {
                item.PropertyChanged -= PaintProperty_PropertyChanged;
                item.PropertyChanged += PaintProperty_PropertyChanged;
            }
        }

        /// <summary>
        /// Decal and Normal have the same values as Sticker and Paint, so values stored under the
        /// old names still load.
        /// </summary>
        public enum Type
        {
            Paint = 0,
            Fill = 1,
            Group = 2,
            Sticker = 3,
            [Obsolete("대신 Sticker 사용")] Decal = Sticker,
            [Obsolete("대신 Paint 사용")] Normal = Paint
        }
    }
}
