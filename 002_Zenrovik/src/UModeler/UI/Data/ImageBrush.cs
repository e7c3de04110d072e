
/*
 * A sealed brush holding an image source object and a border thickness.
 */
namespace Zenrovik.UModeler.UI.Data
{
    public sealed class ImageBrush : Brush
    {
        public object ImageSource { get; set; }

        public Thickness Border { get; set; }
    }
}
