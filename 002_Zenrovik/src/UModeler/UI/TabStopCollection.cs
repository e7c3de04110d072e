/*
 * Keyboard tab order for the controls under one owner, kept sorted by TabIndex through the
 * comparison passed to the base collection. Next and Prev scan forward or backward from a control
 * and give focus to the first candidate that can take it. A control that owns its own keyboard
 * container hands the move to that container.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    internal sealed class TabStopCollection : SortedCollection<Control>
    {
        public TabStopCollection(Control owner)
            : base(Comparison)
        {
            this.Owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        /// <summary>
        /// The scan starts just after the given control, and a control not in the list (index -1)
        /// starts it at the first item. Example: with TabIndex 0, 1 and 2 and the current control
        /// at 1, only the control at index 2 is tried. Returns false when no later control takes
        /// focus.
        /// </summary>
        public bool Next(Control control)
        {
            if (this.Count > 0)
            {
                for (var i = this.IndexOf(control) + 1; i < this.Count; i++)
                {
                    var candidate = this[i];
                    var keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(candidate);
                    // A container owned by this very control gets the first chance to place focus
                    // inside itself; if it declines, the control itself may still take focus
                    // below.
                    if (keyboardContainer != null && keyboardContainer.Owner == candidate && candidate.IsVisible && candidate.IsEnabled && keyboardContainer.NextTabStop(null))
                    {
                        return true;
                    }
                    else if (candidate.IsFocusable && candidate.IsEnabled)
                    {
                        candidate.Focus();
                        return true;
                    }
                }
            }
            return false;
        }

        public bool Prev(Control control)
        {
            if (this.Count > 0)
            {
                var index = this.IndexOf(control);
                // A negative index means the control is absent, so the scan starts from the last
                // item.
                for (var i = index < 0 ? this.Count - 1 : index - 1; i >= 0; i--)
                {
                    var candidate = this[i];
                    var keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(candidate);
                    if (keyboardContainer != null && keyboardContainer.Owner == candidate && candidate.IsVisible && candidate.IsEnabled && keyboardContainer.PrevTabStop(null))
                    {
                        return true;
                    }
                    else if (candidate.IsFocusable && candidate.IsEnabled)
                    {
                        candidate.Focus();
                        return true;
                    }
                }
            }
            return false;
        }

        public Control Owner { get; }

        private static int Comparison(Control x, Control y)
        {
            var tabIndex1 = x.TabIndex;
            var tabIndex2 = y.TabIndex;
            return tabIndex1.CompareTo(tabIndex2);
        }
    }
}
