/*
 * Tracks one selected entry of an items control through two linked properties, the selected item
 * and its index, and keeps them in step. Writing either property runs its changed callback, which
 * writes the other property through SetFinalValue while isUpdating is set, so the callbacks do not
 * call each other back, and then raises SelectionChanged. The container overrides clear the index
 * when the selected item's container is released and restore it when one is initialized again.
 * SelectPrev, SelectNext, SelectFirst and SelectLast move the selection by asking the target
 * container to select itself.
 */
using System;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Controls
{
    public class Selector : ItemsControl
    {
        public static readonly UIElementProperty SelectedItemProperty = UIElementProperty.Register<Selector, object>(
            "SelectedItem",
            new FrameworkElementPropertySettings<Selector, object>(FrameworkElementPropertyFlags.Render)
            {
                ChangedCallback = SelectedItemPropertyChangedCallback,
                ValidateCallback = SelectedItemPropertyValidateCallback
            });

        /// <summary>
        /// Defaults to -1, meaning no selection; the validate callback below accepts only -1
        /// through Items.Count - 1.
        /// </summary>
        public static readonly UIElementProperty SelectedIndexProperty = UIElementProperty.Register<Selector, int>(
            "SelectedIndex",
            new UIElementPropertySettings<Selector, int>
            {
                ChangedCallback = SelectedIndexPropertyChangedCallback,
                ValidateCallback = SelectedIndexPropertyValidateCallback,
                DefaultValue = -1
            });

        public static readonly UIElementProperty IsContainerMovableProperty = UIElementProperty.Register<Selector, bool>("IsContainerMovable");

        public static readonly UIElementEvent SelectionChangedEvent = UIElementEvent.Register(typeof(Selector), nameof(SelectionChanged));

        /// <summary>
        /// True while one selection property is being written from the other; both changed
        /// callbacks return early while it is set.
        /// </summary>
        private bool isUpdating;


        public void SelectPrev()
        {
            if (SelectedIndex > 0)
            {
                (GetContainerByIndex(SelectedIndex - 1) as SelectorItem)?.Select();
            }
        }

        /// <summary>
        /// With nothing selected the index is -1, so -1 + 1 = 0 and the first container is selected
        /// whenever Items is not empty.
        /// </summary>
        public void SelectNext()
        {
            if (SelectedIndex + 1 < Items.Count)
            {
                (GetContainerByIndex(SelectedIndex + 1) as SelectorItem)?.Select();
            }
        }

        /// <summary>
        /// Acts whenever Items is not empty and the current index is not zero, so a selection
        /// already on the first entry is left alone.
        /// </summary>
        public void SelectFirst()
        {
            if (SelectedIndex != 0 && Items.Count > 0)
            {
                (GetContainerByIndex(0) as SelectorItem)?.Select();
            }
        }

        public void SelectLast()
        {
            if (SelectedIndex + 1 < Items.Count)
            {
                (GetContainerByIndex(Items.Count - 1) as SelectorItem)?.Select();
            }
        }

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        public int SelectedIndex
        {
            get
            {
                return (int)GetValue(SelectedIndexProperty);
            }
            set
            {
                SetValue(SelectedIndexProperty, value);
            }
        }

        public bool IsContainerMovable
        {
            get
            {
                return (bool)GetValue(IsContainerMovableProperty);
            }
            set
            {
                SetValue(IsContainerMovableProperty, value);
            }
        }

        /// <summary>
        /// These use the same bounds checks as SelectPrev and SelectNext.
        /// </summary>
        public bool CanSelectPrev => SelectedIndex > 0;

        public bool CanSelectNext => SelectedIndex + 1 < Items.Count;

        public event UIElementEventHandler SelectionChanged
        {
            add
            {
                AddHandler(SelectionChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectionChangedEvent, value);
            }
        }

        /// <summary>
        /// Writes the item; its changed callback then works out the index through SetItem and
        /// raises SelectionChanged.
        /// </summary>
        internal void SelectItem(object item)
        {
            SetFinalValue(SelectedItemProperty, item);
        }

        internal void SelectIndex(int index)
        {
            SelectItem(Items[index]);
        }

        protected virtual void OnSelectionChanged(UIElementEventArgs e)
        {
            InvokeEvent(SelectionChangedEvent, e);
        }

        protected override void OnReleaseContainer(FrameworkElement container, object item)
        {
            // The item stays selected, but its index is cleared to -1 while its container is gone.
            if (Equals(SelectedItem, item))
            {
                isUpdating = true;
                SetFinalValue(SelectedIndexProperty, -1);
                isUpdating = false;
                OnSelectionChanged(UIElementEventArgs.Empty);
            }

            base.OnReleaseContainer(container, item);
        }

        protected override void OnInitializeContainer(FrameworkElement container, object item)
        {
            // Runs after the base initialization, the reverse of the order used on release, and
            // recomputes the index from the item's current position in Items.
            base.OnInitializeContainer(container, item);
            if (Equals(SelectedItem, item))
            {
                isUpdating = true;
                SetFinalValue(SelectedIndexProperty, Items.IndexOf(item));
                isUpdating = false;
                OnSelectionChanged(UIElementEventArgs.Empty);
            }
        }

        private void SelectPrevAction_Invoke(object arg)
        {
            SelectPrev();
        }

        private bool SelectPrevAction_CanInvoke(object arg)
        {
            return CanSelectPrev;
        }

        private void SelectNextAction_Invoke(object arg)
        {
            SelectNext();
        }

        private bool SelectNextAction_CanInvoke(object arg)
        {
            return CanSelectNext;
        }

        private void SetItem(object value)
        {
            isUpdating = true;
            // A null item maps to -1, and an item that is not in Items also gets -1 from IndexOf.
            SetFinalValue(SelectedIndexProperty, value == null ? -1 : Items.IndexOf(value));
            isUpdating = false;
            OnSelectionChanged(UIElementEventArgs.Empty);
        }

        private void SetIndex(int value)
        {
            isUpdating = true;
            // An index of -1 clears the item to null; any other index takes the item at that
            // position.
            SetFinalValue(SelectedItemProperty, value == -1 ? null : Items[value]);
            isUpdating = false;
            OnSelectionChanged(UIElementEventArgs.Empty);
        }

        private static void SelectedItemPropertyChangedCallback(Selector selector, object oldValue, object newValue)
        {
            if (!selector.isUpdating)
            {
                selector.SetItem(newValue);
            }
        }

        private static void SelectedIndexPropertyChangedCallback(Selector selector, int oldValue, int newValue)
        {
            if (!selector.isUpdating)
            {
                selector.SetIndex(newValue);
            }
        }

        private static void SelectedItemPropertyValidateCallback(Selector selector, object value)
        {
        }

        private static void SelectedIndexPropertyValidateCallback(Selector selector, int value)
        {
            // Example: with three items, -1, 0, 1 and 2 pass, while 3 or -2 throws a
            // ValidationException.
            if (value < -1 || value >= selector.Items.Count)
            {
                throw new ValidationException($"Index '{value}' cannot be used because it is out of range of the count '{nameof(selector.Items)}.{nameof(selector.Items.Count)}'.");
            }
        }
    }
}
