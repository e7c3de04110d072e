/* Stand-in for Unity's NonReorderableAttribute: turns off reordering of a list in the inspector; the stand-in only carries it. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class NonReorderableAttribute : Attribute
    {
    }
}
