/*
 * Builds icon paths that name resources by their escaped resource name.
 */
namespace Zenrovik.UModeler.UI.Data
{
    using System;

    public sealed class BuiltInIconPath : IconPath
    {
        public BuiltInIconPath (string resourceName) : base($"unity://resources/{Uri.EscapeDataString(resourceName)}") { }
    }
}
