/*
 * Marker attribute, allowed only on classes, with no data of its own.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class KeyboardContainerAttribute : Attribute
    {
        public KeyboardContainerAttribute()
        {
        }
    }
}
