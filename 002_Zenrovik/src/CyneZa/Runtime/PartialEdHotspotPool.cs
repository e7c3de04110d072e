/*
 * Holds a list of face hotspots for a partial pool; the list starts empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public partial class PartialEdHotspotPool : PartialPool
    {
        public List<EdHotspot> faceHotspots = new List<EdHotspot>();
    }
}
