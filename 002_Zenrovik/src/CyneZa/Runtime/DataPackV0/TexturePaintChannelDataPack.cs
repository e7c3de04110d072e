/*
 * Stores a paint channel's name, format, shader value, mask and background color for MessagePack.
 * The two enums are mapped by member name through ToString and Enum.TryParse, so stored values
 * follow names rather than numbers. Both methods are explicit interface members, reachable only
 * through UMXDataPackSerializer.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using System;
    using UnityEngine;
    
    [MessagePackObject(false)]
    public struct TexturePaintChannelDataPack : UMXDataPackSerializer<TexturePaintChannel>
    {
        [Key(0)]
        public string name;
        [Key(1)]
        public ChannelFormat channelFormat;
        [Key(2)]
        public string shaderval;
        [Key(3)]
        public ChannelMask channelmask;
        [Key(4)]
        public UnityEngine.Color32 backgroundColor;
        void UMXDataPackSerializer<TexturePaintChannel>.Serialize(TexturePaintChannel texturePaintChannel)
        {
            this.name = texturePaintChannel.name;
            // The TryParse result is ignored, so a name this enum lacks leaves the field at its
            // zero value.
            Enum.TryParse<ChannelFormat>(texturePaintChannel.channelFormat.ToString(), out this.channelFormat);
            this.shaderval = texturePaintChannel.shaderval;
            Enum.TryParse<ChannelMask>(texturePaintChannel.channelmask.ToString(), out this.channelmask);
            // BackgroundColor is stored as Unity's own Color32, not the DataPackV0 one.
            this.backgroundColor = texturePaintChannel.BackgroundColor;
        }

        void UMXDataPackSerializer<TexturePaintChannel>.Deserialize(out TexturePaintChannel texturePaintChannel)
        {
            Zenrovik.CyneZa.Runtime.ChannelFormat channelFormat;
            // Parses back into the runtime enum types by name, so renaming a member on either side
            // makes it load as zero.
            Enum.TryParse<Zenrovik.CyneZa.Runtime.ChannelFormat>(this.channelFormat.ToString(), out channelFormat);
            Zenrovik.CyneZa.Runtime.ChannelMask channelmask;
            Enum.TryParse<Zenrovik.CyneZa.Runtime.ChannelMask>(this.channelmask.ToString(), out channelmask);
            texturePaintChannel = new TexturePaintChannel
            {
                name = this.name,
                channelFormat = channelFormat,
                shaderval = this.shaderval,
                channelmask = channelmask,
                BackgroundColor = this.backgroundColor
            };
        }

        public enum PixelFormat
        {
            RGB24 = 0,
            RGBA32 = 1,
            R8 = 2
        }
    }
}
