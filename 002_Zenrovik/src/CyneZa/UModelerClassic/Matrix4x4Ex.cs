/*
 * Pairs a Unity Matrix4x4 with a second field, inv_m; nothing here links them.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic
{
    public class Matrix4x4Ex
    {
        public Matrix4x4 m;
        public Matrix4x4 inv_m;
    }
}
