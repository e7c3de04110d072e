/* Stand-in for Unity's SerializeReference: marks a field that Unity serializes by reference, polymorphically. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeReference : Attribute
    {
    }
}
