/*
 * Packs a byte list into a square, point-filtered RGBA32 texture, four bytes per pixel. The GPU
 * texture is reused unless the required size changes. Dispose returns the texture to
 * GPUMemoryMananger.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class TextureMaskArray
    {
        private GPUMemoryMananger.Texture2DContainer m_Texture;
        public Texture Texture => m_Texture;

        public void Dispose()
        {
            if (m_Texture != null)
                GPUMemoryMananger.ReleaseMemory(m_Texture);
        }
        public void BakeTexture(byte[] polygonlist)
        { 
            // Gives the smallest power-of-two side, at least 2, that fits the pixel count. For 40
            // bytes, (43)/4 is 10 pixels by integer division, sqrt gives 3.16, log2 gives 1.66,
            // the ceiling gives 2, and the side is 4.
            int size = Mathf.Max(2, (int)Mathf.Pow(2, Mathf.CeilToInt(Mathf.Log(Mathf.Sqrt((polygonlist.Length + 3) / 4), 2))));

            Color32[] result = new Color32[size * size];

            // A trailing partial group is padded with zero bytes.
            for (int c = 0; c < polygonlist.Length; c += 4)
            {
                result[c / 4] = new Color32(polygonlist[c],
                    c + 1 < polygonlist.Length ? polygonlist[c + 1] : (byte)0,
                    c + 2 < polygonlist.Length ? polygonlist[c + 2] : (byte)0,
                    c + 3 < polygonlist.Length ? polygonlist[c + 3] : (byte)0);
            }

            // Only a change in size releases the old texture, and a texture of the same size is
            // overwritten.
            if (m_Texture != null && m_Texture.width != size)
            {
                GPUMemoryMananger.ReleaseMemory(m_Texture);
                m_Texture = null;
            }

            if (m_Texture == null)
            {  
                m_Texture = GPUMemoryMananger.GetMemory<GPUMemoryMananger.Texture2DContainer>(new GPUMemoryMananger.Texture2DContainer.Texture2DInformation(size, size, TextureFormat.RGBA32, 0, true));
                m_Texture.filterMode = FilterMode.Point;
            }

            m_Texture.SetPixels32(result);
            m_Texture.Apply();
        }
    }
}
