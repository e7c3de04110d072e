/*
 * Marker attribute with no data, allowed once on a property or method.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SupressWarningAttribute : Attribute
    {
    }
}
