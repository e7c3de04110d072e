/* Stand-in for Unity's GUIContent: the text, image and tooltip that a control shows. */
namespace UnityEngine
{
    public class GUIContent
    {
        /// <summary>
        /// Each read gives a new GUIContent, where Unity's none is one shared instance.
        /// </summary>
        public static GUIContent none => new GUIContent(string.Empty);

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(Texture image)
        {
            this.image = image;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(GUIContent src)
        {
            this.text = src.text;
            this.image = src.image;
            this.tooltip = src.tooltip;
        }

        public string text { get; set; } = string.Empty;

        public Texture image { get; set; }

        public string tooltip { get; set; } = string.Empty;
    }
}
