/*
 * Base for floating views, holding sizing, resize mode, position, startup placement and a close
 * action as element properties. Subclasses call TryClose, which runs the close action only if it
 * agrees to run. Left and Top are registered as layout properties, so changing them goes through
 * layout-related handling.
 */
namespace Zenrovik.UModeler.UI.Views
{
    using System;
    using Zenrovik.UModeler.UI.Input;

    [Style(typeof(ModelessViewBase))]
    public abstract class ModelessViewBase : ViewBase
    {
        public static readonly UIElementProperty SizeToContentProperty = UIElementProperty.Register<ModelessViewBase, SizeToContent>(nameof(SizeToContent));
        public static readonly UIElementProperty ResizeModeProperty = UIElementProperty.Register<ModelessViewBase, ResizeMode>(nameof(ResizeMode));
        /// <summary>
        /// Left and Top default to positive infinity instead of zero, so code reading them can tell
        /// an unset position from one at the origin.
        /// </summary>
        public static readonly UIElementProperty LeftProperty = UIElementProperty.Register<ModelessViewBase, Single>(nameof(Left), new FrameworkElementPropertySettings<ModelessViewBase, Single>(FrameworkElementPropertyFlags.Layout) { DefaultValue = Single.PositiveInfinity });
        public static readonly UIElementProperty TopProperty = UIElementProperty.Register<ModelessViewBase, Single>(nameof(Top), new FrameworkElementPropertySettings<ModelessViewBase, Single>(FrameworkElementPropertyFlags.Layout) { DefaultValue = Single.PositiveInfinity });
        public static readonly UIElementProperty StartupLocationProperty = UIElementProperty.Register<ModelessViewBase, StartupLocation>(nameof(StartupLocation));
        /// <summary>
        /// Optional. TryClose calls it with a null parameter.
        /// </summary>
        public static readonly UIElementProperty CloseActionProperty = UIElementProperty.Register<ModelessViewBase, IAction>(nameof(CloseAction));

        public SizeToContent SizeToContent
        {
            get => (SizeToContent) this.GetValue(ModelessViewBase.SizeToContentProperty);
            set => this.SetValue(ModelessViewBase.SizeToContentProperty, value);
        }

        public ResizeMode ResizeMode
        {
            get => (ResizeMode) this.GetValue(ModelessViewBase.ResizeModeProperty);
            set => this.SetValue(ModelessViewBase.ResizeModeProperty, value);
        }

        public Single Left
        {
            get => (Single) this.GetValue(ModelessViewBase.LeftProperty);
            set => this.SetValue(ModelessViewBase.LeftProperty, value);
        }

        public Single Top
        {
            get => (Single) this.GetValue(ModelessViewBase.TopProperty);
            set => this.SetValue(ModelessViewBase.TopProperty, value);
        }

        public StartupLocation StartupLocation
        {
            get => (StartupLocation) this.GetValue(ModelessViewBase.StartupLocationProperty);
            set => this.SetValue(ModelessViewBase.StartupLocationProperty, value);
        }

        public IAction CloseAction
        {
            get => (IAction) this.GetValue(ModelessViewBase.CloseActionProperty);
            set => this.SetValue(ModelessViewBase.CloseActionProperty, value);
        }

        /// <summary>
        /// Returns false when no close action is set or it refuses a null parameter. It returns
        /// true only after the action has run.
        /// </summary>
        protected Boolean TryClose()
        {
            if (this.CloseAction != null)
            {
                if (this.CloseAction.CanInvoke(null))
                {
                    this.CloseAction.Invoke(null);
                    return true;
                }
            }

            return false;
        }
    }
}
