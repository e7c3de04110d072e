/*
 * Stand-in for Unity's GUIStyle: the look of an IMGUI control. Text is measured plainly: every
 * character is half the font size wide and a line is 1.25 times the font size high (12 when the
 * size is 0), plus the padding. Draw records what it was given (see GUIDrawRecorder).
 */
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class GUIStyle
    {
        private const int defaultFontSize = 12;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            this.name = other.name;
            this.normal = Copy(other.normal);
            this.hover = Copy(other.hover);
            this.active = Copy(other.active);
            this.focused = Copy(other.focused);
            this.onNormal = Copy(other.onNormal);
            this.onHover = Copy(other.onHover);
            this.onActive = Copy(other.onActive);
            this.onFocused = Copy(other.onFocused);
            this.border = Copy(other.border);
            this.margin = Copy(other.margin);
            this.padding = Copy(other.padding);
            this.overflow = Copy(other.overflow);
            this.font = other.font;
            this.fontSize = other.fontSize;
            this.fontStyle = other.fontStyle;
            this.alignment = other.alignment;
            this.wordWrap = other.wordWrap;
            this.richText = other.richText;
            this.clipping = other.clipping;
            this.contentOffset = other.contentOffset;
            this.fixedWidth = other.fixedWidth;
            this.fixedHeight = other.fixedHeight;
            this.stretchWidth = other.stretchWidth;
            this.stretchHeight = other.stretchHeight;
        }

        /// <summary>
        /// Each read gives a new style named none, where Unity hands back one shared instance.
        /// </summary>
        public static GUIStyle none => new GUIStyle { name = "none" };

        public string name { get; set; } = string.Empty;

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyleState hover { get; set; } = new GUIStyleState();

        public GUIStyleState active { get; set; } = new GUIStyleState();

        public GUIStyleState focused { get; set; } = new GUIStyleState();

        public GUIStyleState onNormal { get; set; } = new GUIStyleState();

        public GUIStyleState onHover { get; set; } = new GUIStyleState();

        public GUIStyleState onActive { get; set; } = new GUIStyleState();

        public GUIStyleState onFocused { get; set; } = new GUIStyleState();

        public RectOffset border { get; set; } = new RectOffset();

        public RectOffset margin { get; set; } = new RectOffset();

        public RectOffset padding { get; set; } = new RectOffset();

        public RectOffset overflow { get; set; } = new RectOffset();

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; }

        public TextClipping clipping { get; set; }

        public Vector2 contentOffset { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public bool stretchWidth { get; set; } = true;

        public bool stretchHeight { get; set; }

        public float lineHeight => (this.fontSize > 0 ? this.fontSize : defaultFontSize) * 1.25f;

        /// <summary>
        /// The width of one character in this stand-in's plain measure.
        /// </summary>
        internal float characterWidth => (this.fontSize > 0 ? this.fontSize : defaultFontSize) * 0.5f;

        public Vector2 CalcSize(GUIContent content)
        {
            var lines = (content?.text ?? string.Empty).Split('\n');
            var longest = 0;
            foreach (var line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }

            var width = longest * this.characterWidth + this.padding.horizontal;
            var height = lines.Length * this.lineHeight + this.padding.vertical;
            if (content?.image != null)
            {
                width += content.image.width;
                height = Math.Max(height, content.image.height + this.padding.vertical);
            }

            return new Vector2(this.fixedWidth > 0 ? this.fixedWidth : width, this.fixedHeight > 0 ? this.fixedHeight : height);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (this.fixedHeight > 0)
            {
                return this.fixedHeight;
            }

            // Wrapping here counts characters, not words or glyph widths as Unity does. With
            // fontSize 0 and no padding, a width of 100 fits 16 characters, so a 40-character line
            // takes 3 lines and the height is 3 × 15 = 45.
            var perLine = Math.Max(1, (int)((width - this.padding.horizontal) / this.characterWidth));
            var lineCount = 0;
            foreach (var line in (content?.text ?? string.Empty).Split('\n'))
            {
                lineCount += this.wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
            }

            return lineCount * this.lineHeight + this.padding.vertical;
        }

        public void Draw(Rect position, GUIContent content, int controlID)
        {
            GUIDrawRecorder.Add("Draw", position, content?.text, this);
        }

        /// <summary>
        /// The control id and the on flag are ignored. Unity draws the on-state background when on
        /// is true, while this records normal.background either way.
        /// </summary>
        public void Draw(Rect position, GUIContent content, int controlID, bool on)
        {
            GUIDrawRecorder.Add("Draw", position, content?.text, this);
        }

        public override string ToString()
        {
            return $"GUIStyle '{this.name}'";
        }

        private static GUIStyleState Copy(GUIStyleState state)
        {
            return new GUIStyleState { background = state.background, scaledBackgrounds = state.scaledBackgrounds, textColor = state.textColor };
        }

        private static RectOffset Copy(RectOffset offset)
        {
            return new RectOffset(offset.left, offset.right, offset.top, offset.bottom);
        }
    }
}
