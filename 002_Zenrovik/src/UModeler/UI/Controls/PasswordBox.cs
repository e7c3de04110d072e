/*
 * A masked password input control that keeps the real text in a SecureString property and lets a
 * Unity TextEditor handle the caret, selection and mouse hit testing. Between edits the editor
 * holds only display text: either the password itself or one PasswordChar per character. Each edit
 * swaps the real text into the editor, applies the change, writes the result back to Password
 * through UpdateText, publishes Selection, and then masks the text again through CommitText. The
 * isUpdating flag, shared by UpdateText and CommitText, stops the Password change callback from
 * masking the editor in the middle of that sequence. Typed characters are limited to ASCII
 * letters, digits and a fixed symbol set, and the constructor registers key bindings for the
 * current operating system.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using UnityEngine;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using RangeInt = Zenrovik.UModeler.UI.Data.RangeInt;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.Controls
{
    public class PasswordBox : Control
    {
        //------------------------------------------------------
        //
        // Private Fields
        //
        //------------------------------------------------------

        private static readonly char[] specialCharacters = new char[]
        {
            '^', '$', '*', '.', '[', ']', '{', '}', '(', ')', '?', '-', '"', '!', '@', '#', '%', '&', '/', '\\', ',', '>', '<', '\'', ':', ';', '|', '_', '~', '`', '+', '='
        };

        /// <summary>
        /// IME composition mode that was in effect before this control took focus; OnLostFocus puts
        /// it back.
        /// </summary>
        private IMECompositionMode compositionModeBackup;

        /// <summary>
        /// True only while UpdateText writes Password. This makes the change callback's CommitText
        /// do nothing, so the editor keeps the raw text until the caller commits on purpose.
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// Shared by every edit, mouse and layout method. Its text is the masked display string,
        /// except during an edit, when it briefly holds the plain password. Masked and plain
        /// strings have equal length, so cursorIndex and selectIndex refer to the same positions in
        /// either.
        /// </summary>
        internal readonly TextEditor editor = new TextEditor()
        {
            isPasswordField = true
        };

        //------------------------------------------------------
        //
        // Public Fields
        //
        //------------------------------------------------------

        public static readonly UIElementProperty PasswordProperty = UIElementProperty.Register<PasswordBox, SecureString>(
            "Password",
            new UIElementPropertySettings<PasswordBox, SecureString>()
            {
                DefaultValue = new SecureString(),
                ChangedCallback = PasswordPropertyChangedCallback,
                ValidateCallback = PasswordPropertyValidateCallback
            });

        /// <summary>
        /// Defaults to '*'. The validate callback accepts only characters for which char.IsSymbol
        /// or char.IsPunctuation is true, and each change masks the displayed text again.
        /// </summary>
        public static readonly UIElementProperty PasswordCharProperty = UIElementProperty.Register<PasswordBox, char>(
             "PasswordChar",
             new UIElementPropertySettings<PasswordBox, char>()
             {
                 DefaultValue = '*',
                 ChangedCallback = PasswordCharPropertyChangedCallback,
                 ValidateCallback = PasswordCharPropertyValidateCallback
             });

        /// <summary>
        /// Caret and selection span, published after keyboard edits and moves. It is registered
        /// without a default value or callbacks.
        /// </summary>
        public static readonly UIElementProperty SelectionProperty = UIElementProperty.Register<PasswordBox, RangeInt>("Selection");

        /// <summary>
        /// Flagged for rendering. Toggling it reruns CommitText, which switches the editor between
        /// plain text and mask characters.
        /// </summary>
        public static readonly UIElementProperty IsPasswordVisibleProperty = UIElementProperty.Register<PasswordBox, bool>(
            "IsPasswordVisible",
            new FrameworkElementPropertySettings<PasswordBox, bool>(FrameworkElementPropertyFlags.Render)
            {
                ChangedCallback = IsPasswordVisiblePropertyChangedCallback
            });

        /// <summary>
        /// Blocks typed input and the Delete, Backspace and Paste key bindings. The public Delete,
        /// Backspace and Paste methods check only IsEnabled.
        /// </summary>
        public static readonly UIElementProperty IsReadOnlyProperty = UIElementProperty.Register<PasswordBox, bool>("IsReadOnly", FrameworkElementPropertyFlags.Render);

        //------------------------------------------------------
        //
        // Constructors
        //
        //------------------------------------------------------

        static PasswordBox()
        {
            // Overrides the inherited defaults so a password box receives mouse hits, keyboard
            // focus and Tab navigation without extra setup.
            IsHitTestVisibleProperty.AddOverride(typeof(PasswordBox), new UIElementPropertySettings() { DefaultValue = true });
            IsFocusableProperty.AddOverride(typeof(PasswordBox), new UIElementPropertySettings() { DefaultValue = true });
            IsTabStopProperty.AddOverride(typeof(PasswordBox), new UIElementPropertySettings() { DefaultValue = true });
        }

        public PasswordBox()
        {
            // Puts the editor into its unfocused state until OnGotFocus runs.
            editor.OnLostFocus();
            // The arrow, Delete and Backspace bindings apply on every platform. At most one
            // platform set is added below; any other platform gets only the common set.
            InitializeCommonKeyBindings();
            if (Application.Current.Platform == OSPlatform.OSX)
            {
                InitializeOSXKeyBindings();
            }
            else if (Application.Current.Platform == OSPlatform.Windows)
            {
                InitializeWindowsKeyBindings();
            }
            else if (Application.Current.Platform == OSPlatform.Linux)
            {
                InitializeLinuxKeyBindings();
            }
        }

        /// <summary>
        /// Clamps the caret and the selection anchor to the current text length. For example, with
        /// text "abc" (length 3) and cursorIndex 5, cursorIndex becomes 3. This matters when
        /// Password was replaced from outside with a string shorter than the indices the editor
        /// still holds.
        /// </summary>
        private void UpdateValidate()
        {
            var length = editor.text.Length;
            if (length < editor.cursorIndex)
            {
                editor.cursorIndex = length;
            }
            if (length < editor.selectIndex)
            {
                editor.selectIndex = length;
            }
        }

        //------------------------------------------------------
        //
        // Public Properties
        //
        //------------------------------------------------------

        public static char[] SpecialCharacters => specialCharacters;

        /// <summary>
        /// Validation rejects null, and every change reruns CommitText to refresh the display.
        /// After each edit, UpdateText replaces the stored instance with a new read-only
        /// SecureString.
        /// </summary>
        public SecureString Password
        {
            get => (SecureString)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public char PasswordChar
        {
            get => (char)GetValue(PasswordCharProperty);
            set => SetValue(PasswordCharProperty, value);
        }

        /// <summary>
        /// Set by UpdateSelection from cursorIndex and selectIndex. Setting it from outside does
        /// not move the editor's caret, because the property has no change callback.
        /// </summary>
        public RangeInt Selection
        {
            get => (RangeInt)GetValue(SelectionProperty);
            set => SetValue(SelectionProperty, value);
        }

        public bool IsPasswordVisible
        {
            get => (bool)GetValue(IsPasswordVisibleProperty);
            set => SetValue(IsPasswordVisibleProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        //------------------------------------------------------
        //
        // Public Methods
        //
        //------------------------------------------------------

        public void MoveLeft(bool isSelection)
        {
            // Throws when the box is disabled. With isSelection, the editor extends the selection
            // one character left; otherwise it moves the caret. Selection is then republished. The
            // other move and selection methods below follow the same pattern.
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(MoveLeft)));
            }
            if (isSelection)
            {
                editor.SelectLeft();
            }
            else
            {
                editor.MoveLeft();
            }
            UpdateSelection();
        }

        public void MoveRight(bool isSelection)
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(MoveRight)));
            }
            if (isSelection)
            {
                editor.SelectRight();
            }
            else
            {
                editor.MoveRight();
            }
            UpdateSelection();
        }

        public void MoveToLast(bool isSelection)
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(MoveToLast)));
            }
            if (isSelection)
            {
                editor.SelectTextEnd();
            }
            else
            {
                editor.MoveTextEnd();
            }
            UpdateSelection();
        }

        public void MoveToFirst(bool isSelection)
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(MoveToFirst)));
            }
            if (isSelection)
            {
                editor.SelectTextStart();
            }
            else
            {
                editor.MoveTextStart();
            }
            UpdateSelection();
        }

        /// <summary>
        /// Collapses the selection onto the caret by moving the anchor, leaving cursorIndex where
        /// it was.
        /// </summary>
        public void ClearSelection()
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(ClearSelection)));
            }
            editor.selectIndex = editor.cursorIndex;
            UpdateSelection();
        }

        public void SelectAll()
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(SelectAll)));
            }
            editor.SelectAll();
            UpdateSelection();
        }

        /// <summary>
        /// UpdateValidate runs before the indices are saved, so a stale caret past the end is
        /// clamped first. The plain password then replaces the display text, the saved indices are
        /// restored, and the editor deletes. UpdateText stores the result and CommitText masks it
        /// again.
        /// </summary>
        public void Delete()
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(Delete)));
            }
            UpdateValidate();
            var selectIndex = editor.selectIndex;
            var cursorIndex = editor.cursorIndex;
            // The indices are captured before the swap and restored after it, so the edit applies
            // at the positions the user saw even if assigning text moves them.
            editor.text = SecureStringToString(Password);
            editor.cursorIndex = cursorIndex;
            editor.selectIndex = selectIndex;
            editor.Delete();
            UpdateText();
            UpdateSelection();
            CommitText();
        }

        /// <summary>
        /// Same sequence as Delete, but on the character before the caret. For plain text "abcd"
        /// with the caret at 2 and no selection, the stored password becomes "acd" and the display
        /// becomes "***" with '*'.
        /// </summary>
        public void Backspace()
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(Backspace)));
            }
            UpdateValidate();
            var selectIndex = editor.selectIndex;
            var cursorIndex = editor.cursorIndex;
            editor.text = SecureStringToString(Password);
            editor.cursorIndex = cursorIndex;
            editor.selectIndex = selectIndex;
            editor.Backspace();
            UpdateText();
            UpdateSelection();
            CommitText();
        }

        /// <summary>
        /// Follows Delete's sequence without the initial UpdateValidate. The editor's Paste inserts
        /// clipboard text at the restored caret.
        /// </summary>
        public void Paste()
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException(string.Format("Property '{0}' != '{1}', so Method '{2}' cannot be executed.", nameof(IsEnabled), true, nameof(Paste)));
            }
            var selectIndex = editor.selectIndex;
            var cursorIndex = editor.cursorIndex;
            editor.text = SecureStringToString(Password);
            editor.cursorIndex = cursorIndex;
            editor.selectIndex = selectIndex;
            editor.Paste();
            UpdateText();
            UpdateSelection();
            CommitText();
        }

        //------------------------------------------------------
        //
        // Private Methods
        //
        //------------------------------------------------------

        private static bool Verify(char c)
        {
            // Checks ASCII lowercase, uppercase and digits first. For example, 'q', 'Q' and '7'
            // pass here, while a space or 'é' falls through to the symbol table and is rejected.
            if (c >= 'a' && c <= 'z')
            {
                return true;
            }
            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }
            if (c >= '0' && c <= '9')
            {
                return true;
            }
            // Membership test against the fixed symbol array. SpecialCharacters returns this same
            // array, so a caller that changes its elements changes what Verify accepts.
            return specialCharacters.Contains(c);
        }

        //------------------------------------------------------
        //
        // Protected Methods
        //
        //------------------------------------------------------

        protected override void OnPreviewMouseDown(MouseEventArgs e)
        {
            // A left press that no earlier handler took does three things: it focuses the box,
            // captures the mouse for the drag that follows, and places the caret at the
            // control-local click point.
            base.OnPreviewMouseDown(e);
            if (!e.Handled && e.IsPressed(MouseButtons.Left))
            {
                this.TryFocus();
                this.TryCaptureMouse();
                editor.MoveCursorToPosition(e.GetPoint(this));
                e.Handled = true;
            }
            // Runs whether or not the press was handled, keeping the editor's indices within the
            // text.
            UpdateValidate();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!e.Handled && e.IsPressed(MouseButtons.Left))
            {
                // Dragging with the left button held extends the selection from the point set on
                // press to the pointer.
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
                // Ends the whole-word drag mode that a double or triple click turns on.
                editor.MouseDragSelectsWholeWords(false);
            }
            // Capture is released on every mouse-up, not only when the left button is released.
            this.TryReleaseMouseCapture();
            UpdateValidate();
        }

        protected override void OnPreviewMouseDoubleClick(MouseEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);
            if (!e.Handled)
            {
                // Two clicks select the word under the pointer and make later drags snap to words.
                // Three clicks select the paragraph and snap to paragraphs. Any other count only
                // moves the caret.
                editor.MoveCursorToPosition(e.GetPoint(this));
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
            if (!e.Handled)
            {
                // Every other key is marked handled here. Tab, Return and KeypadEnter stay
                // unhandled so other handlers can still act on them.
                if (e.KeyCode != KeyCode.Tab && e.KeyCode != KeyCode.Return && e.KeyCode != KeyCode.KeypadEnter)
                {
                    e.Handled = true;
                }
            }
        }

        protected override void OnPreviewTextInput(TextInputEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // If the box is read-only or Verify rejects the character, the event is left
            // unhandled.
            if (!IsReadOnly && Verify(e.Character))
            {
                var text = e.Character;
                // Swaps in the plain password, then clamps the caret and anchor to it before the
                // editor inserts the character.
                editor.text = SecureStringToString(Password);
                UpdateValidate();
                editor.Insert(text);
                // For example, plain "ab" with the caret at 2 and input 'c' stores "abc",
                // publishes Selection, and shows "***" with the default PasswordChar.
                UpdateText();
                UpdateSelection();
                CommitText();
                e.Handled = true;
            }
        }

        protected override void OnGotFocus(UIElementEventArgs e)
        {
            base.OnGotFocus(e);
            // The current mode is read from Unity's input before IME composition is switched off
            // for as long as the box has focus.
            compositionModeBackup = UnityEngine.Input.imeCompositionMode;
            RenderContext.IMECompositionMode = IMECompositionMode.Off;
            editor.OnFocus();
        }

        protected override void OnLostFocus(UIElementEventArgs e)
        {
            base.OnLostFocus(e);
            editor.OnLostFocus();
            // Restores the mode saved in OnGotFocus.
            RenderContext.IMECompositionMode = compositionModeBackup;
        }

        protected override Size OnArrange(Size availableSize)
        {
            var size = base.OnArrange(availableSize);
            // The editor's rectangle is the arranged size placed at the origin, which matches the
            // control-local points the mouse handlers pass through e.GetPoint(this).
            editor.position = new Rect(0.0f, 0.0f, size.Width, size.Height);
            return size;
        }

        private static void PasswordPropertyChangedCallback(PasswordBox passwordBox, SecureString oldValue, SecureString newValue)
        {
            // Keeps the display in step with a new password. While UpdateText is writing,
            // isUpdating turns this into a no-op.
            passwordBox.CommitText();
        }

        private static void PasswordPropertyValidateCallback(PasswordBox passwordBox, SecureString value)
        {
            if (value == null)
            {
                // Null is refused, so SecureStringToString is handed an instance whenever it reads
                // Password.
                throw new ArgumentNullException(string.Format("Property '{0}' cannot be null.", PasswordProperty));
            }
        }

        private static void PasswordCharPropertyChangedCallback(PasswordBox passwordBox, char oldValue, char newValue)
        {
            passwordBox.CommitText();
        }

        private static void PasswordCharPropertyValidateCallback(PasswordBox passwordBox, char value)
        {
            // '*' and '#' are punctuation and '+' is a symbol, so all three pass. Letters, digits
            // and spaces throw.
            if (!char.IsSymbol(value) && !char.IsPunctuation(value))
            {
                throw new ArgumentException(string.Format("Property '{0}' can only contain symbolic characters.", PasswordCharProperty));
            }
        }

        private static void IsPasswordVisiblePropertyChangedCallback(PasswordBox passwordBox, bool oldValue, bool newValue)
        {
            // Switching visibility rebuilds editor.text from Password, so plain text replaces the
            // mask or the other way round.
            passwordBox.CommitText();
        }

        private void CommitText()
        {
            // Skipped while UpdateText is writing Password; the edit methods call CommitText
            // themselves once Password and Selection are set.
            if (!isUpdating)
            {
                var password = SecureStringToString(Password);
                // When visible, the password is shown as is. Otherwise an empty string is padded
                // to the password length with PasswordChar, so "abc" with '*' becomes "***" and an
                // empty password shows nothing.
                var displayText = IsPasswordVisible ? password : string.Empty.PadRight(password.Length, PasswordChar);
                editor.text = displayText;
            }
        }

        private void UpdateText()
        {
            // Raised around the write so PasswordPropertyChangedCallback does not mask the editor
            // while it still holds the edited plain text.
            isUpdating = true;
            // Converts the editor's current plain text into a new read-only SecureString.
            SetFinalValue(PasswordProperty, StringToSecureString(editor.text));
            isUpdating = false;
            // Clamps the indices after the write in case they now point past the end of the stored
            // text.
            UpdateValidate();
        }

        private void UpdateSelection()
        {
            // The caret is passed as begin and the selection anchor as end, with no reordering
            // here; an empty selection gives equal values.
            var temp = RangeInt.FromBeginEnd(editor.cursorIndex, editor.selectIndex);
            SetFinalValue(SelectionProperty, temp);
        }

        private static string SecureStringToString(SecureString value)
        {
            // Starts at IntPtr.Zero so the finally block has a defined value if the conversion
            // throws before a buffer exists.
            var valuePtr = IntPtr.Zero;
            try
            {
                // Copies the secure contents into an unmanaged UTF-16 buffer, then into a managed
                // string that is returned to the caller.
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // Zeroes the unmanaged buffer before freeing it, so the returned managed string is
                // the only copy left from this call.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        private static SecureString StringToSecureString(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // Appends each character to a fresh SecureString and marks it read-only at the end. An
            // empty string gives an empty read-only instance.
            return value.Aggregate(new SecureString(), (ss, c) => { ss.AppendChar(c); return ss; }, ss => { ss.MakeReadOnly(); return ss; });
        }

        //------------------------------------------------------
        //
        // Platform-Specific Methods
        //
        //------------------------------------------------------

        private void InitializeWindowsKeyBindings()
        {
            // Windows set. Home and End move to the start or end of the text, and with Shift they
            // select to it. Ctrl+A selects all. Ctrl+V pastes only when the box is enabled and not
            // read-only.
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.Home,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveToFirst(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.Home,
                Modifier = EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToFirst(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.End,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveToLast(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.End,
                Modifier = EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToLast(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.A,
                Modifier = EventModifiers.Control,
                Action = new RelayAction((p) => SelectAll(), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.V,
                Modifier = EventModifiers.Control,
                Action = new RelayAction((p) => Paste(), (p) => !IsReadOnly && IsEnabled)
            });
        }

        private void InitializeOSXKeyBindings()
        {
            // macOS set. Command+Left and Command+Right, and also Control+A and Control+E, move to
            // the start and end, with Shift extending the selection. Command+A selects all and
            // Command+V pastes. Control+A here moves to the start rather than selecting all.
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.LeftArrow,
                Modifier = EventModifiers.Command | EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveToFirst(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.LeftArrow,
                Modifier = EventModifiers.Command | EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToFirst(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.RightArrow,
                Modifier = EventModifiers.Command | EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveToLast(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.A,
                Modifier = EventModifiers.Control,
                Action = new RelayAction((p) => MoveToFirst(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.A,
                Modifier = EventModifiers.Control | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToFirst(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.RightArrow,
                Modifier = EventModifiers.Command | EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToLast(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.E,
                Modifier = EventModifiers.Control,
                Action = new RelayAction((p) => MoveToLast(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.E,
                Modifier = EventModifiers.Control | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToLast(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.A,
                Modifier = EventModifiers.Command,
                Action = new RelayAction((p) => SelectAll(), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.V,
                Modifier = EventModifiers.Command,
                Action = new RelayAction((p) => Paste(), (p) => !IsReadOnly && IsEnabled)
            });
        }

        /// <summary>
        /// Same bindings as the Windows set.
        /// </summary>
        private void InitializeLinuxKeyBindings()
        {
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.Home,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveToFirst(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.Home,
                Modifier = EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToFirst(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.End,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveToLast(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.End,
                Modifier = EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveToLast(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.A,
                Modifier = EventModifiers.Control,
                Action = new RelayAction((p) => SelectAll(), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.V,
                Modifier = EventModifiers.Control,
                Action = new RelayAction((p) => Paste(), (p) => !IsReadOnly && IsEnabled)
            });
        }

        /// <summary>
        /// Left and Right move by one character, and with Shift they extend the selection. Delete,
        /// Backspace and Shift+Backspace edit only when the box is enabled and not read-only,
        /// because the second lambda of each RelayAction gates it.
        /// </summary>
        private void InitializeCommonKeyBindings()
        {
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.LeftArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveLeft(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.RightArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => MoveRight(false), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.LeftArrow,
                Modifier = EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveLeft(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.RightArrow,
                Modifier = EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => MoveRight(true), (p) => IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.Delete,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => Delete(), (p) => !IsReadOnly && IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.Backspace,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction((p) => Backspace(), (p) => !IsReadOnly && IsEnabled)
            });
            PreviewInputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.Backspace,
                Modifier = EventModifiers.FunctionKey | EventModifiers.Shift,
                Action = new RelayAction((p) => Backspace(), (p) => !IsReadOnly && IsEnabled)
            });
        }
    }
}
