/*
 * Two-way contract with internal members: Serialize takes runtime data, and Deserialize hands it
 * back out.
 */
using UnityEngine;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime
{
    public interface UMXDataPackSerializer<U>
    {
        internal void Serialize(U runtimeData);
        internal void Deserialize(out U runtimeData);
    }
}
