/*
 * Stand-in for Unity's RenderTexture: a GPU render target with its size and format. Nothing is
 * rendered into it here; active is the target that the drawing calls would write to.
 */
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            this.readWrite = readWrite;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        private readonly RenderTextureReadWrite readWrite;

        /// <summary>
        /// Whether colours are converted to and from sRGB, as for every texture that is not linear.
        /// </summary>
        public bool sRGB => readWrite != RenderTextureReadWrite.Linear;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            return new RenderTexture(width, height, depthBuffer, format, readWrite);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public bool Create() => true;

        public void Release()
        {
        }
    }
}
