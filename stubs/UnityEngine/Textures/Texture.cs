/* Stand-in for Unity's Texture: the size and sampling settings of an image; nothing is sent to a GPU. */
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}
