/*
 * Stand-in for Unity's Texture2D: an image kept as data, a colour per pixel, row 0 at the bottom
 * as in Unity. Apply has nothing to upload.
 */
using System;

namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            this.format = textureFormat;
            this.pixels = new Color[width * height];
        }

        public override int width
        {
            get => base.width;
            set => throw new NotSupportedException("Texture2D's width cannot be set.");
        }

        public override int height
        {
            get => base.height;
            set => throw new NotSupportedException("Texture2D's height cannot be set.");
        }

        public TextureFormat format { get; }

        /// <summary>
        /// This is fixed at true in this stub, whereas in Unity a texture that has been made
        /// non-readable reports false.
        /// </summary>
        public bool isReadable => true;

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < this.width && y < this.height)
            {
                this.pixels[y * this.width + x] = color;
            }
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, this.width - 1);
            y = Mathf.Clamp(y, 0, this.height - 1);
            return this.pixels[y * this.width + x];
        }

        public Color[] GetPixels()
        {
            return (Color[])this.pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != this.pixels.Length)
            {
                throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            }

            colors.CopyTo(this.pixels, 0);
        }

        public void Apply()
        {
        }
    }
}
