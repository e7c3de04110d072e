/*
 * Draws a Label through GUI.Label, with its Styler set up for clipping, alignment, wrapping, font,
 * padding and margin, and kept in step with property changes. Measuring asks the style for the
 * text size, bounded by the available width when wrapping is on. When TextTrimming is set, a
 * trimmed copy of the text ending in dots is built on the first render and cached. Changes to the
 * text or the actual size clear the cache.
 */
using System;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

using Size = Zenrovik.UModeler.UI.Data.Size;
using Color = Zenrovik.UModeler.UI.Data.Color;
using Rect = Zenrovik.UModeler.UI.Data.Rect;
using Math = System.Math;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(Label))]
    class LabelRenderData<T> : FrameworkElementRenderData<T> where T : Label
    {
        private readonly T label;
        private readonly GUIContent content = new GUIContent();
        /// <summary>
        /// Cached trimmed text; null means it is rebuilt on the next render.
        /// </summary>
        private GUIContent trimmedContent;

        public LabelRenderData(T label, Application application) : base(label, application)
        {
            Styler.UpdateClipping(TextClipping.Clip);
            UpdateText(label.Text);
            Styler.UpdateTextAnchor(label.TextAlignment);
            Styler.UpdateTextWrapping(label.TextWrapping);
            Styler.UpdateForeground(FontUtility.GetForeground(label));
            Styler.UpdateFontStyle(FontUtility.GetFontStyle(label));
            Styler.UpdateFontSize(FontUtility.GetFontSize(label));
            Styler.UpdatePadding(label.Padding);
            Styler.UpdateMargin(label.Margin);
            UpdateTooltip(TooltipUtility.GetTooltip(label));

            this.label = label;
        }

        protected override Size OnMeasure(Size availableSize, GUIStyle style)
        {
            // Wrapping uses the width limit only when that width is finite; an infinite width
            // falls back to the unwrapped size. Both paths round up to whole units, so a width of
            // 120.3 becomes 121.
            if (style.wordWrap && !float.IsPositiveInfinity(availableSize.Width))
            {
                float estimatedWidth = (float)Math.Ceiling(availableSize.Width);
                float estimatedHeight = (float)Math.Ceiling(style.CalcHeight(content, estimatedWidth));

                return new Size(estimatedWidth, estimatedHeight);
            }
            else
            {
                Vector2 size = style.CalcSize(content);
                size.x = (float)Math.Ceiling(size.x);
                size.y = (float)Math.Ceiling(size.y);

                return size;
            }
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
            base.OnRender(rect, style);

            // Built here rather than in the property handlers because trimming needs the arranged
            // rect and the style.
            if (label.TextTrimming && trimmedContent == null)
            {
                UpdateTrimmedText(rect, style);
            }

            if (label.TextTrimming)
            {
                GUI.Label(rect, trimmedContent, style);
            }
            else
            {
                GUI.Label(rect, content, style);
            }

            return true;
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            if (Equals(e.Property, Label.TextProperty))
            {
                UpdateText((string)e.NewValue);
            }
            else if (Equals(e.Property, Label.TextAlignmentProperty))
            {
                Styler.UpdateTextAnchor((HorizontalAlignment)e.NewValue);
            }
            else if (Equals(e.Property, Label.TextWrappingProperty))
            {
                Styler.UpdateTextWrapping((bool)e.NewValue);
            }
            else if (Equals(e.Property, Label.PaddingProperty))
            {
                Styler.UpdatePadding((Thickness)e.NewValue);
            }
            else if (Equals(e.Property, FrameworkElement.MarginProperty))
            {
                Styler.UpdateMargin((Thickness)e.NewValue);
            }
            else if (Equals(e.Property, FontUtility.ForegroundProperty))
            {
                Styler.UpdateForeground((Brush)e.NewValue);
            }
            else if (Equals(e.Property, FontUtility.FontSizeProperty))
            {
                Styler.UpdateFontSize((int)e.NewValue);
            }
            else if (Equals(e.Property, FontUtility.FontStyleProperty))
            {
                Styler.UpdateFontStyle((FontStyle)e.NewValue);
            }
            else if (Equals(e.Property, TooltipUtility.TooltipProperty))
            {
                UpdateTooltip((string)e.NewValue);
            }
            else if (Equals(e.Property, FrameworkElement.ActualHeightProperty) ||
                     Equals(e.Property, FrameworkElement.ActualWidthProperty))
            {
                // A new actual size changes how much text fits, so the cached trim is dropped and
                // rebuilt at the next render.
                trimmedContent = null;
            }
        }

        protected override bool HasStyle => true;

        private static Color GetForegroundColor(Brush brush)
        {
            Color defaultValue = RenderColors.Control.Foreground;
            return RenderDataUtility.GetColor(brush, defaultValue);
        }

        private void UpdateText(string text)
        {
            content.text = text;
            trimmedContent = null;
        }

        /// <summary>
        /// Also updates an existing trimmed copy, so a tooltip change does not force a new trim.
        /// </summary>
        private void UpdateTooltip(string tooltip)
        {
            content.tooltip = tooltip;
            if (trimmedContent != null)
            {
                trimmedContent.tooltip = tooltip;
            }
        }

        private void UpdateTrimmedText(Rect rect, GUIStyle style)
        {
            float scale = Application.Scale;
            // Measures with a copy whose font size is divided by the application scale: at
            // fontSize 24 and scale 2 it measures at 12. The int cast drops any fraction.
            GUIStyle scaledStyle = new GUIStyle(style);
            scaledStyle.fontSize = (int)(style.fontSize / scale);

            string text = label.Text;
            string tooltip = TooltipUtility.GetTooltip(label);

            var dots = scaledStyle.CalcSize(new GUIContent() { text = "..." });
            var textSize = scaledStyle.CalcSize(new GUIContent() { text = text });

            // Text that already fits is kept whole; otherwise each line is checked on its own.
            if (textSize.x > rect.Width)
            {
                var bufferReader = new System.IO.StringReader(text);
                var buffer = new System.Text.StringBuilder(text.Length);
                string line = string.Empty;
                GUIContent lineContent = new GUIContent();

                int lineIndex = 0;
                while ((line = bufferReader.ReadLine()) != null)
                {
                    // Puts back the line break that ReadLine removed, before every line except the
                    // first.
                    if (lineIndex > 0)
                    {
                        buffer.AppendLine();
                    }

                    lineContent.text = line;
                    var lineSize = scaledStyle.CalcSize(lineContent);
                    if (lineSize.x < rect.Width)
                    {
                        buffer.Append(line);
                    }
                    else
                    {
                        string s = line;
                        // Removes one character at a time from the end until the remaining text
                        // plus the width of "..." is narrower than rect. With rect width 100 and
                        // dots 12 wide, a prefix 85 wide passes and one 90 wide does not. If no
                        // prefix fits, s ends empty and the line becomes just "...".
                        for (; s.Length > 0; s = s.Remove(s.Length - 1))
                        {
                            lineContent.text = s;
                            textSize = scaledStyle.CalcSize(lineContent);
                            if (textSize.x + dots.x < rect.Width)
                            {
                                break;
                            }
                        }

                        buffer.Append(s + "...");
                    }
                    lineIndex++;
                }

                trimmedContent = new GUIContent() { text = buffer.ToString(), tooltip = tooltip };
            }
            else
            {
                trimmedContent = new GUIContent() { text = text, tooltip = tooltip };
            }
        }
    }
}
