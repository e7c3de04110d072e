/* Stand-in for Unity's ExecuteInEditMode: lets a script run in edit mode; the stand-in only carries it. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }
}
