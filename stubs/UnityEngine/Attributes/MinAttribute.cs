/* Stand-in for Unity's MinAttribute: keeps a number field at or above a minimum in the inspector. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class MinAttribute : Attribute
    {
        public readonly float min;

        public MinAttribute(float min)
        {
            this.min = min;
        }
    }
}
