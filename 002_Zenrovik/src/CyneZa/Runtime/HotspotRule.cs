/*
 * Base class for hotspot layout rules, holding the owning layout and an enable flag. The virtual
 * defaults make Clone return null, make Copy copy only the flag, and make InitRule return the rule
 * unchanged.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class HotspotRule
    {
        [NonReorderable]
        public HotspotLayout parentLayoutData;
        [SerializeField]
        public bool enableRule;

        public virtual HotspotRule Clone()
        {
            return null;
        }

        public virtual void Copy(HotspotRule source)
        {
            enableRule = source.enableRule;
        }

        public virtual HotspotRule InitRule(CyneZaHotspot ActiveHotspot, HotspotLayout hotspotLayout)
        {
            return this;
        }
    }
}
