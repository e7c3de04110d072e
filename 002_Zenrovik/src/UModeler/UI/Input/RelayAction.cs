/*
 * Adapts delegates to IAction. The execute and can-execute delegates are captured at construction
 * and never change. Parameterless delegates are wrapped so that they ignore the parameter.
 * CanInvokeChanged fires only when InvokeCanInvokeChanged is called, and Name is used only by
 * ToString.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;

    public class RelayAction : IAction
    {
        private readonly Func<Object, Boolean> canInvoke;
        private readonly Action<Object> invoke;
        /// <summary>
        /// Starts empty, so ToString falls back to the type name until a name is set.
        /// </summary>
        private String name = String.Empty;

        public event EventHandler CanInvokeChanged;

        /// <summary>
        /// Without a condition the action can always be invoked.
        /// </summary>
        public RelayAction(Action<Object> invoke)
            : this(invoke, p => true)
        {
        }

        public RelayAction(Action<Object> invoke, Func<Object, Boolean> canInvoke)
        {
            this.invoke = invoke ?? throw new ArgumentNullException(nameof(invoke));
            this.canInvoke = canInvoke ?? throw new ArgumentNullException(nameof(canInvoke));
        }

        /// <summary>
        /// Wraps both delegates so that the object parameter is dropped, and rejects null for
        /// either one.
        /// </summary>
        public RelayAction(Action invoke, Func<Boolean> canInvoke)
        {
            if (invoke == null)
            {
                throw new ArgumentNullException(nameof(invoke));
            }
            if (canInvoke == null)
            {
                throw new ArgumentNullException(nameof(canInvoke));
            }

            this.invoke = p => invoke();
            this.canInvoke = p => canInvoke();
        }

        /// <summary>
        /// Returns the name when set, for example "Close", otherwise the type's full name from
        /// base.ToString.
        /// </summary>
        public override String ToString()
        {
            if (this.Name != String.Empty)
            {
                return this.Name;
            }
            
            return base.ToString();
        }

        /// <summary>
        /// Listeners are never told automatically; call this after any state the canInvoke delegate
        /// reads has changed.
        /// </summary>
        public void InvokeCanInvokeChanged()
        {
            this.CanInvokeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Explicit implementation, so callers must go through an IAction reference to query or
        /// invoke.
        /// </summary>
        Boolean IAction.CanInvoke(Object parameter)
        {
            return this.canInvoke(parameter);
        }

        void IAction.Invoke(Object parameter)
        {
            this.invoke(parameter);
        }

        public string Name
        {
            get => this.name;
            // Null is rejected; use String.Empty to clear the name.
            set => this.name = value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}
