/*
 * Adds styling, input-action and keyboard-navigation behaviour on top of FrameworkElement.
 * Padding, brushes, borders, corner radius and tab settings are stored in the UIElementProperty
 * system and read back through typed wrappers. Each mouse, key and text override calls the base
 * handler and then passes the event to a private invoker, which runs the matching actions from
 * InputActions or PreviewInputActions in collection order. A control whose type carries
 * KeyboardContainerAttribute owns a KeyboardContainer between load and unload and keeps it linked
 * to its visual parent's container. The control with no visual parent turns unhandled Tab,
 * Shift+Tab, Enter and Escape into tab-stop moves and default or cancel requests.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using MouseEventArgs = Zenrovik.UModeler.UI.Input.MouseEventArgs;
using UnityEngine;
using Thickness = Zenrovik.UModeler.UI.Data.Thickness;

namespace Zenrovik.UModeler.UI
{
    public class Control : FrameworkElement
    {
        #region Public Static Fields

        public static readonly UIElementProperty TooltipProperty;
        public static readonly UIElementProperty PaddingProperty;
        public static readonly UIElementProperty ForegroundProperty;
        public static readonly UIElementProperty BackgroundProperty;
        public static readonly UIElementProperty BorderBrushProperty;
        public static readonly UIElementProperty BorderThicknessProperty;
        public static readonly UIElementProperty CornerRadiusProperty;
        public static readonly UIElementProperty OmitSelfRenderingProperty;
        public static readonly UIElementProperty ContextMenuActionProperty;
        public static readonly UIElementProperty IsTabStopProperty;
        public static readonly UIElementProperty TabIndexProperty;

        #endregion

        #region Private Fields

        /// <summary>
        /// Right-button MouseDownAction built from ContextMenuAction; kept so the same instance can
        /// be removed from InputActions when the property changes or is cleared.
        /// </summary>
        private MouseDownAction contextMenuAction;

        /// <summary>
        /// Set only between OnLoaded and OnUnloaded, and only for types marked with
        /// KeyboardContainerAttribute (inherited marks count); while it is null, the ?. chains in
        /// the parent-change handlers do nothing.
        /// </summary>
        private KeyboardContainer keyboardContainer;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers each property once, before Control is first used; Padding, BorderThickness and
        /// CornerRadius carry the Layout flag, while the brushes and OmitSelfRendering carry
        /// Render.
        /// </summary>
        static Control()
        {
            TooltipProperty = UIElementProperty.RegisterString<Control>("Tooltip");

            PaddingProperty = UIElementProperty.Register<Control, Thickness>("Padding",
                FrameworkElementPropertyFlags.Layout);
            ForegroundProperty = UIElementProperty.Register<Control, Brush>("Foreground",
                FrameworkElementPropertyFlags.Render);
            BackgroundProperty = UIElementProperty.Register<Control, Brush>("Background",
                FrameworkElementPropertyFlags.Render);
            BorderBrushProperty = UIElementProperty.Register<Control, Brush>("BorderBrush",
                FrameworkElementPropertyFlags.Render);
            BorderThicknessProperty = UIElementProperty.Register<Control, Thickness>("BorderThickness",
                FrameworkElementPropertyFlags.Layout);
            CornerRadiusProperty = UIElementProperty.Register<Control, Thickness>("CornerRadius",
                FrameworkElementPropertyFlags.Layout);
            OmitSelfRenderingProperty = UIElementProperty.Register<Control, bool>("OmitSelfRendering",
                FrameworkElementPropertyFlags.Render);
            // ContextMenuAction and both tab properties register change callbacks, so InputActions
            // and the keyboard container stay in step with the stored values.
            ContextMenuActionProperty = UIElementProperty.Register<Control, IAction>("ContextMenuAction",
                new UIElementPropertyChangedCallback<Control, IAction>(ContextMenuActionPropertyChangedCallback));
            IsTabStopProperty = UIElementProperty.Register<Control, bool>("IsTabStop",
                new UIElementPropertySettings<Control, bool>
                {
                    ChangedCallback = IsTabStopPropertyChangedCallback
                });
            // TabIndex defaults to int.MaxValue, so any index a caller sets is at most the
            // default.
            TabIndexProperty = UIElementProperty.Register<Control, int>("TabIndex",
                new UIElementPropertySettings<Control, int>
                {
                    DefaultValue = int.MaxValue,
                    ChangedCallback = TabIndexPropertyChangedCallback
                });

            // Overrides IsHitTestVisible for Control and its subclasses: the default is true, but
            // the value callback below can replace the effective value.
            FrameworkElement.IsHitTestVisibleProperty.AddOverride(typeof(Control),
                new UIElementPropertySettings
                {
                    DefaultValue = true,
                    ValueCallback = IsHitTestVisiblePropertyValueCallback
                });
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The public properties below are typed wrappers: each reads or writes its registered
        /// UIElementProperty, so change callbacks and the Layout and Render flags apply to them as
        /// well.
        /// </summary>
        public string Tooltip
        {
            get { return (string)GetValue(TooltipProperty); }
            set { SetValue(TooltipProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Thickness CornerRadius
        {
            get { return (Thickness)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool OmitSelfRendering
        {
            get { return (bool)GetValue(OmitSelfRenderingProperty); }
            set { SetValue(OmitSelfRenderingProperty, value); }
        }

        public IAction ContextMenuAction
        {
            get { return (IAction)GetValue(ContextMenuActionProperty); }
            set { SetValue(ContextMenuActionProperty, value); }
        }

        public bool IsTabStop
        {
            get { return (bool)GetValue(IsTabStopProperty); }
            set { SetValue(IsTabStopProperty, value); }
        }

        public int TabIndex
        {
            get { return (int)GetValue(TabIndexProperty); }
            set { SetValue(TabIndexProperty, value); }
        }

        /// <summary>
        /// Actions used after the base handler of the non-preview mouse and key events;
        /// ContextMenuAction also inserts its generated wrapper here.
        /// </summary>
        public InputActionCollection InputActions { get; } = new InputActionCollection();

        /// <summary>
        /// Actions used by the preview handlers: key down and up, text input, mouse down and up,
        /// and double click.
        /// </summary>
        public InputActionCollection PreviewInputActions { get; } = new InputActionCollection();

        #endregion

        #region Public Events

        /// <summary>
        /// Raised from OnPreviewMouseDown when ClickCount is 2 or more, before the preview
        /// mouse-down handling.
        /// </summary>
        public event EventHandler<MouseEventArgs> PreviewMouseDoubleClick;

        /// <summary>
        /// Raised from OnMouseDown for repeated clicks, before the ordinary mouse-down handling.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseDoubleClick;

        #endregion

        #region Protected Methods

        #region Events

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            InvokeAction(InvokePreviewKeyDownAction, e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            InvokeAction(InvokePreviewKeyUpAction, e);
        }

        protected override void OnPreviewTextInput(TextInputEventArgs e)
        {
            base.OnPreviewTextInput(e);
            InvokeAction(InvokePreviewTextInputAction, e);
        }

        /// <summary>
        /// A second or later click in a row first raises the preview double click; if that marks
        /// the event handled, the base handler and the preview mouse-down actions are skipped for
        /// this press.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseEventArgs e)
        {
            if (e.ClickCount >= 2)
                OnPreviewMouseDoubleClick(e);

            if (!e.Handled)
            {
                base.OnPreviewMouseDown(e);
                InvokeAction(InvokePreviewMouseDownAction, e);
            }
        }

        protected override void OnPreviewMouseUp(MouseEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            InvokeAction(InvokePreviewMouseUpAction, e);
        }

        /// <summary>
        /// Subscribers run before the preview MouseDoubleClickAction entries, so the actions see
        /// any Handled value the subscribers set.
        /// </summary>
        protected virtual void OnPreviewMouseDoubleClick(MouseEventArgs e)
        {
            PreviewMouseDoubleClick?.Invoke(this, e);
            InvokeAction(InvokePreviewMouseDoubleClickAction, e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            InvokeAction(InvokeMouseEnterAction, e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            InvokeAction(InvokeMouseLeaveAction, e);
        }

        /// <summary>
        /// Follows the preview path: with ClickCount 2 the double click runs first, and a handled
        /// double click suppresses the base mouse-down and the mouse-down actions.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.ClickCount >= 2)
                OnMouseDoubleClick(e);

            if (!e.Handled)
            {
                base.OnMouseDown(e);
                InvokeAction(InvokeMouseDownAction, e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            InvokeAction(InvokeMouseUpAction, e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
        }

        protected virtual void OnMouseDoubleClick(MouseEventArgs e)
        {
            MouseDoubleClick?.Invoke(this, e);
            InvokeAction(InvokeMouseDoubleClick, e);
        }

        /// <summary>
        /// Key actions run first, and navigation happens only if the event is still unhandled and
        /// this control has no visual parent. Each branch accepts only the exact modifier shown, so
        /// Ctrl+Tab or Shift+Enter fall through untouched. Handled is set only when the helper
        /// reports success.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            InvokeAction(InvokeKeyDownAction, e);

            if (!e.Handled && VisualParent == null)
            {
                if (e.KeyCode == KeyCode.Tab)
                {
                    if (e.Modifier == EventModifiers.None)
                    {
                        if (NextTabStop())
                        {
                            e.Handled = true;
                        }
                    }
                    else if (e.Modifier == EventModifiers.Shift)
                    {
                        if (PrevTabStop())
                        {
                            e.Handled = true;
                        }
                    }
                }
                else if (e.KeyCode == KeyCode.Return || e.KeyCode == KeyCode.KeypadEnter)
                {
                    if (e.Modifier == EventModifiers.None)
                    {
                        if (DoDefault())
                        {
                            e.Handled = true;
                        }
                    }
                }
                else if (e.KeyCode == KeyCode.Escape)
                {
                    if (e.Modifier == EventModifiers.None)
                    {
                        if (DoCancel())
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the keyboard container of the focused element, or of this control when nothing has
        /// focus, to move to the next stop. If it does not move and something is focused, focus is
        /// released and the key still counts as handled. It returns false only when nothing was
        /// focused and no move happened.
        /// </summary>
        private bool NextTabStop()
        {
            FrameworkElement focusedElement = RenderContext.FocusedElement;
            var keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(focusedElement ?? this);
            if (keyboardContainer != null && keyboardContainer.NextTabStop(focusedElement as Control))
                return true;

            if (focusedElement != null)
            {
                focusedElement.ReleaseFocus();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does the same as NextTabStop for Shift+Tab, using the container's PrevTabStop.
        /// </summary>
        private bool PrevTabStop()
        {
            FrameworkElement focusedElement = RenderContext.FocusedElement;
            var keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(focusedElement ?? this);
            if (keyboardContainer != null && keyboardContainer.PrevTabStop(focusedElement as Control))
                return true;

            if (focusedElement != null)
            {
                focusedElement.ReleaseFocus();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enter is handled only when a Control holds focus and its container's DoDefault returns
        /// true; a focused element that is not a Control, or a missing container, yields false.
        /// </summary>
        private bool DoDefault()
        {
            FrameworkElement focusedElement = RenderContext.FocusedElement;
            var keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(focusedElement ?? this);
            if (focusedElement is Control focusedControl &&
                keyboardContainer?.DoDefault(focusedControl) == true)
                return true;

            return false;
        }

        /// <summary>
        /// Unlike DoDefault, the container is asked even when focus is empty or is not a Control,
        /// and receives null in that case; a missing container yields false.
        /// </summary>
        private bool DoCancel()
        {
            FrameworkElement focusedElement = RenderContext.FocusedElement;
            var keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(focusedElement ?? this);
            return keyboardContainer?.DoCancel(focusedElement as Control) ?? false;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            InvokeAction(InvokeKeyUpAction, e);
        }

        /// <summary>
        /// The attribute lookup includes inherited attributes, so subclasses of a marked type also
        /// become containers. The container is registered through KeyboardContainerUtility, which
        /// is the same lookup the tab-stop helpers and the parent-change handlers use.
        /// </summary>
        protected override void OnLoaded(UIElementEventArgs e)
        {
            base.OnLoaded(e);

            if (GetType().GetCustomAttribute(typeof(KeyboardContainerAttribute), true) != null)
            {
                keyboardContainer = new KeyboardContainer(this);
                KeyboardContainerUtility.SetKeyboardContainer(this, keyboardContainer);
            }
        }

        /// <summary>
        /// Repeats the OnLoaded attribute test so the two stay paired: the registration is reset
        /// and the container disposed before the base unload runs.
        /// </summary>
        protected override void OnUnloaded(UIElementEventArgs e)
        {
            if (GetType().GetCustomAttribute(typeof(KeyboardContainerAttribute), true) != null)
            {
                KeyboardContainerUtility.ResetKeyboardContainer(this);
                keyboardContainer.Dispose();
                keyboardContainer = null;
            }

            base.OnUnloaded(e);
        }

        /// <summary>
        /// Moves this control's own container from the old parent's container to the new one: it
        /// leaves the old container's tab stops, is re-parented, then joins the new one. The
        /// subscription moves from the old parent's PropertyChanged to the new parent's, so a later
        /// container change on the parent is followed too.
        /// </summary>
        protected override void OnVisualParentChanged(FrameworkElement oldParent, FrameworkElement newParent)
        {
            base.OnVisualParentChanged(oldParent, newParent);

            if (oldParent != null)
                oldParent.PropertyChanged -= VisualParent_PropertyChanged;

            keyboardContainer?.Parent?.RemoveTabStop(this);
            keyboardContainer?.SetParent(newParent != null ? KeyboardContainerUtility.GetKeyboardContainer(newParent) : null);
            keyboardContainer?.Parent?.AddTabStop(this);

            if (newParent != null)
                newParent.PropertyChanged += VisualParent_PropertyChanged;
        }

        /// <summary>
        /// Reacts only to a change of the parent's KeyboardContainerProperty, and only when this
        /// control owns a container, re-linking it to the new value in the same remove, re-parent,
        /// add order.
        /// </summary>
        private void VisualParent_PropertyChanged(object sender, UIElementPropertyChangedEventArgs args)
        {
            if (sender is FrameworkElement &&
                args.Property == KeyboardContainerUtility.KeyboardContainerProperty && keyboardContainer != null)
            {
                keyboardContainer?.Parent?.RemoveTabStop(this);
                keyboardContainer?.SetParent(args.NewValue as KeyboardContainer);
                keyboardContainer?.Parent?.AddTabStop(this);
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps at most one generated wrapper in InputActions. Setting action a adds a
        /// right-button MouseDownAction for a; switching to b removes that wrapper and adds one for
        /// b; setting null removes it and leaves contextMenuAction null.
        /// </summary>
        private static void ContextMenuActionPropertyChangedCallback(Control control, IAction oldValue,
            IAction newValue)
        {
            if (oldValue != null)
                control.InputActions.Remove(control.contextMenuAction);

            control.contextMenuAction = null;

            if (newValue != null)
            {
                control.contextMenuAction = new MouseDownAction
                {
                    Button = MouseButtons.Right,
                    Action = newValue
                };

                control.InputActions.Add(control.contextMenuAction);
            }
        }

        /// <summary>
        /// Decides from the current IsFocusable and IsTabStop rather than the passed values: the
        /// control is added as a tab stop only when both are true and removed otherwise. Nothing
        /// happens when no container is found for the control.
        /// </summary>
        private static void IsTabStopPropertyChangedCallback(Control control, bool oldValue, bool newValue)
        {
            KeyboardContainer keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(control);
            if (keyboardContainer != null)
            {
                if (control.IsFocusable && control.IsTabStop)
                {
                    keyboardContainer.AddTabStop(control);
                }
                else
                {
                    keyboardContainer.RemoveTabStop(control);
                }
            }
        }

        /// <summary>
        /// Asks the container to reposition this control after its index changed; a control without
        /// a container is ignored.
        /// </summary>
        private static void TabIndexPropertyChangedCallback(Control control, int oldValue, int newValue)
        {
            KeyboardContainer keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(control);
            if (keyboardContainer != null)
            {
                keyboardContainer.MoveTabStop(control);
            }
        }

        /// <summary>
        /// When the element has no IsHitTestVisible value of its own, so that ReadValue gives
        /// DBNull, hit-testing follows the background. A control with a null Background is not
        /// hit-test visible, and setting any Background makes it visible. Otherwise baseValue is
        /// returned unchanged.
        /// </summary>
        private static object IsHitTestVisiblePropertyValueCallback(UIElement element, object baseValue)
        {
            if (element is Control control && element.ReadValue(IsHitTestVisibleProperty) is DBNull)
                return control.Background != null;

            return baseValue;
        }

        #endregion

        #region InputAction

        #region Private Methods

        /// <summary>
        /// Each private invoker below pairs one event with one action type and one collection; the
        /// preview invokers read PreviewInputActions and the rest read InputActions.
        /// </summary>
        private void InvokePreviewKeyDownAction(KeyEventArgs e)
        {
            Invoke<KeyDownAction>(PreviewInputActions, e);
        }

        private void InvokePreviewKeyUpAction(KeyEventArgs e)
        {
            Invoke<KeyUpAction>(PreviewInputActions, e);
        }

        private void InvokePreviewTextInputAction(TextInputEventArgs e)
        {
            Invoke<TextInputAction>(PreviewInputActions, e);
        }

        private void InvokeKeyDownAction(KeyEventArgs e)
        {
            Invoke<KeyDownAction>(InputActions, e);
        }

        private void InvokeKeyUpAction(KeyEventArgs e)
        {
            Invoke<KeyUpAction>(InputActions, e);
        }

        private void InvokeMouseEnterAction(MouseEventArgs e)
        {
            Invoke<MouseEnterAction>(InputActions, e);
        }

        private void InvokeMouseLeaveAction(MouseEventArgs e)
        {
            Invoke<MouseLeaveAction>(InputActions, e);
        }

        private void InvokeMouseMoveAction(MouseEventArgs e)
        {
            Invoke<MouseMoveAction>(InputActions, e);
        }

        private void InvokePreviewMouseDownAction(MouseEventArgs e)
        {
            Invoke<MouseDownAction>(PreviewInputActions, e);
        }

        private void InvokePreviewMouseUpAction(MouseEventArgs e)
        {
            Invoke<MouseUpAction>(PreviewInputActions, e);
        }

        private void InvokePreviewMouseDoubleClickAction(MouseEventArgs e)
        {
            Invoke<MouseDoubleClickAction>(PreviewInputActions, e);
        }

        private void InvokeMouseDownAction(MouseEventArgs e)
        {
            Invoke<MouseDownAction>(InputActions, e);
        }

        private void InvokeMouseUpAction(MouseEventArgs e)
        {
            Invoke<MouseUpAction>(InputActions, e);
        }

        private void InvokeMouseDoubleClick(MouseEventArgs e)
        {
            Invoke<MouseDoubleClickAction>(InputActions, e);
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Walks the collection in order. An action with a HandleCondition runs only while
        /// e.Handled equals that condition. An action of type T that TryInvoke accepts overwrites
        /// e.Handled with its HandleResult when one is set, possibly back to false. Later
        /// conditions see earlier results: if the first action sets Handled to true, a second
        /// action conditioned on false is skipped.
        /// </summary>
        private static void Invoke<T>(InputActionCollection actions, KeyEventArgs e)
            where T : KeyAction
        {
            foreach (InputAction inputAction in actions)
            {
                if (inputAction.HandleCondition != null)
                {
                    if (inputAction.HandleCondition != e.Handled)
                        continue;
                }

                if (inputAction is T action && action.TryInvoke(e))
                {
                    if (action.HandleResult != null)
                        e.Handled = action.HandleResult.Value;
                }
            }
        }

        /// <summary>
        /// Runs the same loop as the key overload, for text input actions.
        /// </summary>
        private static void Invoke<T>(InputActionCollection actions, TextInputEventArgs e)
            where T : TextInputAction
        {
            foreach (InputAction inputAction in actions)
            {
                if (inputAction.HandleCondition != null)
                {
                    if (inputAction.HandleCondition != e.Handled)
                        continue;
                }

                if (inputAction is T action && action.TryInvoke(e))
                {
                    if (action.HandleResult != null)
                        e.Handled = action.HandleResult.Value;
                }
            }
        }

        /// <summary>
        /// Runs the same loop for mouse actions; entries of other action types fail the type test
        /// and are skipped.
        /// </summary>
        private static void Invoke<T>(InputActionCollection actions, MouseEventArgs e)
            where T : MouseAction
        {
            foreach (InputAction inputAction in actions)
            {
                if (inputAction.HandleCondition != null)
                {
                    if (inputAction.HandleCondition != e.Handled)
                        continue;
                }

                if (inputAction is T action && action.TryInvoke(e))
                {
                    if (action.HandleResult != null)
                        e.Handled = action.HandleResult.Value;
                }
            }
        }

        #endregion

        #endregion
    }
}
