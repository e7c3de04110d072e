/*
 * Item container for a Selector that links its selection state to the selector and supports
 * drag-to-reorder. When an ItemsControl is attached, the item finds its Selector and follows
 * SelectionChanged to refresh IsSelected. A left press selects the item and captures the mouse.
 * Each mouse move while captured hit-tests the items panel, turns the pointer position into a
 * MoveState and MoveInfo, and shows it through the selector's first adorner. Mouse up passes the
 * stored MoveInfo to MoveAction and clears the adorner and cursor. The press stores downPoint and
 * moveInfo, move updates moveInfo, and release consumes and resets it.
 */
using System;
using System.Linq;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using Zenrovik.UModeler.UI.Controls.Extensions;

namespace Zenrovik.UModeler.UI.Controls
{
    public class SelectorItem : ContentControl
    {
        public static readonly UIElementProperty IsSelectedProperty;
        public static readonly UIElementProperty SelectActionProperty;
        public static readonly UIElementProperty MoveActionProperty;
        public static readonly UIElementProperty IsContainerProperty;
        public static readonly UIElementProperty IsMovableProperty;

        /// <summary>
        /// Registered as attached because its value is written on the adorner, not on the item, so
        /// the adorner can draw the drop indicator.
        /// </summary>
        private static readonly UIElementPropertyKey MoveStatePropertyKey;
        public static readonly UIElementProperty MoveStateProperty;

        public static readonly UIElementEvent SelectedEvent;
        public static readonly UIElementEvent DeselectedEvent;

        static SelectorItem()
        {
            IsSelectedProperty = UIElementProperty.Register<SelectorItem, bool>(nameof(IsSelected), IsSelectedPropertyChangedCallback);
            SelectActionProperty = UIElementProperty.Register<SelectorItem, IAction>(nameof(SelectAction));
            MoveActionProperty = UIElementProperty.Register<SelectorItem, IAction>(nameof(MoveAction));
            IsContainerProperty = UIElementProperty.Register<SelectorItem, bool>(nameof(IsContainer));
            IsMovableProperty = UIElementProperty.Register<SelectorItem, bool>(nameof(IsMovable));
            // The property is registered under the name "GetMoveState", the name of its static
            // reader.
            MoveStatePropertyKey = UIElementProperty.RegisterAttachedReadOnly<SelectorItem, MoveState>("GetMoveState");
            MoveStateProperty = MoveStatePropertyKey.Property;

            SelectedEvent = UIElementEvent.Register(typeof(SelectorItem), nameof(Selected));
            DeselectedEvent = UIElementEvent.Register(typeof(SelectorItem), nameof(Deselected));

            // Hit testing defaults on so the item receives mouse input and can be found by hit
            // tests.
            IsHitTestVisibleProperty.AddOverride(typeof(SelectorItem), new UIElementPropertySettings { DefaultValue = true });
            // Attached override: when the item is put into or taken out of an ItemsControl, the
            // callback rewires the selector link.
            ItemsControl.ItemsControlProperty.AddAttachedOverride(typeof(SelectorItem), new UIElementPropertySettings<SelectorItem, ItemsControl>()
            {
                ChangedCallback = ItemsControlPropertyChangedCallback
            });
        }

        /// <summary>
        /// The owning Selector, or null when the ItemsControl is not a Selector; it is set only
        /// through UpdateSelector.
        /// </summary>
        private Selector selector;

        /// <summary>
        /// Works on any element, typically the adorner, which holds the current drop state.
        /// </summary>
        public static MoveState GetMoveState(FrameworkElement frameworkElement)
        {
            return (MoveState)frameworkElement.GetValue(MoveStateProperty);
        }

