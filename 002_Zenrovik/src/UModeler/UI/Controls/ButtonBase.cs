/*
 * A clickable content control that runs an optional IAction and raises a routed Click event, from
 * a left mouse press and release or from the Space key. The Action and ActionParameter change
 * callbacks keep the CanInvokeChanged subscription current and refresh a cached canInvoke flag.
 * The effective IsEnabled value passes through a value callback that reads that flag. Mouse clicks
 * use capture: the press captures the mouse and sets IsPressed, and the release clicks only if the
 * pointer is still over the button.
 */
using System;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly UIElementProperty ActionProperty;
        public static readonly UIElementProperty ActionParameterProperty;
        /// <summary>
        /// The key stays private, so only this class can write IsPressed, through the private
        /// setter; outside code gets the read-only IsPressedProperty.
        /// </summary>
        private static readonly UIElementPropertyKey IsPressedPropertyKey;
        public static readonly UIElementProperty IsPressedProperty;
        public static readonly UIElementEvent ClickEvent;

        /// <summary>
        /// Cached result of the last CanInvoke check. IsEnabledPropertyValueCallback reads it, so
        /// IsEnabled can be worked out without calling the action each time.
        /// </summary>
        private bool canInvoke;

        static ButtonBase()
        {
            ActionProperty = UIElementProperty.Register<ButtonBase, IAction>(nameof(Action), ActionPropertyChangedCallback);
            ActionParameterProperty = UIElementProperty.Register<ButtonBase, object>(nameof(ActionParameter), ActionParameterPropertyChangedCallback);
            IsPressedPropertyKey = UIElementProperty.RegisterReadOnly<ButtonBase, bool>(nameof(IsPressed));
            IsPressedProperty = IsPressedPropertyKey.Property;
            ClickEvent = UIElementEvent.Register(typeof(ButtonBase), nameof(Click));

            // Default overrides make every button hit-testable, focusable and a tab stop unless a
            // value is set explicitly.
            FrameworkElement.IsHitTestVisibleProperty.AddOverride(typeof(ButtonBase), new UIElementPropertySettings { DefaultValue = true });
            FrameworkElement.IsFocusableProperty.AddOverride(typeof(ButtonBase), new UIElementPropertySettings { DefaultValue = true });
            Control.IsTabStopProperty.AddOverride(typeof(ButtonBase), new UIElementPropertySettings { DefaultValue = true });
            // The override routes the effective IsEnabled through IsEnabledPropertyValueCallback,
            // so the parent's state and the action's CanInvoke can force it to false.
            FrameworkElement.IsEnabledProperty.AddOverride(typeof(ButtonBase), new FrameworkElementPropertySettings<ButtonBase, bool>(FrameworkElementPropertyFlags.Inherits | FrameworkElementPropertyFlags.Render)
            {
                ValueCallback = IsEnabledPropertyValueCallback,
                DefaultValue = true
            });
        }

        protected ButtonBase()
        {
            // Seeds the cache from the starting IsEnabled value. It is recomputed once an Action
            // or ActionParameter is assigned.
            canInvoke = IsEnabled;
        }

        #region public string ActionBinding

        /// <summary>
        /// Gets or sets the command-associated path.
        /// </summary>
        /// <value>
        /// The command-associated path.
        /// </value>
        public string ActionBinding
        {
            get
            {
                // Reads the raw stored value rather than the resolved one, so a binding object can
                // be told apart from a plain IAction. Any other stored value yields an empty
                // string.
                if (this.GetCoreValue(ActionProperty) is Data.ActionBinding binding)
                {
                    return binding.MethodPath;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                // A null path stores DBNull.Value instead of an ActionBinding.
                this[ActionProperty] = value != null ? new Data.ActionBinding(value) : (object)DBNull.Value;
            }
        }
        #endregion

        #region public IAction Action

        /// <summary>
        /// Gets or sets a value that indicates the associated action.
        /// </summary>
        public IAction Action
        {
            get
            {
                return (IAction)GetValue(ActionProperty);
            }

            set
            {
                SetValue(ActionProperty, value);
            }
        }
        #endregion

        #region public object ActionParameter

        /// <summary>
        /// Gets or sets the parameter for the action passed.
        /// </summary>
        /// <value>The action parameter.</value>
        public object ActionParameter
        {
            get
            {
                return GetValue(ActionParameterProperty);
            }
            set
            {
                SetValue(ActionParameterProperty, value);
            }
        }
        #endregion
        #region public bool IsPressed

        /// <summary>
        /// Gets a value that indicates whether the button is pressed.
        /// </summary>
        public bool IsPressed
        {
            get
            {
                return (bool)GetValue(IsPressedProperty);
            }
            private set
            {
                SetValue(IsPressedPropertyKey, value);
            }
        }

        #endregion

        #region public event UIElementEventHandler Click

        /// <summary>
        /// Occurs when the button is clicked.
        /// </summary>
        public event UIElementEventHandler Click
        {
            add
            {
                this.AddHandler(ClickEvent, value);
            }
            remove
            {
                this.RemoveHandler(ClickEvent, value);
            }
        }
        #endregion

        #region public void ClickButton()

        /// <summary>
        /// Invokes a <see cref="Click"/> event.
        /// </summary>
        public void ClickButton()
        {
            // Public entry point; it goes through the virtual InvokeClick, so subclass overrides
            // also apply to programmatic clicks.
            this.InvokeClick();
        }
        #endregion

        #region protected virtual void InvokeClick()

        /// <summary>
        /// Invokes a <see cref="Click"/> event.
        /// </summary>
        protected virtual void InvokeClick()
        {
            var action = this.Action;
            var parameter = this.ActionParameter;
            var e = new UIElementEventArgs();
            // The action runs only when it accepts the current parameter, and Handled is set only
            // in that case.
            if (action != null && action.CanInvoke(parameter))
            {
                action.Invoke(parameter);
                e.Handled = true;
            }

            // OnClick is reached whether or not an action ran, so Click fires even with no action
            // or when CanInvoke returned false.
            this.OnClick(e);
        }

        #endregion

        #region protected virtual void OnClick(UIElementEventArgs e)

        /// <summary>
        /// Called when a click event occurs.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnClick(UIElementEventArgs e)
        {
            this.InvokeEvent(ClickEvent, e);
        }

        #endregion

        #region protected override void OnPreviewMouseDown(MouseEventArgs e)

        /// <summary>
        /// Called when a mouse button is pressed, in the preview phase.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        protected override void OnPreviewMouseDown(MouseEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // The press is ignored if an earlier handler already handled it, or if it was not the
            // left button.
            if (!e.Handled && e.IsPressed(MouseButtons.Left))
            {
                if (this.CanCapture())
                {
                    // IsPressed is set before capture, so the pressed state shows while the button
                    // holds the mouse.
                    this.IsPressed = true;

                    this.CaptureMouse();

                    this.TryFocus();

                    e.Handled = true;
                }
            }
        }
        #endregion

        #region protected override void OnPreviewMouseUp(MouseEventArgs e)

        /// <summary>
        /// Called when a mouse button is released, in the preview phase.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        protected override void OnPreviewMouseUp(MouseEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (!e.Handled && e.IsReleased(MouseButtons.Left))
            {
                // Only a button that captured the mouse on the press reacts. A release that
                // started elsewhere passes through untouched.
                if (this.IsMouseCaptured)
                {
                    Point point = e.GetPoint(null);

                    // Hit-tests the release point against this button, so dragging off before
                    // letting go cancels the click.
                    bool hit = RenderContext.HitTest(this, point);

                    // Pressed state and capture are cleared before InvokeClick, so click handlers
                    // already see IsPressed as false and no capture held.
                    this.IsPressed = false;

                    this.ReleaseMouseCapture();

                    if (hit)
                    {
                        this.InvokeClick();
                    }

                    e.Handled = true;
                }
            }
        }

        #endregion

        #region protected override void OnKeyDown(KeyEventArgs e)

        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        /// <param name="e">A KeyEventArgs that contains the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (!e.Handled)
            {
                // Only a bare Space press while enabled counts as a click; Space with Shift or
                // Ctrl is left to other handlers.
                if (e.KeyCode == KeyCode.Space && e.Modifier == EventModifiers.None &&
                    this.IsEnabled)
                {
                    this.InvokeClick();
                    e.Handled = true;
                }
            }
        }
        #endregion

        private void Action_CanExecuteChanged(object sender, EventArgs e)
        {
            this.UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            // With no action the flag is true; otherwise it is whatever CanInvoke returns for the
            // current parameter.
            this.canInvoke = this.Action?.CanInvoke(this.ActionParameter) ?? true;
            // Re-runs the IsEnabled value callback, so a change in the cached flag shows up at
            // once in IsEnabled.
            this.RefreshValue(IsEnabledProperty);
        }

        private static bool IsEnabledPropertyValueCallback(ButtonBase buttonBase, bool baseValue)
        {
            // A disabled visual parent disables the button whatever its own value is.
            var parent = buttonBase.VisualParent;
            if (parent != null && !parent.IsEnabled)
            {
                return false;
            }

            // When an action is set, its cached CanInvoke result replaces the base value. For
            // example, a parent that is enabled plus CanInvoke false gives false even if IsEnabled
            // was set true.
            if (buttonBase.Action != null)
            {
                return buttonBase.canInvoke;
            }

            return baseValue;
        }

        private static void ActionPropertyChangedCallback(ButtonBase buttonBase, IAction oldValue, IAction newValue)
        {
            // Detaching from the old action stops it from refreshing this button after it has been
            // replaced.
            if (oldValue != null)
            {
                oldValue.CanInvokeChanged -= buttonBase.Action_CanExecuteChanged;
            }

            if (newValue != null)
            {
                newValue.CanInvokeChanged += buttonBase.Action_CanExecuteChanged;
            }

            // Recomputes right away, because the new action's CanInvoke state may differ from the
            // old one.
            buttonBase.UpdateCanExecute();
        }

        private static void ActionParameterPropertyChangedCallback(ButtonBase buttonBase, object oldValue, object newValue)
        {
            // CanInvoke takes the parameter, so a new parameter can change whether the button is
            // enabled.
            buttonBase.UpdateCanExecute();
        }
    }
}
