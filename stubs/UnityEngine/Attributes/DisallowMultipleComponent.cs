/* Stand-in for Unity's DisallowMultipleComponent: forbids two components of one type on a GameObject; the stand-in only carries it. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute
    {
    }
}
