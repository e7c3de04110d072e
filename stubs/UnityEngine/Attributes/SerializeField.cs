/* Stand-in for Unity's SerializeField: marks a private field that Unity (and the stand-in's Instantiate and JsonUtility) serializes. */
using System;

namespace UnityEngine
{
    /// <remarks>As in Unity, it may be put on any member; only fields are serialized.</remarks>
    public sealed class SerializeField : Attribute
    {
    }
}
