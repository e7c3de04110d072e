/* Stand-in for Unity's ImageConversion: the static forms of the texture's PNG encoding and loading. */
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodeToPNG();

        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }
}
