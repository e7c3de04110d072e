/*
 * Draws a TextBox through a Unity TextEditor taken from the control, applying foreground, font
 * style and font size from FontUtility. For single-line boxes, OnMeasure hands the measuring style
 * to the editor. OnRender lets the base draw the background, updates the editor's scroll offset,
 * and on repaint draws either the caret or the plain text, clipped to the box.
 */
using Zenrovik.UModeler.UI.Controls;
using UnityEngine;
using Size = Zenrovik.UModeler.UI.Data.Size;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(TextBox))]
    internal class TextBoxRenderData<T> : ControlRenderData<T> where T : TextBox
    {
        private readonly T textBox;
        private readonly TextEditor editor;

        public TextBoxRenderData(T textBox, Application application) : base(textBox, application)
        {
            this.textBox = textBox;
            this.editor = textBox.editor;
            this.Styler.UpdateForeground(FontUtility.GetForeground(textBox));
            this.Styler.UpdateFontStyle(FontUtility.GetFontStyle(textBox));
            this.Styler.UpdateFontSize(FontUtility.GetFontSize(textBox));
        }

        protected override Size OnMeasure(Size availableSize, GUIStyle style)
        {
            var text = textBox.Text;
            if (textBox.Multiline)
            {
                // A multiline box is measured by its full text, so its size grows with the
                // content.
                return style.CalcSize(new GUIContent(textBox.Text));
            }
            // A single-line box is measured with empty content, so its size comes from the style
            // alone and not from the text.
            var size = style.CalcSize(new GUIContent(string.Empty));
            this.editor.style = style;
            return size;
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
            base.OnRender(rect, style);
            this.editor.UpdateScrollOffsetIfNeeded(Event.current);
            if (Event.current.type == EventType.Repaint)
            {
                // Clipping to rect keeps scrolled text from being drawn outside the box.
                using (new GUI.ClipScope(rect))
                {
                    // When the box is focused, only DrawCursor is called with the current text.
                    // Otherwise the editor's text is drawn with the style at the editor's
                    // position.
                    if (textBox.IsKeyboardFocused)
                    {
                        this.editor.DrawCursor(this.textBox.Text);
                    }
                    else
                    {
                        style.Draw(this.editor.position, new GUIContent { text = this.editor.text }, this.editor.controlID);
                    }
                }
            }
            // Returns true whatever the base render returned.
            return true;
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Font changes are matched against FontUtility's property ids and sent straight to the
            // Styler, without a dirty flag.
            if (e.Property == FontUtility.ForegroundProperty)
            {
                this.Styler.UpdateForeground((Data.Brush)e.NewValue);
            }
            else if (e.Property == FontUtility.FontSizeProperty)
            {
                this.Styler.UpdateFontSize((int)e.NewValue);
            }
            else if (e.Property == FontUtility.FontStyleProperty)
            {
                this.Styler.UpdateFontStyle((FontStyle)e.NewValue);
            }
        }
    }
}
