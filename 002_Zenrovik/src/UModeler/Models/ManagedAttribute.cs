/*
 * Marks methods or fields with two flags, CanInitialize and CanDispose. Both default to true, and
 * the protected constructor lets subclasses turn either one off.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Field)]
    public class ManagedAttribute : DependencyAttributeBase
    {
        public bool CanInitialize { get; } = true;
        public bool CanDispose { get; } = true;

        public ManagedAttribute() { }

        protected ManagedAttribute(bool canInitialize, bool canDispose)
        {
            CanInitialize = canInitialize;
            CanDispose = canDispose;
        }
    }
}
