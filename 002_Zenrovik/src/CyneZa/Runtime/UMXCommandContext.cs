/*
 * Context handed to each command's execute and undo calls, carrying the redo flag, the root
 * command and the application. It resolves services by delegating to that application.
 */
using System;
using Zenrovik.UModeler.UI;

namespace Zenrovik.CyneZa.Runtime
{

    public struct UMXCommandContext : IServiceProvider
    {
        public bool IsRedoing { get; set; }
        public ICommand Root { get; set; }
        public Application Application { get; set; }

        public object GetService(Type serviceType)
        {
            return Application.GetService(serviceType);
        }
    }
}
