/*
 * Captures a texture paint layer for MessagePack, including its blend and decal settings, wrap
 * offsets, and its lists of paint properties and bitmaps, then rebuilds a new layer from it. Enums
 * cross by member name via ToString and Enum.TryParse, vectors go through the DataPackV0 types,
 * and each list element goes through its own data pack. On load, the property and bitmap lists are
 * filled first, and both are refreshed only at the end.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using System;
    using UnityEngine;
    
    [MessagePackObject(false)]
    public struct TexturePaintLayerDataPack : UMXDataPackSerializer<TexturePaintLayer>
    {
        [Key(0)]
        public int id;
        [Key(1)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.TexturePaintLayerDataPack.Type type;
        [Key(2)]
        public BlendType blendType;
        [Key(3)]
        public string name;
        [Key(4)]
        public int opacity;
        [Key(5)]
        public bool visible;
        [Key(6)]
        public int group;
        [Key(7)]
        public TexturePaintPropertyDataPack[] texturePaintProperty;
        [Key(8)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector2 tiling;
        [Key(9)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector2 offset;
        [Key(10)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3 decalNormal;
        [Key(11)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3 decalSize;
        [Key(12)]
        public float decalrotation;
        [Key(13)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3 decalPosition;
        [Key(14)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3 cameraPosition;
        [Key(15)]
        public float decalSizeAspectRatio;
        /// <summary>
        /// Keys continue in hex after 15, so 0x10 through 0x12 are keys 16 to 18.
        /// </summary>
        [Key(0x10)]
        public bool isMaskSelected;
        [Key(0x11)]
        public Vector2[] wrapOffset;
        [Key(0x12)]
        public TexturePaintBitmapDataPack[] bitmap;
        void UMXDataPackSerializer<TexturePaintLayer>.Serialize(TexturePaintLayer texturePaintLayer)
        {
            this.id = texturePaintLayer.id;
            // A name missing from the target enum makes TryParse fail and leaves the field zero,
            // which is Paint for this Type.
            Enum.TryParse<Zenrovik.CyneZa.Runtime.DataPackV0.TexturePaintLayerDataPack.Type>(texturePaintLayer.type.ToString(), out this.type);
            Enum.TryParse<BlendType>(texturePaintLayer.blendtype.ToString(), out this.blendType);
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
            // Both arrays are sized from the list counts first. Each element is then filled in
            // place by its own Serialize.
            this.bitmap = new TexturePaintBitmapDataPack[texturePaintLayer.bitmap.Count];
            this.texturePaintProperty = new TexturePaintPropertyDataPack[texturePaintLayer.TexturePaintProperty.Count];
            for (int i = 0; i < texturePaintLayer.TexturePaintProperty.Count; i++)
            {
                this.texturePaintProperty[i].Serialize(texturePaintLayer.TexturePaintProperty[i]);
            }
            for (int j = 0; j < texturePaintLayer.bitmap.Count; j++)
            {
                this.bitmap[j].Serialize(texturePaintLayer.bitmap[j]);
            }
        }

        void UMXDataPackSerializer<TexturePaintLayer>.Deserialize(out TexturePaintLayer texturePaintLayer)
        {
            texturePaintLayer = new TexturePaintLayer
            {
                id = this.id
            };
            // Because Decal and Normal share values with Sticker and Paint, this.type's ToString
            // may return either alias for 3 or 0. The runtime enum must accept whichever name
            // comes back, or the layer loads with its zero value.
            Enum.TryParse<TexturePaintLayer.Type>(this.type.ToString(), out texturePaintLayer.type);
            Enum.TryParse<Zenrovik.CyneZa.Runtime.BlendType>(this.blendType.ToString(), out texturePaintLayer.blendtype);
            texturePaintLayer.name = this.name;
            texturePaintLayer.opacity = this.opacity;
            texturePaintLayer.visible = this.visible;
            texturePaintLayer.Group = this.group;
            texturePaintLayer.tiling = this.tiling;
            texturePaintLayer.offset = this.offset;
            texturePaintLayer.decalnormal = this.decalNormal;
            texturePaintLayer.decalsize = this.decalSize;
            texturePaintLayer.decalrotation = this.decalrotation;
            texturePaintLayer.decalposition = this.decalPosition;
            texturePaintLayer.cameraposition = this.cameraPosition;
            texturePaintLayer.decalSizeAspectRatio = this.decalSizeAspectRatio;
            texturePaintLayer.IsMaskSelected = this.isMaskSelected;
            texturePaintLayer.wrapoffset = Vector2.Convert(this.wrapOffset);
            // Cleared before filling so the new layer ends with exactly the stored properties, in
            // stored order.
            texturePaintLayer.TexturePaintProperty.Clear();
            for (int i = 0; i < this.texturePaintProperty.Length; i++)
            {
                TexturePaintProperty obj = new TexturePaintProperty();
                this.texturePaintProperty[i].Deserialize(obj);
                // For Paint layers the deserialized property only supplies its channel: the result
                // of Find for BrushValue on that channel is added in its place.
                if (texturePaintLayer.type == TexturePaintLayer.Type.Paint)
                {
                    obj = TexturePaintProperty.Find(TexturePaintProperty.BrushValue, obj.channel, false);
                }
                texturePaintLayer.TexturePaintProperty.Add(obj);
            }
            for (int j = 0; j < this.bitmap.Length; j++)
            {
                // Adds an empty bitmap and then fills it through index j, which assumes the
                // layer's bitmap list starts empty.
                texturePaintLayer.bitmap.Add(new TexturePaintBitmap());
                this.bitmap[j].Deserialize(texturePaintLayer.bitmap[j]);
            }
            // Both refreshes run only after the lists are fully filled.
            texturePaintLayer.Properties.Refresh();
            texturePaintLayer.Bitmaps.Refresh();
        }

        /// <summary>
        /// Paint and Sticker carry the values 0 and 3. Normal and Decal are obsolete aliases that
        /// share those numbers, so data written under either name reads back the same.
        /// </summary>
        public enum Type
        {
            Paint = 0,
            Fill = 1,
            Group = 2,
            Sticker = 3,
            [Obsolete("대신 Sticker 사용")]
            Decal  = 3,
            [Obsolete("대신 Paint 사용")]
            Normal = 0
        }
    }
}
