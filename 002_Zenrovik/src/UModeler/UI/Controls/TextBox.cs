/*
 * Editing is done by a Unity TextEditor held in the editor field, which owns the string and the
 * caret and anchor indices, and this control wraps it with bindable Text, Selection, Multiline and
 * IsReadOnly properties. Key presses reach the public editing methods through PreviewInputActions
 * registered in the constructor: a common set plus at most one platform set. Mouse, key and text
 * input overrides call the editor directly. After an edit, UpdateText copies the editor's string
 * into TextProperty and UpdateSelection copies cursorIndex and selectIndex into SelectionProperty.
 * Setting Text from outside only replaces editor.text, and UpdateValidate clamps both indices so a
 * shorter string cannot leave them past its end.
 */
using System;
using System.Runtime.InteropServices;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;
using RangeInt = Zenrovik.UModeler.UI.Data.RangeInt;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.Controls
{
    /// <summary>
    /// Each public editing method throws InvalidOperationException when the box is disabled, and
    /// also when it is read-only if the method changes text. Callers outside the key bindings must
    /// check IsEnabled and IsReadOnly first.
    /// </summary>
    public class TextBox : Control
    {
        /// <summary>
        /// Setting Text from code reaches the editor only through TextPropertyChangedCallback, and
        /// the editor's cursor and selection indices are left untouched by that path.
        /// </summary>
        public static readonly UIElementProperty TextProperty =
            UIElementProperty.RegisterString<TextBox>("Text", TextPropertyChangedCallback, FrameworkElementPropertyFlags.Render);

        /// <summary>
        /// Selection is written only by UpdateSelection from the editor's indices. Nothing in this
        /// class reads it back into the editor, so assigning Selection from outside does not move
        /// the caret or the highlight.
        /// </summary>
        public static readonly UIElementProperty SelectionProperty =
            UIElementProperty.Register<TextBox, RangeInt>("Selection");

        /// <summary>
        /// Within this class Multiline only changes text input: a '\n' character is inserted only
        /// when it is true.
        /// </summary>
        public static readonly UIElementProperty MultilineProperty =
            UIElementProperty.Register<TextBox, bool>("Multiline", FrameworkElementPropertyFlags.Layout);

        /// <summary>
        /// IsReadOnly blocks Delete, Backspace, Cut, Paste and typed characters. Copy, selection
        /// and caret moves still work on a read-only box.
        /// </summary>
        public static readonly UIElementProperty IsReadOnlyProperty =
            UIElementProperty.Register<TextBox, bool>("IsReadOnly", FrameworkElementPropertyFlags.Render);

        static TextBox()
        {
            // Text boxes override the base defaults so that, without any setting, they take hit
            // tests, can receive focus and take part in tab order.
            IsHitTestVisibleProperty.AddOverride(typeof(TextBox), new UIElementPropertySettings() { DefaultValue = true });
            IsFocusableProperty.AddOverride(typeof(TextBox), new UIElementPropertySettings() { DefaultValue = true });
            IsTabStopProperty.AddOverride(typeof(TextBox), new UIElementPropertySettings() { DefaultValue = true });
        }

        /// <summary>
        /// Holds the live text and the cursorIndex/selectIndex pair that every editing method works
        /// on; the Text and Selection properties are copies of this state.
        /// </summary>
        internal readonly TextEditor editor = new TextEditor();

        /// <summary>
        /// Holds the IME mode that was in force before this box got focus, so OnLostFocus can put
        /// it back. It is only meaningful between a focus gain and the next loss.
        /// </summary>
        private IMECompositionMode compositionMode;

        public TextBox()
        {
            // Starts the editor in its unfocused state, matching the control until OnGotFocus
            // calls editor.OnFocus.
            editor.OnLostFocus();

            // Common bindings are added first, then at most one platform set. On any platform
            // other than OSX, Windows or Linux only the common arrows, Delete and Backspace exist,
            // with no select-all, clipboard, line-end or word-jump keys.
            InitializeCommonKeyBindings();

            if (Application.Current.Platform == OSPlatform.OSX)
                InitializeOSXKeyBindings();
            else if (Application.Current.Platform == OSPlatform.Windows)
                InitializeWindowsKeyBindings();
            else if (Application.Current.Platform == OSPlatform.Linux)
                InitializeLinuxKeyBindings();
        }

        #region Key Bindings

        /// <summary>
        /// On macOS, line start and end use Command plus an arrow or the Emacs-style Control+A and
        /// Control+E. So Control+A moves the caret here while Command+A selects all, and word jumps
        /// use Alt.
        /// </summary>
        private void InitializeOSXKeyBindings()
        {
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Command | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToFirst(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Shift | EventModifiers.Command | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToFirst(isSelection: true), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.A, Modifier = EventModifiers.Control, Action = new RelayAction(p => MoveToFirst(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.A, Modifier = EventModifiers.Shift | EventModifiers.Control, Action = new RelayAction(p => MoveToFirst(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Command | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToLast(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Shift | EventModifiers.Command | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToLast(isSelection: true), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.E, Modifier = EventModifiers.Control, Action = new RelayAction(p => MoveToLast(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.E, Modifier = EventModifiers.Shift | EventModifiers.Control, Action = new RelayAction(p => MoveToLast(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Alt | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToPrevWord(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Shift | EventModifiers.Alt | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToPrevWord(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Alt | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToNextWord(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Shift | EventModifiers.Alt | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToNextWord(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.A, Modifier = EventModifiers.Command, Action = new RelayAction(p => SelectAll(), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.C, Modifier = EventModifiers.Command, Action = new RelayAction(p => Copy(), p => IsEnabled) });
            // Cut and Paste need the box to be writable as well as enabled, which matches the
            // exceptions those methods throw. Copy needs only IsEnabled.
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.X, Modifier = EventModifiers.Command, Action = new RelayAction(p => Cut(), p => !IsReadOnly && IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.V, Modifier = EventModifiers.Command, Action = new RelayAction(p => Paste(), p => !IsReadOnly && IsEnabled) });
        }

        /// <summary>
        /// Home and End go to the text ends, and Control drives word jumps and the clipboard keys.
        /// </summary>
        private void InitializeWindowsKeyBindings()
        {
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.Home, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToFirst(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.Home, Modifier = EventModifiers.Shift | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToFirst(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.End, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToLast(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.End, Modifier = EventModifiers.Shift | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToLast(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToPrevWord(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Shift | EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToPrevWord(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToNextWord(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Shift | EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToNextWord(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.A, Modifier = EventModifiers.Control, Action = new RelayAction(p => SelectAll(), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.C, Modifier = EventModifiers.Control, Action = new RelayAction(p => Copy(), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.X, Modifier = EventModifiers.Control, Action = new RelayAction(p => Cut(), p => !IsReadOnly && IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.V, Modifier = EventModifiers.Control, Action = new RelayAction(p => Paste(), p => !IsReadOnly && IsEnabled) });
        }

        /// <summary>
        /// Matches InitializeWindowsKeyBindings entry for entry.
        /// </summary>
        private void InitializeLinuxKeyBindings()
        {
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.Home, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToFirst(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.Home, Modifier = EventModifiers.Shift | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToFirst(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.End, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToLast(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.End, Modifier = EventModifiers.Shift | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToLast(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToPrevWord(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Shift | EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToPrevWord(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToNextWord(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Shift | EventModifiers.Control | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveToNextWord(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.A, Modifier = EventModifiers.Control, Action = new RelayAction(p => SelectAll(), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.C, Modifier = EventModifiers.Control, Action = new RelayAction(p => Copy(), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.X, Modifier = EventModifiers.Control, Action = new RelayAction(p => Cut(), p => !IsReadOnly && IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.V, Modifier = EventModifiers.Control, Action = new RelayAction(p => Paste(), p => !IsReadOnly && IsEnabled) });
        }

        private void InitializeCommonKeyBindings()
        {
            // Arrow bindings include FunctionKey in their modifier mask because Unity reports that
            // flag for arrow keys. Plain arrows call the non-selecting move and Shift+arrows call
            // the selecting one.
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => MoveLeft(isSelection: false), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => MoveRight(isSelection: false), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.LeftArrow, Modifier = EventModifiers.Shift | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveLeft(isSelection: true), p => IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.RightArrow, Modifier = EventModifiers.Shift | EventModifiers.FunctionKey, Action = new RelayAction(p => MoveRight(isSelection: true), p => IsEnabled) });

            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.Delete, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => Delete(), p => !IsReadOnly && IsEnabled) });

            // Backspace is bound both with and without Shift, so holding Shift still deletes;
            // Delete has no Shift entry.
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.Backspace, Modifier = EventModifiers.FunctionKey, Action = new RelayAction(p => Backspace(), p => !IsReadOnly && IsEnabled) });
            PreviewInputActions.Add(new KeyDownAction { KeyCode = KeyCode.Backspace, Modifier = EventModifiers.Shift | EventModifiers.FunctionKey, Action = new RelayAction(p => Backspace(), p => !IsReadOnly && IsEnabled) });
        }

        #endregion

        private static void TextPropertyChangedCallback(TextBox textBox, string oldValue, string newValue)
        {
            // Only the string is replaced, so cursorIndex and selectIndex may now exceed the new
            // length until UpdateValidate runs. For example, setting "hello" with the cursor at 5
            // to "hi" leaves the cursor at 5 against length 2.
            textBox.editor.text = newValue;
        }

        /// <summary>
        /// Each Move method takes the same three steps: throw unless enabled, call the selecting or
        /// plain editor variant, then publish the indices through UpdateSelection. Without that
        /// last call, Selection would keep the old range.
        /// </summary>
        public void MoveLeft(bool isSelection)
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(MoveLeft)}' cannot be executed.");

            if (isSelection)
                editor.SelectLeft();
            else
                editor.MoveLeft();

            UpdateSelection();
        }

        public void MoveRight(bool isSelection)
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(MoveRight)}' cannot be executed.");

            if (isSelection)
                editor.SelectRight();
            else
                editor.MoveRight();

            UpdateSelection();
        }

        public void MoveToLast(bool isSelection)
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(MoveToLast)}' cannot be executed.");

            if (isSelection)
                editor.SelectTextEnd();
            else
                editor.MoveTextEnd();

            UpdateSelection();
        }

        public void MoveToFirst(bool isSelection)
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(MoveToFirst)}' cannot be executed.");

            if (isSelection)
                editor.SelectTextStart();
            else
                editor.MoveTextStart();

            UpdateSelection();
        }

        public void MoveToPrevWord(bool isSelection)
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(MoveToPrevWord)}' cannot be executed.");

            if (isSelection)
                editor.SelectToEndOfPreviousWord();
            else
                editor.MoveToEndOfPreviousWord();

            UpdateSelection();
        }

        public void MoveToNextWord(bool isSelection)
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(MoveToNextWord)}' cannot be executed.");

            if (isSelection)
                editor.SelectToStartOfNextWord();
            else
                editor.MoveToStartOfNextWord();

            UpdateSelection();
        }

        public void ClearSelection()
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(ClearSelection)}' cannot be executed.");

            // Collapses the selection by moving the anchor onto the caret. With cursor 7 and
            // select 2 both become 7, so the published range has both ends at 7 and the caret does
            // not move.
            editor.selectIndex = editor.cursorIndex;

            UpdateSelection();
        }

        public void SelectAll()
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(SelectAll)}' cannot be executed.");

            editor.SelectAll();

            UpdateSelection();
        }

        /// <summary>
        /// Delete and Backspace clamp the indices before editing because the editor acts on
        /// cursorIndex and selectIndex, which may lie past the end after Text was set from outside.
        /// UpdateText then copies the edited string into Text and clamps again, and UpdateSelection
        /// publishes the final indices.
        /// </summary>
        public void Delete()
        {
            if (IsReadOnly)
                throw new InvalidOperationException($"Property '{nameof(IsReadOnly)}' == '{true}', so Method '{nameof(Delete)}' cannot be executed.");
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(Delete)}' cannot be executed.");

            // For example, if Text became "ab" while the cursor was at 5, the clamp moves the
            // cursor to 2 before the editor deletes anything.
            UpdateValidate();

            editor.Delete();

            UpdateText();
            UpdateSelection();
        }

        public void Backspace()
        {
            if (IsReadOnly)
                throw new InvalidOperationException($"Property '{nameof(IsReadOnly)}' == '{true}', so Method '{nameof(Backspace)}' cannot be executed.");
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(Backspace)}' cannot be executed.");

            // Same order as Delete: clamp, edit, copy the text back, then publish the selection.
            UpdateValidate();

            editor.Backspace();

            UpdateText();
            UpdateSelection();
        }

        /// <summary>
        /// Copy changes neither the text nor the indices, so it is allowed on read-only boxes and
        /// needs no update calls.
        /// </summary>
        public void Copy()
        {
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(Copy)}' cannot be executed.");

            editor.Copy();
        }

        public void Cut()
        {
            if (IsReadOnly)
                throw new InvalidOperationException($"Property '{nameof(IsReadOnly)}' == '{true}', so Method '{nameof(Cut)}' cannot be executed.");
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(Cut)}' cannot be executed.");

            // Unlike Delete and Backspace, Cut and Paste do not clamp before editing; the clamp
            // runs only inside UpdateText afterwards.
            editor.Cut();

            UpdateText();
            UpdateSelection();
        }

        public void Paste()
        {
            if (IsReadOnly)
                throw new InvalidOperationException($"Property '{nameof(IsReadOnly)}' == '{true}', so Method '{nameof(Paste)}' cannot be executed.");
            if (!IsEnabled)
                throw new InvalidOperationException($"Property '{nameof(IsEnabled)}' != '{true}', so Method '{nameof(Paste)}' cannot be executed.");

            editor.Paste();

            UpdateText();
            UpdateSelection();
        }

        public string Text
        {
            // Returns the property value, which UpdateText brings in step with editor.text after
            // each edit made through this control.
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public RangeInt Selection
        {
            get => (RangeInt)GetValue(SelectionProperty);
            set => SetValue(SelectionProperty, value);
        }

        public bool Multiline
        {
            get => (bool)GetValue(MultilineProperty);
            set => SetValue(MultilineProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        protected override void OnPreviewMouseDown(MouseEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            if (!e.Handled && e.IsPressed(MouseButtons.Left))
            {
                // A left press takes focus and mouse capture so that the drag which follows keeps
                // coming to this box.
                this.TryFocus();
                this.TryCaptureMouse();

                // The point is in this control's coordinates, which match the rectangle that
                // OnArrange gives the editor.
                editor.MoveCursorToPosition(e.GetPoint(this));
                e.Handled = true;
            }
            else if (!e.Handled && e.IsPressed(MouseButtons.Right))
            {
            }

            // The clamp runs after every mouse event, whether or not this handler acted on it.
            UpdateValidate();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (!e.Handled && e.IsPressed(MouseButtons.Left))
            {
                // While the left button stays down, each move extends the selection from the press
                // point to the pointer, snapped to words or paragraphs after a double or triple
                // click. This handler does not call UpdateSelection, so Selection keeps its last
                // value until a key or edit method publishes the indices.
                editor.SelectToPosition(e.GetPoint(this));

                e.Handled = true;
            }

            UpdateValidate();
        }

        protected override void OnPreviewMouseUp(MouseEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (!e.Handled && e.IsReleased(MouseButtons.Left))
            {
                // Turns word-wise dragging off again, so the next single-click drag selects by
                // character.
                editor.MouseDragSelectsWholeWords(false);
            }

            // Capture is released on any button release, not only the left one.
            this.TryReleaseMouseCapture();

            UpdateValidate();
        }

        protected override void OnPreviewMouseDoubleClick(MouseEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);

            if (!e.Handled)
            {
                editor.MoveCursorToPosition(e.GetPoint(this));

                // ClickCount picks the unit: 2 selects the word under the pointer and 3 the
                // paragraph, and both also set the snapping used by the drag that follows. Any
                // other count only moves the caret, yet the event is still marked handled.
                if (e.ClickCount == 2)
                {
                    editor.SelectCurrentWord();
                    editor.DblClickSnap(TextEditor.DblClickSnapping.WORDS);
                    editor.MouseDragSelectsWholeWords(true);
                }
                else if (e.ClickCount == 3)
                {
                    editor.SelectCurrentParagraph();
                    editor.MouseDragSelectsWholeWords(true);
                    editor.DblClickSnap(TextEditor.DblClickSnapping.PARAGRAPHS);
                }

                e.Handled = true;
            }

            UpdateValidate();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Every key except Tab, Return and KeypadEnter is marked handled here, whether or not
            // anything is done with it, so only those three are left for other handlers.
            if (!e.Handled && (e.KeyCode != KeyCode.Tab && e.KeyCode != KeyCode.Return && e.KeyCode != KeyCode.KeypadEnter))
            {
                // When an IME composition string is present and the event carries no character,
                // the current selection is replaced with nothing, and then Text and Selection are
                // refreshed.
                if (!IsReadOnly && e.Character == 0 && RenderContext.CompositionString.Length > 0)
                {
                    editor.ReplaceSelection(string.Empty);

                    UpdateText();
                    UpdateSelection();
                }

                e.Handled = true;
            }
        }

        protected override void OnPreviewTextInput(TextInputEventArgs e)
        {
            base.OnPreviewTextInput(e);

            char c = e.Character;
            bool isReadOnly = IsReadOnly;

            if (!e.Handled && !isReadOnly)
            {
                UpdateValidate();

                // The same IME step as in OnPreviewKeyDown, here applied to text input whose
                // character code is 0.
                if (e.Character == 0 && RenderContext.CompositionString.Length > 0)
                {
                    editor.ReplaceSelection(string.Empty);

                    UpdateText();
                    UpdateSelection();
                }

                // Characters that fall into the empty cases are dropped and the event stays
                // unhandled; only an actual insert sets Handled.
                switch (c)
                {
                    // Tab
                    case '\t':
                        break;

                    // Escape
                    case (char)27:
                        break;

                    case (char)25:
                        break;

                    // In a single-line box a newline is ignored. With Multiline true it falls
                    // through to default and is inserted.
                    case '\n' when !Multiline:
                      break;

                    default:
                      // Code 0 carries no character, as in the IME branch above, so nothing is
                      // inserted.
                      if (c == 0)
                        break;

                      // Inserts at the caret. UpdateText then copies the new string into Text and
                      // clamps the indices, and UpdateSelection publishes the moved caret.
                      editor.Insert(e.Character);

                      UpdateText();
                      UpdateSelection();

                      e.Handled = true;
                      break;
                }
            }
        }

        protected override void OnTextInput(TextInputEventArgs e)
        {
            base.OnTextInput(e);
        }

        protected override void OnGotFocus(UIElementEventArgs e)
        {
            base.OnGotFocus(e);

            // The previous IME mode is saved before it is forced on, so OnLostFocus can restore
            // exactly what was there. The editor is told about focus last.
            compositionMode = RenderContext.IMECompositionMode;
            RenderContext.IMECompositionMode = IMECompositionMode.On;

            editor.OnFocus();
        }

        protected override void OnLostFocus(UIElementEventArgs e)
        {
            base.OnLostFocus(e);

            // The editor leaves focus first, and then the saved IME mode is restored.
            editor.OnLostFocus();
            RenderContext.IMECompositionMode = compositionMode;
        }

        protected override Size OnArrange(Size availableSize)
        {
            Size size = base.OnArrange(availableSize);

            // The editor's rectangle starts at (0, 0) with the arranged size, so points from
            // e.GetPoint(this) in the mouse handlers fall in the same space the editor uses to
            // place the caret.
            editor.position = new Rect(0f, 0f, size.Width, size.Height);

            return size;
        }

        private void UpdateText()
        {
            // Pushes the editor's string into TextProperty, and the clamp that follows keeps both
            // indices within the new length.
            SetFinalValue(TextProperty, editor.text);

            UpdateValidate();
        }

        private void UpdateValidate()
        {
            // Only upper bounds are enforced: an index greater than the length becomes the length.
            // For example, length 3 with selectIndex 8 gives 3. An index equal to the length is
            // kept, because it sits just after the last character.
            int len = editor.text.Length;

            if (len < editor.cursorIndex) editor.cursorIndex = len;
            if (len < editor.selectIndex) editor.selectIndex = len;
        }

        private void UpdateSelection()
        {
            // Begin is always the caret and end the anchor, whichever is larger. For example,
            // caret 3 and anchor 7 after a leftward selection passes (3, 7), while a rightward
            // selection passes the larger value first.
            var range = RangeInt.FromBeginEnd(editor.cursorIndex, editor.selectIndex);
            SetFinalValue(SelectionProperty, range);
        }
    }
}
