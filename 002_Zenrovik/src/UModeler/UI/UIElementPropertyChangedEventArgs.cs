/*
 * Carries one property change: the changed UIElementProperty, which must not be null, and its old
 * and new values, either of which may be null.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public class UIElementPropertyChangedEventArgs : UIElementEventArgs
    {
        public UIElementPropertyChangedEventArgs( UIElementProperty property, object oldValue, object newValue )
        {
            Property = property ?? throw new ArgumentNullException( "property" );
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName
        {
            get { return Property.Name; }
        }

        public UIElementProperty Property
        {
            get;
        }

        public object OldValue
        {
            get;
        }

        public object NewValue
        {
            get;
        }

        /// <summary>
        /// Only code in the same assembly can set this, unlike the other properties, which are
        /// fixed at construction.
        /// </summary>
        internal bool IsReadOnly
        {
            get;
            set;
        }
    }
}
