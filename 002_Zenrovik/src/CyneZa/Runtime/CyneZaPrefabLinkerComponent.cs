/*
 * An empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CyneZaPrefabLinkerComponent : MonoBehaviour
    {
            
    }
}
