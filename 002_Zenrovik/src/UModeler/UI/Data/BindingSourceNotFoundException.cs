/*
 * Thrown when the first step of a binding's source path names a property that its source does
 * not have.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    public class BindingSourceNotFoundException : Exception
    {
        public BindingSourceNotFoundException(object source, object path)
            : base($"Source '{source}' does not have property '{path}'.")
        {
            this.Source = source;
            this.Path = path;
        }

        public new object Source { get; }

        public object Path { get; }
    }
}
