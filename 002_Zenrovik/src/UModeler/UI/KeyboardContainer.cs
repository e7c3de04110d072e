/*
 * Tracks keyboard handling for one control: its default and cancel buttons, its tab stop order,
 * and child containers linked into a tree through SetParent. DoDefault and DoCancel click the
 * first enabled and visible button registered on this container. If none qualifies, they ask each
 * child in attach order and stop at the first that handles it, so the search is depth-first. Tab
 * navigation is forwarded to a TabStopCollection built for the owner control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.UI.Controls;

namespace Zenrovik.UModeler.UI
{
    internal sealed class KeyboardContainer : IDisposable
    {
        private readonly RenderContext renderContext;
        private readonly List<Button> defaultList = new List<Button>();
        private readonly List<Button> cancelList = new List<Button>();
        private readonly List<KeyboardContainer> childList = new List<KeyboardContainer>();

        public KeyboardContainer(Control owner)
        {
            Owner = owner ?? throw new System.ArgumentNullException(nameof(owner));
            TabStops = new TabStopCollection(owner);
            renderContext = owner.RenderContext;
        }

        public KeyboardContainer Parent
        {
            get;
            private set;
        }

        public Control Owner
        {
            get;
        }

        public TabStopCollection TabStops
        {
            get;
        }

        public bool DoDefault(Control control)
        {
            // Buttons are tried in registration order and disabled or hidden ones are skipped. For
            // example, with [A disabled, B enabled and visible], B is clicked.
            var defaultButton = defaultList.FirstOrDefault(item => item.IsEnabled && item.IsVisible);

            if (defaultButton != null)
            {
                defaultButton.ClickButton();
                return true;
            }

            // Children are consulted only when no button here qualifies, so a parent's default
            // button wins over any nested one.
            foreach (var item in childList)
            {
                if (item.DoDefault(control))
                {
                    return true;
                }
            }

            return false;
        }

        public bool DoCancel(Control control)
        {
            var cancelButton = cancelList.FirstOrDefault(item => item.IsEnabled && item.IsVisible);

            if (cancelButton != null)
            {
                cancelButton.ClickButton();
                return true;
            }

            foreach (var item in childList)
            {
                if (item.DoCancel(control))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The list allows duplicates. A button added twice needs two RemoveDefault calls, since
        /// List.Remove drops only the first match.
        /// </summary>
        public void AddDefault(Button button)
        {
            defaultList.Add(button);
        }

        public void RemoveDefault(Button button)
        {
            defaultList.Remove(button);
        }

        public void AddCancel(Button button)
        {
            cancelList.Add(button);
        }

        public void RemoveCancel(Button button)
        {
            cancelList.Remove(button);
        }

        public bool NextTabStop(Control control)
        {
            return TabStops.Next(control);
        }

        public bool PrevTabStop(Control control)
        {
            return TabStops.Prev(control);
        }

        public void AddTabStop(Control control)
        {
            TabStops.Add(control);
        }

        public void RemoveTabStop(Control control)
        {
            TabStops.Remove(control);
        }

        public void MoveTabStop(Control control)
        {
            TabStops.Move(control);
        }

        /// <summary>
        /// Moves this container from its old parent's child list to the new one, so it is never
        /// listed under two parents. Passing null detaches it.
        /// </summary>
        public void SetParent(KeyboardContainer parent)
        {
            if (Parent != null)
                Parent.childList.Remove(this);

            Parent = parent;

            if (Parent != null)
                Parent.childList.Add(this);
        }

        public void Dispose()
        {
        }
    }
}
