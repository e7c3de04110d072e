/*
 * Serializable named polygon groups, each with a 64-bit instance ID, kept in a private list by the
 * manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic
{
    [Serializable]
    public class PolygonGroup
    {
        public string name;
        [SerializeField]
        public ulong instanceID_;
    }

    [Serializable]
    public class PolygonGroupManager
    {
        [SerializeField]
        private List<PolygonGroup> polygonGroups_ = new List<PolygonGroup>();
    }
}
