/*
 * Shows items as a keyboard-driven tree. Each item gets a TreeViewItem container, or one from
 * ContainerTemplate. Up and Down call SelectPrev and SelectNext, Left and Right collapse or expand
 * the selected container, and the templated ScrollViewer is then scrolled so the new selection
 * stays visible. Selection is synced both ways: a selection change pushes IsSelected onto every
 * container, and a container's Selected or Deselected event writes SelectedItem back when
 * ReadValue of that property yields DBNull. The isUpdating flag stops these two paths from feeding
 * each other, and a value callback turns any SelectedItem not in Items into null.
 */
using System;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    [TemplateItem(Template_ScrollViewer, typeof(ScrollViewer))]
    public class TreeView : Selector
    {
        public const string Template_ScrollViewer = "Template_ScrollViewer";

        /// <summary>
        /// Stays null until the items template is initialised, after release, or when the template
        /// has no such part; ScrollIntoView then returns false.
        /// </summary>
        private ScrollViewer scrollViewer;
        /// <summary>
        /// Set while this control is itself changing selection state, so the container handlers
        /// ignore the Selected/Deselected events those changes raise.
        /// </summary>
        private bool isUpdating = false;

        /// <summary>
        /// Makes tree views focusable by default, and replaces the SelectedItem settings for this
        /// type with ones that coerce through SelectedItemPropertyValueCallback.
        /// </summary>
        static TreeView()
        {
            IsFocusableProperty.AddOverride(typeof(TreeView), new UIElementPropertySettings()
            {
                DefaultValue = true,
            });

            SelectedItemProperty.AddOverride(typeof(TreeView), new FrameworkElementPropertySettings<TreeView, object>(FrameworkElementPropertyFlags.Render)
            {
                ValidateCallbackDirection = CallbackDirection.None,
                ValueCallback = SelectedItemPropertyValueCallback,
            });
        }

        public TreeView()
        {
            // Up and Down are each bound twice: these first entries move the selection when the
            // Can guard allows it, and the later entries for the same keys scroll the result into
            // view.
            InputActions.Add(new KeyDownAction()
            {
                HandleCondition = false,
                KeyCode = KeyCode.UpArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(SelectPrev, () => CanSelectPrev),
            });

            InputActions.Add(new KeyDownAction()
            {
                HandleCondition = false,
                KeyCode = KeyCode.DownArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(SelectNext, () => CanSelectNext),
            });

            // Left and Right act on the selected container, guarded by CanCollapse and CanExpand.
            InputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.LeftArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(Collapse, () => CanCollapse),
            });

            InputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.RightArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(Expand, () => CanExpand),
            });

            InputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.UpArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(AfterSelectPrev_Invoke),
                HandleCondition = true,
                HandleResult = null,
            });

            InputActions.Add(new KeyDownAction()
            {
                KeyCode = KeyCode.DownArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(AfterSelectNext_Invoke),
                HandleCondition = true,
                HandleResult = null,
            });
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Re-evaluates SelectedItem after the base handling, so a selected item that was
            // removed or re-added is coerced again.
            RefreshSelectedItem(e);
        }

        /// <summary>
        /// Scrolls vertically only when the item's container is not wholly inside the scroll
        /// viewer's rect, and returns true only then. top is the container's offset within the
        /// items panel. When top lies above the current position, the item is aligned to the
        /// viewport top; otherwise its bottom is aligned to the viewport bottom. Example: top 300,
        /// height 20, viewport 200 and position 0 give 300 - 200 + 20 = 120, so the range 120 to
        /// 320 is shown.
        /// </summary>
        public bool ScrollIntoView(object item)
        {
            if(scrollViewer != null && IsLoaded)
            {
                SelectorItem selectorItem = GetContainerByItem(item) as SelectorItem;
                if(selectorItem != null)
                {
                    Data.Rect rect = RenderContext.GetActualRect(selectorItem);
                    Data.Rect scrollRect = RenderContext.GetActualRect(scrollViewer);
                    Data.Rect contentRect = RenderContext.GetActualRect(ItemsPanel);

                    float top = rect.Top - contentRect.Top;
                    Data.Rect intersectRect = scrollRect.Intersect(rect);
                    
                    if (intersectRect.Width < rect.Width || intersectRect.Height < rect.Height)
                    {
                        if(top < scrollViewer.VerticalPosition)
                        {
                            scrollViewer.VerticalPosition = top;
                        }
                        else
                        {
                            scrollViewer.VerticalPosition = top - scrollViewer.ViewportHeight + rect.Height;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        public void Expand()
        {
            // Acts only when something is selected and its container is a TreeViewItem; an already
            // expanded item is left untouched.
            if (SelectedIndex >= 0)
            {
                TreeViewItem item = GetContainerByIndex(SelectedIndex) as TreeViewItem;
                if (item != null)
                {
                    if (item.IsExpanded == false)
                    {
                        item.SetFinalValue(TreeViewItem.IsExpandedProperty, true);
                    }
                }
            }
        }

        /// <summary>
        /// Walks containers by index from 0 and stops at the first index whose container is missing
        /// or is not a TreeViewItem, so items after such a gap are not expanded.
        /// </summary>
        public void ExpandAll()
        {
            for (int i = 0; ; ++i)
            {
                var item = GetContainerByIndex(i) as TreeViewItem;
                if (item == null) break;
                if(item != null)
                {
                    if (item.IsExpanded == false)
                    {
                        item.SetFinalValue(TreeViewItem.IsExpandedProperty, true);
                    }
                }
            }
        }

        public void Collapse()
        {
            if (SelectedIndex >= 0)
            {
                TreeViewItem item = GetContainerByIndex(SelectedIndex) as TreeViewItem;
                if (item != null)
                {
                    if (item.IsExpanded)
                    {
                        item.SetFinalValue(TreeViewItem.IsExpandedProperty, false);
                    }
                }
            }
        }

        /// <summary>
        /// False when nothing is selected, when the selected container is not a TreeViewItem, or
        /// when it is already expanded.
        /// </summary>
        public bool CanExpand
        {
            get
            {
                if (SelectedIndex >= 0)
                {
                    TreeViewItem item = GetContainerByIndex(SelectedIndex) as TreeViewItem;
                    if (item != null)
                    {
                        return item.IsExpanded == false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The reverse of CanExpand: true only for a selected TreeViewItem container that is
        /// currently expanded.
        /// </summary>
        public bool CanCollapse
        {
            get
            {
                if (SelectedIndex >= 0)
                {
                    TreeViewItem item = GetContainerByIndex(SelectedIndex) as TreeViewItem;
                    if (item != null)
                    {
                        return item.IsExpanded;
                    }
                }

                return false;
            }
        }

        protected override void OnInitializeItemsTemplate()
        {
            base.OnInitializeItemsTemplate();

            // Looked up by part name each time the items template is initialised; it stays null if
            // ItemsTemplate is null or the part is not a ScrollViewer.
            scrollViewer = ItemsTemplate?.Find(this, Template_ScrollViewer) as ScrollViewer;
        }

        protected override void OnReleaseItemsTemplate()
        {
            // Cleared before the base releases the template, so a later ScrollIntoView returns
            // false instead of using the released viewer.
            scrollViewer = null;

            base.OnReleaseItemsTemplate();
        }

        protected override FrameworkElement OnCreateContainer(object item)
        {
            // Falls back to a plain TreeViewItem when there is no ContainerTemplate or it yields
            // null.
            return ContainerTemplate?.CreateContainer(this, item) ?? new TreeViewItem();
        }

        protected override void OnInitializeContainer(FrameworkElement container, object item)
        {
            base.OnInitializeContainer(container, item);

            SelectorItem selectorItem = container as SelectorItem;
            if(selectorItem != null)
            {
                // Handlers are attached per container here and detached in OnReleaseContainer, so
                // a released container no longer writes into this tree's SelectedItem.
                AttachEvent(selectorItem);
            }
        }

        protected override void OnReleaseContainer(FrameworkElement container, object item)
        {
            SelectorItem selectorItem = container as SelectorItem;
            if(selectorItem != null)
            {
                DetachEvent(selectorItem);
            }

            base.OnReleaseContainer(container, item);
        }

        protected override void OnSelectionChanged(UIElementEventArgs e)
        {
            // Containers are brought up to date before the base handling of the change runs.
            RefreshIsSelected();

            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Does nothing when ReadValue of SelectedItem is DBNull. Otherwise it re-runs the value
        /// callback when the current selection appears among the added or removed items (compared
        /// with object.Equals), or on Reset; Replace and Move are ignored. Example: removing the
        /// selected item X makes RefreshValue call the callback, which finds X missing from Items
        /// and yields null.
        /// </summary>
        private void RefreshSelectedItem(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!(ReadValue(SelectedItemProperty) is DBNull))
            {
                bool shouldRefreshSelectedItem = false;
                object currentSelectedItem = GetCurrentValue(SelectedItemProperty);

                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            if (currentSelectedItem != null && object.Equals(e.NewItems[i], currentSelectedItem))
                            {
                                shouldRefreshSelectedItem = true;
                            }
                        }
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            if (currentSelectedItem != null && object.Equals(e.OldItems[i], currentSelectedItem))
                            {
                                shouldRefreshSelectedItem = true;
                            }
                        }
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        shouldRefreshSelectedItem = true;
                        break;
                }

                if (shouldRefreshSelectedItem)
                {
                    RefreshValue(SelectedItemProperty);
                }
            }
        }

        /// <summary>
        /// Takes the tree from the argument rather than using this, and does nothing when the
        /// argument is not a TreeView.
        /// </summary>
        private void ExpandAction_Invoke(object arg)
        {
            TreeView treeView = arg as TreeView;
            if (treeView != null)
            {
                treeView.Expand();
            }
        }

        private bool ExpandAction_CanInvoke(object arg)
        {
            TreeView treeView = arg as TreeView;
            return treeView != null && treeView.CanExpand;
        }

        /// <summary>
        /// Unlike the expand pair, this ignores its argument and acts on this tree.
        /// </summary>
        private void CollapseAction_Invoke(object arg)
        {
            Collapse();
        }

        private bool CollapseAction_CanInvoke(object arg)
        {
            return CanCollapse;
        }

        /// <summary>
        /// Sets each container's IsSelected to whether its item is SelectedItem, compared with ==
        /// on object, which is reference identity. Only containers whose value differs are written.
        /// isUpdating is held during the loop so the Selected/Deselected events raised here are
        /// ignored.
        /// </summary>
        private void RefreshIsSelected()
        {
            if (isUpdating == false)
            {
                isUpdating = true;

                foreach (object item in Items)
                {
                    FrameworkElement container = GetContainerByItem(item);
                    bool isSelected = SelectedItem == item;

                    if (container is SelectorItem selectorItem)
                    {
                        if (selectorItem.IsSelected != isSelected)
                        {
                            selectorItem.SetFinalValue(SelectorItem.IsSelectedProperty, isSelected);
                        }
                    }
                }

                isUpdating = false;
            }
        }

        private void AttachEvent(SelectorItem selectorItem)
        {
            selectorItem.Selected += SelectorItem_Selected;
            selectorItem.Deselected += SelectorItem_Deselected;
        }

        private void DetachEvent(SelectorItem selectorItem)
        {
            selectorItem.Selected -= SelectorItem_Selected;
            selectorItem.Deselected -= SelectorItem_Deselected;
        }

        /// <summary>
        /// A non-null value that is absent from Items becomes null; null and contained items pass
        /// through unchanged.
        /// </summary>
        private static object SelectedItemPropertyValueCallback(TreeView treeView, object baseValue)
        {
            if (baseValue != null && treeView.Items.Contains(baseValue) == false)
            {
                return null;
            }

            return baseValue;
        }

        /// <summary>
        /// Clears SelectedItem when any container reports deselection, but only when ReadValue
        /// yields DBNull and this control is not already updating. The flag makes RefreshIsSelected
        /// skip if the write leads back into it.
        /// </summary>
        private void SelectorItem_Deselected(object sender, EventArgs e)
        {
            if (sender is SelectorItem && isUpdating == false)
            {
                if (ReadValue(SelectedItemProperty) is DBNull)
                {
                    isUpdating = true;
                    SetFinalValue(SelectedItemProperty, null);
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// Takes the selected container's DataContext as the new SelectedItem, under the same
        /// DBNull and isUpdating conditions as deselection.
        /// </summary>
        private void SelectorItem_Selected(object sender, EventArgs e)
        {
            SelectorItem selectorItem = sender as SelectorItem;
            if (selectorItem != null && isUpdating == false)
            {
                if (ReadValue(SelectedItemProperty) is DBNull)
                {
                    isUpdating = true;
                    SetFinalValue(SelectedItemProperty, selectorItem.DataContext);
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// Bound to Down after the SelectNext entry; it ignores its argument and scrolls to
        /// whatever is now selected.
        /// </summary>
        private void AfterSelectNext_Invoke(object obj)
        {
            ScrollIntoView(SelectedItem);
        }

        /// <summary>
        /// The Up counterpart, bound after the SelectPrev entry.
        /// </summary>
        private void AfterSelectPrev_Invoke(object obj)
        {
            ScrollIntoView(SelectedItem);
        }
    }
}
