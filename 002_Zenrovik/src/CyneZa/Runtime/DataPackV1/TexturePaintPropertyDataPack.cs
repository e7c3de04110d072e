/*
 * Packs one texture paint channel property: the channel name, active flag, color, value and a link
 * to its fill texture.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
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
        
        internal void Serialize(TexturePaintProperty texturePaintPorperty)
        {
            this.channel = texturePaintPorperty.channel;
            this.active = texturePaintPorperty.IsActive;
            // The color is stored as the pack's Color32 and cast back to UnityEngine.Color32 on
            // load.
            this.color = (Color32)texturePaintPorperty.color;
            this.value = texturePaintPorperty.value;
            this.fillTexture.Serialize(texturePaintPorperty.FillTexture);
        }

        internal void Deserialize(TexturePaintProperty texturePaintPorperty)
        {
            // The texture link is resolved first, so all five values can be passed to the
            // property's own Deserialize in one call.
            this.fillTexture.Deserialize(out var texture);
            texturePaintPorperty.Deserialize(this.channel, this.active, (UnityEngine.Color32)this.color, this.value, texture);
        }
    }
}
