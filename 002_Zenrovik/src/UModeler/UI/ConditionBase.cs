/*
 * Base class for trigger conditions. Its internal wrappers expose the protected CreateItem and
 * OnValidate hooks to the framework, and it also holds the Inverse flag and the owning
 * MultiTrigger.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public abstract class ConditionBase
    {
        protected abstract ConditionItemBase CreateItem(FrameworkElement frameworkElement);

        public bool Inverse { get; set; }
        internal ConditionItemBase CreateItemInternal(FrameworkElement frameworkElement)
        {
            return CreateItem(frameworkElement);
        }

        internal void Validate(Type elementType)
        {
            OnValidate(elementType);
        }

        internal MultiTrigger Trigger { get; set; }

        protected virtual void OnValidate(Type elementType)
        {

        }
    }
}
