/*
 * Base event data for element events, with a Handled flag that can only change from false to true.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public class UIElementEventArgs : EventArgs
    {
        private bool handled;

        /// <summary>
        /// One shared instance, so marking it handled affects every later use of it.
        /// </summary>
        public static UIElementEventArgs Empty { get; } = new UIElementEventArgs();

        public UIElementEventArgs()
        {
        }

        public UIElementEventArgs(bool handled)
        {
            this.handled = handled;
        }

        /// <summary>
        /// Setting true again, or setting false while it is still false, is allowed; only a change
        /// from true to false throws.
        /// </summary>
        public bool Handled
        {
            get { return this.handled; }
            set
            {
                if (this.handled && !value)
                {
                    throw new ArgumentException("You can't change it to unhandled because it's already handled.");
                }
                this.handled = value;
            }
        }
    }
}
