/*
 * Button that cycles IsChecked between false and true, or false, null and true when IsThreeState
 * is set. A click changes the value only when no Action is set; an Action replaces the toggle. In
 * radio mode a click on a checked button does nothing. Property callbacks coerce and validate null
 * against IsThreeState. A change raises Checked, Unchecked or Indeterminate, re-evaluates
 * IsEnabled, and then raises Changed.
 */
using System;
using Zenrovik.UModeler.UI.Input;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Controls
{
    public class ToggleButton : ButtonBase
    {
        /// <summary>
        /// Nullable so null can mean indeterminate; the value callback maps null to false unless
        /// IsThreeState is on.
        /// </summary>
        public static readonly UIElementProperty IsCheckedProperty = UIElementProperty.Register<ToggleButton, bool?>(nameof(IsChecked), new UIElementPropertySettings<ToggleButton, bool?>
        {
            DefaultValue = false,
            ValueCallback = IsCheckedPropertyValueCallback,
            ValidateCallback = IsCheckedPropertyValidateCallback,
            ChangedCallback = IsCheckedPropertyChangedCallback
        });
        public static readonly UIElementProperty IsThreeStateProperty = UIElementProperty.Register<ToggleButton, bool>(nameof(IsThreeState), new UIElementPropertySettings<ToggleButton, bool>
        {
            ChangedCallback = IsThreeStatePropertyChangedCallback
        });

        /// <summary>
        /// Radio mode stops a click from unchecking a checked button.
        /// </summary>
        public static readonly UIElementProperty IsRadioModeProperty = UIElementProperty.Register<ToggleButton, bool>(nameof(IsRadioMode), IsRadioModePropertyChangedCallback);
        
        public static readonly UIElementEvent CheckedEvent = UIElementEvent.Register(typeof(ToggleButton), nameof(Checked));
        public static readonly UIElementEvent IndeterminateEvent = UIElementEvent.Register(typeof(ToggleButton), nameof(Indeterminate));
        public static readonly UIElementEvent UncheckedEvent = UIElementEvent.Register(typeof(ToggleButton), nameof(Unchecked));
        /// <summary>
        /// Raised after the specific Checked, Unchecked or Indeterminate event for every IsChecked
        /// change.
        /// </summary>
        public static readonly UIElementEvent ChangedEvent = UIElementEvent.Register(typeof(ToggleButton), nameof(Changed));

        /// <summary>
        /// 해당 엘리먼트의 선택 상태를 가져오거나 설정합니다.
        /// </summary>
        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
        /// <summary>
        /// 해당 엘리먼트가 3개의 상태를 사용할지에 대한 값을 가져오거나 설정합니다.
        /// </summary>
        public bool IsThreeState
        {
            get => (bool)GetValue(IsThreeStateProperty);
            set => SetValue(IsThreeStateProperty, value);
        }
        public bool IsRadioMode
        {
            get => (bool)GetValue(IsRadioModeProperty);
            set => SetValue(IsRadioModeProperty, value);
        }

        /// <summary>
        /// <see cref="IsChecked"/> 속성이 <c>true</c> 가 되었을 때 발생합니다.
        /// </summary>
        public event UIElementEventHandler Checked
        {
            add => AddHandler(CheckedEvent, value);
            remove => RemoveHandler(CheckedEvent, value);
        }
        /// <summary>
        /// <see cref="IsChecked"/> 속성이 <c>null</c> 가 되었을 때 발생합니다.
        /// </summary>
        public event UIElementEventHandler Indeterminate
        {
            add => AddHandler(IndeterminateEvent, value);
            remove => RemoveHandler(IndeterminateEvent, value);
        }
        /// <summary>
        /// <see cref="IsChecked"/> 속성이 <c>false</c> 가 되었을 때 발생합니다.
        /// </summary>
        public event UIElementEventHandler Unchecked
        {
            add => AddHandler(UncheckedEvent, value);
            remove => RemoveHandler(UncheckedEvent, value);
        }
        /// <summary>
        /// <see cref="IsChecked"/> 속성이 1개 이상 변경되었을 때 발생합니다.
        /// </summary>
        public event UIElementEventHandler Changed
        {
            add => AddHandler(ChangedEvent, value);
            remove => RemoveHandler(ChangedEvent, value);
        }

        /// <summary>
        /// <see cref="Checked"/> 이벤트를 발생시킵니다.
        /// </summary>
        /// <param name="e"><see cref="Checked"/> 이벤트 정보 입니다.</param>
        protected virtual void OnChecked(UIElementEventArgs e)
        {
            InvokeEvent(CheckedEvent, e);
        }
        /// <summary>
        /// <see cref="Indeterminate"/> 이벤트를 발생시킵니다.
        /// </summary>
        /// <param name="e"><see cref="Indeterminate"/> 이벤트 정보 입니다.</param>
        protected virtual void OnIndeterminate(UIElementEventArgs e)
        {
            InvokeEvent(IndeterminateEvent, e);
        }
        /// <summary>
        /// <see cref="Unchecked"/> 이벤트를 발생시킵니다.
        /// </summary>
        /// <param name="e"><see cref="Unchecked"/> 이벤트 정보 입니다.</param>
        protected virtual void OnUnchecked(UIElementEventArgs e)
        {
            InvokeEvent(UncheckedEvent, e);
        }
        /// <summary>
        /// <see cref="Changed"/> 이벤트를 발생시킵니다.
        /// </summary>
        /// <param name="e"><see cref="Changed"/> 이벤트 정보 입니다.</param>
        protected virtual void OnChanged(UIElementEventArgs e)
        {
            InvokeEvent(ChangedEvent, e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Marked handled after base processing so the press and release stop at this button.
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            e.Handled = true;
        }

        protected override void InvokeClick()
        {
            // A checked radio button ignores the click entirely, and Click is not raised.
            if (IsRadioMode)
            {
                if (IsChecked == true)
                    return;
            }

            UIElementEventArgs args = new UIElementEventArgs();
            IAction action = Action;
            // With an Action set, the click does not toggle IsChecked; args are marked handled
            // only if the action accepts the parameter.
            if (action is not null)
            {
                object parameter = ActionParameter;
                if (action.CanInvoke(parameter))
                {
                    action.Invoke(parameter);
                    args.Handled = true;
                }
            }
            else
            {
                // Without an Action, the click writes the next state as a final value.
                this.SetFinalValue(IsCheckedProperty, GetNextValue(IsChecked, IsThreeState));
                args.Handled = true;
            }
            // Click is raised on every path except the radio early return.
            OnClick(args);
        }


        /// <summary>
        /// Cycle: true goes to false; false goes to null when three-state, else to true; null goes
        /// to true. Three-state example: false, null, true, false.
        /// </summary>
        private static bool? GetNextValue(bool? value, bool isThreeState)
        {
            if (value == true)
                return false;

            if (value == false)
            {
                if (isThreeState)
                    return null;
                return true;
            }

            return true;
        }


        private static bool? IsCheckedPropertyValueCallback(ToggleButton togglebutton, bool? baseValue)
        {
            // Coerces null to false when three states are off.
            if (!togglebutton.IsThreeState && !baseValue.HasValue)
                return false;
            return baseValue;
        }
        private static void IsCheckedPropertyValidateCallback(ToggleButton togglebutton, bool? value)
        {
            // Rejects null with ArgumentNullException unless IsThreeState is on.
            if (!togglebutton.IsThreeState && !value.HasValue)
                throw new ArgumentNullException(nameof(value), $"'{nameof(IsThreeState)}' == '{true}' 일때는 값 'null' 을(를) 사용할 수 없습니다.");
        }
        private static void IsCheckedPropertyChangedCallback(ToggleButton togglebutton, bool? oldValue, bool? newValue)
        {
            if (newValue == true)
            {
                togglebutton.OnChecked(UIElementEventArgs.Empty);
            }
            else if (newValue == false)
            {
                togglebutton.OnUnchecked(UIElementEventArgs.Empty);
            }
            else
            {
                togglebutton.OnIndeterminate(UIElementEventArgs.Empty);
            }
            // IsEnabled is recomputed whenever IsChecked or IsRadioMode changes.
            togglebutton.RefreshValue(FrameworkElement.IsEnabledProperty);
            togglebutton.OnChanged(UIElementEventArgs.Empty);
        }
        private static void IsThreeStatePropertyChangedCallback(ToggleButton togglebutton, bool oldValue, bool newValue)
        {
            // Re-runs the IsChecked callbacks when three states turn on, or when IsChecked still
            // reads null, so its value matches the new mode.
            if (newValue || !togglebutton.IsChecked.HasValue)
                togglebutton.RefreshValue(IsCheckedProperty);
        }
        private static void IsRadioModePropertyChangedCallback(ToggleButton togglebutton, bool oldValue, bool newValue)
        {
            togglebutton.RefreshValue(FrameworkElement.IsEnabledProperty);
        }
    }
}
