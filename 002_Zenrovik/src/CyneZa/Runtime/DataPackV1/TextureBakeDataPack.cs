/*
 * Packs a baked texture's name, channel format and bitmap bytes through the explicit
 * UMXDataPackSerializer interface.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct TextureBakeDataPack : UMXDataPackSerializer<TextureBakeData>
    {
        [Key(0)] public string name;
        [Key(1)] public ChannelFormat channelFormat;
        [Key(2)] public byte[] bitmapImage;
        void UMXDataPackSerializer<TextureBakeData>.Serialize(TextureBakeData textureBakeData)
        {
            name = textureBakeData.name;
            // The format is matched by member name between the two enums; if no name matches,
            // TryParse leaves the default value.
            System.Enum.TryParse(textureBakeData.channelFormat.ToString(), out channelFormat);
            // Only the array reference is stored, so the pack and the source share the same bytes.
            this.bitmapImage = textureBakeData.bitmap_image;
        }
        void UMXDataPackSerializer<TextureBakeData>.Deserialize(out TextureBakeData textureBakeData)
        {
            textureBakeData = new TextureBakeData();
            textureBakeData.name = name;
            System.Enum.TryParse(this.channelFormat.ToString(), out textureBakeData.channelFormat);
            textureBakeData.bitmap_image = bitmapImage;
        }
    }
}
