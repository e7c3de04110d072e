/*
 * Stand-in for Unity's TextEditor: the text, cursor and selection of an IMGUI text field, with
 * the editing and moving operations that a text box calls. Positions map to character indices by
 * the plain measure of GUIStyle (a fixed width per character, a fixed line height). DrawCursor
 * records the text with a '|' at the cursor.
 */
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextEditor
    {
        private string content = string.Empty;
        private DblClickSnapping doubleClickSnapping = DblClickSnapping.WORDS;
        private bool dragSelectsWholeWords;

        public enum DblClickSnapping : byte
        {
            WORDS,
            PARAGRAPHS,
        }

        public string text
        {
            get => this.content;
            set
            {
                this.content = value ?? string.Empty;
                this.cursorIndex = Math.Min(this.cursorIndex, this.content.Length);
                this.selectIndex = Math.Min(this.selectIndex, this.content.Length);
            }
        }

        public Rect position { get; set; }

        public GUIStyle style { get; set; } = GUIStyle.none;

        public bool multiline { get; set; }

        public bool isPasswordField { get; set; }

        public int controlID { get; set; }

        public Vector2 scrollOffset { get; set; }

        public int cursorIndex { get; set; }

        public int selectIndex { get; set; }

        public bool hasSelection => this.cursorIndex != this.selectIndex;

        public string SelectedText => this.content.Substring(Math.Min(this.cursorIndex, this.selectIndex), Math.Abs(this.cursorIndex - this.selectIndex));

        public void OnFocus()
        {
            if (this.multiline)
            {
                this.cursorIndex = this.selectIndex = 0;
            }
            else
            {
                this.SelectAll();
            }
        }

        public void OnLostFocus()
        {
            this.scrollOffset = Vector2.zero;
        }

        public void SelectAll()
        {
            this.selectIndex = 0;
            this.cursorIndex = this.content.Length;
        }

        public void MoveLeft()
        {
            this.cursorIndex = this.selectIndex = this.hasSelection ? Math.Min(this.cursorIndex, this.selectIndex) : Math.Max(this.cursorIndex - 1, 0);
        }

        public void MoveRight()
        {
            this.cursorIndex = this.selectIndex = this.hasSelection ? Math.Max(this.cursorIndex, this.selectIndex) : Math.Min(this.cursorIndex + 1, this.content.Length);
        }

        public void SelectLeft()
        {
            this.cursorIndex = Math.Max(this.cursorIndex - 1, 0);
        }

        public void SelectRight()
        {
            this.cursorIndex = Math.Min(this.cursorIndex + 1, this.content.Length);
        }

        public void MoveTextStart()
        {
            this.cursorIndex = this.selectIndex = 0;
        }

        public void MoveTextEnd()
        {
            this.cursorIndex = this.selectIndex = this.content.Length;
        }

        public void SelectTextStart()
        {
            this.cursorIndex = 0;
        }

        public void SelectTextEnd()
        {
            this.cursorIndex = this.content.Length;
        }

        public void MoveToEndOfPreviousWord()
        {
            this.cursorIndex = this.selectIndex = this.PreviousWordStart(this.cursorIndex);
        }

        public void MoveToStartOfNextWord()
        {
            this.cursorIndex = this.selectIndex = this.NextWordStart(this.cursorIndex);
        }

        public void SelectToEndOfPreviousWord()
        {
            this.cursorIndex = this.PreviousWordStart(this.cursorIndex);
        }

        public void SelectToStartOfNextWord()
        {
            this.cursorIndex = this.NextWordStart(this.cursorIndex);
        }

        public void SelectCurrentWord()
        {
            var start = this.cursorIndex;
            var end = this.cursorIndex;
            while (start > 0 && !char.IsWhiteSpace(this.content[start - 1]))
            {
                start--;
            }

            while (end < this.content.Length && !char.IsWhiteSpace(this.content[end]))
            {
                end++;
            }

            this.selectIndex = start;
            this.cursorIndex = end;
        }

        public void SelectCurrentParagraph()
        {
            var start = this.content.LastIndexOf('\n', Math.Max(this.cursorIndex - 1, 0)) + 1;
            var end = this.content.IndexOf('\n', this.cursorIndex);
            this.selectIndex = this.cursorIndex > 0 ? start : 0;
            this.cursorIndex = end < 0 ? this.content.Length : end;
        }

        public void DblClickSnap(DblClickSnapping snapping)
        {
            this.doubleClickSnapping = snapping;
        }

        public void MouseDragSelectsWholeWords(bool on)
        {
            this.dragSelectsWholeWords = on;
        }

        public void MoveCursorToPosition(Vector2 cursorPosition)
        {
            this.cursorIndex = this.GetIndex(cursorPosition);
            if (Event.current == null || !Event.current.shift)
            {
                this.selectIndex = this.cursorIndex;
            }
        }

        public void SelectToPosition(Vector2 cursorPosition)
        {
            var index = this.GetIndex(cursorPosition);
            if (this.dragSelectsWholeWords)
            {
                index = this.doubleClickSnapping == DblClickSnapping.WORDS
                    ? (index < this.selectIndex ? this.PreviousWordStart(index) : this.NextWordStart(index))
                    : (index < this.selectIndex ? this.content.LastIndexOf('\n', Math.Max(index - 1, 0)) + 1 : this.LineEnd(index));
            }

            this.cursorIndex = index;
        }

        public bool Delete()
        {
            if (this.hasSelection)
            {
                this.ReplaceSelection(string.Empty);
                return true;
            }

            if (this.cursorIndex < this.content.Length)
            {
                this.content = this.content.Remove(this.cursorIndex, 1);
                this.selectIndex = this.cursorIndex;
                return true;
            }

            return false;
        }

        public bool Backspace()
        {
            if (this.hasSelection)
            {
                this.ReplaceSelection(string.Empty);
                return true;
            }

            if (this.cursorIndex > 0)
            {
                this.content = this.content.Remove(this.cursorIndex - 1, 1);
                this.cursorIndex = this.selectIndex = this.cursorIndex - 1;
                return true;
            }

            return false;
        }

        public void Copy()
        {
            if (this.hasSelection && !this.isPasswordField)
            {
                GUIUtility.systemCopyBuffer = this.SelectedText;
            }
        }

        public bool Cut()
        {
            if (this.isPasswordField || !this.hasSelection)
            {
                return false;
            }

            this.Copy();
            this.ReplaceSelection(string.Empty);
            return true;
        }

        public bool Paste()
        {
            var pasted = GUIUtility.systemCopyBuffer ?? string.Empty;
            if (!this.multiline)
            {
                // Line breaks are dropped here, where Unity's single-line paste turns each one
                // into a space. A copy buffer of only line breaks therefore pastes nothing and
                // returns false.
                pasted = pasted.Replace("\r", string.Empty).Replace("\n", string.Empty);
            }

            if (pasted.Length == 0)
            {
                return false;
            }

            this.ReplaceSelection(pasted);
            return true;
        }

        public void ReplaceSelection(string replace)
        {
            var start = Math.Min(this.cursorIndex, this.selectIndex);
            this.content = this.content.Remove(start, Math.Abs(this.cursorIndex - this.selectIndex)).Insert(start, replace ?? string.Empty);
            this.cursorIndex = this.selectIndex = start + (replace ?? string.Empty).Length;
        }

        public void Insert(char c)
        {
            this.ReplaceSelection(c.ToString());
        }

        /// <summary>
        /// Scrolls a single-line field sideways so that the cursor stays inside the position.
        /// </summary>
        public void UpdateScrollOffsetIfNeeded(Event evt)
        {
            // Multiline editors never scroll here, where Unity also scrolls them vertically. With
            // fontSize 0 and no padding the character width is 6, so a cursor at 15 in a field 60
            // wide has x 90, which is past 60, and offset.x becomes 30.
            if (evt == null || evt.type == EventType.Repaint || evt.type == EventType.Layout || this.multiline)
            {
                return;
            }

            var x = this.style.padding.left + this.cursorIndex * this.style.characterWidth;
            var visible = this.position.width - this.style.padding.right;
            var offset = this.scrollOffset;
            if (x - offset.x > visible)
            {
                offset.x = x - visible;
            }
            else if (x - offset.x < this.style.padding.left)
            {
                offset.x = x - this.style.padding.left;
            }

            this.scrollOffset = offset;
        }

        public void DrawCursor(string newText)
        {
            // newText is ignored, where Unity draws the text it is given. The shown text is the
            // content, masked with '*' for password fields.
            var shown = this.isPasswordField ? new string('*', this.content.Length) : this.content;
            GUIDrawRecorder.Add("TextEditor", this.position, shown.Insert(Math.Min(this.cursorIndex, shown.Length), "|"), this.style);
        }

        private int GetIndex(Vector2 point)
        {
            // Columns use the plain character width and Math.Round, which rounds halves to even.
            // With character width 6 and no padding or scroll, a point 20 past the left edge gives
            // column 3, and one 15 past gives 2.5, rounded to 2.
            var column = (int)Math.Round((point.x - this.position.x - this.style.padding.left + this.scrollOffset.x) / this.style.characterWidth);
            var lineStart = 0;
            if (this.multiline)
            {
                var line = (int)Math.Floor((point.y - this.position.y - this.style.padding.top + this.scrollOffset.y) / this.style.lineHeight);
                for (var i = 0; i < line; i++)
                {
                    var next = this.content.IndexOf('\n', lineStart);
                    if (next < 0)
                    {
                        break;
                    }

                    lineStart = next + 1;
                }
            }

            return Math.Clamp(lineStart + Math.Max(column, 0), lineStart, this.LineEnd(lineStart));
        }

        private int LineEnd(int index)
        {
            var end = this.content.IndexOf('\n', index);
            return end < 0 ? this.content.Length : end;
        }

        /// <summary>
        /// Words here are runs of anything but whitespace, so punctuation stays in the word, where
        /// Unity also splits words at punctuation.
        /// </summary>
        private int PreviousWordStart(int index)
        {
            while (index > 0 && char.IsWhiteSpace(this.content[index - 1]))
            {
                index--;
            }

            while (index > 0 && !char.IsWhiteSpace(this.content[index - 1]))
            {
                index--;
            }

            return index;
        }

        private int NextWordStart(int index)
        {
            while (index < this.content.Length && !char.IsWhiteSpace(this.content[index]))
            {
                index++;
            }

            while (index < this.content.Length && char.IsWhiteSpace(this.content[index]))
            {
                index++;
            }

            return index;
        }
    }
}
