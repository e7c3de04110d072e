/*
 * Wraps one non-null UIElementProperty in a read-only key that only this assembly can create.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public sealed class UIElementPropertyKey
    {
        internal UIElementPropertyKey(UIElementProperty property)
        {
            // A null property throws ArgumentNullException, so no key ever holds null.
            Property = property ?? throw new ArgumentNullException("property");
        }

        public UIElementProperty Property { get; }
    }
}
