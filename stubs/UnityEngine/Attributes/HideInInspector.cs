/* Stand-in for Unity's HideInInspector: hides a field from the inspector; the stand-in only carries it. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}
