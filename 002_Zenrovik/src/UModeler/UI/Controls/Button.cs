/*
 * A button that can act as the default or cancel button of the KeyboardContainer it sits in,
 * registering itself there so a key (Return or Escape unless changed) can be routed to it. Two
 * paths keep that registration current. When the keyboard-container property changes, the button
 * leaves the old container and joins the new one. When IsDefault or IsCancel changes on a loaded
 * button, it adds or removes itself in its current container. The validate callbacks stop both
 * flags from being true together, which is why every path checks them with if/else.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    using System;
    using Zenrovik.UModeler.UI.Input;
    using UnityEngine;

    public class Button : ButtonBase
    {
        /// <summary>
        /// The container seen at the last keyboard-container property change, kept so the button
        /// can unregister from it when that property changes again.
        /// </summary>
        private KeyboardContainer keyboardContainer;

        public static readonly UIElementProperty IsDefaultProperty = UIElementProperty.Register<Button, bool>(nameof(IsDefault), new UIElementPropertySettings<Button, bool>
        {
            ValidateCallback = IsDefaultPropertyValidateCallback,
            ChangedCallback = IsDefaultPropertyChangedCallback,
        });

        public static readonly UIElementProperty IsCancelProperty = UIElementProperty.Register<Button, bool>(nameof(IsCancel), new UIElementPropertySettings<Button, bool>
        {
            ValidateCallback = IsCancelPropertyValidateCallback,
            ChangedCallback = IsCancelPropertyChangedCallback,
        });

        /// <summary>
        /// Only the key values are stored here: Return for default and Escape for cancel unless set
        /// otherwise.
        /// </summary>
        public static readonly UIElementProperty DefaultKeyProperty = UIElementProperty.Register<Button, KeyCode>(nameof(DefaultKey), KeyCode.Return);

        public static readonly UIElementProperty CancelKeyProperty = UIElementProperty.Register<Button, KeyCode>(nameof(CancelKey), KeyCode.Escape);

        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        public bool IsCancel
        {
            get { return (bool)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        public KeyCode DefaultKey
        {
            get { return (KeyCode)GetValue(DefaultKeyProperty); }
            set { SetValue(DefaultKeyProperty, value); }
        }

        public KeyCode CancelKey
        {
            get { return (KeyCode)GetValue(CancelKeyProperty); }
            set { SetValue(CancelKeyProperty, value); }
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == KeyboardContainerUtility.KeyboardContainerProperty)
            {
                // Leave the old container before the field is overwritten, or the old container
                // would keep a reference to this button.
                if (keyboardContainer != null)
                {
                    if (IsDefault)
                    {
                        keyboardContainer.RemoveDefault(this);
                    }
                    else if (IsCancel)
                    {
                        keyboardContainer.RemoveCancel(this);
                    }
                }

                // The as cast leaves the field null when the new value is not a KeyboardContainer,
                // and then nothing is registered.
                keyboardContainer = e.NewValue as KeyboardContainer;
                if (keyboardContainer != null)
                {
                    if (IsDefault)
                    {
                        keyboardContainer.AddDefault(this);
                    }
                    else if (IsCancel)
                    {
                        keyboardContainer.AddCancel(this);
                    }
                }
            }
        }

        private static void IsDefaultPropertyChangedCallback(Button button, bool oldValue, bool newValue)
        {
            // A button that is not loaded changes no container; its registration then depends only
            // on the keyboard-container branch of OnPropertyChanged.
            if (button.IsLoaded)
            {
                KeyboardContainer keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(button);
                if (newValue)
                {
                    keyboardContainer.AddDefault(button);
                }
                else
                {
                    keyboardContainer.RemoveDefault(button);
                }
            }
        }

        private static void IsCancelPropertyChangedCallback(Button button, bool oldValue, bool newValue)
        {
            if (button.IsLoaded)
            {
                KeyboardContainer keyboardContainer = KeyboardContainerUtility.GetKeyboardContainer(button);
                if (newValue)
                {
                    keyboardContainer.AddCancel(button);
                }
                else
                {
                    keyboardContainer.RemoveCancel(button);
                }
            }
        }

        /// <summary>
        /// Turning IsDefault on throws ArgumentException while IsCancel is already true; turning it
        /// off is never rejected.
        /// </summary>
        private static void IsDefaultPropertyValidateCallback(Button button, bool value)
        {
            if (value && button.IsCancel)
            {
                throw new ArgumentException("IsCancel is true");
            }
        }

        /// <summary>
        /// The mirror of the rule above, so at most one of IsDefault and IsCancel is true at any
        /// time.
        /// </summary>
        private static void IsCancelPropertyValidateCallback(Button button, bool value)
        {
            if (value && button.IsDefault)
            {
                throw new ArgumentException("IsDefault is true");
            }
        }
    }
}
