/* Stand-in for Unity's AnimationCurve: the type that property descriptors name; its keys and evaluation come with their callers. */
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
    }
}
