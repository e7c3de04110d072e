/* Stand-in for Unity's GUIStyleState: a style's background and text colour in one state. */
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Texture2D[] scaledBackgrounds { get; set; } = new Texture2D[0];

        public Color textColor { get; set; } = Color.black;
    }
}
