/* Stand-in helper (no Unity type): one thing that an IMGUI call drew, in screen coordinates. */
using System.Globalization;

namespace UnityEngine.StandIn
{
    public sealed class GUIDrawRecord
    {
        public GUIDrawRecord(string kind, Rect rect, string text, string styleName, Color color, bool enabled, Texture2D background = null)
        {
            this.Background = background;
            this.Kind = kind;
            this.Rect = rect;
            this.Text = text ?? string.Empty;
            this.StyleName = styleName ?? string.Empty;
            this.Color = color;
            this.Enabled = enabled;
        }

        /// <summary>
        /// The call that drew: Label, Box, Texture, Slider, Draw (a GUIStyle) or TextEditor.
        /// </summary>
        public string Kind { get; }

        public Rect Rect { get; }

        public string Text { get; }

        public string StyleName { get; }

        /// <summary>
        /// GUI.color at the time of the call; its alpha carries the opacity.
        /// </summary>
        public Color Color { get; }

        public bool Enabled { get; }

        /// <summary>
        /// The style's normal background texture at the time of the call, or null.
        /// </summary>
        public Texture2D Background { get; }

        public override string ToString()
        {
            var text = this.Text.Length > 0 ? $" \"{this.Text.Replace("\n", "\\n")}\"" : string.Empty;
            var disabled = this.Enabled ? string.Empty : " disabled";
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.#}, {2:0.#}, {3:0.#}, {4:0.#}){5}{6}", this.Kind, this.Rect.x, this.Rect.y, this.Rect.width, this.Rect.height, text, disabled);
        }
    }
}
