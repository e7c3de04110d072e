/* Stand-in for Unity's SerializeField: marks a private field that Unity (and the stand-in's Instantiate and JsonUtility) serializes. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
