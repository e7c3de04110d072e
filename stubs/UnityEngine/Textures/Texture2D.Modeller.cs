/*
 * The rest of the stand-in for Unity's Texture2D that the modeller uses: the mip-level form of
 * the constructor, reading pixels back from the active render target (which the plain renderer
 * never draws into, so they read as transparent black), 32-bit pixels, and PNG encoding and
 * loading (8-bit RGB or RGBA, not interlaced), which resizes the texture as in Unity.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public partial class Texture2D
    {
        public const int GenerateAllMips = -1;

        /// <summary>
        /// The linear flag is ignored here, and whatever mipmapCount reports, only one level of
        /// pixels is kept, unlike Unity, which stores a full mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
            : this(width, height, textureFormat, mipCount != 1)
        {
            mipmapCount = mipCount == GenerateAllMips ? 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2)) : Math.Max(1, mipCount);
        }

        public int mipmapCount { get; private set; } = 1;

        /// <summary>
        /// Unity copies the region starting at source.x and source.y, but this stub ignores the
        /// rectangle's position and uses only its size.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
                }
            }
        }

        /// <summary>
        /// The miplevel argument is ignored: Unity writes the colours into that mip level, while
        /// the stub always writes them into the base image.
        /// </summary>
        public void SetPixels32(Color32[] colors, int miplevel = 0) => SetPixels(Array.ConvertAll(colors, c => (Color)c));

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int row = height - 1; row >= 0; row--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[row * width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                raw.WriteTo(zlib);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Unity also accepts JPG data and switches a loaded PNG to ARGB32, but here anything
        /// without the PNG signature gives false and format stays as constructed.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80)
                return false;
            int w = 0, h = 0, channels = 0;
            var idat = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = (int)ReadBigEndian(data, at);
                string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                if (type == "IHDR")
                {
                    w = (int)ReadBigEndian(data, at + 8);
                    h = (int)ReadBigEndian(data, at + 12);
                    if (data[at + 16] != 8 || data[at + 20] != 0)
                        return false;
                    channels = data[at + 17] == 6 ? 4 : data[at + 17] == 2 ? 3 : 0;
                    if (channels == 0)
                        return false;
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, at + 8, length);
                }
                at += 12 + length;
            }

            idat.Position = 0;
            var raw = new MemoryStream();
            using (var zlib = new ZLibStream(idat, CompressionMode.Decompress))
                zlib.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            int stride = w * channels;
            var previous = new byte[stride];
            var current = new byte[stride];
            var loaded = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int filter = bytes[row * (stride + 1)];
                Array.Copy(bytes, row * (stride + 1) + 1, current, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int left = i >= channels ? current[i - channels] : 0;
                    int up = previous[i];
                    int upLeft = i >= channels ? previous[i - channels] : 0;
                    int add = filter == 1 ? left : filter == 2 ? up : filter == 3 ? (left + up) / 2 : filter == 4 ? Paeth(left, up, upLeft) : 0;
                    current[i] = (byte)(current[i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int i = x * channels;
                    loaded[(h - 1 - row) * w + x] = new Color32(current[i], current[i + 1], current[i + 2], channels == 4 ? current[i + 3] : (byte)255);
                }
                var swap = previous;
                previous = current;
                current = swap;
            }

            base.width = w;
            base.height = h;
            pixels = loaded;
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream png, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, (uint)body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            png.Write(head, 0, 8);
            png.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + body.Length; i++)
            {
                crc ^= i < 8 ? head[i] : body[i - 8];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            WriteBigEndian(tail, 0, ~crc);
            png.Write(tail, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int at, uint value)
        {
            buffer[at] = (byte)(value >> 24);
            buffer[at + 1] = (byte)(value >> 16);
            buffer[at + 2] = (byte)(value >> 8);
            buffer[at + 3] = (byte)value;
        }

        private static uint ReadBigEndian(byte[] buffer, int at)
        {
            return (uint)(buffer[at] << 24 | buffer[at + 1] << 16 | buffer[at + 2] << 8 | buffer[at + 3]);
        }
    }
}
