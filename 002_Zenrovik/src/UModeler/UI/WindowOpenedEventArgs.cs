/*
 * Event data holding an Application; the constructor throws ArgumentNullException for null, so the
 * Application property is never null.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public class WindowOpenedEventArgs : UIElementEventArgs
    {
        #region Конструкторы

        public WindowOpenedEventArgs(Application application)
        {
            if (application == null)
                throw new ArgumentNullException("application");

            Application = application;
        }

        #endregion

        #region Свойства

        public Application Application { get; }

        #endregion
    }
}
