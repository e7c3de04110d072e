/*
 * Writes painted layers as one TIFF file: Open starts it, each AddImage adds a page
 * (an uncompressed 8-bit RGBA image with unassociated alpha, its name and its offset on the
 * canvas), and Save writes the little-endian file with one image file directory per page.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class TiffWriter
    {
        private class Page
        {
            public int x;
            public int y;
            public int width;
            public int height;
            public string name;
            public byte[] rgba;
        }

        private readonly List<Page> pages = new List<Page>();

        /// <summary>
        /// Starts an empty file for a canvas of the given size; each page gives its own size and
        /// offset, so the canvas size itself is not written.
        /// </summary>
        public void Open(int width, int height)
        {
            pages.Clear();
        }

        /// <summary>
        /// Adds a page from pixels given row by row from the bottom, as Unity reads textures; flip
        /// tells that the caller has already flipped them to run from the top.
        /// </summary>
        public void AddImage(int x, int y, Color32[] pixels, int width, int height, string name, bool flip)
        {
            var rgba = new byte[width * height * 4];
            for (int row = 0; row < height; row++)
            {
                int sourceRow = flip ? row : height - 1 - row;
                for (int column = 0; column < width; column++)
                {
                    var c = pixels[sourceRow * width + column];
                    int i = (row * width + column) * 4;
                    rgba[i] = c.r;
                    rgba[i + 1] = c.g;
                    rgba[i + 2] = c.b;
                    rgba[i + 3] = c.a;
                }
            }
            pages.Add(new Page { x = x, y = y, width = width, height = height, name = name ?? string.Empty, rgba = rgba });
        }

        public void Save(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
            long nextIfdOffsetPosition = stream.Position;
            writer.Write(0u);

            foreach (var page in pages)
            {
                // Page data first: the pixels, the name, the bits per sample, the resolutions.
                uint pixelsOffset = (uint)stream.Position;
                writer.Write(page.rgba);
                // A name of up to four bytes with its terminator is held in the entry itself.
                uint nameOffset = (uint)stream.Position;
                var name = Encoding.ASCII.GetBytes(page.name + "\0");
                if (name.Length <= 4)
                {
                    var inline = new byte[4];
                    name.CopyTo(inline, 0);
                    nameOffset = BinaryPrimitives.ReadUInt32LittleEndian(inline);
                }
                else
                {
                    writer.Write(name);
                    if (stream.Position % 2 != 0)
                        writer.Write((byte)0);
                }
                uint bitsOffset = (uint)stream.Position;
                for (int i = 0; i < 4; i++)
                    writer.Write((ushort)8);
                uint resolutionOffset = (uint)stream.Position;
                writer.Write(72u);
                writer.Write(1u);
                uint positionOffset = (uint)stream.Position;
                writer.Write((uint)page.x);
                writer.Write(72u);
                writer.Write((uint)page.y);
                writer.Write(72u);

                uint ifdOffset = (uint)stream.Position;
                stream.Position = nextIfdOffsetPosition;
                writer.Write(ifdOffset);
                stream.Position = ifdOffset;

                var entries = new List<(ushort tag, ushort type, uint count, uint value)>
                {
                    (256, 4, 1, (uint)page.width),                      // ImageWidth
                    (257, 4, 1, (uint)page.height),                     // ImageLength
                    (258, 3, 4, bitsOffset),                            // BitsPerSample
                    (259, 3, 1, 1),                                     // Compression: none
                    (262, 3, 1, 2),                                     // PhotometricInterpretation: RGB
                    (273, 4, 1, pixelsOffset),                          // StripOffsets
                    (277, 3, 1, 4),                                     // SamplesPerPixel
                    (278, 4, 1, (uint)page.height),                     // RowsPerStrip
                    (279, 4, 1, (uint)page.rgba.Length),                // StripByteCounts
                    (282, 5, 1, resolutionOffset),                      // XResolution
                    (283, 5, 1, resolutionOffset),                      // YResolution
                    (284, 3, 1, 1),                                     // PlanarConfiguration: chunky
                    (285, 2, (uint)name.Length, nameOffset),            // PageName
                    (286, 5, 1, positionOffset),                        // XPosition
                    (287, 5, 1, positionOffset + 8),                    // YPosition
                    (296, 3, 1, 2),                                     // ResolutionUnit: inch
                    (338, 3, 1, 2),                                     // ExtraSamples: unassociated alpha
                };
                writer.Write((ushort)entries.Count);
                foreach (var entry in entries)
                {
                    writer.Write(entry.tag);
                    writer.Write(entry.type);
                    writer.Write(entry.count);
                    if (entry.type == 3 && entry.count == 1)
                    {
                        writer.Write((ushort)entry.value);
                        writer.Write((ushort)0);
                    }
                    else
                    {
                        writer.Write(entry.value);
                    }
                }
                nextIfdOffsetPosition = stream.Position;
                writer.Write(0u);
            }
            writer.Flush();
        }
    }
}
