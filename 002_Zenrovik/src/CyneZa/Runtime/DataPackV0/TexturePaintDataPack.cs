/*
 * Packs a texture-paint set and rebuilds it as a new ScriptableObject: material link, resolution,
 * selected channel, channels, bake textures, outputs, layers and layer order. Nested lists go
 * through UMXDataPackArraySerializer with the small pack types defined here. A null paint set is
 * written as a pack whose materialIndex is -1, and such a pack reads back as null. After loading,
 * layers are reordered from the saved order and each layer is linked to its parent.
 */
using System;
using System.Collections.Generic;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	/// <summary>
	/// Holds one paint bitmap's channel name and its byte array; the array reference is shared, not
	/// copied.
	/// </summary>
	[MessagePackObject]
	public struct TexturePaintBitmapDataPack
	{
		[Key(0)]
		public string      channel;
		[Key(1)]
		public byte[] bitmapImage;

		internal void Serialize(TexturePaintBitmap texturePaintBitmapData)
		{
			channel     = texturePaintBitmapData.channel;
			bitmapImage = texturePaintBitmapData.bitmap_image;
		}

		internal void Deserialize(TexturePaintBitmap textureBakeData)
		{
			textureBakeData.channel     = channel;
			textureBakeData.bitmap_image = bitmapImage;
		}
	}

	/// <summary>
	/// Holds an output's shader value string and a link to its output texture.
	/// </summary>
	[MessagePackObject]
	public struct TexturePaintOutputDataPack : UMXDataPackSerializer<TexturePaintOutput>
	{
		[Key(0)]
		public string      shaderval;
		[Key(1)]
		public UnityTextureObjectLink outputTexture;
		void UMXDataPackSerializer<TexturePaintOutput>.Serialize(TexturePaintOutput texturePaintOutputData)
		{
			shaderval     = texturePaintOutputData.shaderval;
			outputTexture.Serialize(texturePaintOutputData.output);
		}

		void UMXDataPackSerializer<TexturePaintOutput>.Deserialize(out TexturePaintOutput texturePaintOutputData)
		{
			texturePaintOutputData = new TexturePaintOutput();
			texturePaintOutputData.shaderval     = shaderval;
			outputTexture.Deserialize(out texturePaintOutputData.output);
		}
	}

	[MessagePackObject]
	public struct TexturePaintDataPack
	{
		[Key(0)]
		public int materialIndex;
		[Key(1)]
		public UnityMaterialObjectLink paintDataMaterial;

		[Key(2)]
		public int resolution;
		[Key(3)]
		public int       selectedChannelIndex;

		[Key(4)]
		public TexturePaintChannelDataPack[] textureChannel;
		[Key(5)]
		public TextureBakeDataPack[]  textureBakeData;
		[Key(6)]
		public TexturePaintOutputDataPack[]  textureOutputData;
		[Key(7)]
		public TexturePaintLayerDataPack[] textureLayerData;

		[Key(8)]
		public int[] layerOrder;
 
		internal void Serialize(TexturePaintData texturePaintData)
		{
			// A value of -1 marks an absent set, and the other fields stay at their defaults.
			if (texturePaintData == null)
			{
				materialIndex = -1;
				return;   // 저장할게 없음
			}
			materialIndex          = texturePaintData.materialIndex;
			paintDataMaterial.Serialize(texturePaintData.m_Material);
			resolution            = texturePaintData.Resolution;
			selectedChannelIndex = texturePaintData.SelectedChannelIndex;
			materialIndex         = texturePaintData.materialIndex;
			// The array is cloned so later edits to the live layer order do not change the pack.
			layerOrder            = (int[])texturePaintData.m_LayerOrder.Clone();

			textureBakeData   = new TextureBakeDataPack[texturePaintData.m_BakeTexture.Count];
			textureOutputData = new TexturePaintOutputDataPack[texturePaintData.m_Output.Count];
			textureLayerData  = new TexturePaintLayerDataPack[texturePaintData.m_Layer.Count];
			// inline serialize
			textureChannel   = UMXDataPackArraySerializer.Serializer<TexturePaintChannelDataPack, TexturePaintChannel>(texturePaintData.m_Channel);
			textureBakeData   = UMXDataPackArraySerializer.Serializer<TextureBakeDataPack, TextureBakeData>(texturePaintData.m_BakeTexture);
			textureOutputData = UMXDataPackArraySerializer.Serializer<TexturePaintOutputDataPack, TexturePaintOutput>(texturePaintData.m_Output);
			textureLayerData  = UMXDataPackArraySerializer.Serializer<TexturePaintLayerDataPack, TexturePaintLayer>(texturePaintData.m_Layer);

		}

		internal void Deserialize(out TexturePaintData texturePaintData)
		{
			if (materialIndex == -1)
			{
				texturePaintData = null;
				return; // 출력할게 없음
			}
			// Each load creates a fresh instance; nothing is reused from the mesh.
			texturePaintData = ScriptableObject.CreateInstance<TexturePaintData>();

			// The saved array itself is assigned, so the object and the pack share it.
			texturePaintData.m_LayerOrder            = layerOrder;
			texturePaintData.materialIndex         = materialIndex;
			texturePaintData.SetResolution(resolution);
			texturePaintData.SelectedChannelIndex = selectedChannelIndex;
			paintDataMaterial.Deserialize(out texturePaintData.m_Material);
			// inline serialize
			UMXDataPackArraySerializer.Deserializer<TexturePaintChannelDataPack, TexturePaintChannel>(textureChannel,   texturePaintData.m_Channel);
			UMXDataPackArraySerializer.Deserializer<TexturePaintLayerDataPack, TexturePaintLayer>(textureLayerData,  texturePaintData.m_Layer);
			UMXDataPackArraySerializer.Deserializer<TextureBakeDataPack, TextureBakeData>(textureBakeData,   texturePaintData.m_BakeTexture);
			UMXDataPackArraySerializer.Deserializer<TexturePaintOutputDataPack, TexturePaintOutput>(textureOutputData, texturePaintData.m_Output);

			// The sort puts a layer whose id sits later in layerOrder first. For layerOrder [5, 2,
			// 9], positions 0, 1 and 2 give the order 9, 2, 5; an id not in the list gets position
			// -1 and goes last.
			List<int> layerOrderSort = new List<int>(layerOrder);

			texturePaintData.m_Layer.Sort((TexturePaintLayer a, TexturePaintLayer b) => { return layerOrderSort.IndexOf(b.id).CompareTo(layerOrderSort.IndexOf(a.id)); });
			// These are refreshed after the lists are filled and sorted.
			texturePaintData.Channels.Refresh();
			texturePaintData.Layers.Refresh();

			foreach (var x in texturePaintData.Layers)
			{
				// Group 0 links a layer to RootLayer; any other Group value is passed to GetLayer
				// to find the parent.
				var parent = ((x.Group == 0) ? texturePaintData.RootLayer : texturePaintData.GetLayer(x.Group));
				x.Parent = parent;
			}
		}
	}
}
