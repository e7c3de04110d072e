/*
 * The runtime component that shows one window: when it is enabled it makes the window with
 * CreateWindow, once the runtime application that RuntimeComponent starts is current (controls
 * read the application as they are made), and shows it there; when it is disabled it closes the
 * window if it is still open. Set CreateWindow before the component is enabled.
 */
using System;
using System.Linq;

namespace Zenrovik.UModeler.UI.Runtimes
{
    public sealed class RuntimeWindowComponent : RuntimeComponent
    {
        public Func<Window> CreateWindow { get; set; }

        public Window Window { get; private set; }

        protected override void OnEnabled(RuntimeApplication application)
        {
            this.Window = this.CreateWindow?.Invoke();
            this.Window?.Show(application);
        }

        protected override void OnDisabled()
        {
            if (this.Window != null && RuntimeApplication.Current.Windows.Contains(this.Window))
            {
                this.Window.Close();
            }
        }
    }
}