        #region Properties

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
        public IAction SelectAction
        {
            get => (IAction)GetValue(SelectActionProperty);
            set => SetValue(SelectActionProperty, value);
        }
        public IAction MoveAction
        {
            get => (IAction)GetValue(MoveActionProperty);
            set => SetValue(MoveActionProperty, value);
        }
        public bool IsMovable
        {
            get => (bool)GetValue(IsMovableProperty);
            set => SetValue(IsMovableProperty, value);
        }
        public bool IsContainer
        {
            get => (bool)GetValue(IsContainerProperty);
            set => SetValue(IsContainerProperty, value);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Follows the same checks as Select, so it is true exactly when Select would change
        /// something.
        /// </summary>
        public bool CanSelect
        {
            get
            {
                if (IsEnabled)
                {
                    if (!IsSelected && SelectAction != null && SelectAction.CanInvoke(null))
                        return true;
                    if (selector != null && selector.SelectedItem != DataContext)
                        return true;
                }
                return false;
            }
        }
        #endregion

        #region Events


        public event UIElementEventHandler Selected
        {
            add => AddHandler(SelectedEvent, value);
            remove => RemoveHandler(SelectedEvent, value);
        }
        public event UIElementEventHandler Deselected
        {
            add => AddHandler(DeselectedEvent, value);
            remove => RemoveHandler(DeselectedEvent, value);
        }

        #endregion

        #region Methods
        /// <summary>
        /// SelectAction takes priority while the item is unselected and the action accepts null;
        /// otherwise the selector's SelectedItem is set to this item's DataContext.
        /// </summary>
        public void Select()
        {
            if (IsEnabled)
            {
                if (!IsSelected && SelectAction != null && SelectAction.CanInvoke(null))
                {
                    SelectAction.Invoke(null);
                }
                else if (selector != null)
                {
                    if (selector.SelectedItem != DataContext)
                    {
                        selector.SetFinalValue(Selector.SelectedItemProperty, DataContext);
                    }
                }
            }
        }

        /// <summary>
        /// A drag is active only while the mouse is captured, the selector allows moving, this item
        /// is movable, and the pointer has left the press point.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // downPoint and this difference are in the item's own coordinates; the hit-test point
            // below uses root coordinates.
            Point diff = downPoint - e.GetPoint(this);

            if (IsMouseCaptured && selector is not null && selector.IsContainerMovable && IsMovable && diff != Point.Empty)
            {
                Point point = e.GetPoint(null);
                Adorner adorner = GetAdorner(selector);

                SelectorItem targetSelectorItem = GetTargetSelectorItem(selector, point);
                // May clear targetSelectorItem when the pointer is past the bottom of a
                // non-container item, so the drop becomes LastChild of the panel.
                MoveState moveState = GetMoveState(selector, this, ref targetSelectorItem, point);

                MoveInfo info = new MoveInfo()
                {
                    Item = targetSelectorItem?.DataContext,
                    MoveState = moveState,
                };

                // When MoveAction is missing or rejects the drop, MoveInfo.Empty is stored and
                // shown instead of the rejected target.
                if (MoveAction?.CanInvoke(info) != true)
                    info = MoveInfo.Empty;

                if (adorner != null)
                {
                    adorner.SetValue(MoveStatePropertyKey, info.MoveState);
                    // With no target item, the indicator attaches to the items panel as a whole.
                    adorner.SetPlacementTarget(targetSelectorItem ?? (FrameworkElement)selector.ItemsPanel);
                }

                selector.Cursor = Cursors.Pan;

                // Stored for OnMouseUp, which commits the last value computed here.
                moveInfo = info;
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Selection runs first, with DataContext as the action parameter; it leaves e
            // unhandled, so the capture branch below still runs.
            InvokeAction(InvokeSelectorItemMouseDown, e);

            if (!e.Handled && e.GetButtonState((int)MouseButtons.Left) == MouseButtonState.Pressed)
            {
                // Starts a possible drag: the press point is recorded and any earlier drop info is
                // cleared before capturing.
                downPoint = e.GetPoint(this);
                moveInfo = MoveInfo.Empty;

                this.TryCaptureMouse();
                if (IsEnabled)
                {
                    if (SelectAction != null && SelectAction.CanInvoke(null))
                    {
                        SelectAction.Invoke(null);
                        e.Handled = true;
                    }
                }

                // Moves keyboard focus to the containing ItemsControl when it can take it.
                if (ItemsControl.GetItemsControl(this) is { } itemsControl)
                {
                    if (itemsControl.CanFocus())
                        itemsControl.Focus();
                }

            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (!e.Handled)
            {
                // Capture is released on every unhandled button up, whether or not a drag
                // happened.
                this.TryReleaseMouseCapture();

                if (selector is { } && selector.IsContainerMovable && IsMovable)
                {
                    MoveInfo info = moveInfo;

                    Adorner adorner = GetAdorner(selector);
                    // A drop is committed only if MoveAction accepts the info stored by the last
                    // mouse move.
                    if (MoveAction?.CanInvoke(info) == true)
                        MoveAction.Invoke(info);

                    if (adorner != null)
                    {
                        // Clears the drop indicator and detaches the adorner so nothing stays
                        // highlighted after the drop.
                        adorner.ResetValue(MoveStatePropertyKey);
                        adorner.SetPlacementTarget(null);
                    }

                    selector.Cursor = null;
                    // Marked handled only when a drop was possible, so other handlers do not treat
                    // it as a plain click.
                    e.Handled = true;
                }

                moveInfo = MoveInfo.Empty;
            }
        }

        /// <summary>
        /// <see cref="Selected"/> 이벤트를 발생시킵니다.
        /// </summary>
        /// <param name="e"><see cref="Selected"/> 이벤트 정보 입니다.</param>
        protected virtual void OnSelected(UIElementEventArgs e)
        {
            InvokeEvent(SelectedEvent, e);
        }
        /// <summary>
        /// <see cref="Deselected"/> 이벤트를 발생시킵니다.
        /// </summary>
        /// <param name="e"><see cref="Deselected"/> 이벤트 정보 입니다.</param>
        protected virtual void OnDeselected(UIElementEventArgs e)
        {
            InvokeEvent(DeselectedEvent, e);
        }

        protected override void OnLoaded(UIElementEventArgs e)
        {
            base.OnLoaded(e);
            // Syncs IsSelected on load, since the selection may have changed before the item was
            // loaded.
            RefreshIsSelected();
        }
        protected override void OnUnloaded(UIElementEventArgs e)
        {
            base.OnUnloaded(e);
        }
        #endregion

        /// <summary>
        /// Compares by reference and returns -1 when the element is absent.
        /// </summary>
        private static int IndexOf(FrameworkElement[] frameworkElements, FrameworkElement frameworkElement)
        {
            for (int i = 0; i < frameworkElements.Length; i++)
            {
                if (frameworkElements[i] == frameworkElement)
                    return i;
            }
            return -1;
        }

        #region Internal methods
        /// <summary>
        /// Returns the first SelectorItem among the panel's render items whose hit test contains
        /// the point, or null.
        /// </summary>
        private static SelectorItem GetTargetSelectorItem(Selector selector, Point point)
        {
            Panel panel = selector.ItemsPanel;

            FrameworkElement[] items = panel.RenderItems;

            RenderContext.RelativeTo(panel, point);
            foreach (FrameworkElement item in items)
            {
                if (item is SelectorItem selectorItem)
                {
                    if (RenderContext.HitTest(selectorItem, point))
                        return selectorItem;
                }
            }

            return null;
        }
        /// <summary>
        /// Maps the pointer's height fraction inside the target to a drop position. Example for a
        /// container 40 tall: 5 gives 0.125 and InsertBefore, 20 gives 0.5 and FirstChild, 35 gives
        /// 0.875 and InsertAfter. A non-container splits at 0.5 into InsertBefore and InsertAfter.
        /// A fraction of 1 or more clears the target and yields LastChild.
        /// </summary>
        private static MoveState GetMoveState(Selector selector, SelectorItem sourceSelectorItem, ref SelectorItem targetSelectorItem, Point point)
        {
            Panel panel = selector.ItemsPanel;

            if (targetSelectorItem is { })
            {
                FrameworkElement[] items = selector.ItemsPanel.RenderItems;
                FrameworkElement lastItem = items.Last();

                Rect rect = RenderContext.GetActualRect(targetSelectorItem);
                Point targetPoint = point - rect.Location;

                float state = targetPoint.Y / rect.Height;

                int sourceIndex = IndexOf(items, sourceSelectorItem);
                int targetIndex = IndexOf(items, targetSelectorItem);

                if (targetSelectorItem.IsContainer)
                {
                    if (state < 0.25f)
                        return MoveState.InsertBefore;

                    if (state >= 0.25 && state < 0.75f)
                        return MoveState.FirstChild;

                    return MoveState.InsertAfter;
                }
                else
                {
                    if (state < 0.5f)
                        return MoveState.InsertBefore;

                    if (state >= 0.5 && state < 1f)
                        return MoveState.InsertAfter;

                    targetSelectorItem = null;
                    return MoveState.LastChild;
                }
            }
            else
            {
                // Without a target, a pointer above the panel means no drop, and one at or below
                // its height appends as LastChild.
                if (point.Y < 0f)
                    return MoveState.None;

                if (point.Y >= panel.ActualHeight)
                    return MoveState.LastChild;
            }
            return MoveState.None;
        }

        /// <summary>
        /// Uses the first adorner in the selector's adorner layer; returns null when there is no
        /// layer or it is empty.
        /// </summary>
        private static Adorner GetAdorner(Selector selector)
        {
            if (Adorner.GetLayer(selector)?.FirstOrDefault() is { } adorner)
                return adorner;
            return null;
        }
        #endregion

        #region Value changed callbacks
        /// <summary>
        /// Only Selector containers are linked; any other ItemsControl gives null here.
        /// </summary>
        private static void ItemsControlPropertyChangedCallback(SelectorItem selectorItem, ItemsControl oldValue, ItemsControl newValue)
        {
            selectorItem.UpdateSelector(oldValue as Selector, newValue as Selector);
        }
        /// <summary>
        /// Raises Selected or Deselected to match the new value.
        /// </summary>
        private static void IsSelectedPropertyChangedCallback(SelectorItem selectorItem, bool oldValue, bool newValue)
        {
            if (newValue)
                selectorItem.OnSelected(UIElementEventArgs.Empty);
            else
                selectorItem.OnDeselected(UIElementEventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Unlike Select, this passes DataContext to SelectAction and does not require the item to
        /// be unselected; it also focuses the selector.
        /// </summary>
        private void InvokeSelectorItemMouseDown(MouseEventArgs e)
        {
            if (IsEnabled)
            {
                if (SelectAction != null && SelectAction.CanInvoke(DataContext))
                {
                    SelectAction.Invoke(DataContext);
                }
                else if (selector != null)
                {
                    if (selector.SelectedItem != DataContext)
                    {
                        selector.SetFinalValue(Selector.SelectedItemProperty, DataContext);
                    }
                }

                if (selector is { })
                {
                    if (selector.CanFocus())
                        selector.Focus();
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the currently held selector, not the oldSelector argument, and then
        /// subscribes to the new one.
        /// </summary>
        private void UpdateSelector(Selector oldSelector, Selector newSelector)
        {
            if (selector is { })
                selector.SelectionChanged -= Selector_SelectionChanged;

            selector = newSelector;

            if (selector is { })
                selector.SelectionChanged += Selector_SelectionChanged;
        }

        private void Selector_SelectionChanged(object sender, UIElementEventArgs args)
        {
            RefreshIsSelected();
        }

        /// <summary>
        /// Only writes when IsSelected reads as DBNull. object.Equals is used, so an equal data
        /// object counts as selected even when it is a different instance.
        /// </summary>
        private void RefreshIsSelected()
        {
            if (selector is { } && ReadValue(IsSelectedProperty) is DBNull)
                SetFinalValue(IsSelectedProperty, object.Equals(selector.SelectedItem, DataContext));
        }

        /// <summary>
        /// Press point in item coordinates, used to tell a click from a drag.
        /// </summary>
        private Point downPoint;
        /// <summary>
        /// Drop info from the last drag move; reset on press and release.
        /// </summary>
        private MoveInfo moveInfo;
    }

}
