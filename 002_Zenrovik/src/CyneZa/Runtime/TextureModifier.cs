/*
 * Serializable data holders for texture painting and baking: raw image bytes tagged with a channel
 * or bake name and format, and a shader value name paired with a Unity Texture.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable] 
    public class TexturePaintBitmap
    {
        public string channel = "";
        public byte[] bitmap_image;

        /// <summary>
        /// Starts with an empty array, so bitmap_image is not null after construction.
        /// </summary>
        public TexturePaintBitmap()
        {
            bitmap_image = new byte[0];
        }
    }

    [Serializable]
    public class TextureBakeData
    {
        public string name = "";
        public ChannelFormat channelFormat = ChannelFormat.RGB8;
        public byte[] bitmap_image;
        public TextureBakeData()
        {
            bitmap_image = new byte[0];
        }
    }

    [Serializable]
    public class TexturePaintOutput
    {
        public string shaderval = null;
        public Texture output = null;
    }
}
