/*
 * Packs texture paint data: a bitmap with its channel name, and a paint output made of a shader
 * value and a texture link.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct TexturePaintBitmapDataPack
    {
        [Key(0)] public string channel;
        [Key(1)] public byte[] bitmapImage;

        internal void Serialize(TexturePaintBitmap texturePaintBitmapData)
        {
            this.channel = texturePaintBitmapData.channel;
            // The byte array is shared by reference, not copied, in both directions.
            this.bitmapImage = texturePaintBitmapData.bitmap_image;
        }
        internal void Deserialize(TexturePaintBitmap textureBakeData)
        {
            textureBakeData.channel = this.channel;
            textureBakeData.bitmap_image = this.bitmapImage;
        }
    }
    [MessagePackObject()]
    public struct TexturePaintOutputDataPack : UMXDataPackSerializer<TexturePaintOutput>
    {
        [Key(0)] public string shaderval;
        [Key(1)] public UnityTextureObjectLink outputTexture;

        void UMXDataPackSerializer<TexturePaintOutput>.Serialize(TexturePaintOutput texturePaintOutputData)
        {
            this.shaderval = texturePaintOutputData.shaderval;
            // The texture is packed through its object link rather than as pixel data.
            this.outputTexture.Serialize(texturePaintOutputData.output);
        }
        void UMXDataPackSerializer<TexturePaintOutput>.Deserialize(out TexturePaintOutput texturePaintOutputData)
        {
            // A fresh output object is built, and its texture is then resolved through the link
            // into its output field.
            texturePaintOutputData = new TexturePaintOutput();
            texturePaintOutputData.shaderval = this.shaderval;
            this.outputTexture.Deserialize(out texturePaintOutputData.output);
        }
    }
}
