/*
 * Serializable edge sharpness sets, each with a name, a sharpness value and its edges, kept in a
 * list by the manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace Zenrovik.CyneZa.UModelerClassic
{
    [Serializable]
    public class EdgeSharpness
    {
        public string name;
        public float sharpness;
        public List<Edge> edges_ = new List<Edge>();
    }

    [Serializable]
    public class EdgeSharpnessManager
    {
        [FormerlySerializedAs("edgeSharpnesses")]
        public List<EdgeSharpness> edgeSharpnesses_ = new List<EdgeSharpness>();
    }
}
