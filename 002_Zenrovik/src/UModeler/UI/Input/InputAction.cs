/*
 * Base for input bindings: holds the IAction to run as an element property, plus two nullable
 * handling settings.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;

    public abstract class InputAction : UIElement
    {
        /// <summary>
        /// Registered as an element property, so the action can be bound or styled like other
        /// element values.
        /// </summary>
        public static readonly UIElementProperty ActionProperty = UIElementProperty.Register<InputAction, IAction>(nameof(Action));

        public IAction Action
        {
            get => (IAction) this.GetValue(InputAction.ActionProperty);
            set => this.SetValue(InputAction.ActionProperty, value);
        }

        /// <summary>
        /// Default is true, and HandleCondition below defaults to false. Neither is read in this
        /// class, and both allow null as a third value.
        /// </summary>
        public Boolean? HandleResult { get; set; } = true;
        public Boolean? HandleCondition { get; set; } = false;
    }
}
