/*
 * Converts TextureBakeData to a pack holding its name, channel format and bitmap bytes, and back
 * again. The methods are explicit interface members, reachable only through
 * UMXDataPackSerializer<TextureBakeData>.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	[MessagePackObject]
	public struct TextureBakeDataPack : UMXDataPackSerializer<TextureBakeData>
	{
		[Key(0)]
		public string name;
		[Key(1)]
		public ChannelFormat channelFormat; // 이넘 타입으로 저장
		[Key(2)]
		public byte[] bitmapImage;
		void UMXDataPackSerializer<TextureBakeData>.Serialize(TextureBakeData textureBakeData)
		{
			name = textureBakeData.name;
			// The format crosses enum types by name, not by number, and a name with no match
			// leaves the default value.
			Enum.TryParse(textureBakeData.channelFormat.ToString(), out channelFormat);
			bitmapImage = textureBakeData.bitmap_image;
		}
		void UMXDataPackSerializer<TextureBakeData>.Deserialize(out TextureBakeData textureBakeData)
		{
			textureBakeData = new TextureBakeData();
			textureBakeData.name = name;
			Enum.TryParse(channelFormat.ToString(), out textureBakeData.channelFormat);
			textureBakeData.bitmap_image = bitmapImage;
		}
	}
}
