/*
 * Draws a password box from the TextEditor the control holds. The constructor pushes the control's
 * foreground, font style and font size into the styler, and later Foreground changes update it.
 * Measuring sizes the editor's current text and gives the editor the measured style. Rendering
 * scrolls the editor, then, on repaint only and clipped to the rect, draws the caret view when
 * focused or the plain text otherwise.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas {
    [RenderData(typeof(PasswordBox))]
    internal class PasswordBoxRenderData<T> : ControlRenderData<T> where T : PasswordBox {
        private readonly T passwordBox;
        private readonly TextEditor editor;

        public PasswordBoxRenderData(T passwordBox, Application application) : base(passwordBox, application) {
            this.passwordBox = passwordBox;
            this.editor = passwordBox.editor;

            this.Styler.UpdateForeground(FontUtility.GetForeground(passwordBox));
            this.Styler.UpdateFontStyle(FontUtility.GetFontStyle(passwordBox));
            this.Styler.UpdateFontSize(FontUtility.GetFontSize(passwordBox));
        }

        protected override Size OnMeasure(Size availableSize, GUIStyle style) {
            var containerSize = style.CalcSize(new GUIContent(editor.text));
            // The editor keeps the style from the latest measure pass.
            editor.style = style;
            return containerSize;
        }

        protected override bool OnRender(Rect rect, GUIStyle style) {
            base.OnRender(rect, style);

            // Keeps the caret in view before anything is drawn.
            editor.UpdateScrollOffsetIfNeeded(Event.current);

            // Drawing happens only on Repaint, so layout and input events paint nothing.
            if (Event.current.type == EventType.Repaint) {
                using (new GUI.ClipScope(rect)) {
                    if (this.passwordBox.IsKeyboardFocused) {
                        editor.DrawCursor(editor.text);
                    }
                    else {
                        style.Draw(editor.position, new GUIContent() { text = editor.text }, editor.controlID);
                    }
                }
            }

            return true;
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);

            if (e.Property == Control.ForegroundProperty) {
                this.Styler.UpdateForeground((Brush)e.NewValue);
            }
        }
    }
}
